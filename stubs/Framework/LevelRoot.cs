// Replacement for the studio framework: LevelRoot, the root object of each level (garage and race scenes),
// and PersistentRoot, the component of the startup scene's container of the persistent managers.
// Every LevelRoot.Instance.BroadcastMessage must reach the managers, the interface and the cars, so
// Initialize() (called by TR3_GameManager when a level or the garage starts) re-parents the persistent
// objects (tags GameManagers, Interface, CoreManagers and the object named TR3_SoundsManager, through their
// top-most parent, i.e. the container) under the level's root. Before each scene load the interface takes
// the container out again (GameManagers.transform.parent.parent = null, or the OnLoadNewLevel message to
// the container), so it survives the load as a DontDestroyOnLoad root.
using UnityEngine;

public class LevelRoot : MonoBehaviour
{
	static LevelRoot instance;

	public static LevelRoot Instance { get { return instance; } }

	// Where objects created at run time go (they are destroyed with the level).
	public Transform Root { get { return transform; } }

	void Awake()
	{
		instance = this;
	}

	// A scene that nobody initializes (the startup scene) still gets its managers.
	void Start()
	{
		Initialize();
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	public void Initialize()
	{
		Attach(GameObject.FindGameObjectWithTag("GameManagers"));
		Attach(GameObject.FindGameObjectWithTag("Interface"));
		Attach(GameObject.FindGameObjectWithTag("CoreManagers"));
		Attach(GameObject.Find("TR3_SoundsManager"));
	}

	void Attach(GameObject go)
	{
		if (go == null) return;
		Transform top = go.transform;
		while (top.parent != null)
		{
			if (top.parent == transform) return;
			top = top.parent;
		}
		if (top != transform) top.parent = transform;
	}
}

// On the startup scene's container of GameManagers, Interface, CoreManagers and TR3_SoundsManager.
public class PersistentRoot : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	// Sent by the interface before it loads a race level: leave the current level's root.
	void OnLoadNewLevel()
	{
		transform.parent = null;
	}
}
