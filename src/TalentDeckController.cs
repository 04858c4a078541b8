/*
 * Drives the talent deck panel, which shows the selected talent's icon, name, description, price
 * and one buy or unlock button, and runs the buy and unlock flows through message boxes and
 * profile transactions. Awake must run before Start, because Start fills labels that Awake finds
 * by name; Start also creates the deck's own icon copy. Setting ActiveTalent, which grid items do
 * when activated, refreshes the icon and calls UpdateDeck, which recomputes every label, sprite
 * and button state from the talent's Level and Status. A click opens a confirm box; its right
 * button starts a transaction whose Done handler updates the talent, the grid and the deck.
 * BuyTalent_Done raises FreePointsChanged, which grid items subscribe to in their Start.
 */
using System;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using com.fenbenix.td.transaction;

public class TalentDeckController : MonoBehaviour {


    public GameObject talentIconPrefab;

    /// <summary>
    /// Found as the grandparent of this object in Awake; it supplies the talent grid and the panel
    /// manager.
    /// </summary>
    private TalentMenuController talentMenu;
    /// <summary>
    /// The deck's own icon instance, created in Start. It is null before then, which is why the
    /// setter and UpdateActiveTalent test it first.
    /// </summary>
    private TalentItemController icon;
    private UILabel buyGold;
    private UILabel buy;
    private UILabel requiredText;
    private UILabel talentName;
    private UILabel talentDescription;

    public UIButtonWithImageController plusButton;
    public UISprite currSprite;
    public UISprite textBg;

    private Talent _activeTalent;

    /// <summary>
    /// Read from the "talentsUnlockable" global preference in Awake. It gates the paid-unlock path
    /// in both UpdateDeck and buttonClicked.
    /// </summary>
    private bool talentsUnlockable = false;

    /// <summary>
    /// Setting this before Start only stores the value, and Start then gives it to the new icon.
    /// After Start, the setter also restyles the icon and replays its tween.
    /// </summary>
    public Talent ActiveTalent
    {
        get
        {
            return _activeTalent;
        }

        set
        {
            _activeTalent = value;
            UpdateActiveTalent();
            if (null != icon)
            {
                icon.icon.MakePixelPerfect();
            }
        }
    }


    /// <summary>
    /// Raised by BuyTalent_Done with the bought talent as sender, so each subscribed grid item can
    /// recheck whether its own talent is bought.
    /// </summary>
    public event EventHandler FreePointsChanged;

    // Use this for initialization
    public void Awake()
    {
        talentsUnlockable = GlobalPreferences.Instance.GetValue("talentsUnlockable").ToBool();
        // GameObject.Find returns null when no object has the name, so each of these objects must
        // be active in the scene when Awake runs, or GetComponent throws.
        requiredText = GameObject.Find("requiredText").GetComponent<UILabel>();
        talentName = GameObject.Find("talentName").GetComponent<UILabel>();
        talentDescription = GameObject.Find("talentDescription").GetComponent<UILabel>();
        buyGold = GameObject.Find("BuyGold").GetComponent<UILabel>();
        buy = GameObject.Find("Buy").GetComponent<UILabel>();
        talentMenu = transform.parent.transform.parent.GetComponent<TalentMenuController>();
    }

    // Use this for initialization
    public void Start()
    {
        plusButton.Click += buttonClicked;

        // The controller sits on a child of the instantiated root. The code that follows relies on
        // that parent carrying the UICheckbox and UITweenContainer.
        icon = (Instantiate(talentIconPrefab) as GameObject).
                    GetComponentInChildren<TalentItemController>();
        // isInDeck makes UpdateView skip the price styling and the greyed state, so IsDisabled has
        // no visible effect on this copy.
        icon.isInDeck = true;
        icon.IsDisabled = true;
        // The checkbox is disabled so that clicking the deck copy cannot toggle it as part of the
        // grid's radio group.
        icon.transform.parent.GetComponent<UICheckbox>().enabled = false;
        icon.Talent = _activeTalent;
        // GetComponentInChildren checks this object itself first, so the icon's parent is
        // reparented under this deck object.
        icon.transform.parent.parent = base.GetComponentInChildren<TalentDeckController>().GetComponent<Transform>();
        // Reparenting can keep the world scale, so the local scale is reset to one before the icon
        // is placed at its fixed deck position.
        icon.transform.parent.localScale = new Vector3(1f, 1f, 1f);
        icon.transform.parent.transform.localPosition = new Vector3(-413f, 84f, 0f);
        // This must come after the position is set, because TweenManagment reads the current local
        // position as the tween's start point.
        TweenManagment();

        if(_activeTalent != null)
        {
            if (_activeTalent.TalentSL.currency == Currency.Gold)
            {
                currSprite.spriteName = "gold_ico_small";
            }
            else if (_activeTalent.TalentSL.currency == Currency.Silver)
            {
                currSprite.spriteName = "silver_ico_small";
            }
            buyGold.text = _activeTalent.TalentSL.price.ToString();
        }
        else
        {
            currSprite.spriteName = "gold_ico_small";
            buyGold.text = "0";
        }
        UpdateDeck();
    }

