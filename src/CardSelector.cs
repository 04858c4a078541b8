/*
 * Shows a scrollable list of cards and lets the player check up to a set number of them, using
 * gamepad navigation and an info popup. StartSelector loads the cards and the pre-checked cards.
 * The list helper then calls HandleListUpdatingItem for each row it binds; that method attaches
 * the card, decides whether the row can be checked, and restores the row's checked state from
 * selectedArray. Each checkbox change goes through HandleControllerIsCheckedChanged, which keeps
 * selectedArray within maxSelected. PressOK, PressBuy and PressCancel raise events for the owner.
 * PressOK also destroys the gamepad click components that StartSelector adds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using UnityEngine;

public class CardSelector : MonoBehaviour 
{
	public event EventHandler pressOK;
	public event EventHandler pressBuy;
	public event EventHandler CancelClick;
	
	public UIListHelper listSelector;
	public UILabel noCards;
	public ListSlide listSlide;
	public CardFilter cardFilter;
	
	public GameObject buyButton;
	public GameObject okButton;
	public GameObject cancelButton;
	
	/// <summary>
	/// The first three flags give the max sprite to cards at max rarity, evolution or fusion.
	/// enabledTouchMax decides whether those cards can still be checked.
	/// </summary>
	public bool enabledTouchMaxRarity = false;
	public bool enabledTouchMaxEvol = false;
	public bool enabledTouchMaxFuse = false;
	public bool enabledTouchMax = false;
	
	/// <summary>
	/// The selection limit, taken from numSelect in StartSelector. Checking a card at the limit
	/// unchecks the card added last.
	/// </summary>
	private int maxSelected;
	/// <summary>
	/// The checked cards, kept in the order they were checked. The last entry is the one unchecked
	/// when the limit is reached.
	/// </summary>
	public List<Card> selectedArray = new List<Card>();
	
	public InfoCardController infoCardController;
	
	/// <summary>
	/// Cards that should start checked. Each entry moves into selectedArray when its row is first
	/// bound.
	/// </summary>
	private List<Card> _checkedList = null;
	/// <summary>
	/// The cards from the last StartSelector call. cardFilter also reads this array.
	/// </summary>
	private Card[] _array = null;
	
	private PadPanelController pane;
	
	/// <summary>
	/// The row that is highlighted now, so its border can be cleared when another row is selected.
	/// </summary>
	private MediumCardController prev;
	
	private MediumCardController selectedCard;
	
	
	/// <summary>
	/// Added to the OK and cancel buttons in StartSelector and destroyed in PressOK.
	/// </summary>
	private PadControllerClick okClick;
	private PadControllerClick cancelButtonClick;
	
	void Awake()
    {
		// When no info controller is assigned in the inspector, the code uses the InfoCardMain
		// child of GUICamera.
		if(infoCardController == null)
		{
			GameObject _cameraGui = GameObject.Find("GUICamera");
			Transform monster3dPositionTransform = _cameraGui.transform.FindChild("InfoCardMain");
			
			if(monster3dPositionTransform != null)
			{
				infoCardController = monster3dPositionTransform.GetComponent<InfoCardController>();
			}
		}
		
		// The filter reads the current array each time it asks. Before the first StartSelector
		// call it gets an empty array.
		cardFilter.getCards = () => { return _array != null ? _array : new Card[0]; };
		
        if (listSelector != null) 
        {
			listSelector.UpdatingItem += HandleListUpdatingItem;
            listSelector.namePrefix = "ForgeCard";
        }
		
    }

	void Start()
	{
		// The grid's gamepad panel selects an item on hover, presses it with X, and moves between
		// items with the left stick.
		pane = listSelector.grid.GetComponent<PadPanelController>();
		
		pane.ItemSelectedEvent += new PadPanelController.ItemSelected(pane_ItemSelectedEvent);
		
		pane.actionForSelect = AnimationOrTween.Trigger.OnHover;
		
		pane.KeyForInput = ControllerButtons.BUTX;
		
		pane.NeedToDefaultSelectFE = true; 
		
		pane.AnalogClickToLeft = ControllerAnalogClick.LEFT_STICK_LEFT;
		pane.AnalogClickToRight = ControllerAnalogClick.LEFT_STICK_RIGHT;
		pane.AnalogClickToUP = ControllerAnalogClick.LEFT_STICK_UP;
		pane.AnalogClickToDown = ControllerAnalogClick.LEFT_STICK_DOWN;
		
		pane.SetAllAxisToNavigate();
		
		pane.ForceCheck = false;
	}
	
	/// <summary>
	/// sender is the row's GameObject. The border moves from the previously selected row to the new
	/// one.
	/// </summary>
	void pane_ItemSelectedEvent (object sender, AnimationOrTween.Trigger e)
	{
		if(sender!=null)
		{
			if(prev != null)
			{
				prev.SetBorder(false);
			}
			
			selectedCard = (sender as GameObject).GetComponent<MediumCardController>();
			
			selectedCard.SetBorder(true);
			prev = selectedCard;
		}
	}
	

	/// <summary>
	/// While the selected row is active and Y is pressed, the info popup opens for that row. It
	/// stays closed while a tutorial is shown.
	/// </summary>
	void LateUpdate()
	{
		if (selectedCard != null) 
		{
			if(selectedCard.GetComponent<PadControllerClick>().isActive() && PadControllerManager.Instance.isPressed(ControllerButtons.BUTY))
			{
				if(TutorialManager.Instance.isShown)
				{
					return;
				}
				
				HandleControllerInfoClick(selectedCard, null);
			}
		}
	}
	
	/// <summary>
	/// Returns the number of items, or 0 when listSelector is unassigned. checkedItems is copied,
	/// and null means no card starts checked. Example: 5 items and 1 checked card return 5, and
	/// that card joins selectedArray when its row is bound.
	/// </summary>
	public int StartSelector(int numSelect, Card[] items, Card[] checkedItems, bool showBuy) 
	{
		MessageBoxManager.Instance.ShowPadHelper("CardSelector", GamePadHelpController.GetConfigSelectingCards(), 
			MessageBoxManager.PadHelpPriorities.Top, true);
		
		maxSelected = numSelect;
		int count = 0;
		selectedArray.Clear();	
		buyButton.SetActive(showBuy);
        if (listSelector != null) 
        {
			_array = items;
			_checkedList = checkedItems == null ? new List<Card>() : checkedItems.ToList();
			
            listSelector.UpdateItems(_array);
            count = _array.Length;
            if (_array.Length == 0)
            {
                this.noCards.enabled = true;
            }
            else
            {
                this.noCards.enabled = false;
            }
        }
		if(listSlide != null)
		{
			listSlide.UpdateSlide();
			listSlide.ResetPosition();
		}
		
		cardFilter.UpdateList();
		
		// The components are added only when absent, so calling again before PressOK doesn't stack
		// them.
		if(okButton != null && okClick == null)
		{
			okClick = okButton.AddComponent<PadControllerClick>();
			okClick.Key = ControllerButtons.BUTA;
		}
		
		if(cancelButton != null && cancelButtonClick == null)
		{
			cancelButtonClick = cancelButton.AddComponent<PadControllerClick>();
			cancelButtonClick.Key = ControllerButtons.BUTB;
		}
		
		return count;
	}
	
	/// <summary>
	/// Turns a finished drag on a card into a fixed slide: LEFT moves the list by +10 on x, RIGHT
	/// by −10. Any other direction is ignored.
	/// </summary>
	private void DragCard(object sender, EventArgs ar) 
	{
		DragDirect dragDirect = (DragDirect)sender;
		if (dragDirect.KEY_DIRECT.Equals("LEFT")) 
		{
			Vector2 delta = new Vector2(10f, 0f);
		    listSlide.Drag (delta);
		} 
		else if (dragDirect.KEY_DIRECT.Equals("RIGHT"))
		{
			Vector2 delta = new Vector2(-10f, 0f);
		    listSlide.Drag (delta);
		}
	}
	
	/// <summary>
	/// The gamepad components are destroyed before pressOK is raised, so the next StartSelector
	/// call adds new ones.
	/// </summary>
	public void PressOK() 
	{
		
		Destroy(okClick);
		okClick = null;
		
		Destroy(cancelButtonClick);
		cancelButtonClick = null;
		
		if(pressOK != null)
		{
			pressOK(this, EventArgs.Empty);
		}
	}
	
    public void PressBuy()
    {
        if (pressBuy != null)
        pressBuy(this, EventArgs.Empty);
    }
    /// <summary>
    /// Raises CancelClick with the GameObject as sender and null args, then moves the selector away
    /// at the end of the frame.
    /// </summary>
    public void PressCancel()
    {
        if (CancelClick != null)
        {
            CancelClick(gameObject, null);
        }
        StartCoroutine(StartCancel());
    }
    /// <summary>
    /// Moving the panel to y 6000 hides it by position only; the object stays active.
    /// </summary>
    IEnumerator StartCancel()
    {
        yield return new WaitForEndOfFrame();
        transform.localPosition = new Vector3(0.0f, 6000.0f, 0.0f);
    }
	
	/// <summary>
	/// sender must be a MediumCardController. The popup is placed at the card's border sprite.
	/// </summary>
	private void HandleControllerInfoClick (object sender, EventArgs e)
	{
		MediumCardController cardcontroller = (sender as MediumCardController);
		
		infoCardController.Show(cardcontroller.Card, InfoCardController.InfoCardModes.InfoMode,
			cardcontroller.borderSprite.transform);
	}
	
	/// <summary>
	/// Sets up a new row once: its UIPanel is removed and the info and drag handlers are attached.
	/// Every time, reused or new, the row gets its card, its checkability and its checked state.
	/// </summary>
	private void HandleListUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
    {
        MediumCardController card = e.Item.GetComponent<MediumCardController>();
		
		if(e.IsNew)
		{
			Destroy(e.Item.GetComponent<UIPanel>());
			
			card.InfoClick += HandleControllerInfoClick;
			
			card.checkOnClick = true;
        	card.LockVisible = false;
			card.useTick = true;
			
			DragDirect drag = card.gameObject.GetComponent<DragDirect> ();
			// Removing the handler before adding it keeps it from being attached twice.
			drag.DragCompleted -= DragCard;
			drag.DragCompleted += DragCard;
		}
			
		Card itemCard = e.Content as Card;
		card.Card = itemCard;
			
		// A card at max evolution, fusion or rarity, when that flag is on, gets the max sprite and
		// can be checked only if enabledTouchMax is on. Any other card can always be checked.
		if ((enabledTouchMaxEvol && itemCard.Params.IsMaxEvol) || (enabledTouchMaxFuse && itemCard.Params.IsMaxFuse) || (enabledTouchMaxRarity && itemCard.Params.IsMaxRarity)) 
		{
			card.IsSetMaxSprite = true;
			
			if(enabledTouchMax)
			{
				card.checkOnClick = true;
			}
			else
			{
				card.checkOnClick = false;
			}
		}
		else
		{
			card.IsSetMaxSprite = false;
			card.checkOnClick = true;
		}
		
		// A pre-checked card enters selectedArray the first time its row is bound and then leaves
		// _checkedList. Binding it again therefore doesn't add it twice.
		if(_checkedList != null && _checkedList.Count > 0 && _checkedList.Contains(itemCard) && !selectedArray.Contains(itemCard))
		{
			selectedArray.Add(itemCard);
			_checkedList.Remove(itemCard);
		}
		
		// IsChecked is set while this handler is detached, so restoring a row's state doesn't run
		// through the selection logic.
		card.IsCheckedChanged -= HandleControllerIsCheckedChanged;
		
		// A checked card hides its max sprite.
		if(selectedArray.Contains(itemCard))
			{
				card.IsChecked = true;
				card.IsSetMaxSprite = false;
			}
			else
			{
				card.IsChecked = false;
			}
			
		card.IsCheckedChanged += HandleControllerIsCheckedChanged;
			
		pane.panel_EventActivated(null,null);
    }
    
	
	private void HandleControllerIsCheckedChanged (object sender, EventArgs e)
	{
		MediumCardController controller = (sender as MediumCardController);
		
		if(controller.IsChecked) 
		{
			// Applies only to cards whose CardSL has lastIsPermanent, when more than one card may
			// be chosen. If another copy with the same Key is already selected and the collection
			// holds no other copy outside the selection, the copy selected last is unchecked.
			// Example: copies A and B, A selected, player checks B, so A's row is unchecked.
			if(controller.Card.Params.CardSL.lastIsPermanent && maxSelected > 1 && selectedArray.Count > 0)
			{
				Card[] checkedSameCards = selectedArray.Where(c => c.Key == controller.Card.Key && c!= controller.Card).ToArray();
				
				if(checkedSameCards.Length > 0)
				{
					if(ProfileManager.Instance.Profile.CurrentCollection.Values.FirstOrDefault(ci => ci.Key == controller.Card.Key &&  ci != controller.Card && checkedSameCards.All(c1 => c1!=ci)) == null)
					{
						Card deleteCard = checkedSameCards.Last();
						
						// The row is found by scanning the grid's children for the card.
						int count = listSelector.grid.transform.childCount;
						for(int i = 0; i<count; i++)
						{
							MediumCardController cardController = listSelector.grid.transform.GetChild(i).GetComponent<MediumCardController>();
							
							if(cardController.Card == deleteCard)
							{
								cardController.IsChecked = false;
								
								// When a card is unchecked, its max sprite comes back if it is at
								// max evolution or fusion and the matching flag is on.
								if((enabledTouchMaxEvol && cardController.Card.Params.IsMaxEvol) || (enabledTouchMaxFuse && cardController.Card.Params.IsMaxFuse))
								{
									cardController.IsSetMaxSprite = true;
								}
								else
								{
									cardController.IsSetMaxSprite = false;
								}
								
								
								
								break;
							}
						}
					}
				}
			}
			
			// At the limit, the card checked last is unchecked before the new card is added.
			// Example: maxSelected 1 with A selected; checking B unchecks A's row and then adds B.
			if(selectedArray.Count >= maxSelected && selectedArray.Count>0)
			{
				Card deleteCard = selectedArray.Last();
				int count = listSelector.grid.transform.childCount;
				
				for (int i=0;i<count;i++)
				{
					MediumCardController cardcontroller = listSelector.grid.transform.GetChild(i).GetComponent<MediumCardController>();
					
					if(cardcontroller.Card == deleteCard)
					{
						
						cardcontroller.IsChecked = false;
						
						if((enabledTouchMaxEvol && cardcontroller.Card.Params.IsMaxEvol) || (enabledTouchMaxFuse && cardcontroller.Card.Params.IsMaxFuse))
						{
							cardcontroller.IsSetMaxSprite = true;
						}
						else
						{
							cardcontroller.IsSetMaxSprite = false;
						}
						
						break;
					}
				}
			}
			
			
			selectedArray.Add(controller.Card);
		}
		else 
		{
			if((enabledTouchMaxEvol && controller.Card.Params.IsMaxEvol) || (enabledTouchMaxFuse && controller.Card.Params.IsMaxFuse))
			{
				controller.IsSetMaxSprite = true;
			}
			else
			{
				controller.IsSetMaxSprite = false;
			}
			
			selectedArray.Remove(controller.Card);
		}
		
		// The tutorial is told of every change, both check and uncheck, by the row's name.
		TutorialManager.Instance.OnTrigger(TutorialTrigger.SelectCard, controller.name);
		
	}
}
