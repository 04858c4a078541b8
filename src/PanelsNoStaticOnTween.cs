/*
 * Switches a set of UIPanels between static and non-static widget mode around tweening.
 * widgetsAreStatic is cleared when the tween container raises StartPaying and set again when
 * AllTweensFinished fires. Awake subscribes both handlers, then calls the finish handler directly
 * so the panels start out static before any tween runs. OnDestroy removes both subscriptions.
 */
using System;
using UnityEngine;

public class PanelsNoStaticOnTween : MonoBehaviour
{
	public UITweenContainer tweenContainer;

	public UIPanel[] uiPanels;

	private void Awake()
	{
		if (tweenContainer == null)
		{
			tweenContainer = GetComponent<UITweenContainer>();
		}
		tweenContainer.StartPaying += HandleTweenContainerStartPaying;
		tweenContainer.AllTweensFinished += HandleTweenContainerAllTweensFinished;
		HandleTweenContainerAllTweensFinished(null, null);
	}

	private void HandleTweenContainerStartPaying(object sender, EventArgs e)
	{
		// A null or empty array is skipped; every element must be non-null.
		if (uiPanels != null && uiPanels.Length > 0)
		{
			for (int i = 0; i < uiPanels.Length; i++)
			{
				uiPanels[i].widgetsAreStatic = false;
			}
		}
	}

	private void HandleTweenContainerAllTweensFinished(object sender, EventArgs e)
	{
		if (uiPanels != null && uiPanels.Length > 0)
		{
			for (int i = 0; i < uiPanels.Length; i++)
			{
				uiPanels[i].widgetsAreStatic = true;
			}
		}
	}

	private void OnDestroy()
	{
		if (tweenContainer != null)
		{
			tweenContainer.StartPaying -= HandleTweenContainerStartPaying;
			tweenContainer.AllTweensFinished -= HandleTweenContainerAllTweensFinished;
		}
	}
}
