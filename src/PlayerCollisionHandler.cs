/*
 * Handles the player's vehicle collisions. Oncoming traffic pushes the player back and scales the
 * hit. Damage goes to Health, repeated wall hits are throttled, debris is spawned, and the
 * collision is re-sent as "OnCollision". Die, sent on death, notifies the game managers, throws
 * the car upward and attaches an explosion. FixedUpdate records the last velocity, which PrevVel
 * exposes.
 */
using UnityEngine;

public class PlayerCollisionHandler: MonoBehaviour {
	
	public ParticleSystem	debrisSrc;
	public GameObject		explSource;
	
	public Vector3			PrevVel{
		get{
			return prevVel;
		}
		set{
			prevVel = value;
		}
	}
	
	protected Health				healthRef;
	protected VehiclePhysics		vehiclePhysics;
	protected Vector3				prevVel;
	/// <summary>
	/// Starting at -1 means the first wall hit at any non-negative time is more than 0.85 s later
	/// and never counts as spam.
	/// </summary>
	protected float					lastTrafficHitTimer = -1;
	protected float					lastPoliceHitTimer = -1;
	protected float					lastWallHitTimer = -1;
	
	void Start () {
		healthRef = gameObject.GetComponent<Health>();
		vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
		prevVel = default(Vector3);
	}
	
	// Quando collida con veicoli particolatri
	void OnHitWithDamage(VehicleCollisionsManager.VehicleCollisionHit vehicleCollisionHit) {
		Debug.Log("OnHitWithDamage");
		float		t = TimeManager.Instance.MasterSource.TotalTime;
		
		VehiclePhysics		vp = vehicleCollisionHit.go.GetComponent<VehiclePhysics>();
		TrafficCar			tc = vehicleCollisionHit.go.GetComponent<TrafficCar>();
		
		bool				bVP = null != vp;
		bool				bTC = null != tc;



		if(bTC){
			
			// Se sto sparando con forward vedere se sposto il veiocolo...
			bool oncoming = false;
			// A negative dot of the two forwards means the cars face opposite ways.
			if(Vector3.Dot(transform.forward, tc.gameObject.transform.forward) < 0){
				oncoming = true;
			}
			
			if(oncoming){
				
				float pushScaleCoeff = 1.4f;
				
				// These name prefixes select heavy vehicles. An intensity of 10 becomes 60 with
				// push 2.0, or 40 with push 1.4 otherwise. The scaled value stays on the hit and
				// is used for damage, broadcast and debris below.
				bool b1 = tc.gameObject.name.StartsWith("TrafficCar0");
				bool b2 = tc.gameObject.name.StartsWith("TrafficCar5");
				bool b3 = tc.gameObject.name.StartsWith("TrafficCar6");
				
				// se veicolo pesante
				if(b1 || b2 || b3){
					vehicleCollisionHit.intensity *= 6;
					pushScaleCoeff = 2.0f;
				}
				else{
					vehicleCollisionHit.intensity *= 4;
				}
				
				
				// Flattened to the horizontal and pointing from the other car to the player, so
				// the push never lifts the car.
				Vector3 forceDir = transform.position - vehicleCollisionHit.go.transform.position;
				forceDir.y = 0;
				forceDir.Normalize();
	
				Vector3 relVelocity = vehicleCollisionHit.collision.relativeVelocity;
				
				
				vehiclePhysics.rigidbody.AddForce(relVelocity.magnitude*forceDir*pushScaleCoeff, ForceMode.Force);
				// Clears the yaw rate so the torque below sets the spin from a known state.
				vehiclePhysics.rigidbody.angularVelocity = new Vector3(vehiclePhysics.rigidbody.angularVelocity.x, 0, vehiclePhysics.rigidbody.angularVelocity.z);
				// The spin sign comes from the quaternion's y component. Acceleration mode makes
				// the turn independent of mass.
				vehiclePhysics.rigidbody.AddTorque(relVelocity.magnitude*transform.up*pushScaleCoeff*2*Mathf.Sign(rigidbody.rotation.y), ForceMode.Acceleration);
			}
		}
		
		
		// Controllo se collido contro "muro" per gestire lo spam.
		bool wallSpam = false;
		// Only hits with neither VehiclePhysics nor TrafficCar count as walls. The timer updates
		// on every wall hit, so continuous grinding stays suppressed until there is a 0.85 s gap.
		if( !bVP && !bTC ){
			if(t - lastWallHitTimer < 0.85f){
				wallSpam = true;
			}
			lastWallHitTimer = t;
		}
		else if(bTC){
			lastTrafficHitTimer = t;
		}
		
		
		if(!wallSpam){
			// danneggio player
			
			
			if(bTC){	// danneggio veicolo da traffico
				// Only traffic hits damage the player in this method.
				healthRef.ApplyDamage(vehicleCollisionHit.intensity);
				
				
				
				bool			oncoming = false;
			
				// Restituisce <0 se i due forward sono discordi
				if(Vector3.Dot(transform.forward, tc.gameObject.transform.forward) < 0){
					oncoming = true;
				}
				
				if(oncoming){
					LevelRoot.Instance.BroadcastMessage("OnPlayerHitWithDamage", vehicleCollisionHit.intensity, SendMessageOptions.DontRequireReceiver);
				}
			}
			
			
			
			
			

			if(vehicleCollisionHit.intensity > 0){
				// Debris starts at the first contact point, follows the player, and is destroyed
				// after 2 s.
				ParticleSystem ps = Instantiate(debrisSrc, vehicleCollisionHit.collision.contacts[0].point, Quaternion.identity) as ParticleSystem;
				ps.gameObject.transform.parent = gameObject.transform;
				Destroy(ps.gameObject, 2);
			}
		}


		// Sent even for suppressed wall hits.
		gameObject.SendMessage("OnCollision", vehicleCollisionHit.collision, SendMessageOptions.DontRequireReceiver);
	}
	
	void FixedUpdate () {
		prevVel = vehiclePhysics.rigidbody.velocity;
	}
	
	void Die() {
		Debug.Log("Die");
		
		GameObject.FindGameObjectWithTag("GameManagers").SendMessage("OnPlayerElimination");
		
		Vector3 p = new Vector3();
		p.x = Random.Range(-3.0f, 3.0f);
		p.z = Random.Range(-4.0f, 4.0f);
		// An upward impulse of 11 × mass at a random local point within ±3 in x and ±4 in z.
		transform.rigidbody.AddForceAtPosition(Vector3.up*11*transform.rigidbody.mass, transform.TransformPoint(p), ForceMode.Impulse);
		
		GameObject exploGO = Instantiate(explSource, transform.position, Quaternion.identity) as GameObject;
		exploGO.transform.parent = transform;
		exploGO.transform.localPosition = Vector3.zero;
		Destroy(exploGO, 5);
	}
}
