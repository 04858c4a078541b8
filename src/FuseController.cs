/*
 * Runs a card-fuse screen: the player picks a main card, then sacrifice cards that can fuse into
 * it, sees a forecast of the new fuse level and its silver price, and confirms to fuse. One shared
 * CardSelector serves both pick buttons, and currentSlotName tells okSelectorClickHandler which
 * pick is being answered. The sacrifice pick fills the slots, _selectedCardsList, numCards and
 * allPower, which the forecast, the split dialog and the animation then read. After confirmation,
 * FuseCard leads to Fuse_Done, then ShowAnimation, then EndAnimationHandler, which shows the
 * result and resets the screen with Clear. Panel activation events subscribe and unsubscribe the
 * selector handlers, and FillCardSlot can preset a main card before activation.
 */
using UnityEngine;
using System;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;
using System.Linq;
using com.fenbenix.td.logic;
using com.fenbenix.td.utils.render;
using com.fenbenix.td.utils;
using System.Collections.Generic;


/// <summary>
/// Must sit on a GameObject that also has a UIPanelController, because Awake subscribes to its
/// events without a null check.
/// </summary>
public class FuseController : MonoBehaviour
{
	public GameObject animPosition;
	public GameObject infoCardPrefab;
	public Transform infoCardPos;
	
	/// <summary>
	/// Info card built in Awake under infoCardPos; it shows the chosen main card in ControlMode.
	/// </summary>
	InfoCardController _infoMainSlot = null;
	/// <summary>
	/// Card being fused into; while null there is no split, no sacrifice pick and no forecast.
	/// </summary>
	Card _mainCard = null;
	
	StatsInfoBarController _infoController = null;
	/// <summary>
	/// Clone of the main card taken just before the fuse request, so the animation and stats bar
	/// can compare pre-fuse values with the result.
	/// </summary>
	Card _sourceCard = null;
	/// <summary>
	/// Looked up in BufferCollection by the id returned from the fuse transaction.
	/// </summary>
	Card _resultCard = null;

	public GameObject mediumCardPrefab;
	
	/// <summary>
	/// Its length sets the number of sacrifice slots; framesList, backsList and _slotList are
	/// index-parallel to it.
	/// </summary>
	public Transform[] slotPosList;
	GameObject[] framesList;
	UISprite[] backsList;

	MediumCardController[] _slotList;
	
	public CardSelector scController;
	
	public UIButtonController changeButton1;
  public UIButtonController changeButton1Big;
	public UIButtonController changeButton2;
	  
	public InfoCardController infoCardController;

	public UILabel forecastLabel;
  public UILabel moneyLabel;
  public TweenPosition forecastBgTP;
  public TweenPosition forecastLabelTP;

  public UIButtonController splitButton;

  public GameObject animPrefab;
  public GameObject statsInfoBarPrefab;
  /// <summary>
  /// Set by the button that opened the selector and cleared after each OK, so the shared OK handler
  /// knows whether it got a main card or sacrifices.
  /// </summary>
  string currentSlotName;
	
	/// <summary>
	/// Sacrifice cards in slot order, strongest FusePower first; it can hold more cards than
	/// numCards counts.
	/// </summary>
	private List<Card> _selectedCardsList = null;

  /// <summary>
  /// Whether silver covered the last forecast price; hideForecastPanel resets it to false.
  /// </summary>
  private bool _enoughSilver;
  private UIPanelController _panel = null;

