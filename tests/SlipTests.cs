// The slips and loose ends mended in the scripts, by part, played through the host's set-ups: each test checks
// the rule a mend restores, or the job a join hands on, where the game shows it.
using UnityEngine;
using Xunit;

public class SlipTests
{
	// Hears what the camera is asked to do.
	class ShakeListener : MonoBehaviour
	{
		public GameCamera.ShakeData shake;
		void StartCamShake(GameCamera.ShakeData data) { shake = data; }
	}

	static Vector3 Road(float trackPos, float trasversal)
	{
		Quaternion rot;
		return Scenes.OnTrack(trackPos, trasversal, out rot) + Vector3.up * 0.5f;
	}

	// --- Damage, death, restart ---

	[Fact]
	public void HitsShakeTheCameraByTheirDamageAndAKillingHitShowsTheWreckAndEndsTheRace()
	{
		using (RaceRun race = new RaceRun())
		{
			MeshRenderer body = GameObject.Find("Player").transform.Find("gfx/chassis_gfx").GetComponent<MeshRenderer>();
			Material paint = body.sharedMaterial;
			Assert.Equal("vegas_sky", paint.GetTexture("_Cube").name);
			race.UntilGo();
			race.Do("hold UpArrow", "wait 1");
			ShakeListener camera = GameCamera.Instance.gameObject.AddComponent<ShakeListener>();
			Health health = RaceRun.Player.GetComponent<Health>();
			health.ApplyDamage(100f);
			Assert.Equal(0.5f, camera.shake.duration, 4);
			Assert.Equal(2f, camera.shake.intensity, 4);
			Assert.Same(paint, body.sharedMaterial);
			health.ApplyDamage(10f);
			race.Do("wait 0.1");
			Material wreck = body.sharedMaterial;
			Assert.NotSame(paint, wreck);
			Assert.Equal("car_damage", wreck.GetTexture("_DamagedTex").name);
			Matrix4x4 reflection = wreck.GetMatrix("_CubeMatrix");
			race.Do("wait 0.1");
			Assert.NotEqual(reflection, wreck.GetMatrix("_CubeMatrix"));
			Assert.Equal(TR3_GameManager.GameOverTypes.Eliminated, RaceRun.Manager.GameOverType);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void RestartBringsBackTheRivalsTheCarsHealthTheStartTrafficAndAClearRoad()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// braking hard at 180 km/h leaves skid marks
			RaceRun.Put(RaceRun.Player, 500f, 0f, 50f);
			race.Do("hold DownArrow", "wait 1", "release DownArrow");
			Assert.NotEqual(0, SkidMarkVertices());
			GameObject rival = RaceRun.Rival(1);
			rival.SendMessage("OnElimination");
			Health health = RaceRun.Player.GetComponent<Health>();
			health.ApplyDamage(50f);
			// a rival over the line ends the race for the player
			race.CrossTheLine(RaceRun.Rival(2));
			// the start area has no traffic lanes: the start cars are placed past it
			TrafficManager.Instance.trackPosRangeMax = 200f;
			race.Do("click btPause", "click btRestart", "click btYes", "wait 0.5");
			Assert.False(rival.GetComponent<VehicleController>().IsEliminated);
			Assert.Equal(100f, health.Energy);
			Assert.NotEmpty(Object.FindObjectsOfType(typeof(TrafficCar)));
			Assert.Equal(0, SkidMarkVertices());
			race.UntilGo();
			race.CrossTheLine(RaceRun.Rival(2));
			Assert.Equal(TR3_GameManager.GameOverTypes.Eliminated, RaceRun.Manager.GameOverType);
		}
	}

	// The most points any wheel's skid or nitro trail draws.
	static int SkidMarkVertices()
	{
		int most = 0;
		foreach (MeshFilter trail in Object.FindObjectsOfType(typeof(MeshFilter)))
			if (trail.name.EndsWith("_pl") || trail.name.EndsWith("_pl_special"))
				most = Mathf.Max(most, trail.sharedMesh.vertices.Length);
		return most;
	}

