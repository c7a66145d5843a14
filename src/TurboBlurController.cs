/*
 * Fades a depth-of-field blur focused on the player's vehicle in while the player boosts and out
 * afterwards. Start finds the vehicle and disables the effect; Update does nothing until
 * OnLevelStarted, then each frame moves the strength toward a speed-based target and switches the
 * effect off once it has faded.
 */
using DALTETEC.Math;
using UnityEngine;

public class TurboBlurController : MonoBehaviour {
protected GameObject player;
protected bool started = false;


protected DepthOfField depthOfField;
protected VehiclePhysics vehiclePhysics;

protected float depthOfFieldStrength;

protected bool _aiEnabled;
protected bool isUsingTurbo;

void SetAIEnabled(bool value) {
	_aiEnabled = value;
}

void Start() {
	player = GameObject.FindGameObjectWithTag("Player");
	depthOfField = GetComponent<DepthOfField>();
	depthOfField.enabled = false; 
	vehiclePhysics = player.GetComponentInChildren<VehiclePhysics>();
	depthOfField.focalPoint = vehiclePhysics.transform;
	isUsingTurbo = false;
	_aiEnabled = false;
	
	depthOfFieldStrength = 0.0f;
}

void Update() {
	if (!started) {
		return;
	}
	
	if (depthOfField.enabled) {
		
		float desStrength = 0.0f;
		float velStrenght = 2.5f;
		if (isUsingTurbo) {
			float speed = vehiclePhysics.CurrentSpeed * VehicleUtils.ToKmh;
			// Blur begins above 105 km/h and is full at 205: 155 km/h gives 0.5.
			desStrength = (speed - 105.0f) / 100.0f;
			desStrength = Mathf.Clamp(desStrength, 0, 1);
			velStrenght = 0.7f;
 		}
		
		// Strength rises at 0.7 per second while boosting and falls at 2.5 per second otherwise.
		depthOfFieldStrength = Mathf.MoveTowards(depthOfFieldStrength, desStrength, Time.deltaTime*velStrenght);
		
		depthOfField.strength = depthOfFieldStrength;	
		
		if (!isUsingTurbo && depthOfFieldStrength<0.05f) {
			depthOfField.enabled = false;
		}
 	}
}

void OnLevelStarted() {
	started = true;
}

public void IsPlayerBoosting(bool value) {
	isUsingTurbo = value;
	if (isUsingTurbo) {
		depthOfField.enabled = true; 
		// Restarting from 0 makes each boost fade the blur in from none.
		depthOfFieldStrength = 0;
	}
}
}
