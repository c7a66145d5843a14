/*
 * Checks speed at a fixed point on the track. The first time the human player's car enters this
 * trigger during a race, it compares the car's speed with legalSpeedKmh. It then broadcasts
 * OnVelox or OnVeloxBad to LevelRoot with VeloxData holding the car, the trigger, its track
 * position and two camera points. It stays inert until OnLevelStarted and rearms only on
 * OnRestart.
 */
using UnityEngine;

public class VeloxTrigger : MonoBehaviour 
{ 
    public int legalSpeedKmh;
    public GameObject camGoRight;
    public GameObject camGoLeft;

    protected bool started;
    protected bool isActive;
    protected bool _aiEnabled;

    public float trackPos;
    
    protected TR3_GameManager gameManager;
    protected GameCamera gameCamera;

    private void OnLevelStarted()
    {
        // Uses a VehicleTrackData on this object to work out its own track position once, then
        // removes that component; triggers are honored only after this runs.
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        gameCamera = GameCamera.Instance;
        VehicleTrackData trackData = GetComponent<VehicleTrackData>();
        trackData.SendMessage("OnPostInit");
        trackPos = trackData.TrackPosition;
        Destroy(trackData);
        started = true;
        isActive = true;
    }

    public void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
    }
    
    private void Awake()
    {
        started = false;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if(! isActive)
            return;

        // Skipped while the player's car is AI-driven, as reported through IsPlayerAiEnabled.
        if(_aiEnabled)
            return;

        if(gameManager.GameState != TR3_GameManager.GameStates.Race)
            return;

        PlayerKeyboardInputs pki = collider.gameObject.GetComponent<PlayerKeyboardInputs>();
        // Only a collider carrying PlayerKeyboardInputs, which is the human player's car, is
        // checked.
        if(pki == null)
            return;

        VehiclePhysics vehiclePhysics = collider.gameObject.GetComponent<VehiclePhysics>();
        Debug.Log("VeloxTrigger " + vehiclePhysics.Speed * VehicleUtils.ToKmh + " > " + legalSpeedKmh + "?");
        TR3_GameManager.VeloxData veloxData = new TR3_GameManager.VeloxData();
        veloxData.vehicle = collider.gameObject;
        veloxData.veloxGo = gameObject;
        veloxData.veloxTrackPos = trackPos;
        veloxData.veloxPosRight = camGoRight.transform.position;
        veloxData.veloxPosLeft = camGoLeft.transform.position;

	    // The test is strictly greater: with legalSpeedKmh at 90, a car at exactly 90 km/h gets
	    // OnVeloxBad.
	    if(vehiclePhysics.Speed * VehicleUtils.ToKmh > legalSpeedKmh)
        {
            LevelRoot.Instance.BroadcastMessage("OnVelox", veloxData, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            LevelRoot.Instance.BroadcastMessage("OnVeloxBad", veloxData, SendMessageOptions.DontRequireReceiver);
        }
        isActive = false;
    }

    private void OnRestart()
    {
        isActive = true;
    }

}
