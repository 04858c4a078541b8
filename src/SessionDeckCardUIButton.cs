/*
 * Drives one card slot in the in-session deck bar: it shows the card's icon, rarity frame,
 * evolution badge, price or cooldown, and turns clicks, presses, drags and drops into state
 * changes and events. Every visual change goes through SetState, which switches sprites, colliders
 * and the checkbox for a StateEnum value and remembers it in _currentState. Update runs the
 * cooldown countdown and the press-and-hold timer. GameManager state changes reset the card on
 * Reset and show or hide the info button on Pause and Resume. The parent
 * SessionDeckUIPanelController receives Select and Info events and, through
 * DeckCardSentEventHandler, lets the other cards react to a card that was chosen.
 */
using UnityEngine;
using System;

public class SessionDeckCardUIButton : Mediator
{
    /// <summary>
    /// Exposed to the inspector; nothing in this class reads it.
    /// </summary>
    public UIAtlasObject[] Atlases;

    /// <summary>
    /// Copied from the card's Params in InitWithCardItem; Magic cards show an hourglass icon in
    /// place of the price icon.
    /// </summary>
    private com.fenbenix.td.core.CardCategories _cardCategory;
    private UISprite _iconSprite;
    private UITweenContainer _splash;
    private UICheckbox _cardButton;
    private UITweener _checkSpriteTween;
    private UISprite _lockSprite;
    private IconTextFieldController _priceTextField;
    /// <summary>
    /// Seconds elapsed in the running cooldown; counts up from 0 while the game is in Play and is
    /// compared with Cooldown in Update.
    /// </summary>
    private float _currentCooldown;
    private com.fenbenix.td.model.Card _cardItem;
    private UIFilledSprite _cooldownProgressBar;
    private UISprite _unlockedLockSprite;
    private UISprite _blink;
    private UISprite _border;
    private UISprite _evolBlob;
    private UISprite _infoButton;

    /// <summary>
    /// The "Price" child object; hidden in the Blank, FreeBlank and Locked states and shown again
    /// in Normal.
    /// </summary>
    private GameObject _priceContainer;

    private BoxCollider _eventCollider;
    private BoxCollider _infoCollider;

    /// <summary>
    /// Set once a drag passes the movement threshold in OnCardDrag; cleared by Normal, Deselected
    /// and Disabled, and it stops the hold timer in Update.
    /// </summary>
    private bool _dragging;

    /// <summary>
    /// Seconds the card has been held; Update compares it with _holdDelay to raise an Info event on
    /// a long press.
    /// </summary>
    private float _pressTimer;

    private bool _pressed;

    /// <summary>
    /// Icon tint taken in Awake, before any darkening, so DarkIconSprite and the Normal, Selected
    /// and Deselected states can restore it.
    /// </summary>
    private Color _defaultIconColor;

    /// <summary>
    /// Local position taken at the end of InitWithCardItem; the states themselves reset y and z to
    /// 0 directly rather than reading it.
    /// </summary>
    private Vector3 _defaultPosition;
    private Vector3 _startDragPosition;

    // Card price
    private SecureFloat _price = SecureFloat.Zero;
    /// <summary>
    /// Base price before upkeep; the Price setter stores it only while the current price is 0, so
    /// later upkeep markups never overwrite it.
    /// </summary>
    private SecureFloat _defaultPrice = SecureFloat.Zero;
    private SecureFloat _cooldown = SecureFloat.Zero;
    /// <summary>
    /// Cooldown length to return to; Update copies it back into Cooldown when a cooldown ends and
    /// the Reset game state does the same.
    /// </summary>
    private SecureFloat _cooldownCopy = SecureFloat.Zero;


    // Callbacks
    public delegate void OnDropDelegate(GameObject dropGO, GameObject dragGO);
    public delegate void OnDragDelegate(GameObject go, Vector2 delta);

    public int index;

    public GameObject PriceIncresePref;
    public event OnDropDelegate onDropDelegate;
    public event OnDragDelegate onDragDelegate;
    public event EventHandler onDragCardDelegate;

    [HideInInspector]
    public SessionDeckUIPanelController parentDeckController = null;

    [SerializeField]
    private StateEnum _currentState;

    private bool _blocked = false;
    /// <summary>
    /// Latched when a drag reaches the screen edge; further drag events are ignored until the next
    /// press clears it in OnCardPress.
    /// </summary>
    private bool _outOfScreen = false;

    [HideInInspector]
    public bool IsSelected
    {
        // True only when a checkbox exists and is checked.
        get { return (null != _cardButton && _cardButton.isChecked) ? true : false; }
    }

