/*
 * Drives an AI car up to the start line before the race. From OnLevelStarted on, Update aims the
 * AI at a point 10 units ahead on the track, at the lateral offset captured then. It sets a target
 * speed that falls as the car nears the start position. On arrival, OnStartPosReached is broadcast
 * once through the parent's hierarchy, and OnRestart rearms that.
 */
using UnityEngine;
using DALTETEC.Math;

public class AiOnStart : MonoBehaviour
{
    //--- Protected -------------------------------

    public GameObject chassisGfx;

    protected TR3_GameManager gameManager;

    protected DALTETEC.Racing.IVehiclePhysics vehiclePhysics;
    protected VehicleAIBase aiBase;
    protected VehicleTrackData trackData;

    protected bool started;
    
    public bool reached;
    protected float startTrasversal;

    protected float toStartOffset;

    protected bool firstFrame = true;
    
    //--- Public ----------------------------------

    //--- Private ---------------------------------

    //--- Messages --------------------------------
    void Awake()
    {
        vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
        if (vehiclePhysics == null)
        {
            vehiclePhysics = gameObject.GetComponent<VehiclePhysicsSimple>();
        }
        aiBase = gameObject.GetComponent<VehicleAIBase>();
        trackData = gameObject.GetComponent<VehicleTrackData>();

        started = false;
        reached = false;
        firstFrame = true;

        // This is the negative half of the chassis mesh's world-space depth, so the target sits
        // that far before StartTrackPos.
        toStartOffset = -chassisGfx.GetComponent<MeshRenderer>().bounds.size.z * 0.5f;
    }

    void Update()
    {
        if (!started)
        {
            return;
        }

        if( firstFrame )
        {
            firstFrame = false;
            // The first Update after OnLevelStarted or OnRestart only clears this flag.
            return;
        }

        float trackPosDif = gameManager.StartTrackPos + toStartOffset - trackData.TrackPosition;

        DALTETECVector3 trackPoint = new DALTETECVector3();
        DALTETECVector3 trackTangent = new DALTETECVector3();
        RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition + 10, startTrasversal, trackData.branchesMask, ref trackPoint, ref trackTangent);

        aiBase.targetPosition = (Vector3)trackPoint;
        // Speed follows the remaining distance plus 2, floored at 0 and capped at 60 scaled by
        // VehicleUtils.ToMetersPerSecs. For example, being 1 unit short gives a target of 3, and
        // overshooting by 2 or more gives 0.
        aiBase.targetSpeed = Mathf.Clamp(trackPosDif + 2f, 0f, 60f * VehicleUtils.ToMetersPerSecs);

        if (!reached && trackPosDif <= 0.05f)
        {
            reached = true;
            transform.parent.gameObject.BroadcastMessage("OnStartPosReached", gameObject);
        }
    }
    
    //--- Callbacks -------------------------------

    //--- Notifications ---------------------------

    void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        started = true;
        firstFrame = true;
        startTrasversal = trackData.Trasversal;
    }

    void OnRestart()
    {
        reached = false;
        firstFrame = true;
    }
}
