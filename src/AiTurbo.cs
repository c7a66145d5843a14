/*
 * Fires an AI car's nitro during a race. OnStartRace enables it and delays the first boost. Update
 * then starts a boost when the player is more than 5 units ahead or 25 s have passed since the
 * last one, but never within 10 s of it, and only in the Race state. A boost sets nitro power to
 * 0.5. It ends at its timer, when the state leaves Race, on elimination or when IsBraking is
 * called.
 */
using UnityEngine;
using DALTETEC.Math;

public class AiTurbo : MonoBehaviour
{
    //--- Protected -------------------------------
    protected TR3_GameManager gameManager;

    protected bool isEnabled;

    protected bool boosting;

    protected VehicleTrackData vehicleTrackData;
    protected VehicleTrackData humanTrackData;
    protected VehiclePhysics vehiclePhysics;

    protected float lastTurboUseTime = -1f;
    protected float turboEndTime = -1f;

    //--- Public ----------------------------------

    //--- Private ---------------------------------

    //--- Messages --------------------------------
    void Awake()
    {
        isEnabled = false;

        boosting = false;

        lastTurboUseTime = -1f;
        turboEndTime = -1f;

        GameObject humanGo = GameObject.FindGameObjectWithTag("Player");

        humanTrackData = humanGo.GetComponentInChildren<VehicleTrackData>();
        vehicleTrackData = GetComponent<VehicleTrackData>();
        vehiclePhysics = GetComponent<VehiclePhysics>();
    }

    void StartBoost(float time)
    {
        boosting = true;

        // The integer Random.Range excludes its upper bound, so a boost lasts 2, 3 or 4 s.
        turboEndTime = time + 1f + UnityEngine.Random.Range(1, 4);

        vehiclePhysics.EngineNitroPower = 0.5f;
    }

    void EndBoost(float time)
    {
        boosting = false;

        // The cooldowns checked in Update count from this moment.
        lastTurboUseTime = time;

        vehiclePhysics.EngineNitroPower = 0f;
    }

    void Update()
    {
        if (!isEnabled)
        {
            return;
        }

        float gameTime = TimeManager.Instance.MasterSource.TotalTime;

        if (boosting)
        {
            if (gameTime >= turboEndTime || gameManager.GameState != TR3_GameManager.GameStates.Race)
            {
                EndBoost(gameTime);
            }
        }
        else if (gameTime - lastTurboUseTime > 10f && gameManager.GameState == TR3_GameManager.GameStates.Race)
        {
            bool startBoost = false;

            // This is positive when the human player is ahead of this car.
            float trackPosDif = humanTrackData.TrackPosition - vehicleTrackData.TrackPosition;
            if (trackPosDif > 5.0f)
            {
                startBoost = true;
            }
            if (gameTime - lastTurboUseTime > 25f)
            {
                startBoost = true;
            }

            if (startBoost)
            {
                StartBoost(gameTime);
            }
        }
    }

    //--- Callbacks -------------------------------


    //--- Notifications ---------------------------

    void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
    }

    public void OnInitRace()
    {
        isEnabled = false;
        boosting = false;
        vehiclePhysics.EngineNitroPower = 0;
    }

    public void OnStartRace()
    {
        isEnabled = true;

        boosting = false;
        // Placing the last-use time 1 to 14 whole seconds in the future makes the first boost
        // possible 11 to 24 s after the start.
        lastTurboUseTime = TimeManager.Instance.MasterSource.TotalTime + UnityEngine.Random.Range(1, 15);
    }

    public void OnElimination()
    {
        isEnabled = false;
        if (boosting)
        {
            EndBoost(TimeManager.Instance.MasterSource.TotalTime);
        }
        boosting = false;
    }

    public void IsBraking()
    {
        if (boosting)
        {
            EndBoost(TimeManager.Instance.MasterSource.TotalTime);
        }
    }
}
