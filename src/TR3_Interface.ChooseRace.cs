/*
 * Builds and drives the off-game Flash pages of the interface state machine: the loading-garage
 * screen, the start-page help popup and the choose-race map. The Enter, Exec and Exit handlers add
 * the shared mcOffgame clip to the overlay stage, fill it, update it each frame and take it off
 * again. On the map, level icons are set from the player's progress and star state. An info bubble
 * then shows the chosen level's achievements. In normal play the bubble's animation reaching its
 * "stop" frame sets levelCanStart, and the next Exec call starts the race. In the mode tested by
 * inWonderingMode, the player clicks level icons and the bubble only stops on its "stop" frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.swf;
using SBS.Core;

public partial class TR3_Interface : FiniteStateMachine
{
	#region Start page button callbacks
	/// <summary>
	/// Flips the popup between its "help" and "help2" pages. The text lookups below run after the
	/// jump, so they target the fields of the page now shown.
	/// </summary>
	private void OnStartPageBtPrevNextRelease(CEvent evt)
	{
		((MovieClip)evt.currentTarget).gotoAndStop("dn");
		
		mcPopupOffgame.gotoAndStop(mcPopupOffgame.currentLabel.Equals("help") ? "help2" : "help");

		// Help was opened
		
		if (mcPopupOffgame.currentLabel.Equals("help"))
		{
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp1"), "{help1}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp2"), "{help2}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp3"), "{help3}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp4"), "{help4}");
		}


		// Help diff was open
		
		
		else
		{

			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpDiffLabel"), "{help_diff_brief}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpDiff1"), "{help_diff1}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpDiff2"), "{help_diff2}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpDiff3"), "{help_diff3}");
			// On the second page the same tfHelp2 field is filled with a different key than on the
			// first page.
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp2"), "{help_achiev_expl}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpAchiev1"), "{help_ach_speed}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpAchiev2"), "{help_ach_pos}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpAchiev3"), "{help_ach_time}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpAchiev4"), "{help_ach_damage}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpAchiev5"), "{help_ach_turbo}");
			localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelpAchiev6"), "{help_ach_bonus}");
		}
	}

	/// <summary>
	/// Hides the whole off-game clip rather than removing it from the stage.
	/// </summary>
	private void OnStartPageBtBackRelease(CEvent evt)
	{
		((MovieClip)evt.currentTarget).gotoAndStop("dn");
		mcOffgame.visible = false;
	}
	#endregion

	#region Loading Garage
	/// <summary>
	/// Creates a fresh mcOffgame and shows only its loading-garage page. The car-unlocked and
	/// highscore popups, the nav bar and the menu button are hidden.
	/// </summary>
	private void OnLoadingGaragePageEnter(FSMObject self, float time)
	{
		Debug.Log("################# OnLoadingGaragePageEnter");

		// As this FSM draws stuff in the overlay camera, we need to set its name properly
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";

		// Start off page
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		mcOffgame = new MovieClip("Flash/turbo_racing_3.swf:mcOffgameClass");
		mcOffgame.getChildByName<MovieClip>("mcPopupCarUnlocked").visible = false;
		mcPopupHighScore = mcOffgame.getChildByName<MovieClip>("mcPopupHighscore");
		mcPopupHighScore.visible = false;
		stage.addChild(mcOffgame);

		// The nav bar and highscore buttons are initialised before HideNavBarButtons, and the menu
		// button is hidden separately below.
		InitNavBarButtons(mcOffgame);
		InitHighscoreButton(mcOffgame, false);
		HideNavBarButtons(mcOffgame);

		btMenu = mcOffgame.getChildByName<MovieClip>("btMenu");
		btMenu.visible = false;

		mcPopupOffgame = mcOffgame.getChildByName<MovieClip>("mcPopupOffgame");
		mcPopupOffgame.gotoAndStop("LoadingGarage");
		localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfLoadingGarage"), "{loading_garage}");
	}

	private void OnLoadingGaragePageExec(FSMObject self, float time)
	{
	}

	/// <summary>
	/// Removes the clip created on enter. The field keeps its reference, but the clip is no longer
	/// on the stage.
	/// </summary>
	private void OnLoadingGaragePageExit(FSMObject self, float time)
	{
		stage.removeChild(mcOffgame);
		Debug.Log("################# OnLoadingGaragePageExit");
	}
	#endregion
	
	#region Choose race
	/// <summary>
	/// Re-attaches the existing mcOffgame to the overlay stage without rebuilding it. ClearStage
	/// below is its counterpart.
	/// </summary>
	private void ReFillChooseRace()
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
	    stage = MovieClipOverlayCameraBehaviour.instance.stage;
		stage.addChild(mcOffgame);
	}
	
	/// <summary>
	/// Star slots are numbered by the order of the achievements a level defines among types 1 to 6,
	/// not by type. For example, with types 1, 3 and 4 defined, mcStar1 shows type 1, mcStar2 type
	/// 3 and mcStar3 type 4. Frame 2 means done and frame 1 means not done.
	/// </summary>
	private void HowManyStarsPerLevel(MovieClip level, int levelIndex)
	{
		var level_restraints = achievementsManager.GetLevelAchievements(levelIndex);
		int starsNum = 0;
		
		for (int i = 1; i <= 6; i++)
		{
			// Determine the maximum number of stars we can actually obtain in this level
			if (level_restraints.ContainsKey((TR3_Achievements.AchievementType)i))
			{
				starsNum++;
				
				// Determine if this achievement was done in this level
				bool isDone = achievementsManager.IsAchievementDone(levelIndex, (TR3_Achievements.AchievementType)i);
				
				// If the achievement is done in this level, show a star for it
				level.getChildByName<MovieClip>("mcStar"+starsNum.ToString()).gotoAndStop(isDone ? 2 : 1);
			}
		}
	}

	private void ClearStage()
	{
		stage.removeChild(mcOffgame);
	}

	/// <summary>
	/// Rebuilds currentLevelAchievs for selectedLevelInWonderingMode in that mode, and for the
	/// player's current level otherwise.
	/// </summary>
	public void InitAchiev()
	{
		currentLevelAchievs = new TR3_Interface.AchievInfo[3];
		int currentLevel = inWonderingMode ? selectedLevelInWonderingMode : playerData.GetCurrentLevel();
		SetupInterfaceAchievements(currentLevelAchievs, currentLevel);
	}

	/// <summary>
	/// Packs the level's defined achievement types, in ascending type order, into the front of
	/// achievmentsArr. The array passed in has three slots, so the level must define at most three
	/// of types 1 to 6. The display loops that read slots 0 to 2 expect all three to be filled.
	/// </summary>
	private void SetupInterfaceAchievements(TR3_Interface.AchievInfo[] achievmentsArr, int levelID)
	{
		Dictionary<TR3_Achievements.AchievementType, TR3_Achievements.AchievementInfo> level_restraints =
			achievementsManager.GetLevelAchievements(levelID);

		int counter = 0;
		for (int i = 1; i <= 6; i++)
		{
			if (level_restraints.ContainsKey((TR3_Achievements.AchievementType)i))
			{
				// Create the achiev info struct
				achievmentsArr[counter] = new TR3_Interface.AchievInfo();
				achievmentsArr[counter].type = (TR3_Achievements.AchievementType)i;
				achievmentsArr[counter].achAlreadyDone = achievementsManager.IsAchievementDone(levelID, (TR3_Achievements.AchievementType)i);
				achievmentsArr[counter].failed = false;
				
				// Set the achiev stuff based on what is not done from the achievmentsArr
				achievmentsArr[counter].mcLabel = GetAchievementLabel((TR3_Achievements.AchievementType)i);
				
				// Only types 2 and 5 keep the level's threshold value. Every other type stores -1.
				if (i == 2 || i == 5)
				{
					achievmentsArr[counter].value = level_restraints[(TR3_Achievements.AchievementType)i].value;
				}
				else
				{
					achievmentsArr[counter].value = -1f;
				}

				counter++;
			}
		}
	}

	/// <summary>
	/// Sets up the choose-race page. It works out achievement data for the active level and builds
	/// the popup, help and nav bar. It then configures each level icon and the info bubble, and in
	/// normal play arms the bubble's "stop" frame to trigger the race start.
	/// </summary>
	private void OnChooseRaceEnter(FSMObject self, float time)
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;

		InitializeFade();
		StartFadeOut(0.0f);
		UpdateFade();
		StartFadeIn(0.5f);

		// General setup

		currentLevelAchievs = new TR3_Interface.AchievInfo[3];
		// In this mode the starting level comes from playerData.WonderingModeLevel(), while
		// InitAchiev uses selectedLevelInWonderingMode.
		int currentLevel = inWonderingMode ? playerData.WonderingModeLevel() : playerData.GetCurrentLevel();
		SetupInterfaceAchievements(currentLevelAchievs, currentLevel);

		InitOffgame("chooseLevel");
		stage.addChild(mcOffgame);

		InitOffgameHelp();

		InitNavBarButtons(mcOffgame);
		InitHighscoreButton(mcOffgame, inWonderingMode);

		btContinueToRace = mcPopupOffgame.getChildByName<MovieClip>("btContinueToRace");
		btGarage = mcPopupOffgame.getChildByName<MovieClip>("btGarage");
		mcRoad = mcPopupOffgame.getChildByName<MovieClip>("mcRoad");

		SetupOffgameButton(btContinueToRace, "");
		SetupOffgameButton(btGarage, "");

		mcCursorGlow = mcPopupOffgame.getChildByName<MovieClip>("mcCursorGlow");
		mcMouseBG = mcPopupOffgame.getChildByName<MovieClip>("mcMouseBG");

		// Clicking the background deselects a level, and this is only wired up in this mode.
		if (inWonderingMode)
			mcMouseBG.addEventListener(MouseEvent.CLICK, OnMouseBGRelease);

		// Loading bar
		mcPopupOffgame.getChildByName<MovieClip>("mcLoading").visible = false;

		// Loading label
		mcPopupOffgame.getChildByName<TextField>("tfLoadingLabel").visible = false;
		localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfLoadingLabel"), "{loading}");
		mcPopupOffgame.getChildByName<TextField>("tfLoadingLabel").visible = false;
		mcLoadingBar = mcPopupOffgame.getChildByName<MovieClip>("mcLoading");
		mcLoadingBar.visible = false;
		mcLoadingBar.gotoAndStop(1);

		// Set up popup frame for level info

		mcLevelInfo = mcPopupOffgame.getChildByName<MovieClip>("mcLevelInfo");
		mcLevelSnap = mcLevelInfo.getChildByName<MovieClip>("mcLevelSnap");

		// These four arrays are replaced on every enter, so references from an earlier visit are
		// not reused.
		currentLevelStars = new string[3];
		currentLevelAchievements = new string[3];

		mcAchievIcons = new MovieClip[3];
		mcStars = new MovieClip[3];

		// Finds childs for mcLevelInfo when init

		for (int i = 1; i <= 3; i++)
		{
			// Star
			mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").getChildByName<MovieClip>("mcStar"+i).visible = false;
			// Big glow
			if (mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").getChildByName<MovieClip>("mcLevelIconGlowAnim") != null)
			mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").getChildByName<MovieClip>("mcLevelIconGlowAnim").visible = false;
			// Achievement icons
			mcAchievIcons[i-1] = mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcAchievIcon"+i);
			// Stars
			mcStars[i-1] = mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcStar"+i);
		}
		mcLevelInfo.visible = false;

		// Populates mcLevel movieclips from offgame frame
		
		mcLevels = new List<MovieClip>();
		// Icons mcLevel1..mcLevelN correspond to indices 0..N-1. With currentLevel 2, icons 0 to 2
		// show their difficulty frame and icon 3 onward shows "ghost".
		for (int i = 0; i < LevelNames.Length; i++)
		{
			MovieClip level = mcPopupOffgame.getChildByName<MovieClip>("mcLevel" + (i+1).ToString());
			
			if (level.getChildByName<MovieClip>("mcLevelIconGlowAnim") != null)
				level.getChildByName<MovieClip>("mcLevelIconGlowAnim").visible = false;

			level.gotoAndStop( (i <= currentLevel ? levelsDifficulties[i] : "ghost") );
			
			// First-visit hint for a locked level in this mode. The flag is cleared in memory and
			// stored under the "ft_choose" preference so the hint does not come back.
			if (level.currentLabel == "ghost" && firstTimeInQuickRaceChoose && inWonderingMode)
			{
				MovieClip levelbtn = mcPopupOffgame.getChildByName<MovieClip>("mcLevel" + i.ToString());

				if (levelbtn.getChildByName<MovieClip>("mcLevelIconGlowAnim") != null)
				levelbtn.getChildByName<MovieClip>("mcLevelIconGlowAnim").visible = true;

				if (firstTimeInQuickRaceChoose)
				{
					firstTimeInQuickRaceChoose = false;
					PlayerPrefs.SetInt("ft_choose", 1);
				}
			}

			HowManyStarsPerLevel(level, i);

			if (level.currentLabel.Equals("ghost"))
			{
				level.getChildByName<MovieClip>("mcLevelIconGh").gotoAndStop(levelsDifficulties[i]);
				level.visible = (i < currentLevel);
			}

			level.getChildByName<MovieClip>("mcLevelIconRollover").visible = false;

			// In normal play only the current level's icon positions the info bubble. In the other
			// mode every unlocked icon gets click and hover handlers instead.
			if (!inWonderingMode)
			{
				if (i == currentLevel)
				{
					LevelInfoSettings(level);
				}
			}
			else
			{
				if (i <= currentLevel)
				{
					Debug.Log("chooseRaceEnter. Setting movieclips events");
					level.addEventListener(MouseEvent.CLICK, OnLevelSelectedRelease);
					level.addEventListener(MouseEvent.MOUSE_ENTER, OnLevelSelectedEnter);
					level.addEventListener(MouseEvent.MOUSE_LEAVE, OnLevelSelectedLeave);
				}
			}

			mcLevels.Add(level);
		}

		// In normal play this frame is overwritten further down with currentLevel+1.
		mcRoad.gotoAndStop( (inWonderingMode) ? 1 : currentLevel);

		// Achievement icons hack

		for (int i = 0; i < 3; i++)
		{
			mcAchievIcons[i].gotoAndStop(currentLevelAchievs[i].mcLabel);
			mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = false;
			mcStars[i].gotoAndStop(currentLevelAchievs[i].achAlreadyDone ? "on" : "off");

			if (currentLevelAchievs[i].type == TR3_Achievements.AchievementType.TIME_LIMIT)
			{
				String text = StringUtils.MillisecondsToTime(currentLevelAchievs[i].value, false);
				text = text.Substring(1); // delete the M of minutes
			
				mcAchievIcons[i].getChildByName<TextField>("tfHelp1").text = text;
			}
			else if (currentLevelAchievs[i].type == TR3_Achievements.AchievementType.BONUS)
			{
				mcAchievIcons[i].getChildByName<TextField>("tfHelp1").text = currentLevelAchievs[i].value.ToString();
			}
		}

		// If not wondering, show mcLevelInfo
		// Otherwise, show the continue to race button

		mcLevelInfo.visible = !inWonderingMode;
		btGarage.visible = inWonderingMode;
		btContinueToRace.visible = false;

		btSoundOff.visible = inWonderingMode;
		btSoundOn.visible = inWonderingMode;
		btMenu.visible = inWonderingMode;
		btHelp.visible = inWonderingMode;

		mcPopupOffgame.getChildByName<TextField>("tfChooseRaceLabel").visible = inWonderingMode;
		localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfChooseRaceLabel"), "{choose_race_title}");

		// Configure mcLevelInfo so it acts like a popup
		// restricted mode and playing mode
		if (!inWonderingMode)
		{
			mcLevelInfo.gotoAndPlay(1);
			// Builds the localisation key from the one-based level number; for example, level 0
			// gives "{level1_name}".
			localizationUtils.AddTranslationText(mcLevelInfo.getChildByName<MovieClip>("mcLevelLabelAnim").getChildByName<TextField>("tfLevelLabel"), "{level" + (playerData.GetCurrentLevel()+1).ToString() + "_name}");
			mcLevelSnap.gotoAndStop(playerData.GetCurrentLevel()+1);
			mcRoad.gotoAndStop(playerData.GetCurrentLevel()+1);
			
			// When the bubble animation reaches "stop", it is held there and levelCanStart is
			// raised. The frame script is then replaced with an empty one so this fires only once.
			mcLevelInfoFrameCallback = (CEvent n) =>
			{
				mcLevelInfo.gotoAndStop("stop");
				levelCanStart = true;
				
				mcLevelInfo.addFrameScript("stop", (CEvent m) => {});
				
				return;
			};
			mcLevelInfo.addFrameScript("stop", mcLevelInfoFrameCallback);
		}
	}
	
	/// <summary>
	/// Runs every frame while the page is active. It updates the fade, moves the cursor glow and
	/// starts the race once when levelCanStart is raised.
	/// </summary>
	private void OnChooseRaceExec(FSMObject self, float time)
	{
		UpdateFade();

		// This is the mouse glow
		Vector2 glowPos = new Vector2(Input.mousePosition.x - Screen.width * 0.5f, Screen.height * 0.5f - Input.mousePosition.y);
		mcCursorGlow.x = glowPos.x;
		mcCursorGlow.y = glowPos.y;

		if (mcLevelInfo.visible && levelCanStart)
		{
			// The flag is cleared before sending, so StartLevelFromChooseRace is sent once per
			// raise. A cheat load uses levelToLoadFromCheat instead of the player's current level.
			levelCanStart = false;

			if (loadingFromCheat)
			{
				gameObject.SendMessage("StartLevelFromChooseRace", new StartLevelMessage(levelToLoadFromCheat, false));
			}
			else
			{
				gameObject.SendMessage("StartLevelFromChooseRace", new StartLevelMessage(playerData.GetCurrentLevel(), false));
			}
		}

		// The continue button is only updated when the bubble's visibility changes, which is
		// tracked through levelInfoWasVisible.
		if (mcLevelInfo.visible != levelInfoWasVisible)
		{
			btContinueToRace.visible = (mcLevelInfo.visible && inWonderingMode);
			levelInfoWasVisible = mcLevelInfo.visible;
		}
	}
	
	/// <summary>
	/// Detaches both the page and its help clip and resets the fade. It also clears the start and
	/// cheat flags so the next visit does not start a race or load a cheat level.
	/// </summary>
	private void OnChooseRaceExit(FSMObject self, float time)
	{
		mcOffgame.visible = false;
		stage.removeChild(mcOffgame);
		stage.removeChild(mcOffgameHelp);

		mcOffgameHelp = null;

		ResetFade();

		levelCanStart = false;
		
		loadingFromCheat = false;
		levelToLoadFromCheat = 0;
	}

	/// <summary>
	/// Moves the bubble to the icon, 2 units higher. It copies the icon's frame onto the bubble's
	/// fake icon and its star frames onto the bubble's stars. The fake icon's own stars and glow
	/// are hidden.
	/// </summary>
	private void LevelInfoSettings(MovieClip lvl)
	{
		// MouseLocalPosition
		mcLevelInfo.x = lvl.x;
		mcLevelInfo.y = lvl.y - 2f;

		// This uses the player's current level. OnLevelSelectedRelease sets the snapshot again
		// afterwards for the clicked level.
		mcLevelSnap.gotoAndStop(playerData.GetCurrentLevel()+1);

		mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").gotoAndStop(lvl.currentFrame);
		// Big glow
		if (mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").getChildByName<MovieClip>("mcLevelIconGlowAnim") != null)
		mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").getChildByName<MovieClip>("mcLevelIconGlowAnim").visible = false;

		for (int i = 0; i < 3; i++)
		{
			mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").getChildByName<MovieClip>("mcStar"+(i+1).ToString()).visible = false;
			// Big glow
			if (mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").getChildByName<MovieClip>("mcLevelIconGlowAnim") != null)
			mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcLevelFake").getChildByName<MovieClip>("mcLevelIconGlowAnim").visible = false;
			mcLevelInfo.getChildByName<MovieClip>("mcBubbleSide").getChildByName<MovieClip>("mcStar"+(i+1).ToString()).gotoAndStop(lvl.getChildByName<MovieClip>("mcStar"+(i+1).ToString()).currentFrame);
		}
	}

	/// <summary>
	/// Displays the three slots of currentLevelAchievs, so SetupInterfaceAchievements must have
	/// filled them for the level first. The levelIndex argument is not read.
	/// </summary>
	private void AchievementSettings(int levelIndex)
	{
		for (int i = 0; i < 3; i++)
		{
			mcAchievIcons[i].gotoAndStop(currentLevelAchievs[i].mcLabel);
			mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = false;
			mcStars[i].gotoAndStop(currentLevelAchievs[i].achAlreadyDone ? "on" : "off");
			
			if (currentLevelAchievs[i].type == TR3_Achievements.AchievementType.TIME_LIMIT)
			{
				String text = StringUtils.MillisecondsToTime(currentLevelAchievs[i].value, false);
				text = text.Substring(1); // delete the M of minutes
				mcAchievIcons[i].getChildByName<TextField>("tfHelp1").text = text;
			}
			else if (currentLevelAchievs[i].type == TR3_Achievements.AchievementType.BONUS)
			{
				mcAchievIcons[i].getChildByName<TextField>("tfHelp1").text = currentLevelAchievs[i].value.ToString();
			}
		}
	}

	/// <summary>
	/// Clicking a locked icon just hides the bubble. Otherwise every icon is shown again, except
	/// the clicked one, which the bubble stands in for, and the locked ones. The clicked icon's
	/// index becomes selectedLevelInWonderingMode.
	/// </summary>
	private void OnLevelSelectedRelease(CEvent evt)
	{
		if (((MovieClip)(evt.currentTarget)).currentLabel.Equals("ghost"))
		{
			mcLevelInfo.visible = false;
			return;
		}

		// The first icon is only a default; the loop replaces it with the clicked icon.
		MovieClip chosenLevel = mcLevels[0];
		for (int i = 0; i < mcLevels.Count; i++)
		{
			mcLevels[i].visible = true;

			if (mcLevels[i] == ((MovieClip)(evt.currentTarget)) )
			{
				mcLevels[i].visible = false;
				chosenLevel = mcLevels[i];
				selectedLevelInWonderingMode = i;
			}

			if ((mcLevels[i]).currentLabel.Equals("ghost"))
			{
				mcLevels[i].visible = false;
			}
		}
		mcLevelInfo.visible = true;
		mcLevelInfo.gotoAndPlay(1);
		// The slots are refilled before LevelInfoSettings and AchievementSettings read them.
		SetupInterfaceAchievements(currentLevelAchievs, selectedLevelInWonderingMode);

		LevelInfoSettings(chosenLevel);
		AchievementSettings(selectedLevelInWonderingMode);
		localizationUtils.AddTranslationText(mcLevelInfo.getChildByName<MovieClip>("mcLevelLabelAnim").getChildByName<TextField>("tfLevelLabel"), "{level" + (selectedLevelInWonderingMode+1).ToString() + "_name}");
		mcLevelInfoFrameCallback2 = (CEvent n) =>
		{
			mcLevelInfo.gotoAndStop("stop");
			
			return;
		};
		// The "stop" frame script is cleared first, and then the callback is added. That callback
		// only holds the bubble at "stop" and never raises levelCanStart, so no race starts from
		// here.
		mcLevelInfo.addFrameScript("stop", (CEvent m) => {});
		mcLevelInfo.addFrameScript("stop", mcLevelInfoFrameCallback2);
		mcLevelSnap.gotoAndStop(selectedLevelInWonderingMode+1);
		mcRoad.gotoAndStop(selectedLevelInWonderingMode+1);
	}

	/// <summary>
	/// Background click: all unlocked icons are shown again and the bubble is hidden, which in turn
	/// hides the continue button on the next Exec call.
	/// </summary>
	private void OnMouseBGRelease(CEvent evt)
	{
		// Free the buttons
		for (int i = 0; i < mcLevels.Count; i++)
		{
			mcLevels[i].visible = true;

			if (mcLevels[i].currentLabel.Equals("ghost"))
			{
				mcLevels[i].visible = false;
			}
		}
		mcLevelInfo.visible = false;
	}

	/// <summary>
	/// Hover handlers are only attached to unlocked icons in this mode, and the rollover is hidden
	/// again on leave.
	/// </summary>
	private void OnLevelSelectedEnter(CEvent evt)
	{
		MovieClip level = evt.currentTarget as MovieClip;
		level.getChildByName<MovieClip>("mcLevelIconRollover").visible = true;
	}

	private void OnLevelSelectedLeave(CEvent evt)
	{
		MovieClip level = evt.currentTarget as MovieClip;
		level.getChildByName<MovieClip>("mcLevelIconRollover").visible = false;
	}
	#endregion
}