    /// <summary>
    /// Reloads each grid item's Talent from the profile by uniqueName and recomputes its disabled
    /// and bought flags. Items are only ever marked bought here, never unmarked, before the grid
    /// and the deck are redrawn.
    /// </summary>
    public void OnActivated(object sender, EventArgs ar)
    {
        foreach (TalentItemController _item in talentMenu.grid._talentIconsList)
        {
            _item.Talent = ProfileManager.Instance.Profile.Talents[_item.Talent.TalentSL.uniqueName];
            // Status below Unlock means the talent is not yet available and is drawn greyed.
            _item.IsDisabled = (_item.Talent.Status < TalentState.Unlock);
            if (_item.Talent.Level == 1)
            {
                _item.isBought = true;
            }
        }

        talentMenu.grid.UpdateIcons();
        UpdateDeck();
    }

    // Обновляет переменные активного таланта и иконку, запускает твин
    private void UpdateActiveTalent()
    {
        if (null != icon)
        {
            // The disabled and enabled sprites are set to the same icon, so the deck copy looks
            // the same in either state.
            icon.disabledIcon = _activeTalent.TalentSL.icon;
            icon.enabledIcon = _activeTalent.TalentSL.icon;
            // Replays the icon's tween, whose points TweenManagment set up, each time the selected
            // talent changes.
            icon.transform.parent.GetComponent<UITweenContainer>().Play(false);
            UpdateDeck();
        }
    }

