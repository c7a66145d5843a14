/*
 * Owns the off-game audio channels and picks which clips to play. Awake gives each sound kind its
 * own AudioSource so that music, clicks, jingles and unlock sounds do not cut each other off. The
 * actual play calls go through SoundsManager.Instance. Start finds the interface by tag, and
 * PlayMusic depends on it to read the current state.
 */
using UnityEngine;

public class TR3_OffgameSoundsManager : MonoBehaviour
{

    public AudioClip click;

    public AudioClip music;
    public AudioClip interfaceMusic;

    public AudioClip endGame;

    public AudioClip unlock;
    public AudioClip unlockPopup;
    public AudioClip rewardPanel;

    /// <summary>
    /// Each source is created in Awake on this GameObject, and a clip is assigned just before each
    /// play.
    /// </summary>
    protected AudioSource musicSource;
    protected AudioSource logSource;
    protected AudioSource jingleSource;
    protected AudioSource unlockSource;
    protected AudioSource unlockPopupSource;
    protected AudioSource bgSource;
    protected AudioSource animSource;
    protected AudioSource rewardPanelSource;

    protected TR3_Interface interfaces;


    /// <summary>
    /// Only musicSource loops. The other sources are one-shot players, with volumes fixed here
    /// except music, which the play methods raise to 0.9.
    /// </summary>
    private void Awake()
    {
        musicSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        musicSource.volume = 0.7f;
        musicSource.playOnAwake = false;
        musicSource.loop = true;

        logSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        logSource.playOnAwake = false;
        logSource.volume = 1f;

        jingleSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        jingleSource.playOnAwake = false;
        jingleSource.volume = 0.5f;

        unlockSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        unlockSource.playOnAwake = false;
        unlockSource.volume = 1.0f;

        unlockPopupSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        unlockPopupSource.playOnAwake = false;
        unlockPopupSource.volume = 1.0f;

        rewardPanelSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        rewardPanelSource.playOnAwake = false;
        rewardPanelSource.volume = 1.0f;

        bgSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        bgSource.volume = 0.5f;
        bgSource.playOnAwake = false;
        bgSource.loop = false;

        animSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        animSource.volume = 0.5f;
        animSource.playOnAwake = false;
        animSource.loop = false;
    }

    /// <summary>
    /// Needs a GameObject tagged "Interface" carrying TR3_Interface, or interfaces stays unset and
    /// PlayMusic cannot read the state.
    /// </summary>
    private void Start()
    {
        interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<TR3_Interface>();
    }

    /// <summary>
    /// Leaves things unchanged when the interface clip is already playing, so repeated calls do not
    /// restart the track. Otherwise it switches to the interface music only on the start, reward or
    /// negative-reward page. On any other state it returns without playing.
    /// </summary>
    private void PlayMusic()
    {
        Debug.Log("play music" + musicSource.isPlaying + "clip" + musicSource.clip + "int" + interfaceMusic);
        if (musicSource.clip != interfaceMusic || !musicSource.isPlaying)
        {
            if (interfaces.State == TR3_Interface.StartPage || interfaces.State == TR3_Interface.RewardPage || interfaces.State == TR3_Interface.NegRewardPage)
            {
                musicSource.clip = interfaceMusic;
                SoundsManager.Instance.musicClip = interfaceMusic;
                musicSource.volume = 0.9f;
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }
        SoundsManager.Instance.PlayMusicSource(musicSource);
    }

    /// <summary>
    /// Always restarts the in-game track from the beginning, even if it was already playing.
    /// </summary>
    private void PlayIngameMusic()
    {
        musicSource.volume = 0.9f;
        musicSource.clip = music;
        SoundsManager.Instance.musicClip = music;
        musicSource.time = 0;
        SoundsManager.Instance.PlayMusicSource(musicSource);
    }

    private void PlayClick()
    {
        logSource.clip = click;
        SoundsManager.Instance.PlaySource(logSource);
    }

    private void PlayEndGame()
    {
        jingleSource.clip = endGame;
        SoundsManager.Instance.PlaySource(jingleSource);
    }

    private void PlayUnlock()
    {
        unlockSource.clip = unlock;
        SoundsManager.Instance.PlaySource(unlockSource);
    }

    private void PlayRewardPanel()
    {
        rewardPanelSource.clip = rewardPanel;
        SoundsManager.Instance.PlaySource(rewardPanelSource);
    }

    private void PlayUnlockPopup()
    {
        unlockPopupSource.clip = unlockPopup;
        SoundsManager.Instance.PlaySource(unlockPopupSource);
    }

    /// <summary>
    /// Clearing the clip after stopping makes the next PlayMusic call see a different clip and
    /// start the interface music again.
    /// </summary>
    public void StopMusic()
    {
        musicSource.Stop();
        musicSource.clip = null;
    }
}
