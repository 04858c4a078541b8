/*
 * Drives switching between a fixed set of panels in two tween-driven phases, announcing each step
 * through events. Every public StartSetCurrentPanel overload funnels into the private one. It sets
 * Changing, remembers the target in NextPanel, raises StartChanging and starts deactivating the
 * current panel. OnPanelDeactivate then swaps the current and next panels, raises
 * CurrentPanelChanged and starts activating the new panel. OnPanelActivate clears Changing and
 * raises StopChanging. Each phase waits for the panel's AllTweensFinished event only when the
 * panel has a tween container and waitTweensFinished is set; otherwise it continues at once.
 */
#region Using Directives

using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

using UnityEngine;
using System.Collections;
using System;
using System.Linq;

public class UIPanelManager : MonoBehaviour
{
	public UIPanelController[] panels;
	public int initPanelIndex;

	/// <summary>
	/// When set, Start opens no panel and leaves CurrentPanelIndex at -1.
	/// </summary>
	public bool dontInitPanels = false;
	/// <summary>
	/// Used by the next Back call instead of the current panel's own back handling, then cleared,
	/// so it applies only once.
	/// </summary>
	public string firstBackPanel;
	public UISprite BackBtnImage;

	public event EventHandler StartChanging;
	public event EventHandler CurrentPanelChanged;
	public event EventHandler StopChanging;

	public bool waitTweensFinished = true;

	/// <summary>
	/// Checked first by every public entry point; while false, all panel changes and Back requests
	/// are silently ignored.
	/// </summary>
	public bool canChangePanel = true;

	private Menu3DCameraManager camManager;

	/// <summary>
	/// Stays -1 until an index-based change; name-based changes do not update it.
	/// </summary>
	private int _currentPanelIndex = -1;
	public int CurrentPanelIndex
	{
		get { return _currentPanelIndex; }
	}
	public UIPanelController NextPanel
	{
		get;
		private set;
	}

	public UIPanelController CurrentPanel
	{
		get;
		private set;
	}

	public UIPanelController PrevPanel
	{
		get;
		private set;
	}

	public bool Changing
	{
		get;
		private set;
	}

	public void StartSetCurrentPanel(int index)
	{
		if (!canChangePanel) return;
		if (panels != null)
		{
			// An out-of-range index switches to no panel: the current one is deactivated and
			// CurrentPanel becomes null, while the stored index keeps its old value.
			if (index < 0 || index >= panels.Length)
				StartSetCurrentPanel((UIPanelController)null);
			else
			{
				_currentPanelIndex = index;
				StartSetCurrentPanel(panels[index]);
			}

		}
	}

	public void StartSetCurrentPanel(string panelName, string backPanelName, EventArgs e = null)
	{
		if (!canChangePanel) return;
		if (panels != null)
		{
			// Matches on the GameObject name; an unknown name gives null and so also ends with no
			// current panel.
			var panel = panels.FirstOrDefault(p => p.gameObject.name == panelName);
			if (panel != null && !string.IsNullOrEmpty(backPanelName))
			{
				panel.backPanelName = backPanelName;
			}
			StartSetCurrentPanel(panel, e);
		}
	}

	/// <summary>
	/// Holds the panel's deactivateOnDismiss setting while RefreshCurrentPanel runs, so
	/// ActiveCurrentPanel can restore it.
	/// </summary>
	bool _tmp;

	/// <summary>
	/// Replays the current panel's deactivate and activate without changing panels or raising any
	/// manager events; deactivateOnDismiss is turned off in between.
	/// </summary>
	public void RefreshCurrentPanel()
	{
		if (CurrentPanel != null)
		{
			_tmp = CurrentPanel.deactivateOnDismiss;
			CurrentPanel.deactivateOnDismiss = false;
			// This handler is attached once per refresh and removed again when it runs.
			CurrentPanel.EventDeactivated -= RefreshCurrentPanelEventDeactivated;
			CurrentPanel.EventDeactivated += RefreshCurrentPanelEventDeactivated;
			CurrentPanel.StartDeactivating();
		}
	}

	void RefreshCurrentPanelEventDeactivated (object sender, EventArgs e)
	{
		if (CurrentPanel != null)
			CurrentPanel.EventDeactivated -= RefreshCurrentPanelEventDeactivated;
		StartCoroutine(ActiveCurrentPanel(CurrentPanel));
	}

	/// <summary>
	/// Waits until the end of the frame, then reads the CurrentPanel property rather than its
	/// argument.
	/// </summary>
	IEnumerator ActiveCurrentPanel (UIPanelController currentPanel)
	{
		yield return new WaitForEndOfFrame();
		CurrentPanel.deactivateOnDismiss = _tmp;
		CurrentPanel.StartActivating();
	}