    /// <summary>
    /// The blocks below run in order, and later blocks overwrite earlier ones. Example: for a
    /// locked talent with unlockPrice 50 while talentsUnlockable is true, the Lock block disables
    /// the button and halves the alpha; then the unlock block turns the button back on at full
    /// alpha and shows 50 with the unlock currency sprite. The final null block overrides
    /// everything when no talent is selected.
    /// </summary>
    private void UpdateDeck()
    {
        if (null != icon)
        {
            icon.gameObject.SetActive(true);
            icon.isShowIcon = _activeTalent != null;
            icon.UpdateView();
        }
        // Only the first description entry is used, so every talent needs at least one.
        talentName.text = (_activeTalent != null) ? 
            Localization.instance.Get(_activeTalent.TalentSL.description[0].locKey) 
            : string.Empty;
        talentDescription.text = (_activeTalent != null) ? 
            Localization.instance.Get(_activeTalent.TalentSL.description[0].locKeyDescr) 
            : string.Empty;

        if(_activeTalent != null)
        {
            currSprite.gameObject.SetActive(true);
            if (_activeTalent.TalentSL.currency == Currency.Gold)
            {
                currSprite.spriteName = "gold_ico_small";
            }
            if (_activeTalent.TalentSL.currency == Currency.Silver)
            {
                currSprite.spriteName = "silver_ico_small";
            }
        }

        // textBg is hidden again only by the null-talent block at the end.
        textBg.enabled = true;
        //У игрока есть этот талант
        if (_activeTalent != null && _activeTalent.Level >= 1)
        {
            currSprite.enabled = false;
            buyGold.text = string.Empty;
            // The two label positions differ because the bought text has no price next to it,
            // while the buy text shares the row with the price.
            buy.transform.localPosition = new Vector3(-5, -1, 0);
            buy.text = Localization.instance.Get("#BOUGHT");
            #region вернуть подложку куплен при смене таланта из НЕ купленного
            icon.boughtBg.enabled = true; 
            #endregion
        }
        //У игрока нет этого таланта
        else if (_activeTalent != null && _activeTalent.Level == 0)
        {
            currSprite.enabled = true;
            buyGold.text = _activeTalent.TalentSL.price.ToString();
            buy.transform.localPosition = new Vector3(-49.5f, -1, 0);
            buy.text = Localization.instance.Get("#BUY");
            #region убрать подложку куплен при смене таланта из купленного на НЕ купленный
            icon.boughtBg.enabled = false; 
            #endregion
        }

        // Status Lock means locked; the button is greyed at half alpha and disabled.
        if( _activeTalent != null && _activeTalent.Status == TalentState.Lock)//недоступен
        {
            // Turning off UIButtonColor as well as isEnabled stops the hover and press colour
            // changes on a button that cannot be used.
            foreach (UIButtonColor button in plusButton.GetComponents<UIButtonColor>())
            {
                button.enabled = false;
            }
            plusButton.isEnabled = false;
            buy.color = new Color(255 / 255f, 251 / 255f, 139 / 255f, 0.5f);
            buyGold.color = new Color(1f, 1f, 1f, 0.5f);
        }
        //Когда таланта еще нет
        if (_activeTalent != null && _activeTalent.Status > TalentState.Lock && _activeTalent.Level == 0)
        {
            foreach (UIButtonColor button in plusButton.GetComponents<UIButtonColor>())
            {
                button.enabled = true;
            }
            plusButton.isEnabled = true;
            buy.color = new Color(255 / 255f, 251 / 255f, 139 / 255f, 1f);
            buyGold.color = new Color(1f, 1f, 1f, 1f);
        }

        //Когда талант уже куплен
        if (_activeTalent != null && _activeTalent.Level >= 1)
        {
            foreach (UIButtonColor button in plusButton.GetComponents<UIButtonColor>())
            {
                button.enabled = false;
            }
            plusButton.isEnabled = false;
        }

        // The required-level text appears only for locked talents. For example, "#REQUIRED" text
        // followed by " 5" for minPlayerLevel 5; every other case clears it.
        if( _activeTalent != null &&
            (_activeTalent.Level == 0 || _activeTalent.Status == TalentState.Lock))
        {

            if (_activeTalent.Status == TalentState.Lock)
            {
                requiredText.text = Localization.instance.Get("#REQUIRED") 
                                    + " "
                                    +_activeTalent.TalentSL.minPlayerLevel;
            }
            else
            {
                requiredText.text = string.Empty;
            }
        }
        else
        {
            requiredText.text = string.Empty;
        }

        //////////////////////////////////////////////////////////////Всплывашка кнопка отщупать
        TutorialManager tutorial;

        // Status Opened is set by ShowUnblockFx after an unlock; only that state fires the
        // tutorial trigger.
        if (_activeTalent != null && _activeTalent.Level == 0 && _activeTalent.Status == TalentState.Opened)
        {
            tutorial = TutorialManager.Instance;

            if (tutorial.isShown)
            {
                tutorial.OnTrigger(TutorialTrigger.PressButton, "TalentsChoose");
            }
        }
        //////////////////////////////////////////////////////////////Всплывашка кнопка отщупать

        // Кнопка отуманки таланта
        if (talentsUnlockable && _activeTalent != null 
            && _activeTalent.Status == TalentState.Lock && _activeTalent.TalentSL.unlockPrice > 0)
        {
            switch (_activeTalent.TalentSL.unlockCurrency)
            {
                case Currency.Gold:
                    currSprite.spriteName = "gold_ico_small";
                    break;
                case Currency.Silver:
                    currSprite.spriteName = "silver_ico_small";
                    break;
                // An unset unlock currency only logs an error, and the sprite keeps whatever the
                // earlier blocks set.
                default:
                    Debug.LogError("Need initialize unlock currency");
                    break;
            }

            currSprite.enabled = true;
            plusButton.isEnabled = true;
            icon.boughtBg.enabled = false;
            buy.transform.localPosition = new Vector3(-49.5f, -1, 0);
            buy.text = Localization.instance.Get("#UNLOCK");
            buy.color = new Color(255 / 255f, 251 / 255f, 139 / 255f, 1f);
            buyGold.color = new Color(1f, 1f, 1f, 1f);
            buyGold.text = _activeTalent.TalentSL.unlockPrice.ToString();
        }

        // Активный талант не выбран
        if(_activeTalent == null)
        {
            foreach (UIButtonColor button in plusButton.GetComponents<UIButtonColor>())
            {
                button.enabled = false;
            }
            
            // icon is still null when UpdateDeck runs before Start has created it.
            if (icon != null)                
                icon.gameObject.SetActive(false);

            plusButton.isEnabled = false;
            buyGold.text = string.Empty;
            textBg.enabled = false;
            currSprite.gameObject.SetActive(false);
            buy.transform.localPosition = new Vector3(-5, -1, 0);
            buy.text = Localization.instance.Get("#CHECK_TALENT");
        }
    }

