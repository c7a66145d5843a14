// The menu jobs, one test each, as a user tries them through the host: start page, new career, garage,
// choose race (career and quick race), help, sound, language, high scores, links, progress kept.
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test opens its own GameRun in a using block: the constructor points the static
/// PlayerPrefs.FilePath at its file and starts the commands, and Dispose calls the static
/// EngineHost.Reset. Because both are shared statics, GameRun's assembly attribute turns test
/// parallelization off.
/// </summary>
public class MenuTests
{
	// A PlayerPrefs file holding a saved state: "key=value" ints, "key=text" strings when the value isn't a number.
	public static string Prefs(params string[] pairs)
	{
		// GetTempFileName creates an empty file with a unique name. With no pairs the file stays
		// empty, which is a first start with nothing saved.
		string path = Path.GetTempFileName();
		using (StreamWriter w = new StreamWriter(path))
		{
			foreach (string pair in pairs)
			{
				// Only kv[0] and kv[1] are used, so every pair needs an '='. Any text after a
				// second '=' is dropped.
				string[] kv = pair.Split('=');
				int n;
				// Each pair becomes one tab-separated line tagged by its type: "cl=4" is written
				// as i, cl, 4 and "mcLanguage=de" as s, mcLanguage, de.
				w.WriteLine((int.TryParse(kv[1], out n) ? "i" : "s") + "\t" + kv[0] + "\t" + kv[1]);
			}
		}
		return path;
	}

	/// <summary>
	/// The interface is looked up again on every use, so it is the one in whichever scene is loaded
	/// at that moment. ProgressTests use it too.
	/// </summary>
	public static TR3_Interface Ui { get { return GameObject.FindGameObjectWithTag("Interface").GetComponent<TR3_Interface>(); } }

