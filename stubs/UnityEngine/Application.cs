// Stand-in for the Unity engine (UnityEngine): Application (scenes, the page calls), AsyncOperation, WWW (local files only) and AssetBundle.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string loadedLevelName { get { return EngineHost.levelName; } }
		public static int loadedLevel { get { return EngineHost.levelIndex; } }
		public static bool isEditor { get { return false; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }   // the build's folder

		// The set-up runs at the start of the next frame, after the objects that aren't DontDestroyOnLoad are destroyed.
		public static void LoadLevel(string name) { EngineHost.LoadLevel(name, null); }
		public static void LoadLevel(int index) { LoadLevel(EngineHost.SceneName(index) ?? index.ToString()); }
		public static AsyncOperation LoadLevelAsync(string name) { AsyncOperation op = new AsyncOperation(); EngineHost.LoadLevel(name, op); return op; }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(EngineHost.SceneName(index) ?? index.ToString()); }
		public static bool CanStreamedLevelBeLoaded(string levelName) { return EngineHost.HasScene(levelName); }
		public static bool CanStreamedLevelBeLoaded(int index) { return EngineHost.SceneName(index) != null; }
		public static float GetStreamProgressForLevel(string levelName) { return EngineHost.HasScene(levelName) ? 1f : 0f; }
		public static float GetStreamProgressForLevel(int index) { return EngineHost.SceneName(index) != null ? 1f : 0f; }

		public static void ExternalEval(string script) { EngineHost.ExternalCalls.Add(script); }
		public static void OpenURL(string url) { EngineHost.ExternalCalls.Add(url); }
	}

	public class AsyncOperation
	{
		internal bool done;
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
	}

	// Reads a local file (a path or a file:// URL) at once; anything else fails as a download that could not connect.
	public sealed class WWW
	{
		byte[] data;
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public AssetBundle assetBundle { get { return data == null ? null : new AssetBundle(); } }

		public WWW(string url, byte[] postData)
		{
			string path = url;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = Uri.UnescapeDataString(url.Substring(7));
			else if (url.Contains("://")) { error = "Could not resolve host: " + url; return; }
			if (File.Exists(path)) data = File.ReadAllBytes(path);
			else error = "Couldn't open file " + path;
		}
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, null); }
		public void Dispose() { data = null; }
	}

	// Serves the objects the host put into EngineHost.Assets.
	public class AssetBundle : Object
	{
		public Object Load(string name, Type type)
		{
			Object o;
			return EngineHost.Assets.TryGetValue(name, out o) && type.IsInstanceOfType(o) ? o : null;
		}
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}
}
