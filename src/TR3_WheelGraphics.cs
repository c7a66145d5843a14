/*
 * Draws a skid-mark trail and a second trail for one wheel, and plays surface particle effects at
 * its ground contact. Awake registers the wheel's transform with the vehicle physics. Start builds
 * both Polyline meshes under the level root and instantiates up to three particle prefabs. Once
 * OnStartRace sets isActive, Update reads tyre slide, nitro power and contact data each frame. It
 * extends or ends each trail and starts or stops each particle system. OnRestart deactivates the
 * component and rebuilds both trails from their last points.
 */
using DALTETEC.Constants;
using DALTETEC.Core;
using DALTETEC.Math;
using DALTETEC.VFX;
using DALTETEC.Racing;
using Asserts=DALTETEC.Core.Asserts;

using UnityEngine;

public class TR3_WheelGraphics : MonoBehaviour {
    public VehiclePhysics vehiclePhysics;
    
    /// <summary>
    /// Cast to int, this selects this wheel's data in every VehiclePhysics query. It is also the
    /// slot under which Awake registers the transform.
    /// </summary>
    public VehicleUtils.WheelPos index;
    
    public float polylineWidth = 0.5f;
    public int polylinePoints = 25;
    public Material polylineMaterial;
    /// <summary>
    /// Scales the trail's current Length into the v coordinate of each new point, so the texture
    /// runs along the mark. For example, a length of 6 with a multiplier of 0.5 gives v = 3.
    /// </summary>
    public float polylineTextureMult = 1.0f;
    /// <summary>
    /// Raises each skid point above the contact position along world up.
    /// </summary>
    public float polylineHeightOffset=0.01f;
	
    /// <summary>
    /// These special settings apply to the trail drawn while the engine nitro power is above zero.
    /// </summary>
    public float specialPolylineWidth = 0.5f;
    public int specialPolylinePoints = 25;
    public Material specialPolylineMaterial;
    public float specialPolylineTextureMult = 1.0f;
    public float specialPolylineHeightOffset=0.01f;
    
    public bool steeringSmoothed = true;
    public float prevRotY;
    /// <summary>
    /// True while the skid trail is being extended. It is cleared when sliding stops, so the next
    /// start begins a new segment whose first point is flagged isFirst.
    /// </summary>
    protected bool polylineActive;
    protected Polyline polyline;
    protected GameObject polylineGo;

    protected bool specialPolylineActive;
    protected Polyline specialPolyline;
    protected GameObject specialPolylineGo;

    public GameObject[] particleSystems;
    /// <summary>
    /// Three effect slots indexed by surface type as an int. A slot stays null when its prefab
    /// entry is null.
    /// </summary>
    protected GameObject[] particles = new GameObject[3];

	protected VehicleTrackData vehicleTrackData;
    /// <summary>
    /// Stays false until OnStartRace, so no trails or particles appear before the race starts.
    /// </summary>
    protected bool isActive;
	
    /// <summary>
    /// The trail objects are rebuilt around new, empty Polylines that start from the last point of
    /// the old ones, so the marks drawn before are gone.
    /// </summary>
    private void ResetEffects() {
        ResetParticles();
        
        if (polylineGo!=null) {
            DestroyImmediate(polylineGo);
            
            // The old polyline is still read while its replacement is built, so its mesh name
            // carries over to the new object.
            polyline = new Polyline(polyline.Mesh.name, polylinePoints, polyline.Back);
            polyline.minDistBetweenPoints = 1.0f;
            polylineActive = false;
            polylineGo=new GameObject(polyline.Mesh.name);
            polylineGo.transform.parent=LevelRoot.Instance.Root;
            
            MeshFilter meshFilter=polylineGo.AddComponent<MeshFilter>();
            meshFilter.sharedMesh=polyline.Mesh;
            
            Renderer renderer=polylineGo.AddComponent<MeshRenderer>();
            renderer.sharedMaterial=polylineMaterial;
        }

        if (specialPolylineGo!=null) {
            DestroyImmediate(specialPolylineGo);
            
            specialPolyline = new Polyline(specialPolyline.Mesh.name, specialPolylinePoints, specialPolyline.Back);
            specialPolyline.minDistBetweenPoints = 1.0f;
            specialPolylineActive = false;
            specialPolylineGo=new GameObject(specialPolyline.Mesh.name);
            specialPolylineGo.transform.parent=LevelRoot.Instance.Root;
            
            MeshFilter meshFilter=specialPolylineGo.AddComponent<MeshFilter>();
            meshFilter.sharedMesh=specialPolyline.Mesh;
            
            Renderer renderer=specialPolylineGo.AddComponent<MeshRenderer>();
            renderer.sharedMaterial=specialPolylineMaterial;
        }
    }
    
    public void ResetParticles() {
        for (int i = 0; i < 3; i++) {
            if (null == particles[i]) { continue;    }
            
            ParticleSystem ps=particles[i].GetComponent<ParticleSystem>();
            if (ps.isPlaying) {
                ps.Stop();
            }
        }
    }
    
