/*
 * Tracks per-level racing achievements and the star total, loading each achievement's done flag
 * from PlayerPrefs into a list of per-level dictionaries indexed by the game manager's LevelId.
 * OnLevelStarted snapshots the star count and records which achievements are still open. During
 * the race, message handlers and Update mark achievements done, broadcast "AchievementCompleted"
 * or a failure message through LevelRoot, and add one star per completion. Finish-dependent checks
 * run in Update 3.75 time units after OnLevelEnd, while the BONUS challenge is followed pickup by
 * pickup along the track. A failed finish or a restart rolls the level back to its starting state
 * through ResetAchievements, and SaveAchievements writes the flags and stars back.
 */
using System.Collections.Generic;
using UnityEngine;

public class TR3_Achievements : MonoBehaviour
{
	public enum AchievementType
	{
		/// <summary>
		/// Numbering starts at 1, so the enum's zero value is not a named achievement.
		/// </summary>
		ARRIVE_FIRST = 1,
		TIME_LIMIT,
		NO_COLLISIONS,
		TURBO_FULL,
		BONUS,
		SPEEDTRAP
	}

	/// <summary>
	/// One achievement's state: whether it is done and, for TIME_LIMIT and BONUS, its target (a
	/// bound the gameplay time must stay under, or a count of bonus scores); the other types keep
	/// 0.
	/// </summary>
	public class AchievementInfo
	{
		public bool done;

		public float value;

		public AchievementInfo(bool _done, float _value = 0f)
		{
			done = _done;
			value = _value;
		}
	}

	/// <summary>
	/// A MONEY pickup paired with the track position read when the BONUS challenge was set up, so
	/// Update can compare it against the player's progress.
	/// </summary>
	public class CheckBonusData
	{
		public Bonus bonus;

		public float trackPos;

		public CheckBonusData(Bonus _bonus, float _trackPos = 0f)
		{
			bonus = _bonus;
			trackPos = _trackPos;
		}
	}

	protected TR3_GameManager gameManager;

	protected TR3_SoundsManager soundsManager;

	protected bool started;

	protected GameObject playerRef;

	/// <summary>
	/// Number of OnBonusScore calls this run; compared against the BONUS target.
	/// </summary>
	protected int bonus;

	/// <summary>
	/// Number of OnVelox calls this run; SPEEDTRAP completes once it reaches veloxLevelCount.
	/// </summary>
	protected int velox;

	/// <summary>
	/// Number of objects tagged "SpeedTrap", counted in OnInitRace.
	/// </summary>
	protected int veloxLevelCount;

	protected int stars;

	/// <summary>
	/// Star count when the level started; ResetAchievements restores stars to this value, dropping
	/// every star earned in a run that is rolled back.
	/// </summary>
	protected int prevStars;

	/// <summary>
	/// TotalTime at which OnLevelEnd fired, or -1 while no end-of-race evaluation is pending;
	/// Update sets it back to -1 so the evaluation runs once.
	/// </summary>
	protected float levelEndTime = -1f;

	protected bool racing;

	/// <summary>
	/// True while the BONUS challenge is still being followed in Update; cleared on completion, on
	/// failure, or when the pickup list is exhausted.
	/// </summary>
	protected bool bonusCheck;

	protected List<CheckBonusData> bonusesList;

	/// <summary>
	/// Index into bonusesList of the next pickup the player has neither collected nor passed.
	/// </summary>
	protected int currentBonus;

	protected int missedBonusCount;

	/// <summary>
	/// Pickups needed for BONUS, truncated from AchievementInfo.value.
	/// </summary>
	protected int achievementBonusTarget;

	/// <summary>
	/// True while the player has taken no damage during Race; it is only set true when
	/// NO_COLLISIONS is still open at the start.
	/// </summary>
	protected bool hitCheck;

	/// <summary>
	/// Element i holds level i's achievements; PlayerPrefs keys use i + 1, so LevelId 0 reads and
	/// writes "lev1_" keys.
	/// </summary>
	protected List<Dictionary<AchievementType, AchievementInfo>> achievementsList;

