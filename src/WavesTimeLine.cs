/*
 * Places wave icons along a time axis, each at its spawn time multiplied by timePositionCoef. A
 * child Mover scrolls so the axis follows the play clock supplied through SetGetPlayTimeFunc. Each
 * frame, Update turns the clock into CurrentPosition, which activates pooled icons for waves
 * entering the view and releases those leaving it. BlinkIcon detaches a wave's icons from the
 * Mover and plays their tweener, and the icons return to the pool when it finishes. Awake builds
 * the pool and Mover only if the component is enabled, and must run before WaveStates or
 * WavesShown is set.
 */
using System;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils.pool;
using UnityEngine;

public class WavesTimeLine : MonoBehaviour {
	public UILabel hintLabel;

	public float ViewWidth;

	public GameObject waveIconPrefab;
	private float _iconWidth;

	private WaveState[] _waveStates;

	public WaveState[] WaveStates {
		get {
			return _waveStates;
		}
		set {
			_waveStates = value;
			OnSetWaveStates();
			_currentPosition = 0;
			OnSetCurrentPosition();
		}
	}

	private ReusableObjectPool<WaveIconController> _iconsPool;

	private float _currentPosition;
	private Transform _mover;
	private GameEntitiesSL _enemiesSL;

	private class WaveIconPos {
		public float pos;
		public WaveState waveState;
		public WaveIconController icon;
		public WaveIconController[] includedIcons;

		public WaveIconPos(float position, WaveState ws)
		{
			pos = position;
			waveState = ws;
			icon = null;
			includedIcons = new WaveIconController[(ws.Wave.includedWaves == null) ? 0 : ws.Wave.includedWaves.Length];
			for (int i = 0; i < includedIcons.Length; i++)
			{
				includedIcons[i] = null;
			}
		}
	}

	private WaveIconPos[] _wavePositions;


	/// <summary>
	/// Units per second of play time; with 5, a wave spawning at 20 s sits at position 100.
	/// </summary>
	public float timePositionCoef = 5;
 	Func<float> GetPlayTimeFunc;

	public float CurrentPosition {
		get {
			return _currentPosition;
		}
		set {
			_currentPosition = value;
			OnSetCurrentPosition();
		}
	}

	/// <summary>
	/// Stores the clock and syncs the position to it at once, so the view is correct before the
	/// next Update.
	/// </summary>
	public void SetGetPlayTimeFunc(Func<float> func)
	{
		GetPlayTimeFunc = func;
		CurrentPosition = func() * timePositionCoef;
	}

	private bool _wavesShown;

	public bool WavesShown {
		get {
			return _wavesShown;
		}
		
		set {
			_wavesShown = value;

			if (_iconsPool.BusyCount > 0)
			{
				foreach (WaveIconController wic in _iconsPool.BusyObjects)
				{
					wic.IsVisible = _wavesShown;
				}
			}
		}
	}

