// Replacement for the studio framework: SoundsManager, the switch board of the game's audio (sounds on/off,
// music on/off). Scripts play their AudioSources through it; a switched-off channel does not play.
// Instance is the SoundsManager in the scene (the CoreManagers object may carry it), else one created on first
// use on a DontDestroyOnLoad GameObject "SoundsManager".
using System.Collections.Generic;
using UnityEngine;

public class SoundsManager : MonoBehaviour
{
	static SoundsManager instance;

	bool soundsActive = true, musicActive = true;
	AudioSource musicSource;
	List<AudioSource> played = new List<AudioSource>();

	public static SoundsManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("SoundsManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<SoundsManager>();
			}
			return instance;
		}
	}

	// The clip of the current music, as the callers tell it.
	public AudioClip musicClip { get; set; }

	public AudioSource MusicSource { get { return musicSource; } }

	public bool SoundsActive
	{
		get { return soundsActive; }
		set
		{
			soundsActive = value;
			if (!value)
			{
				foreach (AudioSource s in played)
					if (s != null && s != musicSource) s.Stop();
				played.Clear();
			}
		}
	}

	public bool MusicActive
	{
		get { return musicActive; }
		set
		{
			bool was = musicActive;
			musicActive = value;
			if (musicSource == null) return;
			if (!value) musicSource.Stop();
			else if (!was) musicSource.Play();
		}
	}

	void Awake()
	{
		if (instance != null && instance != this) { Destroy(this); return; }
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	public void PlaySource(AudioSource source)
	{
		if (source == null || !soundsActive) return;
		source.Play();
		played.RemoveAll(s => s == null || !s.isPlaying);
		if (!played.Contains(source)) played.Add(source);
	}

	public void PlayMusicSource(AudioSource source)
	{
		if (musicSource != null && musicSource != source) musicSource.Stop();
		musicSource = source;
		if (source != null && musicActive) source.Play();
	}

	public void StopMusicSource()
	{
		if (musicSource != null) musicSource.Stop();
	}
}
