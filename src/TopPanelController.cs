/*
 * Shows the player's level, name, currencies, card count against the card limit, experience
 * progress and avatar in the top bar. It mirrors profile values into private fields through
 * properties whose setters update the labels. Awake subscribes to property-change events from the
 * profile and from the current card collection, then calls the handler with null to fill
 * everything at once; later events update only the properties they name. The gold and silver plus
 * buttons open the shop's money view, are shown only when the shop is open, and are disabled while
 * certain secondary panels are current. OnDestroy clears the static Instance and removes the
 * subscriptions.
 */
using UnityEngine;
using System;
using com.fenbenix.td.transaction;

public class TopPanelController : BaseMediator
{
    /// <summary>
    /// Надо выставлять не в анкоре а в окне! Управляет выставлением окна.
    /// </summary>
    public UIPanel RightAnchor;
    /// <summary>
    /// UI XP Label
    /// </summary>
    public UILabel xpLabel;
    /// <summary>
    /// UI PlayerName Label
    /// </summary>
    public UILabel nameLabel;
    /// <summary>
    /// UI Bucks Label
    /// </summary>
    public UILabel silverLabel;
    /// <summary>
    /// UI Gold Label
    /// </summary>
    public UILabel goldLabel;
    /// <summary>
    /// UI Gold Label
    /// </summary>
    public UILabel pwGoldLabel;
    /// <summary>
    /// UI Cards Limit Label
    /// </summary>
    public UILabel limitLabel;
    /// <summary>
    /// Hidden in Awake; ShowEXPHint fills it with the cached "exp/needed" text.
    /// </summary>
    public UILabel expHintLabel;
    public UISprite expHintBackground;
    /// <summary>
    /// Общий контроллер панелей UI
    /// </summary>
    public UIPanelController panelController;
    
    public UIPanelManager secondaryMenu;
    /// <summary>
    /// Кнопка добавления золота
    /// </summary>
    public UIButtonController pGold;
    /// <summary>
    /// Кнопка добавления серебра
    /// </summary>
    public UIButtonController pSilver;
    /// <summary>
    /// UI контроллер аватара в меню. (Карта игрока).
    /// </summary>
    public FriendsDeckCard playerAvatar;

    /// <summary>
    /// Set from the percentage that ExpForNextLevel returns through its out parameter.
    /// </summary>
    public UISlider expaProgressBar;

    /// <summary>
    /// Three colour pairs used for the card-limit label; the CardsLimit and CardsCount setters pick
    /// a pair from the number of free slots.
    /// </summary>
    public Color normalCollectionEffect;
    public Color normalCollection;
    public Color filledCollectionEffect;
    public Color filledCollection;
    public Color crowdedCollectionEffect;
    public Color crowdedCollection;

    /// <summary>
    /// Cached as "current/needed" experience whenever Exp changes, so the hint can be shown without
    /// querying the profile.
    /// </summary>
    private string _expHintText;
    


    /// <summary>
    /// Доступ к ссылкам, необходимым для управления интерфейсом.
    /// </summary>
    public static TopPanelController Instance
    {
        // Assigned in Awake and reset to null in OnDestroy.
        get;
        private set;
    }
    #region Класса данных

    private string _playerName = string.Empty;

    /// <summary>
    /// Уровень игрока
    /// </summary>
    private int _playerLevel;
    /// <summary>
    /// Золото игрока
    /// </summary>
    private int _playerGold;
    /// <summary>
    /// Серебро игрока
    /// </summary>
    private int _playerSilver;
    /// <summary>
    /// Платиновое золото игрока
    /// </summary>
    private int _playerPWGold; 
    /// <summary>
    /// Лимит карт
    /// </summary>
    private int _cardsLimit;
    /// <summary>
    /// Количество карт в колллекции
    /// </summary>
    private int _cardsCount;
    #endregion

    public bool isArrange = true;

    #region Методы

