/*
 * Tweens the alpha of NGUI widgets on a 0-100 scale. Awake caches the first UIWidget found on the
 * object or its children, and Start and Reset widen that to all of them when includeChildren is
 * set. OnUpdate writes a linear blend of from and to through alfa.
 */
using UnityEngine;

/// <summary>
/// Tween the object's local color.
/// </summary>

public class TweenColorAlfa : UITweener
{
	public float from = 100.0f;
	public float to = 0f;
	public bool includeChildren = false;
	
	
	UIWidget[] mWidgets;

	/// <summary>
	/// The getter returns the first cached widget's alpha times 100, or 0 when there is none. The
	/// setter divides by 100 and clamps to 0..1, so 150 becomes 1.
	/// </summary>
	public float alfa
	{
		get
		{
			if (mWidgets != null && mWidgets.Length > 0)
				return mWidgets[0].alpha * 100;

			return 0f;
		}
		set
		{
			float val = value / 100.0f;
			
			if (val < 0.0f) val = 0.0f;
			else if (val > 1.0f) val = 1.0f;
			
			if (mWidgets != null)
			{
				foreach(UIWidget w in mWidgets) w.alpha = val;
			}
		}
	}
	
	void Awake ()
	{
		UIWidget w = GetComponentInChildren<UIWidget>();
		if (w != null) mWidgets = new UIWidget[]{w};
	}

	void Start () {
		if (includeChildren)
		    mWidgets = GetComponentsInChildren<UIWidget>();
	}

	protected override void OnUpdate (float factor, bool isFinished)
	{
		alfa = from * (1f - factor) + to * factor;
	}

	/// <summary>
	/// Start the tweening operation.
	/// </summary>
	
	static public TweenColorAlfa Begin (GameObject go, float duration, float alfa)
	{
		TweenColorAlfa comp = UITweener.Begin<TweenColorAlfa>(go, duration);
		comp.from = comp.alfa;
		comp.to = alfa;
		return comp;
	}

	static public TweenColorAlfa Begin (GameObject go, float duration, float from, float to)
	{
		TweenColorAlfa comp = UITweener.Begin<TweenColorAlfa>(go, duration);
		comp.from = from;
		comp.to = to;
		return comp;
	}
	
	public new void Reset ()
	{
		base.Reset();
		
		if (includeChildren)
			mWidgets = GetComponentsInChildren<UIWidget>();
	}
}
