/*
 * Runs the game's Flash-overlay interface as a finite state machine. StartInterface looks up the
 * managers on the object tagged "GameManagers", sets up localization, takes the overlay stage and
 * registers the enter, exec and exit handlers for each page state. It has to run before
 * ShowInterface, because ShowInterface switches into those states, picking the first one from the
 * loaded scene name. After that, state changes come from button handlers, level-start messages and
 * the game-over outcome read in GoToReward. Pause, resume and score updates work on clips that may
 * not have been created yet, so most of them check for null first.
 */
using Norronor;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.text;
using UnityEngine;
using DALTETEC.Core.FSM;

public partial class TR3_Interface : FiniteStateMachine {
	// Constants
	public static int LevelsCount = 10;
	/// <summary>
	/// CurrentLevel matches the loaded scene name against these strings, so scene names must be
	/// spelled exactly like this.
	/// </summary>
	public static string[] LevelNames = {"level_1", "level_2", "level_3", "level_4", "level_5", "level_6", "level_7", "level_8", "level_9", "level_10"};
	/// <summary>
	/// One difficulty code per level, by index: levels 1–4 are "e", 5–7 are "m" and 8–10 are "h".
	/// </summary>
	protected string[] levelsDifficulties = { "e", "e", "e", "e", "m", "m", "m", "h", "h", "h" };

	// States
	public static int Void = -2, Loading = -1, StartPage = 0, IngamePage = 1, RewardPage = 2, NegRewardPage = 3, FinalRewardPage = 4, EmptyPage = 5, ChooseRace = 6, Garage = 7, LoadingGaragePage = 8;

	// Attributes
    protected Stage stage;
	/// <summary>
	/// Holds -1 until a click time has been stored.
	/// </summary>
	protected float lastClickPressTime = -1;
	protected bool inputEnabled = true;

	protected PlayerPersistentData playerData;
	public PlayerPersistentData PlayerData { get {return playerData;} }
	/// <summary>
	/// Gives -1 for any scene not in LevelNames, such as "startup" or "garage". "level_3" gives 2.
	/// </summary>
	public int CurrentLevel { get { return System.Array.IndexOf(LevelNames, Application.loadedLevelName);} }
	public MovieClip Ingame { get { return mcIngame; } }
	public float LastClickPressTime { get { return lastClickPressTime; } }
	public bool InputEnabled { get { return inputEnabled; } }
	/// <summary>
	/// Reports inWonderingMode, which the btChoose and btGoSee (wondering-mode unlock) handlers set
	/// to true.
	/// </summary>
	public bool IsWonderingMode { get { return inWonderingMode; } }

	protected TR3_GameManager gameManager;
	protected Garage garage;
	protected TR3_SoundsManager soundsManager;
	protected TR3_OffgameSoundsManager offgameSoundsManager;
	protected VehicleTrackData humanTrackData;
	protected LocalizationUtils localizationUtils;
	protected bool firstTimeInQuickRaceChoose = true;
	protected bool wrongWayActive = false;
	protected int turboValue = 0;
	protected TurboBoost turboBoost;

	protected bool loadingFromCheat;
	protected int levelToLoadFromCheat;
	protected bool restartRequest;
	protected float cheatTimer = -1f;

	protected float fillBarBlinkFrequency = 0.3f;
	protected float blinkFillBarTimer = -1f;
	protected int blinkFillBarFrame = 1;

	
	protected string currentStateLabel;				// the string of the current state to localize

	protected AchievInfo[] currentLevelAchievs;
	
	protected bool energyLowShown = false;
	protected bool energyFinishedShown = false;



	/// <summary>
	/// The indented fields below are children of mcOffgame, found by name in InitOffgame after
	/// mcOffgame is added to the stage.
	/// </summary>
	protected MovieClip mcOffgame;
		protected MovieClip mcPopupOffgame;
        protected MovieClip mcPopupCarUnlocked;
		protected MovieClip mcPopup;
        protected TextField tfLevelLabel;
		protected TextField tfTotalScoreLabel;
		protected TextField tfTotalScore;
		protected TextField tfAverageSpeedLabel;
		protected TextField tfAverageSpeedScore;
		protected TextField tfAverageSpeedValue;
        protected TextField tfTimeScore;
        protected TextField tfTimeValue;
		protected TextField tfCurrentScoreLabel;
		protected TextField tfCurrentScore;
		protected TextField tfAchievLabel;
		protected TextField tfEnergy;
		protected TextField tfEnergyScore;
        protected MovieClip btMenu;
        protected MovieClip btBack;
		protected MovieClip btTryAgain;
		protected MovieClip btPlayAgain;
        protected MovieClip mcNorronorLogo;
		protected MovieClip btHighScoresQuickRace;