	public void StartSetCurrentPanel(string panelName)
	{
		if (!canChangePanel) return;
		StartSetCurrentPanel(panelName, null, null);
	}

	void StartSetCurrentPanel(UIPanelController panel, EventArgs e = null)
	{
		if (!canChangePanel) return;
		// A request made while a change is in progress is dropped, not queued.
		if (Changing)
			return;
		
		Changing = true;
		
		NextPanel = panel;
		if (panel != null)
		{
			// The camera manager is looked up by object name on first use and cached; if none
			// exists, the camera is not moved.
			if (camManager == null)
			{
				var camGO = GameObject.Find("Menu3DCameraManager");
				if (camGO != null)
				{
					camManager = camGO.GetComponent<Menu3DCameraManager>();
					camManager.CameraFly(panel.name);
				}
			} else
				{
					camManager.CameraFly(panel.name);
				}
		}
		
		if (StartChanging != null)
			StartChanging(this, e);

		if (CurrentPanel != null)
		{
			// The finish handler is attached before StartDeactivating is called, and it is removed
			// again in OnPanelDeactivate.
			if (CurrentPanel.tweenContainer != null && waitTweensFinished)
				CurrentPanel.tweenContainer.AllTweensFinished += OnPanelDeactivate;
			CurrentPanel.StartDeactivating(e);
			// Without a tween wait, the whole switch may complete within this single call.
			if (CurrentPanel.tweenContainer == null || !waitTweensFinished)
				OnPanelDeactivate(null, e);
		}
		else
			OnPanelDeactivate(null, EventArgs.Empty);
	}

	void OnPanelDeactivate(object sender, EventArgs e)
	{
		if (CurrentPanel != null && CurrentPanel.tweenContainer != null)
			CurrentPanel.tweenContainer.AllTweensFinished -= OnPanelDeactivate;

		PrevPanel = CurrentPanel;
		CurrentPanel = NextPanel;
		NextPanel = null;

		// Selecting the panel that is already current still plays its deactivate and activate, but
		// raises no CurrentPanelChanged.
		if (PrevPanel != CurrentPanel)
		if (CurrentPanelChanged != null)
			CurrentPanelChanged(this, EventArgs.Empty);
		if (CurrentPanel != null)
		{
			if (CurrentPanel.tweenContainer != null && waitTweensFinished)
				CurrentPanel.tweenContainer.AllTweensFinished += OnPanelActivate;
			CurrentPanel.StartActivating(e);
			if (CurrentPanel.tweenContainer == null || !waitTweensFinished)
				OnPanelActivate(null, e);
		}
		else
			OnPanelActivate(null, e);
	}

	private void OnPanelActivate(object sender, EventArgs e)
	{
		if (CurrentPanel != null && CurrentPanel.tweenContainer != null)
			CurrentPanel.tweenContainer.AllTweensFinished -= OnPanelActivate;

		// Reaching this point is the only way Changing is cleared, so a tween container that never
		// finishes blocks all later changes.
		Changing = false;

		if (StopChanging != null)
			StopChanging(this, EventArgs.Empty);
	}

	public void Awake()
	{
		if (panels != null)
			foreach (var p in panels)
				p.Manager = this;
	}

	/// <summary>
	/// Each panel's Start is called explicitly, and the initial panel is opened one frame later.
	/// </summary>
	public IEnumerator Start()
	{
		if (panels != null)
			foreach (var panel in panels)
				panel.Start();
		yield return null;
		if (!dontInitPanels)
		{
			_currentPanelIndex = initPanelIndex;
			StartSetCurrentPanel(initPanelIndex);
		}
		else
			_currentPanelIndex = -1;
		yield return null;
	}

	public int GetPanelIndexByName(string panelName)
	{
		if (panels != null && panels.Length > 0)
		{
			for(int i =0; i < panels.Length; i++)
			{
				if(panels[i].gameObject.name == panelName)
					return i;
			}
		}
		return -1;
	}

	public void Back()
	{
		if (!canChangePanel) return;
		if (!string.IsNullOrEmpty(firstBackPanel))
		{
			StartSetCurrentPanel(firstBackPanel);
			firstBackPanel=null;
		}
		else
		{
			// Back is ignored while the current panel's tweens are playing.
			if (CurrentPanel!=null && (CurrentPanel.tweenContainer == null || !CurrentPanel.tweenContainer.Playing))
			{
				TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "BackButton");
				CurrentPanel.Back();
			}
		}
	}

	/// <summary>
	/// Jumps straight to initPanelIndex, ignoring firstBackPanel.
	/// </summary>
	public void SetDefaultPanel()
	{
		if (!canChangePanel) return;
		TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "ExitButton");
		_currentPanelIndex = initPanelIndex;
		StartSetCurrentPanel(initPanelIndex);
	}

}
