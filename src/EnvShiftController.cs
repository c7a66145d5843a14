/*
 * Spins the reflection cubemap of the car's reflective materials as the car moves. Each distinct
 * material using the Reflective/Bumped Specular RC shader is collected in Awake, and again on
 * OnCarMaterialChanged. Update rotates each material's _CubeMatrix about the up axis by an angle
 * that grows with speed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnvShiftController : MonoBehaviour
{
    //--- Protected -------------------------------
    protected DALTETEC.Racing.IVehiclePhysics physics;

    protected Material[] materials;

    protected float angle;

    protected Shader shader;
    
	//--- Public ----------------------------------

	//--- Private ---------------------------------
	
	//--- Messages --------------------------------
	void Awake()
    {
        physics = gameObject.GetComponentInChildren<VehiclePhysics>();
        angle = 0f;

        SetupEnvShiftMaterials();
    }

    void SetupEnvShiftMaterials()
    {
        if (shader == null)
        {
            shader = Shader.Find("Reflective/Bumped Specular RC");
        }

        List<Material> materialList = new List<Material>();

        MeshRenderer[] mrs = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mr in mrs)
        {
            for (int i = mr.sharedMaterials.Length - 1; i >= 0; i--)
            {
                // The sharedMaterials are edited directly, so every renderer using one of them
                // shows the same rotation.
                Material mat = mr.sharedMaterials[i];
                if (mat.shader == shader && materialList.IndexOf(mat) < 0)
                {
                    materialList.Add(mat);
                }
            }
        }

        materials = materialList.ToArray();
    }

    void OnCarMaterialChanged()
    {
        SetupEnvShiftMaterials();
    }

    //--- Callbacks -------------------------------
    void Update()
    {        
		angle += physics.CurrentSpeed * 1f * TimeManager.Instance.MasterSource.DeltaTime;

        foreach (Material mat in materials)
        {
            // Quaternion.AngleAxis takes degrees, so at a speed of 30 the reflection turns 30
            // degrees per second.
            mat.SetMatrix("_CubeMatrix", Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(angle, Vector3.up), Vector3.one));
        }
    }
}
