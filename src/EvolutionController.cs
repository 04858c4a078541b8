/*
 * Drives the evolution screen, where the player picks a base card for slot one and a second card
 * to merge into it, sees a forecast and price, pays silver and watches an animation before the
 * profile performs the evolution. Slot buttons open the shared CardSelector, whose OK event fills
 * a slot in okSelectorClickHandler; currentSlotName records which slot asked. When both slots are
 * set, a forecast card is built, priced and the split button is enabled. Split confirms,
 * ShowAnimation plays, and its end event starts ProfileManager.EvolutionCard, whose result is
 * shown with a stats bar before the slots are cleared. Selector handlers are attached on panel
 * activation and removed on deactivation, and shop or trade dialogs are offered when cards or
 * silver are lacking.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using com.fenbenix.td.model;
using com.fenbenix.td.logic;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

public class EvolutionController : MonoBehaviour
{
	public GameObject animPosition;
	public GameObject infoCardPrefab;
	
	public Transform infoCard1Pos;
	public Transform infoCard2Pos;
	
	public UIButtonController changeButton1;
	public UIButtonController changeButton2;
	
	public UIButtonController changeButtonBig1;
	public UIButtonController changeButtonBig2;
	
	/// <summary>
	/// Card widgets created in Awake under infoCard1Pos and infoCard2Pos; they display whatever
	/// cardSlot1 and cardSlot2 hold.
	/// </summary>
	private InfoCardController _infoCardSlot1;
	private InfoCardController _infoCardSlot2;
	
	public UILabel forecastLabel;
	public UILabel moneyLabel;
	
	public InfoCardController infoCardController;
	
	public CardSelector scController;
	
	public TweenPosition forecastBgTP;
	public TweenPosition forecastLabelTP;
	
	public UIButtonController splitButton;
	
	public GameObject animPrefab;
	
	public GameObject statsInfoBarPrefab;
	
	
	/// <summary>
	/// Name of the change button that opened the selector; okSelectorClickHandler reads it to
	/// choose the slot that receives the selection and resets it to empty afterwards.
	/// </summary>
	private string currentSlotName = string.Empty;
	
	private UIPanelController _panel;
	
	/// <summary>
	/// Base card (slot 1) and merged card (slot 2); the forecast and the split path run only when
	/// both are non-null.
	/// </summary>
	private Card cardSlot1, cardSlot2;
	private StatsInfoBarController _infoController;
	/// <summary>
	/// True once the forecast finds enough profile silver for the price; hideForecastPanel resets
	/// it, so a value never outlives a slot change.
	/// </summary>
	private bool _enoughSilver;
	/// <summary>
	/// Card passed in through FillCardSlot; when set at activation, HandlePanelEventActivating
	/// keeps the prefilled slot instead of clearing it.
	/// </summary>
	private Card tempCardItem;
	
	void Awake ()
	{
		_panel = GetComponent<UIPanelController>();
		// The forecast tweens stay off until showForecastPanel resets and plays them.
		forecastBgTP.enabled = false;
		forecastLabelTP.enabled = false;
		_enoughSilver = false;
		
		
		// Each info card is parented to its anchor at zero offset and unit scale.
		_infoCardSlot1 = ((GameObject)Instantiate(infoCardPrefab)).GetComponent<InfoCardController>();
		_infoCardSlot1.transform.parent = infoCard1Pos;
		_infoCardSlot1.transform.localPosition = Vector3.zero;
		_infoCardSlot1.transform.localScale = Vector3.one;
		_infoCardSlot1.hideOnStart = false;
		
		_infoCardSlot2 = ((GameObject)Instantiate(infoCardPrefab)).GetComponent<InfoCardController>();
		_infoCardSlot2.transform.parent = infoCard2Pos;
		_infoCardSlot2.transform.localPosition = Vector3.zero;
		_infoCardSlot2.transform.localScale = Vector3.one;
		_infoCardSlot2.hideOnStart = false;
		
		// The small and big button of each slot share one handler, which tells them apart by
		// sender.
		changeButton1.Click += HandleChangeButton1Click;
		changeButtonBig1.Click += HandleChangeButton1Click;
		
		changeButton2.Click += HandleChangeButton2Click;
		changeButtonBig2.Click += HandleChangeButton2Click;
		
		// Split stays disabled until both slots are filled and a forecast has been computed.
		splitButton.isEnabled = false;
		splitButton.Click += HandleSplitButtonClick;
		
		// Panel lifecycle events attach and detach the selector handlers and reset the slots.
		_panel.EventStartDeactivating += HandlePanelEventStartDeactivating;
		_panel.EventDeactivated += HandlePanelEventDeactivated;
		_panel.EventStartActivating += HandlePanelEventActivating;
	}
	
	
	/// <summary>
	/// With enough silver it asks for confirmation and SplitDialogResult proceeds on the right
	/// button; otherwise it reports missing silver, with a buy-silver button only while the shop is
	/// open.
	/// </summary>
	private void HandleSplitButtonClick(object sender, EventArgs e)
	{
		if(cardSlot1 == null || cardSlot2 == null) return;
		
		if(_enoughSilver)
		{
			// While a tutorial is shown the confirmation dialog is skipped by calling
			// SplitDialogResult directly as if the right button were pressed.
			if(TutorialManager.Instance.isShown)
			{
				SplitDialogResult(this, new ResultEventArgs("ButtonRight"));
			}
			else
			{
				MessageBoxManager.Instance.Show(
					Localization.instance.Get("#EVOL_SPLIT_TITLE"),
					Localization.instance.Get("#EVOL_SPLIT_MESSAGE"),
					Localization.instance.Get("#CANCEL"),
					null,
					Localization.instance.Get("#YES"),
					SplitDialogResult,
					false);
			}
		}
		else
		{
			if(ProfileManager.Instance.Profile.ShopOpened())
			{
				MessageBoxManager.Instance.Show(
					Localization.instance.Get("#EVOL_SPLIT_TITLE"),
					Localization.instance.Get("#EVOL_NOT_ENOUGH_SILVER"),
					Localization.instance.Get("#OK"),
					null,
					Localization.instance.Get("#BUY_SILVER"),
					BuySilver,
					false);
			}
			else
			{
				MessageBoxManager.Instance.Show(
					Localization.instance.Get("#EVOL_SPLIT_TITLE"),
					Localization.instance.Get("#EVOL_NOT_ENOUGH_SILVER"),
					null,
					Localization.instance.Get("#OK"),
					null,
					BuySilver,
					false);
			}
		}
	}
	
	
	/// <summary>
	/// Opens the selector for slot 1 with every collection card that can evolve ignoring max
	/// evolution, preselecting the current slot-1 card if any; with no candidates it shows an
	/// error, through the trade dialog when the shop is open.
	/// </summary>
	private void HandleChangeButton1Click(object sender, EventArgs e)
	{
		// The name sends the selection to slot 1 in okSelectorClickHandler and is also passed to
		// the tutorial trigger.
		currentSlotName = (changeButton1 == (sender as UIButtonController))?
							"EvolChangeButton1":
							"EvolChangeButton1Big";
		
		Card[] cards = null;
		List<Card> cardsList = new List<Card>();
		
		AudioManager.Instance.PlayGUISound("Click_Arrow");
		
		if(cardSlot1 != null) cardsList.Add(cardSlot1);
		
		cards = ProfileManager.Instance.Profile.CurrentCollection.Values.Where((c)=>c.Params.CanBeEvolIgnoreMaxEvol).ToArray();
		
		scController.enabledTouchMax = false;
		scController.enabledTouchMaxEvol = true;
		scController.enabledTouchMaxFuse = false;
		
		if (cards != null && cards.Length > 0)
		{
			scController.StartSelector(1, cards, cardsList.ToArray(), false);
			// Moves the selector on-screen; the other handlers hide it by parking it at y -5000.
			scController.transform.localPosition = new Vector3(0, 0, -300);
		}
		else
		{
			if(ProfileManager.Instance.Profile.ShopOpened())
			{
				ShowTradeDialog("#FORGE_ERROR4", false);
			}
			else
			{
				MessageBoxManager.Instance.Show(
					Localization.instance.Get("#FORGESPANEL"),
					Localization.instance.Get("#FORGE_ERROR4"),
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
	/// Opens the selector for slot 2. With slot 1 filled, candidates are cards that can evolve into
	/// it; otherwise the slot-1 filter is used.
	/// </summary>
	private void HandleChangeButton2Click(object sender, EventArgs e)
	{
		currentSlotName = (changeButton1 == (sender as UIButtonController))?
							"EvolChangeButton2":
							"EvolChangeButton2Big";
		
		Card[] cards = null;
		List<Card> cardsList = new List<Card>();
		
		AudioManager.Instance.PlayGUISound("Click_Arrow");
		
		if(cardSlot2 != null) cardsList.Add(cardSlot2);
		
		if(cardSlot1 != null)
		{
			cards = ProfileManager.Instance.Profile.CurrentCollection.Values.Where((c)=>c.Params.CanEvolInto(cardSlot1, true)).ToArray();
		}
		else
		{
			cards = ProfileManager.Instance.Profile.CurrentCollection.Values.Where((c)=>c.Params.CanBeEvolIgnoreMaxEvol).ToArray();
		}
		scController.enabledTouchMax = false;
		scController.enabledTouchMaxEvol = true;
		scController.enabledTouchMaxFuse = false;
		if (cards != null && cards.Length > 0)
		{
			// The selector buy button appears only when slot 1 is set, the shop is open and an
			// offer exists in the category "Evol" plus slot 1's rarity, the same category
			// ShowTradeDialog uses.
			bool enableButtonBuy = cardSlot1 != null && ProfileManager.Instance.Profile.ShopOpened() &&
				ProfileHelper.GetBuyOfferCard("Evol" + cardSlot1.Params.Rarity,
					ProfileManager.Instance.Profile) != null;
			
			scController.StartSelector(1, cards, cardsList.ToArray(), enableButtonBuy);
			scController.transform.localPosition = new Vector3(0, 0, -300);
		}
		else
		{
			if(ProfileManager.Instance.Profile.ShopOpened())
			{
				ShowTradeDialog("#FORGE_ERROR", false);
			}
			else
			{
				MessageBoxManager.Instance.Show(
					Localization.instance.Get("#FORGESPANEL"),
					Localization.instance.Get("#FORGE_ERROR"),
					null,
					Localization.instance.Get("#OK"),
					null,
					DialogButtonHandler,
					true);
			}
		}
		
		TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, currentSlotName);
	}
	
	private void Start()
	{
	}
	
	
	/// <summary>
	/// Returns the screen to its empty state: both slots null, labels reset to add, forecast hidden
	/// and the second slot disabled until a first card is chosen.
	/// </summary>
	public void Clear()
	{
		changeButton1.Text = Localization.instance.Get("#ADD");
		changeButton2.Text = Localization.instance.Get("#ADD");
		cardSlot1 = null;
		cardSlot2 = null;
		_infoCardSlot1.Hide();
		_infoCardSlot2.Hide();
		hideForecastPanel();
		EnableSecondCard(false);
	}
	
	/// <summary>
	/// As the panel starts closing, removes the pad helpers and selector handlers and moves the
	/// selector off-screen.
	/// </summary>
	public void HandlePanelEventStartDeactivating(object sender, EventArgs e)
	{
		MessageBoxManager.Instance.HidePadHelper("CardSelector");
		MessageBoxManager.Instance.HidePadHelper("EvolutionController");
		scController.pressBuy -= HandleSelector_ClickBuy;
		scController.pressOK -= okSelectorClickHandler;
		scController.transform.localPosition = new Vector3(0, -5000, -600);
	}
	
	/// <summary>
	/// ForgePanelController also calls this directly with null arguments, so the same cleanup is
	/// repeated here before the pending slot and prefill are forgotten and the slots cleared.
	/// </summary>
	public void HandlePanelEventDeactivated(object sender, EventArgs e)
	{
		MessageBoxManager.Instance.HidePadHelper("CardSelector");
		MessageBoxManager.Instance.HidePadHelper("EvolutionController");
		scController.pressBuy -= HandleSelector_ClickBuy;
		scController.pressOK -= okSelectorClickHandler;
		scController.transform.localPosition = new Vector3(0, -5000, -600);
		
		currentSlotName = string.Empty;
		
		// Dropping tempCardItem before Clear means the next activation clears the slots unless
		// FillCardSlot runs first.
		tempCardItem = null;
		Clear();
	}
	
	/// <summary>
	/// Removing each handler before adding it keeps a single subscription even when activation runs
	/// more than once, as when ForgePanelController invokes it directly.
	/// </summary>
	public void HandlePanelEventActivating(object sender, EventArgs e)
	{
		scController.pressBuy -= HandleSelector_ClickBuy;
		scController.pressBuy += HandleSelector_ClickBuy;
		scController.pressOK -= okSelectorClickHandler;
		scController.pressOK += okSelectorClickHandler;
		scController.CancelClick -= scController_CancelClick;
		scController.CancelClick += scController_CancelClick;
		
		// A card prefilled through FillCardSlot survives this activation only: the marker is
		// consumed, so a later activation clears the slots.
		if (tempCardItem != null)
			tempCardItem = null;
		else
			Clear();
		
		TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "EvolutionPanel");
		MessageBoxManager.Instance.ShowPadHelper("EvolutionController", GamePadHelpController.GetConfigEvolve(), MessageBoxManager.PadHelpPriorities.Top, true);
	}

	private void scController_CancelClick (object sender, EventArgs e)
	{
		MessageBoxManager.Instance.HidePadHelper("CardSelector");
	}
	
	void HandleSelector_ClickBuy (object sender, EventArgs e)
	{
		ShowTradeDialog(null, false);
	}

	/// <summary>
	/// Looks up a shop offer in category "Evol", or "Evol" plus slot 1's rarity when slot 1 is set,
	/// and opens a trade dialog for it; without an offer a plain message built from subString is
	/// shown.
	/// </summary>
	private void ShowTradeDialog(string subString, bool checkMoney)
	{
		string offerCategory = (cardSlot1 == null) ? "Evol" : "Evol" + cardSlot1.Params.Rarity;
		
		Card card = ProfileHelper.GetBuyOfferCard(offerCategory, ProfileManager.Instance.Profile);
		
		if (card != null)
		{
			MessageBoxManager.Instance.ShowTradeDialog(
				card,
				TradeDialog_BuyResult,
				null,
				TradeDialog_NotEnougth,
				subString,
				checkMoney);
		}
		else
		{
			MessageBoxManager.Instance.Show(
				Localization.instance.Get("#FORGESPANEL"),
				Localization.instance.Get(subString),
				null,
				Localization.instance.Get("#OK"),
				null,
				DialogButtonHandler,
				true);
		}
	}
	
	/// <summary>
	/// On the right button, buys the offered card after hiding the selector if the profile can
	/// afford it; otherwise reopens the trade dialog with checkMoney set.
	/// </summary>
	private void TradeDialog_BuyResult(object sender, ResultEventArgs e)
	{
		if(e.ClikedButton == "ButtonRight")
		{
			if(ProfileManager.Instance.Profile.EnoughtMoneyToBuy(e.Content as Card))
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
	/// Failed transactions are ignored. A returned key picks the bought card from the buffer
	/// collection to show as a reward; without one, if the profile has loot, slot 1 is saved on
	/// ForgePanelController and the LootMiniGame panel opens with ForgePanel as its back target.
	/// </summary>
	private void BuyCard_Done (ITransaction sender)
	{
		if (sender.Error != null)
			return;

		string type = (sender.GetResult() as ReturnActionResult).Return;

		Card acardItem = null;

		if (!string.IsNullOrEmpty(type))
		{
			acardItem = ProfileManager.Instance.Profile.BufferCollection[type];
		}
		
		if(acardItem != null)
		{
			infoCardController.Show(acardItem, InfoCardController.InfoCardModes.InfoRewardFXMode);
		}
		else if(ProfileManager.Instance.Profile.Loot != null)
		{
			if(cardSlot1 != null)
			{
				ForgePanelController.Instance.SaveEvolCard(cardSlot1);
			}
			
			UIPanelController miniGamePanel = ForgePanelController.Instance.GetComponent<UIPanelController>();
			UIPanelController childPanel = miniGamePanel.Manager.panels[miniGamePanel.Manager.GetPanelIndexByName("LootMiniGame")];
			childPanel.backPanelName = "ForgePanel";
			
			// HandleMiniGameEventDeactivated clears the back target when the mini-game closes and
			// unsubscribes itself.
			childPanel.EventDeactivated += HandleMiniGameEventDeactivated;
			childPanel.StartSetCurrent();
		}
	}

	private void HandleMiniGameEventDeactivated (object sender, EventArgs e)
	{
		UIPanelController panel = sender as UIPanelController;
		
		panel.EventDeactivated -= HandleMiniGameEventDeactivated;
		
		panel.backPanelName = string.Empty;
	}
	
	/// <summary>
	/// The right button hides the selector and opens the money shop.
	/// </summary>
	private void TradeDialog_NotEnougth(object sender, ResultEventArgs e)
	{
		if(e.ClikedButton == "ButtonRight")
		{
			scController.transform.localPosition = new Vector3(0, -5000, -600);

			ShopPanelController.Instance.StartShowMoney();
		}
	}
	
	private void DialogButtonHandler(object sender, ResultEventArgs e)
	{
		if(e.ClikedButton == "ButtonLeft") 
		{
			return;
		}
	}
	
	private void BuySilver(object sender, ResultEventArgs e)
	{
		if(e.ClikedButton == "ButtonRight") 
		{
			ShopPanelController.Instance.StartShowMoney();
		}
	}
	
	
	/// <summary>
	/// Marks tempCardItem so the next panel activation keeps this card, then fills slot 1.
	/// </summary>
	public void FillCardSlot(Card cardItem)
	{
		tempCardItem = cardItem;
		InnerFillCardSlot(tempCardItem);
	}
	
	/// <summary>
	/// Resetting both tweens before playing forward makes the forecast slide in again for each new
	/// pair.
	/// </summary>
	private void showForecastPanel()
	{
		forecastBgTP.enabled = true;
		forecastLabelTP.enabled = true;
		forecastBgTP.Reset();
		forecastLabelTP.Reset();
		forecastBgTP.Play(true);
		forecastLabelTP.Play(true);
		AudioManager.Instance.PlayGUISound("PrognosisNotice");
	}
	
	private void hideForecastPanel()
	{
		// Snaps the forecast background and label back to fixed local positions, disables split,
		// forgets affordability and shows a zero price.
		forecastBgTP.transform.localPosition = new Vector3(105, -210, 0);
		forecastLabelTP.transform.localPosition = new Vector3(107, -210, -3);
		splitButton.isEnabled = false;
		_enoughSilver = false;
		moneyLabel.text = "0";
	}
	
	
	/// <summary>
	/// Choosing a new base card empties slot 2 and hides the forecast, since the previous partner
	/// and price no longer apply.
	/// </summary>
	public void InnerFillCardSlot(Card cardItem) 
	{
		_infoCardSlot1.Show(cardItem, InfoCardController.InfoCardModes.ControlMode);
		cardSlot1 = cardItem;
		
		changeButton1.Text = Localization.instance.Get("#CHANGE");
		
		changeButton2.Text = Localization.instance.Get("#ADD");
		_infoCardSlot2.Hide();
		cardSlot2 = null;
		
		hideForecastPanel();
		EnableSecondCard(true);
	}
	
	/// <summary>
	/// Spawns the animation under animPosition, hides both slot cards and the tutorial prefab; the
	/// evolution itself starts in EndAnimationHandler once the animation reports its end.
	/// </summary>
	public void ShowAnimation(Card cardItem1, Card cardItem2) 
	{
		GameObject animationGo = (GameObject)NGUITools.AddChild(animPosition, animPrefab);
		EvolvAnimController controller = animationGo.GetComponent<EvolvAnimController>();
		controller.cardItem1 = cardItem1;
		controller.cardItem2 = cardItem2;
		
		controller.EventEndAnimation += EndAnimationHandler;
		
		_infoCardSlot1.gameObject.SetActive(false);
		_infoCardSlot2.gameObject.SetActive(false);
		
		TutorialManager.Instance.PrefabHide();
		AudioManager.Instance.PlayGUISound("EvolutionSFX");
	}

	private void EndAnimationHandler (object sender, EventArgs e)
	{
		// The slots are read only when the animation ends, so they must stay unchanged while it
		// plays.
		ProfileManager.Instance.EvolutionCard(cardSlot1, cardSlot2).
			Done += Evolution_Done;
	}

	private void Evolution_Done (ITransaction sender)
	{
		sender.Done -= Evolution_Done;

		if (sender.Error != null)
			return;

		string key = (sender.GetResult() as ReturnActionResult).Return;
		// The key returned by the transaction indexes the evolved card in the buffer collection.
		Card acardItem = ProfileManager.Instance.Profile.BufferCollection[key];

		infoCardController.Show(acardItem, InfoCardController.InfoCardModes.ForgeModeFX);

		// With a Mirror card in slot 2 the stats are compared against slot 1; otherwise against
		// whichever slot CompareTo ranks higher, taking slot 2 on ties.
		if (cardSlot2.Params.Category == CardCategories.Mirror)
		{
			ShowStatsInfoBar(cardSlot1, acardItem);
		}
		else
		{
			ShowStatsInfoBar(cardSlot1.CompareTo(cardSlot2) <= 0 ? cardSlot2 : cardSlot1, acardItem);
		}

		// Clear has to follow the stats bar, because it nulls both slots.
		Clear();

		TutorialManager.Instance.PrefabShow();

		// Removing before adding keeps one subscription of each collect handler across repeated
		// evolutions.
		infoCardController.EventCollect -= HandleCollect;
		infoCardController.EventCollect += HandleCollect;
		infoCardController.CollectButtonClickEvent -= CollectButtonClick;
		infoCardController.CollectButtonClickEvent += CollectButtonClick;

		SharingProxy.SendOpenGraphEvent(FacebookManager.OpenGraphEvents.EVOLVE_CARD, acardItem, null, null);
	}

	/// <summary>
	/// Replaces any existing stats bar with a new one under animPosition, placed higher when
	/// Platforms.LessThen768 holds, and shows the stat difference between the two cards.
	/// </summary>
	public void ShowStatsInfoBar(Card startCard, Card resultCard)
	{
		if(_infoController != null)
		{
			_infoController.Destroy();
		}

		GameObject go = (GameObject) NGUITools.AddChild(animPosition, statsInfoBarPrefab);
		go.SetActive(true);

		if (Platforms.LessThen768)
		{
			go.transform.localPosition = new Vector3(0, -150, -1181);
		}
		else
		{
			go.transform.localPosition = new Vector3(0, -180, -1181);
		}

		_infoController = go.GetComponent<StatsInfoBarController>();
		_infoController.ShowDifferenceStats(startCard, resultCard);
	}

	/// <summary>
	/// Hides the stats bar and detaches itself; Evolution_Done attaches it again for the next
	/// result.
	/// </summary>
	private void CollectButtonClick (object sender, EventArgs e)
	{
		if(_infoController != null)
		{
			_infoController.Hide();
		}
		infoCardController.CollectButtonClickEvent -= CollectButtonClick;
	}

	private void HandleCollect (object sender, EventArgs e)
	{
		infoCardController.EventCollect -= HandleCollect;
		TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "EvolCollectButton");
	}
	
	
	/// <summary>
	/// The tutorial trigger fires for either button; left cancels, while right starts the animation
	/// if both slots are still filled.
	/// </summary>
	private void SplitDialogResult(object sender, ResultEventArgs e)
	{
		TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "EvolSplitButton");
		
		if(e.ClikedButton == "ButtonLeft") return;
		if(cardSlot1 != null && cardSlot2 != null)
		{
			ShowAnimation(cardSlot1, cardSlot2);
		}
	}
	
	/// <summary>
	/// Puts the first selected card into the slot named by currentSlotName, a new slot-1 card also
	/// emptying slot 2, then hides the selector and, when both slots are filled, computes and shows
	/// the forecast.
	/// </summary>
	private void okSelectorClickHandler(object sender, EventArgs e)
	{
		MessageBoxManager.Instance.HidePadHelper("CardSelector");
		
		if(scController.selectedArray.Count > 0)
		{
			if(currentSlotName == "EvolChangeButton1" | currentSlotName == "EvolChangeButton1Big")
			{
				Card cardItem = scController.selectedArray[0];
				cardSlot1 = cardItem;
				_infoCardSlot1.Show(cardItem, InfoCardController.InfoCardModes.ControlMode);
				changeButton1.Text = Localization.instance.Get("#CHANGE");
				
				cardSlot2 = null;
				changeButton2.Text = Localization.instance.Get("#ADD");
				_infoCardSlot2.Hide();
				
				hideForecastPanel();
				
				EnableSecondCard(true);
			}
			else if(currentSlotName == "EvolChangeButton2Big" | currentSlotName == "EvolChangeButton2")
			{
				Card cardItem = scController.selectedArray[0];
				cardSlot2 = cardItem;
				_infoCardSlot2.Show(cardItem, InfoCardController.InfoCardModes.ControlMode);
				changeButton2.Text = Localization.instance.Get("#CHANGE");
			}
		}
		scController.transform.localPosition = new Vector3(0, -5000, -600);
		currentSlotName = string.Empty;
		
		if (cardSlot1 != null && cardSlot2 != null)
		{
			showForecastPanel();

			// A Mirror partner is forecast as a fresh copy of the slot-1 card at fuse and
			// evolution level 1.
			Card card2forecast;
			
			if(cardSlot2.Params.Category == CardCategories.Mirror)
			{
				card2forecast = Card.Create(cardSlot1.Key);
				card2forecast.FuseLevel = 1;
				card2forecast.EvolLevel = 1;
			}
			else
			{
				card2forecast = cardSlot2;
			}

			Card cardTemp = Card.Create(cardSlot1.Key);
			cardTemp.FuseLevel = 1;
			// Evolution levels add and are clamped to 1..3: levels 1 and 1 give 2, while 2 and 2
			// give 4, clamped to 3.
			cardTemp.EvolLevel = Mathf.Clamp(cardSlot1.EvolLevel + card2forecast.EvolLevel, 1, 3);
			
			// Only a merge of two level-2 cards gets the twoOnTwoEvolution bonus from the forge
			// params.
			if(cardSlot1.EvolLevel == 2 && card2forecast.EvolLevel == 2)
			{
				cardTemp.EvolBonus = cardTemp.Params.ForgeParams.twoOnTwoEvolution;
			}


			// The price is taken from the forecast card, so it follows the resulting level and
			// bonus rather than either input card.
			int price = cardTemp.Params.GetEvolPrice();
			
			splitButton.isEnabled = true;
			_enoughSilver = ProfileManager.Instance.Profile.Silver >= price;
			
			moneyLabel.text = price.ToString();
			
			// The efficiency percent is the level-2 increase setting plus the evolution bonus,
			// truncated to an int; the bracketed hex codes are NGUI color tags.
			var evolForecastIncrease = (int)(cardTemp.Params.ForgeParams.GetSettingsByEvolLevel(2).increasePercent + cardTemp.EvolBonus);
			forecastLabel.text = Localization.instance.Get("#FORECAST") + ": \n" + Localization.instance.Get("#EVOLUTION_LABEL") + ": [b33c15]" + cardTemp.EvolLevel.ToString() + "[000000]\n" +	Localization.instance.Get("#EFFICIENCY") + ": [b33c15]+" + evolForecastIncrease.ToString("0") + "%[000000]";
			if (evolForecastIncrease > 0)
			{
				// The stat difference is shown from the higher-ranked card of the pair towards its
				// forecast result.
				if(cardSlot1.CompareTo(card2forecast) > 0)
				{
					forecastLabel.text = forecastLabel.text + "\n(" + ForgeHelper.GetDifferenceStatsString(cardSlot1, ForgeHelper.GetEvolForecastCard(cardSlot1, card2forecast)) + ")";
				}
				else
				{
					forecastLabel.text = forecastLabel.text + "\n(" + ForgeHelper.GetDifferenceStatsString(card2forecast, ForgeHelper.GetEvolForecastCard(card2forecast, cardSlot1)) + ")";
				}
			}
			
		}
		
		TutorialManager.Instance.OnTrigger(TutorialTrigger.PressButton, "EvolInfoBtn");
	}
	
	/// <summary>
	/// Shows or hides the small second-slot button and enables or disables the big one.
	/// </summary>
	private void EnableSecondCard(bool enable)
	{
		changeButton2.isVisible = changeButtonBig2.isEnabled = enable;
	}
}