    //extra properties
    public com.fenbenix.td.core.CardCategories cardCategory
    {
        get
        {
            return _cardCategory;
        }
    }

    public StateEnum currentState
    {
        get
        {
            return _currentState;
        }
    }

    public Vector3 defaultPosition
    {
        get
        {
               return _defaultPosition;
        }
    }

    public Vector3 StartDragPosition
    {
        get
        {
            return _startDragPosition;
        }
        set
        {
            _startDragPosition = value;
        }
    }

    // iconSprite property
    public UISprite iconSprite 
    { 
        get 
        { 
            return _iconSprite; 
        }
        set
        {
            _iconSprite = value;
        }
    }

    // Price property
    public float Price 
    { 
        get 
        { 
            return _price.Value; 
        } 
        set 
        {
            // Only the first non-zero assignment becomes the default price; for example setting 10
            // and then 13 leaves _defaultPrice at 10.
            if (_price.Value == 0) 
            {
                _defaultPrice = new SecureFloat(value); // set price once
            }

            _price = new SecureFloat(value);

            // update price label
            _priceTextField.label.text = (value > 0) ? Mathf.CeilToInt(value).ToString() : string.Empty;
        }
    }
	
    // Cooldown property
    public float Cooldown 
    { 
        get 
        { 
            return _cooldown.Value; 
        } 
        set 
        {
            // The same label shows the cooldown, rounded down, so 4.7 shows as "4".
            _cooldown = new SecureFloat(value); 

            // update cooldown label
            _priceTextField.label.text = (value > 0) ? Mathf.FloorToInt(value).ToString() : string.Empty;
        }
    }

    // OriginalCooldown property
    public float OriginalCooldown 
    { 
        get 
        { 
            return _cooldownCopy.Value; 
        } 
        set 
        {
            // Stored without touching the label; read back when a cooldown finishes and on the
            // Reset game state.
            _cooldownCopy = new SecureFloat(value); 
        }
    }

    public com.fenbenix.td.model.Card cardItem
    {
        get
        {
            return _cardItem;
        }
    }

    public UICheckbox CardButton
    {
        get
        {
            return _cardButton;
        }
    }

    public bool IsDragging
    {
        get
        {
            return _dragging;
        }
    }

	// overrides

    public override void Awake()
    {
        // Runs the Mediator setup first, which is assumed to prepare info before the child lookups
        // below use it.
        base.Awake();

        // The subscription is removed in OnDestroy.
        GameManager.Instance.onStateChanged += GameStateHasChanged;

        // Each visual part is found by child name under info and then as a component in that child
        // or below it.
        _iconSprite = SearchForGameObject(info.transform, "CardSprite").GetComponentInChildren<UISprite>();

        _splash = SearchForGameObject(info.transform, "Splash").GetComponentInChildren<UITweenContainer>();

        _defaultIconColor = _iconSprite.color;

        _lockSprite = SearchForGameObject(info.transform, "LockSprite").GetComponentInChildren<UISprite>();

        _priceTextField = SearchForGameObject(info.transform, "Price").GetComponentInChildren<IconTextFieldController>();

        _cooldownProgressBar = SearchForGameObject(info.transform, "CooldownBar").GetComponentInChildren<UIFilledSprite>();

        _unlockedLockSprite = SearchForGameObject(info.transform, "LockUnlocked").GetComponentInChildren<UISprite>();

        _blink = SearchForGameObject(info.transform, "Blink").GetComponentInChildren<UISprite>();

        _border = SearchForGameObject(info.transform, "Border").GetComponentInChildren<UISprite>();

        _evolBlob = SearchForGameObject(info.transform, "EvolBlob").GetComponentInChildren<UISprite>();

        _priceContainer = SearchForGameObject(info.transform, "Price").gameObject;

        // Without a UICheckbox on this object the click, press, drag and drop handlers are never
        // hooked up.
        _cardButton = this.GetComponent<UICheckbox>();

        _eventCollider = GetComponent<BoxCollider>();

        if (null != _cardButton)
        {
            // The check sprite's tween is switched off in the Blank, FreeBlank, Blocked and Locked
            // states.
            _checkSpriteTween = _cardButton.checkSprite.GetComponent<UITweener>();
            
            UIEventListener.Get(_cardButton.gameObject).onClick += OnCardClick;
            UIEventListener.Get(_cardButton.gameObject).onPress += OnCardPress;
            UIEventListener.Get(_cardButton.gameObject).onDrag += OnCardDrag;
            UIEventListener.Get(_cardButton.gameObject).onDrop += OnCardDrop;
        }

        // The info button starts hidden and unclickable; the Pause game state and the Info card
        // state reveal it.
        _infoButton = SearchForGameObject(info.transform, "InfoButton").GetComponent<UISprite>();
        _infoButton.enabled = false;
        _infoCollider = _infoButton.GetComponent<BoxCollider>();
        _infoCollider.enabled = false;

        inputController = base.gameObject.GetComponent<InputController>();
        // Hold time from global preferences that makes a long press count as an info request.
        _holdDelay = GlobalPreferences.Instance.GetValue("holdDelay").ToFloat();
    }

