/*
 * Records when this car last hit a wall, judged by collider names starting with Wall, on the
 * TimeManager master clock. It also stores an AI-enabled flag set through IsPlayerAiEnabled.
 */
using UnityEngine;

public class AiCollisionHandler : MonoBehaviour
{
    //--- Protected -------------------------------
    protected TR3_GameManager gameManager;
    protected TR3_SoundsManager soundsManager;
    
	protected DALTETEC.Racing.IVehiclePhysics vehiclePhysics;
    protected VehicleAIBase aiBase;
    protected VehicleTrackData trackData;

    protected Health healthRef;

    protected VehicleTrackData playerTrackData;
    
	protected bool _aiEnabled;

    protected bool died;

    /// <summary>
    /// These timers start at -1 to mean that no event has happened yet.
    /// </summary>
    protected float hitPlayerTimer = -1f;
    protected float lastHitPlayerTimer = -1f;

    protected float lastGenericHitTime = -1f;
    protected float lastGenericWallTime = -1f;

    protected float diedTimer = -1f;
    
	//--- Public ----------------------------------

	//--- Private ---------------------------------
	
	//--- Messages --------------------------------
	void Awake()
    {
        
    }

    void Start()
    {
        

    }

    void OnCollisionEnter(Collision collision)
    {
        // StartsWith is case-sensitive here, so a collider named wall is not counted.
        if (collision.collider.name.StartsWith("Wall"))
        {
            // Uses the TimeManager master clock so it can be compared with the other
            // TimeManager-based timers.
            lastGenericWallTime = TimeManager.Instance.MasterSource.TotalTime;
        }
    }

    void OnHitWithDamage(VehicleCollisionsManager.VehicleCollisionHit vehicleCollisionHit)
    {
        
    }
    
    private void Die()
    {
        

    }

    //--- Callbacks -------------------------------

    //--- Notifications ---------------------------
    public void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
    }
}
