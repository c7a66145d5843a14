/*
 * Revs an AI car's engine while it waits on the start line. OnStartPosReached enables it, and
 * OnInitRace or OnStartRace disable it. Update holds full throttle until 8000 RPM, then cuts it
 * for a random pause before revving again.
 */
using UnityEngine;

public class AiGasWaitForStart : MonoBehaviour
{
    //--- Protected -------------------------------
	protected bool isEnabled;
    protected VehiclePhysics vehiclePhysics;

    protected float lastchangeGearOnStartlineTimer = -1f;
    
	//--- Public ----------------------------------

	//--- Private ---------------------------------
	
	//--- Messages --------------------------------
	void Awake()
    {
        isEnabled = false;
        vehiclePhysics = GetComponent<VehiclePhysics>();
        
        lastchangeGearOnStartlineTimer = -1f;
    }

	void Update()
    {
        if(!isEnabled)
        {
            return;
        }

        float gameTime = TimeManager.Instance.MasterSource.TotalTime;

        float rpm = vehiclePhysics.Engine.RPM;
        float rpmThreshold = 8000.0f;

        VehicleInputs vehicleInputs = gameObject.GetComponent<VehicleInputs>();
        // Throttle is cleared every frame, so it is on only in frames that pass both checks below.
        vehicleInputs.Throttle = 0f;
        
        if(gameTime - lastchangeGearOnStartlineTimer > 1f)
        {
            if (rpm < rpmThreshold)
            { 
                vehicleInputs.Throttle = 1f;
            }
            else
            {
                // We need to change gear
                lastchangeGearOnStartlineTimer = gameTime + Random.Range(-1.5f, 1.5f);
            }
        }
    }

    //--- Callbacks -------------------------------

    //--- Notifications ---------------------------

    public void OnInitRace()
    {
        isEnabled = false;
    }
    
    public void OnStartPosReached()
    {
        isEnabled = true;
    }

    public void OnStartRace()
    {
        isEnabled = false;
    }
}
