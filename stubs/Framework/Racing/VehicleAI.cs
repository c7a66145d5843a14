// Replacement for the studio framework's racing part: car inputs (VehicleInputs), the low-level AI driver
// (VehicleAIBase), its neighbour sensor (VehicleAISensor) and VehicleRestore.
using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Racing;

// An input source of a car: throttle -1..1 (negative brakes, then reverses), steering -1..1 (positive right).
// The car's physics reads the enabled one (a VehicleAIBase before the others).
public class VehicleInputs : MonoBehaviour
{
	float throttle, steering;

	public virtual float Throttle { get { return throttle; } set { throttle = value; } }
	public virtual float Steering { get { return steering; } set { steering = value; } }
}

// While enabled, drives the car toward targetPosition (world) at targetSpeed (m/s): the physics asks it
// for inputs each step. A car that should move but stays below 1 m/s for timeToStartStuck seconds
// backs up for reverseTime seconds, steering the other way.
public class VehicleAIBase : VehicleInputs
{
	public Vector3 targetPosition;
	public float targetSpeed;
	public bool forceBrake;			// brake hard to reach targetSpeed (else small overspeed just rolls off)
	public float timeToStartStuck = 2f;
	public float reverseTime = 1.5f;
	[NonSerialized] public VehicleAISensor sensor;

	float stuckTime, reversing;
	Vector3 resetTarget;	// no steering while the target is still the one Reset left

	void Awake()
	{
		sensor = GetComponentInChildren<VehicleAISensor>();
		if (sensor == null)
			sensor = gameObject.AddComponent<VehicleAISensor>();
		Reset();
	}

	public void Reset()
	{
		targetSpeed = 0f;
		forceBrake = false;
		Throttle = 0f;
		Steering = 0f;
		targetPosition = resetTarget = transform.position;
		ResetStuck();
	}

	public void ResetStuck()
	{
		stuckTime = 0f;
		reversing = 0f;
	}

	public void Drive(VehiclePhysicsBase car, float dt)
	{
		float v = car.CurrentSpeed;
		// aim the direction of travel (heading plus slip) at the target
		Vector3 fwd = v > 3f ? (Vector3)car.Velocity : transform.forward;
		fwd.y = 0f;
		fwd.Normalize();
		Vector3 to = targetPosition - transform.position;
		to.y = 0f;
		float steer = 0f;
		if (targetPosition != resetTarget && to.sqrMagnitude > 0.25f)
		{
			// pure pursuit: the turn rate that reaches the target on an arc, over what full steering gives
			float alpha = Mathf.Atan2(fwd.z * to.x - fwd.x * to.z, Vector3.Dot(fwd, to));
			float speed = Mathf.Max(Mathf.Abs(v), 3f);
			steer = Mathf.Abs(alpha) > Mathf.PI * 0.5f ? Mathf.Sign(alpha)
				: Mathf.Clamp(2f * speed * Mathf.Sin(alpha) / to.magnitude / car.MaxYawRate(speed), -1f, 1f);
		}
		float err = targetSpeed - v;
		float throttle = Mathf.Clamp(err * 0.5f, -1f, 1f);
		if (throttle < 0f && !forceBrake && err > -3f)
			throttle = 0f;
		if (targetSpeed < 0.5f && Mathf.Abs(v) < 1f)
			throttle = 0f;

		Rigidbody body = GetComponent<Rigidbody>();
		bool free = body == null || body.constraints == RigidbodyConstraints.None;
		if (reversing > 0f)
		{
			reversing -= dt;
			throttle = -1f;
			steer = -steer;
		}
		else if (free && targetSpeed > 3f && Mathf.Abs(v) < 1f)
		{
			stuckTime += dt;
			if (stuckTime > timeToStartStuck)
			{
				reversing = reverseTime;
				stuckTime = 0f;
			}
		}
		else
			stuckTime = 0f;
		Throttle = throttle;
		Steering = steer;
	}
}

// The nearest vehicle (racing car or traffic car) in each region around the car, in the track's frame at the
// car (its VehicleTrackData's TokenTangent, else the car's forward): z along the track, x to its right, metres.
// So a car driving against the track has the cars ahead of it in REAR. Recomputed once a frame.
public class VehicleAISensor : MonoBehaviour
{
	public enum Region { FW, FL, FR, L, R, FRONT, REAR, WING_LEFT, WING_RIGHT, NearBackMid, NearBackSides }

