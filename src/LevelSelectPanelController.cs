/*
 * Runs the level-select screen and connects the panel, the map, the secondary menu and, in TV
 * mode, gamepad navigation through event handlers that Awake subscribes. When the panel starts
 * activating, it locks UI input, swaps cameras and loads the map's level statistics. When
 * activation finishes, it rebuilds the pad helper and goes through a priority chain of pending
 * items: level-up, unlock screens, loot, daily bonus, offers, invites, rating and notifications.
 * The first item that applies opens one secondary panel and returns. Badges, map movement and the
 * pad helper are reached only when nothing is pending. After a secondary panel closes back to the
 * map, the whole chain runs again one frame later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using System.Collections;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

using com.fenbenix.td.logic;
using com.fenbenix.td.gui;

public class LevelSelectPanelController : MonoBehaviour
{
    private const string LAST_RECEIVED_SHARING_REWARD_KEY = "LastReceivedFacebookSharingReward";

    /// <summary>
    /// This is static, so it belongs to the type rather than to one instance. The daily-bonus
    /// branch sets it, and a later activation that gets past the daily-bonus and offer checks reads
    /// it and clears it.
    /// </summary>
    static private bool showInviteOffer = false;

	public UIPanelController panel;
	public UIPanelManager secondaryMenu;
	public LevelSelectMap map;
	public LevelUpPanelController levelUpPanelController;
	/// <summary>
	/// Played with false when the map hands over to a secondary panel, and with true when the menu
	/// returns to the map.
	/// </summary>
	public UITweenContainer disableTweenContainer;
	/// <summary>
	/// Hides and restores the side buttons. When LevelInfoPanel is involved in a transition, the
	/// secondary-menu handlers skip the call or make it separately.
	/// </summary>
	public UITweenContainer buttonsTweenContainer;

	public UISprite newShopIcon;
	public UISprite newTalentIcon;
	public UISprite newCollectionIcon;

	public UISprite modeButtonIcon;
	public UILabel modeButtonLabel;

	private Camera _camera3d;
	private Camera _guiCamera;

    /// <summary>
    /// Set at the end of a full activation and cleared by the first map FinishedTween after it, so
    /// tutorial level triggers fire once per activation.
    /// </summary>
    private bool bInitialTween = false;
	private UIPanelManager mainPanel;

    #region PadSupport
    public Transform talentButton;
    public Transform shopButton;
    public Transform colletionButton;
    public Transform fuseButton;
    public Transform gameMode;
    // For optimisation issue
    [SerializeField] private EventButtonController _eventButton;
	
    /// <summary>
    /// Pad-helper entries (button to localized label). The activation handler clears and rebuilds
    /// them every time before passing them to the message box manager.
    /// </summary>
    private Dictionary<GamePadButtons, string> config;

    public PadPanelController _PadPanelController;
    PadControllerClick _padTalent;
    PadControllerClick _padShop;
    PadControllerClick _padCollection;
    PadControllerClick _padFuse;
    PadControllerClick _padMode;
    PadControllerClick _padEvent;
    #endregion

    private bool itsFirstChech = true;

    /// <summary>
    /// Caches both cameras and subscribes every handler. In TV mode it also wraps the six side
    /// buttons as pad click targets with no direct key, so they can be reached only through the pad
    /// panel's left/right navigation and the input button.
    /// </summary>
    private void Awake()
    {
        _camera3d = Camera.main;
        _guiCamera = NGUITools.FindCameraForLayer(gameObject.layer);

		panel.EventStart += new EventHandler(HandlePanelEventStart);
		panel.EventStartActivating += new EventHandler(HandlePanelEventStartActivating);
        panel.EventActivated += new EventHandler(HandlePanelEventActivated);
        panel.EventDeactivated += new EventHandler(HandlePanelEventDeactivated);
		panel.EventStartDeactivating += new EventHandler(HandlePanelEventStartDeactivating);

		map.LevelPointSelected += new EventHandler<LevelSelectMap.LevelSelectedEventArgs>(HandleMapLevelPointSelected);
		map.ActionAreaPress += new EventHandler(HandleMapActionAreaPress);
		map.hardRandom.button.Click += new EventHandler(HandleMapHardRandomClick);
		map.normalRandom.button.Click += new EventHandler(HandleMapNormalRandomClick);
        map.mediumRandom.button.Click += new EventHandler(HandleMapmediumRandombuttonClick);
        map.survivalRandom.button.Click += HandleSurvivalRandombuttonClick;

		secondaryMenu.StartChanging += new EventHandler(HandleSecondaryMenuStartChanging);
        secondaryMenu.StopChanging += new EventHandler(HandleSecondaryMenuStopChanging);

        secondaryMenu.CurrentPanelChanged += new EventHandler(HandleSecondaryMenuCurrentPanelChanged);
		
		// The parent manager is read later to see whether ScorePanel is the next main panel, which
		// holds back the daily bonus and rate prompts.
		mainPanel = transform.parent.GetComponent<UIPanelManager>();
		
		config = new Dictionary<GamePadButtons, string>();
        #region PAD
        if (AndroidUtils.IsTvMode())
        {
            _padTalent = PadControllerClick.CreateGamePadControllerClick(talentButton);
            _padTalent.Key = ControllerButtons.NONE;

            _padShop = PadControllerClick.CreateGamePadControllerClick(shopButton);
            _padShop.Key = ControllerButtons.NONE;

            _padCollection = PadControllerClick.CreateGamePadControllerClick(colletionButton);
            _padCollection.Key = ControllerButtons.NONE;

            _padFuse = PadControllerClick.CreateGamePadControllerClick(fuseButton);
            _padFuse.Key = ControllerButtons.NONE;

            _padMode = PadControllerClick.CreateGamePadControllerClick(gameMode);
            _padMode.Key = ControllerButtons.NONE;

            // _eventButton must be assigned in TV mode, because its transform is read here without
            // a null check.
            _padEvent = PadControllerClick.CreateGamePadControllerClick(_eventButton.transform);
            _padEvent.Key = ControllerButtons.NONE;

            _PadPanelController = gameObject.AddComponent<PadPanelController>();
            _PadPanelController.actionForSelect = AnimationOrTween.Trigger.OnHover;
            _PadPanelController.actionForClick = AnimationOrTween.Trigger.OnClick;
            _PadPanelController.DisableAxisNavigation();
            _PadPanelController.KeyForMoveLeft = ControllerButtons.LEFT;
            _PadPanelController.KeyForMoveRight = ControllerButtons.RIGHT;
            // UP and DOWN are given as the set of keys for moving left, alongside the single left
            // key.
            _PadPanelController.KeysForMoveLeft = new ControllerButtons[] { ControllerButtons.UP, ControllerButtons.DOWN };
            _PadPanelController.KeyForInput = ControllerButtons.BUTA;
            _PadPanelController.ForceCheck = true;

            if (map != null)
            {
                // While a map point is selected, the input button is taken away from the pad panel
                // and the first circle element gets OnHover(false). Input therefore goes to the
                // map, not to a side button.
                map.ItemSelected = () =>
                    {
                        _PadPanelController.KeyForInput = ControllerButtons.NONE;
                        // Hardcode!! :(
                        if(_PadPanelController.firstElement != null)
                            _PadPanelController.firstElement.SendMessage(AnimationOrTween.Trigger.OnHover.ToString(), false, SendMessageOptions.DontRequireReceiver);
                    };
            }
			
            // The reverse hand-off: choosing a side button deselects the map and gives the input
            // button back to the pad panel.
            _PadPanelController.ItemSelectedEvent += delegate(object sender,AnimationOrTween.Trigger trigger) {
                map.Deselect();
                _PadPanelController.KeyForInput = ControllerButtons.BUTA;
            } ;
        }
        #endregion
    }

    /// <summary>
    /// Pressing empty map area closes only the six listed panels. Any other panel, or no panel, is
    /// left as is, and the press is ignored entirely while a tutorial is shown.
    /// </summary>
    private void HandleMapActionAreaPress(object sender, EventArgs e)
    {
        if (TutorialManager.Instance.isShown) return;

        if (secondaryMenu.CurrentPanel != null)
        {
            switch (secondaryMenu.CurrentPanel.name)
            {
                case "CollectionPanel":
                case "ForgePanel":
                case "LevelInfoPanel":
                case "LevelUpPanel":
                case "ShopPanel":
                case "TalentsPanel":
                    secondaryMenu.CurrentPanel.Close();
                    break;
            }
        }
    }

    private void HandleSurvivalRandombuttonClick(object sender, EventArgs e)
    {
        GrindClick(GameModes.RandomSurvival);
    }

    private void HandleMapmediumRandombuttonClick(object sender, EventArgs e)
    {
        GrindClick(GameModes.RandomMedium);
    }

    private void HandleMapNormalRandomClick(object sender, EventArgs e)
	{
        GrindClick(GameModes.RandomEasy);
    }

    private void HandleMapHardRandomClick(object sender, EventArgs e)
	{
        GrindClick(GameModes.RandomHard);
    }

    /// <summary>
    /// All four random-mode buttons go through here. The profile's grind statistic for that mode
    /// opens in the level info panel, just like a map point.
    /// </summary>
    private void GrindClick(GameModes mode)
    {
        LevelStatistic stat = ProfileManager.Instance.Profile.Grinds[mode];
        LevelInfoPanelController.Instance.StartShowLevel(stat, false);
    }

    /// <summary>
    /// Switching straight from one panel to LevelInfoPanel hides the side buttons. The map-to-panel
    /// case is handled in HandleSecondaryMenuStartChanging instead.
    /// </summary>
    private void HandleSecondaryMenuCurrentPanelChanged(object sender, EventArgs e)
    {
		if (secondaryMenu.PrevPanel != null && secondaryMenu.CurrentPanel != null)
                if (secondaryMenu.CurrentPanel.gameObject.name == "LevelInfoPanel")
                    buttonsTweenContainer.Play(false);
    }

    /// <summary>
    /// Acts only once the menu has settled with no panel open. When a panel was open before, the
    /// map is re-enabled, the disable tween is reversed and the activation chain is queued again,
    /// so pending items are checked after each panel closes.
    /// </summary>
    private void HandleSecondaryMenuStopChanging(object sender, EventArgs e)
    {
        if (secondaryMenu.CurrentPanel == null)
        {
            if (!map.IsEnabled)
                map.IsEnabled = true;

			if (secondaryMenu.PrevPanel != null)
			{
				MessageBoxManager.Instance.SetCameraOffset();
				StartCoroutine(StartPanelEventActivated());
			}

            if (secondaryMenu.PrevPanel != null)
            {
                disableTweenContainer.Play(true);
                
                // The buttons are shown again unless the closed panel was LevelInfoPanel, matching
                // the StartChanging handler, which did not hide them for that panel.
                if (secondaryMenu.PrevPanel.gameObject.name != "LevelInfoPanel")
                    buttonsTweenContainer.Play(true);
            }
        }
    }

    /// <summary>
    /// Waits one frame, so the activation handler runs after the current StopChanging dispatch has
    /// finished and not inside it.
    /// </summary>
    private IEnumerator StartPanelEventActivated()
    {
        yield return null;

        HandlePanelEventActivated(this, EventArgs.Empty);
    }

    /// <summary>
    /// Acts only when a panel is about to open. The map is disabled first, so it takes no input
    /// during the transition.
    /// </summary>
    void HandleSecondaryMenuStartChanging(object sender, EventArgs e)
    {
        if (secondaryMenu.NextPanel != null)
        {
            if (map.IsEnabled)
                map.IsEnabled = false;

            // Opening from the map plays the disable tween and hides the buttons, except for
            // LevelInfoPanel. Moving from LevelInfoPanel to another panel hides the buttons at
            // that point instead.
            if (secondaryMenu.CurrentPanel == null)
            {
                disableTweenContainer.Play(false);
                if (secondaryMenu.NextPanel.gameObject.name != "LevelInfoPanel")
                    buttonsTweenContainer.Play(false);
            }
            else
                if (secondaryMenu.CurrentPanel.gameObject.name == "LevelInfoPanel")
                    buttonsTweenContainer.Play(false);
        }
    }

    /// <summary>
    /// Removing HandleMapEvent_FinishedTween here, as well as inside the handler itself, means it
    /// runs at most once per activation, even if the map tween has not finished yet.
    /// </summary>
    void HandlePanelEventStartDeactivating(object sender, EventArgs e)
    {
        MessageBoxManager.Instance.HidePadHelper("LevelSelectPanelController");
        BackButtonsController.Instance.SetPrevHomeButtonKey();
		map.FinishedTween -= HandleMapEvent_FinishedTween;
    }

    /// <summary>
    /// Reverses the camera changes made in HandlePanelEventStartActivating once this panel is gone.
    /// </summary>
    void HandlePanelEventDeactivated(object sender, EventArgs e)
    {
        if (_camera3d != null)
        {
            _camera3d.enabled = true;

            if (Application.isEditor || Application.isWebPlayer)
            {
                if (_guiCamera != null)
                    _guiCamera.clearFlags = CameraClearFlags.Depth;
            }
        }
    }

	/// <summary>
	/// A map selection with no statistic is ignored. Otherwise the level info panel opens and the
	/// SelectLevel tutorial trigger fires with the level key.
	/// </summary>
	void HandleMapLevelPointSelected(object sender, LevelSelectMap.LevelSelectedEventArgs e)
    {
        if (e.LevelStat != null)
		{
			LevelInfoPanelController.Instance.StartShowLevel(e.LevelStat, false);

			TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectLevel, e.LevelStat.LevelKey);
		}
    }

	/// <summary>
	/// Clears the profile's Loot or Daily slot when its cards are used up, so the null checks after
	/// each call decide whether a minigame is still pending. Any other name leaves loot null and
	/// changes nothing.
	/// </summary>
	private void ConfirmLoot(string lootName)
	{
		Loot loot = null;
		bool isLootEmpty = false;
		bool daily = false;

		switch (lootName)
		{
			case "Loot":
				loot = ProfileManager.Instance.Profile.Loot;
				break;
				
			case "Daily":
				loot = ProfileManager.Instance.Profile.Daily;
				daily = true;
				break;
			
			default: break;
		}

        if (loot != null)
        {
            // Booster loot counts as empty only at 0 cards, whether it is regular or daily.
            if (loot.Type == LootTypes.Booster && loot.Cards.Count == 0)
            {
                isLootEmpty = true;
            }

            // Loot-game loot has different thresholds. Daily loot is empty only at 0 cards. Regular
            // loot counts as empty at 2 or fewer cards, so 3 cards keeps the minigame pending and
            // 2 clears it.
            if (loot.Type == LootTypes.LootGame)
            {
                if (daily)
                {
                    if (loot.Cards.Count < 1)
                    {
                        isLootEmpty = true;
                    }
                }
                else
                    if (loot.Cards.Count <= 2)
                    {
                        isLootEmpty = true;
                    }
            }
        }

		// Clearing the slot here is what keeps the loot minigame panel from opening in
		// HandlePanelEventActivated.
		if (isLootEmpty)
		{
			switch (lootName)
			{
				case "Loot":
					ProfileManager.Instance.Profile.Loot = null;
					break;
					
				case "Daily":
					ProfileManager.Instance.Profile.Daily = null;
					break;
				
				default: break;
			}
		}		
	}

	private bool CheckFacebookLikeUI()
	{
        return false;
	}

    public bool CheckFacebookSharingClickReward()
    {
        return false;
    }

    /// <summary>
    /// Classifies an incoming shared deep link. The checks run in this order: Canceled for missing
    /// arguments, then not logged in, own share, already counted, older than 3 days, 3 or more
    /// counted shares, and finally Successful, which records the share.
    /// </summary>
    private FacebookManager.DeepLinkResult CheckDeepLinkresultInfo(string UserId, string SharedTime)
    {
        Debug.LogWarning(string.Format("Checking shring: user id = {0} SharedTime = {1}", UserId, SharedTime));
        if (!String.IsNullOrEmpty(UserId) && !String.IsNullOrEmpty(SharedTime))
        {
            if (String.IsNullOrEmpty(FacebookManager.Instance.UserId))
            {
                return FacebookManager.DeepLinkResult.NeedFacebookLoginInGame;
            }

            if (UserId == FacebookManager.Instance.UserId)
            {
                return FacebookManager.DeepLinkResult.ItsMyShared;
            }

            if (FacebookManager.Instance.CheckAlredyContainSharing(UserId, SharedTime))
            {
                return FacebookManager.DeepLinkResult.SharingAlreadyDone;
            }

            // SharedTime must be a DateTime.ToBinary value written as a decimal number. Text that
            // is not numeric makes Convert.ToInt64 throw, and nothing in this method catches it.
            DateTime BeginShare = DateTime.FromBinary(Convert.ToInt64(SharedTime));
            var Days = DateTime.UtcNow - BeginShare;
            Debug.LogWarning("Total Day =" + Days.TotalDays);
            // Example: a share made 2.5 days ago passes. One made 3.2 days ago returns TimeIsOver.
            if (Days.TotalDays > 3)
            {
                return FacebookManager.DeepLinkResult.TimeIsOver;
            }

            // The stored value is "binaryDate&count". A stored count of 2 is saved back as 3 and
            // succeeds, while a stored count of 3 is rejected. The daily-bonus branch in
            // HandlePanelEventActivated deletes this key, which resets the counter.
            if (PlayerPrefs.HasKey("LAST_SHARED_TIME_COUNT"))
            {
                string LastSharedInfo = PlayerPrefs.GetString("LAST_SHARED_TIME_COUNT");
                string DateString = LastSharedInfo.Split('&')[0];
                string CountString = LastSharedInfo.Split('&')[1];
                DateTime dateTime = DateTime.FromBinary(Convert.ToInt64(DateString));
                byte count = Convert.ToByte(CountString);
                Debug.LogWarning(string.Format("Last Shared info dateTime= {0} lastSharedCount = {1}", dateTime.ToShortDateString(), count));
                if (count >= 3)
                {
                    Debug.LogWarning("Last Shared today and shared Count > 3");
                    return FacebookManager.DeepLinkResult.MoreThen3Count;
                }

                string valueToSave = DateTime.Now.ToBinary().ToString();
                count++;
                valueToSave = valueToSave + "&" + count;
                Debug.LogWarning("SetNew sharedCount Today value " + valueToSave);
                PlayerPrefs.SetString("LAST_SHARED_TIME_COUNT", valueToSave);
                FacebookManager.Instance.SaveSharingToPlayerPref(UserId, SharedTime);
                return FacebookManager.DeepLinkResult.Successful;
            }
            else
            {
                // On the first counted share there is no stored value, so the count starts at 1.
                string valueToSave = DateTime.Now.ToBinary().ToString();
                valueToSave = valueToSave + "&" + 1;
                PlayerPrefs.SetString("LAST_SHARED_TIME_COUNT", valueToSave);
                FacebookManager.Instance.SaveSharingToPlayerPref(UserId, SharedTime);
                return FacebookManager.DeepLinkResult.Successful;

            }
        }
        return FacebookManager.DeepLinkResult.Canceled;
    }
    
    /// <summary>
    /// Runs when the panel finishes activating, and again one frame after a secondary panel closes.
    /// Each branch that opens a secondary panel returns at once, so one pending item is shown per
    /// run. Badges, map movement, the tutorial colliders and the pad helper are reached only when
    /// nothing opened.
    /// </summary>
    private void HandlePanelEventActivated(object sender, EventArgs e)
    {
        #region Pad
        if (AndroidUtils.IsTvMode() && _PadPanelController != null && _PadPanelController.firstElement != null)
            _PadPanelController.firstElement.SendMessage(AnimationOrTween.Trigger.OnHover.ToString(), false, SendMessageOptions.DontRequireReceiver);

        // Collects the unrestricted side buttons in a fixed order: shop, talent, collection, fuse,
        // mode, then event. In TV mode this list becomes the pad navigation circle.
        var circleElements = new List<PadControllerClick>();
        #endregion

        TopPanelController.Instance.UpdateAvatar();

        // Outside TV mode, LEFT is set as the home-button key. In TV mode, the options button is
        // hidden instead.
        if (!AndroidUtils.IsTvMode())
            BackButtonsController.Instance.SetHomeButtonKey(ControllerButtons.LEFT);
        else
        {
            var optionsBtn = GameObject.Find("OptionsButton");
            if (optionsBtn != null)
                optionsBtn.SetActive(false);
        }

        #region Pad
        config.Clear();
        if (!AndroidUtils.IsTvMode())
            config.Add(GamePadButtons.START, Localization.instance.Get("#SETTINGS_TITLE"));
        config.Add(GamePadButtons.LEFT_STICK, Localization.instance.Get("#PAD_SELECT_LEVEL"));
        config.Add(GamePadButtons.A, Localization.instance.Get("OK"));
        
        // Each side button is navigable and gets a pad hint only when it has a RestrictController
        // that is not restricted. A button without that component is left out.
        RestrictController shop_restrictions = shopButton.GetComponent<RestrictController>();
        if (shop_restrictions != null && !shop_restrictions.Restricted)
        {
            circleElements.Add(_padShop);
            if (!AndroidUtils.IsTvMode())
                config.Add(GamePadButtons.Y, Localization.instance.Get("#GAMEPAD_UIHELPER_GLOBAL_MAP_OPEN_STORE"));
        }


        RestrictController talent_restrictions = talentButton.GetComponent<RestrictController>();
        if (talent_restrictions != null && !talent_restrictions.Restricted)
        {
            circleElements.Add(_padTalent);
            if (!AndroidUtils.IsTvMode())
                config.Add(GamePadButtons.B, Localization.instance.Get("#GAMEPAD_UIHELPER_GLOBAL_MAP_OPEN_TALENTS"));
        }

        RestrictController collection_restrictions = colletionButton.GetComponent<RestrictController>();
        if (collection_restrictions != null && !collection_restrictions.Restricted)
        {
            circleElements.Add(_padCollection);
            if (!AndroidUtils.IsTvMode())
                config.Add(GamePadButtons.X, Localization.instance.Get("#GAMEPAD_UIHELPER_GLOBAL_MAP_OPEN_COLLECTION"));
        }

        RestrictController fuse_restrictions = fuseButton.GetComponent<RestrictController>();
        if(fuse_restrictions != null && !fuse_restrictions.Restricted)
        {
            circleElements.Add(_padFuse);
            if (!AndroidUtils.IsTvMode())
                config.Add(GamePadButtons.BUMPER_LEFT, Localization.instance.Get("#GAMEPAD_UIHELPER_GLOBAL_MAP_OPEN_FORGESPANEL"));
        }
        
        RestrictController gamemode_restrictions = gameMode.GetComponent<RestrictController>();
        if (gamemode_restrictions != null && !gamemode_restrictions.Restricted)
        {
            circleElements.Add(_padMode);
            if (!AndroidUtils.IsTvMode())
                config.Add(GamePadButtons.DPAD_RIGHT, Localization.Localize("#PAD_CHANGE_MODE"));
            else
            {
                config.Add(GamePadButtons.DPAD_RIGHT, string.Empty);
                config.Add(GamePadButtons.DPAD_LEFT, Localization.Localize("SELECT BUTTON"));
            }

                
            // When the mode button is available, the START and BACK hints are removed. Removing a
            // key that was never added just returns false.
            config.Remove(GamePadButtons.START);
            config.Remove(GamePadButtons.BACK);
        }

        if (_eventButton && _eventButton.IsActive)
        {
            circleElements.Add(_padEvent);
            // The BUMPER_RIGHT click component and its hint are added only while the button has no
            // PadControllerClick yet.
            var padController = _eventButton.GetComponent<PadControllerClick>();
            if (padController == null)
            {
                padController = _eventButton.gameObject.AddComponent<PadControllerClick>();
                padController.Key = ControllerButtons.BUMPER_RIGHT;
                if (!AndroidUtils.IsTvMode())
                    config.Add(GamePadButtons.BUMPER_RIGHT, Localization.instance.Get("#PAD_EVENT_LVL"));
            }
        }


        if (AndroidUtils.IsTvMode())
        {
            // The returned element becomes firstElement, which gets OnHover(false) at the start of
            // later activations and when a map point is selected.
            _PadPanelController.firstElement = PadPanelController.CreateCircleControllerClicks(circleElements);
        }
            
        
        #endregion
        Debug.LogWarning("RefreshDeepLink from LevelController");
        // Clearing isFirstOpen first means the deep link is refreshed once, not on every
        // activation.
        if (FacebookManager.Instance.isFirstOpen)
        {
            FacebookManager.Instance.isFirstOpen = false;
            FacebookManager.Instance.RefreshDeepLink();
        }
        // If user change department need retrore
        if (ProfileManager.Instance.Profile.CheckFlag(FlagProperties.NeedPurcheseRestore))
        {
            BillingController.Instance.TryRestorePurchases();
        }
        // If It was first start 
        // Проверить IOS и Android remote push нотификации
        if (IosNotificationManager.Exists &&
            IosNotificationManager.Instance.NeedEnableRemoteNotifications(ProfileManager.Instance.Profile))
        {
            IosNotificationManager.Instance.EnableRemoteNotifications();
        }

        // Forge help is triggered only after a Normal-mode session the profile accepts. Resetting
        // LastSessionResult to None keeps the same result from triggering it again.
        if (LevelManager.Instance.CurrentMode == GameModes.Normal
            && ProfileManager.Instance.Profile.CanForgeHelpShow(LevelManager.Instance.LastSessionResult))
        {
            TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "ForgeHelp");
            LevelManager.Instance.LastSessionResult = GameStates.None;
        }

        

        // Releases the UI camera lock taken in HandlePanelEventStartActivating, before any branch
        // below can return.
        GUIUtils.LockUICamera(false);

        // Level-up takes priority over the survival and hard-mode unlock screens. All three go
        // through LevelUpPanel with a different screen.
        if (ProfileManager.Instance.Profile.CheckFlag(FlagProperties.LevelUp))
        {
            secondaryMenu.StartSetCurrentPanel("LevelUpPanel");
            levelUpPanelController.ShowLevelUpScreen();
            return;
        }

        if (!ProfileManager.Instance.Profile.IsComletedTutorial("SurvivalOpened") && ProfileManager.Instance.Profile.ContainesNewStorySurvival())
        {
            secondaryMenu.StartSetCurrentPanel("LevelUpPanel");
            levelUpPanelController.ShowSurvivalScreen();
            return;
        }

        // The hard-mode unlock screen appears once the hard version of Level01 reaches status New,
        // until its tutorial is marked done.
        if (!ProfileManager.Instance.Profile.IsComletedTutorial("HardmodeOpened") &&
            ProfileManager.Instance.Profile.GetStoryLevel("Level01" + GameModes.Hard)
                .Status == LevelStatisticStates.New)
        {
            secondaryMenu.StartSetCurrentPanel("LevelUpPanel");
            levelUpPanelController.ShowHardScreen();
            return;
        }

		// The message below uses the forgotten-minigame text, because loot still left after
		// ConfirmLoot means a minigame was left unfinished.
		ConfirmLoot("Loot");
		
		if (ProfileManager.Instance.Profile.Loot != null)
		{
			MessageBoxManager.Instance.Show
			(
                Localization.instance.Get("#LOOT_MINIGAME_MSG_CAPTION"),
                Localization.instance.Get("#LOOT_MINIGAME_FOGOTTEN_MSG"),
				null,
				Localization.instance.Get("#OK"),
				null,
				null
			);
			
			secondaryMenu.StartSetCurrentPanel("LootMiniGame");
			
			return;			
		}
        else
        {
            // Buffered rewards: any simple cards open the reward panel first. Otherwise, the first
            // booster or chest card is collected on the spot and the profile is saved with the
            // parts CollectCard marked.
            if (ProfileManager.Instance.Profile.BufferCollection.Count > 0)
            {
                if (ProfileManager.Instance.Profile.BufferContainesSimpleCards(false))
                {
                    secondaryMenu.StartSetCurrentPanel("PANEL_Reward");
                    return;
                }

                Card card = ProfileManager.Instance.Profile.BufferCollection.Values.FirstOrDefault(c => c.Params.Category == CardCategories.Booster || c.Params.Category == CardCategories.Chest);
                if (card != null)
                {
                    ProfileParts parts = ProfileParts.None;
                    ProfileHelper.CollectCard(card, ProfileManager.Instance.Profile, card.Source, card.Status.CheckBit(CardStatusFlags.UpgradeBooster), ref parts);

                    ProfileStorage.Instance.SaveCurrentProfile(parts);

                    // A collected booster or chest can produce loot. The message caption and text
                    // then depend on the card's source, and the minigame opens.
                    if (ProfileManager.Instance.Profile.Loot != null)
                    {
                        KeyValuePair<string, string> msgs = MessageBoxManager.GetMsgAndCaptionBySource(card.Source);
                        MessageBoxManager.Instance.Show
                        (
                            Localization.instance.Get(msgs.Key),
                            Localization.instance.Get(msgs.Value),
                            null,
                            Localization.instance.Get("#OK"),
                            null,
                            null
                        );

                        secondaryMenu.StartSetCurrentPanel("LootMiniGame");
                        return;
                    }
                }
            }         
        }

		ConfirmLoot("Daily");
		
		// The daily bonus needs a win on "Level05" plus the Normal enum name. It is not shown
		// while the main manager is heading to ScorePanel, and in that case checking continues
		// with the offers.
		if (ProfileManager.Instance.Profile.Daily != null && ProfileManager.Instance.Profile.GetStoryLevel("Level05" + GameModes.Normal).Wins > 0)
		{
			if (mainPanel.NextPanel == null || mainPanel.NextPanel.gameObject.name != "ScorePanel")
			{
				
				TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "DailyBonus");

				secondaryMenu.StartSetCurrentPanel("DailyBonusGame");

				// Players with a Facebook id get the invite offer queued at most every 4 days.
				// Example: an offer stored on the 1st qualifies again from the 5th. The date is
				// stored and parsed as a short date string, and a stored value that fails to parse
				// never re-queues it.
				if (!string.IsNullOrEmpty(ProfileManager.Instance.Profile.FacebookId))
				{
					ProfileManager.Instance.Profile.SetFlag(FlagProperties.DailyInviteRewarded, false);

					if (!PlayerPrefs.HasKey("lastInviteOffer"))
					{
						showInviteOffer = true;
						
						PlayerPrefs.SetString("lastInviteOffer", DateTime.Now.ToShortDateString());
					}
					else
					{
						DateTime lastInviteOffer;
						
						if (DateTime.TryParse(PlayerPrefs.GetString("lastInviteOffer"), out lastInviteOffer))
						{
							if (lastInviteOffer.AddDays(4) <= DateTime.Now)
							{
								showInviteOffer = true;
							
								PlayerPrefs.SetString("lastInviteOffer", DateTime.Now.ToShortDateString());
							}
						}
					}
				}

                if(PlayerPrefs.HasKey("LAST_SHARED_TIME_COUNT"))
                    PlayerPrefs.DeleteKey("LAST_SHARED_TIME_COUNT");

                return;
            }
        }

        // grind::показ спец оферов
        if (ProfileManager.Instance.Profile.CheckFlag(FlagProperties.TegraOffer))
        {
            secondaryMenu.StartSetCurrentPanel("ContextOfferPanel");
            return;
        }

        if (!string.IsNullOrEmpty(ProfileManager.Instance.Profile.CurrentOffer))
        {
            secondaryMenu.StartSetCurrentPanel("ContextOfferPanel");
            return;
        }

        // Consumes the invite offer queued by the daily-bonus branch, outside TV mode and only
        // while today's invite reward is not already marked.
        if (!AndroidUtils.IsTvMode() && showInviteOffer && !ProfileManager.Instance.Profile.CheckFlag(FlagProperties.DailyInviteRewarded))
        {
            showInviteOffer = false;

            ProfileManager.Instance.Profile.SetFlag(FlagProperties.ShowFacebookInvite, true);
            ProfileManager.Instance.Profile.SetFlag(FlagProperties.DailyInviteRewarded, false);
        
            secondaryMenu.StartSetCurrentPanel("FBInvitePanel");
        
            return;
        }

		// The rate prompt needs network access, is never shown in the web player and is held back
		// while heading to ScorePanel.
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			if (mainPanel.NextPanel == null || mainPanel.NextPanel.gameObject.name != "ScorePanel")
			{
				if (!Application.isWebPlayer)
				{
					if (ProfileManager.Instance.Profile.CheckFlag(FlagProperties.Rate))
					{
						secondaryMenu.StartSetCurrentPanel("RatePanel");
						return;
					}
				}
			}
		}

        //Проверить IOS и Android remote push нотификации
        if (IosNotificationManager.Exists &&
            IosNotificationManager.Instance.HasPendingNotifications() &&
            mainPanel.NextPanel == null)
        {
            secondaryMenu.StartSetCurrentPanel("PushNotificationPanel");
            return;            
        }
		
		newCollectionIcon.enabled = ProfileManager.Instance.Profile.CheckFlag(FlagProperties.NewCollection);
		newShopIcon.enabled = ProfileManager.Instance.Profile.CheckFlag(FlagProperties.NewShop);
		newTalentIcon.enabled = ProfileManager.Instance.Profile.CheckFlag(FlagProperties.NewTalents);

		if (TutorialManager.Instance.isShown)
			TutorialManager.Instance.PrefabColliderOn();

        map.canShowNewPoints = true;
		
		// With new map points, the last one becomes the profile's last level. Otherwise the map
		// scrolls to the last story level over map.showTime.
		if (map.NewPoints != null && map.NewPoints.Count > 0)
		{
			ProfileManager.Instance.Profile.SetLastLevel(map.NewPoints[map.NewPoints.Count - 1].LevelStat);
		}
		else
		{
			LevelStatistic stat = ProfileManager.Instance.Profile.GetLastStoryLevel();
			
			if (stat != null)
				map.StartMoveToLevelPoint(stat.LevelKey, map.showTime);
		}

        #region Pad
        bInitialTween = true;
        #endregion

		// Turns tutorial colliders on when any unlocked, unwon Normal level has an OpenLevel
		// trigger that checkTrigger accepts. The finished-tween handler later turns them off and
		// fires the trigger.
		foreach (var lStat in ProfileManager.Instance.Profile.StoryLevels.Values)
		{
			if (lStat.Mode == GameModes.Normal && lStat.Wins == 0 && lStat.Status > LevelStatisticStates.Locked && TutorialManager.Instance.checkTrigger(TutorialTrigger.OpenLevel,lStat.LevelKey))
			{
				TutorialManager.Instance.PrefabColliderOn();
				break;
			}
		}

		
        MessageBoxManager.Instance.ShowPadHelper("LevelSelectPanelController", config, MessageBoxManager.PadHelpPriorities.Top, true);

		PlayhavenPlugin.SendContentRequest(PlayhavenPlugin.PlacementId.FinishLevelId);
	}

    /// <summary>
    /// Runs after the first map tween that follows a full activation. OpenLevel fires for every
    /// unlocked, unwon Normal level it meets, and the first such Survival level fires "Survival"
    /// and ends the loop. Levels after that one in iteration order are not visited.
    /// </summary>
    private void HandleMapEventTutorial_FinishedTween(object sender, EventArgs e)
    {
        #region Pad
        if (bInitialTween)
        {
            bInitialTween = false;
            foreach (var lStat in ProfileManager.Instance.Profile.StoryLevels.Values)
            {
                if (lStat.Mode == GameModes.Normal && lStat.Wins == 0 && lStat.Status > LevelStatisticStates.Locked)
                {
                    if (TutorialManager.Instance.isShown)
                        TutorialManager.Instance.PrefabColliderOff();
                    TutorialManager.Instance.OnTrigger(TutorialTrigger.OpenLevel, lStat.LevelKey);
                }

                if (lStat.Mode == GameModes.Survival && lStat.Wins == 0 && lStat.Status > LevelStatisticStates.Locked)
                {
                    if (TutorialManager.Instance.isShown)
                        TutorialManager.Instance.PrefabColliderOff();
                    TutorialManager.Instance.OnTrigger(TutorialTrigger.OpenLevel, "Survival");
                    break;
                }
            }
        }
        #endregion
    }

	/// <summary>
	/// Unsubscribes itself first, so the panel-enter record and the achievement hint pool run once
	/// per activation, after the map tween ends.
	/// </summary>
	private void HandleMapEvent_FinishedTween(object sender, EventArgs e)
	{
		map.FinishedTween -= HandleMapEvent_FinishedTween;

        ProfileManager.Instance.PanelEnter(gameObject.name);

		AchieveHintsManager.Instance.ShowPool();
	}

	private void HandlePanelEventStart(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Locks UI input until HandlePanelEventActivated unlocks it. Meanwhile the mode button, the
    /// cameras and the map statistics are set up before the panel appears.
    /// </summary>
    void HandlePanelEventStartActivating(object sender, EventArgs e)
    {
        // For unlock only island button when it's needed
        GUIUtils.LockUICamera(true);

        {
            // The button offers the opposite mode: Heroic while the last mode is not hard, Normal
            // while it is.
            if (!ProfileManager.Instance.Profile.LastMode.IsHard())
            {
                modeButtonIcon.spriteName = "sword_red";
                modeButtonLabel.text = Localization.instance.Get("#HEROIC");
            }
            else
            {
                modeButtonIcon.spriteName = "sword_blue";
                modeButtonLabel.text = Localization.instance.Get("#NORMAL");
            }
        }

        // HandleMapEvent_FinishedTween is removed again on deactivation or after its first call.
        // The tutorial handler stays subscribed and is gated by bInitialTween.
        map.FinishedTween += HandleMapEvent_FinishedTween;
		map.FinishedTween += HandleMapEventTutorial_FinishedTween;
        
        AudioManager.Instance.StartMusic(MusicList.LEVEL_SELECT_MUSIC, null, true);

        if (_camera3d != null)
        {
            // With the 3D camera off, nothing else draws behind the GUI. In the editor and the web
            // player, the GUI camera therefore clears to solid black until deactivation restores
            // depth-only clearing.
            _camera3d.enabled = false;

            if (Application.isEditor || Application.isWebPlayer)
            {
                if (_guiCamera != null)
                {
                    _guiCamera.clearFlags = CameraClearFlags.SolidColor;
                    _guiCamera.backgroundColor = Color.black;
                }
            }
        }

        // Holds back new-point display until HandlePanelEventActivated sets this to true again.
        map.canShowNewPoints = false;
        // Passes false only when LastMode.IsHard() is true and the mode is neither Event nor
        // Arena. Those two modes get true even if IsHard reports them as hard.
        map.SetLevelStatistics(!(ProfileManager.Instance.Profile.LastMode.IsHard() && ProfileManager.Instance.Profile.LastMode != GameModes.Event && ProfileManager.Instance.Profile.LastMode != GameModes.Arena));
    }
    
    /// <summary>
    /// Flips the profile to the mode opposite the map's current one and points LastLevel at that
    /// mode's end story level. Refreshing the current panel lets the panel manager apply the
    /// change.
    /// </summary>
    private void ModeSwitch()
    {
        if (!map.IsNormalMode)
        {
            ProfileManager.Instance.Profile.LastMode = GameModes.Normal;
            ProfileManager.Instance.Profile.LastLevel = ProfileManager.Instance.Profile.GetEndStoryLevelKey(true);
        }
        else
        {
            ProfileManager.Instance.Profile.LastMode = GameModes.Hard;
            ProfileManager.Instance.Profile.LastLevel = ProfileManager.Instance.Profile.GetEndStoryLevelKey(false);
        }

        panel.Manager.RefreshCurrentPanel();
    }
}