	protected int totalGameScore;
	protected int timeSavedScore;
	
	
	protected MovieClip mcLangFlags;
	public LangSelectorType langSelType= LangSelectorType.mono;
			protected MovieClip mcLanguageSelectorModule;
				protected MovieClip mcFlagMenuAnim;
				protected MovieClip mcFlagMenu;
				protected MovieClip mcFlagPopup;
	/// <summary>
	/// Fixed at 13 slots, one clip per selectable language.
	/// </summary>
	protected MovieClip[] mcLang = new MovieClip[13];
	
	//for debug purpose -> Used to determine if the language choose is actually pressable
	public bool disableInputForLang = false;				
	public int languageEventsCounter = 0;					




	
	/// <summary>
	/// StartLevel and StartLevelFromChooseRace store this before changing state, so the loading
	/// logic that follows can read the requested level.
	/// </summary>
	private StartLevelMessage startLevelMsg;

	private TextField tfLoading;

		public bool firstTimeInStartPage = true;
		protected MovieClip mcStartpage;
			protected MovieClip mcBriefPage;
            protected MovieClip btPlaySP;
			protected MovieClip btContinueSP;
			protected MovieClip btChoose;
            protected MovieClip btMoreGames;
            protected MovieClip btHighscore;
			protected MovieClip mcBlackFade;
				protected MovieClip btPrev;
	            protected MovieClip btNext;
				protected MovieClip mcLoadingBar;
                protected MovieClip btGarage;
           	protected MovieClip mcLevelInfo;
				protected List<MovieClip> mcLevels;
	        protected MovieClip btContinueToRace;
                protected MovieClip mcLevelSnap;
                protected MovieClip mcRoad;
		protected MovieClip mcCursorGlow;
    		protected MovieClip mcMouseBG;
			protected TextField tfChooseRaceLabel;
            protected string[] currentLevelAchievements;
            protected string[] currentLevelStars;
            protected Dictionary<TR3_Achievements.AchievementType, TR3_Achievements.AchievementInfo> currLvlAchs;
			protected bool levelCanStart;
        	protected bool inWonderingMode = false;
                protected bool levelInfoWasVisible = false;
            protected int selectedLevelInWonderingMode = -1;


		protected TR3_Achievements achievementsManager;


	private MovieClipPlayer.FrameCallback mcLevelInfoFrameCallback;
		protected bool firstTimeUpdate = true;
        private MovieClipPlayer.FrameCallback mcLevelInfoFrameCallback2;
			protected MovieClip mcChooseCar;
			protected MovieClip btChooseRight;
			protected MovieClip btChooseLeft;
			protected MovieClip mcCarLocked;
				protected TextField tfCost;
				protected TextField tfCredit;

			protected TextField tfFeedbackLabel;
            protected MovieClip btContinue;
			protected MovieClip btRewardContinue;
			protected MovieClip btRewardGarage;
			protected MovieClip btRewardRestart;
            /// <summary>
            /// Decides where btContinue on the reward page goes: true leads to FinalRewardPage,
            /// false to ChooseRace.
            /// </summary>
            protected bool lastReward;

			protected MovieClip mcRewardLevel;

				protected TextField tfBonusScoreLabel;
				protected TextField tfBonus;
				protected TextField tfBonusScore;
				protected TextField tfAchiev1;
				protected TextField tfAchiev2;
				protected TextField tfAchiev3;
				protected TextField tfNewLook;
				protected MovieClip[] mcAchievIcons;
				protected MovieClip[] mcStars;
                protected float showUnlockPopupTime;
				protected int backupScore;
            /// <summary>
            /// Decides what btGoSee does: CarUnlocked opens the garage, WonderingModeUnloked enters
            /// wondering mode on the choose-race page.
            /// </summary>
            protected UnlockPopupType unlockPopupType;
        /// <summary>
        /// -1 means no reward sound ID is stored.
        /// </summary>
        protected int rewardAnimSndId = -1;
			protected MovieClip mcRewardAnim;
			protected TextField tfTryAgainLabel;
			protected MovieClip btNegRewardGarage;
            protected MovieClip mcNegRewardAnim;

		protected int submittedScore;
		protected MovieClip mcFinalRewAnim;

