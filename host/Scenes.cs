// The scene set-ups the engine stand-in runs on Application.LoadLevel: only the objects,
// tags, names and inspector values that the scripts look up; art and sound are blank placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
		EngineHost.RegisterScene("startup", Startup);
		EngineHost.RegisterScene("empty_scene", EmptyScene);
		RegisterGarage();
		for (int i = 1; i <= 10; i++) EngineHost.RegisterScene("level_" + i, Level);
	}

	// The persistent managers under the startup scene's level root; the interface takes their container
	// out of each level before the next one loads.
	static void Startup()
	{
		GameObject root = new GameObject("LevelRoot");
		GameObject managers = Child(root, "Managers", "Untagged");
		GameObject gameManagers = Child(managers, "GameManagers", "GameManagers");
		GameObject interfaceObject = Child(managers, "Interface", "Interface");
		GameObject soundsManager = Child(managers, "TR3_SoundsManager", "Untagged");
		GameObject coreManagers = Child(managers, "CoreManagers", "CoreManagers");

		// Components are added once every object exists, as Unity wakes a scene's objects after loading it all.
		root.AddComponent<LevelRoot>();
		managers.AddComponent<PersistentRoot>();
		coreManagers.AddComponent<TimeManager>();
		coreManagers.AddComponent<SoundsManager>();
		interfaceObject.AddComponent<TR3_Interface>();
		Placeholders(soundsManager.AddComponent<TR3_SoundsManager>());
		TR3_GameManager gameManager = gameManagers.AddComponent<TR3_GameManager>();
		// the inspector's car looks, which LoadAsset serves when the asset bundle can't be had
		for (int i = 1; i <= 6; i++)
			typeof(TR3_GameManager).GetField("Livery" + i + "Prefab").SetValue(gameManager, EngineHost.Assets["Livery" + i]);
		CarMaterialsManager carMaterials = gameManagers.AddComponent<CarMaterialsManager>();
		carMaterials.vegasCubemap = new Cubemap { name = "vegas_sky" };
		carMaterials.defaultCubemap = new Cubemap { name = "sky" };
		gameManagers.AddComponent<Garage>();
		Placeholders(gameManagers.AddComponent<TR3_OffgameSoundsManager>());
		gameManagers.AddComponent<LocalizationUtils>();
		gameManagers.AddComponent<TR3_Achievements>();
		gameManagers.AddComponent<NorronorAPIManager>();
	}

	static void EmptyScene()
	{
	}

	static GameObject Child(GameObject parent, string name, string tag)
	{
		GameObject go = new GameObject(name);
		go.tag = tag;
		go.transform.parent = parent.transform;
		return go;
	}

	// Blank sound clips for every clip the inspector would have set.
	static void Placeholders(Component component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.FieldType == typeof(AudioClip))
				field.SetValue(component, new AudioClip { name = field.Name });
			else if (field.FieldType == typeof(List<AudioClip>))
				((List<AudioClip>)field.GetValue(component)).Add(new AudioClip { name = field.Name });
		}
	}
}
