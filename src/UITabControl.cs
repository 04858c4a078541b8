/*
 * Keeps a row of tab checkboxes in sync with a UIPanelManager and optionally lets a gamepad cycle
 * through the tabs. Checking a tab asks the manager to open the panel named in that tab. While the
 * manager is changing panels, every checkbox is disabled and its handler detached, so the state
 * updates made in CurrentPanelChanged do not start another change. When a pad is connected, Start
 * also links the usable tabs into a left/right ring for the pad controller.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UITabControl : MonoBehaviour
{

	[Serializable]
	public class TabLink
	{
		public UIImageCheckbox checkbox;
		public string panelName;
	}

	public bool usePadController;

	public UIPanelManager panelManager;
	public TabLink[] tabs;
	/// <summary>
	/// Holds only the tabs that get a pad component, in tab order; it can be shorter than tabs.
	/// </summary>
	List<PadControllerClick> PadControllerClicks;

	private PadControllerClick prevTab;
	
	

	private PadPanelController gamePadpanel;

	void Start()
	{
		usePadController  = true;
		if (panelManager != null)
		{
			panelManager.CurrentPanelChanged += PanelManager_CurrentPanelChanged;
			panelManager.StartChanging += PanelManager_StartChanging;
			panelManager.StopChanging += PanelManager_StopChanging;
		}
		if (tabs != null && tabs.Length > 0)
		{
			PadControllerClicks = new List<PadControllerClick>();
			foreach (var tab in tabs)
			{
				// Tabs that are inactive or whose BoxCollider is disabled are left out of the pad
				// chain but still get the check handler.
				if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount()>0 && tab.checkbox.gameObject.GetComponent<BoxCollider>().enabled  && tab.checkbox.gameObject.activeSelf)
				{
					var PadControllerClick = tab.checkbox.gameObject.AddComponent<PadControllerClick>();
					PadControllerClicks.Add(PadControllerClick);
					// Each new entry is linked to the one before it; for eligible tabs A, B and C
					// this gives A.right=B, B.left=A, B.right=C and C.left=B.
					if (prevTab!=null)
					{
						prevTab.right = PadControllerClick;
						PadControllerClick.left = prevTab;
					}
					prevTab = PadControllerClick;
				}
				tab.checkbox.IsCheckedChanged += Tabcheckbox_IsCheckedChanged;
			}
			if (usePadController && PadControllerManager.Exists && PadControllerManager.Instance.PadCount()>0)
			{
				gamePadpanel = GetComponent<PadPanelController>();
				if (gamePadpanel==null)
				gamePadpanel = gameObject.AddComponent<PadPanelController>();
				gamePadpanel.NeedToDefaultSelectFE = true;
				gamePadpanel.actionForSelect = AnimationOrTween.Trigger.OnClick;
				gamePadpanel.KeyForMoveRight = ControllerButtons.BUMPER_RIGHT;
				gamePadpanel.KeyForMoveLeft = ControllerButtons.BUMPER_LEFT;
				gamePadpanel.KeyForMoveDown = ControllerButtons.NONE;
				gamePadpanel.KeyForMoveDown = ControllerButtons.NONE;
				gamePadpanel.KeyForInput = ControllerButtons.NONE;
				gamePadpanel.AnalogClickToDown = ControllerAnalogClick.NONE;
				gamePadpanel.AnalogClickToLeft = ControllerAnalogClick.LEFT_TRIGGER;
				gamePadpanel.AnalogClickToRight = ControllerAnalogClick.RIGHT_TRIGGER;
				gamePadpanel.AnalogClickToUP = ControllerAnalogClick.NONE;
				gamePadpanel.firstElement = PadControllerClicks[0];
				// Closes the chain into a ring, so with A, B and C, A.left=C and C.right=A, and
				// moving past either end wraps around.
				PadControllerClicks[0].left = PadControllerClicks[PadControllerClicks.Count-1];
				PadControllerClicks[PadControllerClicks.Count-1].right = PadControllerClicks[0];
			}
		}
	}

	/// <summary>
	/// Only reacts when a checkbox becomes checked; unchecking does nothing.
	/// </summary>
	void Tabcheckbox_IsCheckedChanged(object sender, EventArgs e)
	{
		var cb = sender as UIImageCheckbox;
		if (cb.isChecked)
		{
			var selectedtab = tabs.FirstOrDefault(t => t.checkbox == cb);
			if (selectedtab != null)
			{
				panelManager.StartSetCurrentPanel(selectedtab.panelName);

			}
		}
	}

	/// <summary>
	/// Paired with PanelManager_StopChanging, so the handler added in Start is removed and then
	/// re-added once per change.
	/// </summary>
	void PanelManager_StartChanging(object sender, EventArgs e)
	{
		if (tabs != null && tabs.Length > 0)
		{
			foreach (var tab in tabs)
			{
				tab.checkbox.isEnabled = false;
				tab.checkbox.IsCheckedChanged -= Tabcheckbox_IsCheckedChanged;
			}
		}
	}

	void PanelManager_CurrentPanelChanged(object sender, EventArgs e)
	{
		if (tabs != null && tabs.Length > 0)
		{
			foreach (var tab in tabs)
			{
				// Checks exactly the tab whose panelName matches the new panel's GameObject name;
				// when there is no current panel, all tabs are unchecked.
				tab.checkbox.SetState(panelManager.CurrentPanel != null && panelManager.CurrentPanel.gameObject.name == tab.panelName);
			}
		}
	}

	void PanelManager_StopChanging(object sender, EventArgs e)
	{
		if (tabs != null && tabs.Length > 0)
		{
			foreach (var tab in tabs)
			{
				tab.checkbox.isEnabled = true;
				tab.checkbox.IsCheckedChanged += Tabcheckbox_IsCheckedChanged;
			}
		}
	}
}
