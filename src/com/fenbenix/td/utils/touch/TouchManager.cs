/*
 * Turns touches, or the left mouse button when no touch is active, into touch, move, hold, tap,
 * double-tap, cancel and release events. ReadTouches and ReadMouse track each contact in a Finger
 * and feed Begin, Move, CheckHold and End, which judge gestures by real time and distance from the
 * start point. Every event goes through Dispatch, so a listener must be both added and marked
 * ready.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.fenbenix.td.utils.touch
{
	public class TouchManager : MonoBehaviour
	{
		public enum EnumListenerType
		{
			AFTER
		}

		private const float TapTime = 0.3f;
		private const float DoubleTapTime = 0.3f;
		private const float HoldTime = 0.6f;
		private const float MoveThreshold = 10f;

		private static TouchManager _instance;

		private readonly List<ITouchable> _listeners = new List<ITouchable>();
		private readonly HashSet<ITouchable> _ready = new HashSet<ITouchable>();
		private readonly Dictionary<int, Finger> _fingers = new Dictionary<int, Finger>();
		private Finger _mouseFinger;
		/// <summary>
		/// -1 means no tap is waiting to pair into a double tap.
		/// </summary>
		private float _lastTapTime = -1f;
		private Vector2 _lastTapPosition;

		public event EventHandler onTouchScreen;

		public static TouchManager Instance
		{
			get
			{
				// AddComponent runs Awake, which also stores the new component.
				if (_instance == null)
					_instance = new GameObject("TouchManager").AddComponent<TouchManager>();
				return _instance;
			}
		}

		private void Awake()
		{
			_instance = this;
		}

		private void OnDestroy()
		{
			if (_instance == this)
				_instance = null;
		}

		public void AddListener(ITouchable listener, EnumListenerType type)
		{
			if (!_listeners.Contains(listener))
				_listeners.Add(listener);
		}

		public void SetReadyToListen(ITouchable listener, bool ready)
		{
			if (ready)
				_ready.Add(listener);
			else
				_ready.Remove(listener);
		}

		public bool IsReadyToListen(ITouchable listener)
		{
			return _ready.Contains(listener);
		}

		// Runs after the UI camera's Update, so listeners armed by a UI fall-through event this frame hear it.
		private void LateUpdate()
		{
			// Still-tracked fingers keep the touch path running one more frame after the last
			// touch lifts, so they are cleared and OnReleaseAll is sent.
			if (Input.touchCount > 0 || _fingers.Count > 0)
				ReadTouches();
			else
				ReadMouse();
		}

		private void ReadTouches()
		{
			List<Finger> movedFingers = new List<Finger>();
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				Finger finger;
				// A finger unseen before is started as if it had just begun, and that frame sends
				// only OnTouch for it.
				if (touch.phase == TouchPhase.Began || !_fingers.TryGetValue(touch.fingerId, out finger))
				{
					finger = new Finger();
					finger.touch = touch;
					_fingers[touch.fingerId] = finger;
					Begin(finger, touch.position);
					continue;
				}
				finger.touch = touch;
				finger.touchDeltaPosition = touch.deltaPosition;
				if (touch.phase == TouchPhase.Canceled)
				{
					_fingers.Remove(touch.fingerId);
					Dispatch(l => l.OnCancel());
				}
				else if (touch.phase == TouchPhase.Ended)
				{
					_fingers.Remove(touch.fingerId);
					End(finger, touch.position);
				}
				else if (touch.phase == TouchPhase.Moved && touch.deltaPosition != Vector2.zero)
				{
					Move(finger, touch.position);
					movedFingers.Add(finger);
				}
				else
				{
					CheckHold(finger);
				}
			}
			if (movedFingers.Count > 0)
			{
				// With two fingers tracked, the pair form of OnMoved is sent even if only one of
				// them moved.
				if (_fingers.Count >= 2)
				{
					Finger[] pair = new Finger[2];
					_fingers.Values.CopyTo(pair, 0);
					Dispatch(l => l.OnMoved(pair[0], pair[1]));
				}
				else
				{
					Dispatch(l => l.OnMoved(movedFingers[0]));
				}
			}
			if (Input.touchCount == 0)
				_fingers.Clear();
			if (_fingers.Count == 0)
				Dispatch(l => l.OnReleaseAll());
		}

		private void ReadMouse()
		{
			Vector2 position = Input.mousePosition;
			if (_mouseFinger == null)
			{
				if (!Input.GetMouseButton(0))
					return;
				_mouseFinger = new Finger();
				_mouseFinger.mouse.position = position;
				Begin(_mouseFinger, position);
				return;
			}
			// The delta is measured against the position stored on the previous frame.
			_mouseFinger.mouse.deltaPosition = position - _mouseFinger.mouse.position;
			_mouseFinger.mouse.position = position;
			if (!Input.GetMouseButton(0))
			{
				Finger finger = _mouseFinger;
				_mouseFinger = null;
				End(finger, position);
				Dispatch(l => l.OnReleaseAll());
			}
			else if (_mouseFinger.mouse.deltaPosition != Vector2.zero)
			{
				Move(_mouseFinger, position);
				Dispatch(l => l.OnMoved(_mouseFinger));
			}
			else
			{
				CheckHold(_mouseFinger);
			}
		}

		private void Begin(Finger finger, Vector2 position)
		{
			finger.startTime = Time.realtimeSinceStartup;
			finger.startPosition = position;
			if (onTouchScreen != null)
				onTouchScreen(this, EventArgs.Empty);
			Dispatch(l => l.OnTouch(finger));
		}

		private void Move(Finger finger, Vector2 position)
		{
			// moved is never cleared, so once a finger strays over 10 px from its start it can no
			// longer tap or hold, even if it comes back.
			if ((position - finger.startPosition).magnitude > MoveThreshold)
				finger.moved = true;
		}

		private void CheckHold(Finger finger)
		{
			// Fires once per finger, only on frames without movement, after 0.6 s of real time
			// held still.
			if (!finger.moved && !finger.held && Time.realtimeSinceStartup - finger.startTime >= HoldTime)
			{
				finger.held = true;
				Dispatch(l => l.OnHold(finger));
			}
		}

		private void End(Finger finger, Vector2 position)
		{
			Move(finger, position);
			float now = Time.realtimeSinceStartup;
			// A tap needs no movement, no hold and a press of at most 0.3 s.
			if (finger.moved || finger.held || now - finger.startTime > TapTime)
				return;
			Dispatch(l => l.OnTap(finger));
			// OnTap goes out before this check, so the second tap of a pair sends OnTap then
			// OnDoubleTap. A tap at 1.00 s then one ending at 1.25 s 4 px away is a double;
			// resetting to -1 stops a third tap chaining.
			if (_lastTapTime >= 0f && now - _lastTapTime <= DoubleTapTime && (position - _lastTapPosition).magnitude <= MoveThreshold)
			{
				_lastTapTime = -1f;
				Dispatch(l => l.OnDoubleTap(finger));
				return;
			}
			_lastTapTime = now;
			_lastTapPosition = position;
		}

		// Only listeners marked ready hear the event; the first that handles it stops the rest.
		private void Dispatch(Func<ITouchable, bool> handler)
		{
			// Iterating a copy lets listeners add themselves during dispatch.
			foreach (ITouchable listener in _listeners.ToArray())
			{
				if (_ready.Contains(listener) && handler(listener))
					return;
			}
		}
	}
}
