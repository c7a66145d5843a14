/*
 * Keeps a turbo gauge capped at 100 and turns it into engine nitro power. While the race runs and
 * AI is off, holding X drains the gauge, and passing close to a slower, undamaged traffic car at
 * speed adds 20. Update clears turboOn and nitro power at the start of every frame, so a boost
 * lasts only on frames where ConsumeTurbo leaves some turbo. Changes of turboOn are broadcast to
 * the vehicle as IsBoosting. Nothing runs until OnLevelStarted has looked up the game, sound and
 * interface managers.
 */
using DALTETEC.Constants;
using DALTETEC.Core;

using UnityEngine;
using System;

public class TurboBoost : MonoBehaviour {
    protected bool started = false;

    /// <summary>
    /// While set, AddTurbo adds nothing, and Update skips both the X key and the near-miss bonus.
    /// </summary>
    protected bool _aiEnabled;
    
    protected VehiclePhysics vehiclePhysics;
    protected VehicleTrackData vehicleTrackData;
    protected VehicleAISensor vehicleAISensor;
	
	public float consumeCoeff=1.0f;
	public float reloadCoeff=1.0f;
    
    protected float _turboValue;
	protected bool turboOn;
	protected float _lastTurboTime=-1.0f;

    /// <summary>
    /// Total time of the last near-miss bonus. Bonuses are at least 0.5 s apart, and the initial -1
    /// lets the first check pass.
    /// </summary>
    protected float nearTimer = -1f;
	
	protected float lastRecklessFlyierTime = -1f;
	
    private void SetAIEnabled(bool value) {
        _aiEnabled=value;
        // Turning AI on during a boost clears both the flag and the nitro power at once, not at
        // the next Update.
        if (_aiEnabled && turboOn) {
            turboOn=false;
            vehiclePhysics.EngineNitroPower = 0f;
        }
    }
    
    public bool TurboOn { get { return turboOn; } }
    
    public float TurboValue { get { return _turboValue; } set { _turboValue=value; } }
    public float LastTurboTime { get { return _lastTurboTime; } }
	
    public void AddTurbo(float value) {
        if (_aiEnabled) { return; }
        _turboValue+=value;
        if (_turboValue>100.0f) {
            _turboValue=100.0f;
        }
    }
    
    /// <summary>
    /// The gauge is clamped at zero, and boosting only happens if turbo remains. For example, 4
    /// minus 0.5 leaves 3.5 and sets nitro 0.3, while 0.3 minus 0.5 leaves 0 and no boost.
    /// </summary>
    public void ConsumeTurbo(float value, float time) {
        _turboValue-=value;
        if (_turboValue<0.0f) {
            _turboValue=0.0f;
        }
        
        if (_turboValue>0.0f) {
            vehiclePhysics.EngineNitroPower = 0.3f;
            _lastTurboTime=time;
            turboOn=true;

        }
    }
    
    private void Start() {
		vehiclePhysics=gameObject.GetComponent<VehiclePhysics>();
        vehicleAISensor = gameObject.GetComponentInChildren<VehicleAISensor>();

        vehicleTrackData = gameObject.GetComponent<VehicleTrackData>();
        
        _turboValue=0.0f;
		isUsingTurbo=false;

        lastRecklessFlyierTime= -1;
    }
    
	protected TR3_GameManager gameManager;
    protected TR3_SoundsManager soundsManager;
    protected TR3_Interface interfaces;
	private void OnLevelStarted() {
		gameManager=GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        soundsManager=GameObject.Find("TR3_SoundsManager").GetComponent<TR3_SoundsManager>();
        interfaces=GameObject.FindGameObjectWithTag("Interface").GetComponent<TR3_Interface>();
		started = true;
	}

    private void Update() {
        if (!started) { return; }
        
        turboOn = false;
        vehiclePhysics.EngineNitroPower = 0.0f;
	
        TimeSource ts=TimeManager.Instance.MasterSource;
        float t=ts.TotalTime;
        if (gameManager.GameState==TR3_GameManager.GameStates.Race && !_aiEnabled) {
            float dt=ts.DeltaTime;
            // Drain per frame is dt times consumeCoeff, so the gauge loses consumeCoeff units per
            // second. With a coefficient of 10, a full gauge lasts 10 s.
            if (Input.GetKey(KeyCode.X) && _turboValue>float.Epsilon) {
                ConsumeTurbo(dt*consumeCoeff, t);
            }
			
            
            if ((t-nearTimer) > 0.5f && vehiclePhysics.Speed > 45.0f) {
                bool isNear = false;
				float trasversal = vehicleTrackData.Trasversal;
				float speed = vehiclePhysics.Speed;
				
				// The nearest car in the mid-back region is checked first, then the back sides. A
				// near miss needs a traffic car with energy left that is more than 20 slower, lies
				// behind on the track and is less than 0.3 apart in Trasversal.
				GameObject c1 = vehicleAISensor.GetNearestNeighbour(VehicleAISensor.Region.NearBackMid);
				TrafficCar tc1 = (null == c1) ? null : c1.GetComponent<TrafficCar>();
				if (tc1 != null && tc1.GetComponent<Health>().Energy > 0.0f) {
					float carSpeed = tc1.GetComponent<VehiclePhysicsSimple>().CurrentSpeed;
					if (speed - carSpeed > 20.0f) {
						VehicleTrackData vtd = c1.GetComponent<VehicleTrackData>();
						if (vtd.TrackPosition < vehicleTrackData.TrackPosition && Math.Abs(vtd.Trasversal - trasversal) < 0.3f) {
							isNear = true;
						}
					}
				}
				if (!isNear) {
					GameObject c2 = vehicleAISensor.GetNearestNeighbour(VehicleAISensor.Region.NearBackSides);
					TrafficCar tc2 = (null == c2) ? null : c2.GetComponent<TrafficCar>();
					if (tc2 != null && tc2.GetComponent<Health>().Energy > 0.0f) {
						float carSpeed = tc2.GetComponent<VehiclePhysicsSimple>().CurrentSpeed;
						if (speed - carSpeed > 20.0f) {
							VehicleTrackData vtd = c2.GetComponent<VehicleTrackData>();
							if (vtd.TrackPosition < vehicleTrackData.TrackPosition && Math.Abs(vtd.Trasversal - trasversal) < 0.3f) {
								isNear = true;
							}
						}
					}
				}
				
				if (isNear) {
					Debug.Log("NEAR");
					
					nearTimer = t;

					AddTurbo(20);
                    soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.reckless_drive);

					// Sound and turbo come with every near miss, but the flyer appears at most
					// once every 2 s.
					if ((t - lastRecklessFlyierTime) > 2.0f) {
						interfaces.SendMessage("CreateFlyier", new TR3_Interface.FlyiersOptions(TR3_Interface.FlyiersOptions.FlyierType.Reckless, "{flyier_reckless_bonus}", 580, 525));
						lastRecklessFlyierTime = t;
					}
				}
			}

        }
        
        // IsBoosting is broadcast only when the boost state changes, not every frame.
        if (turboOn) {
            if (!isUsingTurbo) {
                isUsingTurbo=true;
                gameObject.BroadcastMessage("IsBoosting", true, SendMessageOptions.DontRequireReceiver);
            }
        } else if (isUsingTurbo) {
            isUsingTurbo=false;
            gameObject.BroadcastMessage("IsBoosting", false, SendMessageOptions.DontRequireReceiver);
        }
    }
	
	private bool isUsingTurbo;
    
    private void OnRestart() {
        _turboValue=0.0f;
        isUsingTurbo=false;
    }
    

}
