// Stand-in for the Unity engine (UnityEngine): audio, cameras, renderers, materials, meshes, textures and particles, as data only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

	public class AudioClip : Object
	{
		public float length { get; set; }   // seconds; 0 means unknown (a non-looping play then lasts until Stop)
	}

	public class AudioSource : Behaviour
	{
		double playStart = -1;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
		public float time
		{
			get { return isPlaying ? (float)(EngineHost.time - playStart) : 0f; }
			set { if (playStart >= 0) playStart = EngineHost.time - value; }
		}
		public bool isPlaying
		{
			get
			{
				if (playStart < 0 || clip == null) return false;
				if (!loop && clip.length > 0f && EngineHost.time - playStart >= clip.length) playStart = -1;
				return playStart >= 0;
			}
		}
		public void Play() { playStart = EngineHost.time; }
		public void Stop() { playStart = -1; }
		internal override void OnEngineEnable() { if (playOnAwake && clip != null && !isPlaying) Play(); }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		/// <summary>
		/// Always the whole screen in this stub. Unity's pixelWidth and pixelHeight take the
		/// camera's viewport rect into account, so aspect here is always the screen's.
		/// </summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }
		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineHost.SceneObjects())
					if (go.tag == "MainCamera" && go.activeInHierarchy) { Camera c = go.GetComponent<Camera>(); if (c != null && c.enabled) return c; }
				return null;
			}
		}
		public static Camera mainCamera { get { return main; } }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name)
		{
			Shader s;
			// Any name gives a shader here, made on the first request and cached. Unity's
			// Shader.Find returns null for a name it does not know.
			if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Texture : Object { }
	public class Cubemap : Texture { }

	// Properties are whatever has been set (or copied); the shader is a name only.
	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) { name = source.name; shader = source.shader; CopyPropertiesFromMaterial(source); }
		// As Unity's: the property values only, the shader stays.
		public void CopyPropertiesFromMaterial(Material mat) { props = new Dictionary<string, object>(mat.props); }
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName); }
		T Get<T>(string p, T fallback) { object v; return props.TryGetValue(p, out v) && v is T ? (T)v : fallback; }
		public Color GetColor(string propertyName) { return Get(propertyName, new Color(0f, 0f, 0f, 0f)); }
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetMatrix(string propertyName, Matrix4x4 matrix) { props[propertyName] = matrix; }
		public Matrix4x4 GetMatrix(string propertyName) { return Get(propertyName, new Matrix4x4()); }
	}

	public class Mesh : Object
	{
		public Bounds bounds { get; set; }   // local bounds, set by the host for placeholder art
		public Vector3[] vertices { get; set; } = new Vector3[0];
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Renderer : Component
	{
		[NonSerialized] bool instanced;
		public bool enabled { get { return enabledSelf; } set { enabledSelf = value; } }
		public Material[] sharedMaterials { get; set; } = new Material[0];
		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; instanced = false; }
		}
		// Like Unity, the first use of .material gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!instanced && sharedMaterial != null) { Material m = new Material(sharedMaterial); m.name = sharedMaterial.name + " (Instance)"; sharedMaterial = m; instanced = true; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; instanced = true; }
		}
		// World box of the mesh of this object's MeshFilter (a point at the position if there is none).
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				Vector3 p = transform.position;
				if (f == null || f.sharedMesh == null) return new Bounds(p, Vector3.zero);
				Bounds local = f.sharedMesh.bounds;
				Vector3 mn = local.min, mx = local.max;
				Bounds b = new Bounds(transform.TransformPoint(mn), Vector3.zero);
				for (int i = 1; i < 8; i++) b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystem : Component
	{
		bool playing;
		public float emissionRate { get; set; } = 10f;
		public float startLifetime { get; set; } = 5f;
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying { get { return playing; } }
		/// <summary>
		/// Play and Stop only set a flag, so no particles are ever emitted or simulated. isPlaying
		/// stays true until Stop, whereas in Unity a non-looping system stops by itself once its
		/// duration has run out.
		/// </summary>
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		internal override void OnEngineEnable() { if (playOnAwake) playing = true; }
	}
}