    public override void Awake()
    {
        Instance = this;
        base.Awake();

        expHintLabel.enabled = false;
        expHintBackground.enabled = false;
        if (null != pGold)
        {
            // Both plus buttons share one handler, so gold and silver open the same shop money
            // view.
            pGold.Click += new System.EventHandler(HandlePlusClick);
        }
        if (null != pSilver)
        {
            pSilver.Click += new System.EventHandler(HandlePlusClick);
        }

        ProfileManager.Instance.Profile.PropertiesChanged += Profile_PropertiesChanged;
        ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged += Profile_PropertiesChanged;
        // A null argument makes the handler copy every profile value into the labels.
        Profile_PropertiesChanged(this, null);
        // The panel listener is attached only when the menu and both buttons exist, because
        // ManagerCurrentPanelChanged writes to both buttons without null checks.
        if (secondaryMenu != null && null != pGold && null != pSilver)
        {
            secondaryMenu.CurrentPanelChanged += new System.EventHandler(ManagerCurrentPanelChanged);
        }
    }


    /// <summary>
    /// Changes raised while this object is inactive are skipped, so the labels keep their old
    /// values until a later event arrives.
    /// </summary>
    private void Profile_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        var profile = ProfileManager.Instance.Profile;

        if (e == null)
        {
            PlayerLevel = profile.Level;
            PlayerName = profile.Name;
            PlayerGold = profile.Gold;
            PlayerPWGold = profile.Real;
            PlayerSilver = profile.Silver;
            CardsLimit = profile.CardLimit;
            CardsCount = profile.CurrentCollection.Count;
            float nextPercent;
            _expHintText = string.Format("{0}/{1}", profile.Exp, profile.ExpForNextLevel(out nextPercent));
            expaProgressBar.sliderValue = nextPercent;
            if (pGold != null && pSilver != null)
            {
                pGold.isVisible = pSilver.isVisible = profile.ShopOpened();
            }
            return;
        }

        // Every check is independent, so one event naming several properties updates each of them.
        // Gold and Real are separate properties feeding separate labels.
        if (e.Contains("CardLimit"))
        {
            CardsLimit = profile.CardLimit;
        }
        if (e.Contains("Level"))
        {
            PlayerLevel = profile.Level;
        }
        if (e.Contains("Exp"))
        {
            float nextPercent;
            _expHintText = string.Format("{0}/{1}", profile.Exp, profile.ExpForNextLevel(out nextPercent));
            expaProgressBar.sliderValue = nextPercent;
        }
        if (e.Contains("Silver"))
        {
            PlayerSilver = profile.Silver;
        }
        if (e.Contains("Gold"))
        {
            PlayerGold = profile.Gold;
        }
        if (e.Contains("Real"))
        {
            PlayerPWGold = profile.Real;
        }
        if (e.Contains("Name"))
        {
            PlayerName = profile.Name;
        }
        // The full refresh above does not touch the avatar; only a change to either avatar URL
        // reloads it here.
        if (e.Contains("AvatarURL") || e.Contains("FacebookAvatarURL"))
        {
            UpdateAvatar();
        }