    private void OnDestroy()
    {
        if (GameManager.Exists)
        {
            // Guarded so that destroying this card while the game manager is already gone does not
            // create or touch it.
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
        }
    }

    public override void Update()
    {
        base.Update();

        if (GameManager.Exists)
        {
            // The cooldown keeps its on-screen progress while paused but only advances in the Play
            // game state. Example with Cooldown 5 after 2.3 s: fill (5 - 2.3) / 5 = 0.54 and the
            // label shows 2.
            if (_currentState == StateEnum.Cooldown)         
            {
                if (GameManager.Instance.currentGameState == com.fenbenix.td.core.GameStates.Play)
                {   
                    _currentCooldown += Time.deltaTime;
                }                       
                
                _cooldownProgressBar.fillAmount = (Cooldown - _currentCooldown) / Cooldown;
                _priceTextField.Text = Mathf.Floor(Cooldown - _currentCooldown).ToString();
                // At the end the full length is shown, the card returns to Normal with a splash,
                // and Cooldown is put back to its original length.
                if (_currentCooldown >= Cooldown)
                {
                    _priceTextField.Text = Cooldown.ToString();
                    SetState(StateEnum.Normal);
                    Splash();
                    Cooldown = OriginalCooldown;
                }
            }

            if(GameManager.Instance.currentGameState == com.fenbenix.td.core.GameStates.Play)
            {
                if(_pressed && !_dragging)
                {
                    // Dividing by timeScale makes the hold measured in unscaled seconds when the
                    // game runs faster or slower.
                    _pressTimer += Time.deltaTime / Time.timeScale;
                    if(_pressTimer >= _holdDelay)
                    {
                        // A hold longer than _holdDelay without dragging asks the parent deck for
                        // the card's info; clearing _pressed makes it fire once per press.
                        parentDeckController.DeckCardSentEventHandler(this, new DeckCardEventArgs(this, DeckCardEvents.Info));
                        _pressTimer = 0f;
                        _pressed = false;
                    }
                }
            }
        }
    }

	// methods
    private void GameStateHasChanged(com.fenbenix.td.core.GameStates gameState, EventArgs e)
    {
        // Reacts to global game state: Reset restarts the card, Pause may disable it or show the
        // info button, Resume hides the info button again.
        switch (gameState)
        {
            case com.fenbenix.td.core.GameStates.Reset:
                // Reset wipes any running cooldown and press and returns the card to Normal, or to
                // Blank if it holds no card.
                _currentCooldown = 0f;
                Cooldown = OriginalCooldown;
                _pressTimer = 0f;
                _pressed = false;
                if (cardItem != null)
                {
                    SetState(StateEnum.Normal);
                }
                else
                {
                    SetState(StateEnum.Blank);
                }
                _infoButton.enabled = false;
                _infoCollider.enabled = false;
                UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
                break;
            case com.fenbenix.td.core.GameStates.Pause:
                if (e is GamePlayStateEventArgs)
                {
                    GamePlayStateEventArgs eArgs = (GamePlayStateEventArgs)e;
                    // A pause that comes from a talk notification greys out usable cards instead
                    // of offering info; cards that are blocked, locked, blank or cooling down stay
                    // as they are.
                    if (eArgs.prevState == com.fenbenix.td.core.GamePlayStates.TalkNotification)
                    {
                        if (_currentState != StateEnum.Blocked && _currentState != StateEnum.Locked && _currentState != StateEnum.Blank && _currentState != StateEnum.Cooldown)
                        {
                            SetState(StateEnum.Disabled);
                        }
                    }
                    else
                    {
                        if (currentState != StateEnum.Blocked && currentState != StateEnum.Locked && currentState != StateEnum.Blank)
                        {
                            _infoButton.enabled = true;
                            _infoCollider.enabled = true;
                            // Removing before adding keeps a single subscription when Pause
                            // arrives more than once.
                            UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
                            UIEventListener.Get(_infoButton.gameObject).onClick += OnInfoButtonClick;
                        }
                    }
                }
                else
                {
                    if (currentState != StateEnum.Blocked && currentState != StateEnum.Locked && currentState != StateEnum.Blank)
                    {
                        _infoButton.enabled = true;
                        _infoCollider.enabled = true;
                        UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
                        UIEventListener.Get(_infoButton.gameObject).onClick += OnInfoButtonClick;
                    }
                }
                break;
            case com.fenbenix.td.core.GameStates.Resume:
                // Blocked, locked and blank cards never had the info button turned on, so they are
                // left alone.
                if (currentState != StateEnum.Blocked && currentState != StateEnum.Locked && currentState != StateEnum.Blank)
                {
                    _infoButton.enabled = false;
                    _infoCollider.enabled = false;
                    UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
                }
                break;
            default:
                break;
        }
    }

