/*
 * Shows a two-part health bar built from the GreenBar and BlackBar children of the instantiated
 * prefab. The green bar is scaled to a percentage, and both bars hide after secondsToShow.
 * InitializeMeshes runs from onAdd, gives both bars quad meshes and records the default scale,
 * position and width. Activate restores those defaults and subscribes to print-screen mode
 * changes; Deactivate and OnDestroy unsubscribe.
 */
using UnityEngine;
using com.fenbenix.td.core;

public class HealthBarComponent : GameEntityComponent, IGameEntityComponent
{
	void PrintScreenModeChanged(object sender, System.EventArgs e)
	{
		// Hides the bar when print-screen mode turns on; turning it off does not show the bar
		// again.
		if (ConsoleManager.Instance.PrintScreenMode)
		{
			Show(false);
		}
	}

	public float secondsToShow;

	float _showTimer = 0;

	GameObject _greenBar;
	GameObject _blackBar;

	Vector3 defaultScale;
	Vector3 defaultPosition;

	float defaultSize;

	public Vector3 WorldPosition
	{
		get { return _greenBar.transform.position; }
	}

	public override void Awake()
	{
		base.Awake();
	}

	protected override void onAdd()
	{
		base.onAdd();

		if ( componentGameObject )
		{
			InitializeMeshes();
		}
	}

	public override void Update()
	{
		base.Update();

		// The hide timer advances only during Play, or in any state when updateOnPauseState is
		// set.
		if (GameManager.Instance.currentGameState == GameStates.Play || updateOnPauseState)
		{
			_showTimer += Time.deltaTime;
			if (_showTimer >= secondsToShow)
			{
				Show(false);
			}
		}
	}

	public void Show(bool show)
	{
		if (show)
		{
			_showTimer = 0;
		}

		_greenBar.GetComponent<Renderer>().enabled = show;
		_blackBar.GetComponent<Renderer>().enabled = show;
	}

	public void UpdateHealthWithPercent(float percent)
	{
		if (percent > 0)
		{
			// Percent runs on a 0–100 scale, so 50 halves the default x scale; a percent of zero
			// or below leaves the bar unchanged.
			float targetScaleX = defaultScale.x * (percent * 0.01f);
			// An unchanged width returns early without showing the bar again or resetting its
			// timer.
			if (_greenBar.transform.localScale.x == targetScaleX)
			{
				return;
			}

			// Keeps the bar's left edge fixed as it shrinks: with width 2 and 50 percent, x =
			// default.x - 1 + 0.5 + 0.6 = default.x + 0.1; y is forced to 0.
			_greenBar.transform.localPosition = new Vector3(defaultPosition.x - defaultSize * 0.5f + defaultSize * 0.5f * (percent * 0.01f) + 0.6f, 0, defaultPosition.z);
			_greenBar.transform.localScale = new Vector3(
				targetScaleX,
				defaultScale.y,
				defaultScale.z
			);

			if (null != ConsoleManager.Instance)
			{
				// With the free camera or print-screen mode active, updates stay hidden.
				if (ConsoleManager.Instance.freecamera || ConsoleManager.Instance.PrintScreenMode)
				{
					Show(false);
					return;
				}
			}

			Show(true);
		}
	}

	public override void Activate()
	{
		base.Activate();
		_greenBar.transform.localScale = defaultScale;
		_greenBar.transform.localPosition = defaultPosition;
		Show(false);

		if (ConsoleManager.Instance != null)
		{
			ConsoleManager.Instance.PrintScreenModeChanged += PrintScreenModeChanged;
		}
	}

	public override void Deactivate()
	{
		Show(false);

		if (ConsoleManager.Instance != null)
		{
			ConsoleManager.Instance.PrintScreenModeChanged -= PrintScreenModeChanged;
		}
	}

	protected void InitializeMeshes()
	{
		_greenBar = componentGameObject.transform.FindChild("GreenBar").gameObject;
		if (_greenBar)
		{
			MeshFilter meshFilter = (MeshFilter)_greenBar.transform.GetComponent(typeof(MeshFilter));
			meshFilter.mesh = BillboardObject.CreateQuadScaled(2,2);
		}

		_blackBar = componentGameObject.transform.FindChild("BlackBar").gameObject;
		if (_blackBar)
		{
			MeshFilter meshFilter = (MeshFilter)_blackBar.transform.GetComponent(typeof(MeshFilter));
			meshFilter.mesh = BillboardObject.CreateQuadScaled(2, 2);
		}	

		// Defaults are captured after the meshes are replaced. The lift by the owner's bounds
		// moves the whole prefab object, so the green bar's recorded local position is unaffected,
		// and defaultSize is its world-space width.
		defaultScale = _greenBar.transform.localScale;
		if (null == prefabContainer)
		{
			componentGameObject.transform.Translate(0, Owner.info.bounds.extents.y, 0);
		}
		defaultPosition = _greenBar.transform.localPosition;
		defaultSize = _greenBar.GetComponent<Renderer>().bounds.size.x;
	}

	void OnDestroy()
	{
		if (ConsoleManager.Instance != null)
		{
			ConsoleManager.Instance.PrintScreenModeChanged -= PrintScreenModeChanged;
		}
	}
}