        if (pGold != null && pSilver != null && e.Contains("ProgressLevel"))
        {
            pGold.isVisible = pSilver.isVisible = profile.ShopOpened();
        }
        if (e.Contains("Count"))
        {
            CardsCount = profile.CurrentCollection.Count;
        }
    }

    /// <summary>
    /// Does nothing unless the avatar card is active in the hierarchy. Removing AvatarUpdated
    /// before adding it again keeps one subscription across repeated calls. With a Facebook login
    /// and a Facebook URL, a texture already in the cache is assigned directly; otherwise it is
    /// requested under the key profile.Id + "_fb". Without both, the plain avatar URL is requested
    /// under profile.Id.
    /// </summary>
    public void UpdateAvatar()
    {
        var profile = ProfileManager.Instance.Profile;
        if (playerAvatar.gameObject.activeSelf && playerAvatar.gameObject.activeInHierarchy)
        {
            //В меню
            ResourceManager.Instance.AvatarUpdated -= AvatarUpdated;

            if (FacebookManager.Instance.IsFBLoggedIn && !string.IsNullOrEmpty(profile.FacebookAvatarURL))
            {
                if (ResourceManager.Instance._textureDict.ContainsKey(profile.FacebookAvatarURL))
                {
                    playerAvatar.iconTexture.mainTexture = ResourceManager.Instance._textureDict[profile.FacebookAvatarURL];
                }
                else
                {
                    ResourceManager.Instance.GetAvatarMaterial(profile.Id + "_fb", profile.FacebookAvatarURL);
                }
            }
            else
            {
                ResourceManager.Instance.GetAvatarMaterial(profile.Id, profile.AvatarURL);
            }
            // Moves the texture to z -1, in front of the card.
            playerAvatar.iconTexture.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
            ResourceManager.Instance.AvatarUpdated += AvatarUpdated;

            playerAvatar.iconTexture.MarkAsChanged();
        }
    }

    /// <summary>
    /// Logs the updated avatar id as a warning and does nothing else.
    /// </summary>
    private void AvatarUpdated(string id)
    {
        string log1111 = "Update Avatar id = " + id;
        Debug.LogWarning(log1111);
    }

    private void HandlePlusClick(object sender, System.EventArgs e)
    {
        ShopPanelController.Instance.StartShowMoney();
    }

    /// <summary>
    /// Opens a fixed external payment page through Application.OpenURL.
    /// </summary>
    private void HandleRealPlusClick(object sender, System.EventArgs e)
    {
        Application.OpenURL("http://account.payments.example/payment/");
    }

    /// <summary>
    /// Fills the avatar card from the player's profile and hides its prize and name parts.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (null != playerAvatar)
        {
            PlayerScorePosition player = new PlayerScorePosition(ProfileManager.Instance.Profile);
            playerAvatar.InitCard(player);
            playerAvatar.ShowPrize(false);
            playerAvatar.ShowName(false);
        }
    }

    /// <summary>
    /// A missing current panel counts as an empty name, which re-enables the buttons.
    /// </summary>
    private void ManagerCurrentPanelChanged(object sender, System.EventArgs e)
    {
        // Костыль для скрытия кнопок, если панель активна
        string curPanel = (secondaryMenu.CurrentPanel != null) ? secondaryMenu.CurrentPanel.name : string.Empty;

        if (curPanel == "LevelUpPanel" ||
            curPanel == "LootMiniGame" || 
            curPanel == "PANEL_Reward" ||
            curPanel == "ContextPanel" ||
            curPanel == "RatePanel" ||
            curPanel == "DailyBonusGame")
        {
            pSilver.isEnabled = pGold.isEnabled = false;
        }
        else
        {
            pSilver.isEnabled = pGold.isEnabled = true;
        }
    }

    /// <summary>
    /// Shows a message box with a fixed title and text and a single SHARE button.
    /// </summary>
    public void AddGoldClickHandler()
    {
        MessageBoxManager.Instance.Show("Add Gold(Mock)", 
            "Spend one penny less than you earn", 
            null, 
            "SHARE", null, null, false);
    }
    #endregion

    #region Properties


    /// <summary>
    /// The label joins the localized "#LEVEL" text, a colon and the number, so level 5 reads
    /// "&lt;localized text&gt;: 5".
    /// </summary>
    public int PlayerLevel
    {
        get
        {
            return _playerLevel;
        }
        set
        {
            _playerLevel = value;

            if (xpLabel != null)
            {
                xpLabel.text = string.Format(Localization.instance.Get("#LEVEL") + ": {0}", _playerLevel);
            }
        }
    }

    public string PlayerName
    {
        get
        {
            return _playerName;
        }
        set
        {
            _playerName = value;
            if (nameLabel != null)
            {
                nameLabel.text = _playerName;
                // Only an empty string shows the localized login prompt; a null name is not equal
                // to string.Empty and is written to the label as is.
                if (_playerName == string.Empty) //для Macros: GUESTNAME
                {
                    nameLabel.text = Localization.instance.Get("#PLEASE_LOGIN");
                }
            }

        }
    }

    public int PlayerGold
    {
        get
        {
            return _playerGold;
        }
        set
        {
            _playerGold = value;

            if (goldLabel != null)
            {
                goldLabel.text = _playerGold.ToString();
            }
        }
    }

    public int PlayerSilver
    {
        get
        {
            return _playerSilver;
        }
        set
        {
            _playerSilver = value;

            if (silverLabel != null)
            {
                silverLabel.text = _playerSilver.ToString();
            }
        }
    }

    public int PlayerPWGold
    {
        get
        {
            return _playerPWGold;
        }
        set
        {
            _playerPWGold = value;

            if (pwGoldLabel != null)
            {
                pwGoldLabel.text = _playerPWGold.ToString();
            }
        }
    }

    /// <summary>
    /// The label reads "count/limit". With three or more free slots it gets the normal colours,
    /// with a count at or over the limit the crowded ones, and with one or two free slots the
    /// filled ones. For example, 20/25 is normal, 23/25 is filled and 25/25 is crowded. CardsCount
    /// repeats this logic so that either value can change first.
    /// </summary>
    public int CardsLimit
    {
        get
        {
            return _cardsLimit;
        }
        set
        {
            _cardsLimit = value;

            if (limitLabel != null)
            {
                limitLabel.text = _cardsCount.ToString() + "/" + _cardsLimit.ToString();
                if (_cardsLimit - _cardsCount >= 3)
                {
                    limitLabel.effectColor = normalCollectionEffect;
                    limitLabel.color = normalCollection;
                }
                else if (_cardsLimit <= _cardsCount)
                {
                    limitLabel.effectColor = crowdedCollectionEffect;
                    limitLabel.color = crowdedCollection;
                }
                else
                {
                    limitLabel.effectColor = filledCollectionEffect;
                    limitLabel.color = filledCollection;
                }
            }
        }
    }

    public int CardsCount
    {
        get
        {
            return _cardsCount;
        }
        set
        {
            _cardsCount = value;

            if (limitLabel != null)
            {
                limitLabel.text = _cardsCount.ToString() + "/" + _cardsLimit.ToString();
                if (_cardsLimit - _cardsCount >= 3)
                {
                    limitLabel.effectColor = normalCollectionEffect;
                    limitLabel.color = normalCollection;
                }
                else if (_cardsLimit <= _cardsCount)
                {
                    limitLabel.effectColor = crowdedCollectionEffect;
                    limitLabel.color = crowdedCollection;
                }
                else
                {
                    limitLabel.effectColor = filledCollectionEffect;
                    limitLabel.color = filledCollection;
                }
            }
        }
    }
    #endregion
    #region Kb
    public void PressFButton()
    {
    }
    #endregion

    /// <summary>
    /// ProfileManager.Instance is checked first so no unsubscription is tried once the manager is
    /// gone.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
        if (ProfileManager.Instance != null)
        {
            ProfileManager.Instance.Profile.PropertiesChanged -= Profile_PropertiesChanged;
            ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged -= Profile_PropertiesChanged;
        }
        if (secondaryMenu != null)
        {
            secondaryMenu.CurrentPanelChanged -= ManagerCurrentPanelChanged;
        }
    }



    /// <summary>
    /// Runs only when the shop is the current panel; it switches the shop tab to "Money" and then
    /// unsubscribes itself, so it acts once. The sender must be a UIPanelController carrying a
    /// ShopPanelController.
    /// </summary>
    private void HandleEventStartActivatingShop(object sender, System.EventArgs e)
    {
        if (panelController.Manager.CurrentPanel.name == "ShopPanel")
        {
            ((UIPanelController)sender).GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
            ((UIPanelController)sender).EventStartActivating -= HandleEventStartActivatingShop; 
        }
    }

    /// <summary>
    /// Shows the text cached in _expHintText, not a fresh reading of the profile.
    /// </summary>
    private void ShowEXPHint()
    {
        expHintLabel.enabled = true;
        expHintLabel.text = _expHintText;
        expHintBackground.enabled = true;
    }

    private void HideEXPHint()
    {
        expHintLabel.enabled = false;
        expHintBackground.enabled = false;
    }

}
