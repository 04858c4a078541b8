/*
 * A pooled wave icon: its properties switch the sprite, the background and the collider together,
 * and Release tells the pool through BecameUnused. DeleteOnRelease and Delete let non-poolable
 * icons be destroyed instead of reused.
 */
using System;

using com.fenbenix.td.utils.pool;

using UnityEngine;

using Object = UnityEngine.Object;

public class WaveIconController : MonoBehaviour, IReusable
{
	public UISprite sprite;
	public UISprite background;
	public UITweenContainer tweener;
	public TweenAlpha tween;
	public float width = 63;

	private bool _isVisible;
	private bool _spawn;
	private bool _showBackground = true;
	public bool isNotPoolable;

	public bool IsVisible
	{
		get { return _isVisible; }
		set
		{
			// The background is shown only when the icon is visible and ShowBackground is set.
			_isVisible = value;
			sprite.enabled = _isVisible;
			if (background != null)
				background.enabled = _isVisible && _showBackground;
			if (GetComponent<Collider>() != null)
				GetComponent<Collider>().enabled = _isVisible;
		}
	}

	public bool Spawn
	{
		get { return _spawn; }
		set
		{
			_spawn = value;
			if (background != null)
			{
				// Spawned and not-spawned waves use different background sprites.
				background.spriteName = value ? "wave_back_01" : "wave_back_02";
				background.MakePixelPerfect();
			}
		}
	}

	public bool ShowBackground
	{
		get { return _showBackground; }
		set
		{
			_showBackground = value;
			// This ignores IsVisible, so it can enable the background on a hidden icon.
			if (background != null)
				background.enabled = _showBackground;
		}
	}

	public void SetAlpha(float alpha)
	{
		sprite.alpha = alpha;
		if (background != null)
			background.alpha = alpha;
	}

	public EventHandler BecameUnused { get; set; }


	public void Release(bool force = false)
	{
		if (BecameUnused != null)
		{
			BecameUnused(this, EventArgs.Empty);
		}
	}

	public bool DeleteOnRelease
	{
		get
		{
			return isNotPoolable;
		}
	}

	public bool IsReleasable
	{
		get
		{
			// An icon can be released only once a pool has attached a listener.
			return BecameUnused != null;
		}
	}

	public void Delete()
	{
		if (gameObject != null)
		{
			Destroy(gameObject);
		}
	}
}
