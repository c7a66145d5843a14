/*
 * Plays this object's particle system on OnVelox and stops it once TimeManager's master clock is
 * more than 6 seconds past that moment.
 */
using UnityEngine;

public class VeloxCarEffect : MonoBehaviour
{
    protected ParticleSystem particleSystem;
    protected float startTime;

    private void Awake()
    {
        particleSystem = GetComponent<ParticleSystem>();
        // -1 marks no effect running, so Update skips the timer.
        startTime = -1f;
    }

    private void Update()
    {
        if(startTime > 0f && TimeManager.Instance.MasterSource.TotalTime - startTime > 6f)
        {
            startTime = -1f;
            particleSystem.Stop();
        }
    }

    public void OnVelox(TR3_GameManager.VeloxData veloxData)
    {
        startTime = TimeManager.Instance.MasterSource.TotalTime;
        particleSystem.Play();
    }
}
