// Stand-in for the Unity engine: device-side helpers (Handheld, Android Java bridge, QualitySettings, Profiler, Caching, Cursor, Resolution).
using System;

namespace UnityEngine
{
	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Handheld
	{
		static AndroidActivityIndicatorStyle style = AndroidActivityIndicatorStyle.DontShow;
		internal static bool indicatorShown;

		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { Handheld.style = style; }
		/// <summary>
		/// No indicator is drawn; only indicatorShown records that one would show, which is for any
		/// style but DontShow, whereas Unity shows it on the device.
		/// </summary>
		public static void StartActivityIndicator() { indicatorShown = style != AndroidActivityIndicatorStyle.DontShow; }
		public static void StopActivityIndicator() { indicatorShown = false; }
	}

	// There is no Java VM here: each call answers the default and is logged the first time it is made (polls repeat them every frame).
	public class AndroidJavaObject
	{
		static readonly System.Collections.Generic.HashSet<string> logged = new System.Collections.Generic.HashSet<string>();
		readonly string className;

		static void Log(string call) { if (logged.Add(call)) Debug.Log(call); }

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Log("AndroidJavaObject: new " + className);
		}

		public void Call(string methodName, params object[] args) { Log("AndroidJavaObject: " + className + "." + methodName); }
		public void CallStatic(string methodName, params object[] args) { Log("AndroidJavaObject: " + className + "." + methodName + (args.Length > 0 ? "(" + string.Join(", ", args) + ")" : "")); }
		public T CallStatic<T>(string methodName, params object[] args)
		{
			Log("AndroidJavaObject: " + className + "." + methodName);
			return default(T);
		}
		public T GetStatic<T>(string fieldName)
		{
			Log("AndroidJavaObject: " + className + "." + fieldName);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
		static int level = 3;

		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
	}

	public static class Profiler
	{
		public static long GetMonoUsedSize() { return GC.GetTotalMemory(false); }
		public static long GetMonoHeapSize() { return GC.GetGCMemoryInfo().HeapSizeBytes; }
		/// <summary>
		/// Reports the whole process working set, whereas Unity's figure counts only the memory its
		/// own allocators hold.
		/// </summary>
		public static long GetTotalAllocatedMemory() { return Environment.WorkingSet; }
	}

	public static class Caching
	{
		internal static readonly System.Collections.Generic.HashSet<string> cached = new System.Collections.Generic.HashSet<string>();

		public static bool ready { get { return true; } }
		public static bool CleanCache() { cached.Clear(); return true; }
		public static bool IsVersionCached(string url, int version) { return cached.Contains(url + "#" + version); }
	}

	public static class Cursor
	{
		/// <summary>
		/// Setting it only stores the flag and hides no cursor, unlike Unity.
		/// </summary>
		public static bool visible = true;
	}
}
