/*
 * Forwards this vehicle's collisions to VehicleCollisionsManager, except those with objects whose
 * names mark them as ground or road pieces. It applies the hits that come back as OnHitWithDamage
 * messages. Velocity, position and angular velocity are stored each physics step so the manager
 * can read them for a collision. isActive is turned off by Die and OnRestart and back on by
 * Resurrect and OnStartRace.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleCollisionHandler : MonoBehaviour {
	protected Dictionary<string, Collision> collisions;
	protected Rigidbody rb;

	public bool isActive = true;

	protected Vector3 prevVel;
	public Vector3 PrevVel {
		get { return prevVel; }
	}
	protected Vector3 prevPos;
	public Vector3 PrevPos {
		get { return prevPos; }
	}
	protected Vector3 prevAngVel;
	public Vector3 PrevAngVel {
		get { return prevAngVel; }
	}

	private void Start() {
		rb=GetComponent<Rigidbody>();

		prevVel=new Vector3();
		prevPos=new Vector3();
		prevAngVel=new Vector3();

		collisions=new Dictionary<string, Collision>();
	}

	private void FixedUpdate() {
		// Captured every physics step, so these hold the values from the last FixedUpdate.
		prevVel=rb.velocity;
		prevPos=rb.position;
		prevAngVel=rb.angularVelocity;
	}

	private void Resurrect() { isActive = true; }
	private void Die() { isActive = false; }
	private void OnCollisionEnter(Collision collision) {
		if (!isActive) { return; }
		if (collision.transform == null) {
			return;
		}
		// Collider names starting with Ground, and object names containing Road, Stright, Straight
		// or Rise, never cause damage.
		if (collision.collider.name.StartsWith("Ground") ||
			collision.gameObject.name.Contains("Road") || collision.gameObject.name.Contains("Stright") || collision.gameObject.name.Contains("Straight") || collision.gameObject.name.Contains("Rise")) {
			return;
		}

		if (VehicleCollisionsManager.Instance != null) {
			VehicleCollisionsManager.Instance.OnCollision(gameObject, collision);
		}
	}

	public void OnHit(VehicleCollisionsManager.VehicleCollisionHit vehicleCollisionHit) {
		if (!isActive) { return; }
		// Caps every hit at 35 before sending it on, whatever the manager computed.
		vehicleCollisionHit.intensity = Mathf.Clamp(vehicleCollisionHit.intensity, 0.0f, 35.0f);
		gameObject.SendMessage("OnHitWithDamage", vehicleCollisionHit);
	}

	private void OnRestart() { isActive = false;  }
	private void OnStartRace() { isActive = true; }


	public class VehicleCollisionData {
		public Collision collision;
		public float intensity;
	}
}
