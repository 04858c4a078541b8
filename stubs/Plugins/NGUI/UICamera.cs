// Stands in for NGUI 2.x: UICamera (the event system: raycasts, press/drag/click messages, and static entry points for clicks) and UIEventListener.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public bool dragged;
	}

	static readonly List<UICamera> mList = new List<UICamera>();

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static RaycastHit lastHit;
	public static GameObject hoveredObject;
	public static GameObject fallThrough;
	/// <summary>
	/// One threshold of 4 pixels serves both mouse and touch in this stub. NGUI's UICamera keeps
	/// separate mouse and touch drag thresholds, and the touch one is far larger.
	/// </summary>
	public static float dragThreshold = 4f;

	public LayerMask eventReceiverMask = -1;
	public float rangeDistance = -1f;
	Camera mCam;

	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

	void Awake() { mList.Add(this); }
	void OnDestroy() { mList.Remove(this); }

	static List<UICamera> Active()
	{
		List<UICamera> list = mList.FindAll(c => c != null && c.enabled && c.gameObject.activeInHierarchy && c.cachedCamera != null && c.cachedCamera.enabled);
		list.Sort((a, b) => b.cachedCamera.depth.CompareTo(a.cachedCamera.depth));
		return list;
	}

	// The UI collider under a screen point, the front camera first.
	public static bool Raycast(Vector3 inPos, out RaycastHit hit)
	{
		foreach (UICamera uc in Active())
		{
			Camera cam = uc.cachedCamera;
			Vector3 v = cam.ScreenToViewportPoint(inPos);
			if (v.x < 0f || v.x > 1f || v.y < 0f || v.y > 1f) continue;
			float dist = uc.rangeDistance > 0f ? uc.rangeDistance : cam.farClipPlane - cam.nearClipPlane;
			if (Physics.Raycast(cam.ScreenPointToRay(inPos), out hit, dist, cam.cullingMask & uc.eventReceiverMask))
			{
				currentCamera = cam;
				return true;
			}
		}
		hit = new RaycastHit();
		return false;
	}

	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	static GameObject Under(Vector2 pos)
	{
		return Raycast(pos, out lastHit) ? lastHit.collider.gameObject : fallThrough;
	}

	// One step of the pointer (mouse or first touch): press on down, drag while held, release/click or drop on up;
	// a mouse also hovers.
	static void Process(Vector2 pos, bool down, bool held, bool up, bool mouse)
	{
		MouseOrTouch t = currentTouch;
		t.delta = down ? Vector2.zero : pos - t.pos;
		t.pos = pos;
		if (!down && !held && !up && t.delta == Vector2.zero) return;
		t.current = Under(pos);
		if (t.pressed == null && hoveredObject != t.current)
		{
			if (mouse) Notify(hoveredObject, "OnHover", false);
			hoveredObject = t.current;
			if (mouse) Notify(hoveredObject, "OnHover", true);
		}
		if (down)
		{
			t.pressed = t.current;
			t.totalDelta = Vector2.zero;
			t.dragged = false;
			Notify(t.pressed, "OnPress", true);
		}
		else if (held && t.pressed != null && t.delta != Vector2.zero)
		{
			t.totalDelta += t.delta;
			if (!t.dragged && t.totalDelta.magnitude > dragThreshold) t.dragged = true;
			if (t.dragged) Notify(t.pressed, "OnDrag", t.delta);
		}
		if (up && t.pressed != null)
		{
			GameObject pressed = t.pressed;
			t.pressed = null;
			Notify(pressed, "OnPress", false);
			if (!t.dragged && t.current == pressed) Notify(pressed, "OnClick", null);
			else if (t.dragged && t.current != null && t.current != pressed) Notify(t.current, "OnDrop", pressed);
			hoveredObject = t.current;
		}
	}

	/// <summary>
	/// Only the first touch and the left mouse button reach Process here, and no OnSelect,
	/// OnDoubleClick, OnTooltip or key messages are sent. NGUI's UICamera tracks every touch and
	/// mouse button and sends those messages too.
	/// </summary>
	void Update()
	{
		List<UICamera> active = Active();
		if (active.Count == 0 || active[0] != this) return;
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			bool up = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			Process(touch.position, touch.phase == TouchPhase.Began, !up, up, false);
		}
		else
		{
			Process(Input.mousePosition, Input.GetMouseButtonDown(0), Input.GetMouseButton(0), Input.GetMouseButtonUp(0), true);
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			if (scroll != 0f) Notify(hoveredObject, "OnScroll", scroll);
		}
	}

	static bool Hittable(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		return col == null || col.enabled;
	}

	// Entry point for the start and tests: a tap on go, as the camera gives it when go's collider is hit
	// (OnPress(true), OnPress(false), OnClick). False when go is inactive or its collider is off.
	public static bool Click(GameObject go)
	{
		if (!Hittable(go)) return false;
		Camera cam = NGUITools.FindCameraForLayer(go.layer);
		if (cam != null) { currentCamera = cam; currentTouch.pos = cam.WorldToScreenPoint(go.transform.position); }
		currentTouch.delta = currentTouch.totalDelta = Vector2.zero;
		currentTouch.current = currentTouch.pressed = hoveredObject = go;
		currentTouch.dragged = false;
		Notify(go, "OnPress", true);
		currentTouch.pressed = null;
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		return true;
	}

	// Entry point: a tap at a screen point; returns what it reached (the collider hit, else fallThrough).
	public static GameObject Tap(Vector2 screenPos)
	{
		Process(screenPos, true, true, false, false);
		GameObject go = currentTouch.pressed;
		Process(screenPos, false, false, true, false);
		return go;
	}

	// Entry point: presses go, drags it by delta screen pixels, drops it on dropOn (may be null) and releases.
	public static bool Drag(GameObject go, Vector2 delta, GameObject dropOn)
	{
		if (!Hittable(go)) return false;
		currentTouch.current = currentTouch.pressed = go;
		currentTouch.totalDelta = Vector2.zero;
		Notify(go, "OnPress", true);
		currentTouch.delta = currentTouch.totalDelta = delta;
		currentTouch.pos += delta;
		currentTouch.dragged = true;
		Notify(go, "OnDrag", delta);
		currentTouch.current = dropOn;
		if (dropOn != null) Notify(dropOn, "OnDrop", go);
		currentTouch.pressed = null;
		Notify(go, "OnPress", false);
		return true;
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject draggedObject);

	/// <summary>
	/// Only click, press, drag and drop reach delegates in this stub. NGUI's UIEventListener also
	/// has hover, select, scroll, double-click, key and input delegates.
	/// </summary>
	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;
	public ObjectDelegate onDrop;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
