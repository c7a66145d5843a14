// Replacement for the studio framework's racing part: the car physics - a plain car model, not a tyre
// simulation. VehiclePhysics (racing cars: engine, gearbox, differentials, tyres) and VehiclePhysicsSimple
// (traffic) share it. Each physics step it reads the enabled VehicleInputs of the car (a VehicleAIBase
// first), changes the forward speed (throttle, brakes, drag; nitro adds power), lets the sideways speed die
// out by the tyres' grip, turns the heading by the steering scaled by speed, keeps the car on the road
// surface of the track and writes the rigidbody velocity (the rigidbody moves the transform).
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Racing;
using SBS.Racing;

namespace DALTETEC.Racing
{
	public abstract class VehiclePhysicsBase : MonoBehaviour, IVehiclePhysics
	{
		public float topSpeedKmh = 240f;
		public float acceleration = 9f;			// m/s² at full throttle from standstill, falling to 0 at top speed
		public float brakeDeceleration = 14f;	// m/s² at full brake
		public float reverseSpeedKmh = 30f;
		public float maxSteerAngle = 35f;		// degrees at walking pace; shrinks with speed
		public float maxLateralAcceleration = 25f;
		public float lateralGrip = 20f;			// 1/s: how fast sideways speed dies out
		public float steerSpeed = 4f;			// steering travel per second
		public float wheelBase = 2.6f, trackWidth = 1.6f, wheelRadius = 0.35f;
		public float groundOffset = 0.5f;		// height of the transform above the road surface

		protected Rigidbody body;
		protected VehicleTrackData trackData;
		protected float throttleIn, steeringIn, steer, forwardSpeed, wheelAngle;
		protected bool onGround = true, initialized;
		protected float[] slide;
		protected Transform[] wheelGraphics;
		protected ContactData[] contacts;
		Vector3 ownVelocity;	// used when there is no rigidbody

		protected virtual void Awake()
		{
			body = GetComponent<Rigidbody>();
			trackData = GetComponent<VehicleTrackData>();
			slide = new float[4];
			wheelGraphics = new Transform[4];
			contacts = new ContactData[4];
			for (int i = 0; i < 4; i++)
				contacts[i] = new ContactData();
		}

		protected virtual void Start()
		{
			initialized = true;
		}

		public bool Initialized { get { return initialized; } }
		public float CurrentSpeed { get { return Vector3.Dot(Vel, transform.forward); } }
		public float Speed { get { return Vel.magnitude; } }
		public DALTETECVector3 Velocity { get { return Vel; } }
		public DALTETECVector3 ForwardVector { get { return transform.forward; } }
		public float ThrottleFromInput { get { return throttleIn; } }

		Vector3 Vel
		{
			get { return body != null ? body.velocity : ownVelocity; }
			set { if (body != null) body.velocity = value; else ownVelocity = value; }
		}

		protected virtual float DriveFactor { get { return 1f; } }	// 0 in neutral
		protected virtual float NitroFactor { get { return 0f; } }
		protected virtual float GripFactor { get { return 1f; } }
		protected virtual void AfterStep(float dt) { }

		public float TopSpeed { get { return topSpeedKmh * VehicleUtils.ToMetersPerSecs * (1f + 0.5f * NitroFactor); } }

		// heading change per second (radians) at full steering and this speed
		public float MaxYawRate(float speed)
		{
			float v = Mathf.Abs(speed);
			if (v < 0.1f)
				return 0f;
			float angle = maxSteerAngle / (1f + v / 10f) * Mathf.Deg2Rad;
			return Mathf.Min(v / wheelBase * Mathf.Tan(angle), maxLateralAcceleration / v);
		}

		void ReadInputs(float dt)
		{
			VehicleInputs chosen = null;
			foreach (VehicleInputs vi in GetComponents<VehicleInputs>())
			{
				if (!vi.enabled)
					continue;
				chosen = vi;
				if (vi is VehicleAIBase)
					break;
			}
			if (chosen is VehicleAIBase)
				((VehicleAIBase)chosen).Drive(this, dt);
			throttleIn = chosen != null ? Mathf.Clamp(chosen.Throttle, -1f, 1f) : 0f;
			steeringIn = chosen != null ? Mathf.Clamp(chosen.Steering, -1f, 1f) : 0f;
		}

		protected virtual void FixedUpdate()
		{
			float dt = Time.fixedDeltaTime;
			if (dt <= 0f)
				return;
			ReadInputs(dt);
			steer = Mathf.MoveTowards(steer, steeringIn, steerSpeed * dt);

			Vector3 fwd = transform.forward;
			fwd.y = 0f;
			fwd = fwd.sqrMagnitude > 1e-4f ? fwd.normalized : Vector3.forward;
			Vector3 right = new Vector3(fwd.z, 0f, -fwd.x);
			Vector3 v = Vel;
			Vector3 pos = transform.position;

			// road surface under the car (the track's cross-section is flat)
			float groundY = pos.y;
			ContactData.SurfaceType surface = ContactData.SurfaceType.Asphalt;
			Track track = RacingManager.Instance.track;
			if (trackData != null && track != null && trackData.TrackBranch != null)
			{
				DALTETECVector3 p = pos, t = fwd;
				track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition, trackData.Trasversal, trackData.branchesMask, ref p, ref t);
				groundY = p.y + groundOffset;
				if (Mathf.Abs(trackData.Trasversal) > 1f)
					surface = ContactData.SurfaceType.Dirt;
			}

