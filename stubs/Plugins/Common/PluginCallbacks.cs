// Stand-in helper for the vendor SDKs: delivers their answers on the next frame, as the native plug-ins answer through a scene object.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PluginCallbacks : MonoBehaviour
{
	static PluginCallbacks _instance;
	static readonly Queue<Action> _pending = new Queue<Action>();

	public static void Post(Action action)
	{
		if (_instance == null)
		{
			_pending.Clear();
			GameObject go = new GameObject("PluginCallbacks");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<PluginCallbacks>();
		}
		_pending.Enqueue(action);
	}

	void Update()
	{
		for (int count = _pending.Count; count > 0; count--)
		{
			_pending.Dequeue()();
		}
	}
}
