/*
 * Maps game events to states of the camera's finite state machine. Level messages switch between
 * the slideshow, race, and good or bad ending states. StartInterpolation switches the state while
 * handing the current camera pose to the interpolator as the start of the blend.
 */
using UnityEngine;
using DALTETEC.Utils;

public class OTR_CameraManager : MonoBehaviour
{
	protected FiniteStateMachine camFsm;
	protected CameraInterpolator cameraInterpolator;
	protected TR3_GameManager gameManager;

	/// <summary>
	/// The values are the raw FSM state ids, and there is no 2.
	/// </summary>
	public enum CamStates
	{
		slideshow=0,
		race=1,
		endGood=3,
		endBad=4
	}

	public CamStates CamState{
		get
		{
			return ((CamStates)(camFsm.State));
		}
	}


	private void Awake() {
		camFsm = gameObject.GetComponent<FiniteStateMachine>();
		cameraInterpolator = gameObject.GetComponent<CameraInterpolator>();
	}
	
	private void Start () {
		
	}

	void OnLevelStarted() {
		gameManager = GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<TR3_GameManager>();
	}
	
	private void Update () {
		
	}

	void OnIdleCamera() {
		camFsm.State = (int)CamStates.race;
	}
	

	void OnSlideShow() {
		camFsm.State = (int)CamStates.slideshow;
	}
	
	void OnTimeout() {
		camFsm.State = (int)CamStates.endBad;
	}
	

	
	void OnFinished() {
		camFsm.State = (int)CamStates.endGood;
	}
	
	/// <summary>
	/// Only sets the start state when the machine is in some other state.
	/// </summary>
	void OnStartCamera(){
	
		if(camFsm.State != camFsm.startState)
		{
			camFsm.State = camFsm.startState;
		}
	}

	public void StartInterpolation(CamStates camState,float interTime)
	{
		// The pose is read before the state change and passed on as the start of the blend.
		Vector3 currentPos = gameObject.transform.position;
		Quaternion currentRot = gameObject.transform.rotation;
		//restart interpolation
		camFsm.State = (int)camState;
		cameraInterpolator.StartInterpolation(currentPos,currentRot,interTime);
	}
}
