/*
 * Drives one pooled traffic car along the track's branches. A "Spawn" message places the car in a
 * lane, and the lane sets its transversal offset, its travel direction and a random cruise speed.
 * Each frame, Update spins the wheels and blends any lane change in progress. It then reads the AI
 * sensor's neighbours to pick a speed limit, an overtaking lane or a yielding lane, and gives
 * VehicleAIBase a point ahead on the track along with a target speed. Collision and explosion
 * callbacks pass damage to Health; Die stops the car and plays an explosion, and Deactivate clears
 * its motion before the manager returns it to the pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.Racing;
using DALTETEC.Math;

public class TrafficCar : MonoBehaviour
{

    //-------------------------------

    public class SpawnData
    {
        /// <summary>
        /// Branch, distance along the track and lane (0 to 3) that Spawn uses to place the car;
        /// Spawn moves trackPos forward when it retries a blocked spot.
        /// </summary>
        public TrackBranch trackBranch;
        public float trackPos;
        public int roadLane;
    }

    //------------------------------------------------
    //		publics
    //------------------------------------------------

    public float lookAheadDistance = 25.0f;
    /// <summary>
    /// Base look-ahead in metres and extra metres per m/s of speed. Update cuts them to 30% and 10%
    /// on curve tokens.
    /// </summary>
    public float lookAheadSpeedFactor = 1.5f;

    /// <summary>
    /// Bounds in km/h for the random cruise speed picked in Spawn; lanes 0 and 1 then get 85% of
    /// it.
    /// </summary>
    public float cruiseSpeedKmhMin = 130.0f;
    public float cruiseSpeedKmhMax = 150.0f;
    /// <summary>
    /// Written to the rigidbody on every Spawn.
    /// </summary>
    public Vector3 centerOfMass = new Vector3();

    protected static float maxCarInFrontDistance = 20.0f;
    /// <summary>
    /// A lane change only starts when the car's own speed is at least this value in m/s.
    /// </summary>
    protected static float minVelocityToChangeLane = 60.0f * VehicleUtils.ToMetersPerSecs;
    protected static float minRelVelToSurpass = 6.0f * VehicleUtils.ToMetersPerSecs;
    /// <summary>
    /// Seconds a lane change takes. It is also the time-to-contact limit that decides whether a
    /// change is started.
    /// </summary>
    protected static float changeLaneDuration = 1.0f;

    /// <summary>
    /// Prefab that Die instantiates as the explosion effect.
    /// </summary>
    public GameObject explSource;
    public VehicleTrackData trackData;

    /// <summary>
    /// Text for inspection only, holding the reason for this frame's speed limit; rewritten on
    /// every Update that gets past the token check.
    /// </summary>
    public string debugVehicleInFront;

    //------------------------------------------------
    //		accessors
    //------------------------------------------------

    public float TrackPosition { get { return trackData.TrackPosition; } }
    /// <summary>
    /// Either 1 or -1 once spawned, taken from the lane by GetDirectionFromLane.
    /// </summary>
    public float Direction { get { return direction; } }
    /// <summary>
    /// changeLaneStartTime is set to -1 when idle and to the start time while a lane change runs.
    /// </summary>
    public bool IsChangingLane { get { return changeLaneStartTime > 0.0f; } }

    //------------------------------------------------
    //		privates & protecteds
    //------------------------------------------------

    [NonSerialized]
    public bool used = false;

    /// <summary>
    /// Set by TrafficManager when it hands this car out. OnHitWithDamage ignores hits in the first
    /// second after it, and the manager keeps the car for carMinLifeTime after it.
    /// </summary>
    [NonSerialized]
    public float spawnTime = 0.0f; // quando viene spawnata, cioe' ri-buttata in pista dalla stanza 

    /// <summary>
    /// Lane index 0 to 3; -1 until the first Spawn.
    /// </summary>
    protected int currentLane = -1;
    /// <summary>
    /// Negative means no lane change is running. Update uses it with changeLaneDuration to blend
    /// trasversal from prevTrasversal to targetTrasversal.
    /// </summary>
    protected float changeLaneStartTime = -1.0f;

    protected TR3_SoundsManager soundsManager;
    protected VehiclePhysicsSimple controller;
    protected VehicleAIBase aiBase;
    protected Health healthRef;
    protected float cruiseSpeedKmh;
    protected float trasversal; // current trasversal position. Test change with targetTrasversal.
    /// <summary>
    /// Transversal value where the current lane change began; the blend starts from it.
    /// </summary>
    protected float prevTrasversal;
    protected float targetTrasversal; // target trasversal position. 
    protected float direction; // 1=in the same direction of the branch, -1=in the opposite direction.

    protected GameObject explGo;
    protected bool _aiEnabled;

    /// <summary>
    /// Set again by Spawn, so the first Update after a spawn does nothing.
    /// </summary>
    protected bool firstFrame = true;
    /// <summary>
    /// Time of the last hit from the player's car. Walls only do damage within 2 s of it.
    /// </summary>
    protected float hitPlayerTimer = -1.0f;
    /// <summary>
    /// Time of any hit. The velocity correction at the end of Update waits 1 s after it.
    /// </summary>
    protected float hitTimer = -1.0f;

    protected Transform chassis;
    /// <summary>
    /// Child of the chassis named "truck_tank", if there is one. The rear wheels' positions and
    /// directions are stored in its local space.
    /// </summary>
    protected Transform tankRef;
    protected float tankRefAngle;
    protected List<Vector3> wheelsBackTankRelativePos = new List<Vector3>();
    protected List<Vector3> wheelsBackTankRelativeDir = new List<Vector3>();
    protected List<Transform> wheelsBack = new List<Transform>();
    protected List<Transform> wheelsMiddle = new List<Transform>();

    protected Transform wheelsFront;
    protected float wheelsFrontRadius;

    /// <summary>
    /// Shared by back and middle wheels; the last matching child sets it.
    /// </summary>
    protected float wheelsBackRadius;

    protected GameObject shadow;

    protected bool died = false;
    protected float diedTimer = -1.0f;

    /// <summary>
    /// While the master time is below this value, Update forces the target speed to zero. Spawn
    /// resets it to 0.
    /// </summary>
    protected float stopEndTime = 0.0f;
	
    /// <summary>
    /// Switched by ChangeRoadLineEnabled. When false, no new overtaking or yielding lane change
    /// starts.
    /// </summary>
    protected bool changeRoadLineEnabled = true;

    //------------------------------------------------
    //		methods
    //------------------------------------------------
    private void Awake()
    {
        // Looks up the sibling components once, and sorts the wheel and chassis meshes under
        // "TrafficCar_gfx" by name.
        trackData = this.gameObject.GetComponent<VehicleTrackData>();
        controller = gameObject.GetComponent<VehiclePhysicsSimple>();
        aiBase = gameObject.GetComponent<VehicleAIBase>();
        healthRef = gameObject.GetComponent<Health>();

        var gfx = transform.FindChild("TrafficCar_gfx");
        foreach (Transform child in gfx)
        {
            // A name ending in "wheel_f" marks the single front wheel; a later match replaces an
            // earlier one. The radius is half the renderer's world-space height.
            if (child.name.EndsWith("wheel_f"))
            {
                wheelsFront = child;
                wheelsFrontRadius = wheelsFront.renderer.bounds.size.y * 0.5f;
            }
            else if (child.name.Contains("wheel_b"))
            {
                wheelsBack.Add(child);
                wheelsBackRadius = child.renderer.bounds.size.y * 0.5f;
            }
            else if (child.name.Contains("wheel_m"))
            {
                wheelsMiddle.Add(child);
                wheelsBackRadius = child.renderer.bounds.size.y * 0.5f;
            }
            else if (child.name.Contains("chassis"))
            {
                chassis = child;
            }
        }

        // Must run after the loop above, because the tank mapping below reads wheelsBack, which
        // that loop fills.
        foreach (Transform chassisChild in chassis)
        {
            if (chassisChild.name.Equals("truck_tank"))
            {
                tankRef = chassisChild;
                tankRefAngle = 0.0f;

                // remap rear wheels to the tanker space
                for (var i = 0; i < wheelsBack.Count; i++)
                {
                    // Position and forward direction of each rear wheel in the tank's local space,
                    // stored in the same order as wheelsBack.
                    wheelsBackTankRelativePos.Add(tankRef.InverseTransformPoint(wheelsBack[i].transform.position));
                    wheelsBackTankRelativeDir.Add(tankRef.InverseTransformDirection(wheelsBack[i].forward));
                }
            }
        }
    }

    // Use this for initialization
    private void Start()
    {

        // Registers the car with VehiclesManager and gives it front and back wheel descriptors,
        // then asks the physics and wheel components, by message, to reset.
        VehiclesManager.Instance.AddVehicle(gameObject);
        VehiclesManager.Instance.SetWheels(gameObject, VehiclesManager.WheelsPosition.FRONT, new VehiclesManager.WheelsDesc(0, 0, 2));
        VehiclesManager.Instance.SetWheels(gameObject, VehiclesManager.WheelsPosition.BACK, new VehiclesManager.WheelsDesc(0, 2, 2));

        gameObject.SendMessage("ResetPhysics");
        gameObject.SendMessage("ResetWheels");
    }	

    /// <summary>
    /// Turns collision hits into Health damage. A hit by an object that has PlayerCollisionHandler
    /// does its full intensity. A wall hit is doubled if the player hit this car less than 2 s
    /// before; otherwise it is zeroed. Example: intensity 30 and a player hit 1.5 s earlier gives
    /// 60. Other objects do nothing.
    /// </summary>
    private void OnHitWithDamage(VehicleCollisionsManager.VehicleCollisionHit vehicleCollisionHit)
    {
        // Ignores hits in the first second after a spawn, while the car may still be settling into
        // its placed position.
        if (TimeManager.Instance.MasterSource.TotalTime - spawnTime < 1.0f)
        {
            return;
        }

        var playerCollisionHandler = vehicleCollisionHit.go.GetComponent<PlayerCollisionHandler>();
        var isCarHit = playerCollisionHandler != null;
        var curTime = TimeManager.Instance.MasterSource.TotalTime;
        // Recorded for every hit past the spawn grace period, including walls and other objects;
        // it pauses the velocity correction in Update.
        this.hitTimer = curTime;
        if (!isCarHit)
        {
            if (vehicleCollisionHit.go.collider.name.StartsWith("Wall"))
            {
                // ApplyDamage is still called when the result is 0.
                var totalIntensity = vehicleCollisionHit.intensity;
                if (curTime - this.hitPlayerTimer < 2.0f )
                {
                    totalIntensity *= 2.0f;
                }
                else
                {
                    totalIntensity = 0.0f;
                }
                healthRef.ApplyDamage( totalIntensity, vehicleCollisionHit.collision.impactForceSum);  
            }
            return;
        }


        if( isCarHit ){
            // Always true here, since the non-car case has already returned.
            this.hitPlayerTimer = curTime;
        }

        if (vehicleCollisionHit.intensity > 0.0f)
        {
            healthRef.ApplyDamage( vehicleCollisionHit.intensity,  new Vector3() );
        }
    }

    /// <summary>
    /// Maps lanes 0, 1, 2, 3 to transversal offsets -0.75, -0.25, 0.25, 0.75 across the road; any
    /// other value gives 0.
    /// </summary>
    public static float GetTrasversalFromLane(int roadLane)
    {
        switch (roadLane)
        {
            case 0:		return -0.75f;
            case 1:		return -0.25f;
            case 2:		return 0.25f;
            case 3:		return 0.75f;
            default:
                break;
        }
        return 0.0f;
    }

    // direction=1 -> get forward branches
    public static float GetDirectionFromLane(int roadLane)
    {

        // Lanes 0 and 1 drive against the branch (-1) and lanes 2 and 3 along it (+1); any other
        // value gives 0.
        switch (roadLane)
        {
            case 0:		return -1.0f;
            case 1:		return -1.0f;
            case 2:		return 1.0f;
            case 3:		return 1.0f;
            default:
                break;
        }

        return 0.0f;
    }

    // return the suitable lane to surpass the vehicle. you must move from and to the opposite direction (between 1 and 2).
    public static int GetSurpassLane(int currentLane)
    {

        // Only the outer lanes have an overtaking move: 0 to 1 and 3 to 2, each toward the centre
        // but keeping the same direction. Inner lanes and unknown values give -1.
        switch (currentLane)
        {
            case 0:		return 1;
            case 1:		return -1;
            case 2:		return -1;
            case 3:		return 2;
            default:
                break;
        }

        return -1;
    }

    public static int GetLowSpeedLane(int currentLane)
    {

        // The reverse of GetSurpassLane: inner lane 1 yields to 0, and 2 yields to 3. Outer lanes
        // give -1.
        switch (currentLane)
        {
            case 0:		return -1;
            case 1:		return 0;
            case 2:		return 3;
            case 3:		return -1;
            default:
                break;
        }

        return -1;
    }

    /// <summary>
    /// Runs the car's per-frame driving. It returns early on the first frame after a spawn, after
    /// death (holding the target speed at 0), and, after spinning the wheels, when the car has no
    /// track token.
    /// </summary>
    private void Update()
    {
        float time=TimeManager.Instance.MasterSource.TotalTime;
        float deltaTime=TimeManager.Instance.MasterSource.DeltaTime;

        if (firstFrame)
        {
            firstFrame = false;
            return;
        }

        if (died)
        {
            aiBase.targetSpeed = 0.0f;

            return;
        }
		
        // WHEELS
        if( wheelsFront != null )
        {
            // Rolls the wheel by distance travelled over radius, turned into degrees. Example: 20
            // m/s for 0.02 s on a 0.4 m radius gives 1 rad, about 57.3°.
            Quaternion q = Quaternion.AngleAxis((controller.CurrentSpeed * deltaTime) * DALTETECMath.ToDegrees / wheelsFrontRadius, Vector3.right);
            wheelsFront.localRotation = wheelsFront.localRotation * q;
        }

        foreach (var wheelBack in wheelsBack)
        {
            Quaternion q = Quaternion.AngleAxis((controller.CurrentSpeed * deltaTime) * DALTETECMath.ToDegrees / wheelsBackRadius, Vector3.right);
            wheelBack.localRotation = wheelBack.localRotation * q;
        }

        foreach (var wheelMid in wheelsMiddle)
        {
            Quaternion q = Quaternion.AngleAxis((controller.CurrentSpeed * deltaTime) * DALTETECMath.ToDegrees / wheelsBackRadius, Vector3.right);
            wheelMid.localRotation = wheelMid.localRotation * q;
        }

        // Without a token there is no branch position, so the car keeps its last AI targets.
        bool hasTokenAssigned = (trackData.Token != null);
        if (!hasTokenAssigned) {
            return;
        }

		
        if (changeLaneStartTime > 0.0f)
        {

            // Blends linearly over changeLaneDuration. Example: from -0.75 to -0.25, 0.5 s in,
            // gives k = 0.5 and trasversal -0.5. Once k reaches 1 the change ends, and both values
            // are set to the target.
            var k = (TimeManager.Instance.MasterSource.TotalTime - changeLaneStartTime) / changeLaneDuration;
            if (k >= 1.0f)
            {
                changeLaneStartTime = -1.0f;
                trasversal = prevTrasversal = targetTrasversal;
            }
            else
            {
                trasversal = targetTrasversal * k + prevTrasversal * (1.0f - k);
            }
        }

        // The sensor regions lie along the track, not the car's body. For a car driving against the
        // branch (direction < 0), "front" along its travel is the sensor's REAR.
        GameObject frontTrackGo = aiBase.sensor.GetNearestNeighbour(direction >= 0.0f ? VehicleAISensor.Region.FRONT : VehicleAISensor.Region.REAR);
        GameObject rearTrackGo = aiBase.sensor.GetNearestNeighbour(direction >= 0.0f ? VehicleAISensor.Region.REAR : VehicleAISensor.Region.FRONT);//if vehicle.direction<0 then rear becomes front
        GameObject tangentRightGo = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.WING_RIGHT);
        GameObject tangentLeftGo = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.WING_LEFT);

        var carInFront = null == frontTrackGo ? null : frontTrackGo.GetComponent<TrafficCar>();
        var carInRear = null == rearTrackGo ? null : rearTrackGo.GetComponent<TrafficCar>();
        // Gap along this car's travel direction; positive when the other car is ahead. Example:
        // direction -1, self at 100 and front at 80 gives 20.
        float delta = null == carInFront ? 0.0f : (carInFront.TrackPosition - TrackPosition) * direction;
        float deltaRear = null == carInRear ? 0.0f : (carInRear.TrackPosition - TrackPosition) * direction;
        // Index 0 is the left wing and index 1 the right wing. Lane numbers grow to the track's right,
        // as the wings do whichever way the car drives, so a higher lane is checked on index 1.
        TrafficCar[] tangentCars = { ((null == tangentLeftGo) ? null : tangentLeftGo.GetComponent<TrafficCar>()), ((null == tangentRightGo) ? null : tangentRightGo.GetComponent<TrafficCar>()) };
        // Slot i holds VehiclePhysics for the wing object, or its VehiclePhysicsSimple only when
        // that object is not a TrafficCar. A non-null slot or a tangent car on the side being
        // moved to blocks a lane change.
        IVehiclePhysics[] vehicleCollidersPhysics = new IVehiclePhysics[ tangentCars.Length];
        IVehiclePhysics frontCarPhysics = null;
        if (tangentLeftGo != null) {
			vehicleCollidersPhysics [0] = tangentLeftGo.GetComponent<VehiclePhysics> ();
			if ( (vehicleCollidersPhysics [0] == null) && (null == tangentCars [0])) {
				vehicleCollidersPhysics [0] = tangentLeftGo.GetComponent<VehiclePhysicsSimple> ();
			}
        }
        if( tangentRightGo != null) {
			vehicleCollidersPhysics [1] = tangentRightGo.GetComponent<VehiclePhysics> ();
			if ( (vehicleCollidersPhysics [1] == null) && (null == tangentCars [1])) {
				vehicleCollidersPhysics [1] = tangentRightGo.GetComponent<VehiclePhysicsSimple> ();
			}
		}

        // Same rule for the car ahead. A plain TrafficCar with no VehiclePhysics leaves this null
        // and goes to the carInFront branch instead.
        if (frontTrackGo != null) {

			frontCarPhysics = frontTrackGo.GetComponent<VehiclePhysics> ();
            if ( (frontCarPhysics == null) && (null == carInFront) ) {
				frontCarPhysics = frontTrackGo.GetComponent<VehiclePhysicsSimple>();
			}
        }

		// Starts from the cruise speed in m/s, and each branch below may only lower it.
		float maxSpeed = cruiseSpeedKmh * VehicleUtils.ToMetersPerSecs;
        debugVehicleInFront =string.Empty;
		if (frontCarPhysics != null) {
			// Follows a physics vehicle ahead at its speed along the track in this car's
			// direction, clamped to between 0 and cruise. A vehicle ahead that is moving the other
			// way therefore gives 0.
			maxSpeed = Mathf.Clamp(DALTETECVector3.Dot (frontCarPhysics.Velocity, trackData.TokenTangent) * direction, 0.0f, maxSpeed);
            if (frontTrackGo.transform.parent != null)
            {
                debugVehicleInFront = "VehFront " + frontTrackGo.transform.parent.name + " died " + died;
            }
            else {
                debugVehicleInFront = "VehFront " + frontTrackGo.name + " died " + died;
            }
		} else if (carInFront != null) {

            // Only acts when this car's cruise speed is above the front car's. Otherwise the other
            // car pulls away, and cruise speed stays.
            var relSpeedKmh = this.cruiseSpeedKmh - carInFront.cruiseSpeedKmh;

            var relSpeedMs = controller.CurrentSpeed - carInFront.controller.CurrentSpeed;

            // The time until this car reaches the one in front; 1000 when their speeds are equal.
            var timeToJamming = Mathf.Abs(relSpeedMs) > DALTETECMath.Epsilon ? delta / relSpeedMs : 1000.0f;

            


            if (relSpeedKmh > 0.0f) {
                var surpassLane = GetSurpassLane(currentLane);
                // The side index is 1 when moving to a higher lane (0 to 1) and 0 when moving
                // lower (3 to 2). timeToJamming must be longer than changeLaneDuration. Example: a
                // 20 m gap closing at 5 m/s gives 4 s, so the change is allowed; if it is not
                // allowed, the car slows to the front car's current speed.
                var mustMoveToAnotherLane = changeRoadLineEnabled && surpassLane > -1 && !IsChangingLane
                    && null == tangentCars[surpassLane > currentLane ? 1 : 0]
                    && (vehicleCollidersPhysics[surpassLane > currentLane ? 1 : 0] == null) && (controller.CurrentSpeed >= TrafficCar.minVelocityToChangeLane)
                    && timeToJamming > TrafficCar.changeLaneDuration;

                if (mustMoveToAnotherLane) {
                    changeLaneStartTime = TimeManager.Instance.MasterSource.TotalTime;
                    targetTrasversal = GetTrasversalFromLane(surpassLane);
                    currentLane = surpassLane;
                } else {
                    maxSpeed = DALTETECMath.Max(0.0f, carInFront.controller.CurrentSpeed);
                    debugVehicleInFront = "carInFront.controller.CurrentSpeed " + carInFront.controller.CurrentSpeed;
                }
            }
        } else if ( carInRear ) {

            var relSpeedKmh = this.cruiseSpeedKmh - carInRear.cruiseSpeedKmh;

            var relSpeedMs = controller.CurrentSpeed - carInRear.controller.CurrentSpeed;

            //(relSpeedMs * t + deltaRear )
            var timeToJamming = Mathf.Abs(relSpeedMs) > DALTETECMath.Epsilon ? (deltaRear) / relSpeedMs : 1000.0f;

            if (relSpeedKmh < 0.0f) {
                var lowSpeedLane = GetLowSpeedLane(currentLane);
                // Yields only when the rear car cruises faster, and only when timeToJamming is
                // below changeLaneDuration. The 2 s of the example above does not qualify, but a
                // negative result does.
                var mustMoveToAnotherLane = changeRoadLineEnabled && lowSpeedLane > -1 && !IsChangingLane
                    && null == tangentCars[lowSpeedLane > currentLane ? 1 : 0]
                    && (vehicleCollidersPhysics[lowSpeedLane > currentLane ? 1 : 0] == null) && (controller.CurrentSpeed >= TrafficCar.minVelocityToChangeLane)
                    && timeToJamming < TrafficCar.changeLaneDuration;

                if (mustMoveToAnotherLane) {
                    changeLaneStartTime = TimeManager.Instance.MasterSource.TotalTime;
                    targetTrasversal = GetTrasversalFromLane(lowSpeedLane);
                    currentLane = lowSpeedLane;
                }
            }
        }

        if (time < stopEndTime) {
            maxSpeed = 0.0f;

            debugVehicleInFront = "now < stopEndTime " + stopEndTime.ToString();
        }

        // Local copies so the curve scaling does not change the inspector values.
        var lookAheadDistance = this.lookAheadDistance;
        var lookAheadSpeedFactor = this.lookAheadSpeedFactor;
        if (trackData.Token.type == Token.TokenType.Curve)
        {
            lookAheadDistance *= 0.3f;
            lookAheadSpeedFactor *= 0.1f;
        }

        // Signed distance ahead of the car, along its direction. Example: 25 + 1.5 × 20 m/s = 55
        // m; on a curve, 7.5 + 0.15 × 20 = 10.5 m.
        var followDist = (lookAheadDistance + lookAheadSpeedFactor * DALTETECMath.Max(0.0f, controller.CurrentSpeed)) * direction;



        // Falls back to a point on the car itself and its facing when there is no branch to
        // evaluate.
        DALTETECVector3 followPos = (DALTETECVector3)transform.position;
        DALTETECVector3 followTangent = (DALTETECVector3)(transform.forward * this.direction);
        
        if (trackData.TrackBranch != null)
        {
            // The point sits at the car's current (possibly blending) transversal, so lane changes
            // steer through this target.
            RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch,  trackData.TrackPosition + followDist, this.trasversal, this.trackData.branchesMask, ref followPos, ref followTangent);
        }

		aiBase.targetPosition = followPos;
		aiBase.targetSpeed = maxSpeed;

        Vector3 posTarget = aiBase.targetPosition - transform.position;
        posTarget.y = 0.0f;
        posTarget.Normalize();
        Vector3 forward = transform.forward;
        forward.y = 0.0f;
        forward.Normalize();
        var angl = Vector3.Angle(posTarget, forward);
        // Caps speed at 40 km/h when the target lies more than 10° off the car's heading in the
        // horizontal plane.
        if (angl > 10.0f)
        {
            aiBase.targetSpeed = Mathf.Min(aiBase.targetSpeed, 40.0f * VehicleUtils.ToMetersPerSecs);
        }

        // More than 1 s after the last hit, any velocity pointing away from the target loses 80%
        // of that part. Example: a component of -5 becomes -1.
        if (time - hitTimer > 1.0f)
        {

            var normPT = posTarget.normalized;
            var dotVPT = Vector3.Dot(normPT, rigidbody.velocity);
            if (dotVPT < 0.0f)
            {
                rigidbody.velocity = rigidbody.velocity - 0.8f * dotVPT * normPT;
            }
        }
    }


    /// <summary>
    /// Receives SpawnData through TrafficManager's BroadcastMessage. It resets physics, AI and
    /// health-related state, picks cruise speed and lane, and searches for a free spot on the track
    /// before placing the car.
    /// </summary>
    private void Spawn(SpawnData data)
    {
        rigidbody.centerOfMass = centerOfMass;
        hitTimer = -1.0f;
        hitPlayerTimer = -1.0f;
        gameObject.SendMessage("ResetWheels");
        aiBase.Reset();
        aiBase.sensor.Reset();
        if (explGo != null)
        {
            Destroy(explGo);
        }
        // Also provides the explosion clips that Die uses.
        soundsManager = GameObject.Find("TR3_SoundsManager").GetComponent<TR3_SoundsManager>();

        // Example: a pick of 140 km/h in lane 0 or 1 becomes 119 km/h.
        cruiseSpeedKmh = UnityEngine.Random.Range(cruiseSpeedKmhMin, cruiseSpeedKmhMax);
        if (data.roadLane < 2)
        {
            cruiseSpeedKmh *= 0.85f;
        }
        aiBase.targetSpeed = cruiseSpeedKmh * VehicleUtils.ToMetersPerSecs;

        currentLane = data.roadLane;
        // All three are set equal, so no lane blend is running at spawn.
        trasversal = prevTrasversal = targetTrasversal = GetTrasversalFromLane(data.roadLane);
        direction = GetDirectionFromLane(data.roadLane);

        DALTETECVector3 pos = new DALTETECVector3(), tangent = new DALTETECVector3();

        RacingManager.Instance.track.EvaluateAt(data.trackBranch, data.trackPos, trasversal, this.trackData.branchesMask, ref pos, ref tangent);

        RaycastHit hitInfo;
        bool foundPosition = false;
        int attempts = 0;

        // Each pass drops a ray from 1000 m above the candidate point, sets the height 0.4 m above
        // the hit and tests the spot for blockers. On failure it moves 10 m along the travel
        // direction and tries again.
        while (!foundPosition)
        {

            int layerMask = ~(1 << LayerMask.NameToLayer("Ignore Raycast") | 1 << LayerMask.NameToLayer("FlaresOccluder") | 1 << LayerMask.NameToLayer("BranchWalls"));

            if (Physics.Raycast(pos + DALTETECVector3.up * 1000.0f, DALTETECVector3.down, out hitInfo, 1500.0f, layerMask))
            {
                pos.y = hitInfo.point.y + 0.4f;

                // On sloped ground, the tangent is tilted about the horizontal axis by the angle
                // between up and the surface normal. On flat ground the cross product is zero and
                // the tangent is left as it is.
                DALTETECVector3 normal = DALTETECVector3.Cross(DALTETECVector3.up, hitInfo.normal);
                if (DALTETECVector3.Dot(normal, normal) > DALTETECMath.SqrEpsilon)
                {
                    DALTETECQuaternion rotAdjust = DALTETECQuaternion.AngleAxis(DALTETECVector3.Angle(DALTETECVector3.up, hitInfo.normal), normal);

                    tangent = rotAdjust * tangent;
                }

                int chksNum = 0;
                foundPosition = true;
                // new way to check the empty position
                Collider[] chks = Physics.OverlapSphere(pos, this.gameObject.GetComponent<BoxCollider>().size.magnitude);
                foreach (var chk in chks) {
                    ++chksNum;
                    if (chk.isTrigger) { // skip triggers
                        continue;
                    }

                    if (chk.gameObject == this.gameObject) {
                        continue;
                    }

                    var carChkTraffic = chk.gameObject.GetComponent<TrafficCar>();
                    // Any object with VehiclePhysicsSimple rejects the spot, and that includes
                    // cars that use it as their controller, as this class does.
                    var carChkPlayer = chk.gameObject.GetComponent<VehiclePhysicsSimple>();

                    if (carChkPlayer!=null)
                    {
                        foundPosition = false;
                        break;
                    }

                    // token check
                    if (null == carChkTraffic) {
                        bool isGoodTokenCollider = false;
                        // Colliders under a "Token" parent, or with road-like names, count as
                        // track geometry. Any other non-traffic collider blocks the spot.
                        if(chk.transform.parent != null && chk.transform.parent.name.StartsWith("Token"))
                        {
                            isGoodTokenCollider = true;
                        }
                        if( !isGoodTokenCollider
                        && !chk.gameObject.name.Contains("Road")
						   && !chk.gameObject.name.Contains("Stright")
						   && !chk.gameObject.name.Contains("Straight")
						   && !chk.gameObject.name.Contains("Rise") ){
							Debug.Log("SPACE_check coll.gameObject " + chk.gameObject.name 
                                +" colliders "+chks.Length
                                        +" this="+this.gameObject.name
                                +" cips "+ chksNum);
                        foundPosition = false;
                        break;

                        }
                    } else if (Mathf.Abs(carChkTraffic.trackData.Trasversal - currentLane) < 0.4f) {
                        foundPosition = false;
                        break;
                    }
                }
            }

            if (!foundPosition)
            {
                // After 15 failed attempts the search stops, and the car is placed at the last
                // tested position.
                if (++attempts == 15) {
                    Debug.Log("Guarda che ...");
                    break;
                }
                data.trackPos += direction * 10;
                RacingManager.Instance.track.EvaluateAt(data.trackBranch, data.trackPos, trasversal, this.trackData.branchesMask, ref pos, ref tangent);
            }
        }

        rigidbody.position = pos;
        rigidbody.rotation = Quaternion.LookRotation((Vector3)tangent * direction);
        // Starts at 15% of the target speed along the travel direction, rather than from rest.
        rigidbody.velocity = (Vector3)(tangent * direction) * aiBase.targetSpeed * 0.15f;
        rigidbody.angularVelocity = new Vector3();

        gameObject.GetComponent<VehicleRestore>().enabled = true;
        died = false;
        diedTimer = -1.0f;
        tankRefAngle = 0.0f;
        // Notifies other components on the car, if any handle "Resurrect", that it is live again.
        gameObject.SendMessage("Resurrect", SendMessageOptions.DontRequireReceiver);
      
        changeRoadLineEnabled = true;
        changeLaneStartTime = -1.0f;
        stopEndTime = 0.0f;

        // The next Update skips one frame, before sensor and track data are read for the new
        // position.
        firstFrame = true;
    }

    /// <summary>
    /// Marks the car dead, so Update only holds the target speed at 0 from then on. It plays a
    /// positional explosion that is destroyed after 4 s, disables VehicleRestore and tells the main
    /// camera's FollowVehicle, if present, about the crash.
    /// </summary>
    private void Die()
    {
        Debug.Log("Traffic Die");
        var time = TimeManager.Instance.MasterSource.TotalTime;

        died = true;
        diedTimer = time;

        aiBase.targetSpeed = 0.0f;


        explGo = Instantiate(explSource, transform.position, Quaternion.identity) as GameObject;
        // Parented to the car so the effect moves with it. Spawn destroys it if it still exists.
        explGo.transform.parent = transform;
        var explAudio = explGo.AddComponent<AudioSource>();
        explAudio.clip = soundsManager.GetRandomExplosion();
        explAudio.minDistance = 0.0f;
        // Volume falls linearly to zero at 200 m.
        explAudio.maxDistance = 200.0f;
        explAudio.rolloffMode = AudioRolloffMode.Linear;
        SoundsManager.Instance.PlaySource(explAudio);
        Destroy(explGo, 4.0f);

        gameObject.GetComponent<VehicleRestore>().enabled = false;

        var vehicleCamera = Camera.mainCamera.GetComponent<FollowVehicle>();
        if (vehicleCamera != null)
        {
            vehicleCamera.OnCrash(gameObject, time);
        }
    }

    /// <summary>
    /// Called by TrafficManager before it deactivates a pooled car. It clears wheel state, AI and
    /// rigidbody motion so that the next Spawn starts from rest.
    /// </summary>
    public void Deactivate()
    {
        gameObject.SendMessage("ResetWheels");
        aiBase.Reset();

        rigidbody.velocity = new Vector3();
        rigidbody.angularVelocity = new Vector3();
    }
    public void ChangeRoadLineEnabled(bool value)
    {
        changeRoadLineEnabled = value;
    }

    /// <summary>
    /// Damages the car by horizontal distance from an explosion, falling linearly to zero at 50 m.
    /// Example: at 20 m, k = 0.6, giving 600 damage and a push of the distance vector times 600.
    /// </summary>
    public void TrafficTruckExplosion(Vector3 pos)
    {
        var dist = pos - gameObject.transform.position;
        dist.y = 0.0f;

        var attenuationRange = 50;
        var distMag = dist.magnitude;
        if (distMag < attenuationRange)
        {
            var k = (1.0f - distMag / attenuationRange);
            var totalDamage = k * 1000.0f;
            healthRef.ApplyDamage(totalDamage, dist * totalDamage);
        }
    }

    /// <summary>
    /// Stores the flag sent by message.
    /// </summary>
    void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
    }
}
