/*
 * Positions and aims a chase camera behind the player's vehicle, run as the follow state of the
 * camera's state machine. The enter callback finds the vehicle and resets the smoothing state.
 * Each exec tick rebuilds a camera frame from three wheel positions, optionally bends it toward
 * the track tangent, and derives source and target points from speed-dependent offsets. Within
 * that same call it then layers, in order, shake, crash framing, field of view and a blend back
 * from a captured pose. Other code steers it through the interpolation setters, whose timed offset
 * glides the exec step consumes, and through race, drift and boost messages.
 */
using System;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;

public class FollowVehicle : MonoBehaviour {

	/// <summary>
	/// Assigned only in OnLevelStarted and read on every exec tick, so that message must arrive
	/// before the follow state runs.
	/// </summary>
	protected TR3_GameManager gameManager;

	public VehiclePhysics vehicle;
	public VehicleTrackData trackData;

	/// <summary>
	/// Snapshots of the inspector values taken in Awake; every glide that returns the camera to
	/// normal aims at these.
	/// </summary>
	public Vector3 origSourceOffset;
	public Vector3 origTargetOffset;
	/// <summary>
	/// Offset of the camera pivot in the wheel-derived frame, added to the vehicle centre; its z
	/// part shrinks while the heading disagrees with the track.
	/// </summary>
	public Vector3 pivotOffset = (Vector3) new DALTETECVector3(0.000F, 0.0F, 1.55F);
	public Vector3 sourceOffset;
	public Vector3 targetOffset;
	public float yawMultiplier = 0.07875F;
	public float latOffsetMult = 0.0135F;
	public float rollMultiplier = -12.50F;
	public float offsetBase = 0.95F;
	public float offsetMultiplier = 0.018F;
	/// <summary>
	/// Forward speed above this no longer widens the follow distance.
	/// </summary>
	public float offsetMaxSpeed = (205.0F * VehicleUtils.ToMetersPerSecs);
	public bool tokenOrientation = true;

	public static float MaxAngle = DALTETECMath.PI * 0.45F;

	protected float yawAngle;
	protected float rollAngle;
	protected float pitchValue = 0.36F;
	protected float rollValue = 0.1F;
	protected float latOffset;
	protected DALTETECQuaternion prevRotation;
	protected float offset = 1.0F;
	protected bool firstFrame = true;
	protected bool isUsingTurbo = false;
	protected float latOffsetMultOrig;
	protected Vector3 noise = new Vector3();
	/// <summary>
	/// End time of the active shake; the shake runs while the exec time is at or before it, and -1
	/// means none has been requested.
	/// </summary>
	protected float noiseTimer = -1.0F;
	protected bool noiseProgressive = false;
	protected float noiseIntensity = 1.0F;
	protected float noiseDuration = 1.0F;
	/// <summary>
	/// Last usable track tangent, kept so a tick with a near-zero tangent reuses the previous
	/// direction.
	/// </summary>
	protected DALTETECVector3 tokenTangent;
	protected float _fieldOfView = 50.0F;
	protected GameObject crashObject = null;
	protected float crashTimer = -1.0F;
	protected float intTimeLenght=0.0f;
	protected Vector3 camIntPos;
	protected Quaternion camIntRot;
	/// <summary>
	/// -1 means no return blend; otherwise the time at which the blend from camIntPos/camIntRot
	/// began.
	/// </summary>
	protected float startIntTime=-1.0f;

        /// <summary>
        /// -1 means no offset glide; otherwise its start time, which the exec time is measured
        /// against.
        /// </summary>
        protected float _camInterpTimer = -1.0F;
        protected float _camInterpTimeLength;
        protected DALTETECVector3 _camInterpSource;
        protected DALTETECVector3 _camInterpTarget;
        protected DALTETECVector3 _camInterpSourceStart;
        protected DALTETECVector3 _camInterpTargetStart;

