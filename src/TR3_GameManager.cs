/*
 * Drives one race session for a Unity racing game: it loads vehicle part prefabs, builds the
 * level, runs the countdown, tracks progress and score, and times the end-of-race fade. Start
 * loads an asset bundle as a coroutine and sets assetsLoaded; the level and garage start handlers
 * check that flag and either start at once or set a wait flag that Update polls. Each frame Update
 * moves gameState from Show through the countdown to Race. When the player finishes or is
 * eliminated, it moves to EndGood or EndBad and times the end. Other components report events
 * through the public On* methods, and this class answers with SendMessage and BroadcastMessage
 * calls to the interface, the sounds manager and the level root.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DALTETEC.Core;
 
/// <summary>
/// Most of this component's state uses -1 as a "not running" sentinel: startGameplayTime,
/// levelEndTimer, startCountDownTime and veloxStartTime are compared against -1 or 0 instead of
/// having separate flags.
/// </summary>
public class TR3_GameManager : MonoBehaviour
{
	/// <summary>
	/// Inspector prefabs used only when WithAssetBundles is false; LoadAsset maps each asset id
	/// string to one of these fields.
	/// </summary>
	public GameObject Livery1Prefab;
	public GameObject Livery2Prefab;
	public GameObject Livery3Prefab;
	public GameObject Livery4Prefab;
	public GameObject Livery5Prefab;
	public GameObject Livery6Prefab;
	public GameObject Wheel1Prefab;
	public GameObject Wheel2Prefab;
	public GameObject SpoilerPrefab;
	public GameObject AirscoopPrefab;
	public GameObject RearwingPrefab;
	public GameObject NeonPrefab;
	public GameObject AddLowPrefab;
	
	/// <summary>
	/// Static, so when Start turns it off after a download error, every later LoadAsset call on any
	/// instance uses the inspector prefabs.
	/// </summary>
	public static bool WithAssetBundles = true;
	
	public enum GameStates {WaitStart, Show, Race, EndGood, EndBad};
	
	public GameStates GameState { get { return gameState; } }
	public float GameplayTime { get { return gameplayTime; } }
	public float StartTrackPos { get { return startTrackPos; } }
	public float EndTrackPos { get { return endTrackPos; } }
	/// <summary>
	/// Track length in the same units as VehicleTrackData.TrackPosition, computed in
	/// OnLevelStarted_Managers as endTrackPos minus startTrackPos.
	/// </summary>
	public float TrackLenght { get { return trackLenght; } }
	
	/// <summary>
	/// Only the first non-None value matters during a race, because the elimination handler and the
	/// finish check in Update assign only while the value is None.
	/// </summary>
	public enum GameOverTypes { None = 0, Eliminated = 1, FinishedBad = 2, Finished = 3, Quit = 4 };
	
	/// <summary>
	/// Seconds from the start of the end sequence until GoToOffgame is broadcast; the fade begins
	/// fadeOutTime earlier, so 5.5 - 0.4 = 5.1 seconds in.
	/// </summary>
	protected const float ENDING_TIME = 5.5f;
	protected const float GOOD_END_FADE_OUT_TIME = 0.4f;
	protected const float BAD_END_FADE_OUT_TIME = 0.4f;

	protected GameCamera 			gameCamera;
	protected TR3_Interface 		interfaces;
	protected AssetBundle 			assetBundle;
	
	protected GameObject 			playerRef;
	protected VehicleTrackData 		playerTrackData;
	protected VehicleRaceData 		playerVehicleRaceData;
	protected VehiclePhysics 		vehiclePhysics;
	
	protected bool 					firstFrame = true;
	
	protected GameStates 			gameState;
	protected float 				gameplayTime;
	protected float 				startGameplayTime = -1f;
	
	protected GameOverTypes 		gameOverType;
	protected float 				levelEndTimer = -1f;
	
	protected int 					score;
	/// <summary>
	/// Separate score kept while the interface is in wondering mode; the Score property and both
	/// add methods choose between this and score.
	/// </summary>
	protected int 					scoreWondering;
	/// <summary>
	/// Score captured at NewSession so Restart can roll the score back to it.
	/// </summary>
	protected int 					scoreAtStart;
	
	protected int 					levelId;
	
	protected TR3_SoundsManager 	soundsManager;
	
	protected float 				startTrackPos;
	protected float 				endTrackPos;
	protected float 				trackLenght;
	
	protected float 				startCountDownTime = -1f;
	
	protected bool 					levelEndFeedbackShowed;
	
	protected bool 					isInInitialSequence = false;
	protected bool 					initialSequenceIsShowingTutorial = false;
	protected float 				initialSequenceIsShowingTutorialTime = 0f;
	protected bool 					readyShowed = false;
	/// <summary>
	/// Time of the last speed-trap hit, or -1 when none is active; Update clears it after 0.5
	/// seconds.
	/// </summary>
	protected float 				veloxStartTime = -1f;
	protected float 				veloxSpeed;
	
	protected float 				fadeOutTime = BAD_END_FADE_OUT_TIME;
	
	protected bool 					assetsLoaded = false;
	
	/// <summary>
	/// Set when a level or garage start arrives before the asset bundle has loaded; Update returns
	/// early while either is set, so the race loop cannot run on missing assets.
	/// </summary>
	protected bool					levelWaitToStart = false;
	protected bool					garageWaitToStart = false;
	
	protected GameObject			coreManagers;
	
	/// <summary>
	/// Payload handed to OnVelox and OnVeloxBad by the speed-trap code.
	/// </summary>
	public class VeloxData
	{
		public GameObject vehicle;
		public float veloxTrackPos;
		public Vector3 veloxPosLeft;
		public Vector3 veloxPosRight;
		public GameObject veloxGo;
	}
	
	public int LevelId
	{
		get { return levelId; }
		set { levelId = value; }
	}
	
	public int Score
	{ 
		// Reads and writes go to scoreWondering in wondering mode and to score otherwise, so
		// callers never pick the field themselves.
		get { 
			if (interfaces.IsWonderingMode)
			{
				return scoreWondering;
			}
			else
			{
				return score; 
			}
		}
		set 
		{ 
			if (interfaces.IsWonderingMode)
			{
				scoreWondering = value;
			}
			else
			{
				score = value; 
			}
		}
	}
	
	public GameOverTypes GameOverType { get { return gameOverType; } set { gameOverType = value; } }
	
	public float StartGameplayTime { get { return startGameplayTime; } }
	
	public bool canProcede;
	
	public void OnTurbo()
	{
		interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.Turbo, "{flyer_turbo}", (int)(Screen.width*0.5f), (int)(Screen.height*0.5f)));
	}
	
	/// <summary>
	/// Adds points to the active score, pushes the new total to the interface and shows a "+N"
	/// flyer centred on screen; AddToScore does the same without the flyer.
	/// </summary>
	public void AddScore(int scoreToAdd)
	{
		if (interfaces.IsWonderingMode)
		{
			scoreWondering += scoreToAdd;
			interfaces.SendMessage("UpdateScore", scoreWondering);
		}
		else
		{
			score += scoreToAdd;
			interfaces.SendMessage("UpdateScore", score);
		}
		
		interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.Points, "+"+scoreToAdd.ToString(), (int)(Screen.width*0.5f), (int)(Screen.height*0.5f)));
	}
	
	public void AddToScore(int scoreToAdd)
	{
		if (interfaces.IsWonderingMode)
		{
			scoreWondering += scoreToAdd;
			interfaces.SendMessage("UpdateScore", scoreWondering);
		}
		else
		{
			score += scoreToAdd;
			interfaces.SendMessage("UpdateScore", score);
		}
	}
	
	/// <summary>
	/// Setting WaitStart makes Update stop right after its first-frame block, so no end sequence or
	/// timers run after a quit.
	/// </summary>
	void OnQuit()
	{
		gameOverType = GameOverTypes.Quit;
		gameState = GameStates.WaitStart;
		gameplayTime = 0f;
	}
	
	/// <summary>
	/// Puts back every sentinel the race loop checks, so a following start begins from the
	/// WaitStart state with no game over and no end timer.
	/// </summary>
	void OnReset()
	{
		gameState = GameStates.WaitStart;
		gameOverType = GameOverTypes.None;
		SoundsManager.Instance.SendMessage("StopMusicSource");
		gameCamera.State = (int)GameCamera.States.FollowVehicle;
		startGameplayTime = -1f;
		gameplayTime = 0f;
		levelEndTimer = -1f;
		levelEndFeedbackShowed = false;
	}
	
	void Freeze()
	{
		gameState = GameStates.WaitStart;
	}	
	
	/// <summary>
	/// When assets are not ready yet, the garage broadcasts are deferred: garageWaitToStart makes
	/// Update repeat them once Start has set assetsLoaded.
	/// </summary>
	void OnGarageStarted_Managers()
	{
		if (LevelRoot.Instance != null)
		{
			LevelRoot.Instance.Initialize();
			
			Debug.Log("############### TR3_GameManager OnGarageStarted_Managers");
			
			if (assetsLoaded)
			{
				LevelRoot.Instance.gameObject.BroadcastMessage("OnGarageStarted");
				
				interfaces.ShowInterface();
				
				coreManagers.SendMessage("OnLevelStarted", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				garageWaitToStart = true;
			}
			
			soundsManager = GameObject.Find("TR3_SoundsManager").GetComponent<TR3_SoundsManager>();
		}
	}	
	
	/// <summary>
	/// Resets race state, rebuilds the track and traffic, and finds the player's chassis
	/// components. These must be set before Update calls PlayerPassedFinishLine or
	/// CkpPassedByPlayer.
	/// </summary>
	void OnLevelStarted_Managers(TR3_Interface.StartLevelMessage message)
	{		
		gameState = GameStates.WaitStart;
		gameOverType = GameOverTypes.None;
		isInInitialSequence = false;
		startGameplayTime = -1f;
		levelEndTimer = -1f;
		
		if (LevelRoot.Instance != null)
		{
			Debug.Log("GAME MAnAGER ONLEVEL STARTED goToStartPage " + message.goToStartPage+ " interfaces");
			LevelRoot.Instance.Initialize();
			RacingManager.Instance.track.Build();		
			
			TrafficManager.Instance.InitTrafficBranches();		
			
			// Expects a Player-tagged object with a child named veh_chassis_rb; the three
			// components read from it are used by the finish check, position checks and speed-trap
			// speed.
			playerRef = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").gameObject;
			playerTrackData = playerRef.GetComponent<VehicleTrackData>();
			playerVehicleRaceData = playerRef.GetComponent<VehicleRaceData>();
			vehiclePhysics = playerRef.GetComponent<VehiclePhysics>();
			
			// _startTrack and _endTrack are marker objects. OnPostInit lets each compute its
			// TrackPosition, which is copied before the marker's VehicleTrackData component (not
			// its GameObject) is destroyed.
			VehicleTrackData startTrack = GameObject.Find("_startTrack").GetComponent<VehicleTrackData>();
			startTrack.SendMessage("OnPostInit");
			startTrackPos = startTrack.TrackPosition;
			Destroy(startTrack);
			
			VehicleTrackData endTrack = GameObject.Find("_endTrack").GetComponent<VehicleTrackData>();
			endTrack.SendMessage("OnPostInit");
			endTrackPos = endTrack.TrackPosition;
			// Example: start at 120 and end at 2120 give a length of 2000.
			trackLenght = endTrackPos - startTrackPos;
			Destroy(endTrack);
			Debug.Log("************** startTrackPos "+startTrackPos+" endTrackPos "+endTrackPos+" trackLenght "+trackLenght);
			
			soundsManager = GameObject.Find("TR3_SoundsManager").GetComponent<TR3_SoundsManager>();			
			// Same three calls Update makes later through levelWaitToStart when the bundle is
			// still loading.
			if (assetsLoaded)
			{
				LevelRoot.Instance.gameObject.BroadcastMessage("OnLevelStarted");
				GameObject.FindGameObjectWithTag("SpecificGameManagers").gameObject.SendMessage("OnLevelSetupped");
				
				interfaces.ShowInterface();
			}
			else
			{
				Debug.Log("assetsLoaded NOT YET");
				levelWaitToStart = true;
			}
		}
	}
	
	void OnLevelStarted()
	{
	}
	
	/// <summary>
	/// Starts the countdown clock read by InitialSequenceUpdate: "ready" appears 3 seconds after
	/// this and "go" at 4.5 seconds.
	/// </summary>
	public void OnPlayerReachedStartPos()
	{
		startCountDownTime = TimeManager.Instance.MasterSource.TotalTime;
		interfaces.HideShowIngame(true);
	}
	
	public void OnPlayerElimination()
	{
		Debug.Log("*** OnPlayerElimination ***");
		
		// Keeps a finish recorded earlier from being overwritten; Update turns Eliminated into the
		// EndBad state on its next run.
		if (gameOverType == GameOverTypes.None)
		{
			gameOverType = GameOverTypes.Eliminated;
		}
	}	
	
	public void OnOpponentElimination(string name)
	{
		soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.ckpElim);		
		
		Debug.Log("*** OnOpponentElimination ***");
		
		// The elimination sound always plays, but the flyer is shown only while the race has not
		// ended.
		if (gameOverType == GameOverTypes.None)
		{
			interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.OpponentElimination, 
																			"{flyer_one_eliminated}", 
																				341, 115));
		}
	}
	
	public void OnVelox(VeloxData veloxData)
	{			
		Debug.Log("OnVelox");
		
		// Stores the hit time and the speed converted to km/h; Update ends the effect 0.5 seconds
		// later or as soon as the state leaves Race.
		veloxStartTime = TimeManager.Instance.MasterSource.TotalTime;
		veloxSpeed = vehiclePhysics.CurrentSpeed*VehicleUtils.ToKmh;
		
		interfaces.SendMessage("CreateGoodSpeedFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.SpeedGood, string.Empty, 606, 441));
		interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.Text, "{flyer_speed_trap_activated}", 341, 215));		
		
		soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.velox);
	}
	
	public void OnVeloxBad(VeloxData veloxData)
	{			
		Debug.Log("OnVeloxBad");
		
		interfaces.SendMessage("CreateVeloxBadFlyier");
		soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.veloxBad);
	}
	
	public void CkpPassedByPlayer()
	{
		// Being first plays the first-at-checkpoint sound and flyer in any state; any other
		// position plays the plain checkpoint sound, and only during Race.
		if (playerRef.GetComponent<VehicleRaceData>().Position == 1)
		{
			soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.ckpFirst);
			
			interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.StAtCheckPoint, 
																			"{flyer_first_at_checkpoint}", 
																				341, 215));
		}
		else
		{
			if (GameState == GameStates.Race)
			{
				soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.ckp);
			}
		}
	}
	
	/// <summary>
	/// A positive startGameplayTime is what makes Update count gameplayTime instead of running the
	/// countdown sequence.
	/// </summary>
	void StartGameplay()
	{
		startGameplayTime = TimeManager.Instance.MasterSource.TotalTime;
		gameplayTime = 0f;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
	}
	
	void InitializeSession()
	{
		gameplayTime = 0f;
		
		LevelRoot.Instance.BroadcastMessage("OnInitRace");
	}
	
	/// <summary>
	/// Captures the score to restore on Restart, then moves to Show. Update then starts the initial
	/// sequence because startGameplayTime is still -1.
	/// </summary>
	void NewSession()
	{
		scoreAtStart = Score;
		scoreWondering = 0;
		
		InitializeSession();
		
		gameCamera = GameCamera.Instance;
		Debug.Log("OTR_GameManager NewSession "+gameCamera);
		
		gameCamera.State = (int)GameCamera.States.FollowVehicle;
		
		gameState = GameStates.Show;	
	}	
	
	bool PlayerPassedFinishLine()
	{
		// True once the player's progress reaches 100% of the start-to-end distance.
		return GetPlayerTrackPerc() >= 1f;
	}
	
	/// <summary>
	/// Fraction of the track covered. With start 120 and length 2000, a player at 1120 gives (1120
	/// - 120) / 2000 = 0.5. Values can fall below 0 before the start marker or rise above 1 past
	/// the end.
	/// </summary>
	public float GetPlayerTrackPerc()
	{		
		float playerTrackPos = playerTrackData.TrackPosition;
		
		return (playerTrackPos - startTrackPos) / trackLenght;
	}
	
	void Awake()
	{
		interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<TR3_Interface>();
		
		veloxStartTime = -1f;
		
		assetsLoaded = false;
		
		levelWaitToStart = false;
		garageWaitToStart = false;
		
		coreManagers = GameObject.FindGameObjectWithTag("CoreManagers");
	}
		
	/// <summary>
	/// Runs as a coroutine; assetsLoaded becomes true only after the download has finished, whether
	/// it failed or not, which releases any deferred level or garage start.
	/// </summary>
	IEnumerator Start()
	{
		if (NorronorAPIManager.IsOnNorronor())
		{
			canProcede = false;
		}
		else
		{
			canProcede = true;
		}
		
		if (WithAssetBundles)
		{
			string url = CoreUtils.GetFullPath("game_assets/assets.unity3d");
			Debug.Log("*********** LoadFromCacheOrDownload "+url);
			WWW www = WWW.LoadFromCacheOrDownload(url, 36);
			// Polls once per frame until the request finishes instead of blocking the main thread.
			while (!www.isDone)
			{
				yield return new WaitForEndOfFrame();			
			}
			// After a download error LoadAsset serves the inspector prefabs instead of the bundle.
			if (www.error != null && www.error != "")
			{
				Debug.Log(www.error);
				WithAssetBundles = false;
			}
			assetBundle = www.assetBundle;
			www.Dispose();
			yield return new WaitForEndOfFrame();
		}
		
		assetsLoaded = true;
		
		Debug.Log("TR3_GameManagers *********** Start DONE ");
	}
	
	/// <summary>
	/// Both branches leave the new instance at (0, -100, 0) with identity rotation. In the prefab
	/// branch an id not listed in the switch returns null.
	/// </summary>
	public GameObject LoadAsset(string assetId)
	{
		if (WithAssetBundles)
		{
			GameObject goPrefab = assetBundle.Load(assetId, typeof(GameObject)) as GameObject;
			GameObject instance = Instantiate(goPrefab, new Vector3(0f, -100f, 0f), Quaternion.identity) as GameObject;
			return instance;
		}
		else
		{
			GameObject instance = null;
			switch (assetId)
			{
				case "Livery1":
				instance = Instantiate(Livery1Prefab) as GameObject;
				break;
				
				case "Livery2":
				instance = Instantiate(Livery2Prefab) as GameObject;
				break;
				
				case "Livery3":
				instance = Instantiate(Livery3Prefab) as GameObject;
				break;
				
				case "Livery4":
				instance = Instantiate(Livery4Prefab) as GameObject;
				break;
				
				case "Livery5":
				instance = Instantiate(Livery5Prefab) as GameObject;
				break;
				
				case "Livery6":
				instance = Instantiate(Livery6Prefab) as GameObject;
				break;
				
				case "ralvavan_wheel1_addon":
				instance = Instantiate(Wheel1Prefab) as GameObject;
				break;
				
				case "ralvavan_wheel2_addon":
				instance = Instantiate(Wheel2Prefab) as GameObject;
				break;
				
				case "ralvavan_spoiler_addon":
				instance = Instantiate(SpoilerPrefab) as GameObject;
				break;
				
				case "ralvavan_airscoop_addon":
				instance = Instantiate(AirscoopPrefab) as GameObject;
				break;
				
				case "ralvavan_rearwing_addon":
				instance = Instantiate(RearwingPrefab) as GameObject;
				break;
				
				case "ralvavan_neon_addon":
				instance = Instantiate(NeonPrefab) as GameObject;
				break;
				
				case "ralvavan_addlow_addon":
				instance = Instantiate(AddLowPrefab) as GameObject;
				break;
			}
			
			if (instance != null)
			{
				instance.transform.position = new Vector3(0f, -100f, 0f);
				instance.transform.rotation = Quaternion.identity;
			}
			return instance;
		}
	}	
	
	void OnApplicationQuit()
	{
		if (assetBundle != null)
		{
			// Passing false unloads the bundle's compressed data but keeps objects already loaded
			// from it.
			assetBundle.Unload(false);
		}
	}
	
	void Restart()
	{
		gameState = GameStates.WaitStart;
		gameOverType = GameOverTypes.None;
		isInInitialSequence = false;
		startGameplayTime = -1f;
		levelEndTimer = -1f;
		
		// Restores the score captured at the last NewSession before NewSession captures it again;
		// in wondering mode the next line clears what this assignment wrote.
		Score = scoreAtStart;
		scoreWondering = 0;
		NewSession();
				
		LevelRoot.Instance.BroadcastMessage("OnRestart");
	
		interfaces.InitAchiev();
		
		interfaces.State = TR3_Interface.IngamePage;
	}
	
	void Update () 
	{
		// canProcede starts false when running under the Norronor host; something outside this
		// class has to set it before Update does anything.
		if (!canProcede)
		{
			return;
		}
		
		float now = TimeManager.Instance.MasterSource.TotalTime;
		
		// While waiting for assets, Update does nothing else; the wait ends on the first frame
		// after Start sets assetsLoaded.
		if (levelWaitToStart)
		{
			if (assetsLoaded)
			{
				levelWaitToStart = false;
				
				LevelRoot.Instance.gameObject.BroadcastMessage("OnLevelStarted");
				GameObject.FindGameObjectWithTag("SpecificGameManagers").gameObject.SendMessage("OnLevelSetupped");
				
				interfaces.ShowInterface();
			}
			
			return;
		}
		
		if (garageWaitToStart)
		{
			if (assetsLoaded)
			{
				garageWaitToStart = false;
				
				LevelRoot.Instance.gameObject.BroadcastMessage("OnGarageStarted");
				
				interfaces.ShowInterface();
				
				coreManagers.SendMessage("OnLevelStarted", SendMessageOptions.DontRequireReceiver);
			}
			
			return;
		}
		
		// Runs once, on the first frame after any asset waits have cleared.
		if (firstFrame)
		{
			GameObject.FindGameObjectWithTag("Interface").SendMessage("StartInterface");
			interfaces.ShowInterface();
			
			firstFrame = false;
		}
		
		if (gameState == GameStates.WaitStart)
		{
			return;
		}
		
		// Before gameplay starts, each frame drives the countdown; after StartGameplay, it only
		// adds to gameplayTime. Both stop once a game-over type is set.
		if (gameOverType == GameOverTypes.None)
		{
			if (startGameplayTime > 0f)
			{
				gameplayTime += TimeManager.Instance.MasterSource.DeltaTime;
			}
			else
			{
				if (!isInInitialSequence)
				{
					InitialSequenceStart();
				}
				else
				{
					InitialSequenceUpdate(now);
				}
			}
		}
		
		// The finish result depends on race position at the moment the line is crossed: first
		// gives Finished, anything else FinishedBad.
		if (gameOverType == GameOverTypes.None && PlayerPassedFinishLine())
		{
			if (playerVehicleRaceData.Position == 1)
			{
				gameOverType = GameOverTypes.Finished;
			}
			else
			{
				gameOverType = GameOverTypes.FinishedBad;
			}
			fadeOutTime = BAD_END_FADE_OUT_TIME;
		}
		
		// This block runs only on the frame the game ends. It picks the end state and its fade
		// time, overriding the value set just above, then starts levelEndTimer at 0.
		if (gameState != GameStates.EndBad && gameState != GameStates.EndGood)
		{
			if (gameOverType == GameOverTypes.Eliminated)
			{
				gameState = GameStates.EndBad;
				fadeOutTime = BAD_END_FADE_OUT_TIME;
			}
			else if (gameOverType == GameOverTypes.FinishedBad)
			{
				gameState = GameStates.EndBad;
				fadeOutTime = BAD_END_FADE_OUT_TIME;
			}
			else if (gameOverType == GameOverTypes.Finished)
			{
				gameState = GameStates.EndGood;
				fadeOutTime = GOOD_END_FADE_OUT_TIME;
			}
			
			if (gameState == GameStates.EndBad || gameState == GameStates.EndGood)
			{
				levelEndTimer = 0f;
				levelEndFeedbackShowed = false;
				
				LevelRoot.Instance.gameObject.BroadcastMessage("OnLevelEnd");
				// Hands the player's car to AI control for the end of the race; InitialSequenceEnd
				// turned it off at "go".
				playerRef.SendMessage("SetAIEnabled", true);
				soundsManager.SendMessage("StopAllSources");
				soundsManager.SendMessage("StopAmbientSounds");
			}
		}
		
		if (veloxStartTime > 0f)
		{
			if (now - veloxStartTime > 0.5f || gameState != GameStates.Race)
			{
				veloxStartTime = -1f;
				LevelRoot.Instance.BroadcastMessage("OnVeloxEnded");
			}
		}
		
		// On the ending frame levelEndTimer is already 0 here, so it advances by one frame's delta
		// and the win or lose flyer and jingle appear on that same frame.
		if (levelEndTimer != -1f)
		{
			float oldLevelEndTimer = levelEndTimer;
			
			levelEndTimer += TimeManager.Instance.MasterSource.DeltaTime;
			
			if (!levelEndFeedbackShowed && levelEndTimer > 0f)
			{
				if (gameOverType == GameOverTypes.Finished)
				{
					interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.BadEnd, 
																			"{ingame_race_win}", 
																				341, 115));
					soundsManager.SendMessage("PlayPosJingle");
				}
				else if (gameOverType == GameOverTypes.Eliminated)
				{
					interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.BadEnd, 
																			"{flyer_eliminated}", 
																				341, 115));
					soundsManager.SendMessage("PlayNegJingle");																	
				}
				else if (gameOverType == GameOverTypes.FinishedBad)
				{
					interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.BadEnd, 
																			"{ingame_race_lost}", 
																				341, 115));
					soundsManager.SendMessage("PlayNegJingle");
				}
				
				levelEndFeedbackShowed = true;
			}
			
			// Comparing the old and new timer values fires each step once, on the frame the timer
			// crosses its threshold. The fade begins at ENDING_TIME - fadeOutTime and the switch
			// to offgame follows at ENDING_TIME.
			if (oldLevelEndTimer <= ENDING_TIME - fadeOutTime && levelEndTimer >= ENDING_TIME - fadeOutTime)
			{				
				interfaces.StartFadeOut(fadeOutTime);		
			}
			else if (oldLevelEndTimer <= ENDING_TIME && levelEndTimer >= ENDING_TIME)
			{
				levelEndTimer = -1f;
				
				LevelRoot.Instance.BroadcastMessage("GoToOffgame");
			}
		}
	}
	
	/// <summary>
	/// Hides the in-game interface and resets the countdown to -1, so nothing counts until
	/// OnPlayerReachedStartPos sets a start time.
	/// </summary>
	void InitialSequenceStart()
	{
		Debug.Log("InitialSequenceStart");
		
		isInInitialSequence = true;		
		
		interfaces.HideShowIngame(false);
		
		ShowTutorialPopupIfNeverSeen();
		
		startCountDownTime = -1f;
		readyShowed = false;
	}
	
	/// <summary>
	/// The tutorial popup is shown only until PlayerData records it as seen; otherwise the
	/// achievements popup is shown.
	/// </summary>
	void ShowTutorialPopupIfNeverSeen()
	{
		if (!interfaces.PlayerData.TutorialHasBeenShown)
		{
			interfaces.ShowPopup("tutorial");
			initialSequenceIsShowingTutorial = true;
			initialSequenceIsShowingTutorialTime = TimeManager.Instance.MasterSource.TotalTime;
		}
		else
		{
			interfaces.SendMessage("ShowAchievementsPopup");
		}
	}
	
	void InitialSequenceUpdate(float now)
	{
		if (!isInInitialSequence)
		{
			return;
		}
		
		// The tutorial popup closes by itself after 4 seconds, or at "go" through
		// InitialSequenceEnd, whichever comes first.
		if (initialSequenceIsShowingTutorial && now - initialSequenceIsShowingTutorialTime > 4f)
		{
			HideTutorialPopupIfVisible();
		}
		
		if (startCountDownTime > 0)
		{
			// "Go" is checked only after "ready" has shown, so the two flyers always appear on
			// different frames, even after a long frame.
			if (!readyShowed)
			{
				if (now - startCountDownTime >= 3f)
				{
					interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.ReadyGo, 
																					"{ingame_ready}", 
																						341, 115));
					soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.Ready);
					
					readyShowed = true;
					LevelRoot.Instance.BroadcastMessage("OnReady");
				}				
			}
			else
			{
				if (now - startCountDownTime >= 4.5f)
				{
					interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.ReadyGo, 
																					"{ingame_go}", 
																						341, 115));
					soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.Go);
					
					InitialSequenceEnd();
					
					StartGameplay();
					
					// Setting Race after StartGameplay also allows the speed-trap timeout and the
					// plain checkpoint sound, which both check for Race.
					gameState = TR3_GameManager.GameStates.Race;
				}
			}
		}
	}
	
	void InitialSequenceEnd()
	{
		isInInitialSequence = false;
		playerRef.SendMessage("SetAIEnabled", false);
		
		HideTutorialPopupIfVisible();
	}
	
	/// <summary>
	/// Marks the tutorial as seen only if it was actually on screen; the flag is cleared in every
	/// case, so a second call does nothing.
	/// </summary>
	void HideTutorialPopupIfVisible()
	{
		if (initialSequenceIsShowingTutorial)
		{
			interfaces.RemovePopup();
			interfaces.PlayerData.TutorialHasBeenShown = true;			
		}
		
		initialSequenceIsShowingTutorial = false;
	}
}
