// Replacement for the studio framework: TimeManager (the game clock), TimeSource and RallentyManager (slow motion).
// TimeManager.Instance is the TimeManager component found in the scene (the CoreManagers object may carry it),
// else one created on first use on a DontDestroyOnLoad GameObject "TimeManager". Its Update advances the
// master source by Time.deltaTime unless paused; its LateUpdate ticks the state machines that are in
// manualUpdate mode (see FiniteStateMachine). The master source is the game's clock: pausing it and its
// TimeMultiplier (slow motion) set Time.timeScale, so the physics stops or slows with it.
using UnityEngine;

public class TimeSource
{
	// Starts above 0: the scripts treat a time > 0 as "set".
	public const float StartTime = 1f;

	float totalTime = StartTime, deltaTime;
	float multiplier = 1f;
	int pauses;		// pauses nest: the clock runs again once every Pause has had its Resume
	bool paused { get { return pauses > 0; } }

	public float TotalTime { get { return totalTime; } }
	public float DeltaTime { get { return deltaTime; } }
	public bool IsPaused { get { return paused; } }
	public float TimeMultiplier { get { return multiplier; } set { multiplier = value < 0f ? 0f : value; Apply(); } }

	public void Pause() { pauses++; deltaTime = 0f; Apply(); if (pauses == 1) Tell("OnPause"); }
	public void Resume() { if (!paused) return; pauses--; Apply(); if (!paused) Tell("OnResume"); }

	// The level hears the clock stop and start again (the interface swaps its pause and play buttons).
	static void Tell(string message)
	{
		if (LevelRoot.Instance != null)
			LevelRoot.Instance.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);
	}

	void Apply() { Time.timeScale = paused ? 0f : multiplier; }

	// gameDelta: Time.deltaTime, already scaled by the multiplier through Time.timeScale
	public void Advance(float gameDelta)
	{
		deltaTime = paused ? 0f : gameDelta;
		totalTime += deltaTime;
	}
}

public class TimeManager : MonoBehaviour
{
	static TimeManager instance;
	TimeSource masterSource = new TimeSource();

	public static TimeManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("TimeManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<TimeManager>();
			}
			return instance;
		}
	}

	public TimeSource MasterSource { get { return masterSource; } }

	void Awake()
	{
		if (instance != null && instance != this) { Destroy(this); return; }
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	void Update()
	{
		masterSource.Advance(Time.deltaTime);
	}

	void LateUpdate()
	{
		float time = masterSource.TotalTime;
		foreach (Object o in FindObjectsOfType(typeof(FiniteStateMachine)))
		{
			FiniteStateMachine fsm = (FiniteStateMachine)o;
			if (fsm.manualUpdate && fsm.enabled)
				fsm.ManualUpdate(time);
		}
	}
}

// Slow motion on the master time source (component on SpecificGameManagers).
public class RallentyManager : MonoBehaviour
{
	public class RallentyData
	{
		public float timeScale;
		public float duration;	// seconds of real time; 0 or less lasts until StopRallenty

		public RallentyData(float timeScale, float duration)
		{
			this.timeScale = timeScale;
			this.duration = duration;
		}
	}

	float remaining = -1f;
	bool active;

	public bool IsActive { get { return active; } }

	public void BeginRallenty(RallentyData data)
	{
		active = true;
		remaining = data.duration;
		TimeManager.Instance.MasterSource.TimeMultiplier = data.timeScale;
	}

	public void StopRallenty()
	{
		if (!active) return;
		active = false;
		TimeManager.Instance.MasterSource.TimeMultiplier = 1f;
	}

	void Update()
	{
		if (active && remaining > 0f)
		{
			remaining -= Time.deltaTime;
			if (remaining <= 0f) StopRallenty();
		}
	}

	void OnDestroy()
	{
		StopRallenty();
	}
}
