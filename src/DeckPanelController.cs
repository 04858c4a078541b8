/*
 * Drives the in-game card decks for touch and gamepad. Awake gathers the child deck panels and
 * hooks their card, drag and drop events. It sizes each deck's collider, links every card into one
 * left-right gamepad ring under an added PadPanelController, and fixes the x of tweens aimed at
 * the decks. Card events then reach DeckCardSentEventHandler, which deselects the other decks and
 * switches the play state or the info card. LateUpdate maps the gamepad B button onto the same
 * info card, pausing and resuming, and game state changes refresh the decks or drop the dragged
 * card.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class DeckPanelController : Mediator
{
	public int CardsNum;
    public GameObject deckCardPrefab;
    public GameObject infoCardPrefab;
    public UnityEngine.Vector2 dragCardThreshold = new UnityEngine.Vector2(25, 35);
    public UnityEngine.Vector3 dragCardOffsetFromFinger = new UnityEngine.Vector3(0, 40, -50);
    /// <summary>
    /// Категрия карт, по которой будет отображаться deck
    /// </summary>
    public com.fenbenix.td.core.CardCategories cardsCategory;
	public float CardWidth = 57f;
	public float CardHeight = 68f;
	public Vector3 startPosition = Vector3.zero;
	/// <summary>
	/// Raised with the selected card item after a tower, magic or enchant selection has switched
	/// the play state.
	/// </summary>
	public System.EventHandler<EntitySelectedEventArgs> onCardSelected;

	private UIGrid _cardsGrid;
	private SessionDeckCardUIButton _dragCard;
	/// <summary>
	/// Выбранная карта
	/// </summary>
    public SessionDeckCardUIButton _selectedCard;
	public InfoCardController infoCardController;
	private SessionDeckCardUIButton deckCardSelected;
    private PadPanelController padManager;
    /// <summary>
    /// lastTower and lastMagic are seeded in Awake and refreshed by the SetLast and CheckEnable
    /// methods; the ShowLastUsed methods click them.
    /// </summary>
    public SessionDeckCardUIButton lastTower;
    public SessionDeckCardUIButton lastMagic;
    public SessionDeckCardUIButton lastSelectedTower;
    public SessionDeckCardUIButton lastSelectedMagic;
    /// <summary>
    /// All cards in ring order: the second deck's cards first, then the first deck's.
    /// </summary>
    public List<SessionDeckCardUIButton> list;
    private InfoCardController.InfoCardModes _infoCardMode;
    private List<SessionDeckUIPanelController> _decksList;
	
	/// <summary>
	/// Set by DragHandler and cleared by DropHandler and by some game state changes.
	/// </summary>
	public SessionDeckCardUIButton DragCard
	{
		get { return _dragCard; }
	}
	
	public List<SessionDeckUIPanelController> DeckList
	{
		get { return _decksList; }
	}
	
	public override void Awake()
	{
		if (Application.isPlaying)
		{
			base.Awake();	
		}
		
		List<SessionDeckUIPanelController> templist;
		// Collected first because every later step in Awake walks this list.
		templist = new List<SessionDeckUIPanelController>(this.GetComponentsInChildren<SessionDeckUIPanelController>());
		_decksList = templist;
        // The pad manager is added at runtime. Only the bumpers move the selection, and cards are
        // activated with OnClick.
        this.gameObject.AddComponent<PadPanelController>();
        padManager = this.gameObject.GetComponent<PadPanelController>();

        padManager.NeedToDefaultSelectFE = true;

        padManager.actionForSelect = AnimationOrTween.Trigger.OnClick;


        padManager.KeyForMoveRight = ControllerButtons.BUMPER_RIGHT;
        padManager.KeyForMoveLeft = ControllerButtons.BUMPER_LEFT;
        padManager.KeyForMoveDown = ControllerButtons.NONE;
        padManager.KeyForMoveDown = ControllerButtons.NONE;
        padManager.KeyForInput = ControllerButtons.NONE;
        
        padManager.AnalogClickToDown = ControllerAnalogClick.NONE;
        padManager.AnalogClickToLeft = ControllerAnalogClick.NONE;
        padManager.AnalogClickToRight = ControllerAnalogClick.NONE;
        padManager.AnalogClickToUP = ControllerAnalogClick.NONE;

        padManager.ForceCheck = true;

		_infoCardMode = InfoCardController.InfoCardModes.InfoMode;
		// Unsubscribed in OnDestroy, and only when the GameManager still exists.
		GameManager.Instance.onStateChanged += GameStateHasChanged;
        list = new List<SessionDeckCardUIButton>();
        foreach (SessionDeckUIPanelController temp in _decksList)
		{
			temp.onDeckCardEvent += DeckCardSentEventHandler;
			temp.parentDeckController = this;
			// Each deck is initialized here, before its DeckCards are read to build the pad ring.
			temp.InitializeWithDeck();
			temp.onDragCardDelegate += DragHandler;
			temp.onDropCardDelegate += DropHandler;

			// ручное растягивание коллайдера
			var cardsT = temp.transform.FindChild("Cards");
			if (cardsT != null)
			{
				var rubberDeck = cardsT.GetComponent<RubberDeckBackground>();
				if (rubberDeck != null)
				{
					var width = rubberDeck.CalcRubber();
					var collider = temp.GetComponent<BoxCollider>();
					if (collider != null)
					{
						// The collider spans local x from 0 to the rubber width: a width of 300
						// gives size 300 and centre 150.
						collider.size = new Vector3(width, collider.size.y, collider.size.z);
						collider.center = new Vector3(width/2, collider.center.y, collider.center.z);
					}
				}
			}
        }
        // Needs at least two decks and a card in the first deck, since list[0], list[Count - 1]
        // and the first deck's first card are read below.
        list.AddRange(_decksList[1].DeckCards);
        list.AddRange( _decksList[0].DeckCards);
        PadControllerClick Temp=null;
        // Each card gets a PadControllerClick linked both ways to the previous card: for cards A,
        // B, C this links A with B and B with C.
        foreach (SessionDeckCardUIButton currentdeck in list) 
        {
            currentdeck.gameObject.AddComponent<PadControllerClick>();
            PadControllerClick C = currentdeck.GetComponent<PadControllerClick>();
            C.Key = ControllerButtons.NONE;
            C.AxisToClick = ControllerAnalogClick.NONE;
            if (Temp != null)
            {
                Temp.right = C;
                C.left = Temp;
            }
            Temp = C;
        }

      
        // Closes the chain into a ring, so moving right from the last card reaches the first and
        // moving left from the first reaches the last.
        list[0].GetComponent<PadControllerClick>().left = list[list.Count - 1].GetComponent<PadControllerClick>();
        list[list.Count - 1].GetComponent<PadControllerClick>().right = list[0].GetComponent<PadControllerClick>();

        padManager.firstElement= list[0].GetComponent<PadControllerClick>();
        // The ring starts at list[0], which also seeds lastTower; lastMagic starts at the first
        // deck's first card.
        lastTower = padManager.firstElement.GetComponent<SessionDeckCardUIButton>();
        lastMagic = _decksList[0].DeckCards[0];
        EqualizationStruct equalPanel = GetComponent<EqualizationStruct>();
        if (equalPanel != null)
        {
            // Positions are reset before the tween values below copy each deck's x.
            equalPanel.ResetupPosition();
        }
	    foreach (var deck in _decksList)
	    {
	        // Relies on the grandparent transform existing, even when it holds no tween container.
	        var tpContainer = transform.parent.parent.gameObject.GetComponent<UITweenContainer>();
	        if (tpContainer != null)
	        {
	            foreach (var v3 in tpContainer.vector3Tweens)
	            {
	                if (null != v3.target && v3.target.gameObject == deck.gameObject)
	                {
	                    // Pinning both ends of x to the current position leaves this deck's tweens
	                    // with only vertical motion.
	                    v3.from.x = deck.transform.localPosition.x;
	                    v3.to.x = deck.transform.localPosition.x;
	                    if (0 == deck.DeckCards.Count)
	                    {
	                        // An empty deck tweens down to y -80 instead.
	                        v3.to.y = -80;
	                    }
	                }
	            }
	        }
	    }
        	// задаем глубину инфокарте
		infoCardController.transform.localPosition = new Vector3(infoCardController.transform.localPosition.x, infoCardController.transform.localPosition.y, -120);
	}

    public void ShowLastUsedTower()
    {
        // Sends the pad manager's select trigger name, OnClick, with true as the argument; a card
        // without that method is ignored.
        if (lastTower != null)
            lastTower.SendMessage(padManager.actionForSelect.ToString(),true, SendMessageOptions.DontRequireReceiver);
     
    }

  public void ShowLastUsedMagic()
    {
        if (lastMagic != null)
            lastMagic.SendMessage(padManager.actionForSelect.ToString(), true, SendMessageOptions.DontRequireReceiver);

    }

  public override void Start()
    {
        base.Start();
        // Hidden at start so it only appears through card events or the B button.
        infoCardController.Hide();
    }

    public void DragHandler(object dragObject, EventArgs e)
	{
		// Anything that is not a deck card button yields null, as if nothing were dragged.
		_dragCard = dragObject as SessionDeckCardUIButton;
	}
	
	public void DropHandler(object dragObject, EventArgs e)
	{
		_dragCard = null;
	}
	
	/// <summary>
	/// Обновляет deck panel с данными из deck манагера
	/// </summary>
	public void UpdateDeckPanelWithDeck()
	{
		foreach (SessionDeckUIPanelController currentDeck in _decksList)
		{
			currentDeck.UpdateWithDeck();
		}
	}
   public void SetLastMagic()
	{
		// Takes the first selected magic card in ring order; if none is selected, lastMagic keeps
		// its value.
		foreach (SessionDeckCardUIButton card in list)
		{
			if (card.IsSelected==true && card.cardCategory == com.fenbenix.td.core.CardCategories.Magic)
            {
                
                lastMagic = card;
                
				return;
			}
		}
	}
    public void SetLastTower()
    {
        // Same search for tower cards.
        foreach (SessionDeckCardUIButton card in list)
        {
            if (card.IsSelected == true && card.cardCategory == com.fenbenix.td.core.CardCategories.Tower)
            {
                lastTower = card;
               
                return;
            }
        }
    }
    /// <summary>
    /// Like SetLastTower, but reports whether a selected tower card was found.
    /// </summary>
    public bool CheckEnableTower()
    {
        foreach (SessionDeckCardUIButton card in list)
        {
            if (card.IsSelected == true && card.cardCategory == com.fenbenix.td.core.CardCategories.Tower)
            {
                lastTower = card;
               
                return true;
            }
        }
        return false;
    }
  /// <summary>
  /// Magic counterpart of CheckEnableTower; enchant cards never count.
  /// </summary>
  public bool CheckEnableMagic()
    {
          foreach (SessionDeckCardUIButton card in list)
        {
            if (card.IsSelected == true && card.cardCategory == com.fenbenix.td.core.CardCategories.Magic)
            {
                lastMagic = card;
                return true;
            }
        }
          return false;
    }
	/// <summary>
	/// Обработчик ивентов от кардов
	/// </summary>
	public void DeckCardSentEventHandler(object sender, DeckCardEventArgs evtArgs)
	{
		SessionDeckUIPanelController senderDeck = sender as SessionDeckUIPanelController;
		SessionDeckCardUIButton sourceCard = evtArgs.SourceCard;
		// Recorded before the sender check, so even non-deck senders change the card that
		// LateUpdate opens.
		_selectedCard = sourceCard;

		if (null != senderDeck)
		{
			// Only one deck holds a selection: every other deck is cleared on each event.
			foreach (SessionDeckUIPanelController deck in _decksList)
			{
				if (deck != senderDeck)
				{
					deck.DeselectAll();
				}
			}

			// A Select without a GameManager does nothing beyond the deselection.
			if (evtArgs.CardEvent == DeckCardEvents.Select && GameManager.Exists)
		    {
                // Cards of other categories fall through both checks and change no play state.
                if (sourceCard.cardCategory == com.fenbenix.td.core.CardCategories.Tower)
                {
					if (infoCardController.IsShowed)
							infoCardController.Hide();

					// если повторно выбрана та же карта - то она деселектится
					GameManager.Instance.SetPlayState(com.fenbenix.td.core.GamePlayStates.BuildingTower, new EntitySelectedEventArgs(sourceCard.cardItem), (sourceCard.cardItem == MapManager.Instance.SelectedItem ? false : true));
	                if (onCardSelected != null)
	                {
	                    onCardSelected(this, new EntitySelectedEventArgs(sourceCard.cardItem));
	                }
                }

                // Enchant cards map to ApplyingEnchant and magic cards to ApplyingMagic; the last
                // argument is false when the card is already the map's selected item.
                if (sourceCard.cardCategory == com.fenbenix.td.core.CardCategories.Magic || sourceCard.cardCategory == com.fenbenix.td.core.CardCategories.Enchant)
                {
					if (infoCardController.IsShowed)
							infoCardController.Hide();

					// если повторно выбрана та же карта - то она деселектится
					GameManager.Instance.SetPlayState(sourceCard.cardCategory == com.fenbenix.td.core.CardCategories.Enchant ? com.fenbenix.td.core.GamePlayStates.ApplyingEnchant : com.fenbenix.td.core.GamePlayStates.ApplyingMagic, new EntitySelectedEventArgs(sourceCard.cardItem), (sourceCard.cardItem == MapManager.Instance.SelectedItem ? false : true));
	                if (onCardSelected != null)
	                {
	                    onCardSelected(this, new EntitySelectedEventArgs(sourceCard.cardItem));
	                }
                }
            }
            else if (evtArgs.CardEvent == DeckCardEvents.Info)
            {
				// Info clears the play state before showing the card at its check sprite;
				// InfoTablet shows it without touching the play state.
				GameManager.Instance.SetPlayState(com.fenbenix.td.core.GamePlayStates.None, EventArgs.Empty, false);
				infoCardController.Show(sourceCard.cardItem, _infoCardMode, sourceCard.CardButton.checkSprite.transform);
            }
            else if (evtArgs.CardEvent == DeckCardEvents.InfoTablet)
			{
				infoCardController.Show(sourceCard.cardItem, _infoCardMode, sourceCard.CardButton.checkSprite.transform);
			}
			else if (evtArgs.CardEvent == DeckCardEvents.UnInfo)
			{
				infoCardController.Hide();
			}
		}
	}
	
	private void OnDestroy()
    {
        if (GameManager.Exists)
        {
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
        }
	}

    public override void LateUpdate()
    {
        // Pad input is handled only while at least one pad is connected.
        if (PadControllerManager.Instance.PadCount() > 0)
        {
            // B first cancels AlterTower; otherwise it opens the info card for the selected card
            // when that card's collider is active for the pad.
            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTB) && GameManager.Instance.currentPlayState == com.fenbenix.td.core.GamePlayStates.AlterTower)
                GameManager.Instance.SetPlayState(com.fenbenix.td.core.GamePlayStates.None, EventArgs.Empty, false);
            else if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTB) && _selectedCard != null && !infoCardController.IsShowed && NGUITools.CheckAvtiveForGamePad(_selectedCard.GetComponent<BoxCollider>()))
            {
               GameManager.Instance.SetPlayState(com.fenbenix.td.core.GamePlayStates.None, EventArgs.Empty, false);
			   GameManager.Instance.SetState(com.fenbenix.td.core.GameStates.Pause, EventArgs.Empty);
               infoCardController.Show(_selectedCard.cardItem, _infoCardMode, _selectedCard.CardButton.checkSprite.transform);
               // Returning keeps the hide check below from closing the card in the same frame it
               // opened.
               return;
            }
            // A later B press closes the card and resumes the paused game.
            if (PadControllerManager.Instance.isPressed(ControllerButtons.BUTB) && infoCardController.IsShowed)
            {
                infoCardController.Hide();
				GameManager.Instance.SetState(com.fenbenix.td.core.GameStates.Resume, EventArgs.Empty);
            }
        }
    }

	private void GameStateHasChanged(com.fenbenix.td.core.GameStates gameState, EventArgs e)
	{
		if (gameState == com.fenbenix.td.core.GameStates.Start)
		{
			foreach (SessionDeckUIPanelController deck in _decksList)
			{
				deck.UpdateWithDeck();
			}
		}
		else if (gameState == com.fenbenix.td.core.GameStates.Pause)
		{
			if (e is GamePlayStateEventArgs)
			{
				// Only a pause coming from a talk notification drops the dragged card.
				if (((GamePlayStateEventArgs) e).prevState == com.fenbenix.td.core.GamePlayStates.TalkNotification)
				{
					_dragCard = null;
				}
			}
		}
		else if (gameState == com.fenbenix.td.core.GameStates.Reset || gameState == com.fenbenix.td.core.GameStates.GameOver || 
			gameState == com.fenbenix.td.core.GameStates.StageOver)
		{
			// Reset, game over and stage over always drop any dragged card.
			_dragCard = null;
		}
	}
}
