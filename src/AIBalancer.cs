/*
 * Scales an AI car's speed limit against the human player's track progress. A car far ahead is
 * pulled toward minSkill and a car behind toward maxSkill, both as multiples of a per-level
 * reference speed. Update does nothing until OnStartRace and stops after OnElimination. OnInitRace
 * and OnRestart put it back to waiting. While the player boosts, the limit is held at the plain
 * reference speed.
 */
using UnityEngine;

public class AIBalancer : MonoBehaviour
{
	//--- Protected -------------------------------
	protected bool started;

    protected TR3_GameManager gameManager;

    protected VehicleRaceData humanVehicleRaceData;
    protected VehicleRaceData vehicleRaceData;

    protected HighRoadVehicleAi highRoadVehicleAi;
    protected VehiclePhysics vehiclePhysics;

    protected bool isPlayerBoosting = false;
    protected bool eliminated;

    protected float speedRef;
    
	//--- Public ----------------------------------
    public float minSkill = 1.0f;
    public float maxSkill = 1.0f;

    public float minSkillDistance = 150;
    /// <summary>
    /// The ramp distances pair this way: minSkill reaches full effect 150 units ahead of the
    /// player's margin, and maxSkill reaches it 25 units behind.
    /// </summary>
    public float maxSkillDistance = 25;

	//--- Private ---------------------------------

	//--- Messages --------------------------------
    void Awake()
    {
		GameObject playerGo = GameObject.FindGameObjectWithTag("Player");
        humanVehicleRaceData = playerGo.GetComponentInChildren<VehicleRaceData>();
        vehicleRaceData = GetComponent<VehicleRaceData>();
        vehicleRaceData.enabled = false;

        highRoadVehicleAi = GetComponent<HighRoadVehicleAi>();
        vehiclePhysics = GetComponent<VehiclePhysics>();

        started = false;
        eliminated = false;
        isPlayerBoosting = false;

        InitSpeedRef();
    }

    /// <summary>
    /// Picks the reference speed by scene name: 175 by default, 180 for level_5 to level_7 and 188
    /// for level_8 to level_10, each scaled by VehicleUtils.ToMetersPerSecs.
    /// </summary>
    void InitSpeedRef()
    {
        speedRef = 175 * VehicleUtils.ToMetersPerSecs;
        if (Application.loadedLevelName.Equals("level_5") || Application.loadedLevelName.Equals("level_6") || Application.loadedLevelName.Equals("level_7"))
        {
            speedRef = 180 * VehicleUtils.ToMetersPerSecs;
        }
        else if (Application.loadedLevelName.Equals("level_8") || Application.loadedLevelName.Equals("level_9") || Application.loadedLevelName.Equals("level_10"))
        {
            speedRef = 188 * VehicleUtils.ToMetersPerSecs;
        }
    }

    void Update()
    {
        if (!started)
        {
            return;
        }

        if (eliminated)
        {
            return;
        }

        // This is positive when the car is more than 15 units ahead of the player. Example: with
        // minSkill 0.8, a car 90 ahead gives distanceDif 75, and Clamp01(75/150) is 0.5, so the
        // limit is speedRef times 0.9. From 165 ahead onward the factor stays at 0.8.
        float distanceDif = vehicleRaceData.RaceTrackPosition - (humanVehicleRaceData.RaceTrackPosition + 15.0f);
        if (distanceDif > 0)
        {
            highRoadVehicleAi.limitSpeed = speedRef * (1.0f + (minSkill - 1.0f) * Mathf.Clamp01(distanceDif / minSkillDistance));
        }
        else
        {
            highRoadVehicleAi.limitSpeed = speedRef * (1.0f + (maxSkill - 1.0f) * Mathf.Clamp01((-distanceDif / maxSkillDistance)));
        }

        // Applied last, so a player boost overrides either ramp.
        if (isPlayerBoosting)
        {
            highRoadVehicleAi.limitSpeed = speedRef;
        }
    }

    //--- Callbacks -------------------------------
	//--- Notifications ---------------------------
    
    void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        vehicleRaceData.enabled = true;
    }

    public void OnStartRace()
    {
        started = true;
    }

    public void OnInitRace()
    {
        started = false;
    }

    void IsPlayerBoosting(bool value)
    {
        isPlayerBoosting = value;
    }
    
    void OnElimination()
    {
        eliminated = true;
    }

    void OnRestart()
    {
        started = false;
        eliminated = false;
        vehicleRaceData.enabled = true;

        InitSpeedRef();
    }
}
