/*
 * A single-instance manager that queues at most one collision per pair of objects and turns each
 * into damage hits in the next Update. A hit against an object without a VehicleCollisionHandler
 * gives the vehicle half the relative speed. Between two vehicles, the relative speed is split by
 * how much each car's horizontal velocity pointed into the contact. The queue is replaced after
 * every Update and on restart, and nothing is queued or processed before OnStartRace.
 */
using UnityEngine;
using System.Collections.Generic;

using DALTETEC.Core;
public class VehicleCollisionsManager : MonoBehaviour {
	protected Dictionary<string, VehicleCollisionData> collisions;

    protected static VehicleCollisionsManager instance=null;
    public static VehicleCollisionsManager Instance { get { return instance; } }

    private void Awake() {
        // Asserts that only one manager exists at a time; OnDestroy asserts that this manager is
        // the registered instance.
        Asserts.Assert(null==instance);
        instance=this;
    }
    private void OnDestroy() {
        Asserts.Assert(this==instance);
        instance=null;
    }

	private void Start() {
		collisions = new Dictionary<string, VehicleCollisionData>();
	}

    protected bool raceStarted = false;
	private void Update() {
        if (!raceStarted) { return; }
		foreach (KeyValuePair<string, VehicleCollisionData> pair in collisions) {
			GameObject go = pair.Value.go;
			Collision collision = pair.Value.collision;

            
			// Skips entries whose vehicle or other collider is gone, for example destroyed since
			// the collision was queued.
			if (go != null && collision.collider != null) {
				VehicleCollisionHandler vehicleCollisionHandlerThis = go.GetComponent<VehicleCollisionHandler>();
				VehicleCollisionHandler vehicleCollisionHandlerOther = collision.gameObject.GetComponent<VehicleCollisionHandler>();
                // A non-vehicle contact gives the vehicle half the relative speed. For example, 30
                // gives an intensity of 15, and the handler's cap then keeps it at most 35.
                if (vehicleCollisionHandlerOther==null) {
                    VehicleCollisionHit vch=new VehicleCollisionHit();
                    vch.go=collision.gameObject;
                    vch.intensity = collision.relativeVelocity.magnitude * 0.5f;
                    vch.collision = collision;
                    vehicleCollisionHandlerThis.OnHit(vch);

                    continue;
                }
                
				float sumDiffThis = 0.0f;
				float sumDiffOther = 0.0f;

				// Only the x and z parts of the stored velocities count. This car is measured
				// against the negated contact normal and the other car against the normal itself,
				// and only positive dot products are summed.
				Vector3 velThisX = Vector3.Dot(vehicleCollisionHandlerThis.PrevVel, Vector3.right) * Vector3.right;
				Vector3 velThisZ = Vector3.Dot(vehicleCollisionHandlerThis.PrevVel, Vector3.forward) * Vector3.forward;
				foreach (ContactPoint cp in collision.contacts) {
					Vector3 cpN = -cp.normal;
					float diffThisX = Vector3.Dot(cpN.normalized, velThisX);
					float diffThisZ = Vector3.Dot(cpN.normalized, velThisZ);
					if (diffThisX > 0.0f) { sumDiffThis += diffThisX; } 
					if (diffThisZ > 0.0f) { sumDiffThis += diffThisZ; }
				}

				Vector3 velOtherX = Vector3.Dot(vehicleCollisionHandlerOther.PrevVel, Vector3.right) * Vector3.right;
				Vector3 velOtherZ = Vector3.Dot(vehicleCollisionHandlerOther.PrevVel, Vector3.forward) * Vector3.forward;
				foreach (ContactPoint cp in collision.contacts) {
					Vector3 cpN = cp.normal;
					float diffOtherX = Vector3.Dot(cpN.normalized, velOtherX);
					float diffOtherZ = Vector3.Dot(cpN.normalized, velOtherZ);
					if (diffOtherX > 0.0f) { sumDiffOther += diffOtherX; }
					if (diffOtherZ > 0.0f) { sumDiffOther += diffOtherZ; }
				}

				float percentThis = 0.0f;
				float percentOther = 0.0f;

				if (sumDiffThis < 0.0f) {
					percentThis = 1.0f;
				} else if (sumDiffOther < 0.0f) {
					percentOther = 1.0f;
				} else if (sumDiffThis + sumDiffOther > 0.0f) {
					// The share is inverted, so the car driving harder into the contact gets less
					// damage. For example, sums of 3 and 1 give this 0.25 and the other 0.75. If
					// neither drove into the contact, neither takes damage.
					percentThis = Mathf.Clamp(1.0f - sumDiffThis / (sumDiffThis + sumDiffOther), 0.0f, 1.0f);
					percentOther = Mathf.Clamp(1.0f - sumDiffOther / (sumDiffThis + sumDiffOther), 0.0f, 1.0f);
				}

				// The shares are scaled by the relative speed. For example, shares of 0.25 and
				// 0.75 at 20 give intensities of 5 and 15.
				percentThis *= collision.relativeVelocity.magnitude;
				percentOther *= collision.relativeVelocity.magnitude;


                VehicleCollisionHit vch1=new VehicleCollisionHit();
                vch1.go = collision.gameObject;
                vch1.intensity = percentThis;
                vch1.collision = collision;
				vehicleCollisionHandlerThis.OnHit(vch1);
                
                VehicleCollisionHit vch2=new VehicleCollisionHit();
                vch2.go = go;
                vch2.intensity = percentOther;
                vch2.collision = collision;
				vehicleCollisionHandlerOther.OnHit(vch2);
			}
		}

		// Collisions from all physics steps since the last Update are handled once, then dropped.
		collisions = new Dictionary<string, VehicleCollisionData>();
	}

	public void OnCollision(GameObject go, Collision collision) {
        if (!raceStarted) { return; }
		string goName = go.name;
		string collisionName = collision.gameObject.name;
		
		// Both name orders are checked, so when both cars report the same contact only the first
		// report is queued, and its car becomes "this" in Update.
		string key1 = goName + collisionName;
		string key2 = collisionName + goName;

		if (collisions.ContainsKey(key1) || collisions.ContainsKey(key2)) {
			return;
		}

		VehicleCollisionData vcd = new VehicleCollisionData();
		vcd.go = go;
		vcd.collision = collision;

		collisions.Add(key1, vcd);
	}

	private void OnRestart() { 
        Debug.Log("VehicleCollisionsManager ONRESTART");
        
        raceStarted=false;
        collisions = new Dictionary<string, VehicleCollisionData>(); 
    }
	private void OnStartRace() { raceStarted=true; }

	public class VehicleCollisionData {
		public GameObject go;
		public Collision collision;
	}

	public class VehicleCollisionHit {
        public GameObject go;
        public Collision collision;
        public float intensity;
    }
}
