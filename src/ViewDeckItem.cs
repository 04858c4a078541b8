/*
 * Drives one deck slot: it draws a card's sprite, cost, rarity frame and evolve badge, switches
 * the slot's visible parts through a small set of states, and forwards NGUI click, drag and drop
 * input to subscribers. A click on a card-less slot in the buy-able locked state starts a talent
 * purchase. A message box asks for confirmation or reports a shortfall, the confirmed purchase
 * runs as a transaction, and on success the slot becomes empty and needUpdateDeck is raised. Drag
 * distance is tracked so that the click ending a drag is ignored.
 */
using System;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

public class ViewDeckItem : MonoBehaviour
{
    public delegate void OnDropDelegate(GameObject dropGO, GameObject dragGO);
    public delegate void OnDragDelegate(GameObject go, Vector2 delta);
    public delegate void OnCardClickDelegate(ViewDeckItem vdi);
	//Events
	public event OnDropDelegate onDropDelegate;
	public event OnDragDelegate onDragDelegate;
	public event OnCardClickDelegate onCardClickDelegate;
	public event EventHandler needUpdateDeck;

    //States
    public enum ViewState
    {
        VS_Lock = 0,
        VS_LockCanBuy,
        VS_Empty,
        VS_Normal,
        VS_Light
    }
    /// <summary>
    /// This is stored only after SetState applies the new look, so VS_Light can check the state it
    /// came from.
    /// </summary>
    private ViewState _state = ViewState.VS_Lock;

    public int index;
	public Card cardItem;
    public CardCategories cardCategory;
    public UISprite mainSprite;
    public UISprite lockSprite;
    public UISprite flashSprite;
    public IconTextFieldController price;
    public BoxCollider bCollider;
    public UISprite evolveLevel;
    public UISprite decoVenzil;
    public UISprite evolveBg;
	public UISprite border;
    public UIImageButton overSprite;

    public UIPanelController panel;

	/// <summary>
	/// A drag that moves far enough clears this flag, so the click NGUI sends on release is
	/// swallowed once instead of acting as a tap.
	/// </summary>
	private bool isTap = true;

    void Awake()
    {
		// Handlers are attached once here. SetState enables or disables bCollider, which decides
		// whether NGUI delivers these events at all.
		UIEventListener.Get(gameObject).onClick += new UIEventListener.VoidDelegate(OnCardClick);
		UIEventListener.Get(gameObject).onPress += new UIEventListener.BoolDelegate (OnCardPress);
		UIEventListener.Get(gameObject).onDrag += new UIEventListener.VectorDelegate(OnCardDrag);
		UIEventListener.Get(gameObject).onDrop += new UIEventListener.ObjectDelegate(OnCardDrop);
    }

    void Start()
    {

    }