			onGround = pos.y <= groundY + 0.25f && v.y < 2f;
			if (!onGround)
			{
				// thrown up (a crash): no grip, no steering; it falls (the rigidbody's gravity) until it lands
				if (body == null || !body.useGravity)
					Vel = v = v + Physics.gravity * dt;
				if (body == null)
					transform.position += v * dt;
				forwardSpeed = Vector3.Dot(v, fwd);
				for (int i = 0; i < 4; i++)
					slide[i] = 0f;
				AfterStep(dt);
				return;
			}
			if (pos.y != groundY)
			{
				pos.y = groundY;
				transform.position = pos;
			}

			RigidbodyConstraints c = body != null ? body.constraints : RigidbodyConstraints.None;
			RigidbodyConstraints hold = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
			float fs = Vector3.Dot(v, fwd), ls = Vector3.Dot(v, right), yaw = 0f;
			if ((c & hold) == hold)
			{
				fs = 0f;
				ls = 0f;
			}
			else
			{
				fs = Longitudinal(fs, dt);
				ls *= Mathf.Exp(-lateralGrip * GripFactor * dt);
				if ((c & RigidbodyConstraints.FreezeRotationY) == 0)
					yaw = steer * MaxYawRate(fs) * Mathf.Sign(fs);
			}
			forwardSpeed = fs;
			// the velocity stays in the old heading's frame: turning makes the sideways speed the grip removes;
			// upward it cancels the rigidbody's gravity of this step
			Vel = fwd * fs + right * ls + Vector3.up * (body != null && body.useGravity ? -Physics.gravity.y * dt : 0f);

			// heading: the model's yaw; a spin the body got from outside (hits, torques) is left to the rigidbody
			// and dies out; the car is kept level
			transform.rotation = Quaternion.AngleAxis(yaw * Mathf.Rad2Deg * dt, Vector3.up) * Quaternion.LookRotation(fwd);
			if (body != null)
				body.angularVelocity = new Vector3(0f, body.angularVelocity.y * Mathf.Exp(-4f * dt), 0f);
			else
				transform.position += Vel * dt;

			for (int i = 0; i < 4; i++)
			{
				float s = Mathf.Abs(ls) / 4f;
				if (i < 2)
					s += Mathf.Abs(steer) * Mathf.Abs(fs) / 70f;
				else if (throttleIn > 0f && DriveFactor > 0f)
					s += throttleIn * Mathf.Max(0f, 1f - Mathf.Abs(fs) / 8f) * 0.8f;	// wheelspin off the line
				if (throttleIn < 0f && fs > 5f)
					s += -throttleIn * fs / 40f;	// braking
				slide[i] = s;
			}
			wheelAngle = (wheelAngle + fs * dt / wheelRadius * Mathf.Rad2Deg) % 360f;
			for (int i = 0; i < 4; i++)
			{
				Vector3 wp = GetWheelPositionPrecomputed(i);
				contacts[i].Position = wp;
				contacts[i].Normal = Vector3.up;
				contacts[i].TypeOfSurface = surface;
				if (wheelGraphics[i] != null)
				{
					wheelGraphics[i].position = wp + transform.up * wheelRadius;
					float steerAngle = i < 2 ? steer * maxSteerAngle / (1f + Mathf.Abs(fs) / 10f) : 0f;
					wheelGraphics[i].rotation = transform.rotation * Quaternion.Euler(wheelAngle, steerAngle, 0f);
				}
			}
			AfterStep(dt);
		}

		float Longitudinal(float fs, float dt)
		{
			float t = throttleIn, drive = DriveFactor;
			if (drive > 0f && t > 0.01f && fs > -0.5f)
				return fs + acceleration * drive * (1f + 2f * NitroFactor) * t * (1f - fs / TopSpeed) * dt;
			if ((t > 0.01f && fs < -0.5f) || (t < -0.01f && fs > 0.5f))
				return Mathf.MoveTowards(fs, 0f, brakeDeceleration * Mathf.Abs(t) * dt);
			if (drive > 0f && t < -0.01f)
				return Mathf.MoveTowards(fs, -reverseSpeedKmh * VehicleUtils.ToMetersPerSecs, acceleration * 0.5f * -t * dt);
			// rolling resistance and air drag; a nearly stopped car holds still
			return Mathf.MoveTowards(fs, 0f, (Mathf.Abs(fs) < 0.5f ? 5f : 0.6f + 0.0004f * fs * fs) * dt);
		}

