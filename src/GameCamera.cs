/*
 * Drives the camera's state machine and exposes the camera as a single shared instance. OnStart
 * registers four states, wiring the follow, Velox and garage states to the enter, exec and exit
 * callbacks of sibling components on the same GameObject, then parks the machine in the void
 * state. Level and garage start messages call it and switch on manual updating. Game messages then
 * move between states: Velox is entered only from follow, and left only back to follow.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Core.FSM;

public class GameCamera : FiniteStateMachine
{
	/// <summary>
	/// time is the start, duration the length, intensity the largest random offset per axis;
	/// progressive fades the shake out linearly.
	/// </summary>
	public class ShakeData { 
		public float time;
		public float duration;
		public float intensity;
		public bool progressive;

		public ShakeData(float _time,float _duration,float _intensity,bool _progressive) {
			time = _time;
			duration = _duration;
			intensity = _intensity;
			progressive = _progressive;
		}
	}
public enum States
{
	VoidState = -1,
	FollowVehicle = 0,
	VeloxCam,
	GarageCam,
}

/// <summary>
/// Awake asserts there is at most one instance; OnDestroy clears it.
/// </summary>
protected static GameCamera instance = null;
public static GameCamera Instance
{
        get
        {
                return instance;
        }
}

public void StartShake(GameCamera.ShakeData shakeData)
{
	// SendMessage reaches StartCamShake on every component of this GameObject, which includes the
	// follow component.
	gameObject.SendMessage("StartCamShake",shakeData);
}

public void OnStart()
{
		fsmObject.AddState(
				(int)GameCamera.States.VoidState,
				new FiniteStateMachine.FSMObject.Function(OnVoidEnter),
				new FiniteStateMachine.FSMObject.Function(OnVoidExec),
				new FiniteStateMachine.FSMObject.Function(OnVoidExit)
		);
        // Each state looks up its component on this GameObject, so all three sibling components
        // must be present.
        fsmObject.AddState(
			(int)GameCamera.States.FollowVehicle,
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<FollowVehicle>().OnFollowVehicleEnter),
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<FollowVehicle>().OnFollowVehicleExec),
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<FollowVehicle>().OnFollowVehicleExit)
		);
		fsmObject.AddState(
            (int)GameCamera.States.VeloxCam,
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<VeloxCam>().VeloxCamEnter),
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<VeloxCam>().VeloxCamExec),
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<VeloxCam>().VeloxCamExit)
		);
		fsmObject.AddState(
			(int)GameCamera.States.GarageCam,
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<GarageCam>().OnGarageCamEnter),
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<GarageCam>().OnGarageCamExec),
			new FiniteStateMachine.FSMObject.Function(gameObject.GetComponent<GarageCam>().OnGarageCamExit)
		);
		State = (int)GameCamera.States.VoidState;
}

void OnLevelStarted()
{
		OnStart();
		manualUpdate = true;
}

void OnGarageStarted()
{
		OnStart();
		manualUpdate = true;
		State = (int)GameCamera.States.GarageCam;
}

void Awake() {
	Asserts.Assert(null == instance);
	instance = this;
}

void OnLevelEnd() {
	FollowVehicle followVehicle = gameObject.GetComponent<FollowVehicle>();

		// Glides the follow offsets to a wide end-of-level view over 4 s while the follow state
		// keeps running.
		followVehicle.SetupCamInterp(
			new Vector3(-3.85F, 1.4F, -4.0F),
			new Vector3(0.0F, 0.25F, 0.25F),
			TimeManager.Instance.MasterSource.TotalTime,
			4.0F
		);
}

void OnVelox(TR3_GameManager.VeloxData veloxData) {
	if (State == (int)GameCamera.States.FollowVehicle) {
		VeloxCam veloxCam = gameObject.GetComponent<VeloxCam>();
		veloxCam.veloxData = veloxData;
		State = (int)GameCamera.States.VeloxCam;
	}
}

void OnVeloxEnded() {
	if (State != (int)GameCamera.States.VeloxCam) {
		return;
	}

	State = (int)GameCamera.States.FollowVehicle;
}

void OnDestroy() {
	Asserts.Assert(this == instance);
	instance = null;
}

void OnVoidEnter(FSMObject self, float time) {
	Debug.Log("Camera OnVoidEnter");
}
void OnVoidExec(FSMObject self, float time) {
}
void OnVoidExit(FSMObject self, float time) {
	Debug.Log("Camera OnVoidExit");
}
}
