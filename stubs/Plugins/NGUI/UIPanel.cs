// Stands in for NGUI 2.x: UIPanel, UIDrawCall, UIRoot, UIAnchor, UIGrid, UITable, UIDraggablePanel, UIDragPanelContents, SpringPanel, UIPanelAlpha.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None, HardClip, AlphaClip, SoftClip }
}

public class UIPanel : MonoBehaviour
{
	public bool widgetsAreStatic;
	/// <summary>
	/// Nothing is hidden outside clipRange in this stub. NGUI's UIPanel clips its widgets' geometry
	/// to it.
	/// </summary>
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public Vector4 clipRange = Vector4.zero;
	public Vector2 clipSoftness = new Vector2(40f, 40f);
	Transform mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	// Draws nothing: the panel's widgets keep their own state.
	public void LateUpdate() { }
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { PixelPerfect, FixedSize, FixedSizeOnMobiles }

	static readonly List<UIRoot> mRoots = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.FixedSize;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	public bool automatic { get { return scalingStyle == Scaling.PixelPerfect; } set { scalingStyle = value ? Scaling.PixelPerfect : Scaling.FixedSize; } }

	public int activeHeight
	{
		get
		{
			bool fixedSize = scalingStyle == Scaling.FixedSize || (scalingStyle == Scaling.FixedSizeOnMobiles && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer));
			if (fixedSize) return Mathf.Max(2, manualHeight);
			return Mathf.Max(2, Mathf.Clamp(Screen.height, minimumHeight, Mathf.Max(minimumHeight, maximumHeight)));
		}
	}

	void Awake() { mRoots.Add(this); }
	void OnDestroy() { mRoots.Remove(this); }
	void Start() { Update(); }

	// The root's scale maps activeHeight UI units onto the two world units a UI camera shows.
	void Update()
	{
		float s = 2f / activeHeight;
		Transform t = transform;
		if (t.localScale.x != s || t.localScale.y != s || t.localScale.z != s) t.localScale = new Vector3(s, s, s);
	}

	public static void Broadcast(string funcName, object param)
	{
		foreach (UIRoot root in mRoots.ToArray())
			if (root != null) root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera;
	public Side side = Side.Center;
	public Vector2 relativeOffset = Vector2.zero;

	// Keeps the object at its side of the camera's view, with relativeOffset in view units.
	void Update()
	{
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		if (uiCamera == null) return;
		Vector3 v = new Vector3(0.5f, 0.5f, 0f);
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) v.x = 0f;
		else if (side == Side.BottomRight || side == Side.Right || side == Side.TopRight) v.x = 1f;
		if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) v.y = 1f;
		else if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) v.y = 0f;
		v.x += relativeOffset.x;
		v.y += relativeOffset.y;
		Transform t = transform;
		v.z = uiCamera.WorldToViewportPoint(t.position).z;
		Vector3 pos = uiCamera.ViewportToWorldPoint(v);
		if (t.position != pos) t.position = pos;
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;
	public bool sorted;
	public bool hideInactive = true;
	// The game's own: the pad buttons (PadControllerClick) of the laid-out children, in order.
	public List<dynamic> ItemList = new List<dynamic>();
	bool mStarted;

	void Start() { mStarted = true; Reposition(); }

	void Update()
	{
		if (repositionNow) { repositionNow = false; Reposition(); }
	}

	public void Reposition()
	{
		if (!mStarted) { repositionNow = true; return; }
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform)
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		// Names compare ordinally here, so "B" sorts before "a". NGUI's UIGrid sorts names with
		// string.Compare, which follows the culture.
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		ItemList.Clear();
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, depth) : new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
			foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
				if (mb.GetType().Name == "PadControllerClick") { ItemList.Add(mb); break; }
		}
	}
}

public class UITable : MonoBehaviour
{
	public int columns;
	public Vector2 padding = Vector2.zero;
	public bool sorted;
	public bool hideInactive = true;
	public bool repositionNow;
	// The game's own: orders (and may filter) the children before they are laid out.
	public Func<List<Transform>, List<Transform>> sortTable;
	bool mStarted;

	void Start() { mStarted = true; Reposition(); }

	void LateUpdate()
	{
		if (repositionNow) { repositionNow = false; Reposition(); }
	}

	// Rows (and columns when columns > 0) as tall and wide as their largest cell, downwards from the table's origin.
	public void Reposition()
	{
		if (!mStarted) { repositionNow = true; return; }
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform)
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		if (sortTable != null) list = sortTable(list);
		int cols = columns > 0 ? columns : 1;
		Bounds[] bounds = new Bounds[list.Count];
		float[] widths = new float[cols];
		float[] heights = new float[(list.Count + cols - 1) / cols];
		for (int i = 0; i < list.Count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], list[i]);
			Vector3 s = Vector3.Scale(bounds[i].size, list[i].localScale);
			widths[i % cols] = Mathf.Max(widths[i % cols], s.x);
			heights[i / cols] = Mathf.Max(heights[i / cols], s.y);
		}
		float y = 0f;
		for (int row = 0; row < heights.Length; ++row)
		{
			float x = 0f;
			for (int col = 0; col < cols && row * cols + col < list.Count; ++col)
			{
				int i = row * cols + col;
				Transform t = list[i];
				Vector3 min = Vector3.Scale(bounds[i].min, t.localScale), max = Vector3.Scale(bounds[i].max, t.localScale);
				t.localPosition = new Vector3(x + padding.x - min.x, y - padding.y - max.y, t.localPosition.z);
				x += widths[col] + padding.x * 2f;
			}
			y -= heights[row] + padding.y * 2f;
		}
	}
}

