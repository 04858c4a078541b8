// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIUtility, Event) and Gizmos; nothing is drawn.
namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public FontStyle fontStyle;
		public GUIStyleState normal = new GUIStyleState();
	}

	public sealed class GUILayoutOption
	{
		internal readonly float value;
		internal GUILayoutOption(float value) { this.value = value; }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(height); }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
	}

	public static class GUI
	{
		public static Color contentColor = Color.white;

		public static void Label(Rect position, string text) { }
	}

	public class GUIUtility
	{
		static string SystemCopyBuffer = "";

		/// <summary>
		/// Held in a process-local string, unlike Unity, which reads and writes the system
		/// clipboard.
		/// </summary>
		static string systemCopyBuffer { get { return SystemCopyBuffer; } set { SystemCopyBuffer = value ?? ""; } }
	}

	public sealed class Event
	{
		static Event s_Current = new Event { type = EventType.Layout };

		public EventType type;
		public KeyCode keyCode;
		public char character;

		/// <summary>
		/// Never null here, since outside GUI calls it gives a Layout event, whereas Unity's
		/// Event.current is null there.
		/// </summary>
		public static Event current { get { return s_Current; } internal set { s_Current = value ?? new Event { type = EventType.Layout }; } }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
	}

	public static class Gizmos
	{
		public static Color color = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