	[Fact]
	public void StartPageShowsItsButtonsWithMusic()
	{
		using (GameRun game = new GameRun())
		{
			string screen = game.Screen();
			// Stage.Describe writes a clip as its name and label and a text field as its name and
			// quoted text, so "btHighscore up" asks for that clip on its up label. Contains only
			// needs each entry as a substring.
			foreach (string shown in new string[] { "btPlaySP", "tfLabel \"PLAY\"", "tfLabel \"MORE GAMES\"", "btHighscore up", "mcNorronor", "btSoundOn up", "btHelp up" })
				Assert.Contains(shown, screen);
			// With nothing saved, the Continue and quick-race buttons are absent. The tests below
			// seed prefs that make each of them appear.
			Assert.DoesNotContain("btContinueSP", screen);
			Assert.DoesNotContain("btChoose", screen);
			Assert.True(SoundsManager.Instance.MusicSource.isPlaying);
			Assert.Equal("interfaceMusic", SoundsManager.Instance.MusicSource.clip.name);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void NewCareerResetsProgressAndOpensTheGarage()
	{
		using (GameRun game = new GameRun(Prefs("cl=4", "ts=9000")))
		{
			Assert.Contains("btContinueSP", game.Screen());
			game.Do("click btPlaySP");
			Assert.Contains("tfLoadingGarage \"LOADING GARAGE\"", game.Screen());
			// The -1 defaults tell a key reset to 0 apart from a key that was never written.
			Assert.Equal(0, PlayerPrefs.GetInt("cl", -1));
			Assert.Equal(0, PlayerPrefs.GetInt("ts", -1));
			game.Do("wait 1");
			Assert.Equal("garage", Application.loadedLevelName);
			Assert.Contains("[mcChooseCarClass]", game.Screen());
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void GarageStepsToACarWithEnoughStarsAndKeepsIt()
	{
		using (GameRun game = new GameRun(Prefs("stars=5")))
		{
			game.Do("click btPlaySP", "wait 1");
			// With 5 stars saved the garage shows 5/30. In ProgressTests, 4 stars leave the next
			// car locked at a cost of 5.
			Assert.Contains("tfCredit \"5/30\"", game.Screen());
			// The 1.5 s wait lets the car change finish. The second block presses Space before it
			// does.
			game.Do("click btChooseRight", "wait 1.5");
			string screen = game.Screen();
			Assert.Contains("btContinue up", screen);
			Assert.Equal(1, GameObject.FindGameObjectWithTag("GameManagers").GetComponent<Garage>().CurrentVehicleId);
			game.Do("key Space");
			Assert.Contains("mcPopupOffgame chooseLevel", game.Screen());
			// Leaving the garage (OnGarageEnd) saves the choice for the next start.
			Assert.Equal(1, PlayerPrefs.GetInt("currentVehicle", 0));
			Assert.Empty(EngineHost.Errors);
		}
		using (GameRun game = new GameRun(Prefs("stars=5")))
		{
			// leaving while the next car is on its way keeps the one shown
			game.Do("click btPlaySP", "wait 1", "click btChooseRight", "key Space", "wait 1.5");
			// The default of 1 makes this fail unless 0 was actually written, so it checks that
			// the car shown, not the one arriving, was saved.
			Assert.Equal(0, PlayerPrefs.GetInt("currentVehicle", 1));
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void CareerChoiceShowsTheLevelAndLoadsIt()
	{
		// With cl=2 the test expects Race 3, level_3 and LevelId 2. With lev3_SPEEDTRAP set, it
		// expects the third star on.
		using (GameRun game = new GameRun(Prefs("cl=2", "lev3_SPEEDTRAP=1")))
		{
			game.Do("click btContinueSP");
			string screen = game.Screen();
			Assert.Contains("tfLevelLabel \"Race 3\"", screen);
			Assert.Contains("mcAchievIcon1 ach_pos", screen);
			Assert.Contains("mcAchievIcon2 ach_damage", screen);
			Assert.Contains("mcAchievIcon3 ach_speed", screen);
			Assert.Contains("mcStar3 on", screen);
			// Three seconds, longer than the other menu waits, pass before the level scene is
			// expected.
			game.Do("wait 3");
			Assert.Equal("level_3", Application.loadedLevelName);
			Assert.Equal(2, GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>().LevelId);
			// The managers' container left the old scene's root (OnLoadNewLevel) and came through the load.
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void QuickRacePicksAnUnlockedRaceAndLoadsIt()
	{
		// wonderingModeLevel=2 offers races up to mcLevel3 and no mcLevel4. With 0, as in the
		// high-score test, race 1 is up and race 2 is ghosted.
		using (GameRun game = new GameRun(Prefs("wonderingModeLevel=2")))
		{
			Assert.Contains("tfLabel \"QUICK RACE\"", game.Screen());
			game.Do("click btChoose");
			string screen = game.Screen();
			Assert.Contains("mcLevel3 e", screen);
			Assert.DoesNotContain("mcLevel4", screen);
			Assert.Contains("btHighscoreQr up", screen);
			game.Do("click mcLevel2", "wait 1");
			screen = game.Screen();
			Assert.Contains("tfLevelLabel \"Race 2\"", screen);
			Assert.Contains("mcAchievIcon3 ach_bonus", screen);
			Assert.Contains("tfHelp1 \"5\"", screen);
			game.Do("click btContinueToRace", "wait 1");
			Assert.Equal("level_2", Application.loadedLevelName);
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void HelpShowsBothPagesAndCloses()
	{
		using (GameRun game = new GameRun())
		{
			game.Do("click btHelp");
			// Carriage returns are stripped so the "\n" matches either line ending. Ending the
			// match at the newline rules out help2 and a " (playing)" suffix, so the popup must be
			// stopped on the help label.
			Assert.Contains("mcPopupOffgame help\n", game.Screen().Replace("\r", ""));
			Assert.Contains("tfHelp4 \"P: pause\"", game.Screen());
			game.Do("click btHelpRight");
			Assert.Contains("mcPopupOffgame help2", game.Screen());
			Assert.Contains("tfHelpAchiev6 \"Pick up all the bonuses\"", game.Screen());
			// Stage.Click splits the path on '/' and matches it from the last name upward, so only
			// a btBack whose parent is mcPopupOffgame is clicked.
			game.Do("click mcPopupOffgame/btBack");
			Assert.DoesNotContain("mcPopupOffgame", game.Screen());
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void SoundAndMusicSwitchOffAndOn()
	{
		using (GameRun game = new GameRun())
		{
			game.Do("click btSoundOn");
			Assert.Contains("btSoundOff", game.Screen());
			// Switching sound off is expected to stop the music as well; switching it on below
			// restarts it.
			Assert.False(SoundsManager.Instance.SoundsActive);
			Assert.False(SoundsManager.Instance.MusicSource.isPlaying);
			game.Do("click btSoundOff");
			Assert.Contains("btSoundOn", game.Screen());
			Assert.True(SoundsManager.Instance.SoundsActive);
			Assert.True(SoundsManager.Instance.MusicSource.isPlaying);
		}
	}

	[Fact]
	public void LanguageSelectorChangesTheTexts()
	{
		// "de" is not a number, so it is saved as a string pref. The flag clip shows the language
		// a click switches to: EN while the texts are German, DE after the switch.
		using (GameRun game = new GameRun(Prefs("mcLanguage=de")))
		{
			Assert.Contains("tfLabel \"SPIELEN\"", game.Screen());
			Assert.Contains("mcLangFlags EN", game.Screen());
			game.Do("click mcLangFlags");
			Assert.Contains("tfLabel \"PLAY\"", game.Screen());
			Assert.Contains("mcLangFlags DE", game.Screen());
			game.Do("click mcLangFlags");
			Assert.Contains("tfLabel \"MEHR SPIELE\"", game.Screen());
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void HighScoreBoardsShowAndGiveInputBack()
	{
		using (GameRun game = new GameRun(Prefs("wonderingModeLevel=0")))
		{
			NorronorAPIManager portal = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<NorronorAPIManager>();
			game.Do("click btHighscore", "wait 0.1");
			// Only the start of the board's title is checked, each time after a 0.1 s wait.
			Assert.StartsWith("High scores - Standard Mode", portal.LastShownBoard);
			game.Do("click btChoose", "click btHighscoreQr");
			string screen = game.Screen();
			Assert.Contains("mcRace1 up", screen);
			Assert.Contains("mcRace2 gh", screen);
			game.Do("click mcRace1", "wait 0.1");
			Assert.StartsWith("High scores - Race 1", portal.LastShownBoard);
			// Showing a board must leave the interface's input enabled.
			Assert.True(Ui.InputEnabled);
			game.Do("click mcPopupHighscore/btBack");
			Assert.DoesNotContain("mcPopupHighscore", game.Screen());
			Assert.Empty(EngineHost.Errors);
		}
	}

	[Fact]
	public void MoreGamesAndLogoHandTheLinkToThePage()
	{
		using (GameRun game = new GameRun())
		{
			// Do returns what both clicks printed together, so each link is checked with Contains
			// whatever their order.
			string shown = game.Do("click btMoreGames", "click mcNorronor");
			Assert.Contains("page: window.open('http://www.norronor.example','_blank')", shown);
			Assert.Contains("page: window.open('http://www.moregames.example','_blank')", shown);
		}
	}

	// A won career race (the race's end as the game's cheat sets it) saves the progress: the next start offers Continue and Quick race.
	[Fact]
	public void ProgressIsKeptForTheNextStart()
	{
		// Both runs share one empty prefs file, so the second start reads only what the first one
		// saved.
		string prefs = Prefs();
		using (GameRun game = new GameRun(prefs))
		{
			game.Do("click btPlaySP", "wait 1", "click btContinue");
			// The reward state comes from the game's own cheat. SendMessage then calls GoToOffgame
			// on the components of the interface's GameObject.
			Ui.GoToRewardCheat();
			Ui.SendMessage("GoToOffgame");
			game.Do("wait 1");
			Assert.Equal("empty_scene", Application.loadedLevelName);
			// The reward page's bonus label gets its text.
			Assert.Contains("tfBonusScoreLabel \"Bonus score\"", game.Screen());
			// Five more seconds pass before the unlock message is expected in the popup.
			game.Do("wait 5");
			Assert.Contains("tfPopup \"Quick race mode unlocked!\"", game.Screen());
			Assert.Empty(EngineHost.Errors);
		}
		using (GameRun game = new GameRun(prefs))
		{
			string screen = game.Screen();
			Assert.Contains("tfLabel \"CONTINUE\"", screen);
			Assert.Contains("tfLabel \"QUICK RACE\"", screen);
			// One won career race moves the current level from 0 to 1, while the quick-race level
			// stays 0.
			Assert.Equal(1, Ui.PlayerData.GetCurrentLevel());
			Assert.Equal(0, Ui.PlayerData.WonderingModeLevel());
			Assert.True(Ui.PlayerData.GetTotalScore() > 0);
		}
	}
}
