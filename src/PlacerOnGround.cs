/*
 * Places this object on the ground under a vehicle each frame, using the average of the four wheel
 * contact points and normals. The first Update only finds the VehiclePhysics under the grandparent
 * and returns, so placement begins on the next frame.
 */
using UnityEngine;

public class PlacerOnGround : MonoBehaviour {

	public float		offset = 0.05f;
	protected VehiclePhysics	vehiclePhysics;
	protected bool				initialized;

	void Awake () {
		initialized = false;
	}

	void Update () {
		if(!initialized){
			Debug.Log("transform.parent.transform.parent.gameObject "+transform.parent.transform.parent.gameObject.name);
			vehiclePhysics = transform.parent.transform.parent.gameObject.GetComponentInChildren<VehiclePhysics>();
			initialized = true;
			return;
		}
		
		DALTETEC.Math.DALTETECVector3 p = default(Vector3);
		// Starting at up rather than zero biases the summed normal upward before normalizing.
		Vector3 n = Vector3.up;
		int count = 0;
		for(int i=0; i<4; i++){
			DALTETEC.Racing.ContactData cd = vehiclePhysics.GetWheelContactProperties(i);
			if(cd!=null){
				p += cd.Position;
				n += cd.Normal;
				count++;
			}
		}
		
		// Moves only when all four wheels report contact; otherwise the last pose is kept.
		if(count == 4){
			n.Normalize();
			transform.position = p/count;
			transform.position += new Vector3(0, offset, 0);
			Vector3 d = transform.parent.transform.right;
			// Calcolo orientamento
			transform.LookAt(transform.position+Vector3.Cross(n, d)*1, n);
		}
	}
}
