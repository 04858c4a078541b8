/*
 * Drives the level details panel on the level-select map: it tracks the level the profile last
 * selected, moves the map to it, refreshes the prev/next arrows and the deck, and runs the checks
 * between the play buttons and loading the level. Activation reads the last level from the profile
 * once the GameObject is active, and deactivation writes it back. Play runs a string-keyed chain
 * of stages (autodeck, emptyslots, cardlimit, paylevel, loadlevel) stepped by CheckProfile; a
 * stage that needs the player's choice shows a dialog and stops, and the dialog callback resumes
 * at a later stage. The paid path buys the level card, takes it into the profile, then loads the
 * level or, in Arena, refreshes the info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using UnityEngine;

public class LevelInfoPanelController : MonoBehaviour
{
	public UIPanelController panel;
	public UIPanelController parentPanel;

	public LevelSelectMap map;
	public LevelInfoController levelInfo;
	public DeckPanelViewController deckPanel;

	public bool isAutodeck = false;

	public InfoCardController infoCardController;

	/// <summary>
	/// Level picked by StartShowLevel while the panel is current; UpdateLevelInfo applies it about
	/// 0.15 s later.
	/// </summary>
	LevelStatistic _nextLevelStat;
	Camera _camera3d;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static LevelInfoPanelController Instance { get; private set; }

	void Awake ()
	{
		Instance = this;
		// Kept so LoadLevel can re-enable this camera before the level loads.
		_camera3d = Camera.main;
		levelInfo.ArrowClick += HandleLevelInfoArrowClick;

		levelInfo.play.Click += HandleLevelInfoplayClick;
		levelInfo.playReal.Click += HandleLevelInfoplayRealClick;

		levelInfo.arenaMiniGame.needUpdateDeck += HandleArenaMiniGameNeedUpdateDeck;
		levelInfo.arenaMiniGame.needUpdateLevelInfo += HandleArenaMiniGameNeedUpdateLevelInfo;

		panel.EventStartActivating += HandlePanelEventStartActivating;
		panel.EventStartDeactivating += HandlePanelEventStartDeactivating;
		panel.EventActivated += HandlePanelEventActivated;
	}
	#region Event handlers
	void HandlePanelEventActivated (object sender, EventArgs e)
	{
	}

	void Start(){

	}

	public void CardDeckInfoCall(ViewDeckItem vdi)
	{
		if (vdi.cardItem != null)
		{
            // Arena cards are given, not bought: they get the plain info card, other modes the
            // shop one.
            InfoCardController.InfoCardModes infoMode = levelInfo.LevelStatistic.Mode != GameModes.Arena
                ? InfoCardController.InfoCardModes.ShopMode
                : InfoCardController.InfoCardModes.InfoMode;
			infoCardController.Show(vdi.cardItem, infoMode, vdi.border.transform);
		}
	}

	void HandlePanelEventStartDeactivating (object sender, EventArgs e)
	{
		MessageBoxManager.Instance.HidePadHelper(this.GetType().Name+"");
		infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;

		ProfileManager.Instance.Profile.SetLastLevel(levelInfo.LevelStatistic);
	}

	void HandlePanelEventStartActivating (object sender, EventArgs e)
	{
		// The coroutine yields until the GameObject is active, so the level refresh runs after
		// activation has actually made the panel live.
		StartCoroutine(StartActivating());

		// Removing before adding keeps exactly one subscription across repeated activations;
		// deactivation removes it again.
		infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;
		infoCardController.EventTraidResult += HandleInfoCardControllerEventTraidResult;

		// Deck items outlive a single activation, so each click delegate is detached before being
		// attached to avoid duplicate info cards.
		foreach (var vdi in deckPanel.hashCardsLists)
		{
			vdi.onCardClickDelegate -= CardDeckInfoCall;
			vdi.onCardClickDelegate += CardDeckInfoCall;
		}

	}

	void HandleInfoCardControllerEventTraidResult (object sender, ResultEventArgs e)
	{
		// Only a sale changes the deck contents; other info card results leave it alone.
		if (e.ClikedButton == "SoldCard")
		{
			deckPanel.UpdateDeck(false);
		}
	}

	void HandleArenaMiniGameNeedUpdateDeck (object sender, EventArgs e)
	{
		deckPanel.UpdateDeck(true);
	}

	void HandleArenaMiniGameNeedUpdateLevelInfo (object sender, EventArgs e)
	{
		UpdateEventLevelInfo();
	}
	#endregion


	public System.Collections.IEnumerator StartActivating()
	{
		while (!gameObject.activeSelf)
		{
			yield return null;
		}

		// Whatever StartShowLevel or the last deactivation saved becomes the shown level.
		levelInfo.LevelStatistic = ProfileManager.Instance.Profile.GetLastLevel();

		if (StatisticManager.Exists)
			StatisticManager.Instance.SendTutorialEvent(levelInfo.LevelStatistic.LevelSL.logName);

		UpdateArrowStatus();

		deckPanel.UpdateDeck(levelInfo.LevelStatistic.Mode == GameModes.Arena);
	}
    /// <summary>
    /// If the panel is already on screen, the change is animated in place and the info is refreshed
    /// after a short delay; otherwise the level is saved and the panel is asked to become current,
    /// and StartActivating then picks the saved level up.
    /// </summary>
    public void StartShowLevel(LevelStatistic ls, bool showSwype = false)
	{
		if (panel.IsCurrent)
		{
			ProfileManager.Instance.Profile.SetLastLevel(ls);

			_nextLevelStat = ls;
            // Random-mode levels have no point on the map to move to while the panel is open.
            if (!ls.Mode.IsRandom())
                map.StartMoveToLevelPoint(ls.LevelKey, map.showTime);
			if (showSwype)
			{
				levelInfo.ShowSwypeAnim(true);
			}
			// Invoke looks the method up by name, so renaming UpdateLevelInfo silently stops the
			// refresh.
			Invoke("UpdateLevelInfo", .15f);
		}
		else
		{
			ProfileManager.Instance.Profile.SetLastLevel(ls);

			map.StartMoveToLevelPoint(ls.LevelKey, map.showTime);
			panel.StartSetCurrent();
		}

	}
	#region Event handlers

	void HandleLevelInfoArrowClick (bool obj)
	{
		var profile = ProfileManager.Instance.Profile;
		// true asks for the next opened level, false for the previous one; a null result leaves
		// the view unchanged.
		var stat = obj ? profile.GetNextOpenedLevel(levelInfo.LevelStatistic) : profile.GetPrevOpenedLevel(levelInfo.LevelStatistic);
		if (stat != null)
		{
			StartShowLevel(stat);
		}
	}
	#endregion

	void UpdateLevelInfo()
	{
		levelInfo.LevelStatistic = _nextLevelStat;

		if (StatisticManager.Exists)
			StatisticManager.Instance.SendTutorialEvent(levelInfo.LevelStatistic.LevelSL.logName);

		UpdateArrowStatus();

		deckPanel.UpdateDeck(levelInfo.LevelStatistic.Mode == GameModes.Arena);
	}

	/// <summary>
	/// Same refresh as UpdateLevelInfo, but it reads the level from the profile and sends no
	/// tutorial event.
	/// </summary>
	void UpdateEventLevelInfo()
	{
		levelInfo.LevelStatistic = ProfileManager.Instance.Profile.GetLastLevel();
		UpdateArrowStatus();

		deckPanel.UpdateDeck(levelInfo.LevelStatistic.Mode == GameModes.Arena);
	}

	void UpdateArrowStatus()
	{
        LevelStatistic ls = levelInfo.LevelStatistic;
        if (ls != null)
        {
            LevelStatistic nextls = ProfileManager.Instance.Profile.GetNextOpenedLevel(ls);
            LevelStatistic previousls = ProfileManager.Instance.Profile.GetPrevOpenedLevel(ls);
            // A neighbour exists and, outside random modes, must also have Status above zero; for
            // example a next level with Status 0 hides the right arrow in a normal mode but not in
            // a random one.
            levelInfo.next.IsVisible = nextls != null && (!ls.Mode.IsRandom() ? nextls.Status > 0 : true);
            levelInfo.prev.IsVisible = previousls != null && (!ls.Mode.IsRandom() ? previousls.Status > 0 : true);
        }
        else
        {
            levelInfo.next.IsVisible = false;
            levelInfo.prev.IsVisible = false;
        }
	}

	void AutoDeck(LevelStatistic ls)
	{
	}

	void CheckSlot(Cards[] array, int i)
	{
	}

	void LoadLevel(LevelStatistic ls)
	{
		if (_camera3d != null)
		{
			_camera3d.enabled = true;
		}

		// Found by GameObject name, so renaming that object in the scene skips the camera release.
		GameObject menu3DCameraManager = GameObject.Find("Menu3DCameraManager");
		if (menu3DCameraManager != null)
		{
			menu3DCameraManager.GetComponent<Menu3DCameraManager>().UnholdCamera();
		}

		ProfileManager.Instance.Profile.SetLastLevel(levelInfo.LevelStatistic);

		if (SyncManager.Instance != null && SyncManager.Instance.CanSynchronize)
			ProfileManager.Instance.SyncProfile();

		if (LevelManager.Instance != null)
		{
			// Tells the level manager which panel to restore when the player returns from the
			// level.
			LevelManager.Instance.SavePanelState = "LevelSelectPanel";
			panel.tweenContainer.Play(true);
			LevelManager.Instance.LoadLevel(levelInfo.LevelStatistic);
		}
	}

	#region Покупка и синхронизация

	/// <summary>
	/// True while a store purchase or card take is pending, so further real-money play clicks are
	/// ignored until a result arrives.
	/// </summary>
	bool _isBusy = false;

	/// <summary>
	/// The handler detaches itself first, so each transaction reports here once; _isBusy is cleared
	/// even on error.
	/// </summary>
	void TakeCard_Done (ITransaction sender)
	{
		_isBusy = false;
		sender.Done -= TakeCard_Done;
		if (sender.Error != null)
		{
			Debug.Log("TakeCardError: " + sender.Error);
			return;
		}

		var resul = sender.GetResult() as ReturnActionResult;
		if (resul != null)
		{
            if (map != null)
            {
                // Every map point tied to the same item as this level is redrawn, since taking the
                // card can change them.
                var list = ProfileManager.Instance.Profile.GetLevelsByItem(levelInfo.LevelStatistic);
                for (int i = 0; i < list.Count; i++)
                    map.UpdateLevelPointControl(list[i]);
            }
        
			if (levelInfo.LevelStatistic.Mode == GameModes.Arena)
				UpdateEventLevelInfo();
			else
				LoadLevel(levelInfo.LevelStatistic);

		}

	}

	/// <summary>
	/// A result without a card ends the purchase with nothing taken; with a card, _isBusy is raised
	/// again until TakeCard_Done clears it.
	/// </summary>
	void MoneyBuy_ReturnResult (object sender, BillingController.CardEventArgs e)
	{
		_isBusy = false;
		BillingController.Instance.OnBuyEvent -= MoneyBuy_ReturnResult;

		if (e.Card != null)
		{
			_isBusy = true;
			ProfileManager.Instance.TakeCard(e.Card).Done += TakeCard_Done;
		}
	}


	void HandleLevelInfoplayRealClick (object sender, EventArgs e)
	{
		if (_isBusy)
		{
			return;
		}

		// A purchase needs both network access and a logged-in sync session; otherwise an error
		// box is shown and nothing is bought.
		if (Application.internetReachability == NetworkReachability.NotReachable || !SyncManager.Instance.IsLogin)
		{
			MessageBoxManager.Instance.Show( 
				Localization.instance.Get("#CONNECTION_ERROR"), 
				Localization.instance.Get("#APPSTORE_NO_PURCHASE_AVAILABLE"),
			                                null, Localization.instance.Get("#OK") );

			return;
		}

		var levelCard = ProfileManager.Instance.Profile.GetLevelCard(levelInfo.LevelStatistic);
		if (levelCard == null)
			return;

		_isBusy = true;
		// In the editor the store is skipped: the card goes straight into BufferCollection and the
		// result handler runs as if the purchase succeeded.
		if (!Application.isEditor)
		{
			BillingController.Instance.OnBuyEvent -= MoneyBuy_ReturnResult;
			BillingController.Instance.OnBuyEvent += MoneyBuy_ReturnResult;
			
			BillingController.Instance.PurchaseProductWithID(levelCard.Params.ProductID);
		}
		else
		{
			ProfileManager.Instance.Profile.BufferCollection.Add(levelCard.Id, levelCard);
			MoneyBuy_ReturnResult(BillingController.Instance, new BillingController.CardEventArgs(levelCard));
		}

	}

	#endregion

	void HandleLevelInfoplayClick (object sender, EventArgs e)
	{
		// Play proceeds in Arena, or when the deck panel does not report the Tower category as
		// free; otherwise a dialog offers to open the collection.
		if (levelInfo.LevelStatistic.Mode == GameModes.Arena || !deckPanel.IsTypeFree(CardCategories.Tower))
		{
			
			ProfileManager.Instance.Profile.SetLastLevel(levelInfo.LevelStatistic);
			
			isAutodeck = true;
			CheckProfile("autodeck");
		}
		else{ //alert если колода пустая
			MessageBoxManager.Instance.Show(Localization.instance.Get("#CHECK_DECK_TITLE"), Localization.instance.Get("#EMPTY_SLOTS_IN_DECK"), 
			                                null, Localization.instance.Get("#OK"), null, OpenCollection_DialogResult, false);
		}
	}
	

	/// <summary>
	/// Whichever button closed the dialog, the sibling CollectionPanel is made current through the
	/// parent's UIPanelManager.
	/// </summary>
	void OpenCollection_DialogResult(object sender, ResultEventArgs e)
	{
		{
			Transform parent = transform.parent;
			if (parent)
			{
				UIPanelManager panelManager = parent.GetComponent<UIPanelManager>();
	            panelManager.StartSetCurrentPanel("CollectionPanel");
			}
		}
	}

	/// <summary>
	/// Each stage returns the next stage name or an empty string; the loop ends at an empty one,
	/// either after loading or when a dialog has taken over.
	/// </summary>
	void CheckProfile(string startStage)
	{
		string nextStage = startStage;
		while (! string.IsNullOrEmpty(nextStage))
		{
			nextStage = CheckCollectionAndDeck(nextStage);
		}

	}
	
	string CheckCollectionAndDeck(string stage)
	{
		if (stage == "loadlevel")
		{
			LoadLevel(levelInfo.LevelStatistic);
		}
		else if (stage == "autodeck") //анализ начальных карт колоды
		{

			// Arena levels skip the card prerequisite check.
			if(levelInfo.LevelStatistic.Mode != GameModes.Arena && levelInfo.LevelStatistic.LevelSL.cardPrerequisite != null && 
                !levelInfo.LevelStatistic.LevelSL.cardPrerequisite.Confirm(ProfileManager.Instance.Profile))
			{
				isAutodeck = false;
				// The message key is built from the level key and mode, e.g. level "forest" in
				// Event mode reads "#FOREST_EVENT_CARD_PREREQUISITE"; the left button reads
				// Autodeck only when the level defines one.
				MessageBoxManager.Instance.Show(Localization.instance.Get("#CHECK_DECK_TITLE"), Localization.instance.Get("#" + levelInfo.LevelStatistic.LevelKey.ToUpper() + "_" + levelInfo.LevelStatistic.Mode.ToString().ToUpper() + "_CARD_PREREQUISITE"),
						levelInfo.LevelStatistic.LevelSL.autodeck == null ? Localization.instance.Get("#CANCEL") : Localization.instance.Get("#AUTODECK"), null,  
						Localization.instance.Get("#CONTINUE"), Checkdeck_DialogResult, false);
			}
			else 
				return "emptyslots";
		}
		else if (stage == "emptyslots") //анализ пустых ячеек колоды
		{
			if(levelInfo.LevelStatistic.Mode != GameModes.Arena && ProfileManager.Instance.Profile.EmptySlotsInDeck())
			{
				MessageBoxManager.Instance.Show(Localization.instance.Get("#CHECK_DECK_TITLE"), Localization.instance.Get("#EMTY_SLOTS_IN_DECK"),  
						Localization.instance.Get("#CANCEL"), null,  Localization.instance.Get("#CONTINUE"), CheckEmptySlots_DialogResult, false);
			}
			else
				return "cardlimit";
		}
		else if (stage == "cardlimit") //анализ на хватаемость места в коллекции
		{
			// Only before the first win, and only for levels with a reward, the panel estimates
			// how many collection slots the reward needs: the drop group's collectedCount, else
			// the reward cards marked isCollect, else 10 for Event and Arena, else 3.
			if((levelInfo.LevelStatistic.Wins) == 0 && (levelInfo.LevelStatistic.LevelSL.reward != null))
			{
				var replaceCount = 0;
				if (levelInfo.LevelStatistic.LevelSL.reward.rewardDrop != null)
				{
                    replaceCount = ResourceManager.Instance.RandomGroups.GetGroup(levelInfo.LevelStatistic.LevelSL.reward.rewardDrop.rg).collectedCount;
				}
				else if (levelInfo.LevelStatistic.LevelSL.reward.rewardCards != null)
				{
					replaceCount = levelInfo.LevelStatistic.LevelSL.reward.rewardCards.Count(key => ResourceManager.Instance.CardResources[key].CardSL.isCollect);
				}
				else if (levelInfo.LevelStatistic.Mode == GameModes.Event || levelInfo.LevelStatistic.Mode == GameModes.Arena)
				{
					replaceCount = 10;
				}
				else
				{
					replaceCount = 3;
				}
				
				// For example, 3 needed slots with 2 free shows the limit alert; 0 needed skips
				// the check.
				if (replaceCount != 0 && ProfileManager.Instance.Profile.GetCardCollectionSpace() < replaceCount)
				{
					MessageBoxManager.Instance.Show(Localization.instance.Get("#CHECK_COLLECTION_TITLE"), Localization.instance.Get("#CARD_LIMIT_ALERT"), Localization.instance.Get("#CANCEL"), null,  Localization.instance.Get("#CONTINUE"), CheckCardLimit_DialogResult, false);
					return string.Empty;
				}
			}
			
			return "paylevel";
		}
		else if (stage == "paylevel") //проверка оплаты уровня
		{
			// A priced level that the profile has not yet been permitted to play gets the pay
			// dialog; free or permitted levels load at once.
			if (levelInfo.LevelStatistic.LevelSL.playPrice > 0 && !ProfileManager.Instance.Profile.EventLevelPermitted(levelInfo.LevelStatistic))
            {
                MessageBoxManager.Instance.ShowPayLevelDialog(levelInfo.LevelStatistic, DialogPay_ReturnResult, DialogNotEnoughtMoney_ReturnResult);
            }
            else
            {
                return "loadlevel";
            }
		}
		return string.Empty;
	}
	
	void DialogPay_ReturnResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{
            ProfileManager.Instance.PayLevel(levelInfo.LevelStatistic).Done += PayLevel_Done;
		}
	}

	/// <summary>
	/// A failed payment ends quietly; for Arena and Event the paid level card is then taken the
	/// same way the editor purchase path does it.
	/// </summary>
	void PayLevel_Done (ITransaction sender)
	{
		if (sender.Error != null)
		{
			return;
		}
		if (levelInfo.LevelStatistic.Mode == GameModes.Arena || levelInfo.LevelStatistic.Mode == GameModes.Event)
		{
			var levelCard = ProfileManager.Instance.Profile.GetLevelCard(levelInfo.LevelStatistic);
			if (levelCard == null)
				return;

			ProfileManager.Instance.Profile.BufferCollection.Add(levelCard.Id, levelCard);
			MoneyBuy_ReturnResult(BillingController.Instance, new BillingController.CardEventArgs(levelCard));
		}
	}

	void DialogNotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{
			ShopPanelController.Instance.StartShowMoney();
		}
	}


	void CheckEmptySlots_DialogResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{
			// Continue skips ahead past the empty-slot stage to the collection space check.
			CheckProfile("cardlimit");
		}
	}

	void Checkdeck_DialogResult(object sender, ResultEventArgs e)
	{
		// Continue drops autodeck and resumes at the empty-slot check; the left button runs
		// AutoDeck only when the level defines one.
		if (e.ClikedButton == "ButtonRight")
		{
			isAutodeck = false;
			CheckProfile("emptyslots");
		}
		else if (e.ClikedButton == "ButtonLeft" && levelInfo.LevelStatistic.LevelSL.autodeck != null)
		{
			AutoDeck(levelInfo.LevelStatistic);

		}
	}

	void CheckCardLimit_DialogResult(object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight")
		{
			// Continue goes on to payment.
			CheckProfile("paylevel");
		}
	}

	void OnDestroy ()
	{
		// Only the arena mini-game subscriptions are detached here.
		Instance = null;
		levelInfo.arenaMiniGame.needUpdateDeck -= HandleArenaMiniGameNeedUpdateDeck;
		levelInfo.arenaMiniGame.needUpdateLevelInfo -= HandleArenaMiniGameNeedUpdateLevelInfo;
	}
}
