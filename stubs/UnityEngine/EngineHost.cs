// Stand-in for the Unity engine: the driver the start and the tests use in place of the engine's player.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static void RegisterScene(string name, Action build) { PlayerLoop.scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		public static void Reset() { PlayerLoop.Reset(); Application.Reset(); PlayerPrefs.Reset(); Resources.Reset(); }
		public static void LoadFirstScene() { PlayerLoop.Load(0, false, false); }
		public static void Step() { PlayerLoop.Step(); }
		public static void RunFrames(int frames) { for (int i = 0; i < frames; i++) PlayerLoop.Step(); }
		public static void RegisterResource(string path, Object asset)
		{
			if (asset is GameObject go) { go.transform.parent = null; go.isAsset = true; PlayerLoop.Unregister(go); PlayerLoop.RefreshTree(go); }
			Resources.loaded[path + "|" + asset.GetType().FullName] = asset;
		}
		public static void Pause(bool paused) { PlayerLoop.SendToAll("OnApplicationPause", paused); }
		public static void Quit() { PlayerLoop.SendToAll("OnApplicationQuit", Messages.NoValue); PlayerPrefs.Save(); PlayerLoop.DestroyAll(); }
		public static bool QuitRequested { get { return Application.quitRequested; } }

		public static Vector3 MousePosition { get { return Input.mouse; } set { Input.mouse = value; } }
		public static void SetMouseButton(int button, bool down) { Input.SetKey(KeyCode.Mouse0 + button, down); }
		public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }
		public static void SetAxis(string axisName, float value) { Input.SetAxis(axisName, value); }
		public static void SetJoysticks(params string[] names) { Input.joysticks = names ?? new string[0]; }
		public static void SetTouches(params Touch[] touches) { Input.touchList = touches ?? new Touch[0]; }
		public static NetworkReachability InternetReachability { get { return Application.internetReachability; } set { Application.reachability = value; } }
	}
}
