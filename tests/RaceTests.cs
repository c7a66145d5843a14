// The race jobs, one test each, played through the host's level set-up: level start, countdown, driving, finish,
// pause popup, challenges; then the rules they rest on: how a race ends, the score, the challenges' judgement.
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class RaceTests
{
	// The three speed digits the HUD shows.
	static int HudSpeed(string screen)
	{
		string digits = "";
		for (int i = 1; i <= 3; i++)
			digits += Regex.Match(screen, "tfSpeed" + i + " \"(.)\"").Groups[1].Value;
		return int.Parse(digits.Trim());
	}

	/// <summary>
	/// The first race starts with the tutorial unseen, so the help text shows before the timer
	/// does. A second race started with the tutorial already seen skips the popup and plays the
	/// challenge icons instead.
	/// </summary>
	[Fact]
	public void LevelStartShowsTheHudWithTheTutorialOnceThenTheChallenges()
	{
		using (RaceRun race = new RaceRun(0, false))
		{
			string screen = race.Screen();
			Assert.Equal("level_1", Application.loadedLevelName);
			// While the tutorial help is up, the HUD timer (mcTime) is not yet on screen, so the
			// test waits up to 5 s for it to appear.
			Assert.Contains("tfHelp1 \"Arrow keys: drive and steer\"", screen);
			Assert.DoesNotContain("mcTime", screen);
			race.Until(() => race.Screen().Contains("mcTime"), 5f);
			screen = race.Screen();
			foreach (string shown in new string[] { "tfLevel \"Race 1\"", "tfScore \"0\"", "tfPos \"1\"", "tfPosLetters \"st\"", "tfTime \"00:00.00\"",
				"tfSpeedLabel \"Km/h\"", "mcProgressBar", "[mcCheckpointClass] #19", "[mcCheckpointClass] #39", "[mcCheckpointClass] #62",
				"[mcCheckpointClass] #82", "[mcSpeedTrapClass] #31", "mcAchievIcon1 ach_pos", "mcAchievIcon2 ach_time", "mcAchievIcon3 ach_speed" })
				Assert.Contains(shown, screen);
			// Five opponent markers are shown on the progress bar.
			Assert.Equal(5, Regex.Matches(screen, "mcOpponentCheckClass").Count);
			race.Do("wait 4");
			Assert.DoesNotContain("mcPopupTutorial", race.Screen());
			// Waiting 4 s closes the popup and records in the player data that the tutorial has
			// been seen.
			Assert.True(MenuTests.Ui.PlayerData.TutorialHasBeenShown);
			Assert.Empty(EngineHost.Errors);
		}
		// This race uses index 1 and the default tutorialSeen of true, so no popup is expected.
		using (RaceRun race = new RaceRun(1))
		{
			Assert.DoesNotContain("mcPopupTutorial", race.Screen());
			// The icon animation has to reach its stop state within 3 s before the bonus and turbo
			// icons are checked.
			Assert.True(race.Until(() => race.Screen().Contains("mcAchievIcoSvolazzAnim stop"), 3f));
			Assert.Contains("ach_bonus", race.Screen());
			Assert.Contains("ach_turbo", race.Screen());
		}
	}

	/// <summary>
	/// During the countdown the keyboard stays off while the AI drives the cars to the grid; GO
	/// hands control to the keys.
	/// </summary>
	[Fact]
	public void CountdownDrivesTheCarsToTheGridThenReadyGoHandsOverTheKeyboard()
	{
		using (RaceRun race = new RaceRun())
		{
			Assert.False(RaceRun.Player.GetComponent<PlayerKeyboardInputs>().enabled);
			Assert.True(race.Until(() => race.Screen().Contains("tfLabel \"READY\""), 10f));
			float ready = Time.time;
			// Every car with AiOnStart must have reached its grid slot, at a track position inside
			// the narrow asserted range, by the time READY shows.
			foreach (AiOnStart car in Object.FindObjectsOfType(typeof(AiOnStart)))
			{
				Assert.True(car.reached);
				Assert.InRange(car.GetComponent<VehicleTrackData>().TrackPosition, 97.7f, 97.9f);
			}
			Assert.Equal(TR3_GameManager.GameStates.Show, RaceRun.Manager.GameState);
			Assert.True(race.Until(() => race.Screen().Contains("tfLabel \"GO!\""), 3f));
			// READY to GO must take 1.5 s, give or take 0.05 s of game time.
			Assert.InRange(Time.time - ready, 1.45f, 1.55f);
			Assert.Equal(TR3_GameManager.GameStates.Race, RaceRun.Manager.GameState);
			Assert.True(RaceRun.Player.GetComponent<PlayerKeyboardInputs>().enabled);
			Assert.False(RaceRun.Player.GetComponent<VehicleAIBase>().enabled);
			Assert.True(RaceRun.Rival(1).GetComponent<HighRoadVehicleAi>().enabled);
			race.Do("wait 2");
			// No key is held, so after 2 s the player's car stays under 1 m/s while rival 1, now
			// under its own AI, is past 10 m/s.
			Assert.True(RaceRun.Rival(1).GetComponent<VehiclePhysics>().Speed > 10f);
			Assert.True(RaceRun.Physics.Speed < 1f);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void ArrowsDriveTheCarWithSpeedPositionAndProgressOnTheHudAndAWrongWayFlyer()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			race.Do("hold UpArrow", "wait 3");
			string screen = race.Screen();
			// Three seconds of throttle must read between 70 and 90 on the HUD. The HUD figure is
			// the physics speed in m/s times 3.6, truncated: 22.5 m/s shows 81.
			Assert.InRange(HudSpeed(screen), 70, 90);
			Assert.Equal((int)(RaceRun.Physics.Speed * 3.6f), HudSpeed(screen));
			Assert.Contains("tfPos \"" + RaceRun.Player.GetComponent<VehicleRaceData>().Position + "\"", screen);
			// The player's progress marker index is the track fraction times 200, truncated, so a
			// fraction of 0.06 gives #12.
			Assert.Contains("[mcPlayerCheckClass] #" + (int)(RaceRun.Manager.GetPlayerTrackPerc() * 200), screen);
			Assert.True(RaceRun.TrackPos > 120f);
			// clear of the pack (two rivals a few metres behind on the left): a bump there while turning can stop it
			RaceRun.Place(RaceRun.Player, RaceRun.TrackPos + 30f);
			// The lateral offset is recorded before steering, because holding LeftArrow for 1 s
			// must lower it by more than 0.2.
			float across = RaceRun.Player.GetComponent<VehicleTrackData>().Trasversal;
			race.Do("release UpArrow", "hold LeftArrow", "wait 1");
			Assert.True(RaceRun.Player.GetComponent<VehicleTrackData>().Trasversal < across - 0.2f);
			Assert.DoesNotContain("WRONG WAY!", race.Screen());
			race.Do("wait 2");
			// Two more seconds of turning face the car backwards, and the flyer appears. The test
			// then requires the flyer to clear within 5 s and the car to face world +z again.
			Assert.Contains("tfLabel \"WRONG WAY!\"", race.Screen());
			Assert.True(race.Until(() => !race.Screen().Contains("WRONG WAY!"), 5f));
			Assert.True(Vector3.Dot(RaceRun.Player.transform.forward, Vector3.forward) > 0f);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void FinishingFirstOpensTheRewardPageAndSavesTheCareer()
	{
		// Career race index 1 is shown as "Race 2". The test starts with 500 points and four
		// stars; a first place sets cl to 2 and raises ts above 500.
		using (RaceRun race = new RaceRun(1, true, "ts=500", "stars=4", "wonderingModeLevel=0", "currentVehicle=1"))
		{
			race.UntilGo();
			race.CrossTheLine(RaceRun.Player);
			Assert.Equal(TR3_GameManager.GameOverTypes.Finished, RaceRun.Manager.GameOverType);
			Assert.Equal(TR3_GameManager.GameStates.EndGood, RaceRun.Manager.GameState);
			// After the finish the player's AI is switched back on.
			Assert.True(RaceRun.Player.GetComponent<VehicleAIBase>().enabled);
			race.Do("wait 6");
			string screen = race.Screen();
			Assert.Equal("empty_scene", Application.loadedLevelName);
			Assert.Contains("mcPopupOffgame reward", screen);
			Assert.Contains("tfLevelLabel \"Race 2 completed!\"", screen);
			Assert.Contains("tfTimeValue \"00:00.", screen);
			Assert.Contains("tfBonusUnlockedScore \"2000\"", screen);
			Assert.Contains("mcStar1 on", screen);
			Assert.Equal(2, PlayerPrefs.GetInt("cl", 0));
			Assert.True(PlayerPrefs.GetInt("ts", 0) > 500);
			race.Do("wait 6");
			Assert.Contains("tfPopup \"New car unlocked!\"", race.Screen());
			Assert.Contains("btRewardContinue up", race.Screen());
			race.Do("click btRewardContinue");
			Assert.Contains("mcLevel3", race.Screen());
			Assert.Empty(EngineHost.Errors);
		}
		// Finishing race index 9 and continuing leads to the final reward page instead of the race
		// list.
		using (RaceRun race = new RaceRun(9))
		{
			race.UntilGo();
			race.CrossTheLine(RaceRun.Player);
			race.Do("wait 12", "click btRewardContinue");
			Assert.Contains("mcPopupOffgame finalreward", race.Screen());
		}
	}

	/// <summary>
	/// After race index 9, going through the garage still reaches the final page. A quick race on
	/// level_1 run afterwards continues to a normal page and leaves cl at 10.
	/// </summary>
	[Fact]
	public void AfterTheLastRaceTheGarageLeadsToTheFinalPageAndAQuickRaceDoesNot()
	{
		using (RaceRun race = new RaceRun(9, true, "wonderingModeLevel=9"))
		{
			race.UntilGo();
			race.CrossTheLine(RaceRun.Player);
			race.Do("wait 12", "click btRewardGarage", "wait 2", "click btContinue");
			Assert.Contains("mcPopupOffgame finalreward", race.Screen());
			Assert.Empty(EngineHost.Errors);
		}
		using (RaceRun race = new RaceRun(9, true, "wonderingModeLevel=9"))
		{
			race.UntilGo();
			race.CrossTheLine(RaceRun.Player);
			race.Do("wait 12", "click btMenu", "wait 1", "click btChoose", "click mcLevel1", "wait 1", "click btContinueToRace");
			// Choosing a level loads a new scene, so this waits for level_1's countdown directly,
			// the way the RaceRun constructor does.
			race.Until(() => Application.loadedLevelName == "level_1" && RaceRun.Manager.GameState == TR3_GameManager.GameStates.Show, 10f);
			race.UntilGo();
			race.CrossTheLine(RaceRun.Player);
			race.Do("wait 12", "click btRewardContinue");
			Assert.DoesNotContain("finalreward", race.Screen());
			Assert.Equal(10, PlayerPrefs.GetInt("cl", 0));
		}
	}

	[Fact]
	public void PausePopupResumesRestartsAndQuits()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			race.Do("hold UpArrow", "wait 2", "key P");
			Assert.Contains("tfPopup \"PAUSED\"", race.Screen());
			// The clock and the track position are recorded while the game is paused. Neither may
			// change during the following second.
			float time = RaceRun.Manager.GameplayTime, at = RaceRun.TrackPos;
			race.Do("wait 1");
			Assert.Equal(time, RaceRun.Manager.GameplayTime);
			Assert.Equal(at, RaceRun.TrackPos);
			race.Do("key P", "wait 1");
			Assert.DoesNotContain("PAUSED", race.Screen());
			Assert.True(RaceRun.TrackPos > at + 10f);
			race.Do("click btPause");
			Assert.Contains("btPlay up", race.Screen());
			race.Do("click btPlay", "wait 0.5");
			Assert.Contains("btPause", race.Screen());
			Assert.DoesNotContain("btPlay up", race.Screen());
			// Since the recording there has been 1 s of unpaused driving and 0.5 s after btPlay,
			// about 1.5 s in all, so the clock must be past time + 1.4.
			Assert.True(RaceRun.Manager.GameplayTime > time + 1.4f);
			// Answering No to the restart question goes back to the pause popup, and the clock
			// stays frozen.
			race.Do("click btPause", "click btRestart");
			Assert.Contains("tfPopup \"Are you sure?\"", race.Screen());
			race.Do("click btNo");
			Assert.Contains("tfPopup \"PAUSED\"", race.Screen());
			time = RaceRun.Manager.GameplayTime;
			race.Do("wait 0.5");
			Assert.Equal(time, RaceRun.Manager.GameplayTime);
			// UpArrow is released so the restarted countdown does not begin with the throttle
			// held.
			race.Do("click btRestart", "click btYes", "release UpArrow", "wait 0.5");
			Assert.Equal(TR3_GameManager.GameStates.Show, RaceRun.Manager.GameState);
			Assert.True(RaceRun.TrackPos < Scenes.StartTrackPos);
			race.UntilGo();
			// After the restart the gameplay clock begins again from near zero at GO.
			Assert.InRange(RaceRun.Manager.GameplayTime, 0f, 0.1f);
			race.Do("click btQuit");
			Assert.Contains("tfPopup \"Quit the race?\"", race.Screen());
			race.Do("click btYes", "wait 1");
			Assert.Equal(TR3_GameManager.GameOverTypes.Quit, RaceRun.Manager.GameOverType);
			Assert.Contains("btPlaySP", race.Screen());
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void ChallengesAreJudgedAtTheEndAndTheStarsKept()
	{
		// This keeps the path of the prefs file the first run saved, so a fresh game can be opened
		// on it.
		string prefs;
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			race.Do("hold UpArrow", "wait 1");
			race.CrossTheLine(RaceRun.Player);
			TR3_Achievements challenges = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_Achievements>();
			Assert.False(challenges.IsAchievementDone(0, TR3_Achievements.AchievementType.ARRIVE_FIRST));
			// Nothing is judged 3.7 s after the finish; by 3.8 s the judgement is done.
			race.Do("wait 3.7");
			Assert.False(challenges.IsAchievementDone(0, TR3_Achievements.AchievementType.ARRIVE_FIRST));
			race.Do("wait 0.1");
			Assert.True(challenges.IsAchievementDone(0, TR3_Achievements.AchievementType.ARRIVE_FIRST));
			Assert.True(challenges.IsAchievementDone(0, TR3_Achievements.AchievementType.TIME_LIMIT));
			Assert.False(challenges.IsAchievementDone(0, TR3_Achievements.AchievementType.SPEEDTRAP));
			Assert.Contains("mcStar1 #2", race.Screen());
			Assert.Contains("mcStar2 #2", race.Screen());
			race.Do("wait 3");
			Assert.Equal(1, PlayerPrefs.GetInt("lev1_ARRIVE_FIRST", 0));
			Assert.Equal(1, PlayerPrefs.GetInt("lev1_TIME_LIMIT", 0));
			// The default here is 1, so the test passes only if the key was actually saved as 0.
			Assert.Equal(0, PlayerPrefs.GetInt("lev1_SPEEDTRAP", 1));
			Assert.Equal(2, PlayerPrefs.GetInt("stars", 0));
			prefs = PlayerPrefs.FilePath;
		}
		// A new game loaded from the saved prefs must rebuild the two stars and each challenge's
		// state.
		using (GameRun game = new GameRun(prefs))
		{
			TR3_Achievements challenges = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_Achievements>();
			Assert.Equal(2, challenges.Stars);
			Assert.True(challenges.IsAchievementDone(0, TR3_Achievements.AchievementType.TIME_LIMIT));
			Assert.False(challenges.IsAchievementDone(0, TR3_Achievements.AchievementType.SPEEDTRAP));
		}
	}

	// ---- the rules the jobs rest on ----

	[Fact]
	public void ARivalOverTheLineEliminatesThePlayerAndCrossingItBehindOneLoses()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// Rival 2 reaching the line first eliminates the player: the state becomes EndBad and
			// the player's speed limit is set to 0.
			race.CrossTheLine(RaceRun.Rival(2));
			Assert.Equal(TR3_GameManager.GameOverTypes.Eliminated, RaceRun.Manager.GameOverType);
			Assert.Equal(TR3_GameManager.GameStates.EndBad, RaceRun.Manager.GameState);
			Assert.Equal(0f, RaceRun.Player.GetComponent<HighRoadVehicleAi>().limitSpeed);
			race.Do("wait 6");
			string screen = race.Screen();
			Assert.Contains("mcPopupOffgame negreward", screen);
			Assert.Contains("tfLevelLabel \"ELIMINATED!\"", screen);
			// The career counter must still read 0 after the elimination.
			Assert.Equal(0, PlayerPrefs.GetInt("cl", 0));
			Assert.Empty(EngineHost.Errors);
		}
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// a photo finish: the player passes a stopped rival on the line itself, within one frame
			RaceRun.Rival(2).GetComponent<Rigidbody>().velocity = Vector3.zero;
			// The rival stands 2.8 m ahead of the player, who drives at 60 m/s with the throttle
			// held. The first 0.02 s leaves the player short of 2650; the second ends the race as
			// FinishedBad.
			RaceRun.Place(RaceRun.Rival(2), 2649.8f);
			RaceRun.Player.GetComponent<Rigidbody>().velocity = Vector3.forward * 60f;
			RaceRun.Place(RaceRun.Player, 2647f);
			race.Do("hold UpArrow", "wait 0.02");
			Assert.True(RaceRun.TrackPos < 2650f);
			race.Do("wait 0.02");
			Assert.Equal(TR3_GameManager.GameOverTypes.FinishedBad, RaceRun.Manager.GameOverType);
			Assert.True(race.Until(() => race.Screen().Contains("tfLabel \"RACE LOST\""), 1f));
			race.Do("wait 6");
			Assert.Contains("mcPopupOffgame negreward", race.Screen());
		}
	}

	[Fact]
	public void ACarRunningStraightOnAtTheBendKeepsTheBendsTrackPositionAndDoesNotFinish()
	{
		using (RaceRun race = new RaceRun())
		{
			race.UntilGo();
			// The car starts in the lane centre at 1150 and is held straight for 12 s. World z
			// must pass 1450 while the track position stays between 1200 and 1520, the lateral
			// offset goes below -1, and the race never ends.
			RaceRun.Put(RaceRun.Player, 1150f, 0f, 60f);
			race.Do("hold UpArrow", "wait 12");
			Assert.True(RaceRun.Player.transform.position.z > 1450f);
			Assert.InRange(RaceRun.TrackPos, 1200f, 1520f);
			Assert.True(RaceRun.Player.GetComponent<VehicleTrackData>().Trasversal < -1f);
			Assert.Equal(TR3_GameManager.GameStates.Race, RaceRun.Manager.GameState);
		}
	}

	[Fact]
	public void PointsWonAreTakenBackByRestartAndAddUpOnTheRewardPage()
	{
		using (RaceRun race = new RaceRun(0, true, "ts=0"))
		{
			race.UntilGo();
			// Passing track position 190 at lateral offset 0.25 earns 100 points.
			race.Drive(RaceRun.Player, 190f, 0.25f);
			Assert.Equal(100, RaceRun.Manager.Score);
			Assert.Contains("tfScore \"100\"", race.Screen());
			// A restart sets the score back to 0; the same 100 points are then earned again before
			// the finish.
			race.Do("click btPause", "click btRestart", "click btYes");
			Assert.Equal(0, RaceRun.Manager.Score);
			race.UntilGo();
			race.Drive(RaceRun.Player, 190f, 0.25f);
			race.CrossTheLine(RaceRun.Player);
			float time = RaceRun.Manager.GameplayTime;
			race.Do("wait 6");
			// The average speed is 2550 m over the race time, in km/h and truncated. For example,
			// 60 s gives 153 km/h. The total is 100 + 1000 + 153 × 10 = 2630, and it is also saved
			// as ts.
			int speed = (int)(2550f * 3.6f / time), total = 100 + 1000 + speed * 10;
			string screen = race.Screen();
			Assert.Contains("tfCurrentScore \"100\"", screen);
			Assert.Contains("tfAverageSpeedValue \"" + speed + "Km/h\"", screen);
			Assert.Contains("tfTotalScore \"" + total + "\"", screen);
			Assert.Equal(total, PlayerPrefs.GetInt("ts", 0));
		}
	}

	[Fact]
	public void ALostRaceTakesBackTheChallengesWonOnTheWayAndAFullTurboCountsAtTheFinish()
	{
		using (RaceRun race = new RaceRun(1))
		{
			TR3_Achievements challenges = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_Achievements>();
			race.UntilGo();
			// The drives run at 190, 340, 490, 640 and 790, switching between lateral offsets 0.25
			// and -0.25. Together they complete the BONUS challenge and earn one star.
			for (int i = 0; i < 5; i++)
				race.Drive(RaceRun.Player, 190f + 150f * i, i % 2 == 0 ? 0.25f : -0.25f);
			Assert.True(challenges.IsAchievementDone(1, TR3_Achievements.AchievementType.BONUS));
			Assert.Equal(1, challenges.Stars);
			// When rival 1 wins, the star and the BONUS challenge earned on the way are taken
			// back, and neither is saved.
			race.CrossTheLine(RaceRun.Rival(1));
			Assert.Equal(0, challenges.Stars);
			Assert.False(challenges.IsAchievementDone(1, TR3_Achievements.AchievementType.BONUS));
			race.Do("wait 6");
			Assert.Equal(0, PlayerPrefs.GetInt("lev2_BONUS", 0));
		}
		using (RaceRun race = new RaceRun(1))
		{
			race.UntilGo();
			// Passing track position 715 at offset 0.25 fills the turbo to 100, and a finish with
			// a full turbo completes TURBO_FULL.
			race.Drive(RaceRun.Player, 715f, 0.25f);
			Assert.Equal(100f, RaceRun.Player.GetComponent<TurboBoost>().TurboValue);
			race.CrossTheLine(RaceRun.Player);
			race.Do("wait 4");
			Assert.True(GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_Achievements>().IsAchievementDone(1, TR3_Achievements.AchievementType.TURBO_FULL));
		}
	}
}
