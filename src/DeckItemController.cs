/*
 * Mediator for one deck card. Awake finds the CardSprite child, and setting DeckSlotData or Entity
 * renames that sprite to the lowercased SpriteKey of the slot's card. The mouse handlers move
 * State between Normal, Hover and Press, and any State assignment clears isArrange.
 */
using System;
using UnityEngine;

public class DeckItemController : Mediator {
	
	public float width = 57f;
	public float height = 68f;
	
	public bool isArrange;
	
	public UISlicedSprite border;
	private UISprite cardSprite;
	
	public GameObject priceItem;
	
	private com.fenbenix.td.model.DeckSlot deckSlotItemData;
	
	public enum StateEnum
	{
		Normal = 0,
		Hover = 1,
		Press = 2,
		Select = 3,
		Disable = 4,
		Lock = 5
	}
	
	[SerializeField] private StateEnum currentState = DeckItemController.StateEnum.Normal;
	
	public override void Awake()
	{
		Transform spriteCard = transform.FindChild("CardSprite");
		if (spriteCard != null)
		{
			cardSprite = spriteCard.GetComponent<UISprite>();
		}
	}
	
	public override void Start()
	{
		Arrange();
	}
	
	private GameEntitySL _entity;

	public GameEntitySL Entity
	{
		get { return _entity; }
		set
		{
			_entity = value;
			UpdateViewByEntity();
		}
	}
	
	private void UpdateViewByEntity()
	{
		// Nothing happens when the CardSprite child was not found in Awake.
		if (cardSprite != null)
		{
			cardSprite.spriteName = deckSlotItemData.Card.Params.SpriteKey.ToLower();
		}
	}

	private void Arrange()
	{
	}
	
	public StateEnum State
	{
		get
		{
			return currentState;
		}
		set
		{
			currentState = value;
			// Every assignment clears isArrange, even one that sets the current state again.
			isArrange = false;
		}
	}
	
	public com.fenbenix.td.model.DeckSlot DeckSlotData
	{
		get
		{
			return deckSlotItemData;
		}
		set
		{
            deckSlotItemData = value;
			UpdateViewByEntity();
		}
	}
	
	
	
	public void MouseOverHandler(GameObject go)
	{
		// Locked, disabled and selected cards ignore pointer events, so those states can only
		// change through the State property.
		if (currentState != StateEnum.Lock &&
			currentState != StateEnum.Disable &&
			currentState != StateEnum.Select)
		{
			State = StateEnum.Hover;
		}
	}
	
	public void MousePressHandler(GameObject go)
	{
		if (currentState != StateEnum.Lock &&
			currentState != StateEnum.Disable &&
			currentState != StateEnum.Select)
		{
			State = StateEnum.Press;
		}
	}
	
	public void MouseOutHandler()
	{
		if (currentState != StateEnum.Lock &&
			currentState != StateEnum.Disable &&
			currentState != StateEnum.Select)
		{
			State = StateEnum.Normal;
		}
	}
}