	// zMin, zMax, xMin, xMax per region; NearBackSides takes either side (|x|)
	static readonly float[,] box = {
		{ 2.2f, 100f, -2.5f, 2.5f },	// FW: ahead in the lane (not alongside: more than half a car ahead)
		{ -2f, 100f, -10f, -1.5f },		// FL
		{ -2f, 100f, 1.5f, 10f },		// FR
		{ -6f, 6f, -8f, -1f },			// L: alongside
		{ -6f, 6f, 1f, 8f },			// R
		{ 0f, 60f, -2f, 2f },			// FRONT
		{ -60f, 0f, -2f, 2f },			// REAR
		{ -8f, 8f, -6f, -1f },			// WING_LEFT
		{ -8f, 8f, 1f, 6f },			// WING_RIGHT
		{ -10f, 0f, -1.5f, 1.5f },		// NearBackMid: just behind
		{ -10f, 0f, 1.5f, 4f },			// NearBackSides
	};

	GameObject vehicle;
	GameObject[] nearest;
	int frame = -1;

	void Awake()
	{
		Reset();
	}

	public void Reset()
	{
		nearest = new GameObject[box.GetLength(0)];
		frame = -1;
	}

	public GameObject GetNearestNeighbour(Region region)
	{
		if (frame != Time.frameCount)
			Scan();
		return nearest[(int)region];
	}

	void Scan()
	{
		frame = Time.frameCount;
		int n = box.GetLength(0);
		float[] best = new float[n];
		for (int i = 0; i < n; i++)
		{
			best[i] = float.MaxValue;
			nearest[i] = null;
		}
		if (vehicle == null)
		{
			// the vehicle is the object with the physics, this one or a parent
			Transform t = transform;
			while (t.parent != null && t.GetComponent<VehiclePhysicsBase>() == null)
				t = t.parent;
			vehicle = t.GetComponent<VehiclePhysicsBase>() != null ? t.gameObject : gameObject;
		}
		Transform me = vehicle.transform;
		VehicleTrackData trackData = vehicle.GetComponent<VehicleTrackData>();
		Vector3 fwd = trackData != null ? (Vector3)trackData.TokenTangent : me.forward;
		fwd.y = 0f;
		fwd.Normalize();
		Vector3 right = new Vector3(fwd.z, 0f, -fwd.x);
		List<GameObject> others = new List<GameObject>();
		foreach (VehicleRaceData rd in RacingManager.Instance.vehicles)
			if (rd != null)
				others.Add(rd.gameObject);
		others.AddRange(VehiclesManager.Instance.vehicles);
		foreach (GameObject go in others)
		{
			if (go == null || go == vehicle || !go.activeInHierarchy)
				continue;
			Vector3 d = go.transform.position - me.position;
			float x = Vector3.Dot(d, right), z = Vector3.Dot(d, fwd), sq = d.sqrMagnitude;
			for (int i = 0; i < n; i++)
			{
				float lx = i == (int)Region.NearBackSides ? Mathf.Abs(x) : x;
				if (z >= box[i, 0] && z <= box[i, 1] && lx >= box[i, 2] && lx <= box[i, 3] && sq < best[i])
				{
					best[i] = sq;
					nearest[i] = go;
				}
			}
		}
	}
}

// While enabled, puts the car back on the road (facing along it, stopped) when it has been overturned or
// far off the road for waitTime seconds, or stuck (wanting to move, not moving) for stuckTime seconds.
public class VehicleRestore : MonoBehaviour
{
	public float waitTime = 3f;
	public float stuckTime = 6f;

	VehiclePhysicsBase car;
	VehicleTrackData trackData;
	float badFor, stuckFor;

	void Awake()
	{
		car = GetComponent<VehiclePhysicsBase>();
		trackData = GetComponent<VehicleTrackData>();
	}

	void OnEnable()
	{
		badFor = stuckFor = 0f;
	}

	void FixedUpdate()
	{
		if (car == null || trackData == null || trackData.TrackBranch == null)
			return;
		Rigidbody body = GetComponent<Rigidbody>();
		if (body != null && body.constraints != RigidbodyConstraints.None)
		{
			badFor = stuckFor = 0f;
			return;
		}
		float dt = Time.fixedDeltaTime;
		badFor = transform.up.y < 0.5f || Mathf.Abs(trackData.Trasversal) > 1.5f ? badFor + dt : 0f;
		stuckFor = car.Speed < 1f && Mathf.Abs(car.ThrottleFromInput) > 0.3f ? stuckFor + dt : 0f;
		if (badFor > waitTime || stuckFor > stuckTime)
			Restore();
	}

	public void Restore()
	{
		DALTETECVector3 p = transform.position, t = transform.forward;
		RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition, Mathf.Clamp(trackData.Trasversal, -0.75f, 0.75f), trackData.branchesMask, ref p, ref t);
		Vector3 fwd = t;
		if (Vector3.Dot(fwd, transform.forward) < 0f)
			fwd = -fwd;
		transform.position = (Vector3)p + Vector3.up * car.groundOffset;
		transform.rotation = Quaternion.LookRotation(fwd);
		car.ResetPhysics();
		VehicleAIBase ai = GetComponent<VehicleAIBase>();
		if (ai != null)
			ai.ResetStuck();
		badFor = stuckFor = 0f;
	}
}