	void Awake() {
            origSourceOffset = sourceOffset;
            origTargetOffset = targetOffset;
            sourceOffset = origSourceOffset;
            targetOffset = origTargetOffset;
	    latOffsetMultOrig = latOffsetMult;
	}
        // interpolates the camera toward the given offsets
        public void SetupCamInterp(DALTETECVector3 source, DALTETECVector3 target, float time, float timeLength) {
            _camInterpTimer = time;
            _camInterpTimeLength = timeLength;
            _camInterpSource = source;
            _camInterpTarget = target;
            // The start is whatever offsets are current, so a glide begun during another continues
            // from the partly interpolated values.
            _camInterpSourceStart = sourceOffset;
            _camInterpTargetStart = targetOffset;
        }
        // interpolates the camera back to its original offsets
        public void ResetCamInterp(float time, float timeLength) {
            _camInterpTimer = time;
            _camInterpTimeLength = timeLength;
            _camInterpSource = origSourceOffset;
            _camInterpTarget = origTargetOffset;
            _camInterpSourceStart = sourceOffset;
            _camInterpTargetStart = targetOffset;
        }

	public void StartCamShake(GameCamera.ShakeData _shakeData) {
		// A new shake is ignored only if it begins before the current one ends and is weaker: with
		// one ending at 10 with intensity 2, a request at 9 with intensity 1 is dropped, but one
		// with intensity 3 replaces it.
		if ((_shakeData.time - noiseTimer) < 0.0F && _shakeData.intensity < noiseIntensity) {
			return;
		}
		noiseTimer = _shakeData.time + _shakeData.duration;
		noiseIntensity = _shakeData.intensity;
		noiseProgressive = _shakeData.progressive;
		noiseDuration = _shakeData.duration;
	}

	public void ReturnToFollowCamWithInterp(float time,float timeLenght) {
		// The exec step blends from this captured world pose to the freshly computed follow pose
		// over timeLenght, then drops the blend.
		startIntTime = time;
		camIntPos = GetComponent<Camera>().transform.position;
		camIntRot = GetComponent<Camera>().transform.rotation;
		intTimeLenght = timeLenght;
	}