    // display values
    
    public int UpkeepLevel
    {
        // Number of upkeep steps that drive the card's markup and price colour.
        get
        {
            return _upkeepLevel;
        }
        set
        {
            _upkeepLevel = value;

            // change dynamic price color only in default states
            if (_currentState == StateEnum.Normal ||
                _currentState == StateEnum.Selected ||
                _currentState == StateEnum.Disabled)
            {
                // The colour is re-derived only in the normal interactive states; in the others
                // the label keeps its current tint.
                Color curColor = _priceTextField.label.color;
                // GetColorByUpkeepLevel also recomputes Price as a side effect, so this call can
                // change the price shown.
                Color newColor = GetColorByUpkeepLevel();
                Color orangeColor = new Color(1f, 0.46f, 0f);
                // A colour change outside Reset means the price tier changed, so a floating up or
                // down hint is shown over the card.
                if(curColor != newColor && GameManager.Instance.currentGameState != com.fenbenix.td.core.GameStates.Reset)
                {
                    showPriceIncreseHint(curColor == Color.white || curColor == Color.yellow && newColor == orangeColor);
                }
                _priceTextField.label.color = GetColorByUpkeepLevel();
            }
        }
    }

    /// <summary>
    /// Inits the with card item.
    /// </summary>
    /// <param name="cardItem">Card item.</param>
    public void InitWithCardItem(com.fenbenix.td.model.Card cardItem)
    {
        // Before anything else, the current local position is taken as the drag start point.
        _startDragPosition = info.transform.localPosition;

        _cardCategory = cardItem.Params.Category;
        _cardItem = cardItem;

        if (cardItem != null)
        {
            // Sprite names in the atlas are looked up in lower case.
            _iconSprite.spriteName = cardItem.Params.SpriteKey.ToLower();
            SetState(StateEnum.Normal);
        }
        else
        {
            SetState(StateEnum.Blank);
        }

        if (_cardCategory == com.fenbenix.td.core.CardCategories.Magic)
        {
            _priceTextField.icon.spriteName = "hourglass";
        }

        if(null != _border && cardItem.Params.RaritySetting != null)
        {
            // None and Normal share the plain frame; each higher rarity gets its own coloured
            // frame.
            switch(cardItem.Params.Rarity)
            {
            case(com.fenbenix.td.core.CardRarity.None):
                _border.spriteName = "s_card_frame";
                break;
            case(com.fenbenix.td.core.CardRarity.Normal):
                _border.spriteName = "s_card_frame";
                break;
            case(com.fenbenix.td.core.CardRarity.Rarity):
                _border.spriteName = "s_card_frame_blue";
                break;
            case(com.fenbenix.td.core.CardRarity.Unique):
                _border.spriteName = "s_card_frame_purple";
                break;
            case(com.fenbenix.td.core.CardRarity.Legendary):
                _border.spriteName = "s_card_frame_orange";
                break;
            }
        }

        if(null != _evolBlob)
        {
            string color = "Transparent";

            // Evolution level 1 maps to green, 2 to yellow and 3 to red; any other level keeps
            // "Transparent".
            switch(cardItem.EvolLevel - 1)
            {
            case(0):
                color = "green";
                break;
            case(1):
                color = "yellow";
                break;
            case(2):
                color = "red";
                break;
            }

            // With level 2 the badge becomes "icon_evo_yellow_s"; a level of 0 or less uses the
            // plain "Transparent" sprite.
            if(cardItem.EvolLevel > 0)
            {
                _evolBlob.spriteName = "icon_evo_" + color + "_s";
            }
            else
            {
                _evolBlob.spriteName = color;
            }
        }

        _defaultPosition = info.transform.localPosition;

    }


