/*
 * Provides an orbiting showroom camera around the displayed vehicle, built on a CameraOrbit
 * component that Start adds and configures but leaves disabled until the state machine enters the
 * garage state. During a vehicle swap the orbit targets a placeholder holding the old vehicle's
 * pose and input is switched off. Ending the swap re-targets the real vehicle and re-initialises
 * the orbit, and exit disables it again.
 */
using UnityEngine;

public class GarageCam : MonoBehaviour {

public GameObject vehicle;
public Vector3 camPrevPivotOffset = Vector3.zero;
public Vector3 camPrevTargetOffset = Vector3.zero;
public Vector3 camNextPivotOffset = Vector3.zero;
public Vector3 camNextTargetOffset = Vector3.zero;

protected int firstInterpFrame;
protected float baseDistance;
protected float distBeforeFullscreen;
protected bool fullscreenMode;

public CameraOrbit camOrbit;
public Vector3 camPosBeforeChange;
public Transform fakeTarget;



void Start() {
	camOrbit = gameObject.AddComponent<CameraOrbit>();
	camOrbit.pivotOffset = new Vector3(0.0f, -0.05f, 0.05f);
	camOrbit.targetOffset = new Vector3(0.0f, 0.1f, 0.05f);
	camOrbit.sourceOffset = new Vector3(7.0f, 0.1f, 0.0f);
	// Yaw may turn a full circle; pitch stays between -80 and 0.
	camOrbit.minAngle = new Vector2(-180.0f, -80.0f);
	camOrbit.maxAngle = new Vector2(180.0f, 0.0f);
	camOrbit.minDistance = 1.0f;
	camOrbit.maxDistance = 10.0f;
	camOrbit.damping = 0.9f;
	camOrbit.dragScale = new Vector2(0.2f, 0.2f);
	camOrbit.angularVelocityMultiplier = 0.1f;
	camOrbit.maxAngularVelocity = 45.0f;
	camOrbit.limits = CameraOrbit.Limits.LimitOnY;
	
	camOrbit.screenArea = new Rect(0, 0, Screen.width, Screen.height);
	// Dragging is ignored in the bottom 140 pixels of the screen.
	camOrbit.dragArea = new Rect(0, 0, Screen.width, Screen.height-140);
	camOrbit.enabled = false;
	
	camOrbit.InterpolateImmediateTo(6.25f, -9.0f, -50.0f, 1.0f);
	
	// The placeholder is a separate scene object, so OnDestroy removes it explicitly.
	fakeTarget = new GameObject("FakeTarget").transform;
	camera.fieldOfView = 50;
}

void OnDestroy() {
	if (fakeTarget != null)
	Object.Destroy(fakeTarget.gameObject);
}

public bool FullscreenMode {
	get { return fullscreenMode; }
	set { fullscreenMode = value; }
}

public void FixedShowEnded() {

}

public void OnGarageCamEnter(FiniteStateMachine.FSMObject self, float time) {
	firstInterpFrame = Time.frameCount;
	
	camOrbit.target = vehicle.transform;
	camOrbit.enabled = true;
	// Awake is called by hand to re-initialise the orbit for the new target before its distance is
	// recorded.
	camOrbit.Awake();
	baseDistance = camOrbit.Distance;
}

public void OnGarageCamExec(FiniteStateMachine.FSMObject self, float time) {

}

public void OnGarageCamExit(FiniteStateMachine.FSMObject self, float time) {
	camOrbit.enabled = false;
}

public void ChangeVehicle() {
	camOrbit.ResetDragging();
	
	camPosBeforeChange = camOrbit.target.position;
	fakeTarget.transform.position = camPosBeforeChange;
	fakeTarget.transform.rotation = camOrbit.target.rotation;
	// Orbiting the placeholder keeps the view steady while the real vehicle is replaced.
	camOrbit.target = fakeTarget;
	// Same view values Start used for the initial position.
	camOrbit.InterpolateTo(6.25f, -9.0f, -50.0f, 1.0f);
}

public void StartVehicleChanged() {
	camOrbit.InputEnabled = false;
}
public void EndVehicleChanged() {
	camOrbit.InputEnabled = true;
	camOrbit.target = vehicle.transform;
	camOrbit.Awake();
}
}