	protected bool achievementBonusToDo;

	protected bool achievementNoCollisionToDo;

	protected bool achievementSpeedTrapToDo;

	protected bool achievementTimeLimitToDo;

	protected bool achievementArriveFirstToDo;

	protected bool achievementTurboFullToDo;

	public int Stars
	{
		get
		{
			return stars;
		}
		set
		{
			stars = value;
		}
	}

	public int PrevStars
	{
		get
		{
			return prevStars;
		}
	}

	/// <summary>
	/// Comparison for List.Sort that orders pickups by ascending TrackPosition; every element needs
	/// a VehicleTrackData component.
	/// </summary>
	private int SortBonuses(GameObject a, GameObject b)
	{
		float trackPositionA = a.GetComponent<VehicleTrackData>().TrackPosition;
		float trackPositionB = b.GetComponent<VehicleTrackData>().TrackPosition;
		return trackPositionA.CompareTo(trackPositionB);
	}

	/// <summary>
	/// Builds ten level dictionaries, each holding ARRIVE_FIRST plus two other achievements,
	/// reading done flags from "levN_TYPE" keys where a missing key defaults to 0, meaning not
	/// done. The order of the Add calls fixes each level's index, so inserting a level shifts every
	/// later LevelId mapping.
	/// </summary>
	private void Awake()
	{
		achievementsList = new List<Dictionary<AchievementType, AchievementInfo>>();
		Dictionary<AchievementType, AchievementInfo> dictionary = new Dictionary<AchievementType, AchievementInfo>();
		dictionary.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev1_ARRIVE_FIRST", 0) == 1));
		// For TIME_LIMIT the second argument is the bound the finishing GameplayTime must stay
		// below, 105 on this level.
		dictionary.Add(AchievementType.TIME_LIMIT, new AchievementInfo(PlayerPrefs.GetInt("lev1_TIME_LIMIT", 0) == 1, 105f));
		dictionary.Add(AchievementType.SPEEDTRAP, new AchievementInfo(PlayerPrefs.GetInt("lev1_SPEEDTRAP", 0) == 1));
		achievementsList.Add(dictionary);
		Dictionary<AchievementType, AchievementInfo> dictionary2 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary2.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev2_ARRIVE_FIRST", 0) == 1));
		// For BONUS the second argument is how many bonus scores are needed, 5 on this level.
		dictionary2.Add(AchievementType.BONUS, new AchievementInfo(PlayerPrefs.GetInt("lev2_BONUS", 0) == 1, 5f));
		dictionary2.Add(AchievementType.TURBO_FULL, new AchievementInfo(PlayerPrefs.GetInt("lev2_TURBO_FULL", 0) == 1));
		achievementsList.Add(dictionary2);
		Dictionary<AchievementType, AchievementInfo> dictionary3 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary3.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev3_ARRIVE_FIRST", 0) == 1));
		dictionary3.Add(AchievementType.SPEEDTRAP, new AchievementInfo(PlayerPrefs.GetInt("lev3_SPEEDTRAP", 0) == 1));
		dictionary3.Add(AchievementType.NO_COLLISIONS, new AchievementInfo(PlayerPrefs.GetInt("lev3_NO_COLLISIONS", 0) == 1));
		achievementsList.Add(dictionary3);
		Dictionary<AchievementType, AchievementInfo> dictionary4 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary4.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev4_ARRIVE_FIRST", 0) == 1));
		dictionary4.Add(AchievementType.TIME_LIMIT, new AchievementInfo(PlayerPrefs.GetInt("lev4_TIME_LIMIT", 0) == 1, 103f));
		dictionary4.Add(AchievementType.TURBO_FULL, new AchievementInfo(PlayerPrefs.GetInt("lev4_TURBO_FULL", 0) == 1));
		achievementsList.Add(dictionary4);
		Dictionary<AchievementType, AchievementInfo> dictionary5 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary5.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev5_ARRIVE_FIRST", 0) == 1));
		dictionary5.Add(AchievementType.BONUS, new AchievementInfo(PlayerPrefs.GetInt("lev5_BONUS", 0) == 1, 7f));
		dictionary5.Add(AchievementType.SPEEDTRAP, new AchievementInfo(PlayerPrefs.GetInt("lev5_SPEEDTRAP", 0) == 1));
		achievementsList.Add(dictionary5);
		Dictionary<AchievementType, AchievementInfo> dictionary6 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary6.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev6_ARRIVE_FIRST", 0) == 1));
		dictionary6.Add(AchievementType.TURBO_FULL, new AchievementInfo(PlayerPrefs.GetInt("lev6_TURBO_FULL", 0) == 1));
		dictionary6.Add(AchievementType.NO_COLLISIONS, new AchievementInfo(PlayerPrefs.GetInt("lev6_NO_COLLISIONS", 0) == 1));
		achievementsList.Add(dictionary6);
		Dictionary<AchievementType, AchievementInfo> dictionary7 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary7.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev7_ARRIVE_FIRST", 0) == 1));
		dictionary7.Add(AchievementType.TIME_LIMIT, new AchievementInfo(PlayerPrefs.GetInt("lev7_TIME_LIMIT", 0) == 1, 109f));
		dictionary7.Add(AchievementType.BONUS, new AchievementInfo(PlayerPrefs.GetInt("lev7_BONUS", 0) == 1, 9f));
		achievementsList.Add(dictionary7);
		Dictionary<AchievementType, AchievementInfo> dictionary8 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary8.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev8_ARRIVE_FIRST", 0) == 1));
		dictionary8.Add(AchievementType.SPEEDTRAP, new AchievementInfo(PlayerPrefs.GetInt("lev8_SPEEDTRAP", 0) == 1));
		dictionary8.Add(AchievementType.TURBO_FULL, new AchievementInfo(PlayerPrefs.GetInt("lev8_TURBO_FULL", 0) == 1));
		achievementsList.Add(dictionary8);
		Dictionary<AchievementType, AchievementInfo> dictionary9 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary9.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev9_ARRIVE_FIRST", 0) == 1));
		dictionary9.Add(AchievementType.TURBO_FULL, new AchievementInfo(PlayerPrefs.GetInt("lev9_TURBO_FULL", 0) == 1));
		dictionary9.Add(AchievementType.BONUS, new AchievementInfo(PlayerPrefs.GetInt("lev9_BONUS", 0) == 1, 12f));
		achievementsList.Add(dictionary9);
		Dictionary<AchievementType, AchievementInfo> dictionary10 = new Dictionary<AchievementType, AchievementInfo>();
		dictionary10.Add(AchievementType.ARRIVE_FIRST, new AchievementInfo(PlayerPrefs.GetInt("lev10_ARRIVE_FIRST", 0) == 1));
		dictionary10.Add(AchievementType.TIME_LIMIT, new AchievementInfo(PlayerPrefs.GetInt("lev10_TIME_LIMIT", 0) == 1, 103f));
		dictionary10.Add(AchievementType.NO_COLLISIONS, new AchievementInfo(PlayerPrefs.GetInt("lev10_NO_COLLISIONS", 0) == 1));
		achievementsList.Add(dictionary10);
		stars = PlayerPrefs.GetInt("stars", 0);
	}

