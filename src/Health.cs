/*
 * Tracks a vehicle's energy: the core ApplyDamage subtracts scaled damage, and a large enough hit
 * that drives energy below zero marks the vehicle dead. On death it sends "Die" messages and
 * disables VehicleRestore, and Update later slows the body down. The two other public damage
 * methods wrap the core one and add physics only on the hit that causes death. OnLevelStarted must
 * run before damage reaches an object with VehiclePhysics, because that path reads gameManager.
 */
using UnityEngine;
using DALTETEC.Racing;

public class Health: MonoBehaviour {
	
	
	
	/// <summary>
	/// Multiplies every incoming damage, both for the energy subtraction and for the
	/// minDamageForDead test.
	/// </summary>
	public float			energyCoeff		= 1;
	public bool				isEnabled = true;
	public float			deadForceX = 0.9f;
	public float			deadForceZ = 0.9f;
	/// <summary>
	/// Example with energyCoeff 1: energy 5 and damage 6 gives -1, and 6 &gt; 2 kills. Energy 1 and
	/// damage 1.5 gives -0.5, but 1.5 &lt; 2, so energy is set back to 1 instead.
	/// </summary>
	public float			minDamageForDead = 2;
	protected float			_energy = 100;
		
	protected Rigidbody		rb;
	protected TR3_GameManager gameManager;
		
	protected float			deadTime;
	protected bool			dead;
	
	public bool Enabled{
		get{
			return isEnabled;
		}
		set{
			isEnabled = value;
		}
	}

	public float Energy{
		get{
			return _energy;
		}
		set{
			_energy = value;
		}
	}

	public void ApplyDamageAndImpulse(float damage, Vector3 impulseDir){
		// Captured before damage so that the full-strength impulse applies only on the killing
		// hit, not on later hits to a dead vehicle.
		bool wasDead = dead;
		ApplyDamage(damage);
		// L'impulso è piu' forte se il veicolo muore.
		float impulseScale = 0.25f;
		if(dead && !wasDead){
			impulseScale = 1.0f;
		}
		// The cross product with up gives a horizontal axis perpendicular to the push, so the car
		// tips over away from the impact.
		transform.rigidbody.AddTorque(Vector3.Cross(-impulseDir, Vector3.up)*90000*impulseScale);
		transform.rigidbody.AddForce(impulseDir*damage*8000*impulseScale, ForceMode.Impulse);
		
	}
	
	// Randmomic
	public void ApplyDamage(float damage, Vector3 impactForceSum){
		bool wasDead = dead;
		ApplyDamage(damage);
		if(dead && !wasDead){
			Vector3 p = new Vector3();
			p.x = Random.Range(-deadForceX, deadForceX);
			// Any negative draw satisfies this and snaps to -deadForceX. A small positive draw
			// snaps to +deadForceX. With 0.9: -0.3 becomes -0.9, 0.2 becomes 0.9, and 0.6 stays.
			if(p.x < deadForceX*0.5f){
				p.x = deadForceX*System.Math.Sign(p.x);
			}
			p.z = Random.Range(-deadForceZ, deadForceZ);
			// An impulse of 10 × mass upward gives a vertical speed change of 10, and applying it
			// off-centre also spins the body.
			transform.rigidbody.AddForceAtPosition(Vector3.up*10*transform.rigidbody.mass, transform.TransformPoint(p), ForceMode.Impulse);
			Debug.Log("IS DEAD "+gameObject.name);
		}
	}

	public void ApplyDamage(float damage){
		// Vehicles with VehiclePhysics take no damage outside the Race state.
		if(gameObject.GetComponent<VehiclePhysics>()!=null){
			
			if(gameManager.GameState != TR3_GameManager.GameStates.Race){
				return;
			}
		}	
		
		if(isEnabled){
			_energy -= damage*energyCoeff;
			// Only a strictly negative result is tested, so landing exactly on 0 leaves the
			// vehicle alive and enabled.
			if(_energy<0){
				if(minDamageForDead<damage*energyCoeff){
					_energy = 0;
					isEnabled = false;
					dead = true;
					// Read by Update to start damping 4 seconds after death.
					deadTime = TimeManager.Instance.MasterSource.TotalTime;
					
					gameObject.SendMessage("Die", SendMessageOptions.DontRequireReceiver);
					// The object needs a parent transform here.
					if("Player" == gameObject.transform.parent.tag){
						gameObject.transform.parent.SendMessage("Die");
					}
					VehicleRestore vr = gameObject.GetComponent<VehicleRestore>();
					if(vr != null){
						vr.enabled = false;
					}
				}
				else {
					Debug.Log("NOT ENOUGHT "+damage*energyCoeff);
					_energy = 1;
				}
			}
			
			// Se è player, calcolo shake
			if(gameObject.GetComponent<VehiclePhysics>() != null){
				// Damage 200 gives 1.0 s at magnitude 4. Damage 1 gives 0.005 s with magnitude
				// raised to 0.1. The caps apply from damage 1400 (time) and 250 (magnitude).
				float shakeTime = damage*0.005f;
				if(shakeTime > 7){
					shakeTime = 7;
				}
				
				float shakeMagnitude = damage*0.02f;
				if(shakeMagnitude > 5){
					shakeMagnitude = 5;
				}
				if(shakeMagnitude < 0.1f){
					shakeMagnitude = 0.1f;
				}
				
				GameCamera.ShakeData sd = new GameCamera.ShakeData(TimeManager.Instance.MasterSource.TotalTime, shakeTime, shakeMagnitude, true);
				GameCamera.Instance.StartShake(sd);
			}
			
			
			if(gameObject.GetComponent<TrafficCar>() != null){
				Debug.Log("ApplyDamage "+damage+" _energy "+_energy+" name "+gameObject.name);
			}
		}
	}
	
	private void Resurrect(){
		// Undoes each field death changed and re-enables VehicleRestore.
		_energy = 100;
		isEnabled = true;
		dead = false;
		VehicleRestore vr = gameObject.GetComponent<VehicleRestore>();
		if(vr != null){
			vr.enabled = true;
		}
	}
	
	private void OnLevelStarted(){
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
	}
	
	private void SpecialWeaponWaveDamage(){
		ApplyDamage(100000, Vector3.zero);
	}


	// Use this for initialization
	void Start () {
		rb = GetComponent<Rigidbody>();
	}
	
	// Update is called once per frame
	void Update () {
		// From 4 s after death, each frame scales spin by 0.9 and horizontal velocity by 0.8.
		// Vertical velocity is kept, so the wreck still falls.
		if((dead) && (TimeManager.Instance.MasterSource.TotalTime - deadTime > 4)){
				rb.angularVelocity *= 0.9f;
				rb.velocity = new Vector3(rb.velocity.x * 0.8f, rb.velocity.y, rb.velocity.z* 0.8f);			
		}
	}
}