	[Fact]
	public void AContactNeitherCarDroveIntoDoesNoDamage()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			GameObject player = RaceRun.Player;
			player.transform.position = Road(500f, 0f);
			player.rigidbody.velocity = Vector3.zero;
			GameObject parked = (GameObject)Object.Instantiate(TrafficManager.Instance.carPrefabs[0].gameObject, player.transform.position + Vector3.right * 1.9f, Quaternion.Euler(0f, 180f, 0f));
			parked.AddComponent<VehicleCollisionHandler>();
			parked.rigidbody.isKinematic = true;
			race.Do("wait 0.2");
			Assert.Equal(100f, player.GetComponent<Health>().Energy);
		}
	}

	[Fact]
	public void ThePlayersOwnEliminationIsNotAnOpponents()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			RaceRun.Player.SendMessage("OnElimination");
			string screen = race.Do("wait 0.1", "screen");
			Assert.Contains("\"ELIMINATED!\"", screen);
			Assert.DoesNotContain("OPPONENT", screen);
		}
	}

	// --- Drift, camera ---

	[Fact]
	public void TheDriftsEndReachesTheCameraAsItsStartDid()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			GameObject player = RaceRun.Player;
			player.GetComponent<AutoDriftController>().msgListener = player.transform.parent.gameObject;
			FollowVehicle camera = GameCamera.Instance.GetComponent<FollowVehicle>();
			float straight = camera.latOffsetMult;
			// a long hard right turn at 216 km/h keeps the car sliding sideways
			RaceRun.Put(player, 600f, 0f, 60f);
			race.Do("hold UpArrow", "hold RightArrow", "wait 3");
			Assert.NotEqual(straight, camera.latOffsetMult);
			race.Do("release RightArrow", "wait 0.5");
			Assert.Equal(straight, camera.latOffsetMult);
			// a restart in a drift gives the car its own tyres back and starts it straight
			float grip = RaceRun.Physics.Tyres[2].lateralParams[2];
			RaceRun.Put(player, 600f, 0f, 60f);
			race.Do("hold LeftArrow", "wait 3");
			Assert.NotEqual(grip, RaceRun.Physics.Tyres[2].lateralParams[2]);
			race.Do("click btPause", "click btRestart", "click btYes", "release LeftArrow", "release UpArrow");
			race.UntilGo();
			Assert.Equal(grip, RaceRun.Physics.Tyres[2].lateralParams[2]);
			Assert.Equal(straight, camera.latOffsetMult);
		}
	}

	[Fact]
	public void TheCameraFollowsTheCarFromBehind()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			race.Do("hold UpArrow", "wait 4");
			Transform camera = GameCamera.Instance.transform, car = RaceRun.Player.transform;
			Assert.InRange(Vector3.Dot(car.position - camera.position, car.forward), 3f, 15f);
			Assert.True(Vector3.Dot(camera.forward, car.forward) > 0.9f);
			// a car turned 120 degrees off the road: the camera turns back toward the road, to 81 degrees at most
			RaceRun.Put(car.gameObject, 500f, 0f, 0f);
			Vector3 road = car.forward;
			car.rotation = car.rotation * Quaternion.Euler(0f, 120f, 0f);
			race.Do("release UpArrow", "wait 3");
			Vector3 view = camera.forward;
			view.y = 0f;
			Assert.True(Vector3.Angle(view, road) < 82f);
		}
	}

	[Fact]
	public void TheGarageCameraKeepsToItsAnglesWhenADragSpinsItOn()
	{
		using (GameRun game = new GameRun())
		{
			game.Do("click btPlaySP", "wait 3");
			CameraOrbit orbit = GameCamera.Instance.GetComponent<GarageCam>().camOrbit;
			// dragging down lowers the camera to its lowest angle, level with the car, and lets go still moving
			Input.SetMousePosition(new Vector3(400f, 300f, 0f));
			game.Do("hold Mouse0");
			Input.SetMousePosition(new Vector3(400f, 330f, 0f));
			game.Do("wait 0.02");
			Input.SetMousePosition(new Vector3(400f, 345f, 0f));
			game.Do("release Mouse0");
			for (int i = 0; i < 50; i++)
			{
				EngineHost.Frame();
				Assert.True(orbit.sourceOffset.y > -0.01f);
			}
			Assert.Equal(0f, orbit.Alpha);
		}
	}

	[Fact]
	public void AnAnimationEventSwitchesBackOnTheColliderAnotherSwitchedOff()
	{
		using (GameRun game = new GameRun())
		{
			GameObject door = new GameObject("door");
			BoxCollider box = door.AddComponent<BoxCollider>();
			door.AddComponent<AnimEvents>().colliders = new Collider[] { box };
			door.SendMessage("DisableCollider", "door");
			Assert.False(box.enabled);
			door.SendMessage("EnableCollider", "door");
			Assert.True(box.enabled);
		}
	}

	// --- Rivals and traffic ---

	[Fact]
	public void ARivalWithACarOnOneSideOnlySteersToTheFreeSideAndRoundACarWithoutPhysics()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			GameObject rival = RaceRun.Rival(1);
			// the road runs along +z here: a car on the right (+x) sends the rival left, one on the left sends it right
			race.Drive(rival, 1000f, 0.25f, 0f);
			race.Drive(RaceRun.Rival(2), 1000f, 0.55f, 0f);
			EngineHost.Errors.Clear();
			EngineHost.Frame();
			Vector3 target = rival.GetComponent<VehicleAIBase>().targetPosition;
			Assert.Empty(EngineHost.Errors);
			Assert.True(target.z > rival.transform.position.z && target.x < rival.transform.position.x - 1f);
			race.Drive(rival, 1000f, -0.25f, 0f);
			race.Drive(RaceRun.Rival(2), 1000f, -0.55f, 0f);
			EngineHost.Frame();
			target = rival.GetComponent<VehicleAIBase>().targetPosition;
			Assert.Empty(EngineHost.Errors);
			Assert.True(target.z > rival.transform.position.z && target.x > rival.transform.position.x + 1f);
			// a car ahead in its lane with no physics of its own counts as standing: the rival steers round it
			race.Drive(RaceRun.Rival(2), 1300f, 0.75f, 0f);
			GameObject wreck = new GameObject("Wreck");
			wreck.AddComponent<VehicleTrackData>();
			wreck.transform.position = Road(1020f, -0.25f);
			VehiclesManager.Instance.AddVehicle(wreck);
			EngineHost.Frame();
			target = rival.GetComponent<VehicleAIBase>().targetPosition;
			Assert.Empty(EngineHost.Errors);
			Assert.True(Mathf.Abs(target.x - rival.transform.position.x) > 1f);
		}
	}

	[Fact]
	public void FasterTrafficOvertakesIntoAFreeLaneAndSlowerTrafficYieldsOnlyToACarAboutToReachIt()
	{
		using (RaceRun race = new RaceRun())
		{
			TrafficCar fast = Traffic(0, 360f, 3, 150f), slow = Traffic(1, 440f, 3, 100f);
			TrafficCar ahead = Traffic(0, 760f, 2, 100f), behind = Traffic(1, 705f, 2, 150f);
			// oncoming (toward the start): the car it reaches is at a lower track position, in the sensor's REAR
			TrafficCar fastOncoming = Traffic(0, 2580f, 0, 150f), slowOncoming = Traffic(1, 2500f, 0, 100f);
			// a car alongside on the passing lane (1, on the track's right of lane 0) keeps it from overtaking
			TrafficCar fastBlocked = Traffic(0, 2280f, 0, 150f);
			Traffic(1, 2287f, 1, 150f);
			Traffic(1, 2240f, 0, 100f);
			race.Do("wait 2");
			Assert.True(fastBlocked.trackData.Trasversal < -0.74f);
			Assert.True(ahead.trackData.Trasversal < 0.3f);
			race.Do("wait 4");
			Assert.True(fast.trackData.Trasversal < 0.5f && slow.trackData.Trasversal > 0.7f);
			Assert.True(fastOncoming.trackData.Trasversal > -0.5f && slowOncoming.trackData.Trasversal < -0.7f);
		}
	}

	// A traffic car of that template on lane `lane` at trackPos, cruising at `kmh`.
	static TrafficCar Traffic(int template, float trackPos, int lane, float kmh)
	{
		TrafficCar car = ((GameObject)Object.Instantiate(TrafficManager.Instance.carPrefabs[template].gameObject)).GetComponent<TrafficCar>();
		car.cruiseSpeedKmhMin = car.cruiseSpeedKmhMax = kmh;
		EngineHost.Frame();
		car.SendMessage("Spawn", new TrafficCar.SpawnData { trackBranch = RaceRun.Player.GetComponent<VehicleTrackData>().TrackBranch, trackPos = trackPos, roadLane = lane });
		car.rigidbody.velocity = car.transform.forward * kmh / 3.6f;
		return car;
	}

	// --- Challenges, result pages, cheats ---

	[Fact]
	public void PickupTrackingAfterALostRaceStopsAtTheLastPickupAndNeedsTheChallengeOpen()
	{
		using (RaceRun race = new RaceRun(1))
		{
			race.UntilGo();
			// every other money pickup up to the last (on the left lane): the rewind after the lost race reaches its end
			for (int i = 1; i < 12; i += 2)
				race.Drive(RaceRun.Player, 190f + 150f * i, -0.25f);
			EngineHost.Errors.Clear();
			RaceRun.Player.SendMessage("OnElimination");
			race.Do("wait 1");
			Assert.Empty(EngineHost.Errors);
		}
		using (RaceRun race = new RaceRun(1, true, "lev2_BONUS=1"))
		{
			race.UntilGo();
			RaceRun.Player.SendMessage("OnElimination");
			race.Do("wait 1");
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void QuickRaceResultPagesShowTheDifficultyOfTheRaceJustRun()
	{
		using (RaceRun race = new RaceRun(9, true, "wonderingModeLevel=9"))
		{
			race.Do("click btQuit", "click btYes", "wait 1", "click btChoose", "click mcLevel1", "wait 1", "click btContinueToRace");
			race.Until(() => Application.loadedLevelName == "level_1" && RaceRun.Manager.GameState == TR3_GameManager.GameStates.Show, 10f);
			race.UntilGo();
			race.CrossTheLine(RaceRun.Player);
			race.Do("wait 6");
			Assert.Contains("mcLevel e", race.Screen());
			race.Do("click btRewardRestart");
			race.Until(() => RaceRun.Manager.GameState == TR3_GameManager.GameStates.Show, 10f);
			race.UntilGo();
			RaceRun.Player.SendMessage("OnElimination");
			race.Do("wait 6");
			Assert.Contains("mcPopupOffgame negreward", race.Screen());
			Assert.Contains("mcLevel e", race.Screen());
		}
	}

	[Fact]
	public void CheatKeysSlowTheRaceDownAndEndIt()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			race.Do("key Alpha1");
			Assert.Equal(0.25f, TimeManager.Instance.MasterSource.TimeMultiplier);
			race.Do("key Alpha2");
			Assert.Equal(1f, TimeManager.Instance.MasterSource.TimeMultiplier);
			race.Do("key Alpha5");
			Assert.Equal(TR3_GameManager.GameOverTypes.Eliminated, RaceRun.Manager.GameOverType);
		}
	}
}