	// starts from the current camera position and interpolates back to the normal offsets
	public void ReturnToFollowCam(float time, float timeLenght) {
		// Seeds the source offset with the camera's actual offset in the vehicle's frame, so the
		// interpolation starts from where the camera is now.
		sourceOffset = vehicle.gameObject.transform.InverseTransformDirection(gameObject.transform.position - vehicle.gameObject.transform.position);

		SetupCamInterp(origSourceOffset, origTargetOffset, time, timeLenght);
	}

    
	public void OnFollowVehicleEnter(FiniteStateMachine.FSMObject self, float time) {
		// trackData may be missing; the exec step checks it before using the track tangent.
		vehicle = GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<VehiclePhysics>();
		trackData = vehicle.gameObject.GetComponent<VehicleTrackData>();
		yawAngle = 0.0F;
		rollAngle = 0.0F;
		// firstFrame makes the next exec snap the rotation instead of slerping from a stale one.
		offset = offsetBase;
		latOffset = 0.0F;
		firstFrame = true;
		crashObject = null;
		startIntTime = -1.0f;
		isUsingTurbo = false;
	}
	public void OnFollowVehicleExec(FiniteStateMachine.FSMObject self, float time) {
		// Nothing moves until the enter callback has found a vehicle.
		if (null == vehicle) {
			return;
		}

		float deltaTime = Time.fixedDeltaTime;

                if (_camInterpTimer != -1.0F) {
                    // Fraction of the glide elapsed, capped at 1: started at 2 with length 4, time
                    // 3 gives 0.25.
                    float si = (time - _camInterpTimer) / _camInterpTimeLength;
                    if (si > 1.0F) si = 1.0F;
                    sourceOffset = _camInterpSourceStart + (_camInterpSource - _camInterpSourceStart) * si;
                    targetOffset = _camInterpTargetStart + (_camInterpTarget - _camInterpTargetStart) * si;
                    // Reaching the end clears the timer, leaving the final offsets in place.
                    if (si == 1.0F) {
                        _camInterpTimer = -1.0F;
                    }
                }

		//Camera reference frame
		DALTETECVector3 frontLeftWheel = vehicle.GetWheelPositionPrecomputed((int) VehicleParameters.WheelPositionTuple.FRONT_LEFT);
		DALTETECVector3 rearLeftWheel = vehicle.GetWheelPositionPrecomputed((int) VehicleParameters.WheelPositionTuple.REAR_LEFT);
		DALTETECVector3 rearRightWheel = vehicle.GetWheelPositionPrecomputed((int) VehicleParameters.WheelPositionTuple.REAR_RIGHT);
		// forward0 runs along the left side of the car; forward runs across the rear axle.
		DALTETECVector3 forward0 = frontLeftWheel - rearLeftWheel;
		DALTETECVector3 forward = rearRightWheel - rearLeftWheel;
		forward0.Normalize();
		forward.Normalize();
		// Flattening the cross-axis onto the horizontal plane keeps the frame from rolling with
		// the body; if the car is on its side this vector vanishes and the cross product takes
		// over.
		DALTETECVector3 left = forward - DALTETECVector3.Dot(forward, DALTETECVector3.up) * DALTETECVector3.up;
		// left can be very short if forward is almost vertical, then cross product might be a better option
		if (left.sqrMagnitude < DALTETECMath.SqrEpsilon) {
			left = DALTETECVector3.Cross(forward0, DALTETECVector3.up);
		}
		left.Normalize();
		left = DALTETECVector3.Rotate(left, forward, this.rollValue);
		// up is horizontal and perpendicular to left, so it gives a level heading.
		DALTETECVector3 up = DALTETECVector3.Cross(left, DALTETECVector3.up);
		up.Normalize();

		//Pivot offset
		DALTETECVector3 localPivotOffset = this.pivotOffset;


		if ((trackData != null) && this.tokenOrientation) {
			if (firstFrame || (trackData.TokenTangent).sqrMagnitude > DALTETECMath.SqrEpsilon) {
				tokenTangent = trackData.TokenTangent;
			}
			float cosYaw = DALTETECVector3.Dot(tokenTangent, forward0);
			float sinYaw = DALTETECVector3.Dot(tokenTangent, DALTETECVector3.Cross(forward0, DALTETECVector3.up));
			float cosRoll = DALTETECVector3.Dot(tokenTangent, up);
			float sinRoll = DALTETECVector3.Dot(tokenTangent, DALTETECVector3.Cross(up, DALTETECVector3.up));
			// Yaw is the tangent's angle from the lengthwise axis; roll is its angle from the
			// level heading.
			float angleYaw = DALTETECMath.Atan2(sinYaw, cosYaw);
			float angleRoll = DALTETECMath.Atan2(sinRoll, cosRoll);

			float excess = 0.0F;
			float factor = 0.0F;

			DALTETECQuaternion quatYaw = new DALTETECQuaternion(0.0F, 0.0F, 0.0F, 1.0F);
			DALTETECQuaternion quatRoll = new DALTETECQuaternion(0.0F, 0.0F, 0.0F, 1.0F);

			// Beyond MaxAngle (0.45π, 81°) the heading disagrees strongly with the track
			// direction, for example when spinning or driving backwards. Only the excess past
			// MaxAngle is rotated back toward the track (the sines turn against the angle), so
			// the camera partly follows the track.
			if ((angleYaw > MaxAngle) || (angleYaw < -MaxAngle)) {
				// Example: yaw 0.9π gives factor 0.45π/0.55π ≈ 0.82 and excess 0.1π, so yaw
				// becomes 1.25π, then 0.8π after removing MaxAngle.
				factor = (DALTETECMath.Abs(angleYaw) - MaxAngle) / (DALTETECMath.PI - MaxAngle);
				excess = DALTETECMath.PI - DALTETECMath.Abs(angleYaw);
				if (excess < MaxAngle) {
					if (angleYaw < 0.0F) {
						angleYaw = angleYaw - (MaxAngle - excess);
					}
					else {
						angleYaw = angleYaw + (MaxAngle - excess);
					}
				}
				angleYaw = angleYaw < 0 ? angleYaw + MaxAngle : angleYaw - MaxAngle;
				// Halved because a quaternion stores the half-angle in its sine and cosine parts.
				angleYaw *= 0.5F;
				quatYaw.y = -DALTETECMath.Sin(angleYaw);
				quatYaw.w = DALTETECMath.Cos(angleYaw);
				quatYaw.Normalize();
			}

			if ((angleRoll > MaxAngle) || (angleRoll < -MaxAngle)) {
				// The larger of the yaw and roll excess factors sets how far the pivot is pulled
				// in.
				factor = DALTETECMath.Max(factor, (DALTETECMath.Abs(angleRoll) - MaxAngle) / (DALTETECMath.PI - MaxAngle));
				excess = DALTETECMath.PI - DALTETECMath.Abs(angleRoll);
				if (excess < MaxAngle) {
					if (angleRoll < 0.0F) {
						angleRoll = angleRoll - (MaxAngle - excess);
					}
					else {
						angleRoll = angleRoll + (MaxAngle - excess);
					}
				}
				angleRoll = angleRoll < 0 ? angleRoll + MaxAngle : angleRoll - MaxAngle;
				angleRoll *= 0.5F;
				quatRoll.y = -DALTETECMath.Sin(angleRoll);
				quatRoll.w = DALTETECMath.Cos(angleRoll);
				quatRoll.Normalize();
			}

			// At factor 1 the default pivot z drops from 1.55 to 0.30, bringing the camera closer.
			localPivotOffset.z -= factor * 1.25F;

			quatYaw.Rotate(forward0, out forward0);
			quatRoll.Rotate(up, out up);
			// left takes a halfway blend of the yaw and roll corrections.
			quatYaw = DALTETECQuaternion.Slerp(quatYaw, quatRoll, 0.5F);
			quatYaw.Rotate(left, out left);
		}

		DALTETECVector3 forward_ = DALTETECVector3.Rotate(up, forward0, this.pitchValue);
		DALTETECVector3 left_ = DALTETECVector3.Cross(forward_, left);

		DALTETECMatrix4x4 matrix = new DALTETECMatrix4x4();
		matrix.xAxis = left;
		matrix.yAxis = left_;
		matrix.zAxis = forward_;
		// The midpoint of the diagonal front-left and rear-right wheels serves as the vehicle
		// centre.
		DALTETECVector3 cameraPosition = matrix.MultiplyVector(localPivotOffset) + 0.5F * (frontLeftWheel + rearRightWheel);
		matrix.position = cameraPosition;
		DALTETECQuaternion cameraRotation = matrix.rotation;

		if (firstFrame) {
			prevRotation = cameraRotation;
		}
		else {
			// Each tick the rotation moves a fraction of the way toward the new frame: with a 0.02
			// s step that is 16%.
			cameraRotation = DALTETECQuaternion.Slerp(prevRotation, cameraRotation, DALTETECMath.Min(deltaTime * 8.0F, 1.0F));
			prevRotation = cameraRotation;
			matrix.rotation = cameraRotation;
		}

		//Vehicle velocity
		DALTETECVector3 velocity = vehicle.Velocity;
		// Speeds are measured in the smoothed camera frame.
		float lateralSpeed = DALTETECVector3.Dot(velocity, left);
		float forwardSpeed = DALTETECVector3.Dot(velocity, forward_);

		//Angular target
		float targetYawAngle = lateralSpeed * this.yawMultiplier;
		// Exponential approach whose rate is capped at 1 so a long step lands on the target
		// instead of overshooting.
		yawAngle += (targetYawAngle - yawAngle) * DALTETECMath.Min(1.0F, deltaTime * 2.5F);
		float targetRollAngle = lateralSpeed * this.rollMultiplier;
		rollAngle += (targetRollAngle - rollAngle) * DALTETECMath.Min(1.0F, deltaTime * 8.0F);

		//Offset increment by speed
		float targetOffsetFactor = offsetBase + DALTETECMath.Abs(DALTETECMath.Min(forwardSpeed, offsetMaxSpeed)) * offsetMultiplier * 2.5F;
		offset += (targetOffsetFactor - offset) * DALTETECMath.Min(1.0F, deltaTime * 8.0F);

		//Lateral offset
		float targetLatOffset = -lateralSpeed * latOffsetMult;
		latOffset += (targetLatOffset - latOffset) * DALTETECMath.Min(1.0F, deltaTime * 2.0F);

		//Target vector
		float stretch = offset - 1.0F;
		DALTETECVector3 localTargetOffset = DALTETECVector3.up * (DALTETECVector3.Dot(targetOffset, DALTETECVector3.up)*stretch);
		localTargetOffset.IncrementBy(targetOffset);
		DALTETECVector3 target = matrix * localTargetOffset;

		//Source vector
		DALTETECVector3 localSourceOffset = DALTETECVector3.forward * (DALTETECVector3.Dot(sourceOffset, DALTETECVector3.forward)*stretch);
		localSourceOffset.IncrementBy(sourceOffset);
		localSourceOffset.x += latOffset;
		// The smoothed yaw swings the source around the pivot in proportion to lateral speed.
		DALTETECQuaternion cameraRotationYaw = DALTETECQuaternion.AngleAxis(yawAngle, DALTETECVector3.up) * cameraRotation;
		DALTETECVector3 source = cameraPosition + cameraRotationYaw * localSourceOffset;

		// compute shake
		cameraRotationYaw.SetAngleAxis(rollAngle, forward_);
		bool hasNoise = false;
		if ((time - noiseTimer) <= 0.0F) {
			hasNoise = true;
		}
		if (hasNoise) {
			float finalIntensity = 1.0F;
			if (noiseProgressive) {
				// A progressive shake fades linearly: halfway through a 2 s shake the random
				// offsets are halved.
				finalIntensity = (noiseTimer - time) / noiseDuration;
			}

			Vector3 shake = new Vector3();
			shake.x = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity);
			shake.y = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity);
			shake.z = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity);
			shake *= finalIntensity;
			noise = Vector3.Lerp(noise, shake, DALTETECMath.Min(deltaTime * 3.0F, 1.0F));
		}
		else {
			// Turbo rumble is requested through GameCamera, which messages this object back into
			// StartCamShake; it only fires when no shake is active, and its intensity grows with
			// forward speed, reaching 1.0 at 40.
			if (isUsingTurbo) {
				float intensity = (forwardSpeed * 0.025F);
				if (intensity > 15.0F) {
					noiseIntensity = 15.0F;
				}
				GameCamera.ShakeData shakeData = new GameCamera.ShakeData(time, 
					0.5F, intensity, false);
				GameCamera.Instance.StartShake(shakeData);
			}
			// With no shake the offset decays toward zero at 5 per second.
			noise = Vector3.Lerp(noise, new Vector3(), DALTETECMath.Min(deltaTime*5.0F, 1.0F));
		}


		gameObject.transform.position = source;
		// The noise moves only the look-at point, not the camera position.
		gameObject.transform.LookAt(target + noise, cameraRotationYaw * (DALTETECVector3) Vector3.up);

		VehiclePhysics vp = vehicle.GetComponent<VehiclePhysics>();
		// Speed 30 asks for 44 + 21.3 = 65.3 degrees; nitro adds 4, show state forces 44, and
		// crash framing forces 80.
		float desFOV = 44.0F + 0.71F * forwardSpeed;
		if (vp.EngineNitroPower > 0.0F) {
			desFOV += 4;
		}

		if (gameManager.GameState == TR3_GameManager.GameStates.Show) {
			desFOV = 44.0F;
		}

		if (crashObject != null) {
			float currTime = time - crashTimer;
			if (currTime > 1.0F) {
				crashObject = null;
				TimeManager.Instance.MasterSource.TimeMultiplier = 1.0F;
			}
			else {

				// Over the first second currTime rises from 0 to 1 at 0.5 s and falls back to 0 at
				// 1 s.
				if (currTime < 0.5F) {
					currTime = currTime * 2.0F;
				}
				else {
					currTime = (1.0F - currTime) * 2.0F;
				}
			
				// Time runs at 0.35 speed at both edges of the crash second and at full speed at
				// its peak.
				TimeManager.Instance.MasterSource.TimeMultiplier = 0.35F + 0.65F * currTime;

				float crashAngle = Math.Abs(Vector3.Angle(
                                        gameObject.transform.forward,
                                        crashObject.transform.position - gameObject.transform.position
                                ));
                                crashAngle = 45.0F - crashAngle;
				crashAngle /= 45.0F;
				// The weight is 0 when the object is dead ahead and 1 at 45 degrees or more, so
				// turning only happens when needed.
				crashAngle = 1.0F - Mathf.Clamp01(crashAngle);

				Quaternion initRot = gameObject.transform.rotation;
				gameObject.transform.LookAt(crashObject.transform.position, DALTETECVector3.up);
				Quaternion finalRot = gameObject.transform.rotation;
				gameObject.transform.rotation = Quaternion.Slerp(initRot,finalRot,currTime*0.75F*crashAngle);

				Vector3 dif = gameObject.transform.position - crashObject.transform.position;
				dif.y = 0;
				// Example: 3 units away gives finalDist 15, so the target position lies 12 units
				// past the object along the horizontal line.
				float finalDist = DALTETECMath.Min(dif.magnitude*5,25.0F);
				Vector3 finalPos = gameObject.transform.position - dif.normalized*finalDist;
				gameObject.transform.position = Vector3.Lerp(gameObject.transform.position,finalPos,currTime);
				
				desFOV = 80.0F;
			}
		}

		// Uses the time manager's step; the 45 floor means that at rest the 44 request settles at
		// 45.
		_fieldOfView = Mathf.Clamp(_fieldOfView + (desFOV - _fieldOfView)*TimeManager.Instance.MasterSource.DeltaTime*3, 45.0F, 95.0F);

		gameObject.GetComponent<Camera>().fieldOfView = _fieldOfView;


		// The return blend is applied last, so it overrides every pose computed above.
		if (startIntTime != -1.0f) {
			float ct = (time - startIntTime) / intTimeLenght;
			if (ct > 1.0f) {
				ct = 1.0f;
				startIntTime = -1.0f;
			}

			if (ct <= 1.0f) {
                                gameObject.transform.position = Vector3.Lerp(camIntPos, gameObject.transform.position, ct);
                                gameObject.transform.rotation = Quaternion.Slerp(camIntRot, gameObject.transform.rotation, ct);
			}
		}

		// Cleared only at the end, so every branch above sees the first tick.
		firstFrame = false;
	}

	public void OnFollowVehicleExit(FiniteStateMachine.FSMObject self, float time) {
		// Restores normal time so crash slow motion does not outlast the state.
		TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
	}

	void OnLevelStarted() {
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
	}

	void OnRestart() {
		_camInterpTimer = -1.0F;
		firstFrame = true;
	}

	public void OnPlayerStartAutoDrift() {
		// The default 0.0135 becomes -0.14175, a wider swing to the opposite side.
		latOffsetMult = latOffsetMultOrig * -10.50F;
	}
		
	public void OnPlayerEndAutoDrift() {
		latOffsetMult = latOffsetMultOrig;
	}

	public void OnCrash(GameObject g, float time) {
		if (GameCamera.Instance.gameObject.GetComponent<FiniteStateMachine>().State != (int) GameCamera.States.FollowVehicle) {
			return;
		}
	}

	public void OnInitRace() {
		_camInterpTimer = -1.0F;
		// The race intro starts with offsets well to one side and glides over 7 s to just behind
		// the normal position.
		sourceOffset = origSourceOffset + new Vector3(-15.0F, 1.0F, -6.0F);
		targetOffset = origTargetOffset + new Vector3(-12.0F, 0.0F, 0.0F);
		SetupCamInterp(
			origSourceOffset + new Vector3(0.0F, -0.1F, -1.4F),
			origTargetOffset,
			TimeManager.Instance.MasterSource.TotalTime,
			7.0F);
	}

	public void OnReady() {
		SetupCamInterp(
			origSourceOffset + new Vector3(0.0F, -0.05F, -1.0F),
			origTargetOffset,
			TimeManager.Instance.MasterSource.TotalTime,
			1.0F);
	}

	public void OnStartRace() {
		SetupCamInterp(origSourceOffset, origTargetOffset, TimeManager.Instance.MasterSource.TotalTime, 1.0F);
	}

	public void IsPlayerBoosting(bool value) {
		isUsingTurbo = value;
	}
}
