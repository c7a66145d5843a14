/*
 * When Die is called, swaps the chassis to a burned material and then ramps that material's
 * _Damage value from 0 to 1 over one second of master time.
 */
using UnityEngine;

public class BurnedMat : MonoBehaviour
{
    public Texture defaultTexture;
    public Texture burnedTexture;

    public Material defaultMaterial;
    public Material burnedMaterial;

    public Transform chassis;

    protected float diedTimer = -1.0f;

    public void Die()
    {
        diedTimer = TimeManager.Instance.MasterSource.TotalTime;    
        chassis.renderer.material = burnedMaterial;
    }
    public void Resurrect()
    {
        // A negative time stops the ramp in Update.
        diedTimer = -1.0f;
    }


	void Update ()
    {
        if(diedTimer > 0.0f)
        {
            float time = TimeManager.Instance.MasterSource.TotalTime;
            // Seconds since death, capped at 1; for example, 0.4 s after Die gives 0.4.
            float ticks = time - diedTimer;
            if (ticks > 1.0f)
                ticks = 1.0f;
            
            chassis.renderer.material.SetFloat("_Damage", ticks);
        }
	}
}
