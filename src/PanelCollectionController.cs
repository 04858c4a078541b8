/*
 * Runs a card collection screen with three tabbed card lists (Tower, Enchant, Magic) and a deck
 * view. A card reaches a deck slot by dragging it, by checking it in a list and then clicking a
 * slot, or by gamepad. Awake wires the panel lifecycle, tab, list and deck events, and Start
 * selects the first tab. Activation refreshes the filters, and deactivation flags every collection
 * card as viewed. The card to place always travels through dragCard.name, which SetNewCard
 * resolves against the profile collection before it writes deck slots. The shared fields
 * _isDragCard, _isDeckSwipe and selectedCard decide how checks, drops and slot clicks behave, and
 * CleanAllSelection clears the drag and selection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.gui;

public class PanelCollectionController : MonoBehaviour {

    UIPanelController panelControl;
    /// <summary>
    /// True while a card from a list or from the deck is being dragged. Update tracks the pointer
    /// only while this is set, and HandleControllerIsCheckedChanged undoes any check made during a
    /// drag.
    /// </summary>
    bool _isDragCard;
    /// <summary>
    /// Set when a drag starts from a deck slot. SetNewCard then skips writing the target slot's old
    /// card into the source slot's view.
    /// </summary>
    bool _isDeckSwipe;
    /// <summary>
    /// Records whether the dragged card is currently enlarged over a slot, so the scale and tween
    /// change only once when the pointer enters or leaves a slot.
    /// </summary>
    bool _isActiveScale;
    /// <summary>
    /// The list card whose drag is in progress. CleanAllSelection replays its tween and then clears
    /// this field.
    /// </summary>
    MediumCardController sourceDragCard;


		public UIListHelper listTower;
		public CardFilter towerFilter;
		public UIListHelper listEnchant;
		public CardFilter enchantFilter;
    public UIListHelper listMagic;
    public CardFilter magicFilter;
    public DragCardController dragCard;
    public UILabel noCardLabel;
    public DeckPanelViewController deckView;
    public UITabControl tabControl;
    public Camera cam;
    public InfoCardController infoCardController;
    /// <summary>
    /// The list card checked for tap-to-place. While it is non-null, a click on a deck slot places
    /// this card instead of showing info.
    /// </summary>
    public MediumCardController selectedCard;
    /// <summary>
    /// The card last highlighted by gamepad navigation. The Y button in LateUpdate opens info for
    /// this card.
    /// </summary>
    public MediumCardController selectedCard2;
  
   /// <summary>
   /// The categories of the current tab, passed to deckView.LightOnInDeck to light matching slots.
   /// The Enchant tab holds three categories, the others one.
   /// </summary>
   private CardCategories[] currentCardCategories;

    Camera _uiCamera;
    UIRoot _root;
    public bool isSelectedCard=false;
    public PadPanelController _towerPanel;
    public PadPanelController _magicPanel;
    public PadPanelController _enchantPanel;

    private void Awake() {
        _root = NGUITools.FindInParents<UIRoot>(gameObject);
        _uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        
        selectedCard = null;
        currentCardCategories = new CardCategories[1];

        UIPanelController panel = gameObject.GetComponent<UIPanelController>();
        if (panel != null) {
            // OnActivating is attached to both EventStart and EventStartActivating, so the filters
            // and tab state refresh at each of those points.
            panel.EventStart += OnActivating;
            panel.EventStartActivating += OnActivating;
            panel.EventStartDeactivating += OnDeactivating;
            panel.EventActivated += EventActivated;
        }

        if (infoCardController) {
            GameObject GO = GameObject.Find("GUICamera");
            Transform InfoCard = GO.transform.FindChild("InfoCardMain");
            if (InfoCard != null) {
                infoCardController = InfoCard.GetComponent<InfoCardController>();
            }
        }

        // The same UIPanelController is fetched again. Its EventActivated now fires both
        // EventActivated and AllTweenFinish, so activation updates the profile and tutorial and
        // also refreshes the tab.
        panelControl = GetComponent<UIPanelController>();
        if(panelControl != null)
        {
            panelControl.EventActivated += AllTweenFinish;
            panelControl.EventStartActivating += Event_StartActivatingPanel;
        }

				if (tabControl != null) {
					tabControl.panelManager.CurrentPanelChanged += SwitchTab;
				}


        // All three lists get the same setup: item binding, a name prefix, and a pad panel on
        // their grid that selects on hover with the A button. Every one of them reports focus
        // through PanelsCardSelected.
        if (listTower != null) {
            listTower.UpdatingItem += HandleListUpdatingItem;
            listTower.namePrefix = "Tower";
            _towerPanel = listTower.grid.GetComponent<PadPanelController>();
            _towerPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
            _towerPanel.KeyForInput = ControllerButtons.BUTA;
            _towerPanel.ItemSelectedEvent += PanelsCardSelected;
            _towerPanel.SetLeftAxisToNavigate();
        }

        if (listEnchant != null) {
            listEnchant.UpdatingItem += HandleListUpdatingItem;
            listEnchant.namePrefix = "Enchant";
            _enchantPanel = listEnchant.grid.GetComponent<PadPanelController>();
            _enchantPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
            _enchantPanel.KeyForInput = ControllerButtons.BUTA;
            _enchantPanel.ItemSelectedEvent += PanelsCardSelected;
            _enchantPanel.SetLeftAxisToNavigate();
        }

        if (listMagic != null) {
            listMagic.UpdatingItem += HandleListUpdatingItem;
            listMagic.namePrefix = "Magic";
            _magicPanel = listMagic.grid.GetComponent<PadPanelController>();
            _magicPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
            _magicPanel.KeyForInput = ControllerButtons.BUTA;
            _magicPanel.ItemSelectedEvent += PanelsCardSelected;
            _magicPanel.SetLeftAxisToNavigate();
        }
        // Deck item handlers are reattached whenever the deck's set of items changes.
        deckView.changeItemsInDeck += ResetEventForDeckItems;
    }
    
    /// <summary>
    /// Returns gamepad control to the list panels, with B leaving the screen and A acting on the
    /// focused card. DisableInputInPadPanels reverses this while a card is checked.
    /// </summary>
    public void EnableInputInPadPanels() {

        BackButtonsController.Instance._exitButton.Key = ControllerButtons.BUTB;

        if (_towerPanel != null) {
            _towerPanel.SetDefaultNavigationInputs();
            _towerPanel.KeyForInput = ControllerButtons.BUTA;
        }

        if (_magicPanel != null) {
            _magicPanel.SetDefaultNavigationInputs();
            _magicPanel.KeyForInput = ControllerButtons.BUTA;
        }

        if (_enchantPanel != null) {
            _enchantPanel.SetDefaultNavigationInputs();
            _enchantPanel.KeyForInput = ControllerButtons.BUTA;
        }
    }

    /// <summary>
    /// Called when a list card is checked for placement. It unbinds the exit button and stops list
    /// navigation so that input goes to the deck view, which HandleControllerIsCheckedChanged
    /// enables next.
    /// </summary>
    public void DisableInputInPadPanels() {

        BackButtonsController.Instance._exitButton.Key = ControllerButtons.NONE;

        if (_towerPanel != null) {
            _towerPanel.DisableNavigationInputs();
            _towerPanel.KeyForInput = ControllerButtons.BUTB;
        }

        if (_magicPanel != null) {
            _magicPanel.DisableNavigationInputs();
            _magicPanel.KeyForInput = ControllerButtons.BUTB;
        }

        if (_enchantPanel != null) {
            _enchantPanel.DisableNavigationInputs();
            _enchantPanel.KeyForInput = ControllerButtons.BUTB;
        }
    }

    private MediumCardController prev;//глоб переменная, для предыдущей выделенной карточты, для подсветки при изменении контролера

    /// <summary>
    /// Moves the highlight border from prev to the card under gamepad focus. Senders that are not
    /// GameObjects carrying a MediumCardController are ignored.
    /// </summary>
    private void PanelsCardSelected(System.Object sender, AnimationOrTween.Trigger e) {
        if (sender != null) {
            GameObject selObject = sender as GameObject;
            if (selObject != null) {
                MediumCardController sel = selObject.GetComponent<MediumCardController>();
                if (sel != null) {
                    if (prev != null) {
                        prev.SetBorder(false);
                    }
                    sel.SetBorder(true);
                    selectedCard2 = sel;
                    prev = sel;
                }
            }
        }
    }

    /// <summary>
    /// The order matters. The first tab is made current before SwitchTab reads CurrentPanel, and
    /// deck items get their handlers before list input is enabled.
    /// </summary>
    private void Start() {
        tabControl.panelManager.StartSetCurrentPanel(0);
        ResetEventForDeckItems(null,null);
        EnableInputInPadPanels();
        SwitchTab(null, null);
    }

    /// <summary>
    /// The Y button opens info for the focused card only while its pad click component is active
    /// and no tutorial is shown.
    /// </summary>
    void LateUpdate() {
            if (selectedCard2 != null && selectedCard2.GetComponent<PadControllerClick>().isActive() && PadControllerManager.Instance.isPressed(ControllerButtons.BUTY) && (!TutorialManager.Instance.isShown)) {
                HandleControllerInfoClick(selectedCard2, null);
            }
    }

    /// <summary>
    /// Each handler is removed and then added, so that running this on Start and on every deck
    /// change never leaves more than one subscription per item. Each item is also pointed at this
    /// object's UIPanelController.
    /// </summary>
    public void ResetEventForDeckItems(object sender, EventArgs ar) {
        foreach(ViewDeckItem a in deckView.hashCardsLists)
            {
                a.onDropDelegate -= OnDrop;
                a.onDropDelegate += OnDrop;

                a.onDragDelegate -= OnDrag;
                a.onDragDelegate += OnDrag;

                a.onCardClickDelegate -= CardDeckInfoCall;//на случай, если подпились уже
                a.onCardClickDelegate += CardDeckInfoCall;//подпиской на описание карточек на деке
                a.panel = this.GetComponent<UIPanelController>();
            }
    }
    
    /// <summary>
    /// Runs once the panel is active. It clears the new-collection flag, records the panel entry,
    /// hooks trade results from the info card, and shows the unlock hint and the pad helper keyed
    /// by this class name.
    /// </summary>
    private void EventActivated(object sender, EventArgs ar) {
        ProfileManager.Instance.Profile.SetFlag(FlagProperties.NewCollection, false);
        ProfileManager.Instance.PanelEnter(this.gameObject.name);
       
        if(infoCardController != null)
        {
            // Remove-then-add avoids a double subscription when the panel is activated again.
            // OnDeactivating removes this handler.
            infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;
            infoCardController.EventTraidResult += HandleInfoCardControllerEventTraidResult;
        }

        if (HintManager.Instance != null )
        {
            HintManager.Instance.ShowUnlockScreen(UnlockScreen.Collection);
        }

        TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "CollectionPanel");
        MessageBoxManager.Instance.ShowPadHelper(
            "PanelCollectionController", 
            GamePadHelpController.GetConfigCollection(), 
            MessageBoxManager.PadHelpPriorities.Top, 
            true);
    }

    /// <summary>
    /// Refreshes the deck and every filtered list that is present, then reapplies the current tab's
    /// state.
    /// </summary>
    private void OnActivating(object sender, EventArgs ar) {
        deckView.UpdateDeck(false);
        if (towerFilter != null) {
            towerFilter.UpdateList();
        }
        if (enchantFilter != null) {
            enchantFilter.UpdateList();
        }
        if (magicFilter != null)
        {
            magicFilter.UpdateList();
        }
        SwitchTab(null,null);
    }

    /// <summary>
    /// Handles only the SoldCard result. It unchecks the checked card, refills the list that holds
    /// the sold card's category, and updates the empty label. e.Content is expected to be a Card.
    /// </summary>
    private void HandleInfoCardControllerEventTraidResult(object sender, ResultEventArgs e) {
        if(e.ClikedButton == "SoldCard")
        {
            if (selectedCard != null) {
                selectedCard.IsChecked = false;
            }
            Card c = e.Content as Card;
            // Enchant, Mirror and RarityUpgrade cards share the enchant list, matching the Enchant
            // tab's categories. Any other category refreshes only the deck below.
            switch(c.Params.Category)
            {
                case CardCategories.Tower:
                    towerFilter.UpdateList();
                    ShowLabelNoCard(listTower);
                break;
                case CardCategories.Enchant:
                case CardCategories.Mirror:
                case CardCategories.RarityUpgrade:
                   enchantFilter.UpdateList();
                    ShowLabelNoCard(listEnchant);
                break;
                case CardCategories.Magic:
                    magicFilter.UpdateList();
                    ShowLabelNoCard(listMagic);
                break;
            }

            deckView.UpdateDeck(false);
        }
    }

    /// <summary>
    /// On leaving, the handler unhooks trade results and clears deck panel selection. It then sets
    /// the UnseenCard bit on every collection card that lacks it. In this code a set bit means the
    /// card has been viewed, and a clear bit is what shows a list item as new.
    /// </summary>
    private void OnDeactivating(object sender, EventArgs ar) {
        if(infoCardController != null) {
            infoCardController.EventTraidResult -= HandleInfoCardControllerEventTraidResult;
        }
        
        deckView.SetSelectedPanels(DeckPanelViewController.DeckPanels.NONE);

        bool isUpdateUnseenCards = false;

        foreach (var item in ProfileManager.Instance.Profile.CurrentCollection.Values)
        {
            if(!FlagsHelper.CheckBit(item.Status, CardStatusFlags.UnseenCard))
            {
                item.Status = FlagsHelper.SetBit(item.Status, CardStatusFlags.UnseenCard);
                isUpdateUnseenCards = true;
            }
        }
        // The profile is told at most once per deactivation, and only if at least one card's flag
        // changed.
        if (isUpdateUnseenCards) 
        {
            ProfileManager.Instance.CardShown(null);
        }

        MessageBoxManager.Instance.HidePadHelper("PanelCollectionController");
    }

    /// <summary>
    /// Binds a list item to its card. The item's UIPanel component is destroyed on every bind.
    /// Handlers are attached only when IsNew, so reused items are never subscribed twice.
    /// </summary>
    private void HandleListUpdatingItem(object sender, UIListHelper.UpdateItemArgs e) {
        if (e.Item != null) {
            MediumCardController itemScript = e.Item.GetComponent<MediumCardController>();
            Destroy(e.Item.GetComponent<UIPanel>());

            Card c = e.Content as Card;

            if (e.IsNew) {

                DragDirect drag = itemScript.gameObject.GetComponent<DragDirect>();
                drag.DragCompleted += DragCard;


                //подпись на нажатие карточки в списке
                itemScript.Click += HandleControllerClick;
                itemScript.InfoClick += HandleControllerInfoClick;
                itemScript.IsCheckedChanged += HandleControllerIsCheckedChanged;


                itemScript.IsSetMaxSprite = false;
            }

            if (itemScript != null) {
                itemScript.Card = c;
                itemScript.LockVisible = false;
                itemScript.checkOnClick = true;
                
                // A clear UnseenCard bit shows the card as new in the list.
                if(!FlagsHelper.CheckBit(c.Status, CardStatusFlags.UnseenCard))
                {
                    itemScript.SetAsNew(true);
                }
                else
                {
                    itemScript.SetAsNew(false);
                }
            }
            _towerPanel.panel_EventActivated(null, null);
        }
    }

    /// <summary>
    /// Makes each item in the given list refresh its in-deck state, for use after a deck change.
    /// </summary>
    public void CheckSelectedInDeck(UIListHelper lh) {
        for (int i = 0; i < lh.Items.Count; i++) {
            lh.Items[i].GetComponent<MediumCardController>().SetInDeck();
        }
    }

    /// <summary>
    /// Keeps at most one list card checked. Checking a card unchecks the old one, moves gamepad
    /// input to the deck and lights the slots for the current tab's categories. Unchecking the
    /// current selection undoes all of this.
    /// </summary>
    private void HandleControllerIsCheckedChanged(System.Object sender, EventArgs e) {
        MediumCardController card = sender as MediumCardController;

        if (!_isDragCard) {
            if (card.IsChecked) {
                if (selectedCard != null) {
                    // The handler is detached while the old card is unchecked, so this method does
                    // not run again for that card.
                    selectedCard.IsCheckedChanged -= HandleControllerIsCheckedChanged;
                    selectedCard.IsChecked = false;
                    selectedCard.IsCheckedChanged += HandleControllerIsCheckedChanged;
                }
               
                DisableInputInPadPanels();
                deckView.EnablePanelsInput();
                MessageBoxManager.Instance.ShowPadHelper("Collection", GamePadHelpController.getConfigCollectionEquep(), MessageBoxManager.PadHelpPriorities.Top, true);
                selectedCard = card;
                deckView.LightOnInDeck(currentCardCategories, true);
            }
            else {
                if(selectedCard == card) {
                    // Gamepad focus and list input come back only when a pad is connected. The
                    // slot highlight is cleared either way.
                    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
                        MessageBoxManager.Instance.HidePadHelper("Collection");
                        selectedCard2.SetBorder(true);
                        EnableInputInPadPanels();
                        deckView.DisablePanelInput();
                    }
                    deckView.LightOnInDeck(currentCardCategories, false);
                    selectedCard = null;
                }
            }

        }
        else {
            // The handler is detached around the forced uncheck so that resetting IsChecked during
            // a drag does not re-enter this method.
            card.IsCheckedChanged -= HandleControllerIsCheckedChanged;
            card.IsChecked = false;
            card.IsCheckedChanged += HandleControllerIsCheckedChanged;
        }
    }

    //случай, когда нажали кнопку "инфо" у карточки
    private void HandleControllerInfoClick(System.Object sender, EventArgs e) {
        // Opening info on a card still shown as new sets its UnseenCard bit and reports the card
        // to the profile. The info card is then shown anchored at the card's border.
        MediumCardController MCC = sender as MediumCardController;
        if (MCC.Card != null) {

            if(!FlagsHelper.CheckBit(MCC.Card.Status, CardStatusFlags.UnseenCard))
            {
                MCC.SetAsNew(false);
                MCC.Card.Status = FlagsHelper.SetBit(MCC.Card.Status, CardStatusFlags.UnseenCard);
                ProfileManager.Instance.CardShown(MCC.Card);
            }

            infoCardController.Show(MCC.Card,
                InfoCardController.InfoCardModes.CollectionMode,
                MCC.borderSprite.transform);
        }
    }

    //заглушка, чтобы контроллер не пересылал в списке 
    private void HandleControllerClick(System.Object sender, EventArgs e)
    {
        TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, string.Empty);
    }

    /// <summary>
    /// With nothing selected, a slot click shows info for a filled slot. With a card selected, the
    /// click cancels the selection on a slot that is locked for purchase, and otherwise places the
    /// card there.
    /// </summary>
    public void CardDeckInfoCall(ViewDeckItem vdi) {
        if (selectedCard == null) {
            if (vdi.cardItem != null) {
                infoCardController.Show(vdi.cardItem,
                    InfoCardController.InfoCardModes.CollectionMode,
                    vdi.border.transform);
            }
        }
        else {
            if (selectedCard != null && vdi.GetState() == ViewDeckItem.ViewState.VS_LockCanBuy) {
                CleanAllSelection();
            }
            else {
                TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, vdi.name);
                // SetNewCard reads the card to place from dragCard.name, so the selected card's id
                // must be stored there first.
                dragCard.name = selectedCard.Card.Id;
              
                SetNewCard(vdi);
                CleanAllSelection();
                deckView.UpdateDeck(false);
            }
        }
    }

    /// <summary>
    /// Handles a finished swipe on a list card, and is ignored while a tutorial is shown. DOWN
    /// starts a drag toward the deck. LEFT and RIGHT scroll the current tab's list by 10 units in
    /// the opposite sign.
    /// </summary>
    private void DragCard(object sender, EventArgs ar) {
        if (!TutorialManager.Instance.isShown) {
            DragDirect dd = (DragDirect)sender;

            if (dd.KEY_DIRECT.Equals("DOWN")) {
                _isDragCard = true;
                //-- запускаем твин на оригинале иконке(кот. "переносим")\\
                MediumCardController mcc = dd.gameObject.GetComponent<MediumCardController>();
                UITweenContainer uicCard = mcc.gameObject.GetComponent<UITweenContainer>();
                // This tween is played back with Play(true) in CleanAllSelection when the drag
                // ends.
                uicCard.Play(false);

                sourceDragCard = mcc;

                dragCard.Card = mcc.Card;
                dragCard.name = mcc.Card.Id;

                //--подсвечиваем слоты по категории\\
                deckView.LightOnCurrentDeckPanel(true);
            }
            else if (dd.KEY_DIRECT.Equals("LEFT")) {
                Vector2 d = new Vector2(10, 0);
                tabControl.panelManager.CurrentPanel.GetComponentInChildren<ListSlide>().Drag(d);
            }
            else if (dd.KEY_DIRECT.Equals("RIGHT")) {
                Vector2 d = new Vector2(-10, 0);
                tabControl.panelManager.CurrentPanel.GetComponentInChildren<ListSlide>().Drag(d);
            }
        }
    }

    //Поддержка DragAndDrop из Deck'a
    public void OnDrag(GameObject go, Vector2 delta) {
        if (!TutorialManager.Instance.isShown) {
            ViewDeckItem vdi = go.GetComponent<ViewDeckItem>();
            if (vdi && vdi.cardItem != null) {
                _isDeckSwipe = true;
                _isDragCard = true;
                dragCard.Card = vdi.cardItem;
                dragCard.name = vdi.cardItem.Id;
            }
        }
    }
    /// <summary>
    /// The card is placed only if the drop target is a deck slot of the card's category, a drag is
    /// active and the slot is not locked for purchase. Any other drop just ends the drag. For
    /// example, a Magic card dropped on a Tower slot resolves to Magic, fails the category test and
    /// only resets.
    /// </summary>
    public void OnDrop(GameObject dropGO, GameObject dragGO) {
        if (!TutorialManager.Instance.isShown) {
            ViewDeckItem sourceDeck = dropGO.GetComponent<ViewDeckItem>();

            // Other is the fallback when dragCard.name is not a key of the collection.
            CardCategories cardstype = CardCategories.Other;
            Card c;
            if (ProfileManager.Instance.Profile.CurrentCollection.TryGetValue(dragCard.name, out c)) {
                cardstype = c.Params.Category;
            }

            if (sourceDeck != null && cardstype == sourceDeck.cardCategory && _isDragCard && sourceDeck.GetState() != ViewDeckItem.ViewState.VS_LockCanBuy) {
                SetNewCard(sourceDeck);
            }

            _isDragCard = false;
            CleanAllSelection();
        }
    }

    /// <summary>
    /// Builds every slot change for one placement and sends them to ChangedDeck in one call. If the
    /// card, or its other-rarity variant, already sits in a slot, that slot is emptied or given the
    /// target's card, so one card never fills two slots.
    /// </summary>
    private void SetNewCard(ViewDeckItem dropCard) {
        // dragCard.name must be a key of the collection before this method is called.
        Card cardtype = ProfileManager.Instance.Profile.CurrentCollection[dragCard.name];
        List<DeckSlot> slots = new List<DeckSlot>();
        if (cardtype.Params.Category == dropCard.cardCategory) {
            DeckSlot slot;
            Cards anotherRarity = CardParams.GetAnotherRarityCardKey(cardtype.Key);
            //Для переноса
            foreach(ViewDeckItem item in deckView.hashCardsLists) {
                // Only the first slot that matches the card's key or its other-rarity key is
                // handled, because break ends the search.
                if (item.cardItem!=null && ( item.cardItem.Key == cardtype.Key || (anotherRarity!=Cards.None && item.cardItem.Key==anotherRarity) ) ) {
                    // Example: card X is in slot 2. Dropped on empty slot 5, slot 2 gets an empty
                    // id and slot 5 gets X. Dropped on slot 5 holding Y, slot 2 gets Y and slot 5
                    // gets X, which is a swap.
                    if (dropCard.GetState() == ViewDeckItem.ViewState.VS_Empty) {
                        slot = ProfileManager.Instance.Profile.GetDeckSlot(dropCard.cardCategory, item.index);
                        slot.CardId = string.Empty;
                        slots.Add(slot);
                        break;
                    }
                    else if (dropCard.GetState() == ViewDeckItem.ViewState.VS_Normal) {
                        if (!_isDeckSwipe) {
                            //-- перекидываем существующую карту в слот откуда перенесли
                            item.SetCard(dropCard.cardItem);
                        }
                        slot = ProfileManager.Instance.Profile.GetDeckSlot(dropCard.cardCategory, item.index);
                        slot.CardId = dropCard.cardItem.Id;
                        slots.Add(slot);

                        break;
                    }
                }
            }
            //для вставки
            slot = ProfileManager.Instance.Profile.GetDeckSlot(dropCard.cardCategory, dropCard.index);
            slot.CardId = cardtype.Id;
            slots.Add(slot);

            ProfileManager.Instance.ChangedDeck(dropCard.cardCategory, slots.ToArray());

            deckView.UpdateDeck(false);

            CheckSelectedInDeck(listTower);
            CheckSelectedInDeck(listMagic);

            AudioManager.Instance.PlayGUISound("SetOfCard");
        }
    }

    /// <summary>
    /// Ends any drag or selection. It parks the drag card off screen at y 10000, turns off all slot
    /// highlights, restores the source icon's tween and unchecks selectedCard.
    /// </summary>
    private void CleanAllSelection() {
        // This is cleared first so that, if unchecking selectedCard raises IsCheckedChanged, the
        // handler takes its non-drag branch and releases the selection.
        _isDragCard = false;
        dragCard.transform.localPosition = new Vector3(0, 10000, -200);
        //--выключаем подсветку\\
        deckView.LightOnCurrentDeckPanel(false);

        foreach (ViewDeckItem item in deckView.hashCardsLists)
            item.LightOn(false);

        if (sourceDragCard != null) {
            dragCard.GetComponent<UITweenContainer>().Play(true);
            UITweenContainer oriMCCtwen = sourceDragCard.gameObject.GetComponent<UITweenContainer>();
            oriMCCtwen.Play(true);
            sourceDragCard = null;
        }

        if (selectedCard != null) {
            selectedCard.IsChecked = false;
        }
    }

    /// <summary>
    /// Reapplies the tab state once the panel's activation tweens have finished.
    /// </summary>
    private void AllTweenFinish(object sender, EventArgs ar) {
        SwitchTab(null,null);
    }

		/// <summary>
		/// The first tab's list slide is recalculated as activation begins.
		/// </summary>
		private void Event_StartActivatingPanel(object sender, EventArgs ar) {
			tabControl.panelManager.panels [0].GetComponentInChildren<ListSlide>().UpdateSlide();
		}


    /// <summary>
    /// One label serves all tabs, so it reflects whichever list was checked last. Callers pass the
    /// list of the visible tab.
    /// </summary>
    private void ShowLabelNoCard(UIListHelper list)
    {
        if(list.Items.Count == 0)
        {
            noCardLabel.enabled = true;
        }
        else
        {
            noCardLabel.enabled = false;
        }
    }

    /// <summary>
    /// Clears any selection, then maps the current tab's name to a deck panel and categories. Tower
    /// and Magic show their own deck panel, Enchant shows none, and a missing current panel falls
    /// back to Tower. Auto scroll is turned on only for the active list, and only with a pad
    /// connected. An unmatched name leaves currentCardCategories unchanged.
    /// </summary>
    private void SwitchTab(object sender, EventArgs ar) {
        CleanAllSelection();
        
        if (tabControl != null) {
            string curType = tabControl.panelManager.CurrentPanel == null? "Tower":tabControl.panelManager.CurrentPanel.name;

            switch (curType) {
                case "Tower"://Башни
                    deckView.SetSelectedPanels(DeckPanelViewController.DeckPanels.TOWER);
                    ShowLabelNoCard(listTower);
                    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
                        _towerPanel.use_auto_scroll = true;
                        _magicPanel.use_auto_scroll = false;
                        _enchantPanel.use_auto_scroll = false;
                     
                        _towerPanel.panel_EventActivated(null, null);
                    }
                    currentCardCategories= new CardCategories[1] {CardCategories.Tower};
                    break;
                case "Enchant"://Усиления
                       deckView.SetSelectedPanels(DeckPanelViewController.DeckPanels.NONE);
                    ShowLabelNoCard(listEnchant);
                    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
                        _enchantPanel.use_auto_scroll = true;
                        _enchantPanel.panel_EventActivated(null, null);
                               
                        _magicPanel.use_auto_scroll = false;
                        _towerPanel.use_auto_scroll = false;
                    }
                    currentCardCategories= new CardCategories[3] {CardCategories.Enchant,CardCategories.Mirror,CardCategories.RarityUpgrade};
                    break;
                case "Magic": //Магия
                    deckView.SetSelectedPanels(DeckPanelViewController.DeckPanels.MAGIC);
                    ShowLabelNoCard(listMagic);
                    if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0) {
                        _towerPanel.use_auto_scroll = false;
                        _magicPanel.use_auto_scroll = true;
                        _enchantPanel.use_auto_scroll = false;
                        _magicPanel.panel_EventActivated(null, null);
                    }
                    currentCardCategories = new CardCategories[1] {CardCategories.Magic};
                    break;
            }
            


            if (tabControl.panelManager.CurrentPanel != null) {
                tabControl.panelManager.CurrentPanel.GetComponentInChildren<ListSlide>().UpdateSlide();
            }
        }
    }

    //Возвращаем объект по которому отпустили палец
    public ViewDeckItem CheckOver(Vector3 touch) {
        RaycastHit hit;
        foreach(ViewDeckItem item in deckView.hashCardsLists) {
            Collider collider = item.GetComponent<Collider>();
            if(collider.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity) ) {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// While dragging, the drag card follows the first touch or the held left mouse button,
    /// converted to GUI coordinates and shifted so that the screen centre is the origin. For
    /// example, in a 1024x768 GUI space a pointer at (612, 484) places the card at (100, 100,
    /// -200). When neither input is down, CleanAllSelection ends the drag.
    /// </summary>
    private void Update() {
        if (_isDragCard) {
            // The default value used when there is no input. It is converted but never applied,
            // because hasTouch stays false.
            Vector2 pos = new Vector2(0, 1000);
            bool hasTouch = false;
            if (Input.touchCount > 0) {
                pos = Input.touches[0].position;
                hasTouch = true;
            }
            else if (Input.GetMouseButton(0)) {
                Vector3 mouse = Input.mousePosition;
                pos = new Vector2(mouse.x, Input.mousePosition.y);
                hasTouch = true;
            }

            pos = GUIUtils.ScreenToGUI(pos, _uiCamera, _root);

			if (hasTouch) {

                Rect screenSize = GUIUtils.GetScreenSize(_uiCamera, _root);
                float screenWidth = screenSize.width;
                float screenHeight = screenSize.height;
				dragCard.transform.localPosition = new Vector3(pos.x - (screenWidth / 2),pos.y - (screenHeight / 2), -200);
				ViewDeckItem over = CheckOver(new Vector3(pos.x,pos.y, Input.mousePosition.z));

				if (over != null) {
					over.LightOn(true);
				}
				// Every other lit slot is dimmed, so only the slot under the pointer stays
				// highlighted.
				foreach(ViewDeckItem item in deckView.hashCardsLists) {
					if (item.isLightOn() && !item.Equals(over)) {
						item.LightOn(false);
					}
				}

				// The card grows to 1.3 and plays Play(false) once on entering a slot. Leaving the
				// slot restores scale 1 and plays Play(true).
				if (!_isActiveScale && over != null) {
					_isActiveScale = true;
					dragCard.transform.localScale = new Vector3(1.3f, 1.3f, 1);
					dragCard.GetComponent<UITweenContainer>().Play(false);
				} else if (_isActiveScale && over == null) {
					_isActiveScale = false;
					dragCard.transform.localScale = new Vector3(1, 1, 1);
					dragCard.GetComponent<UITweenContainer>().Play(true);
				}
			}
			else {
				CleanAllSelection();
			}
		}
	}
}
