// Replacement for the studio framework: FiniteStateMachine, the state-machine component that GameCamera and
// TR3_Interface derive from. States are int ids with enter/exec/exit functions, called with the game time
// (TimeManager.Instance.MasterSource.TotalTime).
// A machine with manualUpdate == false runs its current state's exec in its own Update. With manualUpdate
// == true it is ticked from outside through ManualUpdate(time): here TimeManager does it in its LateUpdate,
// after every script's Update, for each manual machine (the game camera, which follows the cars).
using System.Collections.Generic;
using UnityEngine;

public class FiniteStateMachine : MonoBehaviour
{
	public const int NoState = int.MinValue;

	public class FSMObject
	{
		public delegate void Function(FSMObject self, float time);

		class StateFunctions { public Function enter, exec, exit; }

		Dictionary<int, StateFunctions> states = new Dictionary<int, StateFunctions>();
		int state = NoState;

		public void AddState(int id, Function onEnter, Function onExec, Function onExit)
		{
			states[id] = new StateFunctions { enter = onEnter, exec = onExec, exit = onExit };
		}

		public bool HasState(int id) { return states.ContainsKey(id); }

		public int State { get { return state; } }

		// Runs the old state's exit, then the new state's enter (also when the state is set again).
		public void SetState(int id, float time)
		{
			StateFunctions f;
			if (states.TryGetValue(state, out f) && f.exit != null) f.exit(this, time);
			state = id;
			if (states.TryGetValue(state, out f) && f.enter != null) f.enter(this, time);
		}

		public void Update(float time)
		{
			StateFunctions f;
			if (states.TryGetValue(state, out f) && f.exec != null) f.exec(this, time);
		}
	}

	protected FSMObject fsmObject = new FSMObject();
	public int startState = NoState;
	public bool manualUpdate = false;

	public int State
	{
		get { return fsmObject.State; }
		set { fsmObject.SetState(value, TimeManager.Instance.MasterSource.TotalTime); }
	}

	void Start()
	{
		if (fsmObject.State == NoState && fsmObject.HasState(startState))
			State = startState;
	}

	void Update()
	{
		if (!manualUpdate)
			fsmObject.Update(TimeManager.Instance.MasterSource.TotalTime);
	}

	// The owner's tick for a machine in manualUpdate mode.
	public void ManualUpdate(float time)
	{
		fsmObject.Update(time);
	}
}
