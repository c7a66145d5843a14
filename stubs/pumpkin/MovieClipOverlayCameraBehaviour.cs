// Stand-in for the uniSWF Flash renderer: its overlay camera component (global namespace, as in
// uniSWF), which owns the stage and plays its clips on each frame.
using UnityEngine;
using pumpkin.display;

public class MovieClipOverlayCameraBehaviour : MonoBehaviour
{
	// The camera uniSWF draws over; kept as set, nothing is drawn here.
	public static string overlayCameraName = "Main Camera";

	static MovieClipOverlayCameraBehaviour current;

	public Stage stage = new Stage();

	// The one in use; made on first use if there is none (or it was destroyed), on a GameObject
	// that survives scene loads.
	public static MovieClipOverlayCameraBehaviour instance
	{
		get {
			if (current == null) {
				GameObject holder = new GameObject("MovieClipOverlayCamera");
				DontDestroyOnLoad(holder);
				current = holder.AddComponent<MovieClipOverlayCameraBehaviour>();
			}
			return current;
		}
	}

	void Awake()
	{
		if (current == null) current = this;
	}

	// The Flash player plays in real time: pause and slow motion (Time.timeScale) don't hold the clips.
	void Update()
	{
		stage.Advance(EngineHost.FrameTime);
	}
}
