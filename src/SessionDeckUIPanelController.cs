/*
 * Drives the in-session card bar for one card category. It builds one button per filled deck slot,
 * then keeps each button's state in step with game, play, stage, camera and gold events from the
 * singleton managers it subscribes to in Awake. InitializeWithDeck must run before UpdateWithDeck,
 * which indexes the button list without a null check. Both walk the same deck and count only
 * filled slots, so the i-th button always pairs with the i-th filled slot. Drag, drop and
 * card-sent events from the buttons are passed outward through this class's own events, and the
 * Interactive flag decides whether drops on the background are accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;

public class SessionDeckUIPanelController : Mediator
{
    #region Parameters

    [HideInInspector]
    public DeckPanelController parentDeckController;

    /// <summary>
    /// Raised with this controller as sender, after every deck card has handled a card-sent event.
    /// </summary>
    public event EventHandler<DeckCardEventArgs> onDeckCardEvent;
    public System.EventHandler<DeckCardEventArgs> deckCardDelegate;
    /// <summary>
    /// Raised by DragHandler with the dragged object as sender.
    /// </summary>
    public event EventHandler onDragCardDelegate;
    /// <summary>
    /// Raised by DragDropHandler with the drop target as sender and empty args; the dragged object
    /// is not passed on.
    /// </summary>
    public event EventHandler onDropCardDelegate;

    public int CardsNum;

    public float CardWidth = 57.0f;
    public float CardHeight = 68.0f;

    public GameObject deckCardPrefab;
    public GameObject infoCardPrefab;
    /// <summary>
    /// Chooses which profile deck slots are loaded and which hotkey scheme they get: number keys
    /// for towers, Q/W/E for other categories.
    /// </summary>
    public CardCategories cardsCategory;
    public SessionDeckRule sessionDeckRule;

    public Vector2 dragCardThreshold = new Vector2(25,35);
    public Vector3 dragCardOffsetFromFinger = new Vector3(0, 40, -50);
    public Vector3 startPosition;
    private UIGrid _cardsGrid;
    private SessionDeckCardUIButton _dragCard;
    private SessionDeckCardUIButton _selectedCard;

    public bool Interactive
    {
        get { return _interactive; }
    }

    /// <summary>
    /// Written by EnableDeck, UpdateWithDeck, the activation coroutine, the GameOver and Reset
    /// states and camera focus changes; whichever runs last decides. In this class only OnCardDrop
    /// reads it.
    /// </summary>
    private bool _interactive;
    /// <summary>
    /// One button per filled slot, in slot order; UpdateWithDeck relies on this order to match
    /// buttons back to slots.
    /// </summary>
    private List<SessionDeckCardUIButton> _deckCards;
    /// <summary>
    /// True only while ActivateDeckPanelController is waiting; UpdateWithDeck checks it right after
    /// starting the coroutine.
    /// </summary>
    private bool _activationStarted = false;

    public List<SessionDeckCardUIButton> DeckCards
    {
        get { return _deckCards; }
    }

    #endregion

    #region Monobehaviour

    public override void Awake()
    {
        base.Awake();
        GameManager.Instance.onStateChanged += GameStateHasChanged;
        GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
        GameManager.Instance.onModFieldValueChanged += this.ModFieldValueHasChanged;
        WavesManager.Instance.onStageChanged += this.CurrentStageHasChanged;
        CameraManager.Instance.onCameraFocusEvent += CameraFocusHasChanged;

        var dropTransform =  SearchForGameObject(info.transform, "Background"); // теперь драг дроп обабатывается только для заднего фона
        // Without a Background child, OnCardDrop is never wired and drops on the panel background
        // raise nothing.
        if(null != dropTransform)
        {
             UIEventListener.Get(dropTransform.gameObject).onDrop += this.OnCardDrop;
        }
    }

    /// <summary>
    /// Override base class method.
    /// </summary>
    public override void Start()
    {
        base.Start();
    }
    #endregion

    #region Public

    public void OnCardDrop(GameObject dropGO, GameObject dragGO)
    {
        // A drop made while the deck is not interactive is ignored, and the dragged card keeps its
        // current state.
        if (!Interactive)
            return;

        if (null == dragGO)
            return;

        // The dragged object need not be a card; only a card button is reset to Deselected before
        // the drop is forwarded.
        var cardButton = dragGO.GetComponent<SessionDeckCardUIButton>();
        if(null != cardButton)
            cardButton.SetState(StateEnum.Deselected);

        DragDropHandler(dropGO, dragGO);
    }

    public void CurrentStageHasChanged(object sender, StageChangedEventArgs e)
    {
        // A null stage changes nothing. Tower cards are usable only in Build stages, while Magic,
        // Enchant, Booster and Other cards are usable only in Battle stages. Buttons without a
        // card item keep their state.
        if (e.CurrentStage != null)
        {
            foreach(var cardButton in DeckCards)
            {
                if (cardButton.cardCategory == CardCategories.Tower && cardButton.cardItem != null)
                    cardButton.SetState(e.CurrentStage.type == StageType.Build ? StateEnum.Normal : StateEnum.Disabled);
                else if (cardButton.cardCategory == CardCategories.Magic || cardButton.cardCategory == CardCategories.Enchant || cardButton.cardCategory == CardCategories.Booster || cardButton.cardCategory == CardCategories.Other)
                {
                    if(cardButton.cardItem != null)
                        cardButton.SetState(e.CurrentStage.type == StageType.Battle ? StateEnum.Normal : StateEnum.Disabled);
                }
                    
            }

            // The gold pass runs after the stage rules with moneyChanged false, so nothing
            // splashes. For cards it does not skip, it has the last word: an affordable card that
            // is not Selected ends Normal, whatever the stage rule set.
            float money = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
            UpdateAvailableCards(money, false);
        }
    }

    public void EnableDeck(bool enable)
    {
        _interactive = enable;
    }

    public void InitializeWithDeck()
    {
        // The list is appended to, not cleared, so a second call adds a second set of buttons.
        if (null == _deckCards)
            _deckCards = new List<SessionDeckCardUIButton>();
        
        _cardsGrid = GetComponentInChildren<UIGrid>();

        // Counts only filled slots, so empty slots leave no gap in button indices or hotkeys.
        int cardCounter = 0;

        var deck = ProfileManager.Instance.Profile.GetDeckSlots(cardsCategory);
        if (cardsCategory == CardCategories.Tower)
        {
            foreach (DeckSlot slot in deck)
            {
                if (slot.Card != null)
                {
                    GameObject card = (GameObject) Instantiate(deckCardPrefab, Vector3.zero, Quaternion.identity);
                    var cardButton = card.GetComponentInChildren<SessionDeckCardUIButton>();

                    cardButton.index = cardCounter;
                    // KeyCode 49 is Alpha1, so the first tower card answers to key 1, the second
                    // to key 2, and so on.
                    cardButton.inputController.key = (KeyCode)(49 + cardCounter);

                    // Removing the handler before adding it keeps it from being attached twice to
                    // the same button.
                    cardButton.onDragCardDelegate -= this.DragHandler;
                    cardButton.onDragCardDelegate += this.DragHandler;

                    // The button's info object is moved under the grid with its local position and
                    // scale reset. The grid is laid out again after each card, so the visual order
                    // follows the slot order.
                    cardButton.info.transform.parent = _cardsGrid.transform;
                    cardButton.info.transform.localPosition = Vector3.zero;
                    cardButton.info.transform.localScale = Vector3.one;
                    _cardsGrid.Reposition();

                    cardButton.onDropDelegate -= this.DragDropHandler;
                    cardButton.onDropDelegate += this.DragDropHandler;

                    // Initialisation comes after the delegates are wired and the button is placed
                    // in the grid.
                    cardButton.InitWithCardItemAndController(slot.Card, this);
                    _deckCards.Add(cardButton);

                    cardCounter++;
                }

            }
        }
        else
        {
            foreach (DeckSlot slot in deck)
            {
                if (slot.Card != null)
                {
                    GameObject card = (GameObject)Instantiate(deckCardPrefab, Vector3.zero, Quaternion.identity);
                    var cardButton = card.GetComponentInChildren<SessionDeckCardUIButton>();

                    cardButton.index = cardCounter;
                    // Only the first three cards get Q, W and E; a fourth or later card keeps
                    // whatever key the prefab set.
                    switch(cardCounter)
                    {
                        case 0:
                            cardButton.inputController.key = KeyCode.Q; break;
                        case 1:
                            cardButton.inputController.key = KeyCode.W; break;
                        case 2:
                            cardButton.inputController.key = KeyCode.E; break;
                    }

                    cardButton.onDragCardDelegate -= this.DragHandler;
                    cardButton.onDragCardDelegate += this.DragHandler;

                    cardButton.info.transform.parent = _cardsGrid.transform;
                    cardButton.info.transform.localPosition = Vector3.zero;
                    cardButton.info.transform.localScale = Vector3.one;
                    _cardsGrid.Reposition();

                    cardButton.onDropDelegate -= this.DragDropHandler;
                    cardButton.onDropDelegate += this.DragDropHandler;

                    cardButton.InitWithCardItemAndController(slot.Card, this);
                    _deckCards.Add(cardButton);

                    cardCounter++;
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the existing buttons in place from the same deck. A filled slot beyond the number
    /// of buttons is ignored, and the price is refreshed even for cards that are not playable.
    /// </summary>
    public void UpdateWithDeck()
    {
        var deck = ProfileManager.Instance.Profile.GetDeckSlots(cardsCategory);

        int cardIndex = 0;
        foreach (DeckSlot cardSlot in deck)
        {
            if (cardSlot.Card != null)
            {
                if (_deckCards.Count > cardIndex)
                {
                    SessionDeckCardUIButton localCardButton = _deckCards[cardIndex];
                    // A card that can be played and has no cooldown is disabled first, so it is
                    // re-initialised from a clean state. Cards with a cooldown stay as they are
                    // and are re-initialised below. Whether it can be played is read before that.
                    bool playable = (localCardButton.currentState != StateEnum.Disabled) && localCardButton.currentState != StateEnum.Locked && localCardButton.currentState != StateEnum.Blocked && localCardButton.currentState != StateEnum.Cooldown && localCardButton.currentState != StateEnum.Blank;
                    if (playable)
                    {
                        if (localCardButton.Cooldown == 0.0f)
                            localCardButton.SetState(StateEnum.Disabled);
                    }

                    if (playable)
                    {
                        localCardButton.InitWithCardItemAndController(cardSlot.Card, this);
                    }

                    localCardButton.Price = cardSlot.Card.Params.PriceInGame;

                    if (playable)
                    {
                        localCardButton.SetState(StateEnum.Normal);
                    }
                }

                cardIndex += 1;
            }
        }

        // When the panel is active, interactivity returns only after a delay. StartCoroutine runs
        // the coroutine up to its first yield at once, which sets _activationStarted. The
        // immediate branch below is therefore skipped, and the flag is set when the wait ends;
        // until then it keeps its previous value.
        _activationStarted = false;

        if (gameObject.activeSelf)
        {
            StartCoroutine(ActivateDeckPanelController());

            if (!_activationStarted)
            {
                _interactive = true;
            }
        }
        else
        {
            // An inactive object cannot run coroutines, so here the deck is made interactive at
            // once.
            _interactive = true;
        }
    }

    public void DeselectAll()
    {
        // Does nothing before the button list exists. Only Selected cards change, to Deselected.
        if (null != _deckCards)
        {
            foreach (var cardButton in _deckCards)
            {
                if (cardButton.currentState != StateEnum.Locked && cardButton.currentState != StateEnum.Blocked && cardButton.currentState != StateEnum.Cooldown && cardButton.currentState != StateEnum.Blank && cardButton.currentState != StateEnum.FreeBlank)
                {
                    if (cardButton.currentState == StateEnum.Selected)
                        cardButton.SetState(StateEnum.Deselected);
                } 
            }
        }
    }
    #endregion

    #region Events
    public void DeckCardSentEventHandler(object sender, DeckCardEventArgs evtArgs)
    {
        SessionDeckCardUIButton deckCard = sender as SessionDeckCardUIButton;
        // Senders that are not card buttons are ignored.
        if(null != deckCard)
        {
            //сперва доводим до deselected состояния все другие карты в сессии
            foreach (var deckCardButton in _deckCards)
            {
                // Every card, the sender included, gets the event with the sending card as
                // argument.
                deckCardButton.DeckCardSentEventHandler(deckCard, evtArgs);
            }

            //затем переводим карту в информированное состояние - рассказываем о ней всем заинтересованным сторонам
            onDeckCardEvent(this, evtArgs);
        }
    }

    public void DragHandler(object dragObject, EventArgs e)
    {
        if (null != onDragCardDelegate)
            onDragCardDelegate(dragObject, e);
    }

    public void DragDropHandler(GameObject dropGO, GameObject dragGO)
    {
        if (null != onDropCardDelegate)
            onDropCardDelegate(dropGO, EventArgs.Empty);
    }
    #endregion

    /// <summary>
    /// Waits the number of seconds stored under deckPanelActivateTimeout in GlobalPreferences, then
    /// enables the deck.
    /// </summary>
    IEnumerator ActivateDeckPanelController()
    {
        _activationStarted = true;
        yield return new WaitForSeconds(GlobalPreferences.Instance.GetValue("deckPanelActivateTimeout").ToFloat());
        _interactive = true;
        _activationStarted = false;
    }

    #region Eventhandlers

    private void ModFieldValueHasChanged(object sender, EventArgs e)
    {
        ModifierField field = (e as ModifierFieldChangeEventArgs).field;
        // Only gold changes matter. The new value is passed with moneyChanged true, which lets a
        // newly affordable Disabled card splash.
        if (null != field && field.modType == ModifierFieldTypes.Gold)
        {
            UpdateAvailableCards(field.modValue, true);
        }
    }

    /// <summary>
    /// Re-rates each card that is not Locked, Blocked, Cooldown, Blank or FreeBlank against the
    /// given gold, and first refreshes its upkeep level from the map by card key. moneyChanged is
    /// true for gold events and false for stage and resume refreshes.
    /// </summary>
    public void UpdateAvailableCards(float money, bool moneyChanged)
    {
        if (null != _deckCards)
        {
            foreach (var cardButton in _deckCards)
            {
                if (cardButton.currentState != StateEnum.Locked && cardButton.currentState != StateEnum.Blocked && cardButton.currentState != StateEnum.Cooldown && cardButton.currentState != StateEnum.Blank && cardButton.currentState != StateEnum.FreeBlank)
                {
                    cardButton.UpkeepLevel = MapManager.Instance.GetUpkeepLevel(cardButton.cardItem.Key);

                    // Example: with price 50 and gold 60, a gold event turns a Disabled card
                    // Normal and splashes it. A Selected card stays Selected.
                    if (cardButton.Price <= money)
                    {
                            if (cardButton.currentState != StateEnum.Selected)
                            {
                                if(moneyChanged)
                                {
                                    if (cardButton.currentState == StateEnum.Disabled || cardButton.currentState == StateEnum.Cooldown)
                                        cardButton.Splash();
                                }

                                cardButton.SetState(StateEnum.Normal);
                            }
                    }
                    else
                    {
                        // An unaffordable card with zero cooldown is disabled, for example price
                        // 100 with gold 40. A card with a cooldown value is not disabled for lack
                        // of gold; on a refresh that is not a gold event, a Disabled one is put
                        // back to Normal.
                        if(cardButton.Cooldown == 0.0f)
                            cardButton.SetState(StateEnum.Disabled);
                        else
                        {
                            if(!moneyChanged)
                            {
                                if (cardButton.currentState == StateEnum.Disabled || cardButton.currentState == StateEnum.Cooldown)
                                    cardButton.SetState(StateEnum.Normal);
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Initialized reads prices and cooldowns from pooled entities. A pause leaving
    /// TalkNotification, Resume and GameOver change card states, and GameOver and Reset turn
    /// interaction off.
    /// </summary>
    private void GameStateHasChanged(GameStates gameState, EventArgs e)
    {
        if (gameState == GameStates.Initialized)
        {
            if (null != _deckCards)
            {
                foreach (var cardItemButton in _deckCards)
                {
                    GameEntity entity = null;
                    // Locked and Blank cards are not priced. Only the Tower and Magic categories
                    // look up an entity, so cards of other categories keep their existing price.
                    if (cardItemButton.currentState != StateEnum.Locked && cardItemButton.currentState != StateEnum.Blank)
                    {
                        if (cardItemButton.cardCategory == CardCategories.Tower)
                        {
                            // A pooled entity is taken out only to read its gold cost and
                            // cooldown, and is given back below.
                            entity = (GameEntity)MapManager.Instance.TowerPool.GetFreeObject(tower => tower.towerType == cardItemButton.cardItem.Key, cardItemButton.cardItem.Key);
                        }
                        else if (cardItemButton.cardCategory == CardCategories.Magic)
                        {
                            entity = (GameEntity)MapManager.Instance.MagicPool.GetFreeObject(magic => magic.magicType == cardItemButton.cardItem.Key, cardItemButton.cardItem.Key);
                        }

                        if(null != entity)
                        {
                            if (entity.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Gold))
                            {
                                // Abs makes the price positive whatever sign the gold field
                                // carries, so -30 gives a price of 30.
                                cardItemButton.Price = Mathf.Abs(entity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
                            }

                            if (entity.entityType == GameEntityTypes.Magic)
                            {
                                if (entity.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Cooldown))
                                {
                                    // Only magic entities set a cooldown. OriginalCooldown keeps
                                    // this value, because Cooldown can later be overwritten with
                                    // the global magic cooldown.
                                    cardItemButton.Cooldown = entity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Cooldown).modValue;
                                    cardItemButton.OriginalCooldown = cardItemButton.Cooldown;
                                }
                            }
                            if (cardItemButton.cardCategory == CardCategories.Tower)
                            {
                                MapManager.Instance.TowerPool.ReleaseObject((BaseTowerEntity)entity);
                            }
                            else if (cardItemButton.cardCategory == CardCategories.Magic)
                            {
                                MapManager.Instance.MagicPool.ReleaseObject((BaseMagicEntity)entity);
                            }
                        }
                    }
                }
            }
        }
        else if (gameState == GameStates.Pause)
        {
            // Only a pause whose previous play state was TalkNotification restores cards; other
            // pauses change nothing here. Cards that are in a blocking or Disabled state are left
            // alone.
            if (e is GamePlayStateEventArgs
                && (e as GamePlayStateEventArgs).prevState == GamePlayStates.TalkNotification)
            {
                foreach (var cardItemButton in _deckCards)
                {
                    if (cardItemButton.currentState != StateEnum.Locked && cardItemButton.currentState != StateEnum.Blocked && cardItemButton.currentState != StateEnum.Cooldown && cardItemButton.currentState != StateEnum.Blank && cardItemButton.currentState != StateEnum.FreeBlank && cardItemButton.currentState != StateEnum.Disabled)
                    {
                        cardItemButton.SetState(StateEnum.Normal);
                    }
                }
            }
        }
        else if (gameState == GameStates.Resume )
        {
            // Resume re-rates cards against the current gold, without splash.
            float money = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
            UpdateAvailableCards(money, false);
        }
        else if (gameState == GameStates.GameOver)
        {
            // Playable cards are disabled and the deck stops accepting drops. Cards already in a
            // blocking state keep that state.
            foreach (var cardItemButton in _deckCards)
            {
                if (cardItemButton.currentState != StateEnum.Locked && cardItemButton.currentState != StateEnum.Blocked && cardItemButton.currentState != StateEnum.Cooldown && cardItemButton.currentState != StateEnum.Blank && cardItemButton.currentState != StateEnum.FreeBlank && cardItemButton.currentState != StateEnum.Disabled)
                {
                    cardItemButton.SetState(StateEnum.Disabled);
                }
            }

            _interactive = false;
        }
        else if (gameState == GameStates.Reset)
        {
            _interactive = false;
        }
    }

    private void CameraFocusHasChanged(object sender, EventArgs e)
    {
        CameraManager cameraManager = sender as CameraManager;
        // The deck accepts drops only while the camera is not focused, and this replaces whatever
        // other paths set.
        _interactive = !cameraManager.Focused;
    }

    private void GamePlayStateHasChanged(GamePlayStates playState, EventArgs e)
    {
        // After a tower is built, or an enchant or magic is applied, any Selected card is
        // deselected.
        if (   playState == GamePlayStates.BuiltTower 
            || playState == GamePlayStates.ApplyEnchant 
            || playState == GamePlayStates.ApplyMagic)
        {
            foreach (var cardItemButton in _deckCards)
            {
                if (cardItemButton.currentState == StateEnum.Selected)
                {
                    cardItemButton.SetState(StateEnum.Deselected);
                }

                // Cooldowns start only for EntitySelectedEventArgs. Recharging defaults to on, and
                // follows ConsoleManager.ActiveRecharge when a console manager exists.
                if (e is EntitySelectedEventArgs && e != EventArgs.Empty)
                {
                    var isRecharging = true; // заряжаем всегда
                    if (ConsoleManager.Instance != null)
                        isRecharging = ConsoleManager.Instance.ActiveRecharge;

                    // The card whose key matches the used entity enters its own cooldown. On
                    // ApplyMagic, each other magic card that has a cooldown value and is not
                    // already cooling down gets the globalMagicCooldown preference as its
                    // Cooldown, so casting one spell puts the other spells on the shared timer.
                    if((e as EntitySelectedEventArgs).selectedType == cardItemButton.cardItem.Key && cardItemButton.Cooldown > 0 && isRecharging != false)
                    {
                        cardItemButton.SetState(StateEnum.Cooldown);
                    }
                    else if(playState == GamePlayStates.ApplyMagic && cardItemButton.cardCategory == CardCategories.Magic && cardItemButton.currentState != StateEnum.Cooldown && cardItemButton.Cooldown > 0)
                    {
                        if (isRecharging)
                        {
                            cardItemButton.Cooldown = GlobalPreferences.Instance.GetValue("globalMagicCooldown").ToFloat();
                            cardItemButton.SetState(StateEnum.Cooldown);
                        }
                    }
                }
            }
        }
        else if (playState == GamePlayStates.None)
        {
            // With no play action running, cards that are not in a blocking or Disabled state
            // return to Normal.
            foreach (var cardItemButton in _deckCards)
            {
                if (cardItemButton.currentState != StateEnum.Locked && cardItemButton.currentState != StateEnum.Blocked && cardItemButton.currentState != StateEnum.Cooldown && cardItemButton.currentState != StateEnum.Blank && cardItemButton.currentState != StateEnum.FreeBlank && cardItemButton.currentState != StateEnum.Disabled)
                {
                    cardItemButton.SetState(StateEnum.Normal);
                }
               
            }
        }
    }
}