public class UIDraggablePanel : IgnoreTimeScale
{
	public bool restrictWithinPanel = true;
	public Vector3 scale = Vector3.one;
	UIPanel mPanel;
	bool mPressed;

	UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

	Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	bool Exceeds(int axis)
	{
		UIPanel p = panel;
		if (p == null || p.clipping == UIDrawCall.Clipping.None) return false;
		float size = bounds.size[axis], clip = axis == 0 ? p.clipRange.z : p.clipRange.w;
		if (p.clipping == UIDrawCall.Clipping.SoftClip) size += (axis == 0 ? p.clipSoftness.x : p.clipSoftness.y) * 2f;
		return size > clip;
	}

	public bool shouldMoveHorizontally { get { return scale.x != 0f && Exceeds(0); } }
	public bool shouldMoveVertically { get { return scale.y != 0f && Exceeds(1); } }

	// Moves the content by relative (local units) and the clip window the other way, so the window stays on screen.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null)
		{
			Vector4 cr = p.clipRange;
			cr.x -= relative.x;
			cr.y -= relative.y;
			p.clipRange = cr;
		}
		UpdateScrollbars(false);
	}

	// The move that brings the content back inside the clip window (or aligns it to the window's top-left when smaller).
	Vector3 Constrain()
	{
		UIPanel p = panel;
		if (p == null || p.clipping == UIDrawCall.Clipping.None) return Vector3.zero;
		Bounds b = bounds;
		Vector4 cr = p.clipRange;
		float xMin = cr.x - cr.z * 0.5f, xMax = cr.x + cr.z * 0.5f, yMin = cr.y - cr.w * 0.5f, yMax = cr.y + cr.w * 0.5f;
		Vector3 off = Vector3.zero;
		if (b.size.x <= cr.z) off.x = xMin - b.min.x;
		else if (b.min.x > xMin) off.x = xMin - b.min.x;
		else if (b.max.x < xMax) off.x = xMax - b.max.x;
		if (b.size.y <= cr.w) off.y = yMax - b.max.y;
		else if (b.max.y < yMax) off.y = yMax - b.max.y;
		else if (b.min.y > yMin) off.y = yMin - b.min.y;
		if (scale.x == 0f) off.x = 0f;
		if (scale.y == 0f) off.y = 0f;
		return off;
	}

	public bool RestrictWithinBounds(bool instant)
	{
		Vector3 off = Constrain();
		if (off.sqrMagnitude <= 0.0001f) return false;
		if (instant) MoveRelative(off);
		else SpringPanel.Begin(gameObject, transform.localPosition + off, 13f);
		return true;
	}

	public void ResetPosition()
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		Vector4 cr = p.clipRange;
		Vector3 off = new Vector3(scale.x != 0f ? cr.x - cr.z * 0.5f - b.min.x : 0f, scale.y != 0f ? cr.y + cr.w * 0.5f - b.max.y : 0f, 0f);
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
		MoveRelative(off);
	}

	// No scroll bars are drawn.
	public void UpdateScrollbars(bool recalculateBounds) { }

	/// <summary>
	/// Release here only springs the content back inside the clip window. NGUI's UIDraggablePanel
	/// by default keeps it moving with momentum after release and also scrolls on the mouse wheel.
	/// </summary>
	public void Press(bool pressed)
	{
		if (!enabled) return;
		mPressed = pressed && (shouldMoveHorizontally || shouldMoveVertically);
		if (pressed)
		{
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
		}
		else if (restrictWithinPanel) RestrictWithinBounds(false);
	}

	// A drag of delta screen pixels, turned into the panel's local units.
	public void Drag(Vector2 delta)
	{
		if (!enabled || !mPressed) return;
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		float px = root != null && Screen.height > 0 ? (float)root.activeHeight / Screen.height : 1f;
		Vector3 lossy = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
		Vector3 move = Vector3.Scale(new Vector3(delta.x, delta.y, 0f) * px, scale);
		if (root != null && lossy.x != 0f && lossy.y != 0f) move = new Vector3(move.x * root.transform.localScale.x / lossy.x, move.y * root.transform.localScale.y / lossy.y, 0f);
		MoveRelative(move);
	}
}

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}

	/// <summary>
	/// No OnScroll is forwarded here. NGUI's UIDragPanelContents also passes mouse-wheel scrolling
	/// to its draggable panel.
	/// </summary>
	void OnPress(bool pressed)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) draggablePanel.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) draggablePanel.Drag(delta);
	}
}

public class SpringPanel : IgnoreTimeScale
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	UIDraggablePanel mDrag;

	void Update()
	{
		float delta = UpdateRealTimeDelta();
		if (mDrag == null) mDrag = GetComponent<UIDraggablePanel>();
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, delta);
		if ((after - target).magnitude < 0.01f) { after = target; enabled = false; }
		if (mDrag != null) mDrag.MoveRelative(after - before);
		else t.localPosition = after;
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}

// Fades every widget under it by alpha, over the alpha each widget had when first seen.
public class UIPanelAlpha : MonoBehaviour
{
	public float alpha = 1f;
	readonly Dictionary<UIWidget, float> mBase = new Dictionary<UIWidget, float>();
	float mLast = -1f;

	void LateUpdate()
	{
		UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
		bool added = false;
		foreach (UIWidget w in widgets)
			if (!mBase.ContainsKey(w)) { mBase[w] = w.alpha; added = true; }
		if (!added && mLast == alpha) return;
		mLast = alpha;
		foreach (UIWidget w in widgets) w.alpha = mBase[w] * alpha;
	}
}