	protected MovieClip mcIngame;
		protected MovieClip mcTurboBar;
		protected MovieClip mcProgressBar;
		protected MovieClip mcPlayerCheck;
		protected List<VehicleTrackData> opponentsTrackData;
		protected List<VehicleController> opponentsVehicleController;
		protected List<MovieClip> mcOpponentChecks;
		protected float nearestSpeedTrapTrackPos = 0f;
		protected MovieClip[] mcCheckpoints;
		protected MovieClip[] mcSpeedTraps;
		protected MovieClip btAudio;
			protected MovieClip btSoundOff;
			protected MovieClip btSoundOn;
			protected MovieClip btHelp;
			protected MovieClip btPlay;
			protected MovieClip btPause;
			protected MovieClip btQuit;
		protected MovieClip mcAchiev;
		protected TextField tfScoreLabel;
		protected TextField tfScore;
		protected TextField tfTimeLabel;
		protected TextField tfTime;
		protected TextField tfPos;
		protected TextField tfPosLetters;
		protected TextField[] tfSpeed;
		protected MovieClip mcPopupHighScore;
		protected MovieClip mcPopupIngame;
		protected MovieClip mcPopupTutorial;
			protected MovieClip btYes;
			protected MovieClip btNo;
			protected MovieClip btPlayPopup;
			protected MovieClip btRestart;
		protected MovieClip[] mcPopupAchievIcons;
		protected MovieClip[] mcPopupStars;
		protected TextField[] tfPopupAchiev;
		protected MovieClip mcAchievIcoSvolazzAnim;
		protected MovieClip mcSvolaz;
        protected MovieClip mcSvolazCombo;
        protected bool btHelpEnabled = true;
        protected bool btQuitEnabled = true;
        protected bool dropActive = false;
        protected string comboString;

		protected int trackPerc;
		protected VehiclePhysics playerPhysics;
		protected bool[] achievAlreadyWon;
        protected bool[] achievFailed;
		protected int interfacePlayerPos;
		protected VehicleRaceData playerRaceData;
		protected VehicleTrackData playerTrackData;
		protected int speed;
		protected int bonusCompletedNum;
		protected float interfaceTime;
		protected List<MovieClip> flyiersList = new List<MovieClip>();

		protected float achievPopupTimer = -1;
		protected float achievePopupInterval = 5f;
		/// <summary>
		/// Stack of popup labels. OnPause and DeferTutorialDone only look at the last entry,
		/// treating it as the popup on top.
		/// </summary>
		protected LinkedList<string> popups = new LinkedList<string>();

		protected float popupTutorialTimer = -1;
		protected float popupTutorialInterval = 5f;

		/// <summary>
		/// Race position value used by the elimination-risk logic.
		/// </summary>
		protected int eliminationRiskPos = 6;
		protected float lastEliminationRiskTime = -1;
		protected float _kmh;
        protected int _kmhInt;
		public bool kmhSmoothed = false;

		protected MovieClip mcEliminationRisk;
    protected MovieClip mcIntroMask;
    protected bool introMaskStopped;
	private int scoreToAdd;
	
	protected MovieClip mcOffgameHelp;
		protected MovieClip mcPopupOffgameHelp;
			protected MovieClip btHelpBack;
			protected MovieClip btHelpSoundOn;
			protected MovieClip btHelpSoundOff;
			protected MovieClip btHelpMenu;
			protected MovieClip btHelpHelp;
			protected MovieClip btHelpLeft;
			protected MovieClip btHelpRight;
	
	protected MovieClip mcFade;
		/// <summary>
		/// The four fade fields hold the start and end times and values of the mcFade transition.
		/// </summary>
		protected float _fadeEndTime;
		protected float _fadeStartTime;
		protected float _fadeStartValue;
		protected float _fadeEndValue;

        /// <summary>
        /// Fixed widths for the different kinds of buttons.
        /// </summary>
        protected int playButtonWidth = 80;
        protected int continueButtonWidth = 130;
        protected int playAgainButtonWidth = 160; // 160
        protected int buttonsWidth = 160; // 160
        protected int tryAgainButtonWidth = 140;

	
    /// <summary>
    /// Left empty because this is a Unity component; the real setup happens in StartInterface.
    /// </summary>
    public TR3_Interface() {
		
    }
	
	/// <summary>
	/// Waits until the end of the frame before removing anything. It then removes the top popup
	/// only if it is still a tutorial, so a popup pushed in the meantime is left alone.
	/// </summary>
	private System.Collections.IEnumerator DeferTutorialDone() {
		yield return new WaitForEndOfFrame();
		if (popups.Count > 0 && IsAPopupTutorial (popups.Last.Value)) {
			RemovePopup();
		}
	}
	
