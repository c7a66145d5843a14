/*
 * Drives a speed-camera shot through FSM state callbacks. Enter places the camera at the left or
 * right spot and aims it at the vehicle. Exec keeps aiming while slowing time and narrowing the
 * field of view, and Exit ends slow motion. rallentyManager comes from OnLevelStarted, so that
 * must run before Exec or Exit.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Utils;

public class VeloxCam : MonoBehaviour
{
	public TR3_GameManager.VeloxData veloxData;

	protected RallentyManager rallentyManager;
	protected float rallentyZeroTimer;

	protected float rallentyValue = 1;

	protected float stateEnterTime;

	public void VeloxCamEnter(FiniteStateMachine.FSMObject self,float time)
	{
		Debug.Log ("VeloxCamEnter");
		stateEnterTime = time;
		Vector3 pos = veloxData.veloxPosRight;
		if(veloxData.vehicle.GetComponentInChildren<VehicleTrackData>().Trasversal > 0)
		{
			pos = veloxData.veloxPosLeft;
		}
		transform.position = pos;
		transform.LookAt (veloxData.vehicle.transform.position);
		gameObject.GetComponent<Camera>().fieldOfView = 45;
		rallentyValue = 1;
		rallentyZeroTimer = -1;
	}
	
	public void VeloxCamExec(FiniteStateMachine.FSMObject self,float time)
	{
		// Ramps from 0 to 1 over a sixth of a second. After 0.1 s the value is 0.6, time runs at
		// 0.61 and the target FOV is 29. Below 0.25 the rate is held near 0.02, with an FOV of
		// about 20.
		float value = (time - stateEnterTime) * 6;
		if(value > 1)
			value = 1;
		float rall = value;
		if(rall < 0.25f)
		{
			if(rallentyZeroTimer < 0)
			{
				rallentyZeroTimer = time;
			}
			rall = 0.01f;
			
			if(rallentyZeroTimer > 0)
			{
				float passedOnZero = time - rallentyZeroTimer;
				if(passedOnZero > 2) //massimo 2 secondi in fermo 
				{
					rall = 0.25f;
				}
			}
		}
		rallentyValue = rall;
		rallentyManager.BeginRallenty(new RallentyManager.RallentyData(rallentyValue + 0.01f, -1));

		float targetFOV = 35 - ((1 - rallentyValue) * 15);
		float amount = Time.fixedDeltaTime;

		transform.LookAt (veloxData.vehicle.transform.position);
		// Each call closes the FOV gap by a fraction of nine times fixedDeltaTime.
		gameObject.GetComponent<Camera>().fieldOfView += (targetFOV - gameObject.GetComponent<Camera>().fieldOfView) * amount * 9;
	}
	
	public void VeloxCamExit (FiniteStateMachine.FSMObject self, float time)
	{
		rallentyManager.StopRallenty ();
	}

	void OnLevelStarted() {
		rallentyManager = GameObject.FindGameObjectWithTag ("SpecificGameManagers").GetComponent<RallentyManager>();
	}
}