    // Обработчик кнопки покупки нового таланта
    private void buttonClicked(object sender, EventArgs e)
    {
        if ((sender as UIButtonWithImageController).name.ToString() == "PlusButton")
        {
            if (talentsUnlockable && _activeTalent.Status == TalentState.Lock 
                && _activeTalent.TalentSL.unlockPrice > 0)
            {
                int currency = 0;
                string notEnoughMoneyMessage = string.Empty;
                string notEnoughMoneyLeftButtonText = string.Empty;

                // An unset unlock currency leaves currency at 0 and the message empty, so any
                // positive unlockPrice goes to the not-enough-money box.
                switch (_activeTalent.TalentSL.unlockCurrency)
                {
                    case Currency.Gold:
                        currency = ProfileManager.Instance.Profile.Gold;
                        notEnoughMoneyMessage 
                            = Localization.instance.Get("#UNLOCK_NOT_ENOUGHT_GOLD");
                        notEnoughMoneyLeftButtonText 
                            = Localization.instance.Get("#BUY_GOLD");
                        break;
                    case Currency.Silver:
                        currency = ProfileManager.Instance.Profile.Silver;
                        notEnoughMoneyMessage 
                            = Localization.instance.Get("#UNLOCK_NOT_ENOUGHT_SILVER");
                        notEnoughMoneyLeftButtonText 
                            = Localization.instance.Get("#BUY_SILVER");
                        break;
                    default:
                        Debug.LogError("Unlock talent currency not initialized");
                        break;
                }

                // Example: unlockPrice 50 with 30 gold shows the not-enough box; with 50 or more
                // gold the confirm box appears, since the comparison is strict.
                if (_activeTalent.TalentSL.unlockPrice
                    > currency)
                {
                    // With the shop open, the box gets "#OK" plus a buy-currency button in the
                    // last slot; with the shop closed, only a single "#OK" in the middle slot.
                    // NotEnoughtMoney_ReturnResult acts only on "ButtonRight".
                    bool isShopOpened = ProfileManager.Instance.Profile.ShopOpened();

                    MessageBoxManager.Instance.ShowUnlockTalentBox(
                        notEnoughMoneyMessage,
                        NotEnoughtMoney_ReturnResult,
                        _activeTalent.TalentSL,
                        (!isShopOpened) ? null : Localization.instance.Get("#OK"),
                        (!isShopOpened) ? Localization.instance.Get("#OK") : null,
                        (!isShopOpened) ? null : notEnoughMoneyLeftButtonText);
                }
                else
                {
                    MessageBoxManager.Instance.ShowUnlockTalentBox(
                        Localization.instance.Get("#TALENTS_UNLOCK"),
                        TalentUnlock_ReturnResult,
                        _activeTalent.TalentSL,
                        Localization.instance.Get("#CANCEL"),
                        null,
                        Localization.instance.Get("#YES"));
                }
            }
            else
            {
                #region NOT_ENOUGHT_GOLD
                // The gold and silver checks are separate ifs, so a talent priced in any other
                // currency opens no box at all.
                if (ProfileManager.Instance.Profile.ShopOpened())
                {
                    if (_activeTalent.TalentSL.currency == Currency.Gold)
                    {
                        // мало денег и нельзя покупать
                        if (_activeTalent.TalentSL.price > ProfileManager.Instance.Profile.Gold)
                        {
                            MessageBoxManager.Instance.ShowTalentBox(
                                Localization.instance.Get("#NOT_ENOUGHT_GOLD"),
                                NotEnoughtMoney_ReturnResult,
                                _activeTalent.TalentSL,
                                Localization.instance.Get("#OK"),
                                null,
                                Localization.instance.Get("#BUY_GOLD"));
                        }
                        // денег хватает
                        else
                        {
                            MessageBoxManager.Instance.ShowTalentBox(
                                Localization.instance.Get("#TALENTS_CONFIRM"),
                                TalentBuy_ReturnResult,
                                _activeTalent.TalentSL,
                                Localization.instance.Get("#CANCEL"),
                                null,
                                Localization.instance.Get("#YES"));
                        }
                    }
                    #region NOT_ENOUGHT_SILVER

                    if (_activeTalent.TalentSL.currency == Currency.Silver)
                    {
                        // мало денег и нельзя покупать
                        if (_activeTalent.TalentSL.price > ProfileManager.Instance.Profile.Silver)
                        {
                            MessageBoxManager.Instance.ShowTalentBox(
                                Localization.instance.Get("#NOT_ENOUGHT_SILVER"),
                                NotEnoughtMoney_ReturnResult,
                                _activeTalent.TalentSL,
                                Localization.instance.Get("#OK"),
                                null,
                                Localization.instance.Get("#BUY_SILVER"));
                        }
                        // денег хватает
                        else
                        {
                            MessageBoxManager.Instance.ShowTalentBox(
                                Localization.instance.Get("#TALENTS_CONFIRM"),
                                TalentBuy_ReturnResult,
                                _activeTalent.TalentSL,
                                Localization.instance.Get("#CANCEL"),
                                null,
                                Localization.instance.Get("#YES"));
                        }
                    }
                    #endregion NOT_ENOUGHT_SILVER
                }
                else
                {
                    if (_activeTalent.TalentSL.currency == Currency.Gold)
                    {
                        // мало денег и нельзя покупать
                        if (_activeTalent.TalentSL.price > ProfileManager.Instance.Profile.Gold)
                        {
                            MessageBoxManager.Instance.ShowTalentBox(
                                Localization.instance.Get("#NOT_ENOUGHT_GOLD"),
                                NotEnoughtMoney_ReturnResult,
                                _activeTalent.TalentSL,
                                null,
                                Localization.instance.Get("#OK"),
                                null);
                        }
                        // денег хватает
                        else
                        {
                            MessageBoxManager.Instance.ShowTalentBox(
                                Localization.instance.Get("#TALENTS_CONFIRM"),
                                TalentBuy_ReturnResult,
                                _activeTalent.TalentSL,
                                Localization.instance.Get("#CANCEL"),
                                null,
                                Localization.instance.Get("#YES"));
                        }
                    }
                    #region NOT_ENOUGHT_SILVER

                    if (_activeTalent.TalentSL.currency == Currency.Silver)
                    {
                        // мало денег и нельзя покупать
                        if (_activeTalent.TalentSL.price > ProfileManager.Instance.Profile.Silver)
                        {
                            MessageBoxManager.Instance.ShowTalentBox(
                                Localization.instance.Get("#NOT_ENOUGHT_SILVER"),
                                NotEnoughtMoney_ReturnResult,
                                _activeTalent.TalentSL,
                                null,
                                Localization.instance.Get("#OK"),
                                null);
                        }
                        // денег хватает
                        else
                        {
                            MessageBoxManager.Instance.ShowTalentBox(
                                Localization.instance.Get("#TALENTS_CONFIRM"),
                                TalentBuy_ReturnResult,
                                _activeTalent.TalentSL,
                                Localization.instance.Get("#CANCEL"),
                                null,
                                Localization.instance.Get("#YES"));
                        }
                    }
                    #endregion NOT_ENOUGHT_SILVER
                }
                #endregion NOT_ENOUGHT_GOLD
            }
        }
    }

