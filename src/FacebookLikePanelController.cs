/*
 * Shows a Facebook panel whose texts, icon and action depend on the mode copied from NextMode at
 * activation: an offer to like the app page, a like reward, or a sharing reward. The action button
 * claims the like reward, or opens the app page for the offer, and then closes the panel. The
 * sharing reward is granted on deactivation, however the panel closes.
 */
using System;
using UnityEngine;

class FacebookLikePanelController : MonoBehaviour
{
    public enum Mode
    {
        None,
        Offer,
        Reward,
        SharingReward
    }

    /// <summary>
    /// The first instance is kept. Later instances log an error but still hook their own panel and
    /// button events.
    /// </summary>
    static FacebookLikePanelController _instance;
    public static FacebookLikePanelController Instance { get { return _instance; } }

    /// <summary>
    /// Callers set this before opening; it is copied into _mode on activation, so later changes do
    /// not affect an open panel.
    /// </summary>
    public Mode NextMode { get; set; }
    [SerializeField]
    UIButtonController _actionButton;
    [SerializeField]
    UILabel _captionText;
    [SerializeField]
    UILabel _messageText;
    [SerializeField]
    UILabel _rewardAmountText;
    [SerializeField]
    UILabel _buttonText;
    [SerializeField]
    UISprite _buttonIcon;

    [SerializeField]
    UISprite _exitImage;
    [SerializeField]
    GameObject _exitButton;

    Mode _mode = Mode.Offer;
    UIPanelController _panel;

    void Awake()
    {
        if (_instance != null)
        {
            Debug.Log("Error: FacebookLikePanelController re-created");
        }
        else
        {
            _instance = this;
        }

        _panel = GetComponent<UIPanelController>();
        _panel.EventStartActivating += HandleEventStartActivating;
        _panel.EventStartDeactivating += HandleEventStartDeactivating;

        _actionButton.Click += OnActionButtonClick;
    }

    /// <summary>
    /// In SharingReward or None mode the button only closes the panel; the sharing reward is
    /// granted in HandleEventStartDeactivating.
    /// </summary>
    void OnActionButtonClick(object sender, EventArgs args)
    {
        if(_mode == Mode.Reward)
        {
            ProfileManager.Instance.FacebookLike();
        }
        else if(_mode == Mode.Offer)
        {
            if (StatisticManager.Exists)
            {
                StatisticManager.Instance.SendCustomEvent("applicationpage", "Facebook", "-", "-", "1", ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
            }
            FacebookManager.OpenFacebookApplicationPage();
        } 

        _panel.Close();
    }

    void HandleEventStartActivating(object sender, EventArgs e)
    {
        // Reward modes hide the exit button, so the action button is the visible way out. None
        // leaves texts from the previous opening, and only the icon scale is reset.
        _mode = NextMode;
        if (_mode == Mode.Offer)
        {
            ProfileManager.Instance.PanelEnter("FacebookLikeOffer");
            _captionText.text = Localization.instance.Get("#FB_LIKE_OFFER_CAPTION");
            _messageText.text = Localization.instance.Get("#FB_LIKE_OFFER_TEXT");
            _buttonText.text = Localization.instance.Get("#FB_LIKE_OFFER_BUTTON");
            _buttonIcon.spriteName = "ico_fb";


            _exitImage.spriteName = "exit_button_exit";
            _exitImage.MakePixelPerfect();
            _rewardAmountText.text = ResourceManager.Instance.FacebookSettings.likeReward.ToString();
        }
        else if (_mode == Mode.Reward)
        {
            _captionText.text = Localization.instance.Get("#FB_LIKE_REWARD_CAPTION");
            _messageText.text = Localization.instance.Get("#FB_LIKE_REWARD_TEXT");
            _buttonText.text = Localization.instance.Get("#FB_LIKE_REWARD_BUTTON");
            _buttonIcon.spriteName = "silver";


            
            _exitButton.SetActive(false);
            
            _rewardAmountText.text = ResourceManager.Instance.FacebookSettings.likeReward.ToString();
        }
        else if (_mode == Mode.SharingReward)
        {
            _captionText.text = Localization.instance.Get("#FB_SHARING_REWARD_CAPTION");
            _messageText.text = Localization.instance.Get("#FB_SHARING_REWARD_TEXT");
            _buttonText.text = Localization.instance.Get("#FB_SHARING_REWARD_BUTTON");
            _buttonIcon.spriteName = "silver";
            _exitButton.SetActive(false);
            _rewardAmountText.text = ResourceManager.Instance.FacebookSettings.sharingReward.ToString();
        }
        _buttonIcon.transform.localScale = new Vector3(24f, 24f, 1f);
	}
	
	void HandleEventStartDeactivating(object sender, EventArgs e)
	{
        // Granting the sharing reward here covers every way the panel can close. Offer mode
        // restores its exit sprite; every other mode, None included, re-shows the exit button.
        if (_mode == Mode.SharingReward)
        {
            ProfileManager.Instance.FacebookSharingReward();
        }

		if (_mode == Mode.Offer)
		{
			_exitImage.spriteName = "exit_button_returne";
			_exitImage.MakePixelPerfect();
		}
		else
		{
			_exitButton.SetActive(true);
		}
	}
}