	void Awake()
	{
    _panel = GetComponent<UIPanelController>();

    _enoughSilver = false;

    // Tweens start disabled so the forecast panel stays parked until showForecastPanel enables and
    // replays them.
    forecastBgTP.enabled = false;
    forecastLabelTP.enabled = false;

		_infoMainSlot = (Instantiate (infoCardPrefab) as GameObject ).GetComponent<InfoCardController>();
		_infoMainSlot.hideOnStart = false;
		_infoMainSlot.transform.parent = infoCardPos;
		_infoMainSlot.transform.localPosition = Vector3.zero;
		_infoMainSlot.transform.localScale = Vector3.one;
		
		_slotList = new MediumCardController[slotPosList.Length];
    _selectedCardsList = new List<Card>( slotPosList.Length );

    backsList = new UISprite[slotPosList.Length];
    framesList = new GameObject[slotPosList.Length];
		
		for (int i = 0; i<slotPosList.Length; i++)
		{
			// Each slot position needs "Background" and "Frame" children; FindChild returns null
			// otherwise and this line throws.
			backsList[i] = slotPosList[i].FindChild("Background").GetComponent<UISprite>();
			framesList[i] = slotPosList[i].FindChild("Frame").gameObject;
			
			_slotList[i] = (Instantiate (mediumCardPrefab) as GameObject ).GetComponent<MediumCardController>();
			_slotList[i].transform.parent = slotPosList[i];
			_slotList[i].transform.localPosition = Vector3.zero;
			_slotList[i].transform.localScale = Vector3.one;
			_slotList[i].Click += HandleSlotClick;
			_slotList[i].InfoClick += HandleSlotInfoClick;
			_slotList[i].checkOnClick = false;
			_slotList[i].LockVisible = false;
		}
		
		changeButton1.Click += HandleChangeButton1Click;
    changeButton1Big.Click += HandleChangeButton1Click;
		changeButton2.Click += HandleChangeButton2Click;
    splitButton.Click += HandleSplitButtonClick;
		
    // Selector events are not wired here but on each activation, so only the visible panel reacts
    // to the shared selector.
    _panel.EventStartDeactivating += HandlePanelEventStartDeactivating;
    _panel.EventDeactivated += HandlePanelEventDeactivated;
    _panel.EventStartActivating += HandlePanelEventActivating;
	}

  /// <summary>
  /// Acts only when a main card exists and change button 2 reads the localized "#CHANGE", which
  /// okSelectorClickHandler sets once sacrifices are placed; the button text serves as the
  /// "sacrifices chosen" flag.
  /// </summary>
  void HandleSplitButtonClick(object sender, EventArgs e)
  {
    if (_mainCard != null && changeButton2.Text == Localization.instance.Get("#CHANGE"))
    {
      if (_enoughSilver)
      {
        // During the tutorial the confirmation is skipped and SplitDialogResult runs as if
        // "ButtonRight" had been pressed.
        if (TutorialManager.Instance.isShown == true)
        {
          SplitDialogResult(this, new ResultEventArgs("ButtonRight"));
        }
        else
        {
          MessageBoxManager.Instance.Show(Localization.instance.Get("#FUSE_SPLIT_TITLE"),
                                          Localization.instance.Get("#FUSE_SPLIT_MESSAGE"),
                                          Localization.instance.Get("#CANCEL"),
                                          null,
                                          Localization.instance.Get("#YES"),
                                          SplitDialogResult, false);
        }
      }
      else
      {
        // Too little silver: a buy-silver button is offered only when the shop is open; otherwise
        // only an OK button appears.
        if (ProfileManager.Instance.Profile.ShopOpened())
        {
          MessageBoxManager.Instance.Show(Localization.instance.Get("#FUSE_SPLIT_TITLE"),
                                          Localization.instance.Get("#FUSE_NOT_ENOUGH_SILVER"),
                                          Localization.instance.Get("#OK"),
                                          null,
                                          Localization.instance.Get("#BUY_SILVER"),
                                          BuySilver, false);
        }
        else
        {
          MessageBoxManager.Instance.Show(Localization.instance.Get("#FUSE_SPLIT_TITLE"),
                                          Localization.instance.Get("#FUSE_NOT_ENOUGH_SILVER"),
                                          null,
                                          Localization.instance.Get("#OK"),
                                          null,
                                          BuySilver, false);
        }
      }
    }
  }
  
