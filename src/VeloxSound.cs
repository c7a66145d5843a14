/*
 * On level start, adds a looping AudioSource for sndClip with linear falloff between 10 and 100
 * units and hands it to SoundsManager to play. ResetSounds stops it and needs the source that Init
 * creates.
 */
using UnityEngine;

public class VeloxSound : MonoBehaviour
{
    public AudioClip sndClip;

    protected TR3_GameManager gameManager;
    protected bool started;
    protected AudioSource sndSource;

    private void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        started = true;
        Init();
    }

    private void Start()
    {
        started = false;
    }

    public void Init()
    {
        sndSource = gameObject.AddComponent<AudioSource>();
        sndSource.playOnAwake = false;
        sndSource.clip = sndClip;
        sndSource.loop = true;
        sndSource.volume = 1f;
        sndSource.rolloffMode = AudioRolloffMode.Linear;
        sndSource.minDistance = 10f;
        sndSource.maxDistance = 100f;
        sndSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

        SoundsManager.Instance.PlaySource(sndSource);
    }

    public void ResetSounds()
    {
        sndSource.Stop();
    }
}
