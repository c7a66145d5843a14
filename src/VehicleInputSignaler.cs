/*
 * Turns engine throttle and braking into IsAccelerating and IsBraking broadcasts to this object
 * and its children, and sends each one only when the state changes. It stays idle until
 * OnInitRace. After that it finds VehiclePhysics in its children and the Engine on a later frame.
 */
using UnityEngine;
using SBS.Racing;

public class VehicleInputSignaler : MonoBehaviour
{
    protected Engine engine;
    protected VehiclePhysics vehiclePhysics;
    protected bool isAccelerating;
    protected bool isBraking;
    protected bool initialized;
    protected bool isEnabled;
    protected bool isBoosting;

    private void Awake()
    {
        initialized = false;
        isEnabled = false;
        isAccelerating = false;
        isBraking = false;
        isBoosting = false;
    }

    private void Update()
    {
        if(! isEnabled)
            return;

        if(!initialized)
        {
            vehiclePhysics = GetComponentInChildren<VehiclePhysics>();
            if(vehiclePhysics != null)
            {
		        engine = vehiclePhysics.gameObject.GetComponent<VehiclePhysics>().Engine;
                if(null != engine)
                {
                    initialized = true;
                }
            }
            return;
        }

       	// Throttle above 0.5 counts as accelerating. At 0.6, true is sent once, and nothing more
       	// is sent until the throttle drops to 0.5 or below.
       	if(engine.Throttle > 0.5f )
		{
			if(!isAccelerating)
			{	
		        gameObject.BroadcastMessage("IsAccelerating", true, SendMessageOptions.DontRequireReceiver);
			    isAccelerating = true;
			}
 		}
		else
		{
			if(isAccelerating)
			{
		        gameObject.BroadcastMessage("IsAccelerating", false, SendMessageOptions.DontRequireReceiver);
				isAccelerating = false;
			}
		}

		// Braking means negative throttle input while the velocity still points along the car's
		// forward direction, so reversing from rest does not count.
		if( vehiclePhysics.ThrottleFromInput < 0f && Vector3.Dot( vehiclePhysics.rigidbody.velocity , vehiclePhysics.transform.forward ) > 0f)
		{
			if(!isBraking)
			{
	            gameObject.BroadcastMessage("IsBraking", true, SendMessageOptions.DontRequireReceiver);
				isBraking = true;
			}
 		}
		else
		{
			if(isBraking)
			{
	            gameObject.BroadcastMessage("IsBraking", false, SendMessageOptions.DontRequireReceiver);
				isBraking = false;
			}
		}
    }

    public void OnInitRace()
    {
        isEnabled = true;
    }

}
