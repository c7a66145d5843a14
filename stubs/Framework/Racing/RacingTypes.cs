// Replacement for the studio framework's racing part: small racing types - IVehiclePhysics, ContactData,
// Tyre (DALTETEC.Racing), Engine, GearBox, Differential (SBS.Racing), VehicleUtils, VehicleParameters,
// VehiclesManager and MovableLevelObject.
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.Racing
{
	public interface IVehiclePhysics
	{
		float CurrentSpeed { get; }			// signed forward speed, m/s
		DALTETECVector3 Velocity { get; }	// m/s
	}

	// What a wheel touches.
	public class ContactData
	{
		// the value is also the wheel's particle slot
		public enum SurfaceType { Invalid = -1, Dirt = 0, Asphalt = 1, Snow = 2 }

		public DALTETECVector3 Position { get; set; }
		public DALTETECVector3 Normal { get; set; }
		public SurfaceType TypeOfSurface { get; set; }
	}

	// Tyre parameter curves; entry 2 of each is the grip. The car model scales its grip by the lateral one.
	public class Tyre
	{
		public const float DefaultLateralGrip = 3000f;

		public float[] longitudinalParams = new float[18];
		public float[] lateralParams = new float[15];
		public float[] alignParams = new float[18];

		public Tyre()
		{
			longitudinalParams[2] = 4000f;
			lateralParams[2] = DefaultLateralGrip;
			alignParams[2] = 1f;
		}
	}
}

namespace SBS.Racing
{
	public class Engine
	{
		public float idleRPM = 900f, maxRPM = 8500f;
		float rpm, throttle;

		public float RPM { get { return rpm; } }
		public float Throttle { get { return throttle; } }	// applied throttle 0..1

		public void SetRPM(float value) { rpm = value; }

		// One step: in neutral (or off the ground) the revs follow the throttle, in gear the speed
		// (gearFraction 0..1 through the gear's speed band).
		public void Step(float throttleValue, bool inGear, float gearFraction, float dt)
		{
			throttle = throttleValue;
			float target = idleRPM + (maxRPM - idleRPM) * (inGear ? gearFraction : throttle);
			rpm = Mathf.MoveTowards(rpm, target, (target > rpm ? 8000f : 4000f) * dt);
		}
	}

	// Gear -1 is reverse, 0 neutral (no drive), 1..gears forward.
	public class GearBox
	{
		public int gears = 6;
		int current = 1;

		public int CurrentGear { get { return current; } }

		public void ChangeGear(int gear) { current = Mathf.Clamp(gear, -1, gears); }
	}

	public class Differential
	{
		public float FinalDrive { get; set; }

		public Differential(float finalDrive) { FinalDrive = finalDrive; }
	}
}

public static class VehicleUtils
{
	public const float ToKmh = 3.6f;
	public const float ToMetersPerSecs = 1f / 3.6f;

	// index into VehiclePhysics.Differentials
	public enum Traction { FrontWheelDrive, RearWheelDrive, AllWheelDrive }
	public enum WheelPos { FrontLeft, FrontRight, RearLeft, RearRight }
}

public class VehicleParameters
{
	// wheel indices of VehiclePhysics
	public enum WheelPositionTuple { FRONT_LEFT, FRONT_RIGHT, REAR_LEFT, REAR_RIGHT }
}

// Registry of the non-racing vehicles (traffic) and their wheel layout; the AI sensors look at them.
public class VehiclesManager
{
	public enum WheelsPosition { FRONT, BACK }

	public class WheelsDesc
	{
		public int type, firstWheel, count;

		public WheelsDesc(int type, int firstWheel, int count) { this.type = type; this.firstWheel = firstWheel; this.count = count; }
	}

	static VehiclesManager instance;
	public static VehiclesManager Instance { get { if (instance == null) instance = new VehiclesManager(); return instance; } }

	public List<GameObject> vehicles = new List<GameObject>();
	public Dictionary<GameObject, WheelsDesc[]> wheels = new Dictionary<GameObject, WheelsDesc[]>();

	public void AddVehicle(GameObject vehicle)
	{
		vehicles.RemoveAll(v => v == null);
		if (!vehicles.Contains(vehicle))
			vehicles.Add(vehicle);
	}

	public void SetWheels(GameObject vehicle, WheelsPosition position, WheelsDesc desc)
	{
		WheelsDesc[] w;
		if (!wheels.TryGetValue(vehicle, out w))
			wheels[vehicle] = w = new WheelsDesc[2];
		w[(int)position] = desc;
	}
}

// A pooled object that is placed in the level at run time; Initialize records its pose as the one to return to.
public class MovableLevelObject : MonoBehaviour
{
	public bool initialized;
	public Vector3 initialPosition;
	public Quaternion initialRotation;

	public void Initialize()
	{
		initialPosition = transform.position;
		initialRotation = transform.rotation;
		initialized = true;
	}
}
