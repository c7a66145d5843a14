/*
 * Turns the brake light object on while the car brakes and keeps it on for 0.3 s after braking
 * stops. IsBraking messages are ignored until OnInitRace or OnStartRace enables the controller.
 * Update drives the light from the last value received.
 */
using UnityEngine;

public class BrakeLightController : MonoBehaviour
{
    //--- Protected -------------------------------
    protected bool isEnabled;

    protected float lastActivateTimer;

    protected bool lightOn;
    protected bool braking;
    
	//--- Public ----------------------------------
    public GameObject lightGo;
    
	//--- Private ---------------------------------
	
	//--- Messages --------------------------------
	void Awake()
    {
        isEnabled = false;

        lightOn = false;
        braking = false;

        lastActivateTimer = -1f;
        // Starts hidden, so no light shows before the race is set up.
        lightGo.SetActiveRecursively(false);
    }

	void Update()
    {
        if (!isEnabled)
        {
            return;
        }

        float gameTime = TimeManager.Instance.MasterSource.TotalTime;

        if (braking)
        {
            if (!lightOn)
            {
                lightGo.SetActiveRecursively(true);
                lightOn = true;
            }
            // Refreshed on every braking frame, so the 0.3 s hold counts from the last braking
            // frame.
            lastActivateTimer = gameTime;
        }
        else
        {
            // If braking light is still on, you need to keep it shining during 300ms
            if (lightOn)
            {
                if (gameTime - lastActivateTimer > 0.3f)
                {
                    lastActivateTimer = -1f;
                    lightGo.SetActiveRecursively(false);
                    lightOn = false;
                }
            }
        }
    }

    //--- Callbacks -------------------------------
	//--- Notifications ---------------------------
    public void OnInitRace()
    {
        isEnabled = true;
    }
    
    public void OnStartRace()
    {
        isEnabled = true;
    }

    void IsBraking(bool value)
    {
        if (isEnabled)
        {
            // Values sent before enabling are dropped, which leaves braking false, as set in
            // Awake.
            braking = value;
        }
    }
}