    public void OnCardClick(GameObject go)
    {
		// A swallowed click still resets the flag, so only the one click after a drag is skipped.
		if (!isTap)
		{
			isTap = true;
			return;
		}		
		isTap = true;

		// Subscribers hear every real tap, including taps on empty or buy-able slots, before any
		// purchase logic runs.
		if (onCardClickDelegate != null)
        {
			onCardClickDelegate(this);
        }

		// A purchase starts only for a slot with no card in the buy-able locked state, and never
		// while the tutorial is shown.
		if (this.cardItem == null && _state == ViewState.VS_LockCanBuy && !TutorialManager.Instance.isShown)
        {			
            com.fenbenix.td.model.Talent talent = ProfileManager.Instance.Profile.GetTalentForAddDeckSlot (cardCategory);
			if (talent.TalentSL.currency == Currency.Gold)
			{
	            // The comparison is strict: a price of 50 with 50 gold goes to the confirm box,
	            // while 51 shows the shortfall box.
	            if (talent.TalentSL.price > ProfileManager.Instance.Profile.Gold)
				{
					// With the shop open, the box adds a buy-gold label, answered in
					// NotEnoughtMoney_ReturnResult. Otherwise OK is passed in the other slot and
					// no buy label is given.
					if (ProfileManager.Instance.Profile.ShopOpened())
					{
						MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#NOT_ENOUGHT_GOLD_TALENT"),
							new EventHandler<ResultEventArgs>(NotEnoughtMoney_ReturnResult), talent.TalentSL, 
							Localization.instance.Get("#OK"), null, Localization.instance.Get("#BUY_GOLD"));
					}
					else
					{
						MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#NOT_ENOUGHT_GOLD_TALENT"),
							new EventHandler<ResultEventArgs>(NotEnoughtMoney_ReturnResult), talent.TalentSL,
							null, Localization.instance.Get("#OK"), null);
					}
				}
				else
				{
					MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#TALENTS_CONFIRM"), new EventHandler<ResultEventArgs>(DialogBuy_ReturnResult),
						talent.TalentSL, Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#YES"));
				}
			}
			else if (talent.TalentSL.currency == Currency.Silver)
			{
	            if (talent.TalentSL.price > ProfileManager.Instance.Profile.Silver)
				{
					if (ProfileManager.Instance.Profile.ShopOpened())
					{
						MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#NOT_ENOUGHT_SILVER_TALENT"),
							new EventHandler<ResultEventArgs>(NotEnoughtMoney_ReturnResult), talent.TalentSL, 
							Localization.instance.Get("#OK"), null, Localization.instance.Get("#BUY_SILVER"));
					}
					else
					{
						MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#NOT_ENOUGHT_SILVER_TALENT"),
							new EventHandler<ResultEventArgs>(NotEnoughtMoney_ReturnResult), talent.TalentSL,
							null, Localization.instance.Get("#OK"), null);
					}
				}
				else
				{
					MessageBoxManager.Instance.ShowTalentBox(Localization.instance.Get("#TALENTS_CONFIRM"), new EventHandler<ResultEventArgs>(DialogBuy_ReturnResult),
						talent.TalentSL, Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#YES"));
				}
			}
        }
    }

	public void OnCardPress(GameObject go, bool isPressed)
	{
	}

    public void OnCardDrag(GameObject go, Vector2 delta)
    {
		// While the tutorial is shown, drags are neither forwarded nor counted, so the following
		// click stays a tap.
		if (!TutorialManager.Instance.isShown)
		{
	        if (onDragDelegate != null)
	        {
	            onDragDelegate(go, delta);
	        }
			// A squared length over 10 means a move of more than about 3.16 units in one drag
			// event; smaller jitter keeps the tap.
			if (delta.SqrMagnitude () > 10f)
			{
				isTap = false;
			}
		}
    }

    public void OnCardDrop(GameObject dropGO, GameObject dragGO)
    {
		if (!TutorialManager.Instance.isShown && onDropDelegate != null)
        {
            onDropDelegate(dropGO, dragGO);
        }
    }

    private void NotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        // This acts only on the right button, which carries the buy-currency label in the
        // shop-open box.
        if (e.ClikedButton == "ButtonRight")
        {
            ShopPanelController.Instance.StartShowMoney();
        }
    }

    private void DialogBuy_ReturnResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            // The talent is looked up again at confirm time rather than reused from the click, and
            // the result arrives through the transaction's Done event.
            ProfileManager.Instance.BuyTalent(ProfileManager.Instance.Profile.GetTalentForAddDeckSlot (cardCategory)).Done += BuyTalent_Done;
        }
    }

    void BuyTalent_Done(com.fenbenix.td.transaction.ITransaction sender)
    {
        // On error the slot keeps its buy-able lock look, and no deck update is raised.
        if (sender.Error != null)
            return;

        // The bought slot turns empty first, then listeners are told to refresh the deck.
        this.SetState(ViewState.VS_Empty);
        if(needUpdateDeck != null)
        {
            needUpdateDeck(this, EventArgs.Empty);
        }
    }

    private void DialogNotEnoughtMoney_ReturnResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {
            if (panel == null)
            {
                // The panel is found in the parents only when needed and then cached in panel for
                // later clicks.
                panel = NGUITools.FindInParents<UIPanelController>(this.transform.parent.gameObject);
            }
            panel.Manager.StartSetCurrentPanel("ShopPanel");
            // The Money tab can only be chosen once the shop panel starts activating, so the
            // switch waits for that event.
            panel.Manager.NextPanel.EventStartActivating += HandleEventStartActivating;
        }
    }

    void HandleEventStartActivating(object sender, System.EventArgs e)
    {
        panel.Manager.CurrentPanel.GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
        // Unsubscribing through CurrentPanel expects the panel that raised the event to be current
        // by then.
        panel.Manager.CurrentPanel.EventStartActivating -= HandleEventStartActivating;
    }

	public void SetCard (Card cci)
	{
		// The card is stored even when null. A null card only resets the frame and leaves the
		// sprite, price and evolve badge as they were.
		cardItem = cci;

		if (cci != null) {
			mainSprite.spriteName = cci.Params.SpriteKey.ToLower();

			// Magic shows its cooldown and Tower its prime cost; other categories keep the
			// previous icon and text.
			if (cci.Params.Category == CardCategories.Magic)
			{
				price.icon.spriteName = "hourglassVerySmall";
				price.label.text = cci.Params.CooldownString;
			}
			else if (cci.Params.Category == CardCategories.Tower)
			{
				price.icon.spriteName = "primeVerySmall";
				price.label.text = cci.Params.PrimeCostsString(0);
			}
            price.icon.MakePixelPerfect();


			// None and Normal share the plain frame, while Rarity, Unique and Legendary get the
			// blue, purple and orange frames.
			switch (cardItem.Params.Rarity)
            {
                case CardRarity.None:
                    border.spriteName = "s_card_frame";
                    break;
                case CardRarity.Normal:
                    border.spriteName = "s_card_frame";
                    break;
                case CardRarity.Rarity:
                    border.spriteName = "s_card_frame_blue";
                    break;
                case CardRarity.Unique:
                    border.spriteName = "s_card_frame_purple";
                    break;
                case CardRarity.Legendary:
                    border.spriteName = "s_card_frame_orange";
                    break;
            }

            if (null != evolveLevel)
            {
                string newSprite;
                // Level 3 shows an upgrade icon for cards CardParams marks by key and the red icon
                // otherwise. Level 0 or any level above 3 hides the badge with a transparent
                // sprite.
                switch (cardItem.EvolLevel)
                {
                    case 1:
                        newSprite = "icon_evo_green_s";
                        break;
                    case 2:
                        newSprite = "icon_evo_yellow_s";
                        break;
                    case 3:
						if (CardParams.IsCardWithUpRarity(cardItem.Key)) 
						{
							newSprite = "icon_rarity_upgrade_s";
						} 
						else
						{
							newSprite = "icon_evo_red_s";
						}
                        break;
                    default:
                        newSprite = "Transparent";
                        break;
                }
                evolveLevel.spriteName = newSprite;
            }
		}	
		else
		{
			border.spriteName = "s_card_frame";
		}
	}
    public void SetState (ViewState newState)
    {
        switch (newState)
        {
            case ViewState.VS_Lock:
                // The plain lock hides everything and turns the collider off, so the slot ignores
                // clicks, drags and drops.
                mainSprite.enabled = false;
                lockSprite.enabled = true;
                lockSprite.spriteName = "cant_buy_lock";
                lockSprite.MakePixelPerfect();
                flashSprite.enabled = false;
                price.bg.enabled = false;
                price.icon.enabled = false;
                price.label.enabled = false;
                bCollider.enabled = false;
                evolveLevel.enabled = false;
                decoVenzil.enabled = false;
                evolveBg.enabled = false;
                overSprite.enabled = false;
                break;
            case ViewState.VS_Normal:
                mainSprite.enabled = true;
                lockSprite.enabled = false;
                flashSprite.enabled = false;
                price.bg.enabled = true;
                price.icon.enabled = true;
                price.label.enabled = true;
                bCollider.enabled = true;
                evolveLevel.enabled = true;
                decoVenzil.enabled = true;
                evolveBg.enabled = true;
                overSprite.enabled = false;
                break;
            // The buy-able lock keeps the collider and over sprite on, so a click can reach the
            // purchase flow in OnCardClick.
            case ViewState.VS_LockCanBuy:
                mainSprite.enabled = false;
                lockSprite.enabled = true;
                lockSprite.spriteName = "buy_slot";
                lockSprite.MakePixelPerfect();
                flashSprite.enabled = false;
                price.bg.enabled = false;
                price.icon.enabled = false;
                price.label.enabled = false;
                bCollider.enabled = true;
                evolveLevel.enabled = false;
                decoVenzil.enabled = false;
                evolveBg.enabled = false;
                overSprite.enabled = true;
                break;
            // For the highlight, card parts are re-enabled only when coming from VS_Normal. From
            // other states they stay as they were, and the evolve and decoration sprites are not
            // touched.
            case ViewState.VS_Light:
                if (_state == ViewState.VS_Normal)
                {
                    mainSprite.enabled = true;
                    price.bg.enabled = true;
                    price.icon.enabled = true;
                    price.label.enabled = true;
                }
                lockSprite.enabled = false;
                flashSprite.enabled = true;
                bCollider.enabled = true;
                break;
            // An empty slot shows nothing but keeps the collider, so it still receives input.
            case ViewState.VS_Empty:
                mainSprite.enabled = false;
                lockSprite.enabled = false;
                flashSprite.enabled = false;
                price.bg.enabled = false;
                price.icon.enabled = false;
                price.label.enabled = false;
                bCollider.enabled = true;
                evolveLevel.enabled = false;
                decoVenzil.enabled = false;
                evolveBg.enabled = false;
                overSprite.enabled = false;
                break;
        }
        _state = newState;
    }
    
    /// <summary>
    /// This toggles only the flash sprite and leaves _state unchanged, so GetState can still report
    /// VS_Light with the flash off.
    /// </summary>
    public void LightOn(bool b)
    {
        flashSprite.enabled = b;
    }

    public bool isLightOn()
    {
        return flashSprite.enabled;
    }

    public ViewState GetState()
    {
        return _state;
    }

	public void SetArenaEmptyState (bool flag)
	{
		// Only the frame sprite changes; a true flag swaps in the arena frame.
		border.spriteName = !flag ? "s_card_frame" : "base_arena_s";
	}
}
