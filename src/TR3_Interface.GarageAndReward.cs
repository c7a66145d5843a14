/*
 * Runs the car-choice garage screen and the post-race reward screen of the interface state
 * machine, plus the loading step taken once a race is picked. Garage entry builds the choose-car
 * clip and wires its buttons, then UpdateVehicle compares the player's stars with the shown car's
 * requirement to set the lock visuals, the current vehicle and whether Continue works. The left
 * and right buttons broadcast ChangeVehicle; OnChangeVehicleEnter and OnChangeVehicleExit disable
 * and then restore the garage controls around each switch. Reward entry computes the scores,
 * advances career progress, saves and may schedule an unlock popup. Reward exec then steps sound
 * cues by animation frame, reveals stars and buttons, shows the popup after a delay, and leaves on
 * Space. Fields such as btContinue, showUnlockPopupTime, unlockPopupType, rewardAnimSndId and
 * firstTimeUpdate carry state from the enter handlers to the exec handlers and callbacks.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.text;
using pumpkin.ui;
using pumpkin.filters;
using SBS.Core;

public partial class TR3_Interface : FiniteStateMachine {

	/// <summary>
	/// Locks the choose-race popup into a loading view: it disables the buttons, hides the
	/// navigation, shows the loading bar, records the level id and starts the async load.
	/// startLevelMsg.levelIndex must be a valid index into LevelNames.
	/// </summary>
	private void LoadingInChooseRaceState() {
		DisableButton(btContinueToRace);
		DisableButton(btGarage);
		// Only tfLoadingLabel is tested; tfChooseRaceLabel is assumed to exist whenever it does.
		if (mcPopupOffgame.getChildByName<TextField>("tfLoadingLabel") != null) {
			mcPopupOffgame.getChildByName<TextField>("tfLoadingLabel").visible = true;
			mcPopupOffgame.getChildByName<TextField>("tfChooseRaceLabel").visible = false;
		}
		btGarage.visible = false;
		btContinueToRace.visible = false;
		btHelp.visible = false;
		btSoundOn.visible = false;
		btSoundOff.visible = false;
		btMenu.visible = false;
		btHighScoresQuickRace.visible = false;
		mcLoadingBar.visible = true;
		gameManager.LevelId = startLevelMsg.levelIndex;
		Debug.Log("loading " + LevelNames[startLevelMsg.levelIndex]);
		StartCoroutine(LoadLevel(LevelNames[startLevelMsg.levelIndex]));
	}

	/// <summary>
	/// Maps an achievement type to the frame label used on the icon clips. Any type without its own
	/// case, SPEEDTRAP among them, gets "ach_speed".
	/// </summary>
	private string GetAchievementLabel (TR3_Achievements.AchievementType t) {
		switch(t) {
			case TR3_Achievements.AchievementType.ARRIVE_FIRST:
				return "ach_pos";
			case TR3_Achievements.AchievementType.TIME_LIMIT:
				return "ach_time";
			case TR3_Achievements.AchievementType.NO_COLLISIONS:
				return "ach_damage";
			case TR3_Achievements.AchievementType.TURBO_FULL:
				return "ach_turbo";
			case TR3_Achievements.AchievementType.BONUS:
				return "ach_bonus";
			default:
				return "ach_speed";
		}	
	}

	/// <summary>
	/// Inverse of GetAchievementLabel: any label not listed, "ach_speed" included, yields
	/// SPEEDTRAP. The two methods therefore round-trip for the five named types and for SPEEDTRAP.
	/// </summary>
	private TR3_Achievements.AchievementType GetAchievementTypeFromLabel (string l) {
		switch(l) {
			case "ach_pos":
				return TR3_Achievements.AchievementType.ARRIVE_FIRST;
			case "ach_time":
				return TR3_Achievements.AchievementType.TIME_LIMIT;
			case "ach_damage":
				return TR3_Achievements.AchievementType.NO_COLLISIONS;
			case "ach_turbo":
				return TR3_Achievements.AchievementType.TURBO_FULL;
			case "ach_bonus":
				return TR3_Achievements.AchievementType.BONUS;
			default:
				return TR3_Achievements.AchievementType.SPEEDTRAP;
		}
	}

	/// <summary>
	/// Refreshes the garage for the car on display, which is locked while Stars is below its
	/// requirements. For example, with 12 stars and a requirement of 15, the cost label, lock, star
	/// icon and cost all show and Continue is ghosted. With 20 stars they hide, the car becomes
	/// current and Continue is set up.
	/// </summary>
	public void UpdateVehicle() {

		Garage.VehicleConfiguration vehicleConfiguration = garage.GetVisualizedVehicleConfiguration();
		mcChooseCar.getChildByName<TextField>("tfCostLabel").visible = achievementsManager.Stars < vehicleConfiguration.requirements;
		tfCost.text = vehicleConfiguration.requirements.ToString();
		mcCarLocked.visible = achievementsManager.Stars < vehicleConfiguration.requirements;
		// The unlock animation plays once per car: it needs an unlocked car whose unlock has not
		// been shown yet, and setting unlockedShowed makes later calls fall through to the static
		// branch.
		bool unlockAnim = ((vehicleConfiguration.unlocked) && (!vehicleConfiguration.unlockedShowed));
		if(unlockAnim) {
			// Forces the lock clip visible even when the car is affordable, so the unlock
			// animation from frame 2 can be seen.
			mcCarLocked.visible = true;
			mcCarLocked.getChildByName<MovieClip>("mcLock").gotoAndPlay(2);
			vehicleConfiguration.unlockedShowed = true;
			mcCarLocked.getChildByName<TextField>("tfHelp1").visible = false;
			offgameSoundsManager.SendMessage("PlayUnlock");
		}
		else if(mcCarLocked.visible) {
			// A locked car shows the lock held at frame 1 and restores the help text that the
			// unlock branch hid.
			mcCarLocked.getChildByName<MovieClip>("mcLock").gotoAndStop(1);
			mcCarLocked.getChildByName<TextField>("tfHelp1").visible = true;
			localizationUtils.AddTranslationText(mcCarLocked.getChildByName<TextField>("tfHelp1"), "{car_locked}");
		}
		Debug.Log("*** UpdateVehicle unlockAnim: " + unlockAnim);
		mcChooseCar.getChildByName<MovieClip>("mcLevelStar").visible = achievementsManager.Stars < vehicleConfiguration.requirements;
		tfCost.visible = achievementsManager.Stars < vehicleConfiguration.requirements;
		// Only an affordable car becomes current. Browsing onto a locked car leaves
		// CurrentVehicleId on the last affordable one.
		if (achievementsManager.Stars >= vehicleConfiguration.requirements) {
			garage.CurrentVehicleId = vehicleConfiguration.id;
		}

		if (achievementsManager.Stars >= vehicleConfiguration.requirements) {
			SetupOffgameButton(btContinue, string.Empty);
		}	else {
			GhostButton(btContinue);
		}
	}

	/// <summary>
	/// Entry builds a fresh choose-car clip each time and caches the child clips and fields that
	/// UpdateVehicle and the button handlers read later.
	/// </summary>
	private void OnGarageEnter(FSMObject self, float time)
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;	
		// A zero-length fade out applied with one UpdateFade makes the screen start from the faded
		// state before the 0.5 fade in runs.
		InitializeFade();
		StartFadeOut(0f);
		UpdateFade();
		StartFadeIn(0.5f);
		mcChooseCar = new MovieClip("Flash/turbo_racing_3.swf:mcChooseCarClass");
		stage.addChild(mcChooseCar);
		mcCarLocked = mcChooseCar.getChildByName<MovieClip>("mcCarLocked");
		mcCarLocked.visible = false;
		InitOffgameHelp();
		InitNavBarButtons(mcChooseCar);

		btMenu = mcChooseCar.getChildByName<MovieClip>("btMenu");
		SetupOffgameButton(btMenu, string.Empty);
		btContinue = mcChooseCar.getChildByName<MovieClip>("btContinue");
		SetupOffgameButton(btContinue, string.Empty);

		btChooseRight = mcChooseCar.getChildByName<MovieClip>("btChooseRight");
		btChooseLeft = mcChooseCar.getChildByName<MovieClip>("btChooseLeft");
		SetupButton(btChooseRight, OnGarageBtChooseRightLeft);
		SetupButton(btChooseLeft, OnGarageBtChooseRightLeft);

		tfCost = mcChooseCar.getChildByName<TextField>("tfCost");

		tfCredit = mcChooseCar.getChildByName<TextField>("tfCredit");

		tfFeedbackLabel = mcChooseCar.getChildByName<MovieClip>("mcFeedbackLabel").getChildByName<TextField>("tfFeedbackLabel");
		localizationUtils.AddTranslationText(tfFeedbackLabel, "{car_collect_stars}");
		// Estimates the translated label's width by summing each glyph's charWidth plus the letter
		// spacing, because the text length changes with language.
		float textWidth = 0;
		string tfText = tfFeedbackLabel.text;
		for (int i = 0; i < tfText.Length; i++) {
			textWidth = textWidth + tfFeedbackLabel.getGlyph(tfText[i]).charWidth + tfFeedbackLabel.textFormat.letterSpacing;
		}
		MovieClip mcBg = mcChooseCar.getChildByName<MovieClip>("mcFeedbackLabel").getChildByName<MovieClip>("mcBg");
		// The background scale grows with text width and is clamped to 3..10. A width of 337 gives
		// (337-137)/50 = 4, a width of 200 gives 1.26 and clamps to 3, and a width of 800 gives
		// 13.26 and clamps to 10.
		mcBg.scaleX = Mathf.Clamp((textWidth - 137) / 50,3,10);
		// A label taller than 20 doubles the background height.
		if (tfFeedbackLabel.height > 20) {
			mcBg.scaleY = 2;
		}
		localizationUtils.AddTranslationText(mcChooseCar.getChildByName<TextField>("tfCreditLabel"), "{choosecar_you_have}");
		localizationUtils.AddTranslationText(mcChooseCar.getChildByName<TextField>("tfCostLabel"), "{car_stars_needed}");

		// The credit always shows stars against a fixed total of 30.
		tfCredit.text = achievementsManager.Stars.ToString() + "/30";

		Debug.Log("OnGarageEnter -> UpdateVehicle");
		// Must run after tfCost, mcCarLocked and btContinue are assigned above, because
		// UpdateVehicle reads all of them.
		UpdateVehicle();
	}
	
	private void OnGarageExec(FSMObject self, float time)
	{
		UpdateFade();

		// Space advances only while Continue takes clicks: a car without enough stars ghosts it.
		if (Input.GetKeyDown(KeyCode.Space) && btContinue.mouseEnabled) {
			// After the final career race, lastReward sends the player to the final reward page
			// instead of race selection.
			State = lastReward ? FinalRewardPage : ChooseRace;
		}
	}
	
	private void OnGarageExit(FSMObject self, float time)
	{	
		// mcOffgame is checked because the garage can be entered when no offgame clip exists.
		if (mcOffgame != null) {
			mcOffgame.visible = false;
		}

		stage.removeChild(mcChooseCar);
		stage.removeChild(mcOffgameHelp);
		mcOffgameHelp = null;
		ResetFade();

		// Tells scene objects the garage is closing once its clips are off the stage.
		LevelRoot.Instance.BroadcastMessage("OnGarageEnd");
	}

	/// <summary>
	/// Restores the arrow handlers that OnChangeVehicleEnter disabled, then refreshes the lock and
	/// cost display for the new car. The btChooseRight check skips the work when the garage was
	/// never built.
	/// </summary>
	public void OnChangeVehicleExit() {

		if (btChooseRight != null) {
			SetupButton(btChooseRight, OnGarageBtChooseRightLeft);
			SetupButton(btChooseLeft, OnGarageBtChooseRightLeft);
			Debug.Log("OnChangeVehicleExit -> UpdateVehicle");
			UpdateVehicle();
		}
	}

	/// <summary>
	/// Any target other than btChooseRight counts as left, so the broadcast step is +1 for right
	/// and -1 for everything else.
	/// </summary>
	private void OnGarageBtChooseRightLeft(CEvent evt) {

		MovieClip bt = evt.currentTarget as MovieClip;
		bt.gotoAndStop("dn");
		
		if (bt == btChooseRight) {
			LevelRoot.Instance.BroadcastMessage("ChangeVehicle", 1);
		}
		else {
			LevelRoot.Instance.BroadcastMessage("ChangeVehicle", -1);
		}
	}

	/// <summary>
	/// Hides the cost and lock visuals and disables both arrows while a car switch is under way.
	/// UpdateVehicle brings them back in OnChangeVehicleExit.
	/// </summary>
	public void OnChangeVehicleEnter() {

		if (btChooseRight != null) {	
			DisableButton(btChooseRight);
			DisableButton(btChooseLeft);
			tfCost.visible = false;
			
			mcChooseCar.getChildByName<MovieClip>("mcLevelStar").visible = false;
			mcChooseCar.getChildByName<TextField>("tfCostLabel").visible = false;
			mcCarLocked.visible = false;
		}
	}

	/// <summary>
	/// Shows the shared unlock popup with car text and records the popup type.
	/// </summary>
	private void ShowPopupCarUnlocked() {
		Debug.Log("*** ShowPopupCarUnlocked ***");
		unlockPopupType = UnlockPopupType.CarUnlocked;
		mcPopupCarUnlocked.visible = true;
		localizationUtils.AddTranslationText(mcPopupCarUnlocked.getChildByName<TextField>("tfPopup"), "{new_car_unlocked}");
		MovieClip btGoSee = mcPopupCarUnlocked.getChildByName<MovieClip>("btGoSee");
		MovieClip btCarUnlockedContinue = mcPopupCarUnlocked.getChildByName<MovieClip>("btCarUnlockedContinue");		
		localizationUtils.AddTranslationButton(btGoSee, "{go_and_see}", LocalizedButton.Alignment.center, false);
		localizationUtils.AddTranslationButton(btCarUnlockedContinue, "{sp_continue}", LocalizedButton.Alignment.center, true);
	}
	
	private void HideCarUnlockedPopup() {
		mcPopupCarUnlocked.visible = false;
	}

	/// <summary>
	/// Reuses the car-unlocked popup clip with quick-race text, and hides the go-see button for
	/// this type.
	/// </summary>
	private void ShowWonderingModeUnlokedPopup() {
		Debug.Log("*** ShowWonderingModeUnlokedPopup ***");
		unlockPopupType = UnlockPopupType.WonderingModeUnloked;
		mcPopupCarUnlocked.visible = true;
		localizationUtils.AddTranslationText(mcPopupCarUnlocked.getChildByName<TextField>("tfPopup"), "{quickrace_mode_unlocked}");
		MovieClip btGoSee = mcPopupCarUnlocked.getChildByName<MovieClip>("btGoSee");
		MovieClip btCarUnlockedContinue = mcPopupCarUnlocked.getChildByName<MovieClip>("btCarUnlockedContinue");		
		localizationUtils.AddTranslationButton(btGoSee, "{go_and_see}", LocalizedButton.Alignment.center, false);
		localizationUtils.AddTranslationButton(btCarUnlockedContinue, "{sp_continue}", LocalizedButton.Alignment.center, true);
		btGoSee.visible = false;
	}
	
	// Reward --------------------------------------------
	private void OnRewardEnter(FSMObject self, float time) {
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;	
		// A quick race uses the race just run to pick the difficulty frame. A career race uses
		// the player's current level.
		int currentLevel = (inWonderingMode) ? selectedLevelInWonderingMode : playerData.GetCurrentLevel();
		// currentLevel indexes both levelsDifficulties below and the 1-based level label key
		// further down.
		Debug.Log("ON REWARD ENTER playerData.GetCurrentLevel() " + playerData.GetCurrentLevel() + " currentLevel " + currentLevel);
		rewardAnimSndId = 0;
		offgameSoundsManager.SendMessage("PlayMusic");
		InitOffgame("reward");
		InitOffgameHelp();
		InitHighscoreButton(mcOffgame, false);
		mcRewardAnim = mcPopupOffgame.getChildByName<MovieClip>("mcRewardAnim");
		mcRewardAnim.gotoAndPlay(1);
		mcRewardLevel = mcRewardAnim.getChildByName<MovieClip>("mcRewLevelName").getChildByName<MovieClip>("mcLevel");
		if (mcRewardLevel.getChildByName<MovieClip>("mcLevelIconGlowAnim") != null) {
			mcRewardLevel.getChildByName<MovieClip>("mcLevelIconGlowAnim").visible = false;
		}
		// The level badge frame comes from the difficulty stored for this level.
		mcRewardLevel.gotoAndStop(levelsDifficulties[currentLevel]);

		MovieClip mcAchievAndStars = mcRewardAnim.getChildByName<MovieClip>("mcRewAchievements");
		
		// Sets up three achievement slots. Each gets its icon frame, the negative mark hidden at
		// frame 1, the result star off, and the level badge star lit if the achievement was
		// already done.
		mcAchievIcons = new MovieClip[3];
		mcStars = new MovieClip[3];	
		for (int i = 0; i < 3; i++) {		
			mcAchievIcons[i] = mcAchievAndStars.getChildByName<MovieClip>("mcAchievIcon" + (i + 1));		
			mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = false;
			mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").gotoAndStop(1);		
			mcStars[i] = mcAchievAndStars.getChildByName<MovieClip>("mcStar" + (i + 1));	
			mcAchievIcons[i].gotoAndStop(currentLevelAchievs[i].mcLabel);
			mcStars[i].gotoAndStop("off");			
			mcRewardLevel.getChildByName<MovieClip>("mcStar" + (i + 1)).gotoAndStop((currentLevelAchievs[i].achAlreadyDone) ? "on" : "off");			
			// The help key is built from the icon's current label after gotoAndStop, so "ach_time"
			// gives "{help_ach_time}".
			localizationUtils.AddTranslationText(mcAchievAndStars.getChildByName<TextField>("tfAchiev" + (i + 1)), "{help_" + mcAchievIcons[i].currentLabel + "}");
			if (currentLevelAchievs[i].type == TR3_Achievements.AchievementType.TIME_LIMIT) {
				string timeLimit = StringUtils.MillisecondsToTime(currentLevelAchievs[i].value, false);
				// Drops the first character of the formatted time before it is shown on the icon.
				timeLimit = timeLimit.Substring(1);
				mcAchievIcons[i].getChildByName<TextField>("tfHelp1").text = timeLimit;
			}
			else if (currentLevelAchievs[i].type == TR3_Achievements.AchievementType.BONUS){
				mcAchievIcons[i].getChildByName<TextField>("tfHelp1").text = currentLevelAchievs[i].value.ToString();
			}
		}
		
		tfLevelLabel = mcRewardAnim.getChildByName<MovieClip>("mcRewLevelName").getChildByName<TextField>("tfLevelLabel");
		tfCurrentScore = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfCurrentScore");
		tfCurrentScoreLabel = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfCurrentScoreLabel");
		tfAverageSpeedLabel = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfAverageSpeedLabel");
		
		tfAverageSpeedValue = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfAverageSpeedValue");
		tfAverageSpeedScore = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfAverageSpeedScore");
		
		tfTimeLabel = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfTimeLabel");
		tfTimeValue = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfTimeValue");
		tfTotalScoreLabel = mcRewardAnim.getChildByName<MovieClip>("mcRewTotalScore").getChildByName<TextField>("tfTotalScoreLabel");
		tfTotalScore = mcRewardAnim.getChildByName<MovieClip>("mcRewTotalScore").getChildByName<TextField>("tfTotalScore");
		tfAchievLabel = mcRewardAnim.getChildByName<MovieClip>("mcRewAchievementsTitle").getChildByName<TextField>("tfAchievLabel");
		tfBonusScoreLabel = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfBonusScoreLabel");

		tfNewLook = mcPopupOffgame.getChildByName<TextField>("tfNewLook");
		
		tfAchiev1 = mcAchievAndStars.getChildByName<TextField>("tfAchiev1");
		tfAchiev2 = mcAchievAndStars.getChildByName<TextField>("tfAchiev2");
		tfAchiev3 = mcAchievAndStars.getChildByName<TextField>("tfAchiev3");
		TextField tfBonusUnlockedLabel = mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfBonusUnlockedLabel");
		// Level indices are 0-based and keys are 1-based, so index 2 gives
		// "{reward_level3_completed}".
		string currentLevelString = (inWonderingMode) ? (selectedLevelInWonderingMode + 1).ToString() : (playerData.GetCurrentLevel() + 1).ToString();		
		localizationUtils.AddTranslationText(tfLevelLabel, "{reward_level" + currentLevelString + "_completed}");
		localizationUtils.AddTranslationText(tfCurrentScoreLabel, "{reward_current_score}");
		localizationUtils.AddTranslationText(tfBonusScoreLabel, "{reward_bonus_score}");
		localizationUtils.AddTranslationText(tfTimeLabel, "{reward_race_time}");
		localizationUtils.AddTranslationText(tfAverageSpeedLabel, "{reward_average_speed}");
		localizationUtils.AddTranslationText(tfTotalScoreLabel, "{reward_total_score}");
		localizationUtils.AddTranslationText(tfAchievLabel, "{reward_achiev_completed}");
		localizationUtils.AddTranslationText(tfNewLook, "{reward_achiev_completed}");
		localizationUtils.AddTranslationText(tfBonusUnlockedLabel, "{reward_car_bonus}");
		// A value of -1 means no unlock popup is pending. Otherwise it holds the time the popup
		// was scheduled, which OnRewardExec measures its delay from.
		showUnlockPopupTime = -1;
		if (garage.IsNewLookUnlocked(gameManager.GetComponent<TR3_Achievements>().Stars, gameManager.GetComponent<TR3_Achievements>().PrevStars)) {
			showUnlockPopupTime = time;
			unlockPopupType = UnlockPopupType.CarUnlocked;
		}

		btRewardContinue = mcPopupOffgame.getChildByName<MovieClip>("btRewardContinue");
		SetupOffgameButton(btRewardContinue, string.Empty);
		btRewardGarage = mcPopupOffgame.getChildByName<MovieClip>("btRewardGarage");
		SetupOffgameButton(btRewardGarage, string.Empty);

		btRewardRestart = mcPopupOffgame.getChildByName<MovieClip>("btRewardRestart");
		SetupOffgameButton(btRewardRestart, string.Empty);

		// The buttons stay hidden until the reveal animation or the unlock popup brings them back.
		btRewardContinue.visible = false;
		btRewardGarage.visible = false;
		btRewardRestart.visible = false;

		// The result is truncated to an int. A 2000 track length over a 100 gameplay time gives
		// 2000*3.6/100 = 72, which makes speedScore 720.
		int speed = (int)(gameManager.TrackLenght * 3.6f / gameManager.GameplayTime);
		int speedScore = speed * 10;
		int bonusScore = 100;
		int score = gameManager.Score;
		float timeValue = interfaceTime;
		// timeScore is always 100*10 = 1000; timeValue only feeds the displayed time.
		int timeScore = bonusScore * 10;
		int bonusVehicle = 0;
		// Vehicle ids 1 to 5 earn 2000 to 4000 in steps of 500; any other id earns 0.
		switch (garage.CurrentVehicleId) {
			case 1:
				bonusVehicle = 2000;
				break;
			case 2:
				bonusVehicle = 2500;
				break;
			case 3:
				bonusVehicle = 3000;
				break;
			case 4:
				bonusVehicle = 3500;	
				break;
			case 5:
				bonusVehicle =  4000;
				break;
		}
		// For example, a score of 5000 + 1000 + 720 + 2500 for vehicle 2 gives 9220.
		int totalScore = score + timeScore + speedScore + bonusVehicle;
		tfCurrentScore.text = score.ToString();
		tfTimeValue.text = StringUtils.MillisecondsToTime(timeValue, true);
		tfAverageSpeedValue.text = speed.ToString() + "Km/h";
		tfAverageSpeedScore.text = speedScore.ToString();
		tfTotalScore.text = totalScore.ToString();
		mcRewardAnim.getChildByName<MovieClip>("mcRewDatas").getChildByName<TextField>("tfBonusUnlockedScore").text = bonusVehicle.ToString();
		bool showWonderingUnlockedPopup = false;
		backupScore = playerData.GetTotalScore();
		// Only career races change progress: the total score, the quick-race unlock level and the
		// advance to the next level. A quick race leaves lastReward as it was.
		if(!inWonderingMode) {
			playerData.SetTotalScore(totalScore);	
			// A negative quick-race level means the mode was still locked, so this race unlocks it
			// and queues its popup.
			if(playerData.WonderingModeLevel() < 0) {
				showWonderingUnlockedPopup = true;
			}
			playerData.SetWonderingModeEnabled(Mathf.Max(playerData.WonderingModeLevel(), playerData.GetCurrentLevel()));
			lastReward = playerData.NextLevel();
		}

		playerData.Save();
		// If a car also unlocked, this overwrites the popup type, so only the quick-race popup is
		// shown.
		if(showWonderingUnlockedPopup) {
			showUnlockPopupTime = time;
			unlockPopupType = UnlockPopupType.WonderingModeUnloked;
		}
		submittedScore = totalScore;
		if(!inWonderingMode) {
			// In a career race the game score follows the saved total.
			gameManager.Score = playerData.GetTotalScore();
		}
		// Lets the first exec frame hide the buttons and submit the quick-race highscore exactly
		// once.
		firstTimeUpdate = true;
	}
	
	/// <summary>
	/// rewardAnimSndId steps from 0 to 5, plays one panel sound as the animation passes frames 18,
	/// 28, 44, 86 and 93, and advances at most one stage per call. At stage 5 it reveals the
	/// results and becomes -1, which stops the block.
	/// </summary>
	private void OnRewardExec(FSMObject self, float time) {

		if (rewardAnimSndId >= 0) {
			if (rewardAnimSndId == 0) {
				if (mcRewardAnim.currentFrame > 18) {
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = 1;
				}
			}
			else if (rewardAnimSndId == 1) {
				if (mcRewardAnim.currentFrame > 28) {
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = 2;
				}
			}
			else if (rewardAnimSndId == 2) {
				if (mcRewardAnim.currentFrame > 44) {
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = 3;
				}
			}
			else if (rewardAnimSndId == 3) {
				if (mcRewardAnim.currentFrame > 86) {
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = 4;
				}
			}
			else if (rewardAnimSndId == 4) {
				if (mcRewardAnim.currentFrame > 93) {
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = 5;
				}
			}
			else if (rewardAnimSndId == 5) {
				for (int i = 0; i < 3; i++) {
					// The failure mark shows only for achievements that failed and were not done
					// earlier; the result star is lit for achievements already done.
					mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = (currentLevelAchievs[i].failed && !currentLevelAchievs[i].achAlreadyDone);
					mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").gotoAndStop((currentLevelAchievs[i].failed && !currentLevelAchievs[i].achAlreadyDone) ? "end" : "start");	
					mcStars[i].gotoAndStop((currentLevelAchievs[i].achAlreadyDone) ? "on" : "off");
				}
				rewardAnimSndId = -1;

				// When a popup is pending, the buttons wait for it instead of appearing here.
				if(showUnlockPopupTime < 0) {
					btRewardContinue.visible = true;
					btRewardGarage.visible = true;
					btRewardRestart.visible = inWonderingMode;
				}
			}
		}

		// The popup opens once more than 5 time units have passed since scheduling, whether or not
		// the reveal animation has finished, and it then shows the buttons itself.
		if(showUnlockPopupTime > 0 && time - showUnlockPopupTime > 5) {
			if(unlockPopupType == UnlockPopupType.WonderingModeUnloked) {
				ShowWonderingModeUnlokedPopup();
			}
			else if(unlockPopupType == UnlockPopupType.CarUnlocked) {
				ShowPopupCarUnlocked();
			}

			offgameSoundsManager.SendMessage("PlayUnlockPopup");
			showUnlockPopupTime = -1;
			btRewardContinue.visible = true;
			btRewardGarage.visible = true;
			btRewardRestart.visible = inWonderingMode;
		}

		// Space first closes an open popup and restores the buttons; only a second press leaves
		// the screen, even while the buttons are still hidden.
		if (Input.GetKeyDown(KeyCode.Space)) {
			if (mcPopupCarUnlocked.visible) {
				HideCarUnlockedPopup();
				btRewardContinue.visible = true;
				btRewardGarage.visible = true;
				btRewardRestart.visible = inWonderingMode;
			} else if (lastReward) {
				State = FinalRewardPage;
			} else {
				State = ChooseRace;
			}
		}

		if (firstTimeUpdate) {
			firstTimeUpdate = false;
			btRewardContinue.visible = false;
			btRewardRestart.visible = false;
			btRewardGarage.visible = false;

			if(inWonderingMode) {
				// Quick-race scores are submitted under the 1-based race number, so level index 0
				// is saved as race 1, "Race 1".
				GameObject.FindGameObjectWithTag("GameManagers").GetComponent<NorronorAPIManager>().SaveHighscore(submittedScore, (uint)(selectedLevelInWonderingMode + 1), "Race " + (selectedLevelInWonderingMode + 1));
			}

		}
	}

	/// <summary>
	/// Removes the reward clips from the stage. The help reference is cleared so the next screen
	/// builds its own.
	/// </summary>
	private void OnRewardExit(FSMObject self, float time) {
		mcOffgame.visible = false;
		stage.removeChild(mcOffgame);
		stage.removeChild(mcOffgameHelp);
		mcOffgameHelp = null;
		Debug.Log("ON REWARD EXIT");
	}
}
