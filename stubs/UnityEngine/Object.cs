// Stand-in for the Unity engine (UnityEngine): Object (lifetime, null semantics, Instantiate, Destroy, Find) and the attributes the scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int instanceId = ++nextId;
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return instanceId; }

		// A destroyed object compares equal to null and converts to false, as in Unity.
		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool la = Alive(a), lb = Alive(b);
			if (!la || !lb) return !la && !lb;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { EngineHost.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
			// The owning GameObject is marked whether it is a root or not. Unity's
			// DontDestroyOnLoad only works on root objects and on components of root objects.
			if (go != null) go.persistent = true;
		}

		public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
		// Only objects of the running scene (active ones); the array has the asked element type, as Unity's.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
			}
			Array a = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
			return (Object[])a;
		}

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

		// Copies a GameObject with its children and components; fields are copied by reflection and references
		// into the copied hierarchy are pointed at the copies. Other objects are copied member-wise.
		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (src == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.instanceId = ++nextId;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root;
			EngineHost.building++;   // no Awake before the fields are copied
			try
			{
				root = CloneTree(src, map);
				root.name = src.name + "(Clone)";
				root.transform.localPosition = place ? position : src.transform.position;
				root.transform.localRotation = place ? rotation : src.transform.rotation;
				root.transform.localScale = src.transform.localScale;
				foreach (object o in new List<object>(map.Keys))
				{
					Component c = o as Component;
					if (c == null || c is Transform) continue;
					Component d = (Component)map[c];
					d.enabledSelf = c.enabledSelf;
					CopyFields(c, d, c.GetType(), map);
				}
			}
			finally { EngineHost.building--; }
			EngineHost.RefreshTree(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name);
			go.tag = src.tag;
			go.layer = src.layer;
			go.activeSelfValue = src.activeSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component d = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(d);
				map[c] = d;
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.localPosition = child.localPosition;
				cc.transform.localRotation = child.localRotation;
				cc.transform.localScale = child.localScale;
				cc.transform.Reparent(go.transform);
			}
			return go;
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v;
					// Every instance field not marked [NonSerialized] is copied, private ones
					// included. Unity's Instantiate copies only public fields and those marked
					// [SerializeField], so the other fields keep their initial values there.
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && CopyValue(f.FieldType, f.GetValue(src), map, out v)) f.SetValue(dst, v);
				}
		}

		// What Unity would serialize: values, strings, object references (remapped), arrays and lists of those,
		// and [Serializable] classes of the game (copied deeply). Anything else keeps the copy's own value.
		static bool CopyValue(Type declared, object v, Dictionary<object, object> map, out object result)
		{
			result = v;
			Type t = v == null ? declared : v.GetType();
			if (t.IsValueType || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) { object m; if (v != null && map.TryGetValue(v, out m)) result = m; return true; }
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsArray)
			{
				if (v == null) return true;
				Array a = (Array)v;
				Type et = t.GetElementType();
				Array na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) { object e; if (CopyValue(et, a.GetValue(i), map, out e)) na.SetValue(e, i); }
				result = na;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (v == null) return true;
				Type et = t.GetGenericArguments()[0];
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) { object ne; CopyValue(et, e, map, out ne); nl.Add(ne); }
				result = nl;
				return true;
			}
			string asm = t.Assembly.GetName().Name;
			if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !asm.StartsWith("System") && asm != "mscorlib")
			{
				// A null field stays null in the copy. Unity's serializer does not keep null for
				// such classes and gives a new instance instead.
				if (v == null) return true;
				object done;
				// An object met twice gives one shared copy. Unity serializes these classes
				// inline, so two fields holding the same instance end up with separate copies.
				if (map.TryGetValue(v, out done)) { result = done; return true; }
				object n = RuntimeHelpers.GetUninitializedObject(t);
				map[v] = n;
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object fv;
						// No field of such a class is skipped here. [NonSerialized] fields, and
						// any field that CopyValue declines, take the original's value, whereas
						// Unity leaves [NonSerialized] fields out.
						if (CopyValue(f.FieldType, f.GetValue(v), map, out fv)) f.SetValue(n, fv); else f.SetValue(n, f.GetValue(v));
					}
				result = n;
				return true;
			}
			return false;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