    /// <summary>
    /// Initialises from the card and then binds the parent deck controller that receives this
    /// card's events.
    /// </summary>
    public void InitWithCardItemAndController(com.fenbenix.td.model.Card cardItem, SessionDeckUIPanelController controller)
    {
        this.InitWithCardItem(cardItem);
        if (null != controller)
        {
            parentDeckController = controller;

            if (null != _cardButton && null != parentDeckController.parentDeckController)
            {
                // Giving every card the same radio root makes their checkboxes act as one group,
                // so checking one clears the others.
                _cardButton.radioButtonRoot = parentDeckController.parentDeckController.info.transform;
            }
        }
    }

    public void OnCardDrag(GameObject go, Vector2 delta)
    {
        // While the deck is not interactive, drags are dropped before any state check.
        if(!parentDeckController.Interactive) return;
       
        if (currentState == StateEnum.Cooldown || currentState == StateEnum.Disabled || 
            currentState == StateEnum.Blocked || currentState == StateEnum.Locked || 
            currentState == StateEnum.Blank || currentState == StateEnum.FreeBlank)
            return;

        // A touch within 10 pixels of any screen edge cancels the drag and deselects the card.
        if(UICamera.currentTouch.pos.x <= 10 || 
           UICamera.currentTouch.pos.x >= Screen.width - 10 ||
           UICamera.currentTouch.pos.y <= 10 || 
           UICamera.currentTouch.pos.y >= Screen.height - 10)
        {
            _outOfScreen = true;

            if (currentState == StateEnum.Selected)
            {
                SetState(StateEnum.Deselected);
            }

            return;
        }
        else if(_outOfScreen == true)
        {
            return;
        }
        
        // A hold that already reached the delay is cleared so a drag does not also count toward
        // another info request.
        if (_pressTimer >= _holdDelay)
        {
            _pressTimer = 0;
        }
        
        // Only a move of more than 5 pixels on either axis starts a drag, and only the first such
        // move per drag raises the events.
        if (Mathf.Abs(delta.x) > 5 || Mathf.Abs(delta.y) > 5)
        {
            if (false == _dragging)
            {
                if (onDragDelegate != null)
                {
                    onDragDelegate(go, delta);
                }
                
                if (onDragCardDelegate != null)
                {
                    onDragCardDelegate(this, EventArgs.Empty);            
                }

                SetState(StateEnum.Selected);

                // Tells the parent deck which card is now selected so the other cards can
                // deselect.
                parentDeckController.DeckCardSentEventHandler(this, new DeckCardEventArgs(this, DeckCardEvents.Select));

                _dragging = true;
            }
        }
    }

    public void OnCardDrop(GameObject dropGO, GameObject dragGO)
    {
        if(!parentDeckController.Interactive) return;

        // Any drop onto this card deselects it before the drop callback runs.
        SetState(StateEnum.Deselected);

        if (onDropDelegate != null)
        {
            onDropDelegate(dropGO, dragGO);
        }
    }

    public void OnCardClick(GameObject go)
    {
        if(!parentDeckController.Interactive) 
        {
            // When the deck is not interactive, a click still unchecks the checkbox so the card
            // does not stay shown as selected.
            if(_cardButton.isChecked)
            {
                _cardButton.isChecked = false;
            }
            return;
        }

        if (currentState == StateEnum.Cooldown || currentState == StateEnum.Disabled ||
            currentState == StateEnum.Blocked || currentState == StateEnum.Locked ||
            currentState == StateEnum.Blank || currentState == StateEnum.FreeBlank)
            return;

        // A click ends any pending hold so it cannot also fire an info request.
        _pressed = false;
        _pressTimer = 0;

        if (GameManager.Exists)
        {
            if (null != _cardButton && _currentState != StateEnum.Blocked && _currentState != StateEnum.Locked && _currentState != StateEnum.Blank && _currentState != StateEnum.Cooldown)
            {
                // Clicking a selected card deselects it; clicking any other usable card selects it
                // and notifies the parent deck.
                if(currentState == StateEnum.Selected)
                {
                    SetState(StateEnum.Deselected);
                }
                else
                {
                    SetState(StateEnum.Selected);

                    parentDeckController.DeckCardSentEventHandler(this, new DeckCardEventArgs(this, DeckCardEvents.Select));
                }
            }

            AudioManager.Instance.PlayGUISound("Click_Arrow");
        }
    }

    public void OnCardPress(GameObject go , bool isPressed)
    {
        if(!parentDeckController.Interactive) return;

        if(isPressed)
        {
            // Each new press re-enables dragging after an earlier edge cancel.
            _outOfScreen = false;
        }

        if (GameManager.Exists)
        {
            // A release sets _pressed to false, which stops the hold timer in Update.
            _pressed = isPressed;

            if (isPressed)
            {    
                _pressTimer = 0;
            }
        }
    }

