/*
 * A friends-request confirmation panel that sends a Facebook friends request only when the user
 * confirms. On activation it hides the exit button, gives the buttons gamepad keys if a pad is
 * connected, and shows a help bar. When the panel starts closing, the help bar is removed. Once it
 * is fully deactivated, the exit button is shown again.
 */
using System;
using UnityEngine;

public class FBFriendsRequestPanelController : MonoBehaviour
{
	public UIButtonController confirmButton;
	public UIButtonController declineButton;
	public UIPanelController _panel;
    public GameObject exitButton;
	
	/// <summary>
	/// Both buttons share one click handler, and the panel's lifecycle events drive the exit button
	/// and pad help.
	/// </summary>
	public virtual void Awake ()
	{
		confirmButton.Click += this.HandleButtonClick;
        declineButton.Click += this.HandleButtonClick;
        _panel.EventStartActivating += this.Handle_panelEventStartActivating;
        _panel.EventDeactivated += this.Handle_panelEventDeactivated;
        _panel.EventStartDeactivating += Handle_panelEventStartDeactivating;
		}

    void Handle_panelEventStartDeactivating(object sender, EventArgs e)
    {
        MessageBoxManager.Instance.HidePadHelper("FBFriendsRequestPanelController");
        // Reports the panel name to ProfileManager.PanelEnter as closing begins.
        ProfileManager.Instance.PanelEnter("FriendsRequestPanel");
    }
    private void Handle_panelEventDeactivated(object sender, System.EventArgs e)
    {
        if (exitButton != null)
        {
            exitButton.SetActive(true);
        }
    }
    private void Handle_panelEventStartActivating(object sender, System.EventArgs e)
    {
        if (exitButton != null)
        {
            // Handle_panelEventDeactivated shows this button again.
            exitButton.SetActive(false);
        }

        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            // A PadControllerClick is added only if the button lacks one, so reopening the panel
            // does not stack components; confirm maps to BUTA and decline to BUTB.
            if (confirmButton != null && confirmButton.gameObject.GetComponent<PadControllerClick>() == null)
            {
                PadControllerClick padClick = confirmButton.gameObject.AddComponent<PadControllerClick>();
                padClick.Key = ControllerButtons.BUTA;
            }

            if (declineButton != null && declineButton.gameObject.GetComponent<PadControllerClick>() == null)
            {
                PadControllerClick padClick = declineButton.gameObject.AddComponent<PadControllerClick>();
                padClick.Key = ControllerButtons.BUTB;
            }

            MessageBoxManager.Instance.ShowPadHelper(
                "FBFriendsRequestPanelController",
                GamePadHelpController.GetConfigMessageBox(),
                MessageBoxManager.PadHelpPriorities.Top,
                true);
        }
    }

    /// <summary>
    /// Both buttons close the panel. Only confirm first hooks RequestOnPanelDeactevated, so the
    /// request is sent after deactivation finishes rather than at the click.
    /// </summary>
    public void HandleButtonClick(object sender, System.EventArgs e)
		{
		UIButtonController button = sender as UIButtonController;
		if (button == confirmButton) {
			_panel.EventDeactivated += (RequestOnPanelDeactevated);
			}
	   _panel.Close ();
		}

    /// <summary>
    /// After locking the UI camera and sending the request, this handler removes itself, so a later
    /// close by decline sends nothing.
    /// </summary>
    private void RequestOnPanelDeactevated(object sender, EventArgs e)
    {
        GUIUtils.LockUICamera(true);
        FacebookManager.Instance.FriendsRequest.Request();
        _panel.EventDeactivated -= (RequestOnPanelDeactevated);
    }
}
