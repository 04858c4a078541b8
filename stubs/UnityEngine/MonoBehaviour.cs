// Stand-in for the Unity engine: MonoBehaviour, coroutines and yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal bool done, listed;
		internal int frame;
		internal float resumeAt;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, onEnabled, started, startQueued;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<PlayerLoop.Invocation> invokes = new List<PlayerLoop.Invocation>();

		public Coroutine StartCoroutine(IEnumerator routine) { return StartRoutine(routine, null); }
		public Coroutine StartCoroutine(string methodName)
		{
			object r = Messages.Call(this, methodName, Messages.NoValue, out bool found);
			if (!found) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return StartRoutine(r as IEnumerator, methodName);
		}
		Coroutine StartRoutine(IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine, methodName);
			coroutines.Add(co);
			PlayerLoop.Advance(co);
			return co;
		}
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (c.methodName == methodName) PlayerLoop.Stop(c);
		}
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (c.stack.Contains(routine)) PlayerLoop.Stop(c);
		}
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) PlayerLoop.Stop(c); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invokes.Add(new PlayerLoop.Invocation { method = methodName, at = Time.time + time, repeat = repeatRate });
			PlayerLoop.Track(this);
		}
		public void CancelInvoke() { invokes.Clear(); }
		public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
		public bool IsInvoking() { return invokes.Count > 0; }
		public bool IsInvoking(string methodName) { return invokes.Exists(i => i.method == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
