/*
 * Shows smoke on a damaged car. Start spawns the smoke effect at offsetPos in the car's local
 * space, parents it to the car and tilts it. Update plays it while Health.Energy is below
 * energyThreshold and stops it once energy is back at or above that value.
 */
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Core;
using DALTETEC.Racing;

public class DamagedSmokeController : MonoBehaviour
{
    //--- Protected -------------------------------
    protected GameObject smokeParticleGo;
    protected ParticleSystem smokeParticle;

    protected VehiclePhysics vehiclePhysics;

    protected bool smokeActive;
    
	//--- Public ----------------------------------
    public GameObject damagedSmokeSource;
    public int energyThreshold;
    public Vector3 offsetPos;
    public float rotX;
    protected Health health;
    
	//--- Private ---------------------------------

	//--- Messages --------------------------------
	void Start()
    {
        smokeActive = false;
        smokeParticleGo = Instantiate(damagedSmokeSource) as GameObject;
        smokeParticleGo.transform.position = gameObject.transform.TransformPoint(offsetPos);
        DALTETECQuaternion rot = DALTETECQuaternion.AngleAxis(rotX, (DALTETECVector3)Vector3.right);
        smokeParticleGo.transform.parent = transform;
        // Set after parenting and as a world rotation, so the tilt is rotX about world X
        // regardless of the car's heading at Start.
        smokeParticleGo.transform.rotation = (Quaternion)rot;
        smokeParticle = smokeParticleGo.GetComponent<ParticleSystem>();
        health = gameObject.GetComponent<Health>();

        vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
    }

    //--- Callbacks -------------------------------

    void Update()
    {
        if (!smokeActive)
        {
            // smokeActive makes Play and Stop run only on the frames where energy crosses the
            // threshold.
            if (health.Energy < energyThreshold)
            {
                smokeParticle.Play();
                smokeActive = true;
            }
        }
        else
        {
            if (health.Energy >= energyThreshold)
            {
                smokeParticle.Stop();
                smokeActive = false;
            }
        }
    }
}