	/// <summary>
	/// Wraps the coroutine so callers can end a tutorial with a plain method call.
	/// </summary>
	private void TutorialDone() {
		StartCoroutine(DeferTutorialDone());
	}

    /// <summary>
    /// Every manager lookup assumes the object tagged "GameManagers" exists and has these
    /// components; achievementsManager is then read from gameManager's own object.
    /// </summary>
    void StartInterface() {
        playerData = new PlayerPersistentData();
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        garage = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<Garage>();
        offgameSoundsManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_OffgameSoundsManager>();
        localizationUtils = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<LocalizationUtils>();
        achievementsManager = gameManager.GetComponent<TR3_Achievements>();

        // true when the "ft_choose" preference is missing or 0, meaning the choose-race screen has
        // not been seen yet.
        firstTimeInQuickRaceChoose = 0 == PlayerPrefs.GetInt("ft_choose",0);

        Localizations.Instance.initialize();
        // Both this object and the localization helper's object are registered, so each of them is
        // notified by Localizations.
        Localizations.Instance.listeners.Add( gameObject );
        Localizations.Instance.listeners.Add( localizationUtils.gameObject );


        Debug.Log("START INTERFACE" + playerData.GetCurrentLevel() + "soundsma" + gameManager);

		// Init flash interface
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";

        stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		// Add states
		FSMObject.Function emptyStateFunc = delegate(FSMObject self, float time) {};
		fsmObject.AddState(Void, emptyStateFunc, emptyStateFunc, emptyStateFunc);
		fsmObject.AddState(EmptyPage, OnEmptyPageEnter, OnEmptyPageExec, OnEmptyPageExit);
		fsmObject.AddState(LoadingGaragePage, OnLoadingGaragePageEnter, OnLoadingGaragePageExec, OnLoadingGaragePageExit);
		fsmObject.AddState(Loading, OnLoadingEnter, OnLoadingExec, OnLoadingExit);
		fsmObject.AddState(StartPage, OnStartEnter, OnStartExec, OnStartExit);
        fsmObject.AddState(IngamePage, OnIngameEnter, OnIngameExec, OnIngameExit);
		fsmObject.AddState(RewardPage, OnRewardEnter, OnRewardExec, OnRewardExit);
		fsmObject.AddState(NegRewardPage, OnNegRewardEnter, OnNegRewardExec, OnNegRewardExit);
		fsmObject.AddState(FinalRewardPage, OnFinalRewardEnter, OnFinalRewardExec, OnFinalRewardExit);
		fsmObject.AddState(ChooseRace, OnChooseRaceEnter, OnChooseRaceExec, OnChooseRaceExit);
		fsmObject.AddState(Garage, OnGarageEnter, OnGarageExec, OnGarageExit);
	}
	
	/// <summary>
	/// "startup" opens the start page and "garage" opens the garage; any other scene, such as
	/// "level_2", is treated as a race and opens IngamePage.
	/// </summary>
	public void ShowInterface(){
		// Start state
        if ("startup" == Application.loadedLevelName)
        {
            State = StartPage;
        }
        else if ("garage" == Application.loadedLevelName)
        {
            State = Garage;
        }
        else
        {
            State = IngamePage;
        }
    }


	
	/// <summary>
	/// Enters the Loading state, whereas StartLevelFromChooseRace stays in ChooseRace and loads
	/// from there.
	/// </summary>
	private void StartLevel(StartLevelMessage msg) {
		startLevelMsg = msg;
		State = Loading;
	}
	
	private void StartLevelFromChooseRace(StartLevelMessage msg) {
		startLevelMsg = msg;
		LoadingInChooseRaceState();
	}
	
	/// <summary>
	/// Anything other than Eliminated, FinishedBad or Finished sends the player back to StartPage.
	/// </summary>
	private void GoToReward() {
		Debug.Log("GoToReward...");
		if(gameManager.GameOverType == TR3_GameManager.GameOverTypes.Eliminated || gameManager.GameOverType == TR3_GameManager.GameOverTypes.FinishedBad) { //FinishedBad is used when a player loses in a replay mode - in this case new achievements can't be won
			State = NegRewardPage;
		}else if(gameManager.GameOverType == TR3_GameManager.GameOverTypes.Finished) {
			State = RewardPage;
		}else {
			State = StartPage;
		}
	}
	
