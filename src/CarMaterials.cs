/*
 * Swaps a car's mesh renderers between their original materials and damaged copies. On level start
 * it has the manager build the per-renderer index tables and both material lists, puts the cubemap
 * on the originals and shows them. Die and Resurrect then rebuild each renderer's material array
 * from those tables and send OnCarMaterialChanged to the object. Both need OnLevelStarted to have
 * run first.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("OTR/CarMaterials")]
public class CarMaterials : MonoBehaviour
{
	public Shader damagedShader;
	public Texture damagedTexture;

	protected CarMaterialsManager manager;

	protected List<CarMaterialsManager.MeshMaterialsPair> pairs;
	protected List<Material> defaultMats;
	protected List<Material> damageMats;

	protected float diedTimer=-1;

	void Resurrect()
	{
		foreach(CarMaterialsManager.MeshMaterialsPair pair in pairs)
		{
			Material[] newMats = new Material[pair.defaultMaterialIndices.Length];
			int ii=0;
			foreach(int i in pair.defaultMaterialIndices)
			{
				newMats[ii] = defaultMats[i];
				ii++;
			}
			pair.renderer.sharedMaterials = newMats;
		}
		gameObject.SendMessage("OnCarMaterialChanged", SendMessageOptions.DontRequireReceiver);
	}

	void OnLevelStarted() {
		manager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<CarMaterialsManager>();
		manager.DoFirstSetup(this, out pairs, out defaultMats, out damageMats);
		manager.ApplyCubemap(defaultMats);
		Resurrect ();
	}

	void Die()
	{
		if(damageMats == null)
		{
			//should never happen
			return;
		}
		// An empty damage list means no damagedShader was set, so the car keeps its current
		// materials.
		if(damageMats.Count == 0)
		{
			return;
		}
		foreach(CarMaterialsManager.MeshMaterialsPair pair in pairs)
		{
			Material[] newMats = new Material[pair.damageMaterialIndices.Length];
			int ii=0;
			foreach(int i in pair.damageMaterialIndices)
			{
				newMats[ii] = damageMats[i];
				ii++;
			}
			pair.renderer.sharedMaterials = newMats;
		}
		gameObject.SendMessage("OnCarMaterialChanged", SendMessageOptions.DontRequireReceiver);
	}


}
