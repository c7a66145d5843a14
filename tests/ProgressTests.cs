// The rules the menus rest on: the saved career (PlayerPersistentData), the garage's star rule and car
// unlocks, and the start page's first visit.
using UnityEngine;
using Xunit;

public class ProgressTests
{
	[Fact]
	public void ResetKeepsBestScoreAndUnlocksAndTheTenthWinIsTheLast()
	{
		using (GameRun game = new GameRun())
		{
			// This is the interface's live data. The read instance below is new, so its values
			// must come from what Save stored.
			TR3_Interface.PlayerPersistentData data = MenuTests.Ui.PlayerData;
			data.SetTotalScore(4200);
			data.SetWonderingModeEnabled(3);
			data.TutorialHasBeenShown = true;
			// Reset comes after the score, the quick-race level and the tutorial flag are set. The
			// test expects it to zero the level, keep the other two, and leave 4200 under bs.
			data.Reset();
			data.SetTotalScore(100);
			data.Save();
			TR3_Interface.PlayerPersistentData read = new TR3_Interface.PlayerPersistentData();
			Assert.Equal(0, read.GetCurrentLevel());
			Assert.Equal(100, read.GetTotalScore());
			Assert.Equal(3, read.WonderingModeLevel());
			Assert.True(read.TutorialHasBeenShown);
			Assert.Equal(4200, PlayerPrefs.GetInt("bs", 0));
			// NextLevel is false for each of the first LevelsCount - 1 calls and true on the next.
			// For ten levels, as the name's tenth win says, that is nine false results and then
			// true.
			for (int level = 1; level < TR3_Interface.LevelsCount; level++)
				Assert.False(read.NextLevel());
			Assert.True(read.NextLevel());
		}
	}

	// A car without enough stars ghosts Continue, and Space doesn't go on past it either.
	[Fact]
	public void LockedCarKeepsTheGarageShut()
	{
		// This is one star short of the cost of 5 that tfCost shows.
		using (GameRun game = new GameRun(MenuTests.Prefs("stars=4")))
		{
			game.Do("click btPlaySP", "wait 1", "click btChooseRight", "wait 1.5");
			string screen = game.Screen();
			Assert.Contains("btContinue gh", screen);
			Assert.Contains("tfCost \"5\"", screen);
			Assert.Contains("tfHelp1 \"Locked: win more stars to unlock this car\"", screen);
			// A ghosted button doesn't take the mouse, so Stage.Click finds no clip and the host
			// prints this reply.
			Assert.Contains("nothing visible is called btContinue", game.Do("click btContinue"));
			game.Do("key Space");
			Assert.Equal(TR3_Interface.Garage, MenuTests.Ui.State);
			Assert.Equal(0, GameObject.FindGameObjectWithTag("GameManagers").GetComponent<Garage>().CurrentVehicleId);
		}
	}

	[Fact]
	public void StarsUnlockEachCarOnceAndTheGarageShowsItOnce()
	{
		using (GameRun game = new GameRun(MenuTests.Prefs("stars=5")))
		{
			Garage garage = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<Garage>();
			Assert.False(garage.vehicles[1].unlocked);
			game.Do("click btPlaySP", "wait 1", "click btChooseRight", "wait 1.5");
			// \d+ with "(playing)" means the lock clip is playing before it reaches any label.
			// Describe writes #n only when currentLabel is null and the frame is past 1.
			Assert.Matches(@"mcLock #\d+ \(playing\)", game.Screen());
			game.Do("click btChooseLeft", "wait 1.5", "click btChooseRight", "wait 1.5");
			// Coming back to the same car must not show the lock again.
			Assert.DoesNotContain("mcCarLocked", game.Screen());
			Assert.True(garage.IsNewLookUnlocked(15, 9));
			Assert.True(garage.vehicles[2].unlocked && garage.vehicles[3].unlocked && !garage.vehicles[4].unlocked);
			Assert.False(garage.IsNewLookUnlocked(15, 15));
		}
	}

	// The first-visit language events (and the counter that orders them) run on the first visit only.
	[Fact]
	public void LanguageEventsCountOnTheFirstVisitOnly()
	{
		using (GameRun game = new GameRun(MenuTests.Prefs("mcLanguage=de")))
		{
			// With a saved language, the first visit counts once. Going to the garage and back
			// must leave the count at 1 and firstTimeInStartPage false.
			Assert.Equal(1, MenuTests.Ui.languageEventsCounter);
			game.Do("click btPlaySP", "wait 1", "click btMenu");
			Assert.Contains("[mcStartpageClass]", game.Screen());
			Assert.False(MenuTests.Ui.firstTimeInStartPage);
			Assert.Equal(1, MenuTests.Ui.languageEventsCounter);
		}
	}
}