	private void GoToGarage() {
		State = Garage;
	}
	
	
	////////////    CHEATS	////////////
	
	public void GoToRewardCheat()
	{
		// Only sets the outcome and does not change state; the reward page is chosen later, when
		// GoToReward reads GameOverType.
		gameManager.GameOverType = TR3_GameManager.GameOverTypes.Finished;
	}

	/// <summary>
	/// Also asks the achievements manager to mark achievements done, so the reward page shows them
	/// as won.
	/// </summary>
	public void GoToRewardCheatWithAchievDone() 
	{
		gameManager.GameOverType = TR3_GameManager.GameOverTypes.Finished;
		achievementsManager.GoToRewardCheatWithAchievDone();
	}

	public void GoToNegRewardCheat()
	{
		gameManager.GameOverType = TR3_GameManager.GameOverTypes.Eliminated;
	}

	public void GoToFinalRewardCheat()
	{
		// Skips the game-over outcome entirely and jumps straight to the final reward page.
		State = FinalRewardPage;
	}



	/// <summary>
	/// btPlay is assumed to exist whenever btPause does, since the two are swapped together.
	/// </summary>
	private void OnPause() {
		if(btPause != null) {
			btPause.visible = false;
			btPlay.visible = true;
		}


		// Running flyer animations are paused along with the game and restarted by UnpauseFlyiers
		// in OnResume.
		PauseFlyiers();

		if(mcTurboBar != null && mcTurboBar.currentFrame == 6) {
			//Check if the animation frame is shown or not
			mcTurboBar.getChildByName<MovieClip>("mcTurboFullAnim").stop();
		}

		if(State == IngamePage) {
			// "paused" is shown only when no popup is open or the top one is a tutorial, so any
			// other popup is not covered by it.
			if(popups.Count == 0 || IsAPopupTutorial(popups.Last.Value)) {
				ShowPopup("paused");
			}
		}

		// The elimination-risk warning is hidden while paused; OnResume makes it visible again.
		if (mcEliminationRisk != null)
        {
            mcEliminationRisk.visible = false;
        }
	}
	
	/// <summary>
	/// Mirrors OnPause step by step: swaps the play and pause buttons, restarts flyers and the
	/// full-turbo animation, and shows the warning again.
	/// </summary>
	private void OnResume() {
		if(btPause != null) {
			btPause.visible = true;
			btPlay.visible = false;
		}

		UnpauseFlyiers();

		if (mcTurboBar != null && mcTurboBar.currentFrame == 6) {
			//Check if the animation frame is shown or not
			mcTurboBar.getChildByName<MovieClip>("mcTurboFullAnim").play();
		}

		if (mcEliminationRisk != null)
        {
            mcEliminationRisk.visible = true;
        }
	}
	
	/// <summary>
	/// Does nothing until the in-game score field exists.
	/// </summary>
	private void UpdateScore(int score) {
		if(tfScore != null) {
			tfScore.text = score.ToString();
		}
	}
	
	/// <summary>
	/// The turbo value is used directly as the frame number; frame 6 is the one the pause logic
	/// treats as showing the full-turbo animation.
	/// </summary>
	private void UpdateTurboBar(int value) {
		mcTurboBar.gotoAndStop(value);
	}
	
	/// <summary>
	/// Public entry point for other components to change the state.
	/// </summary>
	public void SetState(int state){
		State = state;
	}
	
