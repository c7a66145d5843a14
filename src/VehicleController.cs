/*
 * Switches one vehicle between AI and keyboard control across the race, driven by the messages
 * OnLevelStarted, OnInitRace, OnStartPosReached, OnStartRace, OnElimination and OnRestart. Awake
 * decides whether the vehicle is an opponent or the human player and caches its components. Update
 * waits for VehiclePhysics to initialize and records the original final drive. After that, for
 * opponents in a race, Update checks whether they have passed the game manager's end track
 * position. Boosts scale the active differential's final drive from the recorded value. Restarts
 * run a coroutine that pins the body to its start pose over several frames.
 */
using System.Collections;
using UnityEngine;

public class VehicleController : MonoBehaviour
{
    #region Member Variables

    /// <summary>
    /// Found by tag in OnLevelStarted and read by Update's win check once raceStarted is true, so
    /// it must be set before OnStartRace.
    /// </summary>
    protected TR3_GameManager               gameManager;

    /// <summary>
    /// Rigidbody position captured in Awake; every restart returns the vehicle here.
    /// </summary>
    protected Vector3                       startPos;

    protected VehiclePhysics                vehiclePhysics;

    protected VehicleAIBase                         aiBase;
    protected VehicleTrackData                      vehicleTrackData;
    protected HighRoadVehicleAi                     aiRace;
    protected AiOnStart                             aiStart;

    protected PlayerKeyboardInputs          playerKeyboardInputs;

    /// <summary>
    /// True when this object lacks PlayerKeyboardInputs or VehiclePhysics; opponents race on AI,
    /// the player on the keyboard.
    /// </summary>
    protected bool                          isOpponent;
    protected bool                          isEliminated = false;
    protected bool                          raceInitialized;
    protected bool                          raceStarted;
    /// <summary>
    /// Set once an opponent passes the end track position, which stops the win check from
    /// broadcasting again.
    /// </summary>
    protected bool                          won;

    /// <summary>
    /// For opponents, the object tagged Player, which receives OnElimination when this opponent
    /// wins; null for the player.
    /// </summary>
    protected GameObject                    humanPlayerGo;

    protected SBS.Racing.Differential[]     differentials;
    /// <summary>
    /// Final drive read from the active differential at initialization; IsBoosting scales from it
    /// and restores it.
    /// </summary>
    protected float                         finalDriveOrig;

    protected bool                          initialized;

    #endregion

    #region get/set methods

    /// <summary>
    /// Picks the differential by traction: index 0 for front, 1 for rear, 2 for all-wheel drive,
    /// and any other traction value returns 1. It reads differentials, which Update fills only once
    /// VehiclePhysics reports Initialized.
    /// </summary>
    public float GetFinalDrive()
    {
        float finalDrive = 1f;
        switch(vehiclePhysics.Traction)
        {
        case VehicleUtils.Traction.FrontWheelDrive:
            finalDrive = differentials[0].FinalDrive;
            break;
        case VehicleUtils.Traction.RearWheelDrive:
            finalDrive = differentials[1].FinalDrive;
            break;
        case VehicleUtils.Traction.AllWheelDrive:
            finalDrive = differentials[2].FinalDrive;
            break;
        }
        return finalDrive;
    }

    /// <summary>
    /// Writes to the same index GetFinalDrive reads, so GetFinalDrive returns the value set here
    /// next; other traction values change nothing.
    /// </summary>
    private void SetFinalDrive(float finalDrive)
    {
        switch(vehiclePhysics.Traction)
        {
        case VehicleUtils.Traction.FrontWheelDrive:
            differentials[0].FinalDrive = finalDrive;
            break;
        case VehicleUtils.Traction.RearWheelDrive:
            differentials[1].FinalDrive = finalDrive;
            break;
        case VehicleUtils.Traction.AllWheelDrive:
            differentials[2].FinalDrive = finalDrive;
            break;
        }
    }

    public bool IsEliminated
    {
        get { return isEliminated; }
    }

    #endregion

    #region Unity events