	void Awake()
	{
		// A disabled component skips all setup, leaving the pool and Mover null.
		if (enabled)
		{
			_enemiesSL = ResourceManager.Instance.Creeps;

			// Icon width comes from the prefab's x scale.
			_iconWidth = waveIconPrefab.transform.localScale.x;

			_iconsPool = new ReusableObjectPool<WaveIconController>(new DefaultCreator<WaveIconController>((obj) => CreateWaveIcon(obj)));

			_mover = (new GameObject("Mover")).transform;
			_mover.parent = transform;
			_mover.transform.localScale = Vector3.one;
			_mover.transform.localPosition = new Vector3(ViewWidth / 2, 0, 0);
		}
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1, 0, 0.5f, 1);
		Vector3 scale = transform.lossyScale;
		Gizmos.DrawWireCube(transform.position, new Vector3(ViewWidth * scale.x, 20 * scale.y, 0));
	}

	WaveIconController CreateWaveIcon(object obj)
	{
		GameObject go = Instantiate(waveIconPrefab) as GameObject;
		WaveIconController wi = go.GetComponent<WaveIconController>();
		wi.transform.parent = _mover;
		wi.transform.localScale = wi.transform.lossyScale;
		// New icons start inactive; ActivateIcon switches them on.
		wi.gameObject.SetActive(false);
		return wi;
	}

	private void OnSetWaveStates()
	{
		if (_wavePositions != null)
		{
			foreach (WaveIconPos wp in _wavePositions)
			{
				DeactivateIcon(wp);
			}
		}

		if (_waveStates == null || _waveStates.Length == 0)
		{
			_wavePositions = null;
			return;
		}

		WaveState ws;
		System.Collections.Generic.List<WaveIconPos> wps = new System.Collections.Generic.List<WaveIconPos>();
		for (int i = 0; i < _waveStates.Length; i++)
		{
			ws = _waveStates[i];
			// Slots are not packed: a position depends only on spawn time, so close spawn times
			// put icons on top of each other.
			wps.Add(new WaveIconPos(ws.playTimeWhenSpawn * timePositionCoef, ws));
		}
		_wavePositions = wps.ToArray();
	}

	private void OnSetCurrentPosition()
	{
		if (_wavePositions == null)
			return;

		foreach (var wavePos in _wavePositions)
		{
			// Icons whose tweener is still playing are kept even when out of view, so a blink
			// always runs to its end.
			if (wavePos.icon != null && !wavePos.icon.tweener.Playing)
			{
				if (wavePos.pos < _currentPosition || wavePos.pos > _currentPosition + ViewWidth)
				{
					DeactivateIcon(wavePos);
				}
			}
			// Activation uses strict bounds, so a wave sitting exactly on either edge is not
			// activated.
			if (wavePos.icon == null && wavePos.pos > _currentPosition && wavePos.pos < _currentPosition + ViewWidth)
			{
				ActivateIcon(wavePos);
			}
		}

		_mover.localPosition = new Vector3(ViewWidth/ 2 + _currentPosition, 0, 0);
	}

	public void BlinkIcon(WaveState waveState)
	{
		if (_wavePositions == null)
		{
			return;
		}

		foreach (WaveIconPos wp in _wavePositions)
		{
			if (wp.waveState == waveState)
			{
				ActivateIcon(wp);
				if (wp.icon.tweener.Playing)
				{
					wp.icon.tweener.AllTweensFinished -= IconTweensFinished;
					wp.icon.tweener.StopTweens();
				}
				// Setting the parent keeps the world position, so the blinking icon stops
				// scrolling with the Mover.
				wp.icon.transform.parent = transform;
				wp.icon.tweener.AllTweensFinished += IconTweensFinished;
				wp.icon.tweener.Play();
				wp.icon.tweener.enabled = true;
				if (wp.includedIcons.Length > 0)
				{
					foreach (WaveIconController wic in wp.includedIcons)
					{
						wic.transform.parent = transform;
						wic.tweener.Play();
						wic.tweener.enabled = true;
					}
				}
			    break;
			}
		}
	}


	/// <summary>
	/// When a blink ends, turns off the tweeners and releases all of the slot's icons. If the wave
	/// is still in view, the next position update fetches new ones under the Mover.
	/// </summary>
	void IconTweensFinished(object sender, EventArgs e)
	{
		UITweenContainer tween = sender as UITweenContainer;

		foreach (WaveIconPos wp in _wavePositions)
		{
			if (wp.icon != null && wp.icon.tweener == tween)
			{
				wp.icon.tweener.enabled = false;
				wp.icon.tweener.AllTweensFinished -= IconTweensFinished;

				if (wp.includedIcons.Length > 0)
				{
					foreach (WaveIconController wic in wp.includedIcons)
					{
						if (wic != null)
						{
							wic.tweener.enabled = false;
						}
					}
				}
			    DeactivateIcon(wp);
			    break;
			}
		}
	}

	private void DeactivateIcon(WaveIconPos wp)
	{
		if (wp.icon != null)
		{
			_iconsPool.ReleaseObject(wp.icon);
			wp.icon.IsVisible = false;
			wp.icon.gameObject.SetActive(false);
			wp.icon = null;
		}
		if (wp.includedIcons.Length > 0)
		{
			for (int i = 0; i < wp.includedIcons.Length; i++)
			{
				if (wp.includedIcons[i] != null)
				{
					_iconsPool.ReleaseObject(wp.includedIcons[i]);
					wp.includedIcons[i].IsVisible = false;
					wp.includedIcons[i].gameObject.SetActive(false);
					wp.includedIcons[i] = null;
				}
			}
		}
	}

	private void ActivateIcon(WaveIconPos wp)
	{
		if (wp.icon == null)
		{
			wp.icon = _iconsPool.GetFreeObject();
			wp.icon.gameObject.SetActive(true);
			if (wp.icon.transform.parent != _mover)
			{
				wp.icon.transform.parent = _mover;
			}
			// With pos 100 and _iconWidth 40, the icon centres at x = -120 in Mover space.
			wp.icon.transform.localPosition = new Vector3(-(wp.pos + _iconWidth / 2), 0, 0);
			wp.icon.IsVisible = _wavesShown;

			if (wp.waveState.Wave.icon != null)
			{
				wp.icon.sprite.spriteName = wp.waveState.Wave.icon;
			}
			else
			{
				wp.icon.sprite.spriteName = _enemiesSL.GetEntityWithName(wp.waveState.Wave.enemyType).defaultIcon;
			}

			// Resizes the sprite to the native size of the sprite name just chosen.
			wp.icon.sprite.MakePixelPerfect();
		}
		if (wp.includedIcons.Length > 0)
		{
			for (int i = 0; i < wp.includedIcons.Length; i++)
			{
				if (wp.includedIcons[i] == null)
				{
					WaveIconController wi = _iconsPool.GetFreeObject();
					wi.gameObject.SetActive(true);
					if (wi.transform.parent != _mover)
					{
						wi.transform.parent = _mover;
					}
					// Included icons step by _iconWidth - 10, so neighbours overlap by 10 units;
					// with pos 100 and width 40, the first included icon sits at -150.
					wi.transform.localPosition = new Vector3(-(wp.pos + _iconWidth / 2) - (_iconWidth - 10) * (i + 1), 0, 0);
					wi.IsVisible = _wavesShown;
					wp.includedIcons[i] = wi;

					var wave = wp.waveState.Wave.includedWaves[i];
					if (wave.icon != null)
					{
						wi.sprite.spriteName = wave.icon;
					}
					else
					{
                        wi.sprite.spriteName = _enemiesSL.GetEntityWithName(wave.enemyType).defaultIcon;
					}

                    wi.sprite.MakePixelPerfect();
				}
			}
		}
	}

	void Update()
	{
		// With no clock set, the position stays where it was last put.
		if (GetPlayTimeFunc != null)
		{
			CurrentPosition = GetPlayTimeFunc() * timePositionCoef;
		}
	}
}
