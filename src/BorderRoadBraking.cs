/*
 * Slows a car and throws brown smoke when it runs near the road edge. Awake spawns the smoke at
 * brownSmokeTranform with emission off and leaves it playing, so Update only switches the emission
 * rate. Once the physics are initialized, a lateral track offset beyond 0.85 on either side at a
 * speed above 10 adds a backward force and turns the smoke on.
 */
using UnityEngine;
using DALTETEC.Math;

public class BorderRoadBraking : MonoBehaviour
{
    //--- Protected -------------------------------
    protected bool isEnabled;

    public GameObject smokePrefab;
    public VehicleTrackData vehicleTrackData;
    public VehiclePhysics vehiclePhysics;
    public Transform brownSmokeTranform;
    protected ParticleSystem smokeFxParticles;
    
    //--- Public ----------------------------------
    
    //--- Private ---------------------------------
    
    //--- Messages --------------------------------
    void Awake()
    {
        isEnabled = false;

        GameObject fxGo = Instantiate(smokePrefab, brownSmokeTranform.transform.position, brownSmokeTranform.transform.rotation) as GameObject;
        fxGo.transform.parent = brownSmokeTranform.transform;

        smokeFxParticles = fxGo.GetComponent<ParticleSystem>();
        smokeFxParticles.emissionRate = 0.0f;
        smokeFxParticles.startLifetime = 0.5f;
        smokeFxParticles.Play();
    }

    void Update()
    {
        if (!enabled)
        {
            return;
        }

        if (!vehiclePhysics.Initialized)
        {
            return;
        }

        if( Mathf.Abs(vehicleTrackData.Trasversal ) > 0.85f )
        {
            if (vehiclePhysics.Speed > 10f)
            {
                // The braking force grows with speed. At speed 50, speedFactor is 0.5, giving
                // 15000 along the car's backward direction on each call.
                float speedFactor = vehiclePhysics.Speed / 100f;

                smokeFxParticles.emissionRate = 50.0f;
                vehiclePhysics.rigidbody.AddForce(-transform.forward * 30000f * speedFactor, ForceMode.Force);

                if (vehicleTrackData.Trasversal > 0)
                {
                    // The smoke moves 1 unit along world X toward the edge side, not along the
                    // car's own axes.
                    smokeFxParticles.transform.position = brownSmokeTranform.transform.position + new Vector3(1f, 0f, 0f);
                }
                else
                {
                    smokeFxParticles.transform.position = brownSmokeTranform.transform.position + new Vector3(-1f, 0f, 0f);
                }
            }
        }
        else
        {
            smokeFxParticles.emissionRate = 0.0f;
        }
    }

    //--- Callbacks -------------------------------

    //--- Notifications ---------------------------
    public void OnInitRace()
    {
        isEnabled = false;
    }
    
    public void OnStartRace()
    {
        isEnabled = true;
    }
}
