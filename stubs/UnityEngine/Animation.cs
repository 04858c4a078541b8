// Stand-in for the Unity engine: legacy Animation, AnimationState, AnimationClip and AnimationEvent; clock-driven state, nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers, BasedOnClipBounds, BasedOnUserBounds }

	public class AnimationEvent
	{
		public string functionName;
		public float time;
	}

	public class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
		public WrapMode wrapMode;
		public float length { get; internal set; }
		public void AddEvent(AnimationEvent evt) { events.Add(evt); }
	}

	public class AnimationState
	{
		float startTime;
		float timeAtStart;
		internal float fired;

		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public float speed = 1f;
		public WrapMode wrapMode;
		public bool enabled;
		public float length { get { return clip == null ? 0f : clip.length; } }

		public float time
		{
			get { return enabled ? timeAtStart + (Time.time - startTime) * speed : timeAtStart; }
			set { timeAtStart = value; startTime = Time.time; }
		}

		internal bool Running
		{
			get
			{
				if (!enabled) return false;
				WrapMode m = wrapMode != WrapMode.Default ? wrapMode : clip != null ? clip.wrapMode : WrapMode.Default;
				if (m == WrapMode.Loop || m == WrapMode.PingPong || m == WrapMode.ClampForever) return true;
				float t = time;
				return startTime == Time.time || (speed >= 0f ? t < length : t > 0f);
			}
		}

		internal void Start()
		{
			enabled = true;
			time = speed < 0f ? length : 0f;
			fired = -1f;
		}
		internal void Stop()
		{
			enabled = false;
			timeAtStart = 0f;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationClip> clips = new List<AnimationClip>();
		readonly List<string> names = new List<string>();
		[NonSerialized] readonly List<AnimationState> states = new List<AnimationState>();
		static readonly List<Animation> live = new List<Animation>();
		bool wasActive;

		public AnimationClip clip;
		public bool playAutomatically = true;

		public Animation() { live.Add(this); }

		// Run by the player loop after Update: the default clip starts when the object comes active, and the clip events a
		// playing non-looping state has passed are sent to the object, its state stopping at the clip's end.
		internal static void Tick()
		{
			live.RemoveAll(a => a.destroyed);
			foreach (Animation a in live.ToArray())
			{
				bool active = a.go != null && a.isEnabled && a.go.activeInHierarchy;
				if (active && !a.wasActive && a.playAutomatically && a.clip != null && a[a.clip.name] == null)
					a.AddClip(a.clip, a.clip.name);
				if (active && !a.wasActive && a.playAutomatically)
					a.Play();
				a.wasActive = active;
				if (!active)
					continue;
				foreach (AnimationState s in a.States().ToArray())
				{
					WrapMode m = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip != null ? s.clip.wrapMode : WrapMode.Default;
					// Looping and ping-pong states never send clip events or stop here, unlike
					// Unity, which sends a clip's events again on every cycle.
					if (!s.enabled || s.clip == null || m == WrapMode.Loop || m == WrapMode.PingPong)
						continue;
					float t = Mathf.Min(s.time, s.length);
					foreach (AnimationEvent e in s.clip.events.ToArray())
						if (e.time > s.fired && e.time <= t && !a.destroyed)
							a.go.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
					s.fired = t;
					if (t >= s.length && m != WrapMode.ClampForever)
						s.Stop();
				}
			}
		}
		public WrapMode wrapMode;
		public AnimationCullingType cullingType;

		List<AnimationState> States()
		{
			if (states.Count != names.Count)
			{
				states.Clear();
				for (int i = 0; i < names.Count; i++)
					states.Add(new AnimationState { clip = clips[i], name = names[i], wrapMode = wrapMode });
			}
			return states;
		}

		public AnimationState this[string name] { get { return States().Find(s => s.name == name); } }

		public bool isPlaying { get { return States().Exists(s => s.Running); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.Running; }

		public int GetClipCount() { return names.Count; }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s == null ? null : s.clip; }

		public void AddClip(AnimationClip clip, string newName)
		{
			States();
			int i = names.IndexOf(newName);
			if (i >= 0)
			{
				names.RemoveAt(i);
				clips.RemoveAt(i);
				states.RemoveAt(i);
			}
			names.Add(newName);
			clips.Add(clip);
			states.Add(new AnimationState { clip = clip, name = newName, wrapMode = wrapMode });
		}

		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			AnimationState st = this[animation];
			if (st == null)
				return false;
			foreach (AnimationState s in states)
				if (s != st) s.Stop();
			st.Start();
			return true;
		}
		/// <summary>
		/// Switches at once with no blend in this stub, unlike Unity, which fades the other
		/// animations out over a default 0.3 seconds.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }

		public void Stop() { foreach (AnimationState s in States()) s.Stop(); }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.Stop(); }

		public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }
	}
}