    public void DeckCardSentEventHandler(object sender, DeckCardEventArgs evtArgs)
    {
        // Called for events sent by a card; only a different card (by key) makes this one drop its
        // selection or go back to Normal.
        SessionDeckCardUIButton c = sender as SessionDeckCardUIButton;
        if (null != c)
        {
            if (c.cardItem.Key != cardItem.Key)
            {
                // Cards that cannot be used keep their state when another card is chosen.
                if (currentState == StateEnum.Disabled ||
                    currentState == StateEnum.Locked   ||
                    currentState == StateEnum.Blocked  ||
                    currentState == StateEnum.Cooldown ||
                    currentState == StateEnum.Blank)
                    return;

                if (currentState == StateEnum.Selected)
                {
                    SetState(StateEnum.Deselected);
                }
                else
                {
                    SetState(StateEnum.Normal);
                }
            }
        }
    }

    public void Splash()
    {
        if (null != _splash)
        {
            // Plays the splash tween container; used when a cooldown finishes.
            _splash.Play(false);
        }
    }

    /// <summary>
    /// Central state switch: each case sets the checkbox, colliders, sprites and position for that
    /// state. Setting the current state again does nothing.
    /// </summary>
    public void SetState(StateEnum newState)
    {
        if (_currentState == newState)
        {
            return;
        }

        // Leaving a drag for any state other than Selected fires the drop callback with this card
        // as both source and target.
        if (_dragging && newState != StateEnum.Selected && onDropDelegate != null)
        {
            onDropDelegate(info.gameObject, info.gameObject);
        }

        if (GameManager.Exists && null != _infoButton)
        {
            // Outside Pause, any state change hides the info button again.
            if (_infoButton.enabled && GameManager.Instance.currentGameState != com.fenbenix.td.core.GameStates.Pause)
            {
                _infoButton.enabled = false;
                _infoCollider.enabled = false;
                UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
            }
        }

        // The new state is stored before the case runs, so code inside the cases that reads
        // currentState sees the new value.
        _currentState = newState;
        switch (newState)
        {
            case StateEnum.Blank:
                // Blank shows an empty, non-interactive slot: no icon, no collider, no checkbox.
                _cardButton.enabled = false;
                _checkSpriteTween.enabled = false;
                _cardButton.isChecked = false;
                _iconSprite.spriteName = "Transparent";
                ShowCooldown(false);
                _iconSprite.enabled = false;
                _eventCollider.enabled = false;
                _lockSprite.enabled = false;
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;
                // Blank hides the price container, as Locked and FreeBlank do; Normal shows it again.
                if( null != _priceContainer)
                {
                    _priceContainer.SetActive(false);
                }
                break;
			// FreeBlank is like Blank but keeps the collider on, so the empty slot still receives
			// input.
			case StateEnum.FreeBlank:
                _cardButton.enabled = false;
                _checkSpriteTween.enabled = false;
                _cardButton.isChecked = false;
                _iconSprite.spriteName = "Transparent";
                ShowCooldown(false);
                _eventCollider.enabled = true;
                _lockSprite.enabled = false;
                _priceTextField.Show(false);
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;
				
                if( null != _priceContainer)
                {
                    _priceContainer.SetActive(false);
                }
                break;
            case StateEnum.Normal:
                // Only a deck with the MANUAL rule unchecks the card when it returns to Normal.
                if (_cardButton.isChecked && parentDeckController.sessionDeckRule == SessionDeckRule.MANUAL)
                {
                    _cardButton.isChecked = false;
                }
                
                // Drops the card back to rest height; Selected lifts it by 7 units and brings it
                // forward.
                Vector3 newPos = info.transform.localPosition;
                newPos.y = 0;
                newPos.z = 0;
                info.transform.localPosition = newPos;
                _dragging = false;
                _iconSprite.color = _defaultIconColor;
                // Recomputes the upkeep colour, which also refreshes Price.
                _priceTextField.label.color = GetColorByUpkeepLevel();
                if( null != _priceContainer)
                {
                    _priceContainer.SetActive(true);
                }
                _priceTextField.Show(true);
                _iconSprite.enabled = true;
                _eventCollider.enabled = true;
                _unlockedLockSprite.enabled = false;
                _lockSprite.enabled = false;
                _blink.enabled = true;
                if(currentState == StateEnum.Blocked) Splash();
                ShowCooldown(false);
                _pressed = false;
                _pressTimer = 0;
                // Undarkening restores the icon tint and sets the price icon, evolution badge and
                // border back to white.
                DarkIconSprite(false);
                break;
            case StateEnum.Pressed: 
            break;
            case StateEnum.Hover: 
                _iconSprite.enabled = true;
                _unlockedLockSprite.enabled = false;
                break;
            case StateEnum.Selected:
                // Selected disables the checkbox component while keeping it checked, so a further
                // click does not toggle it off through the checkbox.
                _cardButton.enabled = false;
                _cardButton.isChecked = true;
                _iconSprite.color = _defaultIconColor;
                _priceTextField.label.color = GetColorByUpkeepLevel();
                _blink.enabled = true;
                _iconSprite.enabled = true;
                // Raises the card by 7 units and sets z to -5 to mark it as picked; Normal,
                // Deselected and Disabled put y and z back to 0.
                newPos = info.transform.localPosition;
                newPos.y += 7;
                newPos.z = -5;
                info.transform.localPosition = newPos;
                _unlockedLockSprite.enabled = false;
                break;
            case StateEnum.Deselected:
                Vector3 newPos2 = info.transform.localPosition;
                newPos2.y = 0;
                newPos2.z = 0;
                info.transform.localPosition = newPos2;
                _dragging = false;
                _pressed = false;
                _pressTimer = 0;
                _cardButton.isChecked = false;
                _iconSprite.color = _defaultIconColor;
                _priceTextField.label.color = GetColorByUpkeepLevel();
                _eventCollider.enabled = true;
                _iconSprite.enabled = true;
                _lockSprite.enabled = false;
                _unlockedLockSprite.enabled = false;
                break;
            case StateEnum.Blocked:
                _cardButton.enabled = false;
                // Blocked shows a darkened card with the lock sprite and no input.
                _checkSpriteTween.enabled = false;
                _cardButton.isChecked = false;
                _iconSprite.color = _defaultIconColor;
                _priceTextField.label.color = GetColorByUpkeepLevel();
                _iconSprite.enabled = true;
                _lockSprite.enabled = false;
                _eventCollider.enabled = false;
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;
                _lockSprite.enabled = true;
                ShowCooldown(false);
                DarkIconSprite(true);
                // A blocked card with a cooldown shows its full cooldown in the label.
                if(Cooldown > 0)
                {
                    _currentCooldown = Cooldown;
                    _priceTextField.Text = Cooldown.ToString();
                }
                break;
            case StateEnum.Locked:
                _cardButton.isChecked = false;
                _checkSpriteTween.enabled = false;
                _cardButton.enabled = false;
                // Locked hides the icon and price and shows only the lock sprite.
                _iconSprite.enabled = false;
                _eventCollider.enabled = false;
                _lockSprite.enabled = true;
                _priceTextField.Show(false);
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;
                
                ShowCooldown(false);
                if( null != _priceContainer)
                {
                    _priceContainer.SetActive(false);
                }
                break;
            case StateEnum.Disabled:
                _dragging = false;
                // A checked card was lifted by Selected, so it is lowered before being unchecked.
                if (_cardButton.isChecked)
                {
                    Vector3 posi = info.transform.localPosition;
                    posi.y = 0;
                    posi.z = 0;
                    info.transform.localPosition = posi;
                }

                _cardButton.isChecked = false;
                _iconSprite.enabled = true;
                _lockSprite.enabled = false;
                _eventCollider.enabled = false;
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;
                DarkIconSprite(true);
                break;
            case StateEnum.Cooldown:
                // Starts a fresh countdown that Update advances; input is off and the icon is
                // darkened until it ends.
                _currentCooldown = 0f;
                ShowCooldown(true);
                _iconSprite.enabled = true;
                _lockSprite.enabled = false;
                _eventCollider.enabled = false;
                _unlockedLockSprite.enabled = false;
                _blink.enabled = false;
                DarkIconSprite(true);
                break;
            case StateEnum.Info:
                // Shows the info button with a single click subscription.
                _infoButton.enabled = true;
                _infoCollider.enabled = true;
                _unlockedLockSprite.enabled = false;
                UIEventListener.Get(_infoButton.gameObject).onClick -= OnInfoButtonClick;
                UIEventListener.Get(_infoButton.gameObject).onClick += OnInfoButtonClick;
                break;
            default:
                break;
        }
    }

