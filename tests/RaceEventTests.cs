// The race events, one test each, played through the host's level set-up: rivals, traffic, turbo, bonus
// pickups, elimination checkpoints, the speed trap, collisions and damage; then the rules they rest on.
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class RaceEventTests
{
	static float TrackPos(GameObject car) { return car.GetComponent<VehicleTrackData>().TrackPosition; }
	static float Limit(int n) { return RaceRun.Rival(n).GetComponent<HighRoadVehicleAi>().limitSpeed; }
	static bool Eliminated(int n) { return RaceRun.Rival(n).GetComponent<VehicleController>().IsEliminated; }

	// A traffic car going this way (1 with the track, -1 against it) spawned after that game time, if any.
	static TrafficCar Spawned(float direction, float after)
	{
		foreach (TrafficCar car in Object.FindObjectsOfType(typeof(TrafficCar)))
			if (car.used && car.Direction == direction && car.spawnTime > after)
				return car;
		return null;
	}

	static float Now { get { return TimeManager.Instance.MasterSource.TotalTime; } }

	// Hears what a car hits.
	class HitListener : MonoBehaviour
	{
		public GameObject hit;
		void OnCollisionEnter(Collision collision) { hit = collision.gameObject; }
	}

	// Hears what the camera is asked to do.
	class ShakeListener : MonoBehaviour
	{
		public GameCamera.ShakeData shake;
		void StartCamShake(GameCamera.ShakeData data) { shake = data; }
	}

	[Fact]
	public void RivalsDriveAreBalancedAgainstThePlayerOvertakeAndUseTurbo()
	{
		using (RaceRun race = new RaceRun())
		{
			// the player waits on the grid: the rivals drive off and, 150 m ahead of it, slow to speedRef·minSkill
			race.UntilGo();
			race.Do("wait 9");
			AiBalancerData.AiBalancerInfo[] skills = GameObject.FindGameObjectWithTag("SpecificGameManagers").GetComponent<AiBalancerData>().datas;
			float speedRef = 175f / 3.6f;
			for (int n = 1; n <= 5; n++)
			{
				Assert.True(TrackPos(RaceRun.Rival(n)) > Scenes.GridTrackPos + 165f);
				Assert.Equal(speedRef * skills[n - 1].minSkill, Limit(n), 3);
			}
			// a rival 40 m behind the player speeds up to speedRef·maxSkill, catches it and passes it on the left
			RaceRun.Put(RaceRun.Player, 250f, 0.25f, 25f);
			RaceRun.Put(RaceRun.Rival(1), 210f, 0.25f, 45f);
			race.Do("wait 0.1");
			Assert.Equal(speedRef * skills[0].maxSkill, Limit(1), 3);
			Assert.True(race.Until(() => TrackPos(RaceRun.Rival(1)) > RaceRun.TrackPos + 5f, 5f));
			Assert.True(RaceRun.Rival(1).GetComponent<VehicleTrackData>().Trasversal < 0f);
			// after 10 s or more without turbo, with the player ahead, a rival fires its nitro
			Assert.True(race.Until(() => RaceRun.Rival(1).GetComponent<VehiclePhysics>().EngineNitroPower == 0.5f, 20f));
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void TrafficSpawnsAheadKeepsItsLaneIsRecycledAndANearMissRefillsTheTurbo()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			race.Do("hold UpArrow");
			RaceRun.Put(RaceRun.Player, 300f, 0f, 40f);
			float range = TrafficManager.Instance.trackPosRangeMax, now = Now;
			// oncoming cars appear at the far end of the range (40 m) on the left lanes
			Assert.True(race.Until(() => Spawned(-1f, now) != null, 3.5f));
			TrafficCar oncoming = Spawned(-1f, now);
			Assert.Equal(range, oncoming.TrackPosition - RaceRun.TrackPos, 0);
			Assert.Equal(-0.25f, oncoming.trackData.Trasversal, 2);
			// passing it fast and close (the player between the lanes): a near miss, +20 turbo and a flyer
			Assert.True(race.Until(() => RaceRun.Player.GetComponent<TurboBoost>().TurboValue > 0f, 2f));
			Assert.Equal(20f, RaceRun.Player.GetComponent<TurboBoost>().TurboValue, 1);
			Assert.Contains("tfLabel \"RECKLESS DRIVING!\"", race.Screen());
			Assert.Equal(-0.25f, oncoming.trackData.Trasversal, 2);
			// cars going our way appear at 70-95 % of the range on the right lanes; the one we met is back in the pool
			Assert.True(race.Until(() => Spawned(1f, now) != null, 3.5f));
			TrafficCar ahead = Spawned(1f, now);
			Assert.InRange(ahead.TrackPosition - RaceRun.TrackPos, range * 0.7f, range * 0.95f);
			Assert.False(oncoming.used || oncoming.gameObject.activeInHierarchy);
			// it keeps its lane until we pass it
			Assert.True(race.Until(() => ahead.TrackPosition < RaceRun.TrackPos, 5f));
			Assert.Equal(0.25f, ahead.trackData.Trasversal, 2);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void XSpendsTheTurboBarSpeedsTheCarAndRivalsHoldTheReferenceSpeed()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			TurboBoost turbo = RaceRun.Player.GetComponent<TurboBoost>();
			// X with an empty bar does nothing; with some, nitro: more acceleration, the bar spent 1 a second,
			// and the rivals' limits set back to the reference speed
			race.Do("hold UpArrow", "hold X", "wait 2");
			Assert.Equal(0f, RaceRun.Physics.EngineNitroPower);
			float speed = RaceRun.Physics.Speed;
			race.Do("wait 0.5");
			float plain = RaceRun.Physics.Speed - speed;
			turbo.TurboValue = 50f;
			speed = RaceRun.Physics.Speed;
			race.Do("wait 0.5");
			float boosted = RaceRun.Physics.Speed - speed;
			Assert.True(boosted > plain * 1.3f);
			Assert.Equal(49.5f, turbo.TurboValue, 1);
			Assert.Contains("mcTurboBar #4", race.Screen());
			for (int n = 1; n <= 5; n++)
				Assert.Equal(175f / 3.6f, Limit(n), 3);
			race.Do("release X", "wait 1");
			Assert.Equal(0f, RaceRun.Physics.EngineNitroPower);
			Assert.Equal(49.5f, turbo.TurboValue, 1);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void MoneyPickupsAddAHundredWithAFlyerAndTurboPickupsFillTheBar()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// over the money pickup at 200 m: +100 with a flyer, and the pickup is gone; over the turbo one at 725 m: a full bar
			GameObject money = GameObject.Find("BonusMoney0");
			race.Drive(RaceRun.Player, 190f, 0.25f);
			string screen = race.Screen();
			Assert.Contains("tfLabel \"+100\"", screen);
			Assert.Contains("tfScore \"100\"", screen);
			Assert.False(money.collider.enabled || money.GetComponentInChildren<MeshRenderer>().enabled);
			race.Drive(RaceRun.Player, 715f, 0.25f);
			screen = race.Screen();
			Assert.Contains("tfLabel \"TURBO!\"", screen);
			Assert.Contains("mcTurboBar #6", screen);
			Assert.Equal(100f, RaceRun.Player.GetComponent<TurboBoost>().TurboValue);
			Assert.Equal(100, RaceRun.Manager.Score);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void CheckpointsEliminateTheLastCarsPayTheFirstAndEliminatingThePlayerEndsTheRace()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// first through checkpoint 1: a flyer, and 200 points when it ends
			race.Drive(RaceRun.Player, 590f, float.NaN, 0.4f);
			Assert.Contains("tfLabel \"FIRST AT CHECKPOINT!\"", race.Screen());
			Assert.True(race.Until(() => RaceRun.Manager.Score == 200, 5f));
			// the rivals pass in order: when the fifth car of six passes, the sixth is eliminated
			for (int n = 1; n <= 5; n++)
				RaceRun.Put(RaceRun.Rival(n), 596f - 6f * n, RaceRun.Rival(n).GetComponent<VehicleTrackData>().Trasversal, 30f);
			race.Do("wait 1.2");
			for (int n = 1; n <= 5; n++)
				Assert.Equal(n == 5, Eliminated(n));
			Assert.Contains("tfLabel \"OPPONENT ELIMINATED!\"", race.Screen());
			Assert.Equal(0f, RaceRun.Rival(5).GetComponent<HighRoadVehicleAi>().limitSpeed);
			// at checkpoint 2 the fourth car eliminates the fifth: the player, which ends the race
			for (int n = 1; n <= 4; n++)
				RaceRun.Put(RaceRun.Rival(n), 1096f - 6f * n, RaceRun.Rival(n).GetComponent<VehicleTrackData>().Trasversal, 30f);
			RaceRun.Put(RaceRun.Player, 1050f, 0f, 30f);
			race.Do("wait 1.2");
			Assert.Equal(TR3_GameManager.GameOverTypes.Eliminated, RaceRun.Manager.GameOverType);
			Assert.Equal(TR3_GameManager.GameStates.EndBad, RaceRun.Manager.GameState);
			Assert.Contains("tfLabel \"ELIMINATED!\"", race.Screen());
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void ASpeedTrapPassedAboveTheLimitShowsTheSpeedAndAddsItToTheScore()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// at 180 km/h through the 160 km/h trap: the flyer with the speed, the side camera, the speed added to the score
			RaceRun.Put(RaceRun.Player, 880f, 0f, 50f);
			race.Do("wait 0.5");
			string screen = race.Screen();
			Assert.Contains("tfLabel \"SPEED TRAP ACTIVATED!\"", screen);
			int kmh = int.Parse(Regex.Match(screen, "tfLabel \"\\+(\\d+)\"").Groups[1].Value);
			Assert.InRange(kmh, 170, 185);
			Assert.Equal((int)GameCamera.States.VeloxCam, GameCamera.Instance.State);
			Assert.True(race.Until(() => RaceRun.Manager.Score == kmh, 5f));
			Assert.True(race.Until(() => GameCamera.Instance.State == (int)GameCamera.States.FollowVehicle, 5f));
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void HitsDamageTheCarsShakeTheCameraAndDestroyTraffic()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			RaceRun.Put(RaceRun.Player, 300f, 0f, 40f);
			float now = Now;
			Assert.True(race.Until(() => Spawned(-1f, now) != null, 3.5f));
			TrafficCar oncoming = Spawned(-1f, now);
			Health car = oncoming.GetComponent<Health>(), player = RaceRun.Player.GetComponent<Health>();
			ShakeListener camera = GameCamera.Instance.gameObject.AddComponent<ShakeListener>();
			// head on, both driving into it (a second after its spawn, when it takes damage): both are hurt, the camera shakes
			race.Do("wait 1");
			RaceRun.Put(RaceRun.Player, oncoming.TrackPosition - 6f, -0.25f, 30f);
			oncoming.rigidbody.velocity = oncoming.transform.forward * 15f;
			race.Do("wait 0.3");
			Assert.InRange(player.Energy, 20f, 95f);
			Assert.InRange(car.Energy, 50f, 95f);
			Assert.Equal((100f - player.Energy) * 0.02f, camera.shake.intensity, 3);
			// more hits wreck it: an explosion, and it stays where it stopped
			for (int hit = 0; hit < 5 && car.Energy > 0f; hit++)
			{
				RaceRun.Put(RaceRun.Player, oncoming.TrackPosition - 15f, -0.25f, 30f);
				race.Do("wait 0.6");
			}
			Assert.Equal(0f, car.Energy);
			Assert.NotNull(oncoming.transform.Find("fx_traffic_explosion(Clone)"));
			Assert.False(oncoming.GetComponent<VehicleRestore>().enabled);
			RaceRun.Put(RaceRun.Player, oncoming.TrackPosition + 20f, 0.25f, 30f);
			race.Do("wait 1");
			Assert.True(oncoming.rigidbody.velocity.magnitude < 0.5f);
			Assert.Empty(EngineHost.Errors);
		}
	}

	// ---- the rules the events rest on ----

	[Fact]
	public void TheCarInPlaceCountMinusCheckpointEliminatesTheCarsBehindItOnce()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			RaceRun.Put(RaceRun.Player, 1800f, 0f, 30f);
			// checkpoint 3 of six cars: second place through it eliminates nobody, third place everyone behind
			RaceRun.Put(RaceRun.Rival(1), 1695f, -0.75f, 30f);
			race.Do("wait 0.5");
			for (int n = 1; n <= 5; n++)
				Assert.False(Eliminated(n));
			RaceRun.Put(RaceRun.Rival(2), 1695f, -0.75f, 30f);
			race.Do("wait 0.5");
			for (int n = 1; n <= 5; n++)
				Assert.Equal(n >= 3, Eliminated(n));
			Assert.False(GameObject.Find("_checkpoint3").GetComponent<EliminationCheckpoint>().isActive);
			Assert.Equal(TR3_GameManager.GameStates.Race, RaceRun.Manager.GameState);
			// eliminated cars keep their places: at checkpoint 4 the second of the six (the player) eliminates the third
			RaceRun.Put(RaceRun.Rival(1), 2195f, -0.75f, 30f);
			race.Do("wait 0.5");
			Assert.False(Eliminated(2));
			RaceRun.Put(RaceRun.Player, 2190f, 0f, 30f);
			race.Do("wait 0.5");
			Assert.True(Eliminated(2));
			Assert.False(Eliminated(1));
			Assert.Equal(TR3_GameManager.GameOverTypes.None, RaceRun.Manager.GameOverType);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void OnlyTheFirstAtACheckpointIsPaidAndAPickupPaysOnce()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// second through checkpoint 1, behind a rival: no flyer, no points
			RaceRun.Put(RaceRun.Rival(1), 598f, -0.75f, 45f);
			race.Drive(RaceRun.Player, 590f, 0.6f, 2f);
			Assert.True(TrackPos(RaceRun.Rival(1)) > RaceRun.TrackPos);
			Assert.Equal(0, RaceRun.Manager.Score);
			// a pickup taken is gone: driving the same line again pays nothing
			race.Drive(RaceRun.Player, 640f, -0.25f);
			race.Drive(RaceRun.Player, 640f, -0.25f);
			Assert.Equal(100, RaceRun.Manager.Score);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void BelowTheLimitTheTrapIsMissedForNothingAndItTakesOnlyThePlayerOnce()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// a rival speeding through it: nothing
			RaceRun.Put(RaceRun.Rival(1), 880f, -0.75f, 55f);
			race.Do("wait 0.6");
			Assert.DoesNotContain("SPEED TRAP ACTIVATED!", race.Screen());
			Assert.DoesNotContain("SPEED TRAP MISSED!", race.Screen());
			// the player at 150 km/h: the missed flyer; a second pass, fast, finds the trap spent
			RaceRun.Put(RaceRun.Player, 880f, 0f, 150f / 3.6f);
			race.Do("wait 0.6");
			string screen = race.Screen();
			Assert.Contains("tfLabel \"SPEED TRAP MISSED!\"", screen);
			Assert.Contains("tfLabel \"Reach at least\"", screen);
			RaceRun.Put(RaceRun.Player, 880f, 0.6f, 55f);
			race.Do("wait 2");
			Assert.DoesNotContain("SPEED TRAP ACTIVATED!", race.Screen());
			Assert.Equal(0, RaceRun.Manager.Score);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void CarsSideBySideInAdjacentLanesOfTheBendDoNotTouch()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			HitListener player = RaceRun.Player.AddComponent<HitListener>();
			// half way round the bend, both turned 45°: 4 m apart centre to centre, 2.1 m of road between them
			RaceRun.Put(RaceRun.Player, 1357f, 0.25f, 30f);
			RaceRun.Put(RaceRun.Rival(1), 1357f, -0.25f, 30f);
			race.Do("wait 0.1");
			Assert.Null(player.hit);
			// closer than their width they do
			RaceRun.Put(RaceRun.Rival(1), 1357f, 0.05f, 30f);
			race.Do("wait 0.1");
			Assert.Same(RaceRun.Rival(1), player.hit);
		}
	}

	[Fact]
	public void ThePlayerIsHurtOnlyInTheRaceByWhatDroveIntoItAndOnlyItsHitsHurtTraffic()
	{
		using (RaceRun race = new RaceRun())
		{
			Health player = RaceRun.Player.GetComponent<Health>();
			// no damage before the race
			player.ApplyDamage(50f);
			Assert.Equal(100f, player.Energy);
			race.UntilGo();
			// a last hit of no more than minDamageForDead (2) leaves 1 energy
			player.ApplyDamage(99.5f);
			player.ApplyDamage(1.5f);
			Assert.Equal(1f, player.Energy);
			Assert.True(player.Enabled);
			// a car going our way (spawned ahead of the player)
			RaceRun.Put(RaceRun.Player, 300f, 0f, 40f);
			float now = Now;
			Assert.True(race.Until(() => Spawned(1f, now) != null, 7f));
			TrafficCar ahead = Spawned(1f, now);
			Health car = ahead.GetComponent<Health>();
			race.Do("wait 1");
			// a rival ramming a traffic car shoves it but does it no harm
			float speed = ahead.rigidbody.velocity.magnitude;
			RaceRun.Put(RaceRun.Rival(1), ahead.TrackPosition - 8f, ahead.trackData.Trasversal, 30f);
			race.Do("wait 0.6");
			Assert.True(ahead.rigidbody.velocity.magnitude > speed + 5f);
			Assert.Equal(100f, car.Energy);
			// the player ramming it from behind: the car it drove into takes the hit, the player nothing
			RaceRun.Put(RaceRun.Player, ahead.TrackPosition - 8f, ahead.trackData.Trasversal, 30f);
			race.Do("wait 0.6");
			Assert.InRange(car.Energy, 65f, 99f);
			Assert.Equal(1f, player.Energy);
			Assert.Empty(EngineHost.Errors);
		}
	}
}
