// Stand-in for the Unity engine: Application (Android player; scene loading through the table the start fills).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logCallback;
		internal static bool quitRequested;
		internal static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return false; } }
		/// <summary>
		/// Always English here, unlike Unity, which reports the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return reachability; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TowerDefence");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
		/// <summary>
		/// Only logs the address, unlike Unity, which opens it in the device browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		/// <summary>
		/// Only logs and raises quitRequested, unlike Unity, which shuts the player down.
		/// </summary>
		public static void Quit() { Debug.Log("Application.Quit"); quitRequested = true; }
		public static void ExternalCall(string functionName, params object[] args) { Debug.Log("Application.ExternalCall: " + functionName); }
		public static void ExternalEval(string script) { Debug.Log("Application.ExternalEval: " + script); }
		/// <summary>
		/// Only logs the name and writes no file, unlike Unity, which saves a PNG screenshot.
		/// </summary>
		public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot: " + filename); }

		public static string loadedLevelName { get { return PlayerLoop.loadedLevelName; } }
		public static bool isLoadingLevel { get { return PlayerLoop.IsLoading; } }
		public static void LoadLevel(int index) { PlayerLoop.QueueLoad(index, false, false); }
		public static void LoadLevel(string name) { PlayerLoop.QueueLoad(name, false, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return PlayerLoop.QueueLoad(index, false, true); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return PlayerLoop.QueueLoad(levelName, false, true); }
		public static void LoadLevelAdditive(int index) { PlayerLoop.QueueLoad(index, true, false); }
		public static void LoadLevelAdditive(string name) { PlayerLoop.QueueLoad(name, true, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return PlayerLoop.QueueLoad(index, true, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return PlayerLoop.QueueLoad(levelName, true, true); }

		internal static void Reset() { logCallback = null; quitRequested = false; reachability = NetworkReachability.ReachableViaLocalAreaNetwork; targetFrameRate = -1; runInBackground = false; }
	}
}
