/*
 * Drives one card info popup. Show, ShowCreep and ShowHero fill the card's sprites, labels, rarity
 * frame and parameter rows from card or hero data. SetMode then turns an InfoCardModes bit set
 * into which buttons, effects, upgrade checkboxes and animations are active, and lays the visible
 * buttons out in a centred row. Button handlers wired in Awake start collect, buy, sell, evolve,
 * fuse and rarity-upgrade flows through ProfileManager transactions or BillingController, and
 * report back through EventTraidResult, EventCollect and TakeBoosterCardDone. CurrentCard is
 * shared by every handler, so Show sets it before SetMode reads it.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.social;


public class InfoCardController : MonoBehaviour 
{	
    /// <summary>
    /// Each single member is one bit (bits 0 to 19). The combined members below are preset bit sets
    /// passed to Show or SetMode, which test each bit with a mask such as (mode &amp; Close) != 0.
    /// </summary>
    [Flags]
    public enum InfoCardModes
    {    
        Ok = 1 << 0,
        Close = 1 << 1,
        Shop = 1 << 2,
        Evol = 1 << 3,
        Fuse = 1 << 4,
        Collect = 1 << 5,

        Bloker = 1 << 6,
        ForgeFX = 1 << 7,                   //эфект вспышки при работе с фужингом
        Foog = 1 << 8,
        ShowAnim = 1 << 9,                  //анимация появления карточки
        ShowUpdate = 1 << 10,               //анимация обновления карточки        
        CloseOnBloker = 1 << 11,		// Закрывать по нажатию на бокер
        Share = 1 << 12,
        ShopReal = 1 << 13,
        CardCount = 1 << 14,				// Признак что отображается колличество карточек из инфограифики
        Upgrades = 1 << 15,			//Апгрейд татаки
        RarityUpgrade = 1 << 16,			//Апгрейд редкости
        RarityUpgradeFX = 1 << 17,    //апгрейд рарнсти эфект
        PadHelper = 1 << 18,		//показываем шпаргалку по геймпаду	
        ArenaCollect = 1 << 19,     //Обработка аренд. карт.



        //----combinate----
        ControlMode = 0,
        /// <summary>
        /// ControlMode above has no bits set; TakeCard_Done passes it to hide every mode-driven
        /// button and effect while the collect animation runs. As a worked value, InfoMode = 2 + 64
        /// + 512 + 2048 + 32768 + 262144 = 297538.
        /// </summary>
        InfoMode = Close | Bloker | ShowAnim | CloseOnBloker | Upgrades | PadHelper,
        ShopMode = Close | Shop | Bloker | ShowAnim | CloseOnBloker | Upgrades | PadHelper,
        ShopRealMode = Close | Shop | Bloker | ShowAnim | CloseOnBloker | ShopReal | Upgrades | PadHelper,
        CollectionMode = Close | Shop | Evol | Fuse | Bloker | ShowAnim | CloseOnBloker | Upgrades | RarityUpgrade | PadHelper,
        InfoRewardMode = Shop | Collect | Bloker | ShowAnim | Share | CardCount | Upgrades | PadHelper,
        InfoRewardFXMode = Shop | Collect | Bloker | ForgeFX | ShowAnim | Share | CardCount | Upgrades | PadHelper,
        /// <summary>
        /// Of the presets, this is the only one with Foog and the only one without Bloker, so it
        /// shows foogSprite and leaves the blocker button hidden.
        /// </summary>
        RewardMode = Shop | Collect | Foog | ShowAnim | Share | CardCount | Upgrades | PadHelper,
        ForgeMode = Collect | Bloker | ShowAnim | Share | CardCount | Upgrades | PadHelper,
        /// <summary>
        /// Unlike ForgeMode, this preset has ForgeFX and no ShowAnim, so SetMode plays the coloured
        /// particle burst instead of showTween.
        /// </summary>
        ForgeModeFX = Collect | Bloker | ForgeFX | Share | CardCount | Upgrades | PadHelper,
        /// <summary>
        /// Like ForgeModeFX, this preset has no ShowAnim. RarityUpgradeFX picks the legendary or
        /// unique particle colour in SetMode.
        /// </summary>
        RarityUpgradeModeFX = Collect | Bloker | Share | CardCount | Upgrades | RarityUpgradeFX | PadHelper
    }

    public bool hideOnStart = true;
    public GameObject cardPanel;
    public AtlasArraySprite cardSprite;
    public AtlasArraySprite creepSprite;
    public UISprite creepBgSprite;
    public UISprite categorySprite;
    public UISprite bgCategorySprite;

    public GameObject evolPanel;
    public UISlider levelProgress;
    public UISprite evolIcon;
    public UILabel levelLabel;

    public GameObject paramsPanel;
    public UISprite paramsBarSprite;
    public UISprite param1Ico;
    public UISprite param2Ico;
    public UISprite param3Ico;
    public UILabel param1Label;
    public UILabel param2Label;
    public UILabel param3Label;
    public UILabel param1ValueLabel;
    public UILabel param2ValueLabel;
    public UILabel param3ValueLabel;
    public UISprite param1Glass;
    public UISprite param2Glass;
    public UISprite param3Glass;
    public UISlider param1PB;
    public UISlider param3PB;
    /// <summary>
    /// Outline colour that UpdateCardCount gives cardCountLabel once the collection count reaches
    /// the card limit.
    /// </summary>
    public Color limitErrorEffect = new Color(150f / 255f, 30f / 255f, 0);
    /// <summary>
    /// Captured in Awake from the label's inspector effect colour, and restored while the count is
    /// below the limit.
    /// </summary>
    Color _limitNormalEffect;
    /// <summary>
    /// Start colour of fxForgeShowCard when ForgeFX is set.
    /// </summary>
    public Color forgeFxColor = new Color(255f / 255f, 132f / 255f, 0, 124f / 255f);
    /// <summary>
    /// Used under RarityUpgradeFX for any card that is not Legendary, and also when there is no
    /// current card.
    /// </summary>
    public Color uniqueFxColor = new Color(131f / 255f, 0, 251f / 255f, 124f / 255f);
    public Color legendaryFxColor = new Color(255f / 255f, 255f / 255f, 255f / 255f, 124f / 255f);

    public UIButtonController blockerButton;
    public UISprite borderSprite;
    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UISprite currencyIco;
    public UILabel priceLabel;
    public UIButtonController fuseButton;
    public UIButtonController evolButton;
    public UIButtonController rarityUpgradeButton;
    public UIButtonController closeButton;
    public UIButtonController okButton;
    public UIButtonController shopButton;
    public UIButtonController buyButton;
    public UIButtonController collectButton;
    public ShareButtonController shareButton;
    public ShareSocialController shareSocialController;
    public UILabel priceShopLabel;
    public UILabel pricePremiumShopLabel;
    public UISprite currencyShopSprite;
    public UISprite foogSprite;
    public UILabel cardCountLabel;
    public UISprite cardCountBorder;

    //Upgrades checkboxes
    public GameObject upgradeContainer;
    public UIImageCheckbox checkboxX1;
    public UIImageCheckbox checkboxX2;
    public UIImageCheckbox checkboxX4;

    public ParticleSystem fxForgeShowCard;
    public ParticleSystem fxDisappear;
    public ParticleSystem fxDiamond;

    public UITweenContainer showTween;
    public UITweenContainer updateTween;
    public UITweenContainer collectTween;
    public UITweenContainer disappearTween;

    /// <summary>
    /// Set by Show, ShowCreep and BuyCard_Done, and cleared by ShowHero. Null makes the shop,
    /// evolve, fuse and rarity-upgrade handlers do nothing.
    /// </summary>
    public Card CurrentCard { get; private set; }

    /// <summary>
    /// Captured by Show and ShowCreep, but not by ShowHero. Hide resumes the game only when this
    /// was Play and the game is now paused.
    /// </summary>
    GameStates _stateBeforeShow;

    /// <summary>
    /// Rest position from Awake. Show, ShowCreep and the end of the collect animation put the panel
    /// back here, because AnimFromSender and the tweens move it.
    /// </summary>
    Vector3 _cardPos;
    /// <summary>
    /// Blocker background colour saved just before the collect or disappear tween plays, and put
    /// back when the tween finishes.
    /// </summary>
    Color _blokerColor;
    Vector3 _foogPos;
    
    /// <summary>
    /// Original params panel position. SetParamPanelVisible moves the panel away and back to this
    /// point instead of deactivating it.
    /// </summary>
    Vector3 _paramsPanelPos;

    /// <summary>
    /// Mirrors the CloseOnBloker bit of the last SetMode call. A blocker click hides the card only
    /// while it is true.
    /// </summary>
    bool _closeOnBlocker;
    bool _showed;
	
	/// <summary>
	/// Maps pad buttons to hint text for the pad helper overlay. SetMode clears and rebuilds it on
	/// every call, visible buttons overwrite entries by key, and RepositionButtons can swap in a
	/// new dictionary.
	/// </summary>
	private Dictionary<ControllerButtons, string> _padHelperConfig = new Dictionary<ControllerButtons, string>();
	
	/// <summary>
	/// Set when SetMode shows the pad helper, so that Hide removes the helper registered under
	/// "InfoCardController" only once.
	/// </summary>
	bool _padHelperShowed;
	
    public bool IsShowed
    {
        get { return _showed; }
    }

    /// <summary>
    /// Blocks further shop clicks while a trade dialog, store purchase or booster take is pending.
    /// Every result callback clears it, including cancel and error paths.
    /// </summary>
    bool _isBusy;
    /// <summary>
    /// Booster being taken after a purchase. TakeBoosterCard_Done swaps it for the buffer card
    /// named by the transaction result, raises TakeBoosterCardDone with it and then clears it.
    /// </summary>
    Card _cardToTake;
		
    /// <summary>
    /// Pad navigation panel. It exists only when a pad was connected in Awake or in a later
    /// SetMode, and every use is guarded by the same pad-count check.
    /// </summary>
    PadPanelController _buttonsPanel;
    ShareSetting _share;

    /// <summary>
    /// The ResultEventArgs tag tells the outcome: "BuyMoney" after confirming the not-enough-money
    /// dialog, "BoughtCard" after a regular shop buy, and "SoldCard" after a sale.
    /// </summary>
    public event EventHandler<ResultEventArgs> EventTraidResult;
    public event EventHandler EventHide;
    public event EventHandler EventCollect;

    public event EventHandler CollectButtonClickEvent;
    public event EventHandler CloseButtonClick;

    /// <summary>
    /// Raised with the card actually added to the profile after a booster bought from the premium
    /// or special shop has been taken.
    /// </summary>
    public event Action<Card> TakeBoosterCardDone;

    /// <summary>
    /// Wires every assigned button to its handler. OK and Close share the close handler, and
    /// shopButton and buyButton share the shop handler, which picks regular, premium or sell by
    /// where the card is listed.
    /// </summary>
    void Awake()
    {
        if (null != cardCountLabel)
        {
            _limitNormalEffect = cardCountLabel.effectColor;
        }

        // Without an inspector reference, the card panel is looked up as a child named "Card".
        // Every later use of cardPanel is null-checked except the ShowAnim fade in SetMode.
        if (null == cardPanel)
        {
            Transform t = transform.FindChild("Card");
            if (null != t)
                cardPanel = t.gameObject;
        }

        if (null != blockerButton)
            blockerButton.Click += HandleBlokerButtonClick;

        if (null != okButton)
            okButton.Click += HandleCloseButtonClick;

        if (null != closeButton)
            closeButton.Click += HandleCloseButtonClick;

        if (null != collectButton)
            collectButton.Click += HandleCollectButtonClick;

        if (null != buyButton)
            buyButton.Click += HandleShopButtonClick;

        if (null != fuseButton)
            fuseButton.Click += HandleFuseButtonClick;

        if (null != evolButton)
            evolButton.Click += HandleEvolButtonClick;

        if (null != rarityUpgradeButton) 
            rarityUpgradeButton.Click += HandleRarityUpgradeButtonClick;

        if (null != shareButton) 
            shareButton.Click += HandleShareButtonClick;
        
        if (null != shopButton)
            shopButton.Click += HandleShopButtonClick;

        if (null != fxForgeShowCard && fxForgeShowCard.isPlaying)
            fxForgeShowCard.Stop();

        // paramsPanel is read here without a null check, so it must be assigned before Awake runs.
        _paramsPanelPos = paramsPanel.transform.localPosition;

        if (null != cardPanel)
            _cardPos = cardPanel.transform.localPosition;

        // The count label and its border start hidden. SetMode enables them only for CardCount
        // modes with a collectable card.
        if (null != cardCountLabel)
            cardCountLabel.enabled = false;

        if (null != cardCountBorder)
            cardCountBorder.enabled = false;

        if (null != fxDiamond)
            fxDiamond.Stop();

        // The pad panel is added here when a pad is connected at start, otherwise by SetMode once
        // a pad appears. Later code guards its use with the same check.
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            _buttonsPanel = gameObject.AddComponent<PadPanelController>();
            _buttonsPanel.KeyForInput = ControllerButtons.BUTA;
            _buttonsPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
            _buttonsPanel.SetAllKeysAndStickNavigation();
        }

        // Starts with the upgrade checkboxes hidden and their pad links cleared, before any card
        // is shown.
        SetUpgrades(null);        
    }
    
    /// <summary>
    /// Requests the card take, and on Done optionally sends the GOT_CARD Open Graph event before
    /// running TakeCard_Done. The share button passes true; the collect button passes false.
    /// </summary>
    void DoCollect(bool postOpenGraph)
    {
        // The lambda captures CurrentCard at run time, not at subscription, so the share event
        // reads whatever card is current when the transaction finishes.
        ProfileManager.Instance.TakeCard(CurrentCard).Done += (ITransaction transactionSender) =>
        {
            if (postOpenGraph)
            {
                _share = null;

                SharingProxy.SendOpenGraphEventForce(FacebookManager.OpenGraphEvents.GOT_CARD, CurrentCard, null, LoginAndFeedEventCallback);
            }

            TakeCard_Done(transactionSender);
        };

        // Raised right after the take is requested, whether or not its Done has fired yet.
        if (null != CollectButtonClickEvent)
            CollectButtonClickEvent(this, EventArgs.Empty);
    }

    public void HandleCollectButtonClick(object sender, EventArgs e)
    {
        DoCollect(false);
    }
    
    /// <summary>
    /// Runs the collect animation after a successful take. On error it returns and leaves the card
    /// and its buttons on screen.
    /// </summary>
    public void TakeCard_Done(ITransaction sender)
    {
        sender.Done -= TakeCard_Done;

        if (null != sender.Error)
        {
            return;
        }

        if (null != fxDiamond && fxDiamond.isPlaying)
            fxDiamond.Stop();

        if (null != collectTween || null != disappearTween)
        {
            // Hides all mode-driven buttons and stops the effects, so nothing can be clicked while
            // the card animates away.
            SetMode(InfoCardModes.ControlMode);

            // Saved here because the tweens may change the blocker background;
            // HandleCollectTweenAllTweensFinished restores it.
            _blokerColor = blockerButton.background.color;
            // A collectable card uses collectTween when it exists, otherwise disappearTween. A
            // non-collectable card uses disappearTween when it exists, otherwise collectTween. The
            // outer check means the chosen tween is never null; for example, isCollect false with
            // no disappearTween picks collectTween.
            if (CurrentCard.Params.CardSL.isCollect ? null != collectTween : null == disappearTween)
            {
                collectTween.Play();
                collectTween.AllTweensFinished += HandleCollectTweenAllTweensFinished;
            }
            else
            {
                fxDisappear.Play();
                disappearTween.Play();
                disappearTween.AllTweensFinished += HandleCollectTweenAllTweensFinished;
            }
        }
        else
        {
            // With neither tween assigned, the card hides at once, and EventCollect follows Hide
            // just as it does after the animation.
            Hide();
            if (null != EventCollect)
                EventCollect(this, EventArgs.Empty);
        }

		// Plays on both success paths, but not after an error return.
		AudioManager.Instance.PlayGUISound("FlashCard");
    }

    void HandleCollectTweenAllTweensFinished(object sender, EventArgs e)
    {
        // The handler is removed from both tweens, since only one of them was subscribed,
        // depending on the card's collect flag and which tweens exist.
        if (null != collectTween)
            collectTween.AllTweensFinished -= HandleCollectTweenAllTweensFinished;
        if (null != disappearTween)
            disappearTween.AllTweensFinished -= HandleCollectTweenAllTweensFinished;
        blockerButton.background.color = _blokerColor;

        // Puts position, scale and widget alpha back to rest, so the next Show does not start from
        // the tween's end state.
        if (null != cardPanel)
        {
            cardPanel.transform.localPosition = _cardPos;
            cardPanel.transform.localScale = Vector3.one;

            UIWidget[] widgets = cardPanel.GetComponentsInChildren<UIWidget>();
            foreach (UIWidget widget in widgets)
            {
                widget.alpha = 1;
            }
        }

        // Clears the particles already emitted as well as stopping emission, so none linger when
        // the card is shown again.
        if (null != fxDisappear)
        {
            if (null != fxDisappear.GetComponent<ParticleSystem>())
                fxDisappear.GetComponent<ParticleSystem>().Clear(true);
            
            fxDisappear.Stop();
        }

        Hide();

        if (null != EventCollect)
            EventCollect(this, EventArgs.Empty);
    }    

    /// <summary>
    /// Raised with the game object as sender and null args before Hide, so listeners still see
    /// IsShowed as true.
    /// </summary>
    void HandleCloseButtonClick(object sender, EventArgs e)
    {
        if (null != CloseButtonClick)
            CloseButtonClick(gameObject, null);
        Hide();
    }

    /// <summary>
    /// Routes by where the card is listed: the regular shop opens a buy dialog, the premium or
    /// special shop starts a store purchase, and anything else opens a sell dialog. _isBusy is set
    /// before each route and cleared by its callback.
    /// </summary>
    public void HandleShopButtonClick(object sender, EventArgs e)
    {
        if (_isBusy)
            return;

        if (null != CurrentCard)
        {
            // The buy dialog gets the buy-confirm callback and the not-enough-money callback; the
            // sell-result slot stays null.
            if (ProfileManager.Instance.Profile.CardInShop(CurrentCard))
            {
                _isBusy = true;
                MessageBoxManager.Instance.ShowTradeDialog(CurrentCard, DialogBuy_ReturnResult, null, DialogNotEnoughtMoney_ReturnResult, null, true);
            }
            else if (ProfileManager.Instance.Profile.CardInPremiumShop(CurrentCard) || ProfileManager.Instance.Profile.CardInSpecialShop(CurrentCard))
            {
                // Outside the editor a real store purchase is made. In the editor, only
                // real-currency boosters are simulated, by putting the card into BufferCollection
                // and calling MoneyBuy_ReturnResult directly; other premium cards do nothing
                // there.
                if (!Application.isEditor)
                {
                    // Without network or sync login, only an error box is shown and _isBusy stays
                    // false, so the player can retry.
                    if (Application.internetReachability == NetworkReachability.NotReachable || !SyncManager.Instance.IsLogin)
                    {
                        MessageBoxManager.Instance.Show(
                            Localization.instance.Get("#CONNECTION_ERROR"),
                            Localization.instance.Get("#APPSTORE_NO_PURCHASE_AVAILABLE"), null,
                            Localization.instance.Get("#OK"), null, null, true);
                        return;
                    }



                    _isBusy = true;

                    // Removing before adding keeps exactly one subscription even after an earlier
                    // purchase never reported back.
                    BillingController.Instance.OnBuyEvent -= MoneyBuy_ReturnResult;
                    BillingController.Instance.OnBuyEvent += MoneyBuy_ReturnResult;

                    BillingController.Instance.PurchaseProductWithID(CurrentCard.Params.ProductID);
                }
                else
                {
                    if (CurrentCard.Params.Category == CardCategories.Booster && CurrentCard.Params.CurrencyInShop == Currency.Real)
                    {
                        _isBusy = true;
                        ProfileManager.Instance.Profile.BufferCollection.Add(CurrentCard.Id, CurrentCard);
                        MoneyBuy_ReturnResult(BillingController.Instance, new BillingController.CardEventArgs(CurrentCard));
                    }
                }

            }
            else //selling card
            {
                // Sell path: only the sell-result callback is given to the trade dialog.
                _isBusy = true;
                MessageBoxManager.Instance.ShowTradeDialog(CurrentCard, null, DialogSell_ReturnResult, null, null, true);
            }
        }
    }

    /// <summary>
    /// Handles the store result. A null card means no card was granted and the popup hides. A
    /// booster is taken into the profile with _isBusy held until TakeBoosterCard_Done. Any other
    /// card is shown again in InfoRewardMode.
    /// </summary>
    private void MoneyBuy_ReturnResult(object sender, BillingController.CardEventArgs e)
    {
        BillingController.Instance.OnBuyEvent -= MoneyBuy_ReturnResult;
        _isBusy = false;

        if (e.Card != null)
        {
            
            // Hide runs right after the take is requested, so the booster result arrives through
            // TakeBoosterCardDone rather than on this popup.
            if (e.Card.Params.Category == CardCategories.Booster)
            {
                _isBusy = true;
                _cardToTake = e.Card;
                ProfileManager.Instance.TakeCard(_cardToTake).Done += TakeBoosterCard_Done;
                Hide();
            }
            else
            {
                // Re-showing replaces CurrentCard with the granted card and runs SetMode for the
                // reward layout.
                Show(e.Card, InfoCardController.InfoCardModes.InfoRewardMode);
            }

        }
        else
        {
            Hide();
        }
    }

    /// <summary>
    /// "ButtonRight" is the confirming button. Confirming hides the card and raises
    /// EventTraidResult tagged "BuyMoney". Any other button only clears _isBusy.
    /// </summary>
    void DialogNotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        if ("ButtonRight" == e.ClikedButton)
        {
            Hide();
            if (null != EventTraidResult)
                EventTraidResult(this, new ResultEventArgs("BuyMoney", CurrentCard));
        }

        _isBusy = false;
    }

    /// <summary>
    /// Clears _isBusy first, so an error still frees the shop button. The result string, when
    /// present, is a key into BufferCollection for the card actually added.
    /// </summary>
    void TakeBoosterCard_Done(ITransaction sender)
    {
        _isBusy = false;
        sender.Done -= TakeBoosterCard_Done;

        if (null != sender.Error)
        {
            return;
        }

        // An empty result keeps the purchased card in _cardToTake, so the event still fires with
        // it.
        string result = (sender.GetResult() as ReturnActionResult).Return;
        if (!string.IsNullOrEmpty(result))
        {
            _cardToTake = ProfileManager.Instance.Profile.BufferCollection[result];
        }

        if (null != _cardToTake)
        {
            if (null != TakeBoosterCardDone)
                TakeBoosterCardDone(_cardToTake);
        }

        _cardToTake = null;
    }

    /// <summary>
    /// Starts the buy transaction only on "ButtonRight". _isBusy stays set until BuyCard_Done; a
    /// cancel clears it here.
    /// </summary>
    void DialogBuy_ReturnResult(object sender, ResultEventArgs e)
    {
        if ("ButtonRight" == e.ClikedButton)
            ProfileManager.Instance.BuyCard(CurrentCard).Done += BuyCard_Done;
        else
            _isBusy = false;
    }

    /// <summary>
    /// After a successful buy, CurrentCard becomes the buffered card named by the result when that
    /// key exists, otherwise it keeps the shop card. Listeners get "BoughtCard" before the popup
    /// hides.
    /// </summary>
    void BuyCard_Done(ITransaction sender)
    {
        _isBusy = false;
        sender.Done -= BuyCard_Done;

        if (null != sender.Error)
        {
            return;
        }

        string result = (sender.GetResult() as ReturnActionResult).Return;
        Card card;
        if (!string.IsNullOrEmpty(result) && ProfileManager.Instance.Profile.BufferCollection.TryGetValue(result, out card))
        {
            CurrentCard = card;
        }

        if (null != EventTraidResult)
            EventTraidResult(this, new ResultEventArgs("BoughtCard", CurrentCard));

        Hide();
    }

    /// <summary>
    /// Mirrors DialogBuy_ReturnResult for selling: the transaction runs only on "ButtonRight".
    /// </summary>
    void DialogSell_ReturnResult(object sender, ResultEventArgs e)
    {
        if ("ButtonRight" == e.ClikedButton)
            ProfileManager.Instance.SellCard(CurrentCard).Done += SellCard_Done;
        else
            _isBusy = false;
    }

    void SellCard_Done(ITransaction sender)
    {
        _isBusy = false;
        sender.Done -= SellCard_Done;

        if (null != sender.Error)
        {
            return;
        }

        // The popup hides before "SoldCard" is raised, and CurrentCard still holds the sold card
        // for listeners.
        Hide();

        if (null != EventTraidResult)
            EventTraidResult(this, new ResultEventArgs("SoldCard", CurrentCard));

		AudioManager.Instance.PlayGUISound("SellSFX");
    }

    /// <summary>
    /// Hides first, so EventHide fires before the forge panel opens for this card. Without a
    /// ForgePanelController the popup just closes.
    /// </summary>
    void HandleEvolButtonClick(object sender, EventArgs e)
    {
        if (null != CurrentCard)
        {
            Hide();
            if (null != ForgePanelController.Instance)
                ForgePanelController.Instance.ShowEvol(CurrentCard);
        }
    }

    void HandleRarityUpgradeButtonClick(object sender, EventArgs e)
    {
        if (null != CurrentCard)
        {
            Hide();

            if (null != ForgePanelController.Instance)
                ForgePanelController.Instance.ShowRarityUpgrade(CurrentCard);
        }
    }

    void HandleShareButtonClick(object sender, EventArgs e)
    {
        DoCollect(true);
    }

    /// <summary>
    /// Callback for the Open Graph send. After a successful send it links the Facebook user to the
    /// profile, but only when the profile has no Facebook id yet.
    /// </summary>
    private void LoginAndFeedEventCallback(bool result)
    {
        AndroidUtils.HideNavigationPanel();

        if (result && String.IsNullOrEmpty(ProfileManager.Instance.Profile.FacebookId))
        {
            ProfileManager.Instance.FacebookConnect(FacebookManager.Instance.UserId);
        }
    }

    void HandleFuseButtonClick(object sender, EventArgs e)
    {
        if (null != CurrentCard)
        {
            Hide();
            if (null != ForgePanelController.Instance && null != CurrentCard)
            {
                ForgePanelController.Instance.ShowFuse(CurrentCard);
            }
        }
    }

    void ForgeDialog_ReturnResult(object sender, ResultEventArgs e)
    {
        if ("ButtonRight" == e.ClikedButton)
        {
            Hide();
            ShopPanelController.Instance.StartShowBoosters();
        }
    }

    /// <summary>
    /// The blocker is the click catcher behind the card; it closes the card only in modes that have
    /// CloseOnBloker.
    /// </summary>
    void HandleBlokerButtonClick(object sender, EventArgs e)
    {
        if (_closeOnBlocker)
            Hide();
    }

    // Use this for initialization
    void Start()
    {
        // hideOnStart defaults to true, so the popup starts inactive and raises EventHide once at
        // startup.
        if (hideOnStart)
            Hide();
    }

    /// <summary>
    /// Fills the card face from card data and then applies the mode. A null card is stored as
    /// CurrentCard and the method returns without changing visibility.
    /// </summary>
    public void Show(Card card, InfoCardModes mode)
    {
		UnityEngine.Debug.LogWarning("111");
        if (null != cardPanel)
        {
            // Resets any offset or scale left by an earlier AnimFromSender or tween before the
            // card is shown again.
            cardPanel.transform.localPosition = _cardPos;
            cardPanel.transform.localScale = Vector3.one;
        }

        CurrentCard = card;

        if (card == null)
            return;

        // The state before showing is kept so that Hide can resume a game paused while the card
        // was open.
        if (GameManager.Exists)
            _stateBeforeShow = GameManager.Instance.currentGameState;

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        if(null!=cardSprite.ownerSprite)
            cardSprite.ownerSprite.enabled = true;

        if (null != creepSprite && null != creepSprite.ownerSprite)
            creepSprite.ownerSprite.enabled = false;

        if (null != creepBgSprite)
            creepBgSprite.enabled = false;

        // Prefers the evolution-specific sprite in lower case when the atlas has it; otherwise it
        // falls back to the base sprite key as given.
        string tmpSpriteKey = card.Params.SpriteKeyWithEvol.ToLower();
        if (cardSprite.isHaveSprite(tmpSpriteKey))
        {
            cardSprite.spriteName = tmpSpriteKey;
        }
        else
        {
            cardSprite.spriteName = card.Params.SpriteKey;
        }
        
        categorySprite.spriteName = card.Params.CategorySpriteKey;
        categorySprite.MakePixelPerfect();

        titleLabel.text = card.Params.Title;
        descriptionLabel.text = card.Params.Description;

        SetRarity(card.Params.Rarity);
        SetEvolLevel(card.EvolLevel);

        // Magic cards show their cooldown next to an hourglass, towers show the prime cost at
        // upgrade level 0, and other categories show an empty price, which also hides the currency
        // icon.
        if (card.Params.Category == CardCategories.Magic)
        {
            SetPriceString(card.Params.CooldownString);
            currencyIco.spriteName = "hourglassVerySmall";
            currencyIco.MakePixelPerfect();
        }
        else if (card.Params.Category == CardCategories.Tower)
        {
            SetPriceString(card.Params.PrimeCostsString(0));
            currencyIco.spriteName = "prime_drop";
            currencyIco.MakePixelPerfect();
        }
        else
        {
            SetPriceString(string.Empty);
        }

        // Fuse progress is written into the level slider and label for every card category.
        levelProgress.sliderValue = card.Params.FuseProgress;
        levelLabel.text = card.Params.FuseProgressString;

        SetParams(card, 0);

        // SetMode runs last because its button and effect rules read CurrentCard and the category
        // set above.
        SetMode(mode);
        _showed = true;
    }

    /// <summary>
    /// Maps the checked box to upgrade index X1 → 0, X2 → 1, X4 → 2, then redraws the tower stats
    /// and description for that level. Unchecks and non-tower cards are ignored.
    /// </summary>
    void UpgradeIsCheckedChanged(object sender, EventArgs e)
    {
        UIImageCheckbox cb = sender as UIImageCheckbox;

        if (cb.isChecked && null != CurrentCard && CurrentCard.Params.Category == CardCategories.Tower)
        {
            int index = 0;
            if (cb == checkboxX2)
                index = 1;
            else if (cb == checkboxX4)
                index = 2;
            SetParams(CurrentCard, index);
            descriptionLabel.text = CurrentCard.Params.Descriptions(index);
        }
    }

    /// <summary>
    /// Same as Show, then animates the card out of the sender's world position and scale and plays
    /// the open sound. sender must not be null.
    /// </summary>
    public void Show(Card card, InfoCardModes mode, Transform sender)
    {
        Show(card, mode);
        AnimFromSender(sender.position, sender.localScale);
        AudioManager.Instance.PlayGUISound("OpenCard");
    }

    public void Show(Card card, InfoCardModes mode, Vector3 pos, Vector3 localScale)
    {
        Show(card, mode);

        AnimFromSender(pos, localScale);
        AudioManager.Instance.PlayGUISound("OpenCard");
    }

    /// <summary>
    /// Makes the card fly from the sender into place over 0.2 s. The world position is converted to
    /// this object's local space, and z stays the panel's own z so depth does not change.
    /// </summary>
    void AnimFromSender(Vector3 sendrePos, Vector3 senderScale)
    {
        if (null != cardPanel)
        {
            Vector3 animFromPositin = transform.InverseTransformPoint(sendrePos);
            animFromPositin.z = cardPanel.transform.localPosition.z;
            iTween.MoveFrom(cardPanel, iTween.Hash("position", animFromPositin, "time", 0.2f, "islocal", true));
            // The start scale is the sender's scale divided by the border's. For example, a
            // 100×140 sender over a 200×280 border starts the panel at 0.5×0.5.
            Vector3 animFromScale = new Vector3(senderScale.x / borderSprite.transform.localScale.x, senderScale.y / borderSprite.transform.localScale.y, 1);
            iTween.ScaleFrom(cardPanel, iTween.Hash("scale", animFromScale, "time", 0.2f, "islocal", true));

            // Fades every widget to 0.1 alpha and lets a TweenColorAlfa on the panel bring them
            // back over the same 0.2 s. The tween is added on first use and restarted with Reset
            // each time.
            UIWidget[] widgets = cardPanel.GetComponentsInChildren<UIWidget>();
            foreach (UIWidget widget in widgets)
            {
                widget.alpha = 0.1f;
            }

            TweenColorAlfa tweenAlpha = cardPanel.GetComponent<TweenColorAlfa>();
            if (tweenAlpha == null)
                tweenAlpha = cardPanel.AddComponent<TweenColorAlfa>();
            tweenAlpha.duration = 0.2f;
            tweenAlpha.from = 10;
            tweenAlpha.to = 100;
            tweenAlpha.includeChildren = true;
            tweenAlpha.Reset();
            tweenAlpha.enabled = true;
        }
    }


    /// <summary>
    /// Applies a mode bit set to buttons, effects, checkboxes and animations for the current card,
    /// rebuilding the pad hints as each visible button is processed. It can be called again on a
    /// shown card to switch layouts.
    /// </summary>
    public void SetMode(InfoCardModes mode)
    {
        _padHelperConfig.Clear();

        // With a pad connected, the navigation panel is created on first need, and default
        // navigate and OK hints are added that visible buttons may overwrite.
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            if (null == _buttonsPanel)
            {
                _buttonsPanel = gameObject.AddComponent<PadPanelController>();
                _buttonsPanel.KeyForInput = ControllerButtons.BUTA;
                _buttonsPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
                _buttonsPanel.SetAllKeysAndStickNavigation();
            }

            _padHelperConfig.Add(ControllerButtons.LEFT, string.Empty);
            _padHelperConfig.Add(ControllerButtons.RIGHT, Localization.instance.Get("#PAD_NAVIGATE"));
            _padHelperConfig.Add(ControllerButtons.BUTA, Localization.instance.Get("OK"));
        }
		
        if (null != foogSprite)
            foogSprite.enabled = (mode & InfoCardModes.Foog) != 0;

        if (null != closeButton)
        {
            closeButton.IsVisible = (mode & InfoCardModes.Close) != 0;

            if (closeButton.IsVisible && null != closeButton.padController)
            {
                // Indexer assignment replaces an existing entry, so a button bound to the same key
                // as a default hint takes over its text instead of throwing as Add would.
                _padHelperConfig[closeButton.padController.Key] = Localization.instance.Get("#GAMEPAD_UIHELPER_CLOSE_WINDOW");
            }
        }

        if (null != blockerButton)
            blockerButton.IsVisible = (mode & InfoCardModes.Bloker) != 0;

        if (null != cardCountLabel)
        {
            // The collection counter appears only with CardCount and a collectable card;
            // UpdateCardCount fills its text and colour.
            if ((mode & InfoCardModes.CardCount) != 0 && null != CurrentCard && CurrentCard.Params.CardSL.isCollect)
            {
                cardCountLabel.enabled = true;
                if (null != cardCountBorder)
                    cardCountBorder.enabled = true;
                UpdateCardCount();
            }
            else
            {
                cardCountLabel.enabled = false;
                if (null != cardCountBorder)
                    cardCountBorder.enabled = false;
            }
        }

        _closeOnBlocker = (mode & InfoCardModes.CloseOnBloker) != 0;

        if (null != collectButton)
        {
            if ((mode & InfoCardModes.Collect) != 0 && null != CurrentCard)
            {
                // For collectable cards, Collect is offered when the UpgradeBooster status bit is
                // set or the collection still has room (space >= 0). Non-collectable cards can
                // always be taken.
                if (CurrentCard.Params.CardSL.isCollect)
                    collectButton.IsVisible = FlagsHelper.CheckBit(CurrentCard.Status, CardStatusFlags.UpgradeBooster) || ProfileManager.Instance.Profile.GetCardCollectionSpace() >= 0;
                else
                    collectButton.IsVisible = true;
            }
            else
            {
                collectButton.IsVisible = false;
            }

            // ArenaCollect forces the collect button visible for any card, overriding the
            // collection-space check above.
            if ((mode & InfoCardModes.ArenaCollect) != 0 && null != CurrentCard)
            {
                collectButton.IsVisible = true;
            }

            // In TV mode the collect, share, fuse, evolve, rarity, shop and buy buttons add no pad
            // hints.
            if (collectButton.IsVisible && null != collectButton.padController && !AndroidUtils.IsTvMode())
                _padHelperConfig[collectButton.padController.Key] = collectButton.Text;
        }

        if (null != shareButton)
        {
            if (TutorialManager.Instance.isShown)
                shareButton.isVisible = false;

            // Share appears only next to a visible collect button, for a collectable card in a
            // Share mode, and not during a tutorial while the profile has no Daily entry.
            if (null != collectButton && collectButton.IsVisible && !(TutorialManager.Instance.isShown && ProfileManager.Instance.Profile.Daily == null))
                shareButton.IsVisible = (mode & InfoCardModes.Share) != 0 && null != CurrentCard && CurrentCard.Params.CardSL.isCollect;
            else
                shareButton.IsVisible = false;
            
            if (shareButton.isVisible)
            {
                shareButton.isEnabled = true;

                // Towers other than Stone_tower share with GetCardEvolveFuse, magic cards with
                // GetCardFuse, and every other card with GetCard.
                if (CurrentCard.Params.Category == CardCategories.Tower && CurrentCard.Key != Cards.Stone_tower)
                    shareButton.ShareKey = ShareKeys.GetCardEvolveFuse;
                else if (CurrentCard.Params.Category == CardCategories.Magic)
                    shareButton.ShareKey = ShareKeys.GetCardFuse;
                else
                    shareButton.ShareKey = ShareKeys.GetCard;
            }

            if (shareButton.IsVisible && null != shareButton.padController && !AndroidUtils.IsTvMode())
                _padHelperConfig[shareButton.padController.Key] = shareButton.Text;
        }

        if (null != fuseButton)
        {
            // Fuse needs the Fuse bit, a fusable card and an opened forge. The evolve and rarity
            // blocks below follow the same pattern with their own flags.
            if ((mode & InfoCardModes.Fuse) != 0 && null != CurrentCard && CurrentCard.Params.CanBeFused)
                fuseButton.IsVisible = ProfileManager.Instance.Profile.ForgeOpened();
            else
                fuseButton.IsVisible = false;

			if (fuseButton.IsVisible && null != fuseButton.padController && !AndroidUtils.IsTvMode())
                _padHelperConfig[fuseButton.padController.Key] = fuseButton.Text;
        }

        if (null != evolButton)
        {
            if ((mode & InfoCardModes.Evol) != 0 && null != CurrentCard && CurrentCard.Params.CanBeEvol)
                evolButton.IsVisible = ProfileManager.Instance.Profile.ForgeOpened();
            else
                evolButton.IsVisible = false;

            if (evolButton.IsVisible && null != evolButton.padController && !AndroidUtils.IsTvMode())
                _padHelperConfig[evolButton.padController.Key] = evolButton.Text;
        }

        if (null != rarityUpgradeButton)
        {
            if ((mode & InfoCardModes.RarityUpgrade) != 0 && null != CurrentCard && CurrentCard.Params.CanBeRarityUpgrade)
                rarityUpgradeButton.IsVisible = ProfileManager.Instance.Profile.RarityUpgradeOpened();
            else
                rarityUpgradeButton.IsVisible = false;

            if (rarityUpgradeButton.IsVisible && null != rarityUpgradeButton.padController && !AndroidUtils.IsTvMode())
                _padHelperConfig[rarityUpgradeButton.padController.Key] = rarityUpgradeButton.Text;
        }

        // ForgeFX wins over RarityUpgradeFX; with neither set, a playing burst is stopped. The
        // colour is set only when the system is not already playing, so a running burst keeps its
        // colour.
        if ((mode & InfoCardModes.ForgeFX) != 0)
        {
            if (null != fxForgeShowCard && !fxForgeShowCard.isPlaying)
            {                 
                fxForgeShowCard.startColor = forgeFxColor;
                fxForgeShowCard.Play();
            }
        }
        else if((mode & InfoCardModes.RarityUpgradeFX) != 0)
        {
            if (null != fxForgeShowCard && !fxForgeShowCard.isPlaying)
            {
                // Legendary cards get legendaryFxColor; every other rarity, or no card at all,
                // gets uniqueFxColor.
                fxForgeShowCard.startColor = CurrentCard == null || CurrentCard.Params.Rarity != CardRarity.Legendary ? uniqueFxColor : legendaryFxColor;
                fxForgeShowCard.Play();
            }
        }
        else if (null != fxForgeShowCard && fxForgeShowCard.isPlaying)
        {
            fxForgeShowCard.Stop();
        }

        // Both shop buttons must be assigned. Nothing shop-related shows unless the mode has Shop,
        // a card is set and the profile's shop is open.
        if (null != shopButton && null != buyButton)
        {
            if ((mode & InfoCardModes.Shop) != 0 && null != CurrentCard && ProfileManager.Instance.Profile.ShopOpened())
            {
                // Regular shop cards that are not video rewards get the in-game Buy button with
                // price and currency. A regular-shop video reward falls through to the checks
                // below.
                if (ProfileManager.Instance.Profile.CardInShop(CurrentCard) && !CurrentCard.Params.ShopSL.isVideoReward)
                {
                    shopButton.IsVisible = true;
                    buyButton.IsVisible = false;
                    shopButton.Text = Localization.instance.Get("#BUY");
                    priceShopLabel.text = CurrentCard.Params.PriceInShop.ToString();
                    SetShopCurrency(CurrentCard.Params.ShopSL.currency, currencyShopSprite);
                }
                else if (ProfileManager.Instance.Profile.CardInPremiumShop(CurrentCard) || ProfileManager.Instance.Profile.CardInSpecialShop(CurrentCard))
                {
                    shopButton.IsVisible = false;
                    SetShopCurrency(Currency.None, currencyShopSprite);

                    // A card whose expiry date has passed in UTC, and which can expire, gets no
                    // store Buy button.
                    bool expire = CurrentCard.Params.ShopSL.canExpire && CurrentCard.Params.ShopSL.expireDate < DateTime.UtcNow;
					// The store button shows the platform's localised price string and needs
					// billing to be available.
					if (BillingController.Instance.IsAbleToMakePurchase && !expire && !CurrentCard.Params.ShopSL.isVideoReward)
					{
						buyButton.label.text = CurrentCard.Params.LocalPriceInPremiumShop;

                        buyButton.IsVisible = true;
						Debug.LogError("true");
					}
                    else
						buyButton.IsVisible = false;
						
                        
                }
                else if (ProfileManager.Instance.Profile.CanSell(CurrentCard))
                {
                    // Cards not on sale but sellable get a Sell button with the silver sell price.
                    shopButton.IsVisible = true;
                    buyButton.IsVisible = false;
                    shopButton.Text = Localization.instance.Get("#SELL");
                    priceShopLabel.text = CurrentCard.Params.SellPriceInShop.ToString();
                    SetShopCurrency(Currency.Silver, currencyShopSprite);
                }
                else
                {
                    shopButton.IsVisible = false;
                    buyButton.IsVisible = false;
                }
            }
            else
            {
                shopButton.IsVisible = false;
                buyButton.IsVisible = false;
            }

            if (shopButton.IsVisible && null != shopButton.padController && !AndroidUtils.IsTvMode())
                _padHelperConfig[shopButton.padController.Key] = shopButton.Text;
            
			if (buyButton.IsVisible && null != buyButton.padController && !AndroidUtils.IsTvMode())
                _padHelperConfig[buyButton.padController.Key] = Localization.instance.Get("#BUY");
        }

        // Visible buttons are gathered in display order from left to right: share, shop, collect,
        // evolve, rarity upgrade, fuse, then OK.
        List<UIButtonController> repositionList = new List<UIButtonController>();

        if (null != shareButton && shareButton.isVisible)
        {
            // In TV mode the share button is deactivated outright and takes no slot in the row.
            if (AndroidUtils.IsTvMode())
            {
                shareButton.gameObject.SetActive(false);
            }
            else
            {
                repositionList.Add(shareButton);
            }
        }
        
        if (null != shopButton && shopButton.isVisible)
            repositionList.Add(shopButton);        
        
        if (null != collectButton && collectButton.isVisible)
            repositionList.Add(collectButton);        
        
        if (null != evolButton && evolButton.isVisible)
            repositionList.Add(evolButton);        
        
        if (null != rarityUpgradeButton && rarityUpgradeButton.isVisible)
            repositionList.Add(rarityUpgradeButton);        
        
        if (null != fuseButton && fuseButton.isVisible)
            repositionList.Add(fuseButton);

        if (null != okButton)
        {
            // OK appears only when the mode has Ok and no other button made the row, so it never
            // sits beside action buttons.
            if ((mode & InfoCardModes.Ok) != 0 && repositionList.Count == 0)
            {
                okButton.IsVisible = true;
                repositionList.Add(okButton);
            }
            else
            {
                okButton.IsVisible = false;
            }

            if (okButton.IsVisible && null != okButton.padController)
                _padHelperConfig[okButton.padController.Key] = okButton.Text;
        }

        RepositionButtons(repositionList);

        // Upgrade checkboxes run after RepositionButtons, so their UP and DOWN hints land in
        // whichever dictionary is current after it.
        if ((mode & InfoCardModes.Upgrades) != 0 && null != CurrentCard)
            SetUpgrades(CurrentCard);
        else
            SetUpgrades(null);

        // ShowAnim takes precedence over ShowUpdate. The widgets are dimmed to 0.1 alpha before
        // showTween plays.
        if ((mode & InfoCardModes.ShowAnim) != 0)
        {
            if (null != showTween)
            {
                UIWidget[] widgets = cardPanel.GetComponentsInChildren<UIWidget>();
                foreach (UIWidget widget in widgets)
                {
                    widget.alpha = 0.1f;
                }
                showTween.Play();
            }
        }
        else if ((mode & InfoCardModes.ShowUpdate) != 0)
        {
            if (null != updateTween)
                updateTween.Play();
        }

        // The diamond effect plays only for the Red_Diamond_buff card and stops for any other
        // card.
        if (null != CurrentCard && CurrentCard.Key == Cards.Red_Diamond_buff)
        {
            if (null != fxDiamond && !fxDiamond.isPlaying)
                fxDiamond.Play();
        }
        else if (null != fxDiamond && fxDiamond.isPlaying)
        {
            fxDiamond.Stop();
        }

        // _buttonsPanel exists whenever a pad is connected, created in Awake or at the start of
        // SetMode. This refreshes its navigation after the buttons were shown or hidden.
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            _buttonsPanel.panel_EventActivated(null, null);
        }
		
		
		// The helper gets the hints built above at Top priority; _padHelperShowed lets Hide remove
		// it later.
		if ((mode & InfoCardModes.PadHelper) != 0)
		{
			MessageBoxManager.Instance.ShowPadHelper("InfoCardController", _padHelperConfig, MessageBoxManager.PadHelpPriorities.Top, true);
			_padHelperShowed = true;
		}
    }

    /// <summary>
    /// Lays the buttons out edge to edge, centred on x = 0, using each background's x scale as its
    /// width, and links their pad clicks into a cyclic navigation loop. An empty list instead
    /// resets the pad hints to a single close hint.
    /// </summary>
    private void RepositionButtons(List<UIButtonController> repositionList)
    {
        List<PadControllerClick> clicks = new List<PadControllerClick>();

        if (repositionList.Count > 0)
        {
            float totalWidth = 0;
            foreach(UIButtonController btn in repositionList)
            {
                totalWidth += btn.background.transform.localScale.x;
                PadControllerClick click = btn.GetComponent<PadControllerClick>();
                if(null != click)
                {
                    // Any button bound to BUTA is unbound, leaving BUTA to _buttonsPanel, whose
                    // KeyForInput is BUTA.
                    if (click.Key == ControllerButtons.BUTA)
                        click.Key = ControllerButtons.NONE;

                    clicks.Add(click);
                }
            }

            if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
            {
                _buttonsPanel.firstElement = PadPanelController.CreateCircleControllerClicks(clicks);
            }

            Vector3 pos;
            UIButtonController button;
            UIButtonController prev = null;

            for (int i = 0; i < repositionList.Count; i++ )
            {
                button = repositionList[i];
                if (null == prev)
                {
                    pos = button.transform.localPosition;
                    // The first button's centre is half its width minus half the total width. For
                    // widths 100 and 200 the total is 300, so it sits at round((100 − 300) / 2) =
                    // −100 and spans −150 to −50.
                    pos.x = Mathf.Round((button.background.transform.localScale.x - totalWidth) / 2);
                    button.transform.localPosition = pos;
                }
                else
                {
                    pos = button.transform.localPosition;
                    Vector3 prevPos = prev.transform.localPosition;
                    // Each next centre is the previous centre plus both half widths: −100 + 50 +
                    // 100 = 50, spanning −50 to 150, so the row is centred.
                    pos.x = Mathf.Round(prevPos.x + prev.background.transform.localScale.x / 2 + button.background.transform.localScale.x / 2);
                    button.transform.localPosition = pos;
                }
                prev = button;
            }
        }

        else if (repositionList.Count == 0)
        {
            // A new dictionary replaces the hints SetMode collected, keeping only BUTB → "Close";
            // SetUpgrades may still add UP and DOWN to it afterwards.
            _padHelperConfig = new Dictionary<ControllerButtons, string>();
            _padHelperConfig.Add(ControllerButtons.BUTB, "Close");
        }
    }

    /// <summary>
    /// Picks the currency icon sprite. Real and PWGold share one icon, None uses a transparent
    /// sprite, and any other value keeps the current sprite, though MakePixelPerfect still runs.
    /// </summary>
    void SetShopCurrency(Currency cur, UISprite iconSprite)
    {
        switch (cur)
        {
            case Currency.None:
                iconSprite.spriteName = "Transparent";
                break;

            case Currency.Gold:
                iconSprite.spriteName = "gold";
                break;

            case Currency.Silver:
                iconSprite.spriteName = "silver";
                break;

            case Currency.Real:
                iconSprite.spriteName = "PW_gold";
                break;

            case Currency.PWGold:
                iconSprite.spriteName = "PW_gold";
                break;

        }

        iconSprite.MakePixelPerfect();
    }

    /// <summary>
    /// Builds a new card from its key with Card.Create and shows it; the card is not taken from the
    /// profile.
    /// </summary>
    public void Show(Cards cardKey, InfoCardModes mode)
    {
        Card card = Card.Create(cardKey);
        Show(card, mode);
    }

    /// <summary>
    /// Sets the border, stat bar and category background sprites to one colour per rarity; None and
    /// any unlisted rarity get gray.
    /// </summary>
    void SetRarity(CardRarity rarity)
    {
        switch (rarity)
        {
            case CardRarity.Rarity:
                borderSprite.spriteName = "base_blue";
                paramsBarSprite.spriteName = "bar_blue";
                bgCategorySprite.spriteName = "icon_tower_blue";
                break;
            case CardRarity.Unique:
                borderSprite.spriteName = "base_purple";
                paramsBarSprite.spriteName = "bar_purple";
                bgCategorySprite.spriteName = "icon_tower_purple";
                break;
            case CardRarity.Legendary:
                borderSprite.spriteName = "base_orange";
                paramsBarSprite.spriteName = "bar_orange";
                bgCategorySprite.spriteName = "icon_tower_orange";
                break;
            default:
                borderSprite.spriteName = "base_gray";
                paramsBarSprite.spriteName = "bar_gray";
                bgCategorySprite.spriteName = "icon_tower_gray";
                break;
        }
    }

    /// <summary>
    /// Level 0 hides the evolution icon, and levels 1 to 3 show green, yellow and red. Values
    /// outside 0 to 3 leave the icon as the previous card set it.
    /// </summary>
    void SetEvolLevel(int evolLevel)
    {

        switch (evolLevel)
        {
            case 0:
                evolIcon.enabled = false;
                break;
            case 1:
                evolIcon.enabled = true;
                evolIcon.spriteName = "icon_evo_green";
                break;
            case 2:
                evolIcon.enabled = true;
                evolIcon.spriteName = "icon_evo_yellow";
                break;
            // At level 3, cards that can upgrade rarity show the rarity-upgrade icon instead of
            // red. This reads CurrentCard, so callers set CurrentCard before calling.
            case 3:
                if (CurrentCard != null && CardParams.IsCardWithUpRarity(CurrentCard.Key))
                {
                    evolIcon.enabled = true;
                    evolIcon.spriteName = "icon_rarity_upgrade";
                }
                else
                {
                    evolIcon.enabled = true;
                    evolIcon.spriteName = "icon_evo_red";
                }
                break;
        }
    }

    /// <summary>
    /// Only cards with shooter data show the params panel. Towers show fire rate, damage and range
    /// for the given upgrade level; magic cards show range, damage and cooldown, which do not
    /// depend on the level.
    /// </summary>
    void SetParams(Card card, int uplevel)
    {
        if (null != card.Params.ShooterSL)
        {
            SetParamPanelVisible(true);

            // Bars and glass overlays are reset because creep cards use them and towers and magic
            // use text only.
            if (null != param1PB)
                param1PB.sliderValue = 0;
            if (null != param1Glass)
                param1Glass.enabled = false;

            if (null != param2Glass)
                param2Glass.enabled = false;

            if (null != param3Glass)
                param3Glass.enabled = false;


            if (null != param3PB)
                param3PB.sliderValue = 0;

            // For shooter cards of any other category the three rows keep the icons and text of
            // the previous card.
            if (card.Params.Category == CardCategories.Tower)
            {
                param1Ico.spriteName = "icon_speed";
                param1Label.text = Localization.instance.Get("#FIRE_RATE");
                param1ValueLabel.text = card.Params.FireRateStrings(uplevel);

                param2Ico.spriteName = "icon_damage";
                param2Label.text = Localization.instance.Get("#DAMAGE");
                param2ValueLabel.text = card.Params.DamageStrings(uplevel);

                param3Ico.spriteName = "icon_radius";
                param3Label.text = Localization.instance.Get("#RANGE");
                param3ValueLabel.text = card.Params.FireRangeStrings(uplevel);
            }
            else if (card.Params.Category == CardCategories.Magic)
            {
                param1Ico.spriteName = "icon_radius";
                param1Label.text = Localization.instance.Get("#RANGE");
                param1ValueLabel.text = card.Params.FireRangeString;

                param2Ico.spriteName = "icon_damage";
                param2Label.text = Localization.instance.Get("#DAMAGE");
                param2ValueLabel.text = card.Params.DamageString;

                param3Ico.spriteName = "icon_magic_cooldown";
                param3Label.text = Localization.instance.Get("#COOLDOWN");
                param3ValueLabel.text = card.Params.CooldownString;
            }

            param1Ico.MakePixelPerfect();
            param2Ico.MakePixelPerfect();
            param3Ico.MakePixelPerfect();
        }
        else
        {
            SetParamPanelVisible(false);
        }
    }

    /// <summary>
    /// Same behaviour as SetPriceString, written with an explicit branch: an empty or null price
    /// clears the label and hides the icon. ShowCreep uses this one.
    /// </summary>
    void SetPrice(string price)
    {
        if (string.IsNullOrEmpty(price))
        {
            priceLabel.text = string.Empty;
            currencyIco.enabled = false;
        }
        else
        {
            priceLabel.text = price;
            currencyIco.enabled = true;
        }
    }

    void SetPriceString(string price)
    {
        priceLabel.text = price;
        currencyIco.enabled = !string.IsNullOrEmpty(price);
    }

    /// <summary>
    /// Shows a hero portrait in the creep slot with localised name and title. It clears
    /// CurrentCard, does not call SetMode or capture the game state, and leaves IsShowed and the
    /// buttons as they were.
    /// </summary>
    public void ShowHero(Hero hero)
    {
        if (null == hero)
            return;

        CurrentCard = null;

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        if (null != cardSprite.ownerSprite)
            cardSprite.ownerSprite.enabled = false;

        if (null != creepSprite && null != creepSprite.ownerSprite)
            creepSprite.ownerSprite.enabled = true;

        if (null != creepBgSprite)
            creepBgSprite.enabled = true;

        creepSprite.spriteName = hero.img;
        creepSprite.ownerSprite.MakePixelPerfect();

        titleLabel.text = Localization.instance.Get(hero.keyName);
        descriptionLabel.text = Localization.instance.Get(hero.title);

        SetRarity(CardRarity.None);
        SetEvolLevel(0);
        SetParamPanelVisible(false);
        SetPriceString(string.Empty);

        levelLabel.text = string.Empty;
        levelProgress.sliderValue = 0;

        // The category icon is scaled to zero to hide it; updateTween is played without a null
        // check, so it must be assigned for heroes.
        categorySprite.transform.localScale = new Vector3(0,0,0);
        updateTween.Play();
        
    }

    /// <summary>
    /// Shows an enemy as a card built from its key. Enum.Parse throws for a name that is not a
    /// Cards member. Unlike Show, IsShowed is not set here.
    /// </summary>
    public void ShowCreep(string enemyKey, InfoCardModes mode)
    {
        UnityEngine.Debug.LogWarning("dasd");
        if (null != cardPanel)
        {
            cardPanel.transform.localPosition = _cardPos;
            cardPanel.transform.localScale = Vector3.one;
        }

        CurrentCard = Card.Create((Cards)Enum.Parse(typeof(Cards), enemyKey));

        if (GameManager.Exists)
            _stateBeforeShow = GameManager.Instance.currentGameState;

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        if (null != cardSprite.ownerSprite)
            cardSprite.ownerSprite.enabled = false;

        if (null != creepSprite.ownerSprite)
            creepSprite.ownerSprite.enabled = true;

        if (null != creepBgSprite)
            creepBgSprite.enabled = true;

        creepSprite.spriteName = CurrentCard.Params.SpriteKey;
        creepSprite.ownerSprite.MakePixelPerfect();

        categorySprite.spriteName = CurrentCard.Params.CategorySpriteKey;
        categorySprite.MakePixelPerfect();

        titleLabel.text = CurrentCard.Params.Title;        
        descriptionLabel.text = CurrentCard.Params.Description;

        SetRarity(CardRarity.None);
        SetEvolLevel(0);

        // Creeps show their cost next to the prime icon; an empty cost string hides the icon
        // through SetPrice.
        currencyIco.spriteName = "prime_drop";
        currencyIco.MakePixelPerfect();
        SetPrice(CurrentCard.Params.CostString);        

        levelLabel.text = string.Empty;
        levelProgress.sliderValue = 0;

        // Params are filled before SetMode, so mode effects see the creep rows already set.
        SetCreepParams();

        SetMode(mode);
    }

    public void ShowCreep(string enemyKey, InfoCardModes mode, Transform sender)
    {
        ShowCreep(enemyKey, mode);
        AnimFromSender(sender.position, sender.localScale);
    }

    /// <summary>
    /// Entity cards show speed and health as bars when their strings parse as numbers, or as raw
    /// text with an empty bar otherwise. Damage is Prime with no decimals, for example 12.6 becomes
    /// "13". Glass overlays are enabled for all three rows.
    /// </summary>
    void SetCreepParams()
    {
        if (null != CurrentCard.Params.EntitySL)
        {
            SetParamPanelVisible(true);
            param1Ico.spriteName = "icon_creep_speed";
            param1Label.text = Localization.instance.Get("#SPEED");
            if (null != param1Glass)
                param1Glass.enabled = true;

            // A speed string "0.75" gives a 0.75 bar and an empty label; "1.5" is clamped to a
            // full bar. Parsing follows the current culture's decimal separator.
            if (null != param1PB)
            {
                float val = 0;
                string paramStr = CurrentCard.Params.SpeedString;
                if(TryParamStringToFloat(paramStr, out val))
                {
                    param1PB.sliderValue = val;
                    param1ValueLabel.text = string.Empty;
                }
                else
                {
                    param1PB.sliderValue = 0;
                    param1ValueLabel.text = paramStr;
                }
            }            
            

            param2Ico.spriteName = "icon_creep_damage";
            param2Label.text = Localization.instance.Get("#DAMAGE");
            param2ValueLabel.text = CurrentCard.Params.Prime.ToString("0");
            if (null != param2Glass)
                param2Glass.enabled = true;

            param3Ico.spriteName = "icon_creep_health";
            param3Label.text = Localization.instance.Get("#HEALTH");
            if (null != param3Glass)
                param3Glass.enabled = true;

            if (null != param3PB)
            {
                float val = 0;
                string paramStr = CurrentCard.Params.HPString;
                if (TryParamStringToFloat(paramStr, out val))
                {
                    param3PB.sliderValue = val;
                    param3ValueLabel.text = string.Empty;
                }
                else
                {
                    param3PB.sliderValue = 0;
                    param3ValueLabel.text = paramStr;
                }
            }

            param1Ico.MakePixelPerfect();
            param2Ico.MakePixelPerfect();
            param3Ico.MakePixelPerfect();
        }
        else
        {
            SetParamPanelVisible(false);
        }
    }

    /// <summary>
    /// Closes the popup: it resumes a game that was in Play before showing and is now paused, stops
    /// both effects, deactivates the object, removes the pad helper and raises EventHide. It is
    /// safe to call again while already hidden.
    /// </summary>
    public void Hide()
    {
        if (GameManager.Exists)
        {
            if (_stateBeforeShow == GameStates.Play && GameManager.Instance.currentGameState == GameStates.Pause)
            {
                GameManager.Instance.SetState(GameStates.Resume, EventArgs.Empty);
            }
        }

        if (null != fxForgeShowCard && fxForgeShowCard.isPlaying)
            fxForgeShowCard.Stop();

        if (null != fxDiamond && fxDiamond.isPlaying)
            fxDiamond.Stop();

        // Deactivating runs before EventHide, so listeners see the popup already inactive.
        if (gameObject.activeSelf)
            gameObject.SetActive(false);
		
		if (_padHelperShowed)
		{
			MessageBoxManager.Instance.HidePadHelper("InfoCardController");
			_padHelperShowed = false;
		}

        if (null != EventHide)
            EventHide(this, EventArgs.Empty);

        _showed = false;
    }

    /// <summary>
    /// Parses with Single.TryParse and clamps to the 0 to 1 slider range: "-2" gives 0 and "3"
    /// gives 1. An unparsable string gives false with result 0.
    /// </summary>
    public bool TryParamStringToFloat(string paramStr, out float result)
    {
        float val = 0;
        if (Single.TryParse(paramStr, out val))
        {
            if (1 < val)
                val = 1;
            else if (0 > val)
                val = 0;

            result = val;
            return true;
        }
        result = 0;
        return false;
    }

    public void SetParamPanelVisible(bool isVisible)
    {
        if (isVisible)
        {
            paramsPanel.transform.localPosition = _paramsPanelPos;
        }
        else
        {
            // Hiding moves the panel far off screen to y = 10000 and keeps its z, so its children
            // stay active.
            paramsPanel.transform.localPosition = new Vector3(0, 10000, _paramsPanelPos.z);
        }
    }

    /// <summary>
    /// Writes "count of limit" through the localised format. For 50 cards with a limit of 50 the
    /// label switches to the error colour.
    /// </summary>
    private void UpdateCardCount()
    {
        int count = ProfileManager.Instance.Profile.CurrentCollection.Count;
        int limit = ProfileManager.Instance.Profile.CardLimit;

        string collectStr = string.Format(Localization.instance.Get("#CARD_COUNT_LABEL"), count, limit);
        // At or over the limit, the label turns the error colour. Only cards without the
        // UpgradeBooster status bit also get the can't-add text.
        if ((count >= limit))
        {
            if (!FlagsHelper.CheckBit(CurrentCard.Status, CardStatusFlags.UpgradeBooster))
            {
                // On screens where Platforms.LessThen768 is set, only a space is appended instead
                // of a new line plus the can't-add text.
                collectStr += !Platforms.LessThen768 ? "\n" + Localization.instance.Get("#U_CANT_ADD_CARD") : " ";
                cardCountLabel.effectColor = limitErrorEffect;
            }
            else
            {
                cardCountLabel.effectColor = limitErrorEffect;
            }            
        }
        else
        {
            cardCountLabel.effectColor = _limitNormalEffect;
        }

        cardCountLabel.text = collectStr;
    }

    /// <summary>
    /// Shows tower upgrade-level checkboxes with prime costs and links them for pad up and down
    /// navigation. Everything depends on checkboxX1 being assigned; when it is, X2 and X4 must be
    /// assigned too.
    /// </summary>
    private void SetUpgrades(Card card)
    {
        if (null == checkboxX1)
            return;

        // Handlers are removed before the reset to X1, so the reset cannot redraw params through
        // UpgradeIsCheckedChanged, and re-adding later cannot double-subscribe.
        checkboxX1.IsCheckedChanged -= UpgradeIsCheckedChanged;
        checkboxX2.IsCheckedChanged -= UpgradeIsCheckedChanged;
        checkboxX4.IsCheckedChanged -= UpgradeIsCheckedChanged;
        checkboxX1.SetState(true);

        // Towers at evolution 2 get X1 and X2; at evolution 3 they also get X4. Any other card
        // hides all three.
        if (null != card && card.Params.Category == CardCategories.Tower && card.EvolLevel >= 2)
        {
            _padHelperConfig.Add(ControllerButtons.UP, "Evolution level");
            _padHelperConfig.Add(ControllerButtons.DOWN, "Evolution level");

            checkboxX1.IsVisible = true;
            checkboxX1.IsCheckedChanged += UpgradeIsCheckedChanged;
            checkboxX1.label.text = card.Params.PrimeCostsString(0);
            if (null != checkboxX1.padController)
                checkboxX1.padController.down = checkboxX2.padController;

            checkboxX2.IsVisible = true;
            checkboxX2.IsCheckedChanged += UpgradeIsCheckedChanged;
            checkboxX2.label.text = card.Params.PrimeCostsString(1);
            if (null != checkboxX2.padController)
                checkboxX2.padController.top = checkboxX1.padController;

            // With three boxes, navigation cycles X1 → X2 → X4 → X1 in the down direction and the
            // reverse in the up direction.
            if (card.EvolLevel == 3)
            {
                checkboxX4.IsVisible = true;
                checkboxX4.IsCheckedChanged += UpgradeIsCheckedChanged;
                checkboxX4.label.text = card.Params.PrimeCostsString(2);
                if (null != checkboxX4.padController)
                {
                    checkboxX4.padController.top = checkboxX2.padController;
                    checkboxX4.padController.down = checkboxX1.padController;
                }

                if (null != checkboxX2.padController)
                    checkboxX2.padController.down = checkboxX4.padController;

                if (null != checkboxX1.padController)
                    checkboxX1.padController.top = checkboxX4.padController;
            }
            else
            {
                // With two boxes, X4 is unlinked and hidden, and X1 and X2 point to each other in
                // both directions.
                if (null != checkboxX4.padController)
                {
                    checkboxX4.padController.top = null;
                    checkboxX4.padController.down = null;
                }

                if (null != checkboxX1.padController)
                    checkboxX1.padController.top = checkboxX2.padController;

                if (null != checkboxX2.padController)
                    checkboxX2.padController.down = checkboxX1.padController;

                checkboxX4.IsVisible = false;
            }
        }
        else
        {
            // Every link is cleared so hidden checkboxes cannot be reached by pad navigation.
            if (null != checkboxX1.padController)
            {
                checkboxX1.padController.top = null;
                checkboxX1.padController.down = null;
            }

            if (null != checkboxX2.padController)
            {
                checkboxX2.padController.top = null;
                checkboxX2.padController.down = null;
            }

            if (null != checkboxX4.padController)
            {
                checkboxX4.padController.top = null;
                checkboxX4.padController.down = null;
            }

            checkboxX1.IsVisible = false;
            checkboxX2.IsVisible = false;
            checkboxX4.IsVisible = false;
        }
    }
}
