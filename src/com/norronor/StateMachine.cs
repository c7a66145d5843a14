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

    /// <summary>
    /// The machine an IStateable exposes. Nothing in the game drives one yet, so it holds nothing.
    /// </summary>
    public class StateMachine
    {
    }
}
