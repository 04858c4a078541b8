/*
 * Drives the rate-the-app prompt. All three buttons share one click handler that acts according to
 * which button sent the click and then closes the panel. Panel events hide the exit button while
 * the panel is open and show it again once it has closed. When a gamepad is connected, they also
 * attach pad keys to the buttons and show a pad helper, which is removed when closing starts.
 */
using System;
using UnityEngine;

public class RatePanelController : MonoBehaviour
{
	/// <summary>
	/// These are store link formats, and {0} takes the app id: iOS reads it from GlobalPreferences
	/// under "appStoreId", while Android uses a fixed package id.
	/// </summary>
	public const string DIRECT_URL_IOS = "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id={0}";
	public const string DIRECT_URL_IOS7 = "itms-apps://itunes.apple.com/app/id{0}";
	public const string DIRECT_URL_ANDROID = "market://details?id={0}";

	public UIButtonController rateBtn;
	public UIButtonController dontRemindBtn;
	public UIButtonController laterBtn;
	public UIPanelController _panel;
	public GameObject exitButton;

	/// <summary>
	/// Each button subscription is skipped when that button is unassigned, but _panel must be
	/// assigned.
	/// </summary>
	public virtual void Awake()
	{
	  if (rateBtn != null)
	  {
		rateBtn.Click += HandleButtonClick;
	  }

	  if (dontRemindBtn != null)
	  {
		dontRemindBtn.Click += HandleButtonClick;
	  }

	  if (laterBtn != null)
	  {
		laterBtn.Click += HandleButtonClick;
	  }

	  _panel.EventStartActivating += Handle_panelEventStartActivating;
	  _panel.EventDeactivated += Handle_panelEventDeactivated;
	  _panel.EventStartDeactivating += Handle_panelEventStartDeactivating;
	}

	/// <summary>
	/// Removes the pad helper shown on activation, using the same "RatePanelController" id, and
	/// reports the panel name to ProfileManager.
	/// </summary>
	void Handle_panelEventStartDeactivating(object sender, EventArgs e)
	{
	  ProfileManager.Instance.PanelEnter("RatePanel");
	  MessageBoxManager.Instance.HidePadHelper("RatePanelController");
	}

	void Handle_panelEventDeactivated(object sender, EventArgs e)
	{
	  if (exitButton != null)
	  {
		exitButton.SetActive(true);
	  }
	}

	void Handle_panelEventStartActivating(object sender, EventArgs e)
	{
	  if (exitButton != null)
	  {
		exitButton.SetActive(false);
	  }

	  // Pad keys and the helper are set up only when at least one pad is connected.
	  if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
	  {
		// Each add is guarded by a check for an existing PadControllerClick, so reopening the
		// panel does not stack components; A maps to rate, X to don't remind and B to later.
		if (rateBtn != null && rateBtn.gameObject.GetComponent<PadControllerClick>() == null)
		{
		  var padClickRate = rateBtn.gameObject.AddComponent<PadControllerClick>();
		  padClickRate.Key = ControllerButtons.BUTA;
		}

		if (dontRemindBtn != null && dontRemindBtn.gameObject.GetComponent<PadControllerClick>() == null)
		{
		  var padClickDontRemind = dontRemindBtn.gameObject.AddComponent<PadControllerClick>();
		  padClickDontRemind.Key = ControllerButtons.BUTX;
		}

		if (laterBtn != null && laterBtn.gameObject.GetComponent<PadControllerClick>() == null)
		{
		  var padClickLater = laterBtn.gameObject.AddComponent<PadControllerClick>();
		  padClickLater.Key = ControllerButtons.BUTB;
		}

		MessageBoxManager.Instance.ShowPadHelper("RatePanelController", GamePadHelpController.GetConfigRateMe(), MessageBoxManager.PadHelpPriorities.Top, true);
	  }
	}

	public void HandleButtonClick(object sender, System.EventArgs e)
	{
	  // Identifies the sender by reference, so a click from any other controller falls through to
	  // the close.
	  var button = sender as UIButtonController;
	  if (button == rateBtn)
	  {
		string directUrl = string.Empty;
		if (Application.platform == RuntimePlatform.Android)
		{
		  directUrl = string.Format(DIRECT_URL_ANDROID, "com.fenbenix.pwdefenders");
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
		  // iOS below 7 gets the reviews page link; 7 and later get the app page link.
		  if (Platforms.iOSVersion < 7)
		  {
			directUrl = string.Format(DIRECT_URL_IOS, GlobalPreferences.Instance.GetValue("appStoreId").ToString());
		  }
		  else
		  {
			directUrl = string.Format(DIRECT_URL_IOS7, GlobalPreferences.Instance.GetValue("appStoreId").ToString());
		  }
		}

		com.fenbenix.td.utils.Logger.LogInfo("DIRECT_URL: " + directUrl);
		Application.OpenURL(directUrl);
	  }
	  else if (button == dontRemindBtn)
	  {
		// Stored under "rateDisabled" and saved at once, so the opt-out persists.
		PlayerPrefs.SetInt("rateDisabled", 1);
		PlayerPrefs.Save();
	  }
	  else if (button == laterBtn)
	  {
		// no action	
	  }

	  // Every branch reaches this line, including later, so any choice dismisses the prompt.
	  _panel.Close();
	}
}
