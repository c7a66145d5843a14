/*
 * Puts a car into an assisted drift once it has slid far enough sideways, and turns fast or
 * drifting cars back toward the track direction. OnInitRace records each tyre's parameter arrays.
 * StartAutoDrift applies copies with a replaced grip entry, and EndAutoDrift, which also runs on
 * restart, reapplies the recorded arrays and resets grip to 1. Update feeds lateral speed into an
 * accumulator to decide when to start. The drift ends when the slide changes side or the car has
 * hit something within the last second. Objects under msgListener hear OnStartAutoDrift and
 * OnEndAutoDrift.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;
using System;

public class AutoDriftController : MonoBehaviour
{
    //--- Protected -------------------------------
    protected TR3_GameManager gameManager;

    protected VehicleTrackData vehicleTrackData;
    protected VehiclePhysics vehiclePhysics;

    /// <summary>
    /// This is filled by OnInitRace. StartAutoDrift and EndAutoDrift index it, so they need that
    /// call to have run first.
    /// </summary>
    protected TyreSetup[] tyreSetups;
    protected bool autoDriftOn;

    protected bool initialized;
    
    /// <summary>
    /// Holds the signed sideways slide, velocity times time, built up while not drifting. Its sign
    /// also marks which side the drift is on.
    /// </summary>
    protected float slideAccumulator;
    protected float lastHitTime;

    //--- Public ----------------------------------

    public GameObject msgListener;

    public float slideAccumulatorLimit = 3.5f;

    //--- Private ---------------------------------

    //--- Messages --------------------------------
    void StartAutoDrift()
    {
        // Each new array copies a recorded array and replaces only entry 2, so the recorded ones
        // stay intact for EndAutoDrift. Tyres 0 and 1 get tyre 0's arrays with lateral grip 2800
        // and longitudinal grip 5000. Tyres 2 and 3 get tyre 2's arrays with 2400 and 3000.
        float[] lateralParams0 = new float[15];
        float[] baseTmp = tyreSetups[2].lateralParamsXml;
        lateralParams0[0] = baseTmp[0];
        lateralParams0[1] = baseTmp[1];
        lateralParams0[2] = 2400.0f; // grip
        lateralParams0[3] = baseTmp[3];
        lateralParams0[4] = baseTmp[4];
        lateralParams0[5] = baseTmp[5];
        lateralParams0[6] = baseTmp[6];
        lateralParams0[7] = baseTmp[7];
        lateralParams0[8] = baseTmp[8];
        lateralParams0[9] = baseTmp[9];
        lateralParams0[10] = baseTmp[10];
        lateralParams0[11] = baseTmp[11];
        lateralParams0[12] = baseTmp[12];
        lateralParams0[13] = baseTmp[13];
        lateralParams0[14] = baseTmp[14];

        float[] lateralParams1 = new float[15];
        baseTmp = tyreSetups[0].lateralParamsXml;
        lateralParams1[0] = baseTmp[0];
        lateralParams1[1] = baseTmp[1];
        lateralParams1[2] = 2800.0f; // grip
        lateralParams1[3] = baseTmp[3];
        lateralParams1[4] = baseTmp[4];
        lateralParams1[5] = baseTmp[5];
        lateralParams1[6] = baseTmp[6];
        lateralParams1[7] = baseTmp[7];
        lateralParams1[8] = baseTmp[8];
        lateralParams1[9] = baseTmp[9];
        lateralParams1[10] = baseTmp[10];
        lateralParams1[11] = baseTmp[11];
        lateralParams1[12] = baseTmp[12];
        lateralParams1[13] = baseTmp[13];
        lateralParams1[14] = baseTmp[14];

        float[] longitudinalParams0 = new float[18];
        baseTmp = tyreSetups[0].longitudinalParamsXml;
        longitudinalParams0[0] = baseTmp[0];
        longitudinalParams0[1] = baseTmp[1];
        longitudinalParams0[2] = 5000f; // grip
        longitudinalParams0[3] = baseTmp[3];
        longitudinalParams0[4] = baseTmp[4];
        longitudinalParams0[5] = baseTmp[5];
        longitudinalParams0[6] = baseTmp[6];
        longitudinalParams0[7] = baseTmp[7];
        longitudinalParams0[8] = baseTmp[8];
        longitudinalParams0[9] = baseTmp[9];
        longitudinalParams0[10] = baseTmp[10];
        longitudinalParams0[11] = baseTmp[11];
        longitudinalParams0[12] = baseTmp[12];

        float[] longitudinalParams1 = new float[18];
        baseTmp = tyreSetups[2].longitudinalParamsXml;
        longitudinalParams1[0] = baseTmp[0];
        longitudinalParams1[1] = baseTmp[1];
        longitudinalParams1[2] = 3000.0f; // grip
        longitudinalParams1[3] = baseTmp[3];
        longitudinalParams1[4] = baseTmp[4];
        longitudinalParams1[5] = baseTmp[5];
        longitudinalParams1[6] = baseTmp[6];
        longitudinalParams1[7] = baseTmp[7];
        longitudinalParams1[8] = baseTmp[8];
        longitudinalParams1[9] = baseTmp[9];
        longitudinalParams1[10] = baseTmp[10];
        longitudinalParams1[11] = baseTmp[11];
        longitudinalParams1[12] = baseTmp[12];

        vehiclePhysics.RefreshTyreParams(0, longitudinalParams0, lateralParams1, tyreSetups[0].alignParamsXml);
        vehiclePhysics.RefreshTyreParams(1, longitudinalParams0, lateralParams1, tyreSetups[1].alignParamsXml);
        vehiclePhysics.RefreshTyreParams(2, longitudinalParams1, lateralParams0, tyreSetups[0].alignParamsXml);
        vehiclePhysics.RefreshTyreParams(3, longitudinalParams1, lateralParams0, tyreSetups[1].alignParamsXml);
        // Set after the tyres change, so Update switches to watching for the end of the drift.
        autoDriftOn = true;

        if (msgListener != null)
        {
            // DontRequireReceiver lets the broadcast go out even when no object handles it.
            msgListener.BroadcastMessage("OnStartAutoDrift", SendMessageOptions.DontRequireReceiver);
        }
    }

    void EndAutoDrift()
    {
        vehiclePhysics.RefreshTyreParams(0, tyreSetups[0].longitudinalParamsXml, tyreSetups[0].lateralParamsXml, tyreSetups[0].alignParamsXml);
        vehiclePhysics.RefreshTyreParams(1, tyreSetups[1].longitudinalParamsXml, tyreSetups[1].lateralParamsXml, tyreSetups[1].alignParamsXml);
        vehiclePhysics.RefreshTyreParams(2, tyreSetups[2].longitudinalParamsXml, tyreSetups[2].lateralParamsXml, tyreSetups[2].alignParamsXml);
        vehiclePhysics.RefreshTyreParams(3, tyreSetups[3].longitudinalParamsXml, tyreSetups[3].lateralParamsXml, tyreSetups[3].alignParamsXml);

        // Grip is reset to 1 on every call, whether or not a drift was running.
        vehiclePhysics.Grip = 1f;

        autoDriftOn = false;
        
        if (msgListener != null)
        {
            msgListener.BroadcastMessage("OnEndAutoDrift", SendMessageOptions.DontRequireReceiver);
        }
    }

    void Awake()
    {
        vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();

        vehicleTrackData = gameObject.GetComponent<VehicleTrackData>();

        autoDriftOn = false;

        initialized = false;

        slideAccumulator = 0f;
        lastHitTime = -1f;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Any collision counts, not just walls, and Update treats the next second as a hit window.
        lastHitTime = TimeManager.Instance.MasterSource.TotalTime;
    }

	void Update()
    {
        if (!initialized)
        {
            return;
        }
        
        // This is positive when the car moves toward its own right.
        float lateralSpeed = Vector3.Dot(rigidbody.velocity, transform.right);
        // Mathf.Sign returns 1 for 0, so an empty accumulator reads as a rightward slide.
        int currentSign = (int)Mathf.Sign(lateralSpeed);

        bool hittedTimeAgo = TimeManager.Instance.MasterSource.TotalTime - lastHitTime < 1f;

        if ( !autoDriftOn )
        {
            // We check if we can start auto drift
            if(hittedTimeAgo)
            {
                slideAccumulator = 0f;
            }
            else
            {
                // A change of slide side restarts the count. Example: sliding sideways at 5 units
                // per second for 0.8 s builds 4, which passes the 3.5 limit, so the drift starts.
                if (currentSign != Mathf.Sign(slideAccumulator))
                {
                    slideAccumulator = 0f;
                }
                // Accumulates the sideways slide over time, so the limit of 3.5 is the same at
                // any frame rate.
                slideAccumulator += lateralSpeed * TimeManager.Instance.MasterSource.DeltaTime;

                if( Mathf.Abs(slideAccumulator) > slideAccumulatorLimit )
                {
                    StartAutoDrift();
                }
            }
        }
        else
        {
            // We check if we have to stop or change auto drift side

            if (currentSign != Mathf.Sign(slideAccumulator) || hittedTimeAgo)
            {
                // Once drifting, a lateral speed on the other side from the accumulated slide ends
                // the drift, and so does a hit within the last second. The accumulator restarts
                // from zero for the next slide.
                slideAccumulator = 0f;
                EndAutoDrift();
            }
        }

        // Improve direction alignment with track
        if (autoDriftOn || vehiclePhysics.Speed*VehicleUtils.ToKmh > 120f)
        {
            // The correction applies while drifting, or above 120 after VehicleUtils.ToKmh
            // scaling. It acts only on the part of the horizontal heading error beyond 45 degrees.
            float maxAngle = 45.0f;
            float strength = 400f;
            float smoothing = 0.9f;

            Vector3 carDirection = transform.rigidbody.transform.forward;
            carDirection.y = 0;
            carDirection.Normalize();

            Vector3 trackForward = (Vector3)vehicleTrackData.TokenTangent;
            trackForward.y = 0;
            trackForward.Normalize();

            float angle = Vector3.Angle(carDirection, trackForward);

            Vector3 carUp = transform.rigidbody.transform.up;

            if (Vector3.Cross(carDirection, trackForward).y < 0)
            {
                // The vertical sign of the cross product tells which side of the heading the track
                // direction lies on. Flipping the axis reverses the turn to match.
                carUp = -carUp;
            }

            // Example: a 55 degree error gives a torque of (55-45)*400 = 4000 along the axis,
            // doubled if the frame spans two physics steps. At 60 frames per second the damping
            // removes about 4 percent of the spin about that axis each frame, since 0.1 to the
            // power 1/60 is about 0.962.
            if (angle > maxAngle && carUp.magnitude > 0f)
            {
                // This runs once a frame, so the torque is scaled to the physics steps the frame
                // covers.
                rigidbody.AddTorque((angle - maxAngle) * strength * (Time.deltaTime / Time.fixedDeltaTime) * carUp);
                // Damps angular velocity about that axis by 1-(1-0.9)^dt per frame.
                rigidbody.AddTorque(-Vector3.Dot(rigidbody.angularVelocity, carUp) * (1f-DALTETECMath.Pow(1f-smoothing, Time.deltaTime)) * carUp, ForceMode.VelocityChange);
            }
        }
    }

    //--- Callbacks -------------------------------
    public class TyreSetup
    {
        /// <summary>
        /// Holds one tyre's parameter arrays as read in OnInitRace. These are used both to build
        /// the drift arrays and to restore the tyre.
        /// </summary>
        public float[] longitudinalParamsXml;
        public float[] lateralParamsXml;
        public float[] alignParamsXml;
        public TyreSetup(DALTETEC.Racing.Tyre tyre)
        {
            longitudinalParamsXml = tyre.longitudinalParams;
            lateralParamsXml = tyre.lateralParams;
            alignParamsXml = tyre.alignParams;
        }
    }

    //--- Notifications ---------------------------
    void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
    }

    public void OnInitRace()
    {
        initialized = true;

        // A restart comes here first: a running drift gives the tyres back before they are saved.
        if (autoDriftOn)
        {
            EndAutoDrift();
        }

        // Save parameters
        tyreSetups = new TyreSetup[4];
        // Exactly four tyres are read, and indices 0 to 3 match those passed to RefreshTyreParams.
        tyreSetups[0] = new TyreSetup(vehiclePhysics.Tyres[0]);
        tyreSetups[1] = new TyreSetup(vehiclePhysics.Tyres[1]);
        tyreSetups[2] = new TyreSetup(vehiclePhysics.Tyres[2]);
        tyreSetups[3] = new TyreSetup(vehiclePhysics.Tyres[3]);
    }

    public void OnStartPosReached(GameObject go)
    {

    }

    public void OnElimination()
    {

    }

    void OnRestart()
    {
        // EndAutoDrift runs even when no drift is active, reapplying the saved parameters and grip
        // 1.
        slideAccumulator = 0f;
        EndAutoDrift();
    }
}