	/// <summary>
	/// Two jobs per frame: a one-shot evaluation of the finish-dependent achievements, then
	/// following the BONUS pickups.
	/// </summary>
	private void Update()
	{
		if (!racing)
		{
			return;
		}
		if (playerRef == null)
		{
			return;
		}
		// Waits until more than 3.75 units of TotalTime have passed since OnLevelEnd; an end at 60
		// is evaluated on the first frame past 63.75. Clearing levelEndTime first makes the block
		// run only once.
		if (levelEndTime > 0f && TimeManager.Instance.MasterSource.TotalTime - levelEndTime > 3.75f)
		{
			levelEndTime = -1f;
			Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[gameManager.LevelId];
			AchievementInfo value;
			// Each check below touches only achievements still open; a finish other than EndGood
			// reports failure instead of completing.
			if (dictionary.TryGetValue(AchievementType.ARRIVE_FIRST, out value) && !value.done)
			{
				if (gameManager.GameState == TR3_GameManager.GameStates.EndGood)
				{
					value.done = true;
					LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.ARRIVE_FIRST, SendMessageOptions.DontRequireReceiver);
					stars++;
				}
				else
				{
					LevelRoot.Instance.BroadcastMessage("OnAchievementArriveFirstFailed", SendMessageOptions.DontRequireReceiver);
				}
			}
			if (dictionary.TryGetValue(AchievementType.TIME_LIMIT, out value) && !value.done)
			{
				if (gameManager.GameState == TR3_GameManager.GameStates.EndGood)
				{
					// Strictly below the limit: with a limit of 105, a GameplayTime of 104.9
					// completes and 105 fails.
					if (value.value > gameManager.GameplayTime)
					{
						value.done = true;
						LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.TIME_LIMIT, SendMessageOptions.DontRequireReceiver);
						stars++;
					}
					else
					{
						LevelRoot.Instance.BroadcastMessage("OnAchievementTimeLimitFailed", SendMessageOptions.DontRequireReceiver);
					}
				}
				else
				{
					LevelRoot.Instance.BroadcastMessage("OnAchievementTimeLimitFailed", SendMessageOptions.DontRequireReceiver);
				}
			}
			if (dictionary.TryGetValue(AchievementType.NO_COLLISIONS, out value) && !value.done)
			{
				if (gameManager.GameState == TR3_GameManager.GameStates.EndGood)
				{
					// A clean EndGood completes; a false hitCheck sends nothing here, since
					// OnPlayerHitWithDamage broadcast the failure when it cleared the flag.
					if (hitCheck)
					{
						value.done = true;
						LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.NO_COLLISIONS, SendMessageOptions.DontRequireReceiver);
						stars++;
					}
				}
				else
				{
					LevelRoot.Instance.BroadcastMessage("OnAchievementNoCollisionFailed", SendMessageOptions.DontRequireReceiver);
				}
			}
			if (dictionary.TryGetValue(AchievementType.TURBO_FULL, out value) && !value.done)
			{
				if (gameManager.GameState == TR3_GameManager.GameStates.EndGood)
				{
					float turboValue = playerRef.GetComponent<TurboBoost>().TurboValue;
					// The turbo value is read when this delayed check runs, and it must be 100 or
					// more.
					if (turboValue >= 100.0)
					{
						value.done = true;
						LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.TURBO_FULL, SendMessageOptions.DontRequireReceiver);
						stars++;
					}
					else
					{
						LevelRoot.Instance.BroadcastMessage("OnAchievementTurboFailed", SendMessageOptions.DontRequireReceiver);
					}
				}
				else
				{
					LevelRoot.Instance.BroadcastMessage("OnAchievementTurboFailed", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		// BONUS tracking runs only while bonusCheck is set by OnLevelStarted or ResetAchievements.
		if (!bonusCheck)
		{
			return;
		}
		float trackPosition = playerRef.GetComponent<VehicleTrackData>().TrackPosition;
		// A disabled collider on the current pickup moves the pointer to the next one; past the
		// last pickup, tracking stops so the index below is not read.
		if (!bonusesList[currentBonus].bonus.gameObject.collider.enabled)
		{
			currentBonus++;
			if (currentBonus >= bonusesList.Count)
			{
				bonusCheck = false;
			}
		}
		// A pickup counts as missed once the player is more than 4 track units past it. Failure
		// fires when too few pickups remain: 8 pickups with a target of 5 fail on the 4th miss,
		// since 8 - 4 = 4 < 5.
		if (bonusCheck && bonusesList[currentBonus].trackPos + 4f < trackPosition)
		{
			missedBonusCount++;
			if (bonusesList.Count - missedBonusCount < achievementBonusTarget)
			{
				LevelRoot.Instance.BroadcastMessage("OnAchievementBonusFailed", SendMessageOptions.DontRequireReceiver);
				bonusCheck = false;
			}
			currentBonus++;
			if (currentBonus >= bonusesList.Count)
			{
				bonusCheck = false;
			}
		}
	}

	/// <summary>
	/// Returns false for a type the level does not have; a levelId outside the list's range throws
	/// from the indexer.
	/// </summary>
	public bool IsAchievementDone(int levelId, AchievementType achievementType)
	{
		Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[levelId];
		AchievementInfo value;
		if (dictionary.TryGetValue(achievementType, out value))
		{
			return value.done;
		}
		return false;
	}

	/// <summary>
	/// Returns 0 for a type the level does not have, and also for types stored without a target.
	/// </summary>
	public float GetAchievementTargetValue(int levelId, AchievementType achievementType)
	{
		Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[levelId];
		AchievementInfo value;
		if (dictionary.TryGetValue(achievementType, out value))
		{
			return value.value;
		}
		return 0f;
	}

	/// <summary>
	/// Returns the live dictionary, so changing an AchievementInfo through it changes this
	/// component's state and what SaveAchievements writes.
	/// </summary>
	public Dictionary<AchievementType, AchievementInfo> GetLevelAchievements(int levelId)
	{
		return achievementsList[levelId];
	}

	/// <summary>
	/// Writes one key per type a level has, as 1 or 0, using the same "levN_TYPE" naming Awake
	/// reads, then the star total.
	/// </summary>
	public void SaveAchievements()
	{
		AchievementInfo value;
		for (int i = 0; i < achievementsList.Count; i++)
		{
			Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[i];
			if (dictionary.TryGetValue(AchievementType.ARRIVE_FIRST, out value))
			{
				PlayerPrefs.SetInt("lev" + (i + 1) + "_ARRIVE_FIRST", (!value.done) ? 0 : 1);
			}
			if (dictionary.TryGetValue(AchievementType.BONUS, out value))
			{
				PlayerPrefs.SetInt("lev" + (i + 1) + "_BONUS", (!value.done) ? 0 : 1);
			}
			if (dictionary.TryGetValue(AchievementType.NO_COLLISIONS, out value))
			{
				PlayerPrefs.SetInt("lev" + (i + 1) + "_NO_COLLISIONS", (!value.done) ? 0 : 1);
			}
			if (dictionary.TryGetValue(AchievementType.SPEEDTRAP, out value))
			{
				PlayerPrefs.SetInt("lev" + (i + 1) + "_SPEEDTRAP", (!value.done) ? 0 : 1);
			}
			if (dictionary.TryGetValue(AchievementType.TIME_LIMIT, out value))
			{
				PlayerPrefs.SetInt("lev" + (i + 1) + "_TIME_LIMIT", (!value.done) ? 0 : 1);
			}
			if (dictionary.TryGetValue(AchievementType.TURBO_FULL, out value))
			{
				PlayerPrefs.SetInt("lev" + (i + 1) + "_TURBO_FULL", (!value.done) ? 0 : 1);
			}
		}
		PlayerPrefs.SetInt("stars", stars);
		Debug.Log("************************ SaveAchievements stars " + stars);
	}

	/// <summary>
	/// Stops Update's work, including any pending end-of-race evaluation and BONUS tracking.
	/// </summary>
	private void GoToOffgame()
	{
		racing = false;
	}

	/// <summary>
	/// Starts the delayed evaluation in Update. Any finish other than EndGood rolls the level's
	/// achievements and stars back at once, so nothing earned during a failed run is kept.
	/// </summary>
	private void OnLevelEnd()
	{
		levelEndTime = TimeManager.Instance.MasterSource.TotalTime;
		if (gameManager.GameState != TR3_GameManager.GameStates.EndGood)
		{
			ResetAchievements();
		}
	}

	private void OnLevelStarted()
	{
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
		soundsManager = GameObject.Find("TR3_SoundsManager").GetComponent<TR3_SoundsManager>();
		started = true;
		playerRef = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").gameObject;
		racing = true;
		levelEndTime = -1f;
		prevStars = stars;
		Debug.Log("TR3_Achievements OnLevelStarted");
		achievementBonusToDo = false;
		achievementNoCollisionToDo = false;
		achievementSpeedTrapToDo = false;
		achievementTimeLimitToDo = false;
		achievementArriveFirstToDo = false;
		achievementTurboFullToDo = false;
		bonusCheck = false;
		Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[gameManager.LevelId];
		AchievementInfo value;
		if (dictionary.TryGetValue(AchievementType.BONUS, out value) && !value.done)
		{
			bonusCheck = true;
			achievementBonusToDo = true;
			// The BONUS challenge walks the pickups in race order, so currentBonus can advance
			// through them one at a time.
			GameObject[] bonusObjects = GameObject.FindGameObjectsWithTag("bonuses");
			bonusesList = new List<CheckBonusData>();
			List<GameObject> moneyBonuses = new List<GameObject>();
			for (int i = 0; i < bonusObjects.Length; i++)
			{
				Bonus pickup = bonusObjects[i].GetComponent<Bonus>();
				// Only MONEY pickups count toward the challenge. OnPostInit is sent first so that
				// TrackPosition is valid before sorting.
				if (pickup.bonusType == Bonus.BonusType.MONEY)
				{
					bonusObjects[i].GetComponent<VehicleTrackData>().SendMessage("OnPostInit");
					moneyBonuses.Add(bonusObjects[i]);
				}
			}
			moneyBonuses.Sort(SortBonuses);
			for (int j = 0; j < moneyBonuses.Count; j++)
			{
				bonusesList.Add(new CheckBonusData(moneyBonuses[j].GetComponent<Bonus>(), moneyBonuses[j].GetComponent<VehicleTrackData>().TrackPosition));
			}
			missedBonusCount = 0;
			currentBonus = 0;
			// The cast truncates the stored target, so 5.0 becomes 5.
			achievementBonusTarget = (int)value.value;
			Debug.Log("**************** ACHIEVEMENT BONUS INITIALIZED **********************");
		}
		// Cleared for every level, so a level without an open NO_COLLISIONS never reports a
		// collision failure.
		hitCheck = false;
		if (dictionary.TryGetValue(AchievementType.NO_COLLISIONS, out value) && !value.done)
		{
			hitCheck = true;
			achievementNoCollisionToDo = true;
		}
		Debug.Log("############ hitCheck " + hitCheck);
		if (dictionary.TryGetValue(AchievementType.SPEEDTRAP, out value) && !value.done)
		{
			achievementSpeedTrapToDo = true;
		}
		if (dictionary.TryGetValue(AchievementType.TIME_LIMIT, out value) && !value.done)
		{
			achievementTimeLimitToDo = true;
		}
		if (dictionary.TryGetValue(AchievementType.ARRIVE_FIRST, out value) && !value.done)
		{
			achievementArriveFirstToDo = true;
		}
		if (dictionary.TryGetValue(AchievementType.TURBO_FULL, out value) && !value.done)
		{
			achievementTurboFullToDo = true;
		}
	}

	/// <summary>
	/// Resets the per-run counters. veloxLevelCount is the number of "SpeedTrap" objects present at
	/// this call, so with none, the first OnVelox completes SPEEDTRAP because 1 &gt;= 0.
	/// </summary>
	public void OnInitRace()
	{
		bonus = 0;
		velox = 0;
		veloxLevelCount = GameObject.FindGameObjectsWithTag("SpeedTrap").Length;
	}

	/// <summary>
	/// Counts each bonus score; BONUS completes when the count reaches the target, such as the 5th
	/// score on a target of 5, and this also ends pickup tracking in Update.
	/// </summary>
	private void OnBonusScore()
	{
		bonus++;
		Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[gameManager.LevelId];
		AchievementInfo value;
		if (dictionary.TryGetValue(AchievementType.BONUS, out value) && !value.done && (float)bonus >= value.value)
		{
			value.done = true;
			LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.BONUS, SendMessageOptions.DontRequireReceiver);
			Debug.Log("BONUS Achievement DONE!");
			stars++;
			bonusCheck = false;
		}
	}

	/// <summary>
	/// Completes SPEEDTRAP once every speed trap counted in OnInitRace has reported, such as on the
	/// 3rd call with 3 traps.
	/// </summary>
	private void OnVelox(TR3_GameManager.VeloxData veloxData)
	{
		velox++;
		Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[gameManager.LevelId];
		AchievementInfo value;
		if (dictionary.TryGetValue(AchievementType.SPEEDTRAP, out value) && !value.done && velox >= veloxLevelCount)
		{
			value.done = true;
			LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.SPEEDTRAP, SendMessageOptions.DontRequireReceiver);
			stars++;
		}
	}

	/// <summary>
	/// Only damage during the Race state counts; the first such hit clears hitCheck, so the failure
	/// is broadcast once.
	/// </summary>
	private void OnPlayerHitWithDamage(float damage)
	{
		if (gameManager.GameState != TR3_GameManager.GameStates.Race)
		{
			return;
		}
		if (hitCheck)
		{
			hitCheck = false;
			LevelRoot.Instance.BroadcastMessage("OnAchievementNoCollisionFailed", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Marks every achievement of the current level that is still open as done, broadcasting each
	/// one and adding a star for each, without checking any condition.
	/// </summary>
	public void GoToRewardCheatWithAchievDone()
	{
		Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[gameManager.LevelId];
		AchievementInfo value;
		if (dictionary.TryGetValue(AchievementType.BONUS, out value) && !value.done)
		{
			value.done = true;
			LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.BONUS, SendMessageOptions.DontRequireReceiver);
			stars++;
		}
		if (dictionary.TryGetValue(AchievementType.SPEEDTRAP, out value) && !value.done)
		{
			value.done = true;
			LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.SPEEDTRAP, SendMessageOptions.DontRequireReceiver);
			stars++;
		}
		if (dictionary.TryGetValue(AchievementType.ARRIVE_FIRST, out value) && !value.done)
		{
			value.done = true;
			LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.ARRIVE_FIRST, SendMessageOptions.DontRequireReceiver);
			stars++;
		}
		if (dictionary.TryGetValue(AchievementType.TIME_LIMIT, out value) && !value.done)
		{
			value.done = true;
			LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.TIME_LIMIT, SendMessageOptions.DontRequireReceiver);
			stars++;
		}
		if (dictionary.TryGetValue(AchievementType.TURBO_FULL, out value) && !value.done)
		{
			value.done = true;
			LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.TURBO_FULL, SendMessageOptions.DontRequireReceiver);
			stars++;
		}
		if (dictionary.TryGetValue(AchievementType.NO_COLLISIONS, out value) && !value.done)
		{
			value.done = true;
			LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.NO_COLLISIONS, SendMessageOptions.DontRequireReceiver);
			stars++;
		}
	}

	private void ResetAchievements()
	{
		stars = prevStars;
		Dictionary<AchievementType, AchievementInfo> dictionary = achievementsList[gameManager.LevelId];
		AchievementInfo value;
		if (dictionary.TryGetValue(AchievementType.BONUS, out value))
		{
			bonusCheck = achievementBonusToDo;
			value.done = !achievementBonusToDo;
			missedBonusCount = 0;
			currentBonus = 0;
			bonus = 0;
		}
		if (dictionary.TryGetValue(AchievementType.SPEEDTRAP, out value))
		{
			value.done = !achievementSpeedTrapToDo;
			velox = 0;
		}
		if (dictionary.TryGetValue(AchievementType.ARRIVE_FIRST, out value))
		{
			value.done = !achievementArriveFirstToDo;
		}
		if (dictionary.TryGetValue(AchievementType.TIME_LIMIT, out value))
		{
			value.done = !achievementTimeLimitToDo;
		}
		if (dictionary.TryGetValue(AchievementType.TURBO_FULL, out value))
		{
			value.done = !achievementTurboFullToDo;
		}
		if (dictionary.TryGetValue(AchievementType.NO_COLLISIONS, out value))
		{
			value.done = !achievementNoCollisionToDo;
		}
	}

	private void OnRestart()
	{
		ResetAchievements();
		OnLevelStarted();
	}
}
