/*
 * Builds, for one car, a deduplicated list of its materials, one damaged copy per distinct
 * material, and per-renderer slot tables that index both lists. It also picks the cubemap for the
 * materials that have one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("OTR/CarMaterialsManager")]
public class CarMaterialsManager : MonoBehaviour
{
	public Cubemap vegasCubemap;
	public Cubemap defaultCubemap;


	/// <summary>
	/// Slot i of each array indexes the default and damage lists for the renderer's submesh
	/// material i.
	/// </summary>
	public class MeshMaterialsPair
	{
		public MeshRenderer renderer;
		public int[] defaultMaterialIndices;
		public int[] damageMaterialIndices;

		public MeshMaterialsPair(MeshRenderer _renderer,int subMeshCount)
		{
			renderer = _renderer;
			defaultMaterialIndices = new int[subMeshCount];
			damageMaterialIndices = new int[subMeshCount];
		}
	}

    public void DoFirstSetup(CarMaterials component, out List<MeshMaterialsPair> pairs, out List<Material> defaultMaterials, out List<Material> damageMaterials)
    {
		pairs = new List<MeshMaterialsPair>();
		Dictionary<Material,int> mat2DmgMat = new Dictionary<Material, int>();
		defaultMaterials = new List<Material>();
		damageMaterials = new List<Material>();

		MeshRenderer[] renderers = component.gameObject.GetComponentsInChildren<MeshRenderer>();

		foreach(MeshRenderer renderer in renderers)
		{
			Material[] materials = renderer.sharedMaterials;
			MeshMaterialsPair pair = new MeshMaterialsPair(renderer,materials.Length);
			int ii=0;
			foreach(Material mat in materials)
			{
				// Materials shared across slots or renderers get one entry. With renderer A using
				// [M1, M2] and B using [M2], the list is [M1, M2], A maps to [0, 1] and B maps to
				// [1].
				int defaultIndex = defaultMaterials.IndexOf(mat);
				// Stays -1 when no damagedShader is set; the damage list then stays empty and Die
				// does nothing.
				int damagedIndex = -1;
				if (defaultIndex == -1)
				{
					defaultIndex = defaultMaterials.Count;
					defaultMaterials.Add(mat);
				}

				if((component.damagedShader != null) && !mat2DmgMat.TryGetValue(mat,out damagedIndex))
				{
					//shader has to be kind of a broken shader, not a "diffuse" identifiable
					damagedIndex = damageMaterials.Count;
					Material newMat = new Material(component.damagedShader);
					newMat.CopyPropertiesFromMaterial(mat);
					newMat.SetTexture("_DamagedTex",component.damagedTexture);
					damageMaterials.Add(newMat);
					mat2DmgMat.Add(mat,damagedIndex);
				}
				pair.defaultMaterialIndices[ii] = defaultIndex;
				pair.damageMaterialIndices[ii] = damagedIndex;
				ii++;
			}
			pairs.Add(pair);
		}
    }

	//first level (vegas 1) use a different cubemap
	public void ApplyCubemap(List<Material> defaultMaterials)
	{
		// Level ids up to 1 get vegasCubemap, and higher ones get defaultCubemap.
		bool isVegas = (gameObject.GetComponent<TR3_GameManager>().LevelId <= 1);
		foreach (Material mat in defaultMaterials)
		{
			if (mat.HasProperty("_Cube"))
			{
				mat.SetTexture("_Cube", isVegas ? vegasCubemap : defaultCubemap);
			}
		}
	}

}
