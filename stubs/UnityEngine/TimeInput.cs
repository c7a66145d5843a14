// Stand-in for the Unity engine (UnityEngine): Time, Input (keys set by the host), KeyCode, Screen, Debug.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float time { get { return (float)(EngineHost.inFixed ? EngineHost.fixedTime : EngineHost.time); } }
		public static float deltaTime { get { return EngineHost.inFixed ? fixedDeltaTime : EngineHost.deltaTime; } }
		public static float realtimeSinceStartup { get { return (float)EngineHost.realtime; } }
		public static int frameCount { get { return EngineHost.frameCount; } }
	}

	// Keys are pressed and released by the host; GetKeyDown/GetKeyUp are true for the one frame after the change.
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static Vector3 mouse;

		public static void SetKey(KeyCode key, bool isDown)
		{
			if (isDown == held.Contains(key)) return;
			if (isDown) { held.Add(key); down.Add(key); } else { held.Remove(key); up.Add(key); }
		}
		public static void SetMousePosition(Vector3 position) { mouse = position; }
		internal static void EndFrame() { down.Clear(); up.Clear(); }
		internal static void Clear() { held.Clear(); down.Clear(); up.Clear(); mouse = Vector3.zero; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return mouse; } }

		// Unity's default axes, without smoothing: Horizontal = left/right (a/d), Vertical = down/up (s/w).
		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
				case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}
		static float Axis(KeyCode a, KeyCode b) { return held.Contains(a) || held.Contains(b) ? 1f : 0f; }
	}

	// Unity's key codes (values as Unity's).
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 800 by 600 in this stub, unlike Unity, which reports the current
		/// size of the game window or screen.
		/// </summary>
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
	}

	// Log lines go to standard error; errors and exceptions are also kept in EngineHost.Errors.
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message ?? "Null"); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + (message ?? "Null")); }
		public static void LogError(object message) { string text = (message ?? "Null").ToString(); Console.Error.WriteLine("Error: " + text); EngineHost.Errors.Add(text); }
		public static void LogException(Exception exception) { EngineHost.LogException(exception); }
	}
}