  /// <summary>
  /// Opens the selector for sacrifices, capped at 6; candidates are collection cards whose
  /// CanFuseInto accepts the main card, and cards already in slots come preselected.
  /// </summary>
  void HandleChangeButton2Click (object sender, EventArgs e)
	{
    currentSlotName = "ChangeButton2";

		scController.selectedArray.Clear();
		
		Card[] cardsArray = null;
		List<Card> selectedCards = new List<Card>();
    
    string subString = "#FORGE_ERROR2";

    AudioManager.Instance.PlayGUISound("Click_Arrow");

    // Without a main card it returns before the tutorial trigger, so that trigger fires only when
    // a main card exists.
    if (_mainCard == null)
    {
      return;
    }

		cardsArray = ProfileManager.Instance.Profile.CurrentCollection.Values.Where(c => c.Params.CanFuseInto(_mainCard, ProfileManager.Instance.Profile)).ToArray();
		selectedCards.AddRange(_slotList.Where(sl => sl.Card != null).Select(sl => sl.Card));
		
		if(cardsArray.Length > 0)
		{
			scController.enabledTouchMax = true;
			scController.enabledTouchMaxEvol = false;
			scController.enabledTouchMaxFuse = false;
      scController.enabledTouchMaxRarity = false;

      // The selector's buy option appears only when the shop is open and an offer named "Fuse"
      // plus the main card's rarity exists.
      bool isProductMaxAvailable = _mainCard != null && ProfileManager.Instance.Profile.ShopOpened() && ProfileHelper.GetBuyOfferCard("Fuse" + _mainCard.Params.Rarity, ProfileManager.Instance.Profile) != null;

      scController.StartSelector( 6, cardsArray, selectedCards.ToArray (), isProductMaxAvailable);
		}
		

		if(cardsArray != null && cardsArray.Length > 0)
		{
      // Z -300 brings the selector into view; elsewhere y -5000 parks it off screen.
      scController.transform.localPosition = new Vector3(0, 0, -300);
		}
		else
		{
			// With no candidates, an open shop leads to a trade offer and a closed shop to a plain
			// message.
			if (ProfileManager.Instance.Profile.ShopOpened())
			{
				ShowTradeDialog(subString);
			}
			else
			{
        MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"),
				                                Localization.instance.Get(subString),
				                                null,
				                                Localization.instance.Get("#OK"),
				                                null,
				                                DialogButtonHandler,
				                                true);
			}
		}

    TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, currentSlotName);
	}
	
	/// <summary>
	/// Both main-card buttons share this handler; the sender decides which name is recorded. The
	/// selector allows one card, and the current main card is preselected.
	/// </summary>
	void HandleChangeButton1Click (object sender, EventArgs e)
	{
    currentSlotName = ((changeButton1 == sender as UIButtonController) ? "ChangeButton1" : "ChangeButton1Big");

		scController.selectedArray.Clear();
		
		Card[] cardsArray = null;
		List<Card> selectedCards;
		selectedCards = new List<Card>();
    
    string subString = "#FORGE_ERROR2";

    AudioManager.Instance.PlayGUISound("Click_Arrow");

    cardsArray = ProfileManager.Instance.Profile.CurrentCollection.Values.Where(c => c.Params.CanBeFusedIngnoreMaxFuse).ToArray();
		
		if(_mainCard != null)
		{
			selectedCards.Add(_mainCard);	
		}

    // Overwrites the earlier value before any use, so dialogs here show "#FORGE_ERROR3".
    subString = "#FORGE_ERROR3";

		if(cardsArray.Length > 0)
		{
			scController.enabledTouchMax = false;
			scController.enabledTouchMaxEvol = false;
			scController.enabledTouchMaxFuse = true;
      scController.enabledTouchMaxRarity = false;
			
			scController.StartSelector(1, cardsArray, selectedCards.ToArray(), false);
		}
		
		if(cardsArray != null && cardsArray.Length > 0)
		{
      scController.transform.localPosition = new Vector3(0, 0, -300);
		}
		else
		{
			if (ProfileManager.Instance.Profile.ShopOpened())
			{
				ShowTradeDialog(subString);
			}
			else
			{
        MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"),
				                                Localization.instance.Get(subString),
				                                null,
				                                Localization.instance.Get("#OK"),
				                                null,
				                                DialogButtonHandler,
				                                true);
			}
		}

    TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, currentSlotName);
	}

  /// <summary>
  /// Offer name is "Fuse" without a main card, else "Fuse" plus its rarity; with no such offer a
  /// plain message whose handler can open boosters is shown.
  /// </summary>
  void ShowTradeDialog(string subString, bool checkMoney = false)
  {
    string fuseOfferName = _mainCard == null ? "Fuse" : "Fuse" + _mainCard.Params.Rarity.ToString();
		Card buyProduct = ProfileHelper.GetBuyOfferCard(fuseOfferName, ProfileManager.Instance.Profile);
    if (buyProduct != null)
    {
      MessageBoxManager.Instance.ShowTradeDialog( buyProduct,
                                                  TradeDialog_BuyResult,
                                                  null,
                                                  TradeDialog_NotEnougth,
                                                  subString,
                                                  checkMoney);
    }
    else
    {
      MessageBoxManager.Instance.Show(Localization.instance.Get("#FORGESPANEL"),
                                      Localization.instance.Get(subString),
                                      null,
                                      Localization.instance.Get("#OK"),
                                      null, DialogButtonHandler,
                                      true);
    }
  }
	
	/// <summary>
	/// Shows full info for a slot's card, anchored at that slot's border sprite.
	/// </summary>
	void HandleSlotInfoClick (object sender, EventArgs e)
    {
        MediumCardController senderSlot = sender as MediumCardController;
        
        if (infoCardController != null)
        {
            infoCardController.Show (senderSlot.Card, InfoCardController.InfoCardModes.InfoMode, senderSlot.borderSprite.transform);
        }
    }
	
	void HandleSlotClick (object sender, EventArgs e)
    {
		
    }
	
	void Start()
	{	
	}
	
	/// <summary>
	/// pressBuy and pressOK are removed before being added, so repeated activations leave a single
	/// subscription each.
	/// </summary>
	public void HandlePanelEventActivating (object sender, EventArgs e)
	{
    scController.pressBuy -= HandleSelector_ClickBuy;
		scController.pressBuy += HandleSelector_ClickBuy;
		scController.pressOK -= okSelectorClickHandler;
		scController.pressOK += okSelectorClickHandler;
    scController.CancelClick += scController_CancelClick;

    // A card preset by FillCardSlot is consumed here and the screen is kept; without one the
    // screen is reset.
    if (tempCardItem != null)
    {
      tempCardItem = null;
    }
    else
    {
      Clear();
    }
		
		TutorialManager.Instance.OnTrigger (TutorialTrigger.ChangePanel, "FusePanel");

    MessageBoxManager.Instance.ShowPadHelper("FuseController", GamePadHelpController.GetConfigFuse(), MessageBoxManager.PadHelpPriorities.Top, true);
	}

  void scController_CancelClick (object sender, EventArgs e)
  {
    MessageBoxManager.Instance.HidePadHelper("CardSelector");
  }

  /// <summary>
  /// Same offer-name rule as ShowTradeDialog; with no matching offer the click does nothing.
  /// </summary>
  void HandleSelector_ClickBuy(object sender, EventArgs e)
  {
    string fuseOfferName = _mainCard == null ? "Fuse" : "Fuse" + _mainCard.Params.Rarity.ToString();
    Card buyProduct = ProfileHelper.GetBuyOfferCard(fuseOfferName, ProfileManager.Instance.Profile);
    if (buyProduct != null)
    {
      MessageBoxManager.Instance.ShowTradeDialog( buyProduct,
                                                  TradeDialog_BuyResult,
                                                  null,
                                                  TradeDialog_NotEnougth,
                                                  null,
                                                  true);
    }
  }

  /// <summary>
  /// Right button with enough money hides the selector and buys; with too little money the trade
  /// dialog reopens with the money check on.
  /// </summary>
  void TradeDialog_BuyResult(object sender, ResultEventArgs e)
  {
    if (e.ClikedButton == "ButtonRight")
    {
      if (ProfileManager.Instance.Profile.EnoughtMoneyToBuy(e.Content as Card))
      {
        scController.transform.localPosition = new Vector3(0, -5000, -600);
        ProfileManager.Instance.BuyCard(e.Content as Card).Done += BuyCard_Done;
      }
      else
      {
        ShowTradeDialog(null, true);
      }
    }
  }

  /// <summary>
  /// Errors end here silently. A returned id naming a buffer card shows that card as a reward and
  /// stops; otherwise, if the profile has loot, the main card is saved on the forge panel and the
  /// loot mini-game opens with ForgePanel as its back panel.
  /// </summary>
  void BuyCard_Done(ITransaction sender)
  {
    if (sender.Error != null)
    {
      return;
    }

    string returnID = (sender.GetResult() as ReturnActionResult).Return;
    Card buyCardItem = null;
    
    if (!String.IsNullOrEmpty(returnID))
    {
      buyCardItem = ProfileManager.Instance.Profile.BufferCollection[returnID];
    }
    
    if (buyCardItem != null)
    {
      infoCardController.Show(buyCardItem, InfoCardController.InfoCardModes.InfoRewardFXMode);
      return;
    }

    if (ProfileManager.Instance.Profile.Loot != null)
    {
      if (_mainCard != null)
      {
        ForgePanelController.Instance.SaveFuseCard(_mainCard);
      }

      var panel = ForgePanelController.Instance.GetComponent<UIPanelController>();
      var lootPanel = panel.Manager.panels[panel.Manager.GetPanelIndexByName("LootMiniGame")];
      lootPanel.backPanelName = "ForgePanel";
      lootPanel.EventDeactivated += HandleMiniGameEventDeactivated;
      lootPanel.StartSetCurrent();
    }
  }

  /// <summary>
  /// Right button hides the selector and opens the shop's money page.
  /// </summary>
  void TradeDialog_NotEnougth(object sender, ResultEventArgs e)
  {
    if (e.ClikedButton == "ButtonRight")
    {
      scController.transform.localPosition = new Vector3(0, -5000, -600);
      ShopPanelController.Instance.StartShowMoney();
    }
  }

  /// <summary>
  /// Runs once: it detaches itself and clears backPanelName so later exits from the loot panel no
  /// longer return to ForgePanel.
  /// </summary>
  void HandleMiniGameEventDeactivated(object sender, EventArgs e)
  {
    var panelController = sender as UIPanelController;
    panelController.EventDeactivated -= HandleMiniGameEventDeactivated;
    panelController.backPanelName = string.Empty;
  }

	/// <summary>
	/// Hides both pad helpers, detaches the selector handlers and parks the selector off screen as
	/// soon as the panel starts to leave.
	/// </summary>
	public void HandlePanelEventStartDeactivating (object sender, EventArgs e)
	{
    MessageBoxManager.Instance.HidePadHelper("FuseController");
    MessageBoxManager.Instance.HidePadHelper("CardSelector");
		scController.pressOK -= okSelectorClickHandler;
    scController.pressBuy -= HandleSelector_ClickBuy;
    scController.CancelClick -= scController_CancelClick;
    scController.transform.localPosition = new Vector3(0, -5000, -600);

	}
	
	/// <summary>
	/// Repeats the detaching, drops any preset card and resets the screen so the next activation
	/// starts empty.
	/// </summary>
	public void HandlePanelEventDeactivated (object sender, EventArgs e)
	{
    MessageBoxManager.Instance.HidePadHelper("FuseController");
    MessageBoxManager.Instance.HidePadHelper("CardSelector");
		scController.pressOK -= okSelectorClickHandler;
    scController.pressBuy -= HandleSelector_ClickBuy;
		scController.transform.localPosition = new Vector3(0, -5000, -600);
		
		tempCardItem = null;

		Clear();
	}
	
	/// <summary>
	/// Main card handed in by FillCardSlot; HandlePanelEventActivating reads it once and nulls it.
	/// </summary>
	Card tempCardItem = null;
	
	/// <summary>
	/// Empties the slots, sets both buttons to "#ADD", drops the main card, hides the forecast
	/// (which also disables split) and hides change button 2.
	/// </summary>
	public void Clear()
	{
    hideCards();
		changeButton1.Text = Localization.instance.Get("#ADD");
		changeButton2.Text = Localization.instance.Get("#ADD");
		_infoMainSlot.Hide();
		_mainCard = null;
    hideForecastPanel();
		EnableFuseCards(false);
	}
	
	/// <summary>
	/// Only the right button acts, opening the shop's boosters page.
	/// </summary>
	void DialogButtonHandler(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonLeft")
		{
			return;
		}
		
		if (e.ClikedButton == "ButtonRight")
		{
      ShopPanelController.Instance.StartShowBoosters();
		}
	}

  void BuySilver(object sender, ResultEventArgs e)
  {
    if (e.ClikedButton == "ButtonRight")
    {
      ShopPanelController.Instance.StartShowMoney();
    }
  }
	
	/// <summary>
	/// Sum of FusePower over all selected sacrifices, including ones past numCards; it feeds the
	/// forecast level.
	/// </summary>
	float allPower = 0;
	
	/// <summary>
	/// The tutorial trigger fires before the button check, so a cancel also counts as a press.
	/// </summary>
	void SplitDialogResult(object sender, ResultEventArgs e)
	{
    TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "FuseSplitButton");

    if (e.ClikedButton == "ButtonLeft")
		{
			return;
		}

    List<Card> mediumCardArray = new List<Card>();
    // A card is sent for each occupied slot whose index is within _selectedCardsList.
    for (int i = 0; i < _slotList.Length; i++)
    {
      if (_slotList[i].Card != null && i < _selectedCardsList.Count)
      {
        mediumCardArray.Add(_selectedCardsList[i]);
      }
    }
		
		// Cloned before the request so the pre-fuse state survives the profile update.
		_sourceCard = _mainCard.Clone() as Card;
		ProfileManager.Instance.FuseCard(_mainCard, mediumCardArray).Done += Fuse_Done;
    TutorialManager.Instance.PrefabHide();
	}

	/// <summary>
	/// How many leading sacrifices count toward the fuse. Example: five selected and the level
	/// limit reached after the third gives 3; slots four and five are dimmed. Used for the price
	/// and the animation.
	/// </summary>
	int numCards;

	/// <summary>
	/// Detaches first so the handler runs once per transaction; on error the screen stays as it
	/// was.
	/// </summary>
	void Fuse_Done(ITransaction sender)
	{
		sender.Done -= Fuse_Done;
		
		if (sender.Error != null)
		{
			return;
		}

    var resultID = (sender.GetResult() as ReturnActionResult).Return;
		_resultCard = ProfileManager.Instance.Profile.BufferCollection[resultID];
		
		ShowAnimation();
		
		// Slots look empty again but keep their Card references until Clear runs hideCards after
		// the animation.
		for (int i = 0; i<slotPosList.Length; i++)
		{
			_slotList[i].gameObject.SetActive (false);
            framesList[i].SetActive(true);
            backsList[i].enabled = true;
		}

    SharingProxy.SendOpenGraphEvent(FacebookManager.OpenGraphEvents.FUSE_CARD, _resultCard, null, null);
    _infoMainSlot.Hide();
	}
	
	/// <summary>
	/// Reset then forward play restarts both tweens from their start on every showing.
	/// </summary>
	void showForecastPanel()
	{
    forecastBgTP.enabled = true;
    forecastLabelTP.enabled = true;
		
    forecastBgTP.Reset ();
    forecastLabelTP.Reset ();
    forecastBgTP.Play (true);
    forecastLabelTP.Play (true);

    AudioManager.Instance.PlayGUISound("PrognosisNotice");
	}
	
	/// <summary>
	/// Snaps the panel to its parked positions without a tween, and also disables split and shows a
	/// price of 0.
	/// </summary>
	void hideForecastPanel()
	{
    forecastBgTP.transform.localPosition = new Vector3(105, -200f, 0);
    forecastLabelTP.transform.localPosition = new Vector3(107, -200f, -3);

    splitButton.isEnabled = false;
    _enoughSilver = false;
    moneyLabel.text = "0";
	}
	
	/// <summary>
	/// The animation gets the result fuse level, the pre-fuse clone and the first numCards
	/// sacrifices, the same cards the price counted.
	/// </summary>
	public void ShowAnimation()
	{
    GameObject animG = NGUITools.AddChild(animPosition, animPrefab);
    FuseAnimationController anim = animG.GetComponent<FuseAnimationController>();

    anim.SetStartData(_resultCard.FuseLevel, _sourceCard, _selectedCardsList.Take(numCards).ToArray());
    anim.EventEndAnimation += EndAnimationHandler;
	}

  /// <summary>
  /// Only one stats bar exists at a time; the old one is destroyed. It sits at y -150 when
  /// Platforms.LessThen768 is set, else -180.
  /// </summary>
  public void ShowStatsInfoBar(Card startCard, Card resultCard)
  {
    if (_infoController != null)
    {
      _infoController.Destroy();
    }

    GameObject infoG = NGUITools.AddChild(animPosition, statsInfoBarPrefab);
    if (Platforms.LessThen768)
    {
      infoG.transform.localPosition = new Vector3(0, -150, -1181);
    }
    else
    {
      infoG.transform.localPosition = new Vector3(0, -180, -1181);
    }
    _infoController = infoG.GetComponent<StatsInfoBarController>();


    _infoController.ShowDifferenceStats(startCard, resultCard);
  }


	void EndAnimationHandler(object sender, EventArgs e)
	{
		// The copy taken before the fuse is used, so the stats bar gets the pre-fuse
		// card.
		Card temp = _sourceCard;
		if (infoCardController != null)
		{			
			infoCardController.Show(_resultCard, InfoCardController.InfoCardModes.ForgeModeFX);

      ShowStatsInfoBar(temp, _resultCard);

			// Clear runs after the result is shown, so the screen is empty behind the result card.
			Clear();
			
			TutorialManager.Instance.PrefabShow();

			// Remove-then-add keeps one subscription each; both handlers also detach themselves
			// when fired.
			infoCardController.EventCollect -= HandleCollect;
			infoCardController.EventCollect += HandleCollect;

      infoCardController.CollectButtonClickEvent -= CollectButtonClick;
      infoCardController.CollectButtonClickEvent += CollectButtonClick;
		}
	}

  /// <summary>
  /// Hides the stats bar and detaches, so it runs once per shown result.
  /// </summary>
  void CollectButtonClick(object sender, EventArgs e)
  {
    if (_infoController != null)
    {
      _infoController.Hide();
    }

    infoCardController.CollectButtonClickEvent -= CollectButtonClick;
  }
	
	/// <summary>
	/// Detaches itself, so the tutorial trigger fires once per result.
	/// </summary>
	void HandleCollect(object sender, EventArgs e)
	{
		infoCardController.EventCollect -= HandleCollect;

    TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "FuseCollectButton");
	}
	
	/// <summary>
	/// Unlike the loop in Fuse_Done, this also nulls each slot's Card, so later preselection and
	/// split see no cards.
	/// </summary>
	public void hideCards()
	{
		for (int i = 0; i<slotPosList.Length; i++)
		{
			_slotList[i].Card = null;
			
			_slotList[i].gameObject.SetActive (false);
            framesList[i].SetActive(true);
            backsList[i].enabled = true;
		}
	}
	
	/// <summary>
	/// Remembered so the next activation keeps this card instead of clearing the screen.
	/// </summary>
	public void FillCardSlot(Card cardItem)
	{
		tempCardItem = cardItem;

		InnerFillCardSlot(tempCardItem);
	}
	
	/// <summary>
	/// A null card is ignored. A new main card drops any sacrifices and forecast chosen for the old
	/// one and shows change button 2 with "#ADD".
	/// </summary>
	public void InnerFillCardSlot(Card cardItem)
	{
		if (cardItem == null)
		{
			return;
		}
		
		changeButton1.Text = Localization.instance.Get("#CHANGE");
		
		_mainCard = cardItem;
		
		_infoMainSlot.Show(cardItem, InfoCardController.InfoCardModes.ControlMode);
		
		EnableFuseCards(true);
		
		changeButton2.Text = Localization.instance.Get("#ADD");
		
		hideCards();
    hideForecastPanel();
	}

	void okSelectorClickHandler(object sender, EventArgs e)
	{
    MessageBoxManager.Instance.HidePadHelper("CardSelector");

    Card temp = null;
    float maxFuseLevel = 0;
    
    // Sort ascending by FusePower, then reverse, gives strongest first; a main-card pick therefore
    // takes the strongest selected card.
    scController.selectedArray.Sort(delegate (Card x, Card y) { return x.Params.FusePower.CompareTo(y.Params.FusePower); });
    scController.selectedArray.Reverse();

    if (scController.selectedArray.Count > 0)
    {
      if (currentSlotName == "ChangeButton1" || currentSlotName == "ChangeButton1Big")
      {
        InnerFillCardSlot(scController.selectedArray[0]);
      }
      else if (currentSlotName == "ChangeButton2" && _mainCard != null)
      {
        allPower = 0f;
        numCards = scController.selectedArray.Count;

        // Works on a clone so the real main card's FuseLevel is not changed while the forecast is
        // built.
        temp = _mainCard.Clone() as Card;
        maxFuseLevel = temp.FuseLevel;

        _selectedCardsList.Clear();

        for (Int32 i = 0; i < _slotList.Length; i++)
        {
          if (i < scController.selectedArray.Count)
          {
            _slotList[i].gameObject.SetActive(true);
            framesList[i].SetActive(false);
            backsList[i].enabled = false;
			
            _slotList[i].Card = scController.selectedArray[i];
            allPower += _slotList[i].Card.Params.FusePower;
			
            // Each sacrifice adds its FusePower to the clone's FuseLevel in turn.
            temp.FuseLevel = temp.Params.GetLevelByAddFusePower(_slotList[i].Card.Params.FusePower);
            _selectedCardsList.Add(scController.selectedArray[i]);

            // The check on numCards still equal to the count sets numCards only at the first card
            // whose floored level reaches levelLimit. Example: limit 5, reached at index 1, gives
            // numCards 2.
            if (_mainCard != null && Mathf.FloorToInt(temp.FuseLevel) >= _mainCard.Params.RaritySetting.levelLimit && numCards == scController.selectedArray.Count)
            {
              numCards = i + 1;
            }

            ColorUtils.SetAlpha(_slotList[i].GetComponentsInChildren<UIWidget>(), 1f);

            // Cards past the limit stay selected but are drawn at half alpha, with their info
            // button kept fully opaque.
            if (i >= numCards)
            {
              ColorUtils.SetAlpha(_slotList[i].GetComponentsInChildren<UIWidget>(), 0.5f);
              ColorUtils.SetAlpha(_slotList[i].infoButton.GetComponentsInChildren<UIWidget>(), 1f);
            }
          }
          else
          {
            _slotList[i].Card = null;
			
            _slotList[i].gameObject.SetActive(false);
            framesList[i].SetActive(true);
            backsList[i].enabled = true;
          }
        }
        changeButton2.Text = Localization.instance.Get("#CHANGE");
      }
    }

    // The selector is parked off screen whatever was chosen.
    scController.transform.localPosition = new Vector3(0, -5000, -600);
		
		currentSlotName = string.Empty;

    // temp is non-null only after a sacrifice pick with a main card, so a main-card pick never
    // shows the forecast.
    if (_mainCard != null && temp != null && changeButton2.Text == Localization.instance.Get("#CHANGE"))
    {
      showForecastPanel();

      int currentForecastPrice = _mainCard.Params.GetFusePrice(numCards);
      _enoughSilver = ProfileManager.Instance.Profile.Silver >= currentForecastPrice;
      splitButton.isEnabled = true;
      moneyLabel.text = currentForecastPrice.ToString();
      
      // Restores the clone's starting level, then recomputes it from allPower rather than from the
      // per-card steps above.
      temp.FuseLevel = maxFuseLevel;

      temp.FuseLevel = temp.Params.GetForecastFuseLevel(allPower);

      // Whole-level gain times fuseIncreasePercent gives the efficiency shown. Example: 2 levels
      // at 5 percent gives +10%.
      int deltaLevel = temp.Params.FuseLevelInt - _mainCard.Params.FuseLevelInt;
      int differenceCalc = deltaLevel * _mainCard.Params.ForgeParams.fuseIncreasePercent;

      forecastLabel.text = Localization.instance.Get("#FORECAST") + ": \n "
                   + Localization.instance.Get("#LEVEL") + ": [b33c15]" +
        temp.FuseLevel.ToString("0.##") + "[000000]\n "
                   + Localization.instance.Get("#EFFICIENCY") + ": [b33c15]+" + (differenceCalc).ToString("0") + "%[000000]";

      // Stat differences are added only when the efficiency gain is positive.
      if (differenceCalc > 0)
      {
        forecastLabel.text += "\n(" + ForgeHelper.GetDifferenceStatsString(_mainCard, ForgeHelper.GetFuseForecastCard(_mainCard, _selectedCardsList)) + ")";
      }

    }

    TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "FuseInfoBtn");
	}
  
  void SortSelectedCards(ref List<Card> selArray)
  {
    List<Card> temp = new List<Card>();

    temp.Sort(delegate (Card x, Card y) { return x.Params.FusePower.CompareTo(y.Params.FusePower); });
  }

  #region Buttons Enable/Disable
  /// <summary>
  /// Only change button 2's visibility changes, so sacrifices can be picked only while a main card
  /// is set.
  /// </summary>
  void EnableFuseCards(bool enable)
  {
    changeButton2.isVisible = enable;
  }
  #endregion
}
