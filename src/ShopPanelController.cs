/*
 * Runs the shop screen. It fills three card lists (boosters, premium currency, and special or
 * context offers) from the player profile, handles clicks on those cards, and sends each purchase
 * down one path: a rewarded video, a platform billing purchase, a test validation in the editor,
 * or an in-game trade dialog. Those paths meet in MoneyBuy_ReturnResult, BuyCard_Done and
 * TakeCard_Done, which end in AfterBuyCard; it refreshes the affected list and then shows the
 * reward or opens the loot mini-game. _isBusy blocks new card clicks while a purchase or profile
 * transaction is pending, and _selectedController keeps the clicked card until a result handler
 * clears it. _showPanelName holds the tab to open once the shop finishes activating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using UnityEngine;
using com.fenbenix.td.gui;
using Object = UnityEngine.Object;
using Logger = com.fenbenix.td.utils.Logger;

/// <summary>
/// A scene singleton. Awake publishes it through Instance and OnDestroy clears it, so callers must
/// check for null after the shop object is destroyed.
/// </summary>
public class ShopPanelController : MonoBehaviour
{
	/// <summary>
	/// Subscribes to the panel, list and tab events in Awake, so they are in place before any panel
	/// event can fire.
	/// </summary>
	private void Awake()
	{
		ShopPanelController.Instance = this;
		this._panel = base.GetComponent<UIPanelController>();
		this._panel.EventStartActivating += this.Handle_panelEventStartActivating;
		this._panel.EventActivated += this.Handle_panelEventActivated;
		this._panel.EventDeactivated += this.Handle_panelEventDeactivated;
		this._panel.EventStartDeactivating += this.Handle_panelEventStartDeactivating;
		this._panel.EventStart += this.Handle_panelEventStart;
		this.boosters.UpdatingItem += this.HandleBoostersUpdatingItem;
		this.money.UpdatingItem += this.HandleMoneyUpdatingItem;
		this.special.UpdatingItem += this.HandleSpecialUpdatingItem;
		// The tab activation hooks for gamepads are wired only if a pad is connected when Awake
		// runs; a pad plugged in later does not get them.
		if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
		{
			if (this.boostersPanelController != null)
			{
				this.boostersPanelController.EventActivated += this.boostersPanelActivated;
			}
			if (this.moneyPanelController != null)
			{
				this.moneyPanelController.EventActivated += this.moneyPanelController_EventActivated;
			}
			if (this.specialPanelController != null)
			{
				this.specialPanelController.EventActivated += this.specialPanelController_EventActivated;
			}
		}
	}

	/// <summary>
	/// Removes the pad helper that Handle_panelEventActivated registered under the same key.
	/// </summary>
	private void Handle_panelEventStartDeactivating(object sender, EventArgs e)
	{
		MessageBoxManager.Instance.HidePadHelper("ShopPanelController");
	}

	private void moneyPanelController_EventActivated(object sender, EventArgs e)
	{
		// Passes the tab's activation on to the money grid's pad panel with null arguments, then
		// turns on auto scrolling; the booster tab handler below leaves auto scroll as it is.
		this._moneyPanel.panel_EventActivated(null, null);
		this._moneyPanel.use_auto_scroll = true;
	}

	private void boostersPanelActivated(object sender, EventArgs e)
	{
		this._boosterPanel.panel_EventActivated(null, null);
	}

	private void specialPanelController_EventActivated(object sender, EventArgs e)
	{
		this._specialPanel.panel_EventActivated(null, null);
		this._specialPanel.use_auto_scroll = true;
	}

	/// <summary>
	/// Runs after every Awake, so the list grids exist. Any grid without a PadPanelController
	/// leaves its field null and gets no gamepad setup. Hovering selects an item, and the A button
	/// acts on it.
	/// </summary>
	private void Start()
	{
		this._boosterPanel = this.boosters.grid.GetComponent<PadPanelController>();
		if (this._boosterPanel != null)
		{
			this._boosterPanel.ForceCheck = false;
			this._boosterPanel.ItemSelectedEvent += new PadPanelController.ItemSelected(this.boosterItemSelect);
			this._boosterPanel.KeyForInput = ControllerButtons.BUTA;
			this._boosterPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
		}
		this._moneyPanel = this.money.grid.GetComponent<PadPanelController>();
		if (this._moneyPanel != null)
		{
			this._moneyPanel.ForceCheck = false;
			this._moneyPanel.ItemSelectedEvent += new PadPanelController.ItemSelected(this.MoneyItemSelected);
			this._moneyPanel.KeyForInput = ControllerButtons.BUTA;
			this._moneyPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
		}
		this._specialPanel = this.special.grid.GetComponent<PadPanelController>();
		if (this._specialPanel != null)
		{
			this._specialPanel.ForceCheck = false;
			// The special grid shares boosterItemSelect with the booster grid; only the money grid
			// uses MoneyItemSelected.
			this._specialPanel.ItemSelectedEvent += new PadPanelController.ItemSelected(this.boosterItemSelect);
			this._specialPanel.KeyForInput = ControllerButtons.BUTA;
			this._specialPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
		}
	}

	/// <summary>
	/// Highlights the newly selected money card with its border and moves the Y-button click
	/// component from the previous card's info button to this card's, so the Y binding follows the
	/// selection.
	/// </summary>
	private void MoneyItemSelected(object sender, AnimationOrTween.Trigger e)
	{
		if (sender != null)
		{
			MediumCardController cardController = (sender as GameObject).GetComponent<MediumCardController>();
			if (cardController != null)
			{
				if (this._prevCard != null)
				{
					Object.Destroy(this._prevCard.infoButton.GetComponent<PadControllerClick>());
					this._prevCard.SetBorder(false);
				}
				cardController.SetBorder(true);
				cardController.infoButton.gameObject.AddComponent<PadControllerClick>().Key = ControllerButtons.BUTY;
				this._prev = cardController.GetComponent<PadControllerClick>();
				this._prevCard = cardController;
				return;
			}
			// When the selected object is not a card, the last stored click component becomes the
			// booster panel's first element.
			if (this._prev != null)
			{
				this._boosterPanel.firstElement = this._prev;
			}
		}
	}

	/// <summary>
	/// Works like MoneyItemSelected, but marks the selection by sending the trigger name to the buy
	/// buttons instead of drawing a border.
	/// </summary>
	private void boosterItemSelect(object sender, AnimationOrTween.Trigger e)
	{
		if (sender != null)
		{
			MediumCardController cardController = (sender as GameObject).GetComponent<MediumCardController>();
			if (cardController != null)
			{
				if (this._prevCard != null)
				{
					Object.Destroy(this._prevCard.infoButton.GetComponent<PadControllerClick>());
					// e.ToString() gives the enum name, for example "OnHover" as set in Start, so
					// the message calls that method with false on the old buy button and true on
					// the new one. DontRequireReceiver means a button without that method is
					// skipped.
					this._prevCard.buyButton.SendMessage(e.ToString(), false, SendMessageOptions.DontRequireReceiver);
				}
				cardController.buyButton.SendMessage(e.ToString(), true, SendMessageOptions.DontRequireReceiver);
				// During a tutorial the Y binding is not added, so the info button cannot be
				// opened from the pad.
				if (!TutorialManager.Instance.isShown)
				{
					cardController.infoButton.gameObject.AddComponent<PadControllerClick>().Key = ControllerButtons.BUTY;
				}
				this._prev = cardController.GetComponent<PadControllerClick>();
				this._prevCard = cardController;
				return;
			}
			if (this._prev != null)
			{
				this._boosterPanel.firstElement = this._prev;
			}
		}
	}

	/// <summary>
	/// If the shop is not current, the tab name is stored and the shop starts activating;
	/// Handle_panelEventStartActivating then switches to that tab. Otherwise the tab switches at
	/// once and the name is cleared.
	/// </summary>
	public void StartShowMoney()
	{
		if (!this._panel.Manager.canChangePanel)
		{
			return;
		}
		this._showPanelName = "Money";
		if (!this._panel.IsCurrent)
		{
			this._panel.StartSetCurrent();
			return;
		}
		if (this.shopTabControl.panelManager.CurrentPanel == null || this.shopTabControl.panelManager.CurrentPanel.name != this._showPanelName)
		{
			this.shopTabControl.panelManager.StartSetCurrentPanel(this._showPanelName);
		}
		this._showPanelName = string.Empty;
	}

	/// <summary>
	/// Same flow as StartShowMoney, for the Boosters tab.
	/// </summary>
	public void StartShowBoosters()
	{
		if (!this._panel.Manager.canChangePanel)
		{
			return;
		}
		this._showPanelName = "Boosters";
		if (!this._panel.IsCurrent)
		{
			this._panel.StartSetCurrent();
			return;
		}
		if (this.shopTabControl.panelManager.CurrentPanel == null || this.shopTabControl.panelManager.CurrentPanel.name != this._showPanelName)
		{
			this.shopTabControl.panelManager.StartSetCurrentPanel(this._showPanelName);
		}
		this._showPanelName = string.Empty;
	}

	/// <summary>
	/// Drops the info card subscriptions made in Handle_panelEventStartActivating, so info card
	/// results are handled only while the shop is active.
	/// </summary>
	private void Handle_panelEventDeactivated(object sender, EventArgs e)
	{
		this.infoCardController.EventTraidResult -= this.HandleInfoCardControllerEventTraidResult;
		this.infoCardController.EventHide -= this.HandleInfoCardControllerEventHide;
		this.infoCardController.TakeBoosterCardDone -= this.AfterBuyCard;
	}

	/// <summary>
	/// Shared by all three lists. The IsNew block runs once per created item; the rest runs every
	/// time an item is bound to new content.
	/// </summary>
	private void HandleCardsUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
	{
		MediumCardController cardController = e.Item.GetComponent<MediumCardController>();
		if (e.IsNew)
		{
			cardController.Click += this.HandleCardClick;
			cardController.InfoClick += this.HandleCardInfoClick;
			cardController.checkOnClick = true;
			DragDirect dragDirect = cardController.gameObject.GetComponent<DragDirect>();
			// Removing before adding keeps a single DragCard subscription even if the same item is
			// reported as new again.
			dragDirect.DragCompleted -= this.DragCard;
			dragDirect.DragCompleted += this.DragCard;
			Object.Destroy(e.Item.GetComponent<UIPanel>());
		}
		Card cardAsset = e.Content as Card;
		cardController.Card = cardAsset;
		cardController.SetPrice(true);
		cardController.IsChecked = false;
		cardController.IsShopCard = true;
		// The lock shows when the required level is above the player's. Example: required 5 with
		// level 3 gives 5 > 3, so the lock is visible.
		cardController.LockVisible = (cardAsset.Params.ShopSL.requiredMinLevel > (long)ProfileManager.Instance.Profile.Level);
		if (!string.IsNullOrEmpty(cardAsset.Params.ShopSL.hotText))
		{
			cardController.SpecialOfferVisible = true;
			return;
		}
		// Personal-shop cards get the UpgradeBooster status bit set and show as special offers;
		// cards with hotText show as offers without that bit.
		if (ProfileManager.Instance.Profile.PersonalShop.ContainsKey(cardAsset.Id))
		{
			cardAsset.Status = FlagsHelper.SetBit(cardAsset.Status, CardStatusFlags.UpgradeBooster);
			cardController.SpecialOfferVisible = true;
			return;
		}
		cardController.SpecialOfferVisible = false;
	}

	/// <summary>
	/// Opens the info card in shop mode, anchored to the clicked card's border sprite.
	/// </summary>
	private void HandleCardInfoClick(object sender, EventArgs e)
	{
		if (this.infoCardController != null)
		{
			this.infoCardController.Show((sender as MediumCardController).Card, InfoCardController.InfoCardModes.ShopMode, (sender as MediumCardController).borderSprite.transform);
		}
	}

	/// <summary>
	/// Opens an external payment page in the browser, and only when the dialog's right button was
	/// pressed.
	/// </summary>
	private void AddRealClickHandler(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{
			Application.OpenURL("http://account.shop.example/payment/");
		}
	}

	/// <summary>
	/// Sends a card click to the context offer panel, the real-money or video path, or the trade
	/// dialog.
	/// </summary>
	private void HandleCardClick(object sender, EventArgs e)
	{
		// Clicks are ignored while a purchase or transaction is pending.
		if (this._isBusy)
		{
			return;
		}
		this._selectedController = (sender as MediumCardController);
		// Context offers skip every purchase path. The offer key is stored on the profile as a
		// string for the ContextOfferPanel to read.
		if (ContextOffersHelper.IsContextOffer(this._selectedController.Card.Key))
		{
			ProfileManager.Instance.Profile.CurrentOffer = this._selectedController.Card.Key.ToString();
			this._panel.Manager.StartSetCurrentPanel("ContextOfferPanel");
			return;
		}
		// Any tab other than Boosters takes the real-money or video path, except the Large_chest
		// card. Booster cards and Large_chest go to the trade dialog.
		if (this.shopTabControl.panelManager.CurrentPanel.gameObject.name != "Boosters" && this._selectedController.Card.Key != Cards.Large_chest)
		{
			// Paid purchases need a login, but video rewards do not. Both need network access,
			// which is checked next.
			if (!SyncManager.Instance.IsLogin && !this._selectedController.Card.Params.ShopSL.isVideoReward)
			{
				MessageBoxManager.Instance.Show(Localization.instance.Get("#CONNECTION_ERROR"), Localization.instance.Get("#APPSTORE_NO_PURCHASE_AVAILABLE"), null, Localization.instance.Get("#OK"), null, null, true);
				this._selectedController.IsChecked = false;
				this._selectedController = null;
				return;
			}
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				MessageBoxManager.Instance.Show(Localization.instance.Get("#CONNECTION_ERROR"), Localization.instance.Get("#APPSTORE_NO_PURCHASE_AVAILABLE"), null, Localization.instance.Get("#OK"), null, null, true);
				this._selectedController.IsChecked = false;
				this._selectedController = null;
				return;
			}
			if (this._selectedController.Card.Params.ShopSL.isVideoReward)				
			{
				// While the card's cooldown is running, the click returns without a message and
				// without setting _isBusy.
				if (ProfileManager.Instance.Profile.HasVideoRewardCD(this._selectedController.Card.Key))
				{
					return;
				}
				// Copied into locals so the callback, which may run much later, uses the values
				// from the time of the click.
				int videoRewardCD = this._selectedController.Card.Params.ShopSL.videoRewardCD;
				string videoPlacement = this._selectedController.Card.Params.ShopSL.videoPlacement;
				MonetizationManager.Instance.SupersonicManager.ShowRewardedVideo(
					videoPlacement,
					false,
					null,
					delegate (bool result) 
					{
						if (result)
						{
							// The card enters BufferCollection before the result handler runs, so
							// AfterBuyCard finds it there and shows the reward.
							ProfileManager.Instance.Profile.BufferCollection.Add(this._selectedController.Card.Id, this._selectedController.Card);
							if (videoRewardCD > 0)
							{
								// The cooldown is stored as an absolute local time. Example:
								// videoRewardCD 30 stores now + 30 minutes; a value of 0 or less
								// stores no cooldown.
								ProfileManager.Instance.Profile.SetVideoRewardCD(this._selectedController.Card.Key, DateTime.Now.AddMinutes((double)videoRewardCD));
								ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.VideoRewardsCDs);
							}
							// A watched video is then handled exactly like a completed billing
							// purchase.
							MoneyBuy_ReturnResult(BillingController.Instance, new BillingController.CardEventArgs(this._selectedController.Card));
						}
						else
						{
							MessageBoxManager.Instance.Show(Localization.instance.Get("#CONNECTION_ERROR"), Localization.instance.Get("#FAILED_TO_VIDEO_REWARD"), null, Localization.instance.Get("#OK"), null, null, true);
						}
					});
			}
			else if (!Application.isEditor)
			{
				this._isBusy = true;
				// Removing before adding keeps one subscription. MoneyBuy_ReturnResult also
				// unsubscribes itself when the result arrives.
				BillingController.Instance.OnBuyEvent -= this.MoneyBuy_ReturnResult;
				BillingController.Instance.OnBuyEvent += this.MoneyBuy_ReturnResult;
				BillingController.Instance.PurchaseProductWithID(this._selectedController.Card.Params.ProductID);
			}
			else
			{
				this._isBusy = true;
				// In the editor, server validation runs with a fake receipt. The GUID suffix makes
				// each test receipt unique.
				ProfileManager.Instance.ValidatePurchase(this._selectedController.Card.Params.ProductID, "TestReceipt" + Guid.NewGuid()).Done += this.TestValidatePurchase_Done;
				// Real-currency boosters are also granted locally at once, so the editor can run
				// the take-card path without the billing step.
				if (this._selectedController.Card.Params.Category == CardCategories.Booster && this._selectedController.Card.Params.CurrencyInShop == Currency.Real)
				{
					ProfileManager.Instance.Profile.BufferCollection.Add(this._selectedController.Card.Id, this._selectedController.Card);
					this.MoneyBuy_ReturnResult(BillingController.Instance, new BillingController.CardEventArgs(this._selectedController.Card));
				}
			}
		}
		else
		{
			// The trade dialog reports back through two callbacks: one for a purchase or cancel,
			// one for when the player lacks the currency.
			this._isBusy = true;
			MessageBoxManager.Instance.ShowTradeDialog(this._selectedController.Card, new EventHandler<ResultEventArgs>(this.DialogBuy_ReturnResult), null, new EventHandler<ResultEventArgs>(this.DialogNotEnoughtMoney_ReturnResult), null, true);
		}
	}

	/// <summary>
	/// A "wait" result retries the same product and receipt after half a second and leaves _isBusy
	/// set. An error or any other result clears it.
	/// </summary>
	private void TestValidatePurchase_Done(ITransaction sender)
	{
		if (sender.Error != null)
		{
			this._isBusy = false;
			Logger.LogWarning("TestValidatePurchase Error: " + sender.Error);
			return;
		}
		ReturnActionResult returnActionResult = sender.GetResult() as ReturnActionResult;
		if (returnActionResult != null && returnActionResult.Return == "wait")
		{
			Logger.LogInfo("TestValidatePurchase result: " + returnActionResult);
			base.StartCoroutine(this.TestValidatePurchaseWithDelay((sender.Action as ValidatePurchase).productID, (sender.Action as ValidatePurchase).param));
			return;
		}
		this._isBusy = false;
		Logger.LogInfo("TestValidatePurchase result: " + returnActionResult);
	}

	/// <summary>
	/// Delays the retry by 0.5 s without blocking the frame; the retry reports to
	/// TestValidatePurchase_Done again.
	/// </summary>
	private IEnumerator TestValidatePurchaseWithDelay(string productID, string receipt)
	{
		yield return new WaitForSeconds(0.5f);
		ProfileManager.Instance.ValidatePurchase(productID, receipt).Done += this.TestValidatePurchase_Done;
		yield break;
	}

	/// <summary>
	/// Handles both billing results and video rewards. Boosters go on to a TakeCard transaction
	/// with _isBusy set again; other cards show the reward info card straight away.
	/// </summary>
	private void MoneyBuy_ReturnResult(object sender, BillingController.CardEventArgs e)
	{
		this._isBusy = false;
		BillingController.Instance.OnBuyEvent -= this.MoneyBuy_ReturnResult;
		if (e.Card != null)
		{
			if (e.Card.Params.Category == CardCategories.Booster)
			{
				this._cardToTake = e.Card;
				this._isBusy = true;
				ProfileManager.Instance.TakeCard(e.Card).Done += this.TakeCard_Done;
			}
			else if (this._selectedController != null)
			{
				this.infoCardController.Show(e.Card, InfoCardController.InfoCardModes.InfoRewardFXMode, this._selectedController.borderSprite.transform);
			}
			else
			{
				this.infoCardController.Show(e.Card, InfoCardController.InfoCardModes.InfoRewardFXMode);
			}
		}
		// The selection is cleared here even while TakeCard is still pending, so AfterBuyCard
		// later shows the booster reward without an anchor transform.
		if (this._selectedController != null)
		{
			this._selectedController.IsChecked = false;
			this._selectedController = null;
		}
	}

	/// <summary>
	/// Unsubscribes itself from the finished transaction. On error, nothing is shown.
	/// </summary>
	private void TakeCard_Done(ITransaction sender)
	{
		this._isBusy = false;
		sender.Done -= this.TakeCard_Done;
		if (sender.Error != null)
		{
			return;
		}
		// A non-empty result is a BufferCollection key whose card replaces the one that was
		// requested; an empty result keeps the original card.
		string @return = (sender.GetResult() as ReturnActionResult).Return;
		if (!string.IsNullOrEmpty(@return))
		{
			this._cardToTake = ProfileManager.Instance.Profile.BufferCollection[@return];
		}
		this.AfterBuyCard(this._cardToTake);
		this._cardToTake = null;
	}

	/// <summary>
	/// "ButtonRight" starts a server purchase. "BoughtCard" means the purchase already finished
	/// elsewhere, so only the post-purchase steps run.
	/// </summary>
	private void DialogBuy_ReturnResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight" || e.ClikedButton == "BoughtCard")
		{
			AudioManager.Instance.PlayGUISound("BuySFX");
			Card card = e.Content as Card;
			TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, "ShopPanel");
			if (e.ClikedButton == "ButtonRight")
			{
				this._cardToBuy = card;
				ProfileManager.Instance.BuyCard(card).Done += this.BuyCard_Done;
				// Returning here keeps _isBusy true until BuyCard_Done clears it.
				return;
			}
			else
			{
				// AfterBuyCard is put off to the end of the frame by the coroutine below.
				base.StartCoroutine(this.DelayAfterBuyCard(card));
			}
		}
		else if (this._selectedController != null)
		{
			this._selectedController.IsChecked = false;
			this._selectedController = null;
		}
		// Reached after "BoughtCard" and after a cancel, both of which end the busy state here.
		this._isBusy = false;
	}

	private IEnumerator DelayAfterBuyCard(Card card)
	{
		yield return new WaitForEndOfFrame();
		this.AfterBuyCard(card);
		yield break;
	}

	/// <summary>
	/// For the "ButtonRight" path, the tutorial SelectCard trigger fires twice: once in
	/// DialogBuy_ReturnResult and again here on success.
	/// </summary>
	private void BuyCard_Done(ITransaction sender)
	{
		this._isBusy = false;
		if (sender.Error != null)
		{
			return;
		}
		TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, "ShopPanel");
		string @return = (sender.GetResult() as ReturnActionResult).Return;
		if (!string.IsNullOrEmpty(@return))
		{
			this._cardToBuy = ProfileManager.Instance.Profile.BufferCollection[@return];
		}
		this.AfterBuyCard(this._cardToBuy);
		this._cardToBuy = null;
	}

	/// <summary>
	/// The category decides which list to refresh: item categories refresh boosters, Gold and
	/// Silver refresh money, and any other category refreshes nothing. The special list is never
	/// refreshed here.
	/// </summary>
	private void AfterBuyCard(Card card)
	{
		switch (card.Params.Category)
		{
		case CardCategories.Tower:
		case CardCategories.Enchant:
		case CardCategories.Magic:
		case CardCategories.Chest:
		case CardCategories.Booster:
		case CardCategories.Mirror:
		case CardCategories.RarityUpgrade:
			this.UpdateList(true, false, false);
			break;
		case CardCategories.Gold:
		case CardCategories.Silver:
			this.UpdateList(false, true, false);
			break;
		}
		// A card waiting in BufferCollection is shown as a reward. If there is none but the
		// profile holds loot, the loot mini-game opens instead, with the shop as its back panel.
		if (ProfileManager.Instance.Profile.BufferCollection.ContainsKey(card.Id))
		{
			if (this._selectedController != null)
			{
				this.infoCardController.Show(card, InfoCardController.InfoCardModes.InfoRewardFXMode, this._selectedController.borderSprite.transform);
			}
			else
			{
				this.infoCardController.Show(card, InfoCardController.InfoCardModes.InfoRewardFXMode);
			}
		}
		else if (ProfileManager.Instance.Profile.Loot != null)
		{
			UIPanelController uipanelController = this._panel.Manager.panels[this._panel.Manager.GetPanelIndexByName("LootMiniGame")];
			uipanelController.backPanelName = "ShopPanel";
			// The handler undoes the backPanelName override and removes itself once the mini-game
			// closes.
			uipanelController.EventDeactivated += this.HandleMiniGameEventDeactivated;
			uipanelController.StartSetCurrent();
		}
		if (this._selectedController != null)
		{
			this._selectedController.IsChecked = false;
			this._selectedController = null;
		}
	}

	/// <summary>
	/// Looks up the mini-game panel by name again instead of using the sender.
	/// </summary>
	private void HandleMiniGameEventDeactivated(object sender, EventArgs e)
	{
		UIPanelController uipanelController = this._panel.Manager.panels[this._panel.Manager.GetPanelIndexByName("LootMiniGame")];
		uipanelController.EventDeactivated -= this.HandleMiniGameEventDeactivated;
		uipanelController.backPanelName = string.Empty;
	}

	/// <summary>
	/// Either button name that asks for currency switches the shop to the Money tab. Any other
	/// answer just releases the busy state and the selection.
	/// </summary>
	private void DialogNotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
	{
		this._isBusy = false;
		if (e.ClikedButton == "ButtonRight" || e.ClikedButton == "BuyMoney")
		{
			this.shopTabControl.panelManager.StartSetCurrentPanel("Money");
		}
		if (this._selectedController != null)
		{
			this._selectedController.IsChecked = false;
			this._selectedController = null;
		}
	}

	/// <summary>
	/// The three list callbacks all forward to HandleCardsUpdatingItem.
	/// </summary>
	private void HandleSpecialUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
	{
		this.HandleCardsUpdatingItem(sender, e);
	}

	private void HandleMoneyUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
	{
		this.HandleCardsUpdatingItem(sender, e);
	}

	private void HandleBoostersUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
	{
		this.HandleCardsUpdatingItem(sender, e);
	}

	/// <summary>
	/// Fills all three lists the first time the panel starts.
	/// </summary>
	private void Handle_panelEventStart(object sender, EventArgs e)
	{
		this.UpdateList(true, true, true);
	}

	/// <summary>
	/// Each flag refreshes one list. When updateSpecial is set, specialTabVisible is recomputed,
	/// and Handle_panelEventStartActivating reads it.
	/// </summary>
	private void UpdateList(bool updateBoosters, bool updateMoney, bool updateSpecial)
	{
		if (updateSpecial)
		{
			Profile profile = ProfileManager.Instance.Profile;
			// Special cards count only when the profile's special-showed check passes; context
			// offers count on their own.
			bool hasSpecialCards = profile.IsSpecialShowed() && profile.GetSpecialShopCards().Length>0;
			bool hasContextOffers = profile.ContextShop.Values.Count>0;
			Debug.LogWarning($"Special: {hasSpecialCards}");
			if (hasSpecialCards || hasContextOffers)
			{
				// Picks the combined, special-only or context-only array, depending on which of
				// the two sources has cards.
				Card[] cards = new Card[] { };
				if (hasSpecialCards)
				{
					if (hasContextOffers)
					{
						cards = profile.GetSpecialAndContextShopCards();
					}
					else
					{
						cards = profile.GetSpecialShopCards();
					}
				}
				else if (hasContextOffers)
				{
					cards = profile.GetContextShopCards();
				}
				specialRepositioner.Reposition(false);
				this.special.UpdateItems<Card>(cards);
				this.special.GetComponent<ListSlide>().UpdateSlide();
				this.special.grid.Reposition();
			}
			else
			{
				specialRepositioner.Reposition(true);
			}
			specialTabVisible = hasSpecialCards || hasContextOffers;
		}
		if (updateBoosters)
		{
			this.boosters.UpdateItems<Card>(ProfileManager.Instance.Profile.GetShopCards());
			this.boosters.GetComponent<ListSlide>().UpdateSlide();
		}
		if (updateMoney)
		{
			// The buff key is the buff card's name joined with the login type.
			bool diamondBuffActive = ProfileManager.Instance.Profile.IsActiveBuff(Cards.Red_Diamond_buff.ToString() + ProfileManager.LoginType);
			Vector3 localPosition = this.money.grid.transform.localPosition;
			bool layoutChanged = false;
			// An active buff gives one money card per line at y -135; otherwise there are two per
			// line at y 105. The position is reset and the grid repositioned only when maxPerLine
			// changes, so repeated refreshes keep the current layout.
			if (diamondBuffActive)
			{
				if (this.money.grid.maxPerLine != 1)
				{
					this.money.grid.maxPerLine = 1;
					localPosition.y = -135f;
					layoutChanged = true;
				}
			}
			else if (this.money.grid.maxPerLine != 2)
			{
				this.money.grid.maxPerLine = 2;
				localPosition.y = 105f;
				layoutChanged = true;
			}
			if (layoutChanged)
			{
				this.money.grid.transform.localPosition = localPosition;
				this.money.grid.Reposition();
			}
			this.money.UpdateItems<Card>(ProfileManager.Instance.Profile.GetPremiumShopCards(diamondBuffActive));
			this.money.GetComponent<ListSlide>().UpdateSlide();
		}
	}

	/// <summary>
	/// Runs once the shop is fully shown: it fires the tutorial trigger, records the panel visit,
	/// clears the new-shop flag, reports the open to analytics and shows the pad helper.
	/// </summary>
	private void Handle_panelEventActivated(object sender, EventArgs e)
	{
		TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "ShopPanel");
		ProfileManager.Instance.PanelEnter(this._panel.gameObject.name);
		ProfileManager.Instance.Profile.SetFlag(FlagProperties.NewShop, false);
		GoogleAnaliticsBinding.ReportShopWasOpened();
		MessageBoxManager.Instance.ShowPadHelper("ShopPanelController", GamePadHelpController.GetConfigStore(), MessageBoxManager.PadHelpPriorities.Top, true);
	}

	private void Handle_panelEventStartActivating(object sender, EventArgs e)
	{
		// Lists are refreshed first so specialTabVisible is up to date before the target tab is
		// chosen.
		this.UpdateList(true, true, true);
		// If the Special tab is current or requested but has no cards, Boosters is opened instead.
		if (this.shopTabControl.panelManager.CurrentPanel == this.specialPanelController || this._showPanelName == "Special")
		{
			if (!specialTabVisible)
			{
				this._showPanelName = "Boosters";
			}
		}
		// During a tutorial the shop always opens on Boosters.
		if (TutorialManager.Instance.isShown)
		{
			this._showPanelName = "Boosters";
		}
		// _showPanelName starts as "Special", so the first activation lands on that tab when it
		// has cards; after use it is cleared, and later activations keep the current tab.
		if (!string.IsNullOrEmpty(this._showPanelName))
		{
			if (this.shopTabControl.panelManager.CurrentPanel == null || this.shopTabControl.panelManager.CurrentPanel.name != this._showPanelName)
			{
				this.shopTabControl.panelManager.StartSetCurrentPanel(this._showPanelName);
			}
			this._showPanelName = string.Empty;
		}
		HintManager.Instance.ShowUnlockScreen(UnlockScreen.Shop);
		// Removing before adding keeps one subscription each time the shop activates;
		// Handle_panelEventDeactivated removes them again.
		this.infoCardController.EventTraidResult -= this.HandleInfoCardControllerEventTraidResult;
		this.infoCardController.EventTraidResult += this.HandleInfoCardControllerEventTraidResult;
		this.infoCardController.EventHide -= this.HandleInfoCardControllerEventHide;
		this.infoCardController.EventHide += this.HandleInfoCardControllerEventHide;
		this.infoCardController.TakeBoosterCardDone -= this.AfterBuyCard;
		this.infoCardController.TakeBoosterCardDone += this.AfterBuyCard;
	}

	/// <summary>
	/// Sends the info card's trade results to the dialog handlers; any other button name is
	/// ignored.
	/// </summary>
	private void HandleInfoCardControllerEventTraidResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "BuyMoney")
		{
			this.DialogNotEnoughtMoney_ReturnResult(sender, e);
			return;
		}
		if (e.ClikedButton == "BoughtCard")
		{
			this.DialogBuy_ReturnResult(sender, e);
		}
	}

	/// <summary>
	/// Closing the info card releases the card that was clicked.
	/// </summary>
	private void HandleInfoCardControllerEventHide(object sender, EventArgs e)
	{
		if (this._selectedController != null)
		{
			this._selectedController.IsChecked = false;
			this._selectedController = null;
		}
	}

	/// <summary>
	/// A swipe on a card scrolls its list by 10 units on x: LEFT gives +10, RIGHT gives -10, and
	/// any other direction gives zero. Booster cards scroll the boosters list, Gold and Silver
	/// scroll the money list, and other categories do nothing.
	/// </summary>
	private void DragCard(object sender, EventArgs ar)
	{
		DragDirect dragDirect = (DragDirect)sender;
		Card card = dragDirect.GetComponent<MediumCardController>().Card;
		switch (card.Params.Category)
		{
		case CardCategories.Tower:
		case CardCategories.Enchant:
		case CardCategories.Magic:
		case CardCategories.Mirror:
		case CardCategories.RarityUpgrade:
			break;
		case CardCategories.Booster:
		{
			Vector2 slide = new Vector2(0f, 0f);
			if (dragDirect.KEY_DIRECT.Equals("LEFT"))
			{
				slide = new Vector2(10f, 0f);
			}
			else if (dragDirect.KEY_DIRECT.Equals("RIGHT"))
			{
				slide = new Vector2(-10f, 0f);
			}
			this.boosters.GetComponent<ListSlide>().Drag(slide);
			return;
		}
		default:
			if (card.Params.Category == CardCategories.Gold || card.Params.Category == CardCategories.Silver)
			{
				Vector2 slide = new Vector2(0f, 0f);
				if (dragDirect.KEY_DIRECT.Equals("LEFT"))
				{
					slide = new Vector2(10f, 0f);
				}
				else if (dragDirect.KEY_DIRECT.Equals("RIGHT"))
				{
					slide = new Vector2(-10f, 0f);
				}
				this.money.GetComponent<ListSlide>().Drag(slide);
			}
			break;
		}
	}

	private void OnDestroy()
	{
		ShopPanelController.Instance = null;
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static ShopPanelController Instance { get; private set; }

	/// <summary>
	/// Its panel manager switches between the tabs named "Money", "Boosters" and "Special".
	/// </summary>
	public UITabControl shopTabControl;

	public UIListHelper boosters;

	public UIListHelper money;

	public UIListHelper special;

	private UIPanelController _panel;

	public InfoCardController infoCardController;

	/// <summary>
	/// The card clicked for the current purchase; result handlers uncheck it and set it to null.
	/// </summary>
	private MediumCardController _selectedController;

	/// <summary>
	/// Used by BuyCard_Done when the server result does not name a replacement card.
	/// </summary>
	private Card _cardToBuy;

	/// <summary>
	/// Used by TakeCard_Done when the server result does not name a replacement card.
	/// </summary>
	private Card _cardToTake;

	public UIPanelController boostersPanelController;

	public UIPanelController moneyPanelController;

	public UIPanelController specialPanelController;

	public UIRepositioner specialRepositioner;

	private PadPanelController _boosterPanel;

	private PadPanelController _moneyPanel;

	private PadPanelController _specialPanel;

	/// <summary>
	/// Stored along with _prevCard on each selection; MoneyItemSelected and boosterItemSelect pass
	/// it to the booster panel when a selection is not a card.
	/// </summary>
	private PadControllerClick _prev;

	private MediumCardController _prevCard;

	/// <summary>
	/// True while a purchase, validation or transaction is pending; HandleCardClick ignores clicks
	/// while it is set.
	/// </summary>
	private bool _isBusy;

	/// <summary>
	/// Set in UpdateList and read when the shop activates.
	/// </summary>
	private bool specialTabVisible;

	/// <summary>
	/// A tab requested before the shop is current; it is used and cleared in
	/// Handle_panelEventStartActivating.
	/// </summary>
	private string _showPanelName = "Special";
}
