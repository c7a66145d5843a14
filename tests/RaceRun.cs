// Starts a career race as a player does (start page, garage, choose race: the level loads and its page opens)
// and reaches into the level the host built: the game manager, the player's car, the rivals.
using System;
using UnityEngine;

public class RaceRun : GameRun
{
	// Race `level` (0-based) of a career saved with these "key=value" PlayerPrefs; the tutorial was seen unless asked.
	public RaceRun(int level = 0, bool tutorialSeen = true, params string[] prefs)
		: base(MenuTests.Prefs(Join(prefs, "cl=" + level, "tutorialShown=" + (tutorialSeen ? 1 : 0))))
	{
		if (level == 0)
			Do("click btPlaySP", "wait 1", "click btContinue");
		else
			Do("click btContinueSP");
		Until(() => Application.loadedLevelName.StartsWith("level_") && Manager.GameState == TR3_GameManager.GameStates.Show, 10f);
		Do("wait 0.1");
	}

	static string[] Join(string[] prefs, params string[] more)
	{
		string[] all = new string[prefs.Length + more.Length];
		prefs.CopyTo(all, 0);
		more.CopyTo(all, prefs.Length);
		return all;
	}

	public static TR3_GameManager Manager { get { return GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>(); } }
	public static GameObject Player { get { return GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").gameObject; } }
	public static VehiclePhysics Physics { get { return Player.GetComponent<VehiclePhysics>(); } }
	public static float TrackPos { get { return Player.GetComponent<VehicleTrackData>().TrackPosition; } }

	// Runs frames until the condition holds; false if `seconds` of game time pass first.
	public bool Until(Func<bool> condition, float seconds)
	{
		for (int i = 0; i * EngineHost.FrameTime < seconds; i++)
		{
			if (condition())
				return true;
			EngineHost.Frame();
		}
		return condition();
	}

	// Runs until GO: the race clock runs and the keyboard drives.
	public void UntilGo()
	{
		Until(() => Manager.GameState == TR3_GameManager.GameStates.Race, 20f);
	}

	public static GameObject Rival(int n) { return GameObject.Find("Opponent_" + n).transform.Find("veh_chassis_rb").gameObject; }

	// Puts the car on the road at trackPos (on its lane, or at this transversal) driving at 40 m/s, and runs
	// `seconds` (a teleport: the race is 2.5 km).
	public void Drive(GameObject chassis, float trackPos, float trasversal = float.NaN, float seconds = 0.5f)
	{
		Quaternion rot;
		if (!float.IsNaN(trasversal))
			chassis.transform.position = Scenes.OnTrack(trackPos, trasversal, out rot);
		chassis.GetComponent<Rigidbody>().velocity = Vector3.forward * 40f;
		Place(chassis, trackPos);
		Until(() => false, seconds);
	}

	// Drives the car on from a little before the finish line until the race ends.
	public void CrossTheLine(GameObject chassis)
	{
		Drive(chassis, Scenes.EndTrackPos - 10f, float.NaN, 0f);
		Until(() => Manager.GameState != TR3_GameManager.GameStates.Race, 2f);
	}

	// Puts a car at a track position on its lane, facing along the road at the speed it had.
	public static void Place(GameObject chassis, float trackPos)
	{
		Put(chassis, trackPos, chassis.GetComponent<VehicleTrackData>().Trasversal, chassis.rigidbody.velocity.magnitude);
	}

	// Puts a car at a track position and transversal, facing along the road at this speed (m/s).
	public static void Put(GameObject car, float trackPos, float trasversal, float speed)
	{
		Quaternion rot;
		car.transform.position = Scenes.OnTrack(trackPos, trasversal, out rot) + Vector3.up * 0.5f;
		car.transform.rotation = rot;
		car.rigidbody.velocity = rot * Vector3.forward * speed;
	}
}
