/*
 * Handles in-race sound for a Unity scene. Awake adds music, background, ambient and jingle
 * AudioSources, plus a pool of one-shot sources, to this GameObject. One-shot clips go to the
 * first pooled source that isn't playing, so a sound is dropped without notice when every pooled
 * source is busy. All playback goes through SoundsManager.Instance.PlaySource. Start looks up the
 * game manager and its off-game sound component, and the jingle methods need that component, so
 * they must run after Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class TR3_SoundsManager : MonoBehaviour
{
    /// <summary>
    /// Keys for the switch in PlayGeneralGameSound: most pick one clip field, while reckless_drive
    /// draws from the recklessDrive list.
    /// </summary>
    public enum GeneralGameSounds{ HurryUp, BonusMoney, BonusTurbo, Ready, Go, velox, veloxBad, veloxElectro, ckp, ckpElim, ckpFirst, garage_car_enter, garage_car_exit, reckless_drive, achiev_ok, achiev_failed}
	 

    public AudioClip hurryUp, posJingle, negJingle, bonusMoney, bonusTurbo, ready, go, velox, veloxBad, veloxElectro, ckp, ckpElimination, ckpFirst;
    public AudioClip garageCarEnter, garageCarExit;
    public AudioClip achievOk, achievFailed;
    public AudioClip rainSnd;
    public List<AudioClip> explosions = new List<AudioClip>();
    public List<AudioClip> recklessDrive = new List<AudioClip>();
	
	
	protected AudioSource musicSource, ambientSource, bgSource, jingleSource;
    protected float lastRecklessClacsonTime;
    protected AudioSource[] gameSoundsSources;
    /// <summary>
    /// Read only in Awake to size the pool, so changing it later doesn't resize the pool.
    /// </summary>
    protected int gameSourcesNumber = 7;
    protected float fadeStartTime = -1;
    protected float fadeSource, fadeTarget;
    protected float bgStartPitch;
    protected bool ingameSoundsEnabled;

    protected TR3_OffgameSoundsManager offgameSounds;
    protected TR3_Interface fkInterface;
    protected TR3_GameManager gameManager;

    protected bool firstTime = true;
    protected bool fadeIntro;

    /// <summary>
    /// Scans in array order and returns the first source not playing; returns null for an empty
    /// array or when every source is playing.
    /// </summary>
    public AudioSource FreeAudioSource(AudioSource[] sources)
    {
        for (int i = 0; i < sources.Length; ++i)
        {
            if (!sources[i].isPlaying)
                return sources[i];
        }

        return null;
    }

    void PlayPosJingle()
    {
        StopSourcesForJingle();

        jingleSource.clip = posJingle;

        SoundsManager.Instance.PlaySource(jingleSource);
    }

    void PlayNegJingle()
    {
        StopSourcesForJingle();

        jingleSource.clip = negJingle;

        SoundsManager.Instance.PlaySource(jingleSource);
    }

    /// <summary>
    /// Stops the off-game music, then every AudioSource that FindObjectsOfType returns, this
    /// manager's own sources included, so the jingle that follows plays alone. offgameSounds must
    /// already be set by Start.
    /// </summary>
    void StopSourcesForJingle()
    {
        offgameSounds.StopMusic();
		
		AudioSource[] allSources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];

        foreach (AudioSource source in allSources)
            source.Stop();
    }

    /// <summary>
    /// Volume is set back to 1 because a reckless_drive sound may have left this pooled source
    /// quieter.
    /// </summary>
    void PlayGameSound(AudioClip gameClip)
    {
        AudioSource src = FreeAudioSource(gameSoundsSources);

        if (src != null)
        {
            src.volume = 1f;
            src.clip = gameClip;

            SoundsManager.Instance.PlaySource(src);
        }
    }

    /// <summary>
    /// Uses the same pool, so it is skipped when all pooled sources are busy.
    /// </summary>
    void OnVeloxEnded()
    {
        PlayGeneralGameSound(GeneralGameSounds.veloxElectro);
    }

    void PlayGeneralGameSound(GeneralGameSounds soundType)
    {
        AudioSource src = FreeAudioSource(gameSoundsSources);

        if (src != null)
        {
            src.volume = 1f;
            switch (soundType)
            {
                case GeneralGameSounds.HurryUp:
                    src.clip = hurryUp;
                    break;

                case GeneralGameSounds.BonusMoney:
                    src.clip = bonusMoney;
                    break;

                case GeneralGameSounds.BonusTurbo:
                    src.clip = bonusTurbo;
                    break;

                case GeneralGameSounds.Ready:
                    src.clip = ready;
                    break;

                case GeneralGameSounds.Go:
                    src.clip = go;
                    break;

                case GeneralGameSounds.velox:
                    src.clip = velox;
                    break;

                case GeneralGameSounds.veloxBad:
                    src.clip = veloxBad;
                    break;

                case GeneralGameSounds.veloxElectro:
                    src.clip = veloxElectro;
                    break;

                case GeneralGameSounds.ckp:
                    src.clip = ckp;
                    break;

                case GeneralGameSounds.ckpElim:
                    src.clip = ckpElimination;
                    break;

                case GeneralGameSounds.ckpFirst:
                    src.clip = ckpFirst;
                    break;

                case GeneralGameSounds.garage_car_enter:
                    src.clip = garageCarEnter;
                    break;

                case GeneralGameSounds.garage_car_exit:
                    src.clip = garageCarExit;
                    break;

                case GeneralGameSounds.achiev_ok:
                    src.clip = achievOk;
                    break;

                case GeneralGameSounds.achiev_failed:
                    // If a pooled source is still playing the success clip, this returns before
                    // PlaySource, so no failure sound is queued over it; the free source keeps its
                    // old clip and stays idle.
                    foreach (AudioSource pooledSource in gameSoundsSources)
                    {
                        if (pooledSource.isPlaying && pooledSource.clip == achievOk)
                            return;
                    }

                    src.clip = achievFailed;
                    break;
				case GeneralGameSounds.reckless_drive:
                    // The integer Random.Range excludes its upper bound, so this gives 0 to
                    // Count-1. The list must hold at least one clip, or the indexing below throws.
                    int recklessId = Random.Range(0, recklessDrive.Count);

                    Debug.Log("recklessId " + recklessId);

                    // Index 3 is limited to once per 10 seconds of TotalTime. Example: with 4
                    // clips, last accepted at 12.0 and now 18.0, the gap of 6 is under 10, so the
                    // index is redrawn from 0 to 2. An accepted draw moves the timestamp forward.
                    if (recklessId == 3)
                    {
                        float time = TimeManager.Instance.MasterSource.TotalTime;

                        if (time - lastRecklessClacsonTime < 10)
                            recklessId = Random.Range(0, recklessDrive.Count - 1);
                        else
                            lastRecklessClacsonTime = time;
                    }

                    src.clip = recklessDrive[recklessId];
                    // Gives a volume from 0.4 to 1.0; the next sound on this pooled source sets full
                    // volume again.
                    src.volume = 0.4f + Random.Range(0, 0.6f);
                    break;
            }

            SoundsManager.Instance.PlaySource(src);
        }
    }

    /// <summary>
    /// Only level_6 and level_8 assign the rain clip; other levels leave ambientSource.clip as it
    /// was, and OnReset doesn't clear it.
    /// </summary>
    void OnInitRace()
    {
        switch (Application.loadedLevelName)
        {
            case "level_1":
				break;
            case "level_2":
				break;
            case "level_3":
				break;
            case "level_4":
				break;					
            case "level_5":
				break;	
            case "level_6":
                ambientSource.clip = rainSnd;
                break;
            case "level_7":
				break;
            case "level_8":
                ambientSource.clip = rainSnd;
                break;
            case "level_9":
				break;
            case "level_10":
                break;
        }

        // Resets the once-per-10-seconds limit on recklessDrive index 3 for the new race.
        lastRecklessClacsonTime = -1;

        if (ambientSource.clip != null)
        {
            SoundsManager.Instance.PlaySource(ambientSource);

            // On level_8 the rain loop starts silent, so IsRaining can later make it audible
            // without restarting it.
            if (Application.loadedLevelName.Equals("level_8"))
                ambientSource.volume = 0;
        }
    }

    void StopAllSources()
    {
        bgSource.Stop();
    }

    void StopAmbientSounds()
    {
        ambientSource.Stop();
    }

    /// <summary>
    /// Only changes volume, so rain is heard only if the ambient loop is already playing; the on
    /// value of 1 is louder than the 0.35 set in Awake.
    /// </summary>
    public void IsRaining(bool raining)
    {
        if (raining)
            ambientSource.volume = 1f;
        else
            ambientSource.volume = 0f;
    }

    void PlayBgSound()
    {
    }

    public void OnBonusScore()
    {
        PlayGameSound(bonusMoney);
    }

    public void OnBonusTurbo()
    {
        PlayGameSound(bonusTurbo);
    }

    /// <summary>
    /// Returns null for an empty list; otherwise picks a uniform index from 0 to Count-1.
    /// </summary>
    public AudioClip GetRandomExplosion()
    {
        if (explosions.Count == 0)
            return null;
        
        int id = Random.Range(0, explosions.Count);
        return explosions[id];
    }

    /// <summary>
    /// Restores music volume and stops the ambient loop but keeps its clip.
    /// </summary>
    void OnReset()
    {
        fadeIntro = false;

        musicSource.volume = 1f;

        ambientSource.Stop();
    }

    /// <summary>
    /// Every source is created here, so no play method works before Awake; the fixed volumes are
    /// background 0.5, ambient 0.35 and jingle 0.85.
    /// </summary>
    void Awake()
    {        
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.volume = 1f;
        musicSource.playOnAwake = false;
        musicSource.loop = true;

        bgSource = gameObject.AddComponent<AudioSource>();
        bgSource.volume = .5f;
        bgSource.playOnAwake = false;
        bgSource.loop = true;

        ambientSource = gameObject.AddComponent<AudioSource>();
        ambientSource.playOnAwake = false;
        ambientSource.loop = true;
        ambientSource.volume = .35f;

        jingleSource = gameObject.AddComponent<AudioSource>();
        jingleSource.volume = .85f;
        jingleSource.playOnAwake = false;
        jingleSource.loop = false;

        gameSoundsSources = new AudioSource[gameSourcesNumber];

        for (int i = 0; i < gameSoundsSources.Length; ++i)
        {
            gameSoundsSources[i] = gameObject.AddComponent<AudioSource>();
            gameSoundsSources[i].playOnAwake = false;
            gameSoundsSources[i].volume = 1f;
            gameSoundsSources[i].loop = false;
        }
    }

    void EnableIngameSounds(bool state)
    {
        ingameSoundsEnabled = state;
    }

    void FadeIntro()
    {
        fadeIntro = true;
    }

    void Start()
    {
        // Throws if no object carries the "GameManagers" tag; if the off-game component is
        // missing, offgameSounds stays null and the jingle methods throw.
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();

        offgameSounds = gameManager.gameObject.GetComponent<TR3_OffgameSoundsManager>();
    }

    /// <summary>
    /// GetKeyDown is true only on the frame a key is pressed, so this must run every frame to catch
    /// keys 1 and 5.
    /// </summary>
    void soundCheats()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            PlayGeneralGameSound(GeneralGameSounds.HurryUp);
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            PlayGeneralGameSound(GeneralGameSounds.BonusMoney);
        }
    }

    void ResetTimer()
    {

    }
}