    private void Awake() {
        if (vehiclePhysics!=null) {
            // The vehicle physics receives this wheel's transform under the wheel index. This step
            // is skipped when no physics reference is set.
            vehiclePhysics.SetWheelGraphics((int)index, transform);
        }

        // May be null; Update then never triggers the drift smoke condition.
        vehicleTrackData = GetComponent<VehicleTrackData>();
        
        prevRotY = 0.0f;
    }
    
    private void Start() {
        polylineActive = false;
        Polyline.Point polylinePoint;

        // The initial point sits at the origin, faces forward and has an up normal. Its u spans 0
        // to 1 across the width and its v starts at 0.
        polylinePoint = new Polyline.Point();
        polylinePoint.point=DALTETECVector3.zero;
        polylinePoint.tangent=DALTETECVector3.forward;
        polylinePoint.normal=DALTETECVector3.up;
        polylinePoint.width = polylineWidth;
        polylinePoint.u0 = 0.0f;
        polylinePoint.u1 = 1.0f;
        polylinePoint.v = 0.0f;
        
        polyline = new Polyline(name+ "_pl", polylinePoints, polylinePoint);
        polyline.minDistBetweenPoints = 1.0f;
        polyline.minTimeBetweenPoints = 0.0f;

        polylineGo=new GameObject(polyline.Mesh.name);
        // Parenting to the level root rather than to the wheel keeps the trail mesh in place while
        // the car moves.
        polylineGo.transform.parent=LevelRoot.Instance.Root;
        
        MeshFilter meshFilter=polylineGo.AddComponent<MeshFilter>();
        meshFilter.sharedMesh=polyline.Mesh;
        
        Renderer renderer=polylineGo.AddComponent<MeshRenderer>();
        renderer.sharedMaterial=polylineMaterial;
        

        specialPolylineActive = false;
        polylinePoint = new Polyline.Point();
        polylinePoint.point=DALTETECVector3.zero;
        polylinePoint.tangent=DALTETECVector3.forward;
        polylinePoint.normal=DALTETECVector3.up;
        polylinePoint.width = polylineWidth;
        polylinePoint.u0 = 0.0f;
        polylinePoint.u1 = 1.0f;
        polylinePoint.v = 0.0f;
        
        specialPolyline = new Polyline(name+ "_pl_special", specialPolylinePoints, polylinePoint);
        specialPolyline.minDistBetweenPoints = 1.0f;
        specialPolyline.minTimeBetweenPoints = 0.0f;

        specialPolylineGo=new GameObject(specialPolyline.Mesh.name);
        specialPolylineGo.transform.parent=LevelRoot.Instance.Root;
        
        meshFilter=specialPolylineGo.AddComponent<MeshFilter>();
        meshFilter.sharedMesh=specialPolyline.Mesh;
        
        renderer=specialPolylineGo.AddComponent<MeshRenderer>();
        renderer.sharedMaterial=specialPolylineMaterial;
        
        
        for (int i = 0; i < 3; i++) {
            // With fewer than three prefabs, the last one fills the higher slots. For example, two
            // prefabs give slots 0, 1 and 1.
            int idx = Mathf.Clamp(i, 0, particleSystems.Length - 1);
            if (null == particleSystems[idx]) {
                particles[i] = null;
                continue;
            }

            particles[i] = Instantiate(particleSystems[idx]) as GameObject;
            particles[i].transform.parent = transform;
        }
    }
    
    private void OnDestroy() {
        // The trail objects live under the level root, not under this object, so they must be
        // destroyed here explicitly.
        if (polylineGo!=null) {
            DestroyImmediate(polylineGo);
        }

        if (specialPolylineGo!=null) {
            DestroyImmediate(specialPolylineGo);
        }
    }
    
