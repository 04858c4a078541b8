using UnityEngine;

/// <summary>
/// Tween the object's local rotation.
/// </summary>

public class TweenRotationNormal : UITweener
{
	public Vector3 from;
	public Vector3 to;
	
	Transform mTrans;
	
	/// <summary>
	/// Cached version of 'transform'
	/// </summary>
	
	public new Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	
	/// <summary>
	/// Tween's current value.
	/// </summary>
	
	public Quaternion rotation
	{
		get
		{
			return cachedTransform.localRotation;
		}
		set
		{
			cachedTransform.localRotation = value;
		}
	}
	
	/// <summary>
	/// Tween the value.
	/// </summary>

	protected override void OnUpdate (float factor, bool isFinished) { cachedTransform.localRotation = Quaternion.Euler(from * (1f - factor) + to * factor); }
	
	/// <summary>
	/// Start the tweening operation.
	/// </summary>

	static public TweenRotationNormal Begin (GameObject go, float duration, Quaternion rot)
	{
		TweenRotationNormal comp = UITweener.Begin<TweenRotationNormal>(go, duration);
		comp.from = comp.rotation.eulerAngles;
		comp.to = rot.eulerAngles;
		
		// Zero or negative duration jumps straight to the end value and stops.
		if (duration <= 0.0f)
		{
			comp.Sample(1.0f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