    // private

    private void DarkIconSprite(bool dark)
    {

        // Darkening halves the red, green and blue of the icon, the price label and a white tint
        // for the price icon, badge and border; alpha stays as it was.
        Color newColor = _iconSprite.color;
        Color newColor2 = Color.white;
        Color newColor3 = _priceTextField.label.color;
        if (dark)
        {
            newColor.r *= 0.5f;
            newColor.g *= 0.5f;
            newColor.b *= 0.5f;

            newColor3.r *= 0.5f;
            newColor3.g *= 0.5f;
            newColor3.b *= 0.5f;

            newColor2.r *= 0.5f;
            newColor2.g *= 0.5f;
            newColor2.b *= 0.5f;
        }
        else
        {
            // Undarkening resets the icon to its default tint, while the price label keeps
            // whatever colour it has now.
            newColor = _defaultIconColor;
        }
        
        _iconSprite.color = newColor;
        _priceTextField.icon.color = newColor2;
        _priceTextField.label.color = newColor3;
        _evolBlob.color = newColor2;
        _border.color = newColor2;
    }

    private void ShowCooldown(bool show)
    {
        _cooldownProgressBar.enabled = show;
    }


    private void OnInfoButtonClick(GameObject go)
    {
        parentDeckController.DeckCardSentEventHandler(this, new DeckCardEventArgs(this, DeckCardEvents.Info));
    }

