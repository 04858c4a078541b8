// Stand-in for the Unity engine: the player loop (object registry, lifecycle messages, coroutines, Invoke, destruction, scene loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class PlayerLoop
	{
		internal class Invocation { public string method; public float at, repeat; }
		class PendingLoad { public int index; public bool additive; public AsyncOperation op; }

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> invokers = new List<MonoBehaviour>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> timedDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<GameObject> suspended = new List<GameObject>();
		static readonly HashSet<GameObject> suspendedSet = new HashSet<GameObject>();
		static readonly List<PendingLoad> loads = new List<PendingLoad>();
		internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static int suspendDepth;
		internal static int loadedLevel = -1;
		internal static string loadedLevelName = "";

		internal static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed).ToList(); }
		internal static bool IsLoading { get { return loads.Count > 0; } }

		internal static void Register(GameObject go) { objects.Add(go); if (suspendDepth > 0 && suspendedSet.Add(go)) suspended.Add(go); }
		internal static void Unregister(GameObject go) { objects.Remove(go); }
		internal static void Suspend() { suspendDepth++; }
		internal static void Resume()
		{
			if (--suspendDepth > 0) return;
			while (suspended.Count > 0)
			{
				var list = suspended.ToList();
				suspended.Clear();
				suspendedSet.Clear();
				foreach (GameObject g in list)
					if (!g.destroyed) foreach (Component c in g.components.ToArray()) Refresh(c);
			}
		}

		internal static void Added(Component c)
		{
			if (c is MonoBehaviour mb) behaviours.Add(mb);
			Refresh(c);
		}
		internal static void RefreshTree(GameObject go)
		{
			foreach (Transform t in go.transform.Walk())
				foreach (Component c in t.gameObject.components.ToArray()) Refresh(c);
		}
		internal static void Refresh(Component c)
		{
			if (suspendDepth > 0) { if (suspendedSet.Add(c.go)) suspended.Add(c.go); return; }
			if (!(c is MonoBehaviour mb) || mb.destroyed) return;
			bool active = mb.go.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				Messages.Lifecycle(mb, "Awake");
				if (mb.destroyed) return;
				active = mb.go.activeInHierarchy;
			}
			bool want = active && mb.enabled;
			if (want && !mb.onEnabled)
			{
				mb.onEnabled = true;
				if (!mb.started && !mb.startQueued) { mb.startQueued = true; startQueue.Add(mb); }
				Messages.Lifecycle(mb, "OnEnable");
			}
			else if (!want && mb.onEnabled)
			{
				mb.onEnabled = false;
				Messages.Lifecycle(mb, "OnDisable");
			}
			if (!mb.go.activeInHierarchy) mb.StopAllCoroutines();
		}

		static void RunStarts()
		{
			while (startQueue.Count > 0)
			{
				var list = startQueue.ToList();
				startQueue.Clear();
				foreach (MonoBehaviour mb in list)
				{
					mb.startQueued = false;
					if (mb.destroyed || mb.started || !mb.onEnabled) continue;
					mb.started = true;
					if (Messages.Lifecycle(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
				}
			}
		}
		static void RunPhase(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.onEnabled && mb.started) Messages.Lifecycle(mb, message);
		}

		internal static void Track(MonoBehaviour mb) { if (!invokers.Contains(mb)) invokers.Add(mb); }
		static void RunInvokes()
		{
			foreach (MonoBehaviour mb in invokers.ToArray())
			{
				if (mb.destroyed) { invokers.Remove(mb); continue; }
				foreach (Invocation inv in mb.invokes.ToArray())
				{
					if (mb.destroyed || !mb.invokes.Contains(inv) || !Time.Reached(inv.at)) continue;
					if (inv.repeat < 0f) mb.invokes.Remove(inv); else inv.at = inv.repeat > 0f ? inv.at + inv.repeat : Time.time + Time.deltaTime;
					Messages.Call(mb, inv.method, Messages.NoValue, out bool found);
					if (!found) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called.");
				}
				if (mb.invokes.Count == 0) invokers.Remove(mb);
			}
		}

		internal static void Advance(Coroutine co)
		{
			if (!co.listed) { co.listed = true; routines.Add(co); }
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(co); return; }
				if (co.done) return;
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Stop(co); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitingOn = y;
				co.frame = Time.frameCount;
				if (y is WaitForSeconds ws) co.resumeAt = Time.time + ws.seconds;
				return;
			}
		}
		static bool Ready(Coroutine co)
		{
			if (co.done || co.frame >= Time.frameCount) return false;
			object w = co.waitingOn;
			if (w is WaitForEndOfFrame) return false;
			if (w is WaitForSeconds) return Time.Reached(co.resumeAt);
			if (w is Coroutine inner) return inner.done;
			if (w is AsyncOperation op) return op.isDone;
			if (w is WWW www) return www.isDone;
			return true;
		}
		static void RunCoroutines()
		{
			foreach (Coroutine co in routines.ToArray()) if (Ready(co)) Advance(co);
		}
		static void RunEndOfFrame()
		{
			foreach (Coroutine co in routines.Where(c => !c.done && c.waitingOn is WaitForEndOfFrame).ToArray()) Advance(co);
		}
		internal static void Stop(Coroutine co)
		{
			co.done = true;
			co.stack.Clear();
			routines.Remove(co);
			co.owner.coroutines.Remove(co);
		}

		internal static void DestroyAtEndOfFrame(Object obj) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); }
		internal static void DestroyLater(Object obj, float t) { timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			if (obj is GameObject go)
			{
				var tree = go.transform.Walk().Select(t => t.gameObject).ToList();
				foreach (GameObject g in tree)
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
						if (mb.onEnabled && !mb.destroyed) { mb.onEnabled = false; Messages.Lifecycle(mb, "OnDisable"); }
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) RemoveComponent(c);
				go.transform.Detach();
				foreach (GameObject g in tree) { g.destroyed = true; objects.Remove(g); }
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Messages.Lifecycle(mb, "OnDisable"); }
				RemoveComponent(c);
				c.go.components.Remove(c);
			}
			else obj.destroyed = true;
		}
		static void RemoveComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				mb.StopAllCoroutines();
				mb.invokes.Clear();
				if (mb.awoken) Messages.Lifecycle(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}
		static void RunDestroys()
		{
			for (int i = timedDestroy.Count - 1; i >= 0; i--)
				if (Time.Reached(timedDestroy[i].Value)) { DestroyAtEndOfFrame(timedDestroy[i].Key); timedDestroy.RemoveAt(i); }
			while (destroyQueue.Count > 0)
			{
				Object o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal static AsyncOperation QueueLoad(object level, bool additive, bool async)
		{
			int index = level is string name ? scenes.FindIndex(s => s.Key == name) : (int)level;
			if (index < 0 || index >= scenes.Count)
			{
				Debug.LogError("Level '" + level + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var load = new PendingLoad { index = index, additive = additive, op = async ? new AsyncOperation() : null };
			loads.Add(load);
			return load.op;
		}
		internal static void Load(int index, bool additive, bool notify)
		{
			if (!additive)
			{
				RunDestroys();
				foreach (GameObject go in AllObjects())
					if (go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
			}
			loadedLevel = index;
			loadedLevelName = scenes[index].Key;
			Time.levelLoadTime = Time.time;
			Suspend();
			try { scenes[index].Value(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { Resume(); }
			if (notify) SendToAll("OnLevelWasLoaded", index);
		}
		internal static void SendToAll(string message, object value)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.go.activeInHierarchy && Messages.Call(mb, message, value, out bool found) is IEnumerator e) mb.StartCoroutine(e);
		}
		static void RunLoads()
		{
			while (loads.Count > 0)
			{
				PendingLoad l = loads[0];
				loads.RemoveAt(0);
				Load(l.index, l.additive, true);
				if (l.op != null) l.op.Finish();
			}
		}

		internal static void Step()
		{
			RunLoads();
			Time.NextFrame();
			RunStarts();
			Physics.Simulate();
			RunPhase("Update");
			RunInvokes();
			RunCoroutines();
			Animation.Tick();
			RunStarts();
			RunPhase("LateUpdate");
			RunEndOfFrame();
			// Objects queued for destruction go away only here, after the end-of-frame coroutines
			// have resumed; in Unity, destruction is done before rendering, so those coroutines
			// already find such objects gone.
			RunDestroys();
			Input.EndFrame();
		}

		internal static void DestroyAll() { foreach (GameObject go in AllObjects()) if (go.transform.parent == null) DestroyNow(go); }
		internal static void Reset()
		{
			DestroyAll();
			objects.Clear(); behaviours.Clear(); startQueue.Clear(); invokers.Clear(); routines.Clear();
			destroyQueue.Clear(); timedDestroy.Clear(); suspended.Clear(); suspendedSet.Clear(); loads.Clear(); scenes.Clear();
			suspendDepth = 0; loadedLevel = -1; loadedLevelName = "";
			Time.Reset();
			Input.Reset();
		}
	}

	internal static class Messages
	{
		internal static readonly object NoValue = new object();
		class Target { public MethodInfo method; public Type param; }
		static readonly Dictionary<(Type, string), Target[]> cache = new Dictionary<(Type, string), Target[]>();
		static readonly object[] noArgs = new object[0];

		static Target[] Find(Type type, string name)
		{
			var key = (type, name);
			if (cache.TryGetValue(key, out Target[] found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
						list.Add(m);
			return cache[key] = list.Select(m => new Target { method = m, param = m.GetParameters().Select(p => p.ParameterType).FirstOrDefault() }).ToArray();
		}

		internal static object Lifecycle(MonoBehaviour mb, string name)
		{
			foreach (Target m in Find(mb.GetType(), name))
				if (m.param == null) return Invoke(m.method, mb, noArgs);
			return null;
		}

		internal static object Call(MonoBehaviour mb, string name, object value, out bool found)
		{
			found = false;
			Target[] ms = Find(mb.GetType(), name);
			if (ms.Length == 0) return null;
			MethodInfo pick = null;
			object[] args = null;
			foreach (Target m in ms)
			{
				if (m.param != null && value != NoValue && (value == null ? !m.param.IsValueType : m.param.IsInstanceOfType(value))) { pick = m.method; args = new[] { value }; break; }
				if (m.param == null && pick == null) { pick = m.method; args = noArgs; }
			}
			found = true;
			if (pick == null)
			{
				Debug.LogError("Failed to call function " + name + " of class " + mb.GetType().Name);
				return null;
			}
			return Invoke(pick, mb, args);
		}

		static object Invoke(MethodInfo method, MonoBehaviour mb, object[] args)
		{
			try { return method.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy) return false;
			bool any = false;
			foreach (MonoBehaviour mb in go.Live().OfType<MonoBehaviour>().ToArray())
			{
				if (Call(mb, name, value, out bool found) is IEnumerator e) mb.StartCoroutine(e);
				any |= found;
			}
			return any;
		}
	}
}