    private void Awake()
    {
        humanPlayerGo             = null;
        isOpponent                = false;
        vehiclePhysics            = gameObject.GetComponent<VehiclePhysics>();
        vehicleTrackData          = gameObject.GetComponent<VehicleTrackData>();
	    playerKeyboardInputs      = gameObject.GetComponent<PlayerKeyboardInputs>();
        // A missing keyboard input or physics component marks an opponent, which then looks up the
        // human player so that a win can eliminate it.
        if(null == playerKeyboardInputs || null == vehiclePhysics)
        {
            isOpponent            = true;
            humanPlayerGo         = GameObject.FindGameObjectWithTag("Player");
        }
        else
        {
    	    playerKeyboardInputs  = gameObject.GetComponent<PlayerKeyboardInputs>();
            // Keyboard control stays off until OnStartPosReached hands it over.
            playerKeyboardInputs.enabled = false;
            humanPlayerGo         = null;
        }
	    aiBase                    = gameObject.GetComponent<VehicleAIBase>();
    	aiStart                   = gameObject.GetComponent<AiOnStart>();
	    aiRace                    = gameObject.GetComponent<HighRoadVehicleAi>();
        isEliminated              = false;
        raceInitialized           = false;
        raceStarted               = false;
        initialized               = false;
        won                       = false;
	    // The spawn point that ResetingToStart returns to.
	    startPos                  = transform.rigidbody.position;
    }

    private void Update()
    {
        // Initialization waits until VehiclePhysics has built its differentials, and until then
        // Update does nothing else.
        if(! initialized)
        {
            if(vehiclePhysics.Initialized)
            {
                finalDriveOrig = 1f;
                differentials = vehiclePhysics.Differentials;
                // Captured once, before any boost, so later boosts scale the unmodified value.
                finalDriveOrig = GetFinalDrive();
                initialized = true;
            }
            return;
        }

    	if(raceStarted)
        {
            // Only opponents still racing check for a win; the player's own progress is not
            // compared here.
            if(isOpponent && TR3_GameManager.GameStates.Race == gameManager.GameState && !isEliminated && ! won)
            {
                // chec if won
                if(vehicleTrackData.TrackPosition > gameManager.EndTrackPos )
                {
                    // won is set before broadcasting so later frames skip the check; the human
                    // player is then told it is eliminated.
                    won = true;
                    humanPlayerGo.BroadcastMessage("OnElimination");
                }
            }
        }
    }

    #endregion

    #region Messaging

