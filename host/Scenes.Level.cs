// The race levels level_1 ... level_10 (one shared layout): the level root, an L-shaped track (a 1200 m straight,
// a 90° right bend of radius 200 m, a 1200 m straight; 2714 m; the first 200 m a branch without traffic), a flat
// ground box under it, the start and finish markers, four elimination checkpoints, a speed trap, money and turbo
// pickups, the player's car, five rivals on a grid of six abreast 25 m behind the start line, the traffic car
// templates and the main camera. Art and sound are blank placeholders.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	public const float StartTrackPos = 100f, EndTrackPos = 2650f, GridTrackPos = 75f;
	public static readonly float[] CheckpointTrackPos = { 600f, 1100f, 1700f, 2200f };
	public const float SpeedTrapTrackPos = 900f;
	public const int LegalSpeedKmh = 160;
	static readonly float[] gridTrasversal = { -0.8f, -0.48f, -0.16f, 0.16f, 0.48f, 0.8f };
	const int playerGridSlot = 3;
	static List<Vector3> centreLine;
	static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

	// Centre-line points: along +z, bending right every 5° around (200, 0, 1200), then along +x.
	static List<Vector3> CentreLine()
	{
		if (centreLine != null)
			return centreLine;
		centreLine = new List<Vector3>();
		for (int z = 0; z <= 1200; z += 50)
			centreLine.Add(new Vector3(0f, 0f, z));
		for (int a = 5; a <= 90; a += 5)
			centreLine.Add(new Vector3(200f - 200f * Mathf.Cos(a * Mathf.Deg2Rad), 0f, 1200f + 200f * Mathf.Sin(a * Mathf.Deg2Rad)));
		for (int x = 250; x <= 1400; x += 50)
			centreLine.Add(new Vector3(x, 0f, 1400f));
		return centreLine;
	}

	// The point at track position s (metres from the first point) and transversal (-1..1 of the 8 m half width,
	// positive right), with the rotation facing along the road.
	public static Vector3 OnTrack(float s, float trasversal, out Quaternion rotation)
	{
		List<Vector3> pts = CentreLine();
		int i = 0;
		for (; i < pts.Count - 2 && s > (pts[i + 1] - pts[i]).magnitude; i++)
			s -= (pts[i + 1] - pts[i]).magnitude;
		Vector3 dir = (pts[i + 1] - pts[i]).normalized;
		rotation = Quaternion.LookRotation(dir);
		return pts[i] + dir * s + new Vector3(dir.z, 0f, -dir.x) * (trasversal * 8f);
	}

	static void Level()
	{
		GameObject root = new GameObject("LevelRoot");
		GameObject managers = Child(root, "SpecificGameManagers", "SpecificGameManagers");
		GameObject cam = Child(root, "Main Camera", "MainCamera");
		GameObject track = Child(root, "Track", "Untagged");
		// the start area (to 200 m) is a branch of its own without traffic (mask 2), the rest the main branch
		GameObject startBranch = Child(track, "StartBranch", "Untagged");
		GameObject branch = Child(track, "MainBranch", "Untagged");
		List<Vector3> pts = CentreLine();
		for (int i = 0; i < pts.Count; i++)
		{
			if (i <= 4)
				Child(startBranch, "Node" + i, "Untagged").transform.position = pts[i];
			if (i >= 4)
				Child(branch, "Node" + i, "Untagged").transform.position = pts[i];
		}
		GameObject ground = Child(root, "Ground_Road", "Untagged");
		ground.transform.position = new Vector3(700f, -0.5f, 700f);

		GameObject start = Marker(track, "_startTrack", StartTrackPos);
		GameObject end = Marker(track, "_endTrack", EndTrackPos);
		List<GameObject> checkpoints = new List<GameObject>();
		for (int i = 0; i < 4; i++)
			checkpoints.Add(Marker(track, "_checkpoint" + (i + 1), CheckpointTrackPos[i]));
		GameObject trap = Marker(track, "SpeedTrap", SpeedTrapTrackPos);
		trap.tag = "SpeedTrap";
		GameObject camRight = Child(trap, "camGoRight", "Untagged");
		camRight.transform.localPosition = new Vector3(12f, 2f, 6f);
		GameObject camLeft = Child(trap, "camGoLeft", "Untagged");
		camLeft.transform.localPosition = new Vector3(-12f, 2f, 6f);
		List<GameObject> bonuses = new List<GameObject>();
		for (int i = 0; i < 15; i++)
		{
			// 12 money pickups every 150 m from 200 m, turbo pickups at 725, 1325 and 2075 m, on the lanes
			float s = i < 12 ? 200f + 150f * i : new float[] { 725f, 1325f, 2075f }[i - 12];
			GameObject bonus = Marker(track, (i < 12 ? "BonusMoney" : "BonusTurbo") + i, s, i % 2 == 0 ? 0.25f : -0.25f);
			bonus.tag = "bonuses";
			bonus.transform.position += Vector3.up;
			Gfx(bonus, "bonus_gfx", new Vector3(1f, 1f, 1f));
			bonuses.Add(bonus);
		}

		GameObject player = Car(root, "Player", "Player", playerGridSlot);
		List<GameObject> rivals = new List<GameObject>();
		for (int i = 0; i < 5; i++)
			rivals.Add(Car(root, "Opponent_" + (i + 1), "Opponent", i < playerGridSlot ? i : i + 1));

		// Components are added once every object exists (their Awake runs after the set-up, as on a scene load).
		root.AddComponent<LevelRoot>();
		track.AddComponent<Track>();
		startBranch.AddComponent<BranchNode>().mask = 2;
		branch.AddComponent<BranchNode>();
		BoxCollider groundBox = ground.AddComponent<BoxCollider>();
		groundBox.size = new Vector3(1600f, 1f, 1600f);
		start.AddComponent<VehicleTrackData>();
		end.AddComponent<VehicleTrackData>();
		for (int i = 0; i < 4; i++)
		{
			checkpoints[i].AddComponent<VehicleTrackData>();
			Trigger(checkpoints[i], new Vector3(20f, 4f, 2f));
			checkpoints[i].AddComponent<EliminationCheckpoint>().ckpId = i + 1;
		}
		trap.AddComponent<VehicleTrackData>();
		Trigger(trap, new Vector3(20f, 4f, 2f));
		VeloxTrigger velox = trap.AddComponent<VeloxTrigger>();
		velox.legalSpeedKmh = LegalSpeedKmh;
		velox.camGoRight = camRight;
		velox.camGoLeft = camLeft;
		trap.AddComponent<VeloxSound>().sndClip = new AudioClip { name = "velox_loop" };
		for (int i = 0; i < bonuses.Count; i++)
		{
			bonuses[i].AddComponent<VehicleTrackData>();
			SphereCollider sphere = bonuses[i].AddComponent<SphereCollider>();
			sphere.isTrigger = true;
			sphere.radius = 1.5f;
			bonuses[i].AddComponent<Bonus>().bonusType = i < 12 ? Bonus.BonusType.MONEY : Bonus.BonusType.TURBO;
			bonuses[i].AddComponent<FloatingObject>();
		}

		CarComponents(player, true);
		foreach (GameObject rival in rivals)
			CarComponents(rival, false);

		managers.AddComponent<RallentyManager>();
		managers.AddComponent<VehicleCollisionsManager>();
		managers.AddComponent<CheatsManager>();
		TrafficManager traffic = managers.AddComponent<TrafficManager>();
		traffic.carPrefabs = new TrafficCar[] { TrafficTemplate("TrafficCar1", 4.4f), TrafficTemplate("TrafficCar2", 4.8f), TrafficTemplate("TrafficCar5", 8f) };
		AiBalancerData balancer = managers.AddComponent<AiBalancerData>();
		balancer.datas = new AiBalancerData.AiBalancerInfo[rivals.Count];
		for (int i = 0; i < rivals.Count; i++)
		{
			balancer.datas[i] = new AiBalancerData.AiBalancerInfo();
			balancer.datas[i].vehicle = rivals[i];
			balancer.datas[i].minSkill = 0.8f + 0.03f * i;
			balancer.datas[i].maxSkill = 1.04f + 0.02f * i;
		}

		Quaternion rot;
		cam.transform.position = OnTrack(GridTrackPos - 8f, 0f, out rot) + Vector3.up * 3f;
		cam.AddComponent<Camera>();
		cam.AddComponent<GameCamera>();
		FollowVehicle follow = cam.AddComponent<FollowVehicle>();
		follow.sourceOffset = new Vector3(0f, 1.3f, -4.5f);
		follow.targetOffset = new Vector3(0f, 0.4f, 1f);
		cam.AddComponent<VeloxCam>();
		cam.AddComponent<GarageCam>();
		cam.AddComponent<DepthOfField>();
		cam.AddComponent<TurboBlurController>();
	}

	// A point on the road: an object whose VehicleTrackData reads its track position.
	static GameObject Marker(GameObject parent, string name, float trackPos, float trasversal = 0f)
	{
		GameObject go = Child(parent, name, "Untagged");
		Quaternion rot;
		go.transform.position = OnTrack(trackPos, trasversal, out rot);
		go.transform.rotation = rot;
		return go;
	}

	static void Trigger(GameObject go, Vector3 size)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = size;
		box.center = new Vector3(0f, size.y * 0.5f, 0f);
	}

	// Placeholder art: a mesh of that size drawn by a MeshRenderer.
	static GameObject Gfx(GameObject parent, string name, Vector3 size)
	{
		GameObject go = Child(parent, name, "Untagged");
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, size) };
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = name };
		return go;
	}

	// A placeholder prefab with a particle system (smoke, debris, explosions).
	static GameObject Fx(string name)
	{
		GameObject fx;
		if (!prefabs.TryGetValue(name, out fx))
			prefabs[name] = fx = EngineHost.Prefab(name, go => go.AddComponent<ParticleSystem>());
		return fx;
	}

	// A racing car's objects: the root (tag), its chassis "veh_chassis_rb" on the grid 0.5 m above the road,
	// the chassis graphics, exhaust points and brake lights; the player's car also has wheels.
	static GameObject Car(GameObject parent, string name, string tag, int gridSlot)
	{
		GameObject car = Child(parent, name, tag);
		GameObject chassis = Child(car, "veh_chassis_rb", "Untagged");
		Quaternion rot;
		chassis.transform.position = OnTrack(GridTrackPos, gridTrasversal[gridSlot], out rot) + Vector3.up * 0.5f;
		chassis.transform.rotation = rot;
		GameObject gfx = Child(car, "gfx", "Untagged");
		Gfx(gfx, "chassis_gfx", new Vector3(1.9f, 1.2f, 4.4f)).transform.position = chassis.transform.position;
		Child(car, "GasSmoke", "Untagged");
		Child(car, "brake_lights", "Untagged");
		Child(car, "VeloxEffect", "Untagged");
		if (tag == "Player")
		{
			for (int i = 0; i < 4; i++)
				Gfx(gfx, "wheel_" + (VehicleUtils.WheelPos)i, new Vector3(0.3f, 0.7f, 0.7f));
		}
		return car;
	}

	static void CarComponents(GameObject car, bool isPlayer)
	{
		GameObject chassis = car.transform.Find("veh_chassis_rb").gameObject;
		Transform gfx = car.transform.Find("gfx");
		Rigidbody body = chassis.AddComponent<Rigidbody>();
		body.mass = 1200f;
		chassis.AddComponent<BoxCollider>().size = new Vector3(1.9f, 0.9f, 4.4f);
		VehiclePhysics physics = chassis.AddComponent<VehiclePhysics>();
		VehicleTrackData trackData = chassis.AddComponent<VehicleTrackData>();
		chassis.AddComponent<VehicleRaceData>();
		chassis.AddComponent<VehicleAIBase>().enabled = false;
		if (isPlayer)
			chassis.AddComponent<PlayerKeyboardInputs>();
		chassis.AddComponent<VehicleController>();
		AiOnStart aiOnStart = chassis.AddComponent<AiOnStart>();
		aiOnStart.chassisGfx = gfx.Find("chassis_gfx").gameObject;
		aiOnStart.enabled = false;
		chassis.AddComponent<HighRoadVehicleAi>().enabled = false;
		chassis.AddComponent<VehicleCollisionHandler>();
		if (isPlayer)
		{
			chassis.AddComponent<PlayerAISignaler>();
			chassis.AddComponent<TurboBoost>();
			chassis.AddComponent<Health>();
			PlayerCollisionHandler collisions = chassis.AddComponent<PlayerCollisionHandler>();
			collisions.debrisSrc = Fx("fx_debris").GetComponent<ParticleSystem>();
			collisions.explSource = Fx("fx_explosion");
			chassis.AddComponent<AutoDriftController>().msgListener = chassis;
			DamagedSmokeController smoke = chassis.AddComponent<DamagedSmokeController>();
			smoke.damagedSmokeSource = Fx("fx_damaged_smoke");
			smoke.energyThreshold = 30;
			BorderRoadBraking border = chassis.AddComponent<BorderRoadBraking>();
			border.smokePrefab = Fx("fx_brown_smoke");
			border.vehicleTrackData = trackData;
			border.vehiclePhysics = physics;
			border.brownSmokeTranform = chassis.transform;
			for (int i = 0; i < 4; i++)
			{
				TR3_WheelGraphics wheel = gfx.Find("wheel_" + (VehicleUtils.WheelPos)i).gameObject.AddComponent<TR3_WheelGraphics>();
				wheel.vehiclePhysics = physics;
				wheel.index = (VehicleUtils.WheelPos)i;
				wheel.polylineMaterial = new Material(Shader.Find("Diffuse")) { name = "skidmarks" };
				wheel.specialPolylineMaterial = new Material(Shader.Find("Diffuse")) { name = "nitro_trail" };
				wheel.particleSystems = new GameObject[] { Fx("fx_dirt"), Fx("fx_tyre_smoke"), Fx("fx_snow") };
			}
			gfx.Find("chassis_gfx").gameObject.AddComponent<PlacerOnGround>();
			// The body paint reflects the sky (EnvShiftController turns it); its damaged copies (CarMaterials) keep the paint's shader.
			Material paint = new Material(Shader.Find("Reflective/Bumped Specular RC")) { name = "car_paint" };
			paint.SetTexture("_Cube", new Cubemap { name = "sky" });
			gfx.Find("chassis_gfx").GetComponent<MeshRenderer>().sharedMaterial = paint;
			CarMaterials materials = car.AddComponent<CarMaterials>();
			materials.damagedShader = paint.shader;
			materials.damagedTexture = new Texture { name = "car_damage" };
			car.AddComponent<EnvShiftController>();
		}
		else
		{
			chassis.AddComponent<AIBalancer>();
			chassis.AddComponent<AiTurbo>();
			chassis.AddComponent<AiCollisionHandler>();
			chassis.AddComponent<AiGasWaitForStart>();
		}
		car.AddComponent<VehicleInputSignaler>();
		GasSmokeController gas = car.AddComponent<GasSmokeController>();
		gas.chassisRb = chassis;
		gas.gasSmokePrefab = Fx("fx_gas_smoke");
		car.AddComponent<BrakeLightController>().lightGo = car.transform.Find("brake_lights").gameObject;
		car.transform.Find("VeloxEffect").gameObject.AddComponent<ParticleSystem>().playOnAwake = false;
		car.transform.Find("VeloxEffect").gameObject.AddComponent<VeloxCarEffect>();
	}

	// A traffic car template for TrafficManager (outside the scene; the manager copies it into its pool).
	static TrafficCar TrafficTemplate(string name, float length)
	{
		GameObject template;
		if (!prefabs.TryGetValue(name, out template))
		{
			prefabs[name] = template = EngineHost.Prefab(name, go =>
			{
				GameObject gfx = Child(go, "TrafficCar_gfx", "Untagged");
				Gfx(gfx, "chassis", new Vector3(2f, 1.4f, length));
				Gfx(gfx, "wheel_f", new Vector3(0.3f, 0.7f, 0.7f)).transform.localPosition = new Vector3(0f, -0.15f, length * 0.35f);
				Gfx(gfx, "wheel_b", new Vector3(0.3f, 0.7f, 0.7f)).transform.localPosition = new Vector3(0f, -0.15f, -length * 0.35f);
				go.AddComponent<Rigidbody>().mass = length > 6f ? 6000f : 1400f;
				go.AddComponent<BoxCollider>().size = new Vector3(2f, 0.9f, length);
				go.AddComponent<VehiclePhysicsSimple>();
				go.AddComponent<VehicleTrackData>();
				go.AddComponent<VehicleAIBase>();
				go.AddComponent<Health>();
				go.AddComponent<MovableLevelObject>();
				go.AddComponent<VehicleRestore>();
				go.AddComponent<TrafficCar>().explSource = Fx("fx_traffic_explosion");
			});
		}
		return template.GetComponent<TrafficCar>();
	}
}