	/// <summary>
	/// Creates a new offgame clip and adds it to the stage on every call. offgameLabel picks which
	/// frame of the offgame popup is displayed, and the unlock and highscore popups start hidden.
	/// </summary>
	public void InitOffgame(string offgameLabel){
					
		mcOffgame = new MovieClip("Flash/turbo_racing_3.swf:mcOffgameClass");
		stage.addChild(mcOffgame);


		
		mcPopupOffgame = mcOffgame.getChildByName<MovieClip>("mcPopupOffgame");
		mcPopupCarUnlocked = mcOffgame.getChildByName<MovieClip>("mcPopupCarUnlocked");
		mcPopupCarUnlocked.visible = false;
		mcPopupHighScore = mcOffgame.getChildByName<MovieClip>("mcPopupHighscore");
		mcPopupHighScore.visible = false;
		mcPopupOffgame.gotoAndStop(offgameLabel);
		
		InitNavBarButtons(mcOffgame);
		
        btMenu = mcOffgame.getChildByName<MovieClip>("btMenu");
		SetupOffgameButton(btMenu);
      
        mcNorronorLogo = mcOffgame.getChildByName<MovieClip>("mcNorronorLogo");
		// The hasEventListener check keeps repeated InitOffgame calls from registering the click
		// handler twice.
		if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK)) {
			mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
		}
	}
	
	/// <summary>
	/// Resets the button to its "up" frame and adds each mouse handler only if it is missing, so
	/// calling this repeatedly is harmless. MOUSE_UP uses the same handler as MOUSE_ENTER.
	/// </summary>
	public void SetupOffgameButton(MovieClip mc,string txt=""){
		mc.mouseEnabled = true;
		mc.gotoAndStop("up");
		if (!mc.hasEventListener(MouseEvent.MOUSE_DOWN)) {
			mc.addEventListener(MouseEvent.MOUSE_DOWN, OnOffgameBtnsClick);
		}
		if (!mc.hasEventListener(MouseEvent.MOUSE_ENTER)) {
			mc.addEventListener(MouseEvent.MOUSE_ENTER, OnOffgameBtnsEnter);
		}
		if (!mc.hasEventListener(MouseEvent.MOUSE_LEAVE)) {
			mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnOffgameBtnsLeave);
		}
		if (!mc.hasEventListener(MouseEvent.MOUSE_UP)) {
			mc.addEventListener(MouseEvent.MOUSE_UP, OnOffgameBtnsEnter);
		}
	}
	
	public void OnTranslationBtnsEnter(LocalizedButton bt) {
	}
	
	public void OnTranslationBtnsLeave(LocalizedButton bt) {
	}
	
	/// <summary>
	/// Chooses the action by the button clip's name. The click sound plays for every button,
	/// including names that match no case.
	/// </summary>
	public void OnTranslationBtnsClick(LocalizedButton bt)	{
		offgameSoundsManager.SendMessage("PlayClick");
		switch(bt.mc.name) {
			case "btContinue":
				// btContinue only does something while the reward page is showing.
				if(State == RewardPage) {
					if(lastReward) {
						State = FinalRewardPage;
					}
					else {
						State = ChooseRace;
					}
				}				
				break;
            
            case "btContinueSP":
                State = ChooseRace;
                break;

            case "btCarUnlockedContinue":
                HideCarUnlockedPopup();
                break;

            case "btGoSee":

                if(UnlockPopupType.CarUnlocked == unlockPopupType) {
                    HideCarUnlockedPopup();
                    LoadGarage();
                }
                else if (UnlockPopupType.WonderingModeUnloked == unlockPopupType)
                {
                    HideCarUnlockedPopup();

                    inWonderingMode = true;
                    
                    State = ChooseRace;
                }
                break;

            // Starting a new game resets and saves the persistent player data and zeroes the score
            // before the garage loads.
            case "btPlaySP":
                playerData.Reset();
                playerData.Save();
                gameManager.Score = 0;
                LoadGarage();
                break;
			
			case "btMoreGames":
				// Runs script in the hosting web page to open a new browser window.
				Application.ExternalEval("window.open('http://www.norronor.example','_blank')");
			break;
            
            case "btChoose":
                inWonderingMode = true;
                State = ChooseRace;
            break;
		}
	}

	const string turboracing3_en_version_only = "http://ads.norronor.example/RealMedia/ads/adstream_sx.ads/norronor.example/turboracing3_en_version_only/184856@x01";
	const string turboracing3_non_en = 			"http://ads.norronor.example/RealMedia/ads/adstream_sx.ads/norronor.example/turboracing3_non_en/184856@x01";
	const string turboracing3_click_en_flag = 	"http://ads.norronor.example/RealMedia/ads/adstream_sx.ads/norronor.example/turboracing3_click_en_flag/184856@x01";
	const string turboracing3_return_to_original_language = 	"http://ads.norronor.example/RealMedia/ads/adstream_sx.ads/norronor.example/turboracing3_return_to_original_language/184856@x01";
	
	const string turboracing3_cs_version_only = 	"http://ads.norronor.example/RealMedia/ads/adstream_sx.ads/norronor.example/turboracing3_cs_version_only/184856@x01";
	const string turboracing3_jp_version_only = 	"http://ads.norronor.example/RealMedia/ads/adstream_sx.ads/norronor.example/turboracing3_jp_version_only/184856@x01";
	const string turboracing3_in_version_only = 	"http://ads.norronor.example/RealMedia/ads/adstream_sx.ads/norronor.example/turboracing3_in_version_only/184856@x01";
		
}
