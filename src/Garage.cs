using UnityEngine;
using System.Collections;

/// <summary>
/// The car looks the garage steps through, on the GameManagers object next to TR3_GameManager and
/// TR3_Achievements, so the chosen car outlives the scene loads and is still known when the race
/// ends. In the garage scene it shows the visualized look at the "_vehiclePos" marker and hands it
/// to the GarageCam.
/// </summary>
public class Garage : MonoBehaviour
{
	/// <summary>
	/// One car look. id is the index in vehicles; requirements is the star count that unlocks it.
	/// unlockedShowed is set by the interface once the unlock animation has played.
	/// </summary>
	[System.Serializable]
	public class VehicleConfiguration
	{
		public int id;
		public int requirements;
		public string assetId;
		public bool unlocked;
		public bool unlockedShowed;

		public VehicleConfiguration(int _id, int _requirements, string _assetId)
		{
			id = _id;
			requirements = _requirements;
			assetId = _assetId;
			// The first car needs no star, so it is unlocked from the start with nothing to show.
			unlocked = unlockedShowed = (0 == _requirements);
		}
	}

	// Stars go up to 30 (10 races, 3 challenges each); a new look every 5 stars.
	public VehicleConfiguration[] vehicles = new VehicleConfiguration[] {
		new VehicleConfiguration(0, 0, "Livery1"),
		new VehicleConfiguration(1, 5, "Livery2"),
		new VehicleConfiguration(2, 10, "Livery3"),
		new VehicleConfiguration(3, 15, "Livery4"),
		new VehicleConfiguration(4, 20, "Livery5"),
		new VehicleConfiguration(5, 25, "Livery6")
	};

	// Matches GarageCam.ChangeVehicle, which brings the camera back to its showroom pose in 1 s.
	protected const float CHANGE_VEHICLE_TIME = 1.0f;

	protected int currentVehicleId;
	protected int visualizedVehicle;

	/// <summary>
	/// The car used in the races. The interface sets it only to a look the player has the stars for.
	/// </summary>
	public int CurrentVehicleId
	{
		get { return currentVehicleId; }
		set { currentVehicleId = value; }
	}

	void Awake()
	{
		LoadGarage();
	}

	public VehicleConfiguration GetVisualizedVehicleConfiguration()
	{
		return vehicles[visualizedVehicle];
	}

	/// <summary>
	/// Called once the garage scene has loaded: the current car is the one shown first, every look
	/// the stars pay for is unlocked, and the car is put on its spot.
	/// </summary>
	public void PrepareVehicleForGarage()
	{
		int stars = gameObject.GetComponent<TR3_Achievements>().Stars;
		foreach (VehicleConfiguration vehicle in vehicles)
		{
			if (stars >= vehicle.requirements)
			{
				vehicle.unlocked = true;
			}
		}
		visualizedVehicle = currentVehicleId;
		ShowVisualizedVehicle();
	}

	/// <summary>
	/// True when the stars won in the last race reached the requirement of some look. Those looks
	/// are unlocked here, and the garage plays their unlock animation on the next visit.
	/// </summary>
	public bool IsNewLookUnlocked(int stars, int prevStars)
	{
		bool newLook = false;
		foreach (VehicleConfiguration vehicle in vehicles)
		{
			if (prevStars < vehicle.requirements && stars >= vehicle.requirements)
			{
				vehicle.unlocked = true;
				newLook = true;
			}
		}
		return newLook;
	}

	public void SaveGarage()
	{
		PlayerPrefs.SetInt("currentVehicle", currentVehicleId);
		foreach (VehicleConfiguration vehicle in vehicles)
		{
			PlayerPrefs.SetInt("veh" + vehicle.id + "_unlocked", vehicle.unlocked ? 1 : 0);
			PlayerPrefs.SetInt("veh" + vehicle.id + "_unlockedShowed", vehicle.unlockedShowed ? 1 : 0);
		}
	}

	/// <summary>
	/// Missing keys keep the defaults, so a first launch starts on the first car.
	/// </summary>
	void LoadGarage()
	{
		currentVehicleId = PlayerPrefs.GetInt("currentVehicle", 0);
		foreach (VehicleConfiguration vehicle in vehicles)
		{
			vehicle.unlocked = PlayerPrefs.GetInt("veh" + vehicle.id + "_unlocked", vehicle.unlocked ? 1 : 0) == 1;
			vehicle.unlockedShowed = PlayerPrefs.GetInt("veh" + vehicle.id + "_unlockedShowed", vehicle.unlockedShowed ? 1 : 0) == 1;
		}
	}

	/// <summary>
	/// Replaces the shown car with the visualized look, loaded through the game manager and placed
	/// on the garage's "_vehiclePos" marker, and makes it the garage camera's target.
	/// </summary>
	void ShowVisualizedVehicle()
	{
		GarageCam garageCam = GameCamera.Instance.GetComponent<GarageCam>();
		if (garageCam.vehicle != null)
		{
			Destroy(garageCam.vehicle);
		}
		Transform spot = GameObject.Find("_vehiclePos").transform;
		GameObject vehicle = gameObject.GetComponent<TR3_GameManager>().LoadAsset(vehicles[visualizedVehicle].assetId);
		vehicle.transform.position = spot.position;
		vehicle.transform.rotation = spot.rotation;
		garageCam.vehicle = vehicle;
	}

	/// <summary>
	/// Broadcast by the garage arrows with +1 (right) or -1 (left). The arrows stay disabled while
	/// the camera moves away, the next look (wrapping around) then takes the spot and the interface
	/// shows its stars and lock.
	/// </summary>
	void ChangeVehicle(int direction)
	{
		StartCoroutine(ChangingVehicle(direction));
	}

	IEnumerator ChangingVehicle(int direction)
	{
		TR3_Interface interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<TR3_Interface>();
		GarageCam garageCam = GameCamera.Instance.GetComponent<GarageCam>();

		interfaces.OnChangeVehicleEnter();
		garageCam.StartVehicleChanged();

		yield return new WaitForSeconds(CHANGE_VEHICLE_TIME);

		visualizedVehicle = (visualizedVehicle + direction + vehicles.Length) % vehicles.Length;
		ShowVisualizedVehicle();

		garageCam.EndVehicleChanged();
		interfaces.OnChangeVehicleExit();
	}

	/// <summary>
	/// Leaving the garage page keeps the choice and the unlock animations already shown; a car still
	/// on its way to the spot stays out, as the garage scene goes.
	/// </summary>
	void OnGarageEnd()
	{
		StopAllCoroutines();
		SaveGarage();
	}
}
