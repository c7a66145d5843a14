// Stand-in for the Unity engine (UnityEngine): EngineHost, the player loop the host drives (scenes, frames, lifecycle calls, messages, coroutines, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public const float FrameTime = 0.02f;                 // seconds of game time per frame (at timeScale 1)
		public static List<string> Errors = new List<string>();          // LogError/LogException texts and exceptions from script callbacks
		public static List<string> ExternalCalls = new List<string>();   // Application.ExternalEval/OpenURL (the page's stand-in)
		public static Dictionary<string, Object> Assets = new Dictionary<string, Object>();   // what AssetBundle.Load serves, by asset name

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<string> sceneNames = new List<string>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		internal static int building, assetDepth, frameCount, endOfFramePass;
		internal static double time, fixedTime, realtime, fixedAccum;
		internal static float deltaTime;
		internal static bool inFixed;
		internal static string levelName = "";
		internal static int levelIndex = -1;
		static string pendingLoad;
		static AsyncOperation pendingOp;

		// A scene set-up builds the scene's GameObjects; their Awake/OnEnable run after the whole set-up, as when Unity loads a scene.
		public static void RegisterScene(string name, Action setup)
		{
			if (!scenes.ContainsKey(name)) sceneNames.Add(name);
			scenes[name] = setup;
		}
		internal static bool HasScene(string name) { return scenes.ContainsKey(name); }
		internal static string SceneName(int index) { return index >= 0 && index < sceneNames.Count ? sceneNames[index] : null; }

		// A prefab: a GameObject (with what build adds to it) that is not in the scene; Instantiate makes scene copies of it.
		public static GameObject Prefab(string name, Action<GameObject> build)
		{
			assetDepth++;
			try { GameObject go = new GameObject(name); if (build != null) build(go); return go; }
			finally { assetDepth--; }
		}

		// Destroys every scene object (DontDestroyOnLoad too; prefabs and Assets stay), time back to 0, input cleared,
		// pending loads dropped, Errors and ExternalCalls cleared; registered scenes stay.
		public static void Reset()
		{
			pendingLoad = null; pendingOp = null; building = 0; assetDepth = 0;
			foreach (GameObject go in objects.ToArray()) if (!go.isAsset && go.transform.parent == null) DestroyNow(go);
			coroutines.Clear(); destroyQueue.Clear();
			time = fixedTime = realtime = fixedAccum = 0; deltaTime = 0f; frameCount = 0; endOfFramePass = 0;
			Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
			levelName = ""; levelIndex = -1;
			Input.Clear(); Physics.Clear(); Random.seed = 0;
			Errors.Clear(); ExternalCalls.Clear();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void Frame()
		{
			frameCount++;
			// Game time advances by exactly FrameTime scaled by Time.timeScale each frame, whereas
			// Unity measures the real length of every frame. At timeScale 0.5 each frame adds 0.01
			// s, so with a fixedDeltaTime of 0.02 the loop below runs FixedUpdate only on every
			// second frame.
			deltaTime = FrameTime * Time.timeScale;
			time += deltaTime;
			realtime += FrameTime;
			if (pendingLoad != null)
			{
				string name = pendingLoad; AsyncOperation op = pendingOp;
				pendingLoad = null; pendingOp = null;
				DoLoad(name, op);
			}
			CallAll(null);
			fixedAccum += deltaTime;
			float fdt = Time.fixedDeltaTime;
			while (fdt > 0f && fixedAccum >= fdt - 1e-6)
			{
				fixedAccum -= fdt;
				fixedTime += fdt;
				inFixed = true;
				CallAll("FixedUpdate");
				Physics.Step(fdt);
				inFixed = false;
			}
			CallAll("Update");
			RunCoroutines(false);
			CallAll("LateUpdate");
			RunCoroutines(true);
			foreach (KeyValuePair<Object, double> d in destroyQueue.ToArray())
				if (time + 1e-5 >= d.Value) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			Input.EndFrame();
		}

		internal static void LoadLevel(string name, AsyncOperation op)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pendingLoad = name;
			pendingOp = op;
		}

		static void DoLoad(string name, AsyncOperation op)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || go.isAsset || go.persistent || go.transform.parent != null) continue;
				foreach (Transform t in go.transform.Descendants()) if (t.gameObject.persistent && t != go.transform) t.parent = null;
				DestroyNow(go);
			}
			levelName = name;
			levelIndex = sceneNames.IndexOf(name);
			building++;
			try { scenes[name](); }
			catch (Exception e) { LogException(e); }
			finally { building--; }
			foreach (GameObject go in objects.ToArray()) foreach (Component c in go.components.ToArray()) c.Refresh();
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.live) { object r; TryCall(mb, "OnLevelWasLoaded", levelIndex, out r); }
			if (op != null) op.done = true;
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			for (int i = 0; i < objects.Count; i++) if (!objects[i].destroyed && !objects[i].isAsset) yield return objects[i];
		}

		internal static void RefreshTree(GameObject root)
		{
			if (building > 0 || root.isAsset) return;
			foreach (Transform t in root.transform.Descendants()) foreach (Component c in t.gameObject.components.ToArray()) c.Refresh();
		}

		// Start (null) or an update method on every active, enabled behaviour; Start runs first for those not started yet.
		static void CallAll(string method)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.live || mb.destroyed) continue;
				if (!mb.started)
				{
					mb.started = true;
					CallLifecycle(mb, "Start");
					if (!mb.live || mb.destroyed) continue;
				}
				if (method != null) CallLifecycle(mb, method);
			}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (!ReferenceEquals(obj, null)) destroyQueue.Add(new KeyValuePair<Object, double>(obj, time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			if (obj is GameObject) DestroyObject((GameObject)obj);
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component) { Component c = (Component)obj; DestroyComponent(c); c.go.components.Remove(c); }
			else obj.destroyed = true;
		}

		static void DestroyObject(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray()) DestroyObject(child.gameObject);
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			Transform p = go.transform.parent;
			if (p != null) p.children.Remove(go.transform);
			objects.Remove(go);
			go.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c.live) { c.live = false; CallLifecycle(c, "OnDisable"); }
			if (c.awoken) CallLifecycle(c, "OnDestroy");
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) { mb.StopAllCoroutines(); behaviours.Remove(mb); }
			c.destroyed = true;
		}

		// ---- calling script methods by name ----

		static MethodInfo[] Methods(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
						list.Add(m);
			return byName[name] = list.ToArray();
		}

		internal static void CallLifecycle(Component c, string name)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			foreach (MethodInfo m in Methods(mb.GetType(), name))
				if (m.GetParameters().Length == 0) { Invoke(mb, m, new object[0]); return; }
		}

		// Calls the named method: with the argument if it takes one (default value if none was given), without it if it takes none.
		internal static bool TryCall(MonoBehaviour mb, string name, object arg, out object result, bool startCoroutine = true)
		{
			result = null;
			MethodInfo[] ms = Methods(mb.GetType(), name);
			if (ms.Length == 0) return false;
			MethodInfo pick = null;
			if (arg != null) foreach (MethodInfo m in ms) if (m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) { pick = m; break; }
			if (pick == null) foreach (MethodInfo m in ms) if (m.GetParameters().Length == 0) { pick = m; break; }
			if (pick == null) pick = ms[0];
			object[] args = new object[0];
			if (pick.GetParameters().Length == 1)
			{
				Type pt = pick.GetParameters()[0].ParameterType;
				// A one-parameter method called without an argument gets null here, or the type's
				// default for a value type (0 for an int). Unity instead logs that the function
				// requires a parameter.
				args = new object[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			result = Invoke(mb, pick, args, startCoroutine);
			return true;
		}

		internal static object CallMessage(MonoBehaviour mb, string name)
		{
			object r;
			if (!TryCall(mb, name, null, out r, false)) Debug.LogError("Coroutine '" + name + "' couldn't be started!");
			return r;
		}

		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args, bool startCoroutine = true)
		{
			try
			{
				object r = m.Invoke(mb, args);
				if (r is IEnumerator && startCoroutine) StartCoroutine(mb, (IEnumerator)r, m.Name);
				return r;
			}
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { LogException(e); }
			return null;
		}

		internal static void Deliver(IEnumerable<GameObject> targets, string name, object arg, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in targets)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
				{
					object r;
					if (c is MonoBehaviour && !c.destroyed && TryCall((MonoBehaviour)c, name, arg, out r)) received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void LogException(Exception e)
		{
			string text = e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
			Console.Error.WriteLine(text);
			Errors.Add(text);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine, method = method };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { LogException(e); more = false; }
			if (!more || co.done) { co.done = true; return; }
			object y = co.routine.Current;
			co.waitFor = null;
			co.resumeAt = 0;
			if (y is WaitForSeconds) co.resumeAt = time + ((WaitForSeconds)y).seconds;
			else if (y is IEnumerator) co.waitFor = StartCoroutine(co.owner, (IEnumerator)y, null);
			else if (y is Coroutine || y is WaitForEndOfFrame || y is WWW || y is AsyncOperation) co.waitFor = y;
			co.yieldedIn = y is WaitForEndOfFrame ? endOfFramePass : frameCount;
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			if (co.waitFor is WaitForEndOfFrame) return endOfFrame && co.yieldedIn < endOfFramePass;
			if (endOfFrame) return false;
			if (co.waitFor is Coroutine) return ((Coroutine)co.waitFor).done;
			if (co.yieldedIn >= frameCount) return false;
			if (co.waitFor is AsyncOperation) return ((AsyncOperation)co.waitFor).isDone;
			// A yielded WWW resumes on the next frame, because this stub's WWW reads its local
			// file in the constructor and is always done. Unity's WWW keeps the coroutine waiting
			// until the download completes.
			return co.waitFor is WWW || time + 1e-5 >= co.resumeAt;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			if (endOfFrame) endOfFramePass++;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!Object.Alive(co.owner) || !co.owner.gameObject.activeInHierarchy) co.done = true;
				else if (Ready(co, endOfFrame)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}
}
