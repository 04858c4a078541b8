/*
 * Shows a one-off announcement panel for a player level-up, a newly opened hard or survival mode,
 * or new cards, with a continue button and, on most screens, a share button. Each Show method
 * fills the labels and sprite, records a panel name, sets the share button, then lays the visible
 * buttons out in a centred row. The recorded name decides what the share button does and is
 * reported to the profile when the panel starts to close. While active, the panel lists its
 * buttons' pad keys in the pad helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelUpPanelController : MonoBehaviour
{
	public UILabel mainTitleLabel;
	public UILabel messageTitleLabel;
	public UILabel levelLabel;
	public UILabel messageLabel;
	public UISprite mainVisualSprite;
	public GameObject rewardGo;
	public UIButtonController continueButton;
	public ShareButtonController shareButton;
	/// <summary>
	/// Order matters: it sets the left-to-right layout, share first and continue second.
	/// </summary>
	private UIButtonController[] _buttons;

	UIPanelController _panel;

	/// <summary>
	/// Set by the Show methods; empty until one runs, which skips the PanelEnter report on close.
	/// </summary>
	string _panelName;

    /// <summary>
    /// Share setting of the post in progress, read by LoginAndFeedEventCallback and cleared after
    /// it.
    /// </summary>
    com.fenbenix.td.social.ShareSetting _share;
	
	void Awake()
	{
        _buttons = new UIButtonController[2];
		_buttons[0] = shareButton;
		_buttons[1] = continueButton;

		_panel = GetComponent<UIPanelController>();
		_panel.EventStartActivating += Handle_panelEventStartActivating;

        _panel.EventActivated += Handle_panelEventActivated;
        _panel.EventDeactivated += HandleEventDeactivated;
		_panel.EventStartDeactivating += HandleEventStartDeactivating;

		shareButton.Click += HandleShareButtonClick;
		continueButton.Click += HandleContinueButtonClick;
	}

    void Handle_panelEventActivated(object sender, EventArgs e)
    {
        // Only buttons that are visible and carry a pad controller get a pad-helper entry.
        Dictionary<ControllerButtons, string> buttons = new Dictionary<ControllerButtons, string>();
        if (!AndroidUtils.IsTvMode())
        {
            if (shareButton.isVisible)
            {
                if (shareButton.padController != null)
                    buttons.Add(shareButton.padController.Key, shareButton.Text);
            }
        }
        else
        {
            // TV mode hides the share button and leaves it out of the pad helper.
            shareButton.gameObject.SetActive(false);
        }

        if (continueButton.isVisible)
        {
            if (continueButton.padController != null)
                buttons.Add(continueButton.padController.Key, continueButton.Text);
        }

        MessageBoxManager.Instance.ShowPadHelper(this.GetType().Name, buttons, MessageBoxManager.PadHelpPriorities.Top, true);
    }

	void HandleEventStartDeactivating (object sender, EventArgs e)
	{
        MessageBoxManager.Instance.HidePadHelper(this.GetType().Name);

		// No Show call, no PanelEnter report.
		if (!string.IsNullOrEmpty(_panelName))
		{
			ProfileManager.Instance.PanelEnter (_panelName);
		}
	}

	void HandleEventDeactivated (object sender, EventArgs e)
	{
	}

	void HandleContinueButtonClick(object sender, EventArgs e)
	{
		SendKontagentTutorialEvent("_next");
		_panel.Back();
	}

	void HandleShareButtonClick(object sender, EventArgs e)
	{
        com.fenbenix.td.social.ShareKeys key = com.fenbenix.td.social.ShareKeys.None;
        _share = null;
		// Level-up posts an Open Graph event and closes the panel at once; survival and hard mode
		// map to share keys; any other name leaves the key at None and nothing is shared.
		switch (_panelName)
		{
	   	case "LevelUpPanel" : SharingProxy.SendOpenGraphEventForce(FacebookManager.OpenGraphEvents.LEVEL_UP, ProfileManager.Instance.Profile.Level.ToString(), null, LoginAndFeedEventCallback);
                              HandleContinueButtonClick(sender, e);
                              return;
		case "SurvivalOpenedPanel" : key = com.fenbenix.td.social.ShareKeys.OpenSurvival;
			                         break;
		case "HardmodeOpenedPanel" : key = com.fenbenix.td.social.ShareKeys.OpenHardMode;
			                         break;
		}
        if (key != com.fenbenix.td.social.ShareKeys.None)
        {
            // Settings are looked up by key and tailored to the profile; the button stays disabled
            // until a Show method enables it again.
            _share = ResourceManager.Instance.FacebookSettings.GetByKey(key).GetTargetSetting(ProfileManager.Instance.Profile);

            SharingProxy.LoginAndFeedEvent(_share.link, _share.linkName, _share.linkCaption, _share.linkDescription, _share.picture, LoginAndFeedEventCallback);
            shareButton.IsEnabled = false;
        }
	}

	void LoginAndFeedEventCallback(bool result)
	{
		// Runs whatever the outcome; success also links the Facebook id if the profile has none,
		// and a pending share is recorded and reported, which the level-up path never sets.
		AndroidUtils.HideNavigationPanel();

        if (result)
        {
            if (string.IsNullOrEmpty(ProfileManager.Instance.Profile.FacebookId))
            {
                ProfileManager.Instance.FacebookConnect(FacebookManager.Instance.UserId);
            }
            if (_share != null)
            {
                ProfileManager.Instance.FacebookShare(_share.key);
                GoogleAnaliticsBinding.ReportSharing(_share.key.ToString());
            }
        }

        _share = null;
	}

	void Handle_panelEventStartActivating (object sender, EventArgs e)
	{
	}

	private void SendKontagentTutorialEvent(string suffix)
	{
		if (StatisticManager.Exists)
		{
			// Only levels 2 and 3 send tutorial events; other levels send nothing.
			switch (ProfileManager.Instance.Profile.Level)
			{
			case 2 : StatisticManager.Instance.SendTutorialEvent("1_Level_2", suffix);
				break;
			case 3 : StatisticManager.Instance.SendTutorialEvent("3_Level_3", suffix);
				break;
			}
		}
		
	}

	public void ShowLevelUpScreen()
	{
		rewardGo.SetActive(true);
		SendKontagentTutorialEvent(string.Empty);
		
		levelLabel.text = ProfileManager.Instance.Profile.Level.ToString();
		// The talent message and the NewTalents flag apply only when the new level is listed in
		// the talent levels.
		messageLabel.enabled = ResourceManager.Instance.Talents.levels.Contains(ProfileManager.Instance.Profile.Level);
        if (messageLabel.enabled)
            ProfileManager.Instance.Profile.SetFlag(com.fenbenix.td.model.FlagProperties.NewTalents, true);
		
		mainTitleLabel.text = Localization.instance.Get("#NEW_LEVEL");
		messageTitleLabel.text = Localization.instance.Get("#LEVEL_UP_CONGRATULATION");
		messageLabel.text = Localization.instance.Get("#NEW_TALENTS");
		mainVisualSprite.enabled = true;
		mainVisualSprite.spriteName = "Level_up";
		
		_panelName = "LevelUpPanel";
		
		shareButton.Style = ShareButtonController.SharingStyle.ExplicitOpenGraph;
		shareButton.isVisible = true;
		shareButton.IsEnabled = true;
		RepositionButtons();
	}
	
	public void ShowHardScreen()
	{
		mainTitleLabel.text = Localization.instance.Get("#HARD_MODE_OPENED");
		messageTitleLabel.text = Localization.instance.Get("#HARD_MODE_MESSAGE");
		mainVisualSprite.enabled = true;
		mainVisualSprite.spriteName = "Hard_mode";
		levelLabel.text = string.Empty;
		messageLabel.text = string.Empty;
		rewardGo.SetActive(false);
		
		_panelName = "HardmodeOpenedPanel";

		shareButton.Style = ShareButtonController.SharingStyle.Sharing;
		shareButton.isVisible = true;
		shareButton.IsEnabled = true;
		RepositionButtons();
	}

	public void ShowSurvivalScreen()
	{
		mainTitleLabel.text = Localization.instance.Get("#SURVIVAL_MODE_OPENED");
		messageTitleLabel.text = Localization.instance.Get("#SURVIVAL_MODE_MESSAGE");
		mainVisualSprite.enabled = true;
		mainVisualSprite.spriteName = "Survival_mode";
		levelLabel.text = string.Empty;
		messageLabel.text = string.Empty;
		rewardGo.SetActive(false);
		
		_panelName = "SurvivalOpenedPanel";

		shareButton.Style = ShareButtonController.SharingStyle.Sharing;
		shareButton.isVisible = true;
		shareButton.IsEnabled = true;
		RepositionButtons();
	}
	
	public void ShowNewCardScreen()
	{
		mainTitleLabel.text = Localization.instance.Get("#NEW_CARDS_AVAILABLE");
		messageTitleLabel.text = Localization.instance.Get("#NEW_CARDS_AVAILABLE_MESSAGE");
		mainVisualSprite.enabled = true;
		mainVisualSprite.spriteName = "NewCardAvaliable";
		levelLabel.text = string.Empty;
		messageLabel.text = Localization.instance.Get("#NEW_CARDS_AVAILABLE_DESCRIPTION");
		rewardGo.SetActive(false);
		
		_panelName = "NewCardsPanel";
		
		shareButton.Style = ShareButtonController.SharingStyle.Sharing;
		shareButton.isVisible = false;
		RepositionButtons();
	}

    /// <summary>
    /// Visible buttons are laid side by side and centred on x = 0, each width taken from its
    /// background's x scale; in TV mode the share button, matched by GameObject name, is
    /// deactivated and left out.
    /// </summary>
    private void RepositionButtons()
    {
        var visargs = new List<UIButtonController>();
        foreach (var button in _buttons)
        {
            if (AndroidUtils.IsTvMode() && button.gameObject.name == shareButton.gameObject.name)
                shareButton.gameObject.SetActive(false);
            else if (button.isVisible)
                visargs.Add(button);
        }
        
        if (visargs.Count > 0)
        {
            var width = 0.0f;
            foreach (var button in visargs)
            {
                width += button.background.transform.localScale.x;
            }
            
            Vector3 pos;
            UIButtonController button2, button1 = null;
            for(int i = 0; i < visargs.Count; i++)
            {
                button2 = visargs[i];
                if (button1 == null)
                {
                    pos = button2.transform.localPosition;
                    // The first button's centre sits half its width right of the row's left edge
                    // at -width/2, e.g. widths 200 and 300 give width 500 and x = (200 - 500) / 2
                    // = -150.
                    pos.x = (button2.background.transform.localScale.x - width) / 2;
                    button2.transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
                }
                else
                {
                    pos = button2.transform.localPosition;
                    // Each next button touches the previous one: continuing the example, x = -150
                    // + 100 + 150 = 100, so the row spans -250 to 250. Positions are rounded to
                    // whole units.
                    pos.x = button1.transform.localPosition.x + button1.background.transform.localScale.x /2 + button2.background.transform.localScale.x /2;
                    button2.transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
                }
                button1 = button2;
            }
        }
    }
}