    private void Update() {
		if (null == vehiclePhysics || !vehiclePhysics.Initialized) { return; }
        
        if (!isActive) { return; }
		float tyreSlide = vehiclePhysics.GetTyreSlide((int)index);
		
		
		// The same threshold starts and ends a skid segment: a slide of 0.65 or more starts a
		// trail, and anything lower ends it.
		float TYRE_SCREECH_THRESHOLD = 0.65f;
        
        
        
        ContactData wcp=vehiclePhysics.GetWheelContactProperties((int)index);
        if (wcp==null) { return; }
        

        float speed = vehiclePhysics.Speed;

        Polyline.Point polylinePoint;
        polylinePoint = new Polyline.Point();
        polylinePoint.normal = wcp.Normal;
        polylinePoint.width = polylineWidth;
        polylinePoint.u0 = 0.0f;
        polylinePoint.u1 = 1.0f;
        polylinePoint.v = polyline.Length * polylineTextureMult;
        
        DALTETECVector3 wheelPoint=(DALTETECVector3)transform.position;
        // The rigidbody's velocity at the wheel position becomes the trail tangent, so the mark
        // follows the actual direction of travel, including sideways slide.
        DALTETECVector3 pointVelocity=(DALTETECVector3)vehiclePhysics.rigidbody.GetPointVelocity(wheelPoint);
        
        
        
        polylinePoint.point = wcp.Position + DALTETECVector3.up*polylineHeightOffset;
        polylinePoint.tangent = pointVelocity;
        polylinePoint.width = polylineWidth;
        polylinePoint.isFirst = false;

        // The stop checks run before the start check, so a segment can end and a new one begin in
        // the same frame.
        if (polylineActive) {
            if (tyreSlide < TYRE_SCREECH_THRESHOLD || wcp.TypeOfSurface==ContactData.SurfaceType.Invalid || !vehiclePhysics.wheelOnGround((int)index)) {
                polylineActive = false;
            }
        }

        if (!polylineActive && tyreSlide >= TYRE_SCREECH_THRESHOLD && wcp.TypeOfSurface!=ContactData.SurfaceType.Invalid) {
            polylineActive = true;
            polylinePoint.isFirst = true;
            polyline.AddPoint(polylinePoint);
        }
        if (polylineActive) {
            // When AddPoint returns false, the last point is moved to the wheel instead, so the
            // trail end keeps up with the wheel between accepted points. A point flagged isFirst
            // is never moved this way.
            if(!polyline.AddPoint(polylinePoint)) {
                if (!polyline.Back.isFirst) {
                    polyline.Back = polylinePoint;
                }
            }
            polyline.Flush();
        }

        ///special polyline:
        polylinePoint.point = wcp.Position + DALTETECVector3.up * specialPolylineHeightOffset;

        // The point reused from the skid trail keeps its normal, tangent and u values; only its
        // position, width, v and first flag change.
        polylinePoint.width = specialPolylineWidth;
        polylinePoint.v = specialPolyline.Length * specialPolylineTextureMult;
        polylinePoint.isFirst = false;

        if (specialPolylineActive) {
            // TurboBoost sets EngineNitroPower to 0.3 on frames that consume turbo and to 0
            // otherwise, so this trail tracks the boost frame by frame.
            if (vehiclePhysics.EngineNitroPower <= float.Epsilon || wcp.TypeOfSurface == ContactData.SurfaceType.Invalid || !vehiclePhysics.wheelOnGround((int)index)) {
                specialPolylineActive = false;
            }
        }

        if (!specialPolylineActive && vehiclePhysics.EngineNitroPower > 0.0f && wcp.TypeOfSurface != ContactData.SurfaceType.Invalid) {
            specialPolylineActive = true;
            polylinePoint.isFirst = true;
            specialPolyline.AddPoint(polylinePoint);
        }

        if (specialPolylineActive) {
            if (!specialPolyline.AddPoint(polylinePoint)) {
                if (!specialPolyline.Back.isFirst) {
                    specialPolyline.Back = polylinePoint;
                }
            }
            specialPolyline.Flush();
        }

        foreach (GameObject part in particles) {
            if (null == part) { continue; }

            part.transform.position = wcp.Position;
            // Particles sit at the contact and aim up from the surface and back from the car. For
            // an up normal and a forward of +z, the target is one unit up and one unit back.
            part.transform.LookAt(wcp.Position + wcp.Normal - vehiclePhysics.ForwardVector, DALTETECVector3.up);
        }



        // Slot i emits when the surface type equals i and the skid trail is active. Slot 1 also
        // emits while drifting (|Trasversal| over 0.89 and speed above 5). Slot 2 emits on snow
        // from speed 2, even without sliding.
        for (int i = 0; i < 3; i++) {
            if (null == particles[i]) { continue; }

            bool trasversalCondition = false;
            if (vehicleTrackData != null) {//for drifting smoke particles
				trasversalCondition = Mathf.Abs(vehicleTrackData.Trasversal) > 0.89f && i == 1 && vehiclePhysics.Speed > 5;
            }
            bool emit = ((int)wcp.TypeOfSurface) == i && (polylineActive || trasversalCondition);
            // snow
            if (i == 2 && wcp.TypeOfSurface == ContactData.SurfaceType.Snow && speed >= 2.0f) { emit = true; }

            ParticleSystem ps=particles[i].GetComponent<ParticleSystem>();
            if (emit) {
                 
                
                // Play and Stop are only called when the wanted state differs from the current
                // one.
                if (!ps.isPlaying) {
                    ps.Play();
                }
            } else {
                if (ps.isPlaying) {
                    ps.Stop();
                }
            }
        }
    }
	
	/// <summary>
	/// Effects are rebuilt while the component is inactive; Update stays idle until OnStartRace.
	/// </summary>
	private void OnRestart() { 
        isActive=false;
        ResetEffects(); 
    }
    private void OnLevelStarted() { isActive=false; }
    private void OnStartRace() { isActive = true; }

}