    /// <summary>
    /// Looks up the game manager that Update's win check needs and clears won for the new level.
    /// </summary>
    private void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        won = false;
    }

    /// <summary>
    /// Only opponents are slowed. A boost sets an opponent's final drive to 95% of the original, so
    /// 4.0 becomes 3.8. For the player, and whenever a boost ends, the original value is restored.
    /// </summary>
    public void IsBoosting(bool value)
    {
        if(value)
        {
            if(isOpponent)
            {
                SetFinalDrive( finalDriveOrig * 0.95f );
            }
            else
            {
                SetFinalDrive( finalDriveOrig );
            }
        }
        else
        {
            SetFinalDrive( finalDriveOrig );
        }
    }

    /// <summary>
    /// Puts the vehicle under the base AI and the start AI with race AI off. It marks the race
    /// initialized, so SetAIEnabled starts responding. All three AI components must be on this
    /// object.
    /// </summary>
    public void OnInitRace()
    {
        aiBase.enabled             = true;
        aiRace.enabled         = false;
        aiStart.enabled            = true;
        if(!isOpponent)
            playerKeyboardInputs.enabled = false;
        raceInitialized = true;
    }

    public void OnStartPosReached(GameObject go)
    {
        Debug.Log("OnStartPosReached " + go.transform.parent.name);
        // Freezing X and Z position and Y rotation holds the vehicle on its grid spot until
        // OnStartRace clears all constraints.
        rigidbody.constraints = 
            RigidbodyConstraints.FreezePositionZ |
            RigidbodyConstraints.FreezePositionX |
            RigidbodyConstraints.FreezeRotationY;
        aiStart.enabled            = false;
        vehiclePhysics.AutoShiftEnabled = false;
        vehiclePhysics.StopRearing();
        // Zero RPM, autoshift off and gear 0 leave nothing driving the car while it waits.
        vehiclePhysics.Engine.SetRPM(0f);
        vehiclePhysics.GearBox.ChangeGear(0);
        if(isOpponent)
        {
            // A stuck timeout of 200 applies while the opponent waits on the grid; OnStartRace
            // lowers it to 2.
            aiBase.timeToStartStuck = 200f;
        }
        else
        {
            // The player takes over from the base AI here at the grid, not at race start.
            playerKeyboardInputs.enabled = true;
            aiBase.enabled = false;
        }
    }

    /// <summary>
    /// Releases the grid hold. Opponents switch from start AI to race AI with a speed limit of 200
    /// scaled by VehicleUtils.ToMetersPerSecs and a stuck timeout of 2. Setting raceStarted enables
    /// Update's win check.
    /// </summary>
    public void OnStartRace()
    {
        rigidbody.constraints = RigidbodyConstraints.None;
        aiBase.ResetStuck();
        aiStart.enabled = false;
        vehiclePhysics.AutoShiftEnabled = true;

    	if(isOpponent)
        {
	        aiRace.enabled = true;
            aiRace.limitSpeed  = VehicleUtils.ToMetersPerSecs * 200f;
            aiBase.ResetStuck();
            aiBase.timeToStartStuck = 2f;
        }

        raceStarted = true;
    }

    public void OnElimination()
    {
        // Repeat calls are ignored. For an opponent, LevelRoot hears OnOpponentElimination with
        // the parent object's name.
        if(isEliminated)
            return;
        Debug.Log("VEHICLECONTROLLER OnElimination " + gameObject.name);
        if(isOpponent)
    	    LevelRoot.Instance.BroadcastMessage("OnOpponentElimination", gameObject.transform.parent.name);

    	// Set before SetAIEnabled is sent, so that handler sees the elimination and holds the AI
    	// at speed 0.
    	isEliminated = true;

    	if(!isOpponent)
        {
            // player eliminat - override ai control o control manual
            gameObject.SendMessage("SetAIEnabled", true);
        }
	    // A zero speed limit leaves an eliminated vehicle under AI but held still, whether it is
	    // the player or an opponent.
	    aiRace.limitSpeed  = 0f;
        aiBase.ResetStuck();
    }

    /// <summary>
    /// Ignored before OnInitRace and for opponents. Enabling hands the player's car to race and
    /// base AI at 90 scaled by VehicleUtils.ToMetersPerSecs, or at 0 once eliminated, with the
    /// keyboard off. Disabling gives the keyboard back.
    /// </summary>
    public void SetAIEnabled(bool flag)
    {
        if(!raceInitialized)
            return;
        if(!isOpponent)
        {
            if(flag)
            {
                // just for tracking
        	    aiRace.enabled     = true;
        	    aiRace.limitSpeed  = VehicleUtils.ToMetersPerSecs * 90f;
                if(isEliminated)
            	    aiRace.limitSpeed = 0f;

	            aiBase.enabled     = true;
                aiBase.ResetStuck();
                // The same 200 timeout used on the grid applies while AI drives the player's car.
                aiBase.timeToStartStuck = 200f;

                playerKeyboardInputs.enabled = false;
            }
            else
            {
	            aiRace.enabled     = false;
	            aiBase.enabled     = false;
                playerKeyboardInputs.enabled = true;
            }
        }
    }

    /// <summary>
    /// ResetToStart starts the coroutine, which applies its first pose reset at once. Children of
    /// the parent then get Resurrect, where a missing receiver is allowed. The track data is
    /// re-initialized, and OnInitRace puts the start AI back in charge.
    /// </summary>
    private void OnRestart()
    {
        isEliminated = false;
        won = false;
        ResetToStart();
        transform.parent.BroadcastMessage("Resurrect", SendMessageOptions.DontRequireReceiver);
        vehicleTrackData.SendMessage("OnPostInit");
        OnInitRace();
    }

    #endregion

    private void ResetToStart()
    {
        StartCoroutine(ResetingToStart());
    }

    /// <summary>
    /// Pose and velocity are set three times: at once, after one end-of-frame wait, and after the
    /// next. The collider stays disabled over that span, and the wheel, input and stuck resets
    /// happen between the first two.
    /// </summary>
    private IEnumerator ResetingToStart()
    {
        Debug.Log ("ResetingToStart");
        transform.position = startPos;
        transform.rotation = new Quaternion();
        transform.rigidbody.velocity = Vector3.zero;
        transform.rigidbody.angularVelocity = Vector3.zero;

        yield return new WaitForEndOfFrame();

        rigidbody.collider.enabled = false;

        // Enable rotations again
        rigidbody.constraints = RigidbodyConstraints.None;

        vehiclePhysics.AutoShiftEnabled = true;

        // Gear 1 here, not the gear 0 chosen at the grid, with autoshift back on.
        vehiclePhysics.GearBox.ChangeGear(1);
        vehiclePhysics.resetWheels();
        vehiclePhysics.ResetInputs();

        aiBase.ResetStuck();

        transform.position = startPos;
        transform.rotation = new Quaternion();
        transform.rigidbody.velocity = Vector3.zero;
        transform.rigidbody.angularVelocity = Vector3.zero;

        yield return new WaitForEndOfFrame();

        transform.position = startPos;
        transform.rotation = new Quaternion();
        transform.rigidbody.velocity = Vector3.zero;
        transform.rigidbody.angularVelocity = Vector3.zero;

        // The collider comes back only after the final pose reset, so no collision can act on the
        // car before it settles at startPos.
        rigidbody.collider.enabled = true;
    }
}
