/*
 * Runs exhaust smoke for a car waiting on the start grid. Awake spawns the smoke prefab under each
 * matching child, playing with emission 0. OnStartPosReached turns on an idle rate of 2, and
 * IsAccelerating raises it to 10 or drops it back to 2. OnInitRace or OnStartRace switch it off
 * again.
 */
using UnityEngine;
using DALTETEC.Racing;
using System.Collections.Generic;

public class GasSmokeController : MonoBehaviour
{
    //--- Protected -------------------------------
    protected List<ParticleSystem> particleSystemList;

    protected bool isEnabled;
    
	//--- Public ----------------------------------
    public GameObject chassisRb;
    public GameObject gasSmokePrefab;

	//--- Private ---------------------------------
	
	//--- Messages --------------------------------
	void Awake()
    {
        particleSystemList = new List<ParticleSystem>();

        // In the Hierarchy
        foreach (Transform tr in gameObject.transform)
        {
            // Iterating a Transform visits only its direct children, so deeper objects named
            // GasSmoke get no effect.
            if(tr.name.StartsWith("GasSmoke"))
            {
                GameObject go = tr.gameObject;
                GameObject fxGo = (GameObject)Instantiate(gasSmokePrefab, go.transform.position, go.transform.rotation);
                fxGo.transform.parent = go.transform;

                particleSystemList.Add(fxGo.GetComponent<ParticleSystem>());
            }
        }

        foreach( ParticleSystem ps in particleSystemList )
        {
            ps.emissionRate = 0.0f;
            // The systems keep playing from here on, and only emissionRate changes afterwards, so
            // they are never restarted.
            ps.Play();
        }

        isEnabled = false;
    }
    
    //--- Callbacks -------------------------------

    //--- Notifications ---------------------------

    public void OnInitRace()
    {
        isEnabled = false;
        foreach (ParticleSystem ps in particleSystemList)
        {
            ps.emissionRate = 0.0f;
        }
    }
    
    public void OnStartPosReached()
    {
        isEnabled = true;
        foreach (ParticleSystem ps in particleSystemList)
        {
            ps.emissionRate = 2.0f;
        }
    }

    public void OnStartRace()
    {
        isEnabled = false;
        foreach (ParticleSystem ps in particleSystemList)
        {
            ps.emissionRate = 0.0f;
        }
    }

    public void IsAccelerating(bool value)
    {
        // Acceleration changes are ignored outside the wait between reaching the start position
        // and the race start.
        if (isEnabled)
        {
            foreach (ParticleSystem ps in particleSystemList)
            {
                ps.emissionRate = value? 10.0f:2.0f;
            }
        }
    }
}
