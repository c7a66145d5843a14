using UnityEngine;

namespace com.norronor
{
    public interface IState
    {
        string Id { get; }

        void Enter();
        void Update();
        void Exit();
    }

    public interface IStateable
    {
        StateMachine StateMachine { get; }
    }
}