    /// <summary>
    /// Picks the price tier from _upkeepLevel, writes the marked-up price through Price and returns
    /// the label colour: white, yellow or orange, at half brightness when Disabled.
    /// </summary>
    private Color GetColorByUpkeepLevel()
    {
        Color newColor = Color.white;
        if (_upkeepLevel >= GlobalPreferences.Instance.GetValue("upkeep1Count").ToInt() &&
            _upkeepLevel < GlobalPreferences.Instance.GetValue("upkeep2Count").ToInt())
        {
            float upkeepMultiplier1 = GlobalPreferences.Instance.GetValue("upkeep1Percent").ToFloat();
            // Example with default price 10 and upkeep1Percent 25: 10 + 10 * 25 * 0.01 = 12.5,
            // rounded up to 13.
            Price = Mathf.CeilToInt(_defaultPrice.Value + _defaultPrice.Value * upkeepMultiplier1 * 0.01f);
            newColor = Color.yellow;
            // Multiplying scales the alpha too, so it is set back to 1 afterwards.
            newColor *= (currentState != StateEnum.Disabled) ? 1f : 0.5f;
            newColor.a = 1.0f;
        }
        else if (_upkeepLevel >= GlobalPreferences.Instance.GetValue("upkeep2Count").ToInt())
        {
            float upkeepMultiplier2 = GlobalPreferences.Instance.GetValue("upkeep2Percent").ToFloat();
            Price = Mathf.CeilToInt(_defaultPrice.Value + _defaultPrice.Value * upkeepMultiplier2 * 0.01f);
            newColor = new Color(1f, 0.46f, 0f);
            newColor *= (currentState != StateEnum.Disabled) ? 1f : 0.5f;
            newColor.a = 1.0f;
        }
        else
        {
            // Below the first threshold the price goes back to the rounded default.
            Price = Mathf.CeilToInt(_defaultPrice.Value);
            newColor = Color.white;
            newColor *= (currentState != StateEnum.Disabled) ? 1f : 0.5f;
            newColor.a = 1.0f;
        }
        return newColor;
    }
    
    private void showPriceIncreseHint(bool isUp)
    {
        // Spawns the hint prefab as a child of this card, at unit scale, 33 units above it and 25
        // units toward the camera.
        GameObject obj = GameObject.Instantiate(PriceIncresePref) as GameObject;
        PriceIncreseController hintForDialogBox = obj.GetComponent<PriceIncreseController>();
        obj.transform.parent = this.gameObject.transform;
        obj.transform.localScale = new Vector3(1f, 1f, 1f);
        obj.transform.localPosition = new Vector3(0f, 33f, -25f);
        if (isUp)
        {
            // The hint reads the increase text when isUp is true and the decrease text otherwise.
            hintForDialogBox.PriceLabel.text = Localization.instance.Get("#PRICE_INCRESE_TOOLTIP");
        }
        else
        {
            hintForDialogBox.PriceLabel.text = Localization.instance.Get("#PRICE_DECRESE_TOOLTIP");
        }
    }

  
    /// <summary>
    /// Read from global preferences in Awake; the press time in seconds that triggers an info
    /// request.
    /// </summary>
    private float _holdDelay;
    public InputController inputController;

    /// <summary>
    /// Backing value for UpkeepLevel and the input to GetColorByUpkeepLevel.
    /// </summary>
    private int _upkeepLevel;
}
