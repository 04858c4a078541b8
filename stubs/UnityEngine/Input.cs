// Stand-in for the Unity engine: Input, fed by the start through EngineHost.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), prev = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static Touch[] touchList = new Touch[0];
		internal static Vector3 mouse;
		internal static string[] joysticks = new string[0];

		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !prev.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && prev.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static bool anyKeyDown { get { foreach (KeyCode k in held) if (!prev.Contains(k)) return true; return false; } }
		/// <summary>
		/// An axis that was never set gives 0 here; Unity throws an ArgumentException for an axis
		/// not set up in the input manager.
		/// </summary>
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		/// <summary>
		/// Unity zeroes all axes and buttons for one frame; here axis values stay cleared until set
		/// again, and held keys still read as held, with only their key-down edge dropped.
		/// </summary>
		public static void ResetInputAxes() { axes.Clear(); prev.UnionWith(held); }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }
		public static string[] GetJoystickNames() { return (string[])joysticks.Clone(); }

		internal static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
		internal static void SetAxis(string name, float value) { axes[name] = value; }
		internal static void EndFrame() { prev.Clear(); prev.UnionWith(held); }
		internal static void Reset() { held.Clear(); prev.Clear(); axes.Clear(); touchList = new Touch[0]; mouse = Vector3.zero; joysticks = new string[0]; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
		JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
		JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
	}
}
