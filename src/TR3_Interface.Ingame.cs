/*
 * Runs the in-game HUD state of the interface state machine. The enter handler builds the HUD from
 * a Flash library clip and binds it to the player's physics, track, race and turbo components. It
 * also fills in the three achievement slots and places markers for checkpoints, speed traps,
 * opponents and the player on the progress bar. The exec handler runs every frame: it polls keys,
 * redraws speed, turbo, progress markers and time, and toggles the wrong-way flyer and the
 * elimination-risk banner. Most readouts are redrawn only when their rounded value changes. The
 * exit handler removes flyers and the HUD from the stage, while the button handlers switch on the
 * clicked clip's name and are also used outside this state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using pumpkin.display;
using pumpkin.text;
using pumpkin.events;
using pumpkin.geom;
using pumpkin.utils;
using pumpkin.external;
using SBS.Core;
using SBS.Events;
using SBS.Math;
using SBS.System;

#pragma warning disable 0162, 0109

public partial class TR3_Interface : FiniteStateMachine {
	#region Ingame
    /// <summary>
    /// Order matters here: mcIngame must exist before any getChildByName lookup, and stage must be
    /// fetched before mcIngame is added to it near the end.
    /// </summary>
    private void OnIngameEnter(FiniteStateMachine.FSMObject self, float time) {
		Debug.Log("INGAME PAGE"); 
		
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		// The overlay camera name is set first so that the stage is taken from that camera's
		// overlay behaviour.
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		bonusCompletedNum = 0;
		interfacePlayerPos = 0;
		interfaceTime = 0f;
		
		//Start music
		soundsManager = GameObject.Find("TR3_SoundsManager").GetComponent<TR3_SoundsManager>();
		// Music is started through offgameSoundsManager, not through the soundsManager found on
		// the line above.
		offgameSoundsManager.SendMessage("PlayIngameMusic");
		
		// Retrieves Physics class
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		// humanTrackData and playerTrackData both take the first VehicleTrackData under the
		// player, so the code below uses them interchangeably.
		humanTrackData = player.GetComponentInChildren<VehicleTrackData>();
		playerPhysics = player.GetComponentInChildren<VehiclePhysics>();
		playerRaceData = player.GetComponentInChildren<VehicleRaceData>();
        playerTrackData = player.GetComponentInChildren<VehicleTrackData>();
		
		// Resets turboValue
		turboValue = 0;
		turboBoost = player.GetComponentInChildren<TurboBoost>();
		
		//Create ingame page elements
		mcIngame = new MovieClip("Flash/turbo_racing_3.swf:mcIngameClass");
	
		
		//Get navigation bar
		MovieClip mcNavBarIngame = mcIngame.getChildByName<MovieClip>("mcNavBarIngame");
		
		//Init buttons
		InitNavBarButtons(mcNavBarIngame);
		
		//Create ingame popup items
		InitIngamePopup();
       
        //Fade effect
        InitializeFade();
		// Fading out with zero duration and applying it at once makes the HUD start fully faded,
		// before a fade-in of duration 2 begins.
		StartFadeOut(0f);
        UpdateFade();
        StartFadeIn(2f);
        	
		//Create flyer movie clip list
		flyiersList = new List<MovieClip>();
		
		// Norronor logo click
		mcNorronorLogo = mcIngame.getChildByName<MovieClip>("mcNorronorLogo");
		
		// The check keeps a second CLICK listener from being attached if the logo clip already has
		// one.
		if(!mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
	   		mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
		
		//=============================================================================
		// ACHIEVEMENT
		
		currentLevelAchievements = new string[3];
		currentLevelStars		 = new string[3];
		
		currLvlAchs = achievementsManager.GetLevelAchievements(gameManager.LevelId);
		achievFailed = new bool[3];
		achievAlreadyWon = new bool[3];
		
		mcAchievIcoSvolazzAnim = mcIngame.getChildByName<MovieClip>("mcAchievIcoSvolazzAnim");
		mcAchievIcoSvolazzAnim.gotoAndStop(1);
		
		mcAchiev 			= mcIngame.getChildByName<MovieClip>("mcAchiev");
		mcAchievIcons 		= new MovieClip[3];
		mcStars 			= new MovieClip[3];
		mcPopupAchievIcons 	= new MovieClip[3];
		mcPopupStars 		= new MovieClip[3];
		tfPopupAchiev 		= new TextField[3];
		
		// Each of the three slots drives two copies, the HUD icon and the popup icon, from the
		// same entry. currentLevelAchievs therefore needs at least three entries.
		for(int i = 0; i < 3; i++)
		{
			mcAchievIcons[i] 		= mcAchiev													.getChildByName<MovieClip>("mcAchievIcon" + (i+1));
			mcAchievIcons[i]		.getChildByName<MovieClip>("mcAchievmentNeg").visible = false;
			mcAchievIcons[i]		.getChildByName<MovieClip>("mcAchievmentNeg").gotoAndStop(1);
			mcStars[i]				= mcAchiev													.getChildByName<MovieClip>("mcStar" + (i+1));
			
			mcPopupAchievIcons[i] 	= mcAchievIcoSvolazzAnim					.getChildByName<MovieClip>("mcAchievIcoSvolazz")
										.getChildByName<MovieClip>("mcAchievIcon" + (i+1));
			mcPopupAchievIcons[i]	.getChildByName<MovieClip>("mcAchievmentNeg").gotoAndStop(1);
			mcPopupAchievIcons[i]	.getChildByName<MovieClip>("mcAchievmentNeg").visible = false;
			mcPopupStars[i] 		= mcAchievIcoSvolazzAnim					.getChildByName<MovieClip>("mcAchievIcoSvolazz")
										.getChildByName<MovieClip>("mcStar" + (i+1));
			tfPopupAchiev[i]		= mcAchievIcoSvolazzAnim					.getChildByName<MovieClip>("mcAchievIcoSvolazz")
										.getChildByName<MovieClip>("mcTfAchiev" + (i+1))
										.getChildByName<TextField>("tfAchiev" + (i+1));
			
			
			
			// The achievement's mcLabel selects the icon frame, and the star shows "on" only when
			// that achievement was already done.
			mcAchievIcons[i]		.gotoAndStop(currentLevelAchievs[i].mcLabel);
			mcPopupAchievIcons[i]	.gotoAndStop(currentLevelAchievs[i].mcLabel);
			mcStars[i]				.gotoAndStop(currentLevelAchievs[i].achAlreadyDone ? "on" : "off");
			mcPopupStars[i]			.gotoAndStop(currentLevelAchievs[i].achAlreadyDone ? "on" : "off");
			
			//Localize achieves help text
			localizationUtils.AddTranslationText(tfPopupAchiev[i], "{help_" + mcAchievIcons[i].currentLabel + "}");
			
			if(currentLevelAchievs[i].type == TR3_Achievements.AchievementType.TIME_LIMIT)
			{
				// Substring(1) drops the first character of the formatted time before it is
				// written to both help fields.
				string timeLimit = currentLevelAchievs[i].value.MillisecondsToTime();
				timeLimit = timeLimit.Substring(1);
				mcAchievIcons[i].		getChildByName<TextField>("tfHelp1"	).text = timeLimit;
				mcPopupAchievIcons[i].getChildByName<TextField>("tfHelp1"	).text = timeLimit;
			}
			else if(currentLevelAchievs[i].type == TR3_Achievements.AchievementType.BONUS)
			{
				mcAchievIcons[i].		getChildByName<TextField>("tfHelp1"	).text = currentLevelAchievs[i].value.ToString();
				mcPopupAchievIcons[i].getChildByName<TextField>("tfHelp1"	).text = currentLevelAchievs[i].value.ToString();
			}
		}
		
		//=============================================================================
		
		// Create tutorial popup
		mcPopupTutorial = mcIngame.getChildByName<MovieClip>("mcPopupTutorial");
		mcPopupTutorial.gotoAndStop(1);
		mcPopupTutorial.visible = false;
		
		// Localize labels
		tfTimeLabel = mcIngame.getChildByName<MovieClip>("mcTime").getChildByName<TextField>("tfTimeLabel");  localizationUtils.AddTranslationText(tfTimeLabel, "{hud_time}");
		// The level index is zero-based, so index 0 gives the key "{level1_name}". In wondering
		// mode the selected level is used instead of the player's current one.
		localizationUtils.AddTranslationText(mcIngame.getChildByName<TextField>("tfLevel"), "{level" + ((inWonderingMode ? selectedLevelInWonderingMode : playerData.GetCurrentLevel())+1) + "_name}");
		
		// Create ingame TFs
		tfTime = mcIngame.getChildByName<MovieClip>("mcTime").getChildByName<TextField>("tfTime");
		tfTime.text = gameManager.GameplayTime.MillisecondsToTime();
		
		tfScoreLabel = mcIngame.getChildByName<MovieClip>("mcScore").getChildByName<TextField>("tfScoreLabel");  localizationUtils.AddTranslationText(tfScoreLabel, "{hud_score}");
		// In wondering mode the score field always starts at "0".
		tfScore = mcIngame.getChildByName<MovieClip>("mcScore").getChildByName<TextField>("tfScore"); tfScore.text = (inWonderingMode ? "0" : gameManager.Score.ToString());
		
		tfPosLetters = mcIngame.getChildByName<MovieClip>("mcPosition").getChildByName<TextField>("tfPosLetters");
		tfPos = mcIngame.getChildByName<MovieClip>("mcPosition").getChildByName<TextField>("tfPos");
		
		//TFs for the speed
		tfSpeed = new TextField[3];
		tfSpeed[0] = mcIngame.getChildByName<MovieClip>("mcSpeed").getChildByName<TextField>("tfSpeed1");
		tfSpeed[1] = mcIngame.getChildByName<MovieClip>("mcSpeed").getChildByName<TextField>("tfSpeed2");
		tfSpeed[2] = mcIngame.getChildByName<MovieClip>("mcSpeed").getChildByName<TextField>("tfSpeed3");
		mcIngame.getChildByName<MovieClip>("mcSpeed").getChildByName<TextField>("tfSpeedLabel").text = "Km/h";
		
		// Creates MovieClip for turbo
		mcTurboBar = mcIngame.getChildByName<MovieClip>("mcTurboBar");
		mcTurboBar.gotoAndStop(1);
				
		// Creates MovieClip for progress bar
		mcProgressBar = mcIngame.getChildByName<MovieClip>("mcProgressBar");
		mcProgressBar.gotoAndStop(1);
		
		// Add MovieClip to the Stage
		stage.addChild(mcIngame);	
		
		// Create checkpoints 	
		mcCheckpoints = new MovieClip[4];
		// Four scene objects named _checkpoint1 to _checkpoint4 must exist. OnPostInit is sent
		// before TrackPosition is read, and the marker frame is the fraction of track length from
		// the start times 100. For example, a checkpoint halfway along the track goes to frame 50.
		for(int i=0; i<4; i++) {
			mcCheckpoints[i] = new MovieClip("Flash/turbo_racing_3.swf:mcCheckpointClass");			
			mcIngame.addChild(mcCheckpoints[i]);		
			VehicleTrackData checkpoint = GameObject.Find("_checkpoint" + (i+1)).GetComponent("VehicleTrackData") as VehicleTrackData;
			checkpoint.SendMessage("OnPostInit");
			
			float perc = (checkpoint.TrackPosition - gameManager.StartTrackPos) / gameManager.TrackLenght;
			mcCheckpoints[i].x = mcProgressBar.x;
			mcCheckpoints[i].y = mcProgressBar.y;
			mcCheckpoints[i].gotoAndStop((int)(perc*100));
		}
		
		// Creates MovieClips for each speedtrap 	
		GameObject[] speedTaps = GameObject.FindGameObjectsWithTag("SpeedTrap");
		mcSpeedTraps = new MovieClip[speedTaps.Length];
		// A value of -1 means none found yet. The loop keeps the smallest speed-trap track
		// position, and the value stays -1 if there are no speed traps.
		nearestSpeedTrapTrackPos = -1;
		for(int i=0; i<speedTaps.Length; i++) {      
			var speedtrap = speedTaps[i].GetComponent<VeloxTrigger>();
			var perc = (speedtrap.trackPos - gameManager.StartTrackPos) / gameManager.TrackLenght;
			mcSpeedTraps[i] = new MovieClip("Flash/turbo_racing_3.swf:mcSpeedTrapClass");
			mcSpeedTraps[i].x = mcProgressBar.x;
			mcSpeedTraps[i].y = mcProgressBar.y;
			mcSpeedTraps[i].gotoAndStop((int)(perc*100));
			mcIngame.addChild(mcSpeedTraps[i]);
			if(nearestSpeedTrapTrackPos < 0 || nearestSpeedTrapTrackPos > speedtrap.trackPos ) {
				nearestSpeedTrapTrackPos = speedtrap.trackPos;
			}
		}
		
		// Creates VehicleTracker for those Enemies
		GameObject[] opponents = GameObject.FindGameObjectsWithTag("Opponent");
		opponentsTrackData = new List<VehicleTrackData>();
		opponentsVehicleController = new List<VehicleController>();
		mcOpponentChecks = new List<MovieClip>();
		// The three opponent lists are filled in step, so index i refers to the same opponent in
		// each; the exec loop relies on that.
		for(int i=0; i<opponents.Length; i++) { 
			opponentsTrackData.Add( opponents[i].GetComponentInChildren<VehicleTrackData>() );
			opponentsVehicleController.Add( opponents[i].GetComponentInChildren<VehicleController>() );
			mcOpponentChecks.Add( new MovieClip("Flash/turbo_racing_3.swf:mcOpponentCheckClass") );
			mcIngame.addChild( mcOpponentChecks[i] );
			mcOpponentChecks[i].x = mcProgressBar.x;
			mcOpponentChecks[i].y = mcProgressBar.y;
			mcOpponentChecks[i].gotoAndStop(1);
		}
		
		// Creates MovieClip for player
		mcPlayerCheck = new MovieClip("Flash/turbo_racing_3.swf:mcPlayerCheckClass");
		
		// Add player checkpoint MovieClip
		mcIngame.addChild(mcPlayerCheck);
		
		mcPlayerCheck.x = mcProgressBar.x;
		mcPlayerCheck.y = mcProgressBar.y;
		// trackPerc starts at 0, so the first frame with a non-zero progress value redraws the
		// player marker.
		trackPerc = 0;
		mcPlayerCheck.gotoAndStop(1);
		
		// Create popup elements ( we create only in this state so we add them at the top )
		InitIngamePopup();
				
		//Buttons 
		btPlay = mcIngame.getChildByName<MovieClip>("mcNavBarIngame").getChildByName<MovieClip>("btPlay");
		btPause = mcIngame.getChildByName<MovieClip>("mcNavBarIngame").getChildByName<MovieClip>("btPause");
		btQuit = mcIngame.getChildByName<MovieClip>("mcNavBarIngame").getChildByName<MovieClip>("btQuit");
		
		SetupButton(btPlay);
		SetupButton(btPause);
		SetupButton(btQuit);
		btQuitEnabled = true;
		
		// Only the pause button is shown while racing; btPlay is shown when resuming becomes
		// possible.
		btPlay.visible = false;
		
		// Sends NewSession to the game manager
		gameManager.SendMessage("NewSession");
		
		// Ingame time
		_kmh = 0f;
		// With _kmhInt at 0, UpdateSpeed first runs when the speed first floors to a non-zero km/h
		// value.
		_kmhInt = 0;
		kmhSmoothed = false;
		
		// Instant access
		eliminationRiskPos = 6;
		// The banner is used when the race position is 6 or worse. Starting the timestamp at -1
		// lets the two-unit wait pass on the first check.
		lastEliminationRiskTime = -1f;
		mcEliminationRisk = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazEliminationRiskClass");
		
        localizationUtils.AddTranslationText(mcEliminationRisk.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfLabel"), "{elimination_risk}");
        
		mcEliminationRisk.visible = false;
		// The banner is centred horizontally and placed 40 pixels above the bottom of the screen.
		mcEliminationRisk.x = Screen.width / 2f;
		mcEliminationRisk.y = Screen.height - 40;
		mcIngame.addChild(mcEliminationRisk);
	}
	
	/// <summary>
	/// Per-frame update. Expensive redraws are gated on changes in rounded values.
	/// </summary>
	private void OnIngameExec(FiniteStateMachine.FSMObject self, float time) {
        UpdateFade();
		
		if(Input.GetKeyDown(KeyCode.P)) {
			// P toggles the pause state: when paused, it closes every popup except the tutorial;
			// otherwise it opens the pause popup.
			if(TimeManager.Instance.MasterSource.IsPaused) RemoveAllPopupsExceptTutorial();
			else ShowPopup("paused");
		}
        
		// Space dismisses the tutorial only while no other ingame popup covers it.
		if(Input.GetKeyDown(KeyCode.Space) && mcPopupTutorial.visible && !mcPopupIngame.visible)
		{
			RemovePopup();
		}
		
		//Tween achievement popup
		float masterTime = TimeManager.Instance.MasterSource.TotalTime;
		// A positive achievPopupTimer means the popup is showing. After achievePopupInterval of
		// master time, the timer is set to -1 so this block runs once, and the "stop" segment
		// plays until the "end" frame script holds it there.
		if(achievPopupTimer > 0 && masterTime - achievPopupTimer > achievePopupInterval)
		{
			achievPopupTimer = -1;
			mcAchievIcoSvolazzAnim.gotoAndPlay("stop");
			mcAchievIcoSvolazzAnim.addFrameScript("end", (CEvent n) => {
				mcAchievIcoSvolazzAnim.gotoAndStop("end");
			});
		}
		
		UpdatePlayerPosition();
       
        // Speed is floored to whole km/h, and UpdateSpeed runs only when that integer changes.
        _kmh = SBSMath.Floor( playerPhysics.Speed * VehicleUtils.ToKmh );
	
		int kmhInt = (int)_kmh;
		if(kmhInt != _kmhInt) {
			_kmhInt = kmhInt;
			UpdateSpeed(_kmhInt);
		}
		
		// We had to put here because the turboValue can be updated by the interaction with a turbo		
		int turboVal = 1;
		if(turboBoost.TurboValue > 80f) {	
			turboVal = 6;
		}
		else if(turboBoost.TurboValue > 60f) {	
			turboVal = 5;
		}
		else if(turboBoost.TurboValue > 40f) {	
			turboVal = 4;
		}
		else if(turboBoost.TurboValue > 20f) {	
			turboVal = 3;
		}
		else if(turboBoost.TurboValue > float.Epsilon) {	
			turboVal = 2;
		}
		
		if(turboVal != turboValue) {
			turboValue = turboVal;
			UpdateTurboBar(turboValue);
		}

		// Updates player position
		int roundedPerc = (int)(gameManager.GetPlayerTrackPerc()*200);
		if(trackPerc != roundedPerc) {		
			trackPerc = roundedPerc;
			mcPlayerCheck.gotoAndStop(roundedPerc);
			// Lateral offset is clamped to [-1, 1] and scaled by 7, so the marker shifts at most 7
			// pixels either side of the bar.
			mcPlayerCheck.x = mcProgressBar.x + (int)(7 * Mathf.Clamp(humanTrackData.Trasversal,-1,1));
			
			// The tutorial flyer appears once the player is within 160 track units of the nearest
			// speed trap. Disabling the setting straight away makes it show only once.
			if(playerData.SpeedTrapTutorialEnabled() && playerTrackData.TrackPosition > nearestSpeedTrapTrackPos-160) {
				CreateFlyier(
					new FlyiersOptions(
						FlyiersOptions.FlyierType.SpeedTrapTutorial,
						"{flyer_speed_trap}",
						405, 370
					)
				);
				playerData.SetSpeedTrapTutorialEnabled(false);
			}
		}
		
	    // Opponent markers use the same frame scale and lateral offset as the player marker. They
	    // are redrawn every frame, and eliminated opponents are dimmed to 0.25 alpha.
	    for(int i=0; i<opponentsTrackData.Count; i++) {
			float perc = (opponentsTrackData[i].TrackPosition - gameManager.StartTrackPos) / gameManager.TrackLenght;		
			mcOpponentChecks[i].gotoAndStop((int)(perc*200));
			mcOpponentChecks[i].x = mcProgressBar.x + (int)(7 * Mathf.Clamp(opponentsTrackData[i].Trasversal,-1,1));
			mcOpponentChecks[i].alpha = opponentsVehicleController[i].IsEliminated ? 0.25f : 0.9f;
		}
		
		// Update ingame TextFields
		tfTime.text = gameManager.GameplayTime.MillisecondsToTime(true);
		interfaceTime = gameManager.GameplayTime;
		
		// Wrong way
		float dot = Vector3.Dot (humanTrackData.TokenTangent, humanTrackData.gameObject.transform.forward);
		if(wrongWayActive == false && dot < -0.1f){
			wrongWayActive = true;
			CreateWrongWayFlyier();
		}
		if(dot > 0 && wrongWayActive){
			wrongWayActive = false;
			StopWrongWayFlyier();
		}
		
		//Risk of elimination
		bool showEliminationRisk = false;
		// The banner needs a running, unpaused race, a time past 6, and a position at or beyond
		// eliminationRiskPos. It also needs more than two units of master time since it was last
		// hidden.
		if(gameManager.GameState == TR3_GameManager.GameStates.Race &&
			!TimeManager.Instance.MasterSource.IsPaused && 
			gameManager.GameplayTime > 6 && 
			playerRaceData.Position >= eliminationRiskPos && 
			(masterTime - lastEliminationRiskTime) > 2) /* Each secs */ {
			showEliminationRisk = true;
		}
		
		if(showEliminationRisk) {
			if(!mcEliminationRisk.visible) {
				mcEliminationRisk.visible = true;
				mcEliminationRisk.gotoAndPlay(1);
			}
		}
		else {
			// Hiding stamps the time, which enforces the gap before the next showing. While the
			// conditions keep holding, the banner stays visible because the timestamp is not
			// refreshed.
			if(mcEliminationRisk.visible) {
				mcEliminationRisk.visible = false;
				lastEliminationRiskTime = masterTime;
			}
		}
	}
	
	private void OnIngameExit(FiniteStateMachine.FSMObject self, float time) {
		Debug.Log ("INGAME EXIT");
	
	    // Remove flayers for gold/victory/defeat
		if(flyiersList.Count > 0)
		{
			// Flyers are added to the stage directly, not to mcIngame, so each must be removed
			// from the stage on its own.
			foreach(MovieClip mc in flyiersList)
			{
				mc.visible = false;
				stage.removeChild(mc);
			}
		}		
		flyiersList.Clear();
		
		// Remove display
		stage.removeChild(mcIngame);
	}
	#endregion
	
    #region EVENT HANDLING
    /// <summary>
    /// Shared click handler that dispatches on the clip's name. Clicks are dropped while input is
    /// locked; otherwise the button shows its "dn" frame, a click sound plays, and the press time
    /// is recorded.
    /// </summary>
    private void OnBtnsClick(CEvent evt) {
		if(!inputEnabled) return;
		
        MovieClip btnClicked = evt.currentTarget as MovieClip;
        btnClicked.gotoAndStop("dn");
		
		offgameSoundsManager.SendMessage("PlayClick");
       
        lastClickPressTime = TimeManager.Instance.MasterSource.TotalTime;
      
		switch(btnClicked.name) {
		case "btSoundOff":
		case "btSoundOn":
			// Sound and music are flipped independently. Button visibility follows SoundsActive
			// only, and the help-page copies are updated only when they exist.
			SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
			SoundsManager.Instance.MusicActive = !SoundsManager.Instance.MusicActive;
			
			btSoundOff.visible = !SoundsManager.Instance.SoundsActive;
			btSoundOn.visible = SoundsManager.Instance.SoundsActive;
			
			if(btHelpSoundOn != null)
			{
				btHelpSoundOn.visible 	= SoundsManager.Instance.SoundsActive;
				btHelpSoundOff.visible 	= !SoundsManager.Instance.SoundsActive;
			}
			
			break;
		case "btHelp":
			// Help opens the ingame popup on this page and the offgame help on any other.
			if(State == IngamePage) ShowPopup("help"); else ShowOffgameHelp();
			break;
		case "btYes":
			// RemovePopup is called until it returns null, which clears the whole popup stack
			// before acting on the confirmation.
			while(RemovePopup() != null) {}
			// restartRequest, set by btRestart, decides whether a "yes" restarts the race or quits
			// to offgame.
			if(restartRequest) {
				gameManager.SendMessage( "Restart" );	
				restartRequest = false;
			} else {
				gameManager.SendMessage( "OnQuit" );
				GoToOffgame();
			}
			break;
		case "btNo":	
			RemovePopup();
			restartRequest = false;
			break;
		// Restart reuses the "quit" confirmation popup; only the flag tells the two requests
		// apart.
		case "btRestart":
			restartRequest = true;
			ShowPopup("quit");
			break;
		case "btPlayPopup":
			// Closing the tutorial with play opens the achievements popup first.
			if(mcPopupTutorial.visible) ShowAchievementsPopup();
			
			RemovePopup();
			break;
		case "btPlay":
			RemoveAllPopupsExceptTutorial();
			break;
		case "btPause":
			ShowPopup("paused");
			break;
		case "btQuit":
			ShowPopup("quit");

			break;

		case "btHighscoreQr":
			ShowHighscorePopup();
			break;
		case "btBack":
			HideHighscorePopup();
			break;
		
		// Each race button locks input, then asks the GameManagers object for that race's
		// highscores with its number and label.
		case "mcRace1": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(1, "Race 1"))); break;
		case "mcRace2": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(2, "Race 2"))); break;
		case "mcRace3": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(3, "Race 3"))); break;
		case "mcRace4": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(4, "Race 4"))); break;
		case "mcRace5": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(5, "Race 5"))); break;
		case "mcRace6": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(6, "Race 6"))); break;
		case "mcRace7": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(7, "Race 7"))); break;
		case "mcRace8": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(8, "Race 8"))); break;
		case "mcRace9": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(9, "Race 9"))); break;
		case "mcRace10": LockInput(); GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", (new NorronorAPIManager.HighscoreData(10, "Race 10"))); break;
		}
	}
	
	/// <summary>
	/// Hover shows the "ov" frame, and leaving restores "up".
	/// </summary>
	private void OnBtnsEnter(CEvent evt) {
		MovieClip btnSelected = evt.currentTarget as MovieClip;
		btnSelected.gotoAndStop("ov");
	}
	
	private void OnBtnsLeave(CEvent evt) {
		MovieClip btnSelected = evt.currentTarget as MovieClip;
		btnSelected.gotoAndStop("up");
	}
	#endregion
}