    // Отработка перехода в меню покупки валюты из меню покупки таланта
    // когда не хватает золота
    #region NOT_ENOUGHT_GOLD

    private void NotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        // Only the right button opens the money shop; any other button just closes the box.
        if (e.ClikedButton == "ButtonRight")
        {
            ShopPanelController.Instance.StartShowMoney();
        }
    }
    #endregion NOT_ENOUGHT_GOLD



    // Покупка талантов
    #region TALENTS_CONFIRM

    private void TalentUnlock_ReturnResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            // The deck subscribes to Done on the returned transaction, so the deck state changes
            // only when the transaction reports back.
            ProfileManager.Instance.UnlockTalent(_activeTalent).Done += 
                UnlockTalent_Done;
        }
    }

    private void TalentBuy_ReturnResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            ProfileManager.Instance.BuyTalent(_activeTalent).Done += BuyTalent_Done;
        }
    }

    /// <summary>
    /// On an error the handler returns without changing the talent or the grid. On success it sets
    /// the status to Unlock, finds the grid item whose Talent equals _activeTalent (using ==) and
    /// stops at the first match, and plays its unblock effect, which moves the status to Opened.
    /// UpdateDeck then sees Opened and can fire the tutorial trigger.
    /// </summary>
    private void UnlockTalent_Done(ITransaction sender)
    {
        if (sender.Error != null)
        {
            return;
        }
        
        // Status Unlock is required by ShowUnblockFx, which then advances the grid item to status
        // Opened.
        _activeTalent.Status = TalentState.Unlock;
        for (int i = 0; i < talentMenu.grid._talentIconsList.Count; i++)
        {
            if (talentMenu.grid._talentIconsList[i].Talent == _activeTalent)
            {
                talentMenu.grid._talentIconsList[i].IsDisabled = false;
                talentMenu.grid._talentIconsList[i].ShowUnblockFx();
                break;
            }
        }
        UpdateDeck();
    }

    /// <summary>
    /// On an error nothing changes. Setting Level to 1 makes UpdateDeck show the bought state, and
    /// raising FreePointsChanged lets each grid item mark itself bought, which plays the buy effect
    /// on the activated item.
    /// </summary>
    private void BuyTalent_Done(ITransaction sender)
    {
        if (sender.Error != null)
        {
            return;
        }

        _activeTalent.Level = 1;

        icon.transform.parent.GetComponent<UITweenContainer>().Play(false);
        AudioManager.Instance.PlayGUISound("Booster");

        // Reassigning Talent makes the icon redraw from the updated level.
        icon.Talent = _activeTalent;
        //Эвент на обновления счетчика таланта
        FreePointsChanged(_activeTalent, EventArgs.Empty);
        UpdateDeck();


        //TALENTSbuy
        TutorialManager tutorial = TutorialManager.Instance;

        if (tutorial.isShown)
        {
            tutorial.OnTrigger(TutorialTrigger.PressButton, "TalentsBuyButton");
        }
    }
    #endregion TALENTS_CONFIRM



    // Перенос на вкладку покупки валюты
    #region TalentNotEnoughMoney

    void TalentNotEnoughMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        // Switches the panel manager to "ShopPanel" and waits for that panel to start activating
        // before choosing its tab.
        if (e.ClikedButton == "ButtonRight")
        {
            talentMenu.pan.Manager.StartSetCurrentPanel("ShopPanel");
            talentMenu.pan.Manager.NextPanel.EventStartActivating +=
                HandleEventStartActivating;
        }
    }

    /// <summary>
    /// Selects the "Money" tab of the shop panel's tab control when the shop panel starts
    /// activating, then detaches from CurrentPanel's EventStartActivating.
    /// </summary>
    void HandleEventStartActivating(object sender, EventArgs e)
    {   
        talentMenu.pan.Manager.CurrentPanel.GetComponent<ShopPanelController>()
            .shopTabControl.panelManager.StartSetCurrentPanel("Money");

        talentMenu.pan.Manager.CurrentPanel.EventStartActivating -=
                HandleEventStartActivating;
    }
    #endregion TalentNotEnoughMoney

    /// <summary>
    /// Needs a UITweenContainer with at least two vector3Tweens on the icon's parent. Tween 1 runs
    /// from the current local position to a point shifted right and down by bg's scale times
    /// 0.14999998. Example: at (-413, 84, 0) with a bg scale of (100, 100), the target is about
    /// (-398, 69, 0).
    /// </summary>
    private void TweenManagment()
    {
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[0].target = 
            icon.transform.parent.gameObject;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].target = 
            icon.transform.parent.gameObject;

        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].from.x = 
            icon.transform.parent.transform.localPosition.x;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].from.y = 
            icon.transform.parent.transform.localPosition.y;
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].from.z = 
            icon.transform.parent.transform.localPosition.z;

        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].to.x = 
                icon.transform.parent.transform.localPosition.x +
                (icon.bg.transform.localScale.x * 0.14999998f);

        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].to.y = 
            icon.transform.parent.transform.localPosition.y - (icon.bg.transform.localScale.y * 0.14999998f);
        icon.transform.parent.GetComponent<UITweenContainer>().vector3Tweens[1].to.z = 
            icon.transform.parent.transform.localPosition.z;



        icon.transform.parent.GetComponent<UITweenContainer>().Play(false);
    }
}