		// wheel 0 front left, 1 front right, 2 rear left, 3 rear right: the contact point on the road
		public DALTETECVector3 GetWheelPositionPrecomputed(int wheel)
		{
			Vector3 local = new Vector3((wheel % 2 == 0 ? -0.5f : 0.5f) * trackWidth, -groundOffset, (wheel < 2 ? 0.5f : -0.5f) * wheelBase);
			return transform.position + transform.rotation * local;
		}

		public ContactData GetWheelContactProperties(int wheel)
		{
			return onGround ? contacts[wheel] : null;
		}

		public bool wheelOnGround(int wheel)
		{
			return onGround;
		}

		// 0 = rolling; 0.65 and more screeches: sideways slip, steering at speed, braking, wheelspin
		public float GetTyreSlide(int wheel)
		{
			return slide[wheel];
		}

		// the physics places and turns this wheel's graphics
		public void SetWheelGraphics(int wheel, Transform graphics)
		{
			wheelGraphics[wheel] = graphics;
		}

		public void resetWheels()
		{
			for (int i = 0; i < 4; i++)
				slide[i] = 0f;
			wheelAngle = 0f;
			steer = 0f;
		}

		public void ResetInputs()
		{
			throttleIn = 0f;
			steeringIn = 0f;
			steer = 0f;
		}

		public void ResetPhysics()
		{
			Vel = Vector3.zero;
			if (body != null)
				body.angularVelocity = Vector3.zero;
			forwardSpeed = 0f;
			resetWheels();
			ResetInputs();
		}

		void ResetWheels()
		{
			resetWheels();
		}
	}
}

// The racing cars' physics.
public class VehiclePhysics : VehiclePhysicsBase
{
	public VehicleUtils.Traction traction = VehicleUtils.Traction.RearWheelDrive;
	public float finalDrive = 3.5f;

	Engine engine;
	GearBox gearBox;
	Differential[] differentials;
	Tyre[] tyres;

	public Engine Engine { get { return engine; } }
	public GearBox GearBox { get { return gearBox; } }
	public Differential[] Differentials { get { return differentials; } }
	public Tyre[] Tyres { get { return tyres; } }
	public VehicleUtils.Traction Traction { get { return traction; } }
	public bool AutoShiftEnabled { get; set; }
	public float EngineNitroPower { get; set; }	// 0 = off; 0.3 adds 60% power and 15% top speed
	public float Grip { get; set; }				// multiplies the tyres' grip

	protected override void Awake()
	{
		base.Awake();
		engine = new Engine();
		engine.SetRPM(engine.idleRPM);
		gearBox = new GearBox();
		differentials = new Differential[] { new Differential(finalDrive), new Differential(finalDrive), new Differential(finalDrive) };
		tyres = new Tyre[] { new Tyre(), new Tyre(), new Tyre(), new Tyre() };
		AutoShiftEnabled = true;
		Grip = 1f;
	}

	protected override float DriveFactor
	{
		get { return gearBox.CurrentGear == 0 ? 0f : differentials[(int)traction].FinalDrive / finalDrive; }
	}

	protected override float NitroFactor { get { return EngineNitroPower; } }

	protected override float GripFactor
	{
		get
		{
			float g = 0f;
			foreach (Tyre t in tyres)
				g += t.lateralParams[2];
			return Grip * g / (4f * Tyre.DefaultLateralGrip);
		}
	}

	protected override void AfterStep(float dt)
	{
		float band = TopSpeed / gearBox.gears;
		float v = Mathf.Abs(forwardSpeed);
		if (AutoShiftEnabled)
			gearBox.ChangeGear(forwardSpeed < -0.5f ? -1 : 1 + (int)(v / band));
		int g = gearBox.CurrentGear;
		float fraction = g < 0 ? v / (reverseSpeedKmh * VehicleUtils.ToMetersPerSecs) : (v - (g - 1) * band) / band;
		engine.Step(Mathf.Max(0f, throttleIn), onGround && g != 0, 0.35f + 0.6f * Mathf.Clamp01(fraction), dt);
	}

	public void RefreshTyreParams(int wheel, float[] longitudinalParams, float[] lateralParams, float[] alignParams)
	{
		tyres[wheel].longitudinalParams = longitudinalParams;
		tyres[wheel].lateralParams = lateralParams;
		tyres[wheel].alignParams = alignParams;
	}

	// levels the car and stops any spin
	public void StopRearing()
	{
		Vector3 f = transform.forward;
		f.y = 0f;
		if (f.sqrMagnitude > 1e-4f)
			transform.rotation = Quaternion.LookRotation(f);
		if (body != null)
			body.angularVelocity = Vector3.zero;
	}
}

// The traffic cars' physics: the same model, tuned slower.
public class VehiclePhysicsSimple : VehiclePhysicsBase
{
	public VehiclePhysicsSimple()
	{
		topSpeedKmh = 170f;
		acceleration = 6f;
	}
}
