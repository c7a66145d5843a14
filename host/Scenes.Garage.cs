// The garage scene: its level root, the "_vehiclePos" spot of the shown car and the main camera carrying the
// camera states GameCamera registers (FollowVehicle, VeloxCam, GarageCam). The car looks the garage steps
// through come from the asset bundle by name (Livery1..6, see Garage.vehicles): blank placeholder prefabs.
using UnityEngine;

public static partial class Scenes
{
	static void RegisterGarage()
	{
		EngineHost.RegisterScene("garage", GarageScene);
		for (int i = 1; i <= 6; i++)
		{
			if (!EngineHost.Assets.ContainsKey("Livery" + i))
				EngineHost.Assets["Livery" + i] = EngineHost.Prefab("Livery" + i, null);
		}
	}

	static void GarageScene()
	{
		GameObject root = new GameObject("LevelRoot");
		Child(root, "_vehiclePos", "Untagged");
		GameObject mainCamera = Child(root, "Main Camera", "MainCamera");

		root.AddComponent<LevelRoot>();
		mainCamera.AddComponent<Camera>();
		mainCamera.AddComponent<GameCamera>();
		mainCamera.AddComponent<FollowVehicle>();
		mainCamera.AddComponent<VeloxCam>();
		mainCamera.AddComponent<GarageCam>();
	}
}
