/*
 * Moves a gamepad highlight across PadControllerClick nodes that are linked to each other, and
 * turns a confirm button press into a click. Each LateUpdate polls PadControllerManager for the
 * four directions. On a press it unhighlights firstElement, follows that node's
 * down/top/right/left link when both nodes are active or ForceCheck is set, then highlights the
 * new node through SendMessage and raises ItemSelectedEvent. firstElement is the shared cursor; it
 * is set in the inspector or by the static builders, which link nodes as a chain or a ring. With
 * use_auto_scroll, a move that has no usable link scrolls the draggable panel by one grid cell, or
 * pages the ListSlide, instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
 
public class PadPanelController : MonoBehaviour
{
	#region PadSystem
	/// <summary>
	/// Acts as the current cursor rather than a fixed first node: LateUpdate reassigns it on every
	/// successful move, so reading it gives the node that is highlighted now.
	/// </summary>
	public PadControllerClick firstElement;
	/// <summary>
	/// Read only in Start. When it is true and a UIPanelController sits on this object, each panel
	/// activation highlights firstElement.
	/// </summary>
	public bool NeedToDefaultSelectFE = false;
	[HideInInspector]
	public bool ForceSkipSelection = false;
	[HideInInspector]
	public PadControllerClick prevElement = null;
	[HideInInspector]
	public PadControllerClick nextElement = null;
	UIPanelController panel;
	
	public int SelectedControllerIndex = -1;
 
	#region Key
	/// <summary>
	/// Polled every LateUpdate; a press sends actionForClick to firstElement.
	/// </summary>
	public ControllerButtons KeyForInput;
	/// <summary>
	/// Its ToString() is the SendMessage method name. The bool argument true highlights a node and
	/// false removes the highlight.
	/// </summary>
	public AnimationOrTween.Trigger actionForSelect;
	public AnimationOrTween.Trigger actionForClick;
	public ControllerButtons[] KeysForMoveRight;
	public ControllerButtons[] KeysForMoveLeft;
	public ControllerButtons[] KeysForMoveUP;
	public ControllerButtons[] KeysForMoveDown;
 
	public ControllerButtons KeyForMoveLeft = ControllerButtons.NONE;
	public ControllerButtons KeyForMoveRight = ControllerButtons.NONE;
	public ControllerButtons KeyForMoveUp = ControllerButtons.NONE;
	public ControllerButtons KeyForMoveDown = ControllerButtons.NONE;
	/// <summary>
	/// Each is polled with AxisPressed every frame. Start overwrites all four with left-stick
	/// directions whenever a draggable panel is found.
	/// </summary>
	public ControllerAnalogClick AnalogClickToLeft;
	public ControllerAnalogClick AnalogClickToRight;
	public ControllerAnalogClick AnalogClickToUP;
	public ControllerAnalogClick AnalogClickToDown;
 
	/// <summary>
	/// Read through checkClick; any pressed entry counts as that direction, alongside the single
	/// key and the single axis.
	/// </summary>
	public ControllerAnalogClick[] AnalogsClickToLeft;
	public ControllerAnalogClick[] AnalogsClickToRight;
	public ControllerAnalogClick[] AnalogsClickToUP;
	public ControllerAnalogClick[] AnalogsClickToDown;
	/// <summary>
	/// When true, moves and highlights skip every isActive check on both nodes.
	/// </summary>
	public bool ForceCheck = false;
	#endregion
	public UIDraggablePanel _DraggablePanel;
	public ListSlide slider;
	public UIGrid _grid;
	public bool use_auto_scroll = false;
 
	public delegate void ItemSelected(object sender, AnimationOrTween.Trigger e);
 
	public event ItemSelected ItemSelectedEvent;
	public event ItemSelected ItemClickEvent;
	public event ItemSelected slideRight;
	public event ItemSelected slideLeft;
	/// <summary>
	/// Only this component is destroyed, not its GameObject, so LateUpdate never runs when
	/// PadControllerManager.Instance is absent.
	/// </summary>
	void Awake()
	{
		if (!PadControllerManager.Exists)
		{
			Destroy (this);
			return;
		}
	}
 
	void Start()
	{
		panel = transform.GetComponent<UIPanelController>();
		if (panel != null&&NeedToDefaultSelectFE)
		{
			// Subscribed to the start of activation, so the highlight is applied again each time
			// the panel activates, not only once.
			panel.EventStartActivating += panel_EventActivated;
		}
		if (_DraggablePanel == null)
		{
			_DraggablePanel = NGUITools.FindInParents<UIDraggablePanel>(this.gameObject);
		}
		if(slider == null)
		{
			slider = NGUITools.FindInParents<ListSlide>(this.gameObject);
		}
		// The grid is looked up only when none is set in the inspector. Auto
		// scroll reads its cellHeight whenever a draggable panel exists.
		if (_grid == null) _grid = NGUITools.FindInParents<UIGrid>(this.gameObject);
		// Inside a draggable panel the inspector's analog settings are replaced with left-stick
		// navigation.
		if (_DraggablePanel != null)
		{
			AnalogClickToLeft = ControllerAnalogClick.LEFT_STICK_LEFT;
			AnalogClickToRight = ControllerAnalogClick.LEFT_STICK_RIGHT;
			AnalogClickToUP = ControllerAnalogClick.LEFT_STICK_UP;
			AnalogClickToDown = ControllerAnalogClick.LEFT_STICK_DOWN;
		}
	}
 
	/// <summary>
	/// Highlights only while at least one pad is connected. sender and e are ignored, which is why
	/// LateUpdate can call this with nulls after paging the slider.
	/// </summary>
	public void panel_EventActivated(object sender, EventArgs e)
	{
		if (!ForceSkipSelection&&firstElement != null && PadControllerManager.Instance.PadCount() > 0)
		{
			firstElement.SendMessage(actionForSelect.ToString(), true, SendMessageOptions.DontRequireReceiver);
			SendSelectEventHeandler(firstElement.gameObject, actionForSelect);
		}
	}
 
	/// <summary>
	/// The blocks run in a fixed order: down, up, right, left, then confirm. Each block starts from
	/// the firstElement the previous block left, so down and right pressed in the same frame move
	/// diagonally.
	/// </summary>
	void LateUpdate()
	{
		
		if (PadControllerManager.Instance.isPressed(KeyForMoveDown) || PadControllerManager.Instance.AxisPressed(AnalogClickToDown)||checkClick(null,AnalogsClickToDown))
		{
			// The empty branch is the case where a normal link move follows. Only when no active
			// down neighbour exists does the panel shift by one cellHeight; with cellHeight 40 it
			// moves 40 units up, bringing lower rows into view.
			if (use_auto_scroll)
				{if(firstElement != null && firstElement.down != null && (firstElement.isActive() && firstElement.down.isActive()|| ForceCheck))
				{}
				else
					{
						if (_DraggablePanel != null) 
						{
							_DraggablePanel.MoveRelative(new Vector3 (0, _grid.cellHeight, 0));
							// Pulls the panel back inside its content bounds if the shift overshot
							// the end of the list.
							_DraggablePanel.RestrictWithinBounds (false);
						}
				}
			}
			
			// The old node is unhighlighted before the reassignment so it does not stay lit.
			if (firstElement != null && firstElement.down != null)
			{
				if (firstElement.isActive() && firstElement.down.isActive()||ForceCheck)
				{
					firstElement.SendMessage(actionForSelect.ToString(), false, SendMessageOptions.DontRequireReceiver);
					firstElement = firstElement.down;
				}
			}
			// This runs even when no move happened, so a press at an edge sends the highlight to
			// the same node again and raises ItemSelectedEvent again.
			if (firstElement != null)
			{
				if (firstElement.isActive()||ForceCheck)
				{
					firstElement.SendMessage(actionForSelect.ToString(), true, SendMessageOptions.DontRequireReceiver);
					SendSelectEventHeandler(firstElement.gameObject, actionForSelect);
				}
			}
		}
		if (PadControllerManager.Instance.isPressed(KeyForMoveUp) || PadControllerManager.Instance.AxisPressed(AnalogClickToUP)||checkClick(null,AnalogsClickToUP))
		{
			if (use_auto_scroll)
			{
				if(firstElement != null && firstElement.top != null && (firstElement.isActive() && firstElement.top.isActive()|| ForceCheck))
				{}
				else
				{
					if (_DraggablePanel != null) 
					{
						// Negative offset, the mirror of the down case: with cellHeight 40 the
						// panel moves 40 units down, showing rows above.
						_DraggablePanel.MoveRelative (new Vector3 (0, -_grid.cellHeight, 0));
						_DraggablePanel.RestrictWithinBounds(false);
					}
				}
			}
			if (firstElement != null && firstElement.top != null)
			{
				if (firstElement.isActive() && firstElement.top.isActive()||ForceCheck)
				{
					firstElement.SendMessage(actionForSelect.ToString(), false, SendMessageOptions.DontRequireReceiver);
					firstElement = firstElement.top;
				}
			}
			if (firstElement != null)
			{
				if (firstElement.isActive()||ForceCheck)
				{
					firstElement.SendMessage(actionForSelect.ToString(), true, SendMessageOptions.DontRequireReceiver);
					SendSelectEventHeandler(firstElement.gameObject, actionForSelect);
				}
			}
		}
		if (PadControllerManager.Instance.isPressed(KeyForMoveRight) || PadControllerManager.Instance.AxisPressed(AnalogClickToRight)||checkClick(null,AnalogsClickToRight))
		{
			if (use_auto_scroll)
			{
				if(firstElement != null && firstElement.right != null && (firstElement.isActive() && firstElement.right.isActive()|| ForceCheck))
				{}
				else
				{
					// Paging happens only while the slider's right-button collider passes
					// CheckAvtiveForGamePad. After SlideRight the cursor steps to the right link
					// without an isActive check, and panel_EventActivated then highlights it.
					if (firstElement != null && slider != null && NGUITools.CheckAvtiveForGamePad(slider.rightButton.GetComponent<BoxCollider>()))
					{
						slider.SlideRight();
						if(firstElement.right != null)
						{
							firstElement.SendMessage(actionForSelect.ToString(), false, SendMessageOptions.DontRequireReceiver);
							firstElement = firstElement.right;
						}
						panel_EventActivated(null,null);
					}
				}
			}
			
			// After paging, this regular move can run from the new node too, so a single press can
			// advance two nodes when that node also has an active right neighbour.
			if (firstElement != null && firstElement.right != null)
			{
				if (firstElement.isActive() && firstElement.right.isActive()||ForceCheck)
				{
					firstElement.SendMessage(actionForSelect.ToString(), false, SendMessageOptions.DontRequireReceiver);
					firstElement = firstElement.right;
				}
			}
			if (firstElement != null)
			{
				if (firstElement.isActive()||ForceCheck)
				{
					firstElement.SendMessage(actionForSelect.ToString(), true, SendMessageOptions.DontRequireReceiver);
					SendSelectEventHeandler(firstElement.gameObject, actionForSelect);
				}
			}
		}
		if (PadControllerManager.Instance.isPressed(KeyForMoveLeft) || PadControllerManager.Instance.AxisPressed(AnalogClickToLeft)||checkClick(null,AnalogsClickToLeft))
		{
			if (use_auto_scroll)
			{
				if(firstElement != null && firstElement.left != null && (firstElement.isActive() && firstElement.left.isActive()|| ForceCheck))
				{}
				else
				{
					// Mirror of the right case, using the slider's left button, SlideLeft and the
					// left links.
					if (firstElement != null && slider != null && NGUITools.CheckAvtiveForGamePad(slider.leftButton.GetComponent<BoxCollider>()))
					{
						slider.SlideLeft();
						if(firstElement.left != null)
						{
							firstElement.SendMessage(actionForSelect.ToString(), false, SendMessageOptions.DontRequireReceiver);
							firstElement = firstElement.left;
						}
						panel_EventActivated(null,null);
					}
				}
			}
			if (firstElement != null && firstElement.left != null)			
			{
				if (firstElement.isActive() && firstElement.left.isActive()||ForceCheck)
				{
					firstElement.SendMessage(actionForSelect.ToString(), false, SendMessageOptions.DontRequireReceiver);
					firstElement = firstElement.left;
				}
			}
			if (firstElement != null)
			{
				if (firstElement.isActive()||ForceCheck)
				{
					firstElement.SendMessage(actionForSelect.ToString(), true, SendMessageOptions.DontRequireReceiver);
					SendSelectEventHeandler(firstElement.gameObject, actionForSelect);
				}
			}
		}
		// The click message carries no bool argument. enableInput lets the click fire even when
		// firstElement is inactive.
		if (firstElement != null && PadControllerManager.Instance.isPressed(KeyForInput))
		{
				if (firstElement.isActive()&&firstElement.isActive()||enableInput)
				{
					firstElement.SendMessage(actionForClick.ToString(),SendMessageOptions.DontRequireReceiver);
					SendClickEventHeandler(firstElement.gameObject,actionForClick);
				}
		}
	}
	public bool enableInput;
	/// <summary>
	/// Returns true on the first pressed button or axis. A null array is skipped, so with both
	/// arrays null the result is false.
	/// </summary>
	private bool checkClick(ControllerButtons[] buttons,ControllerAnalogClick[] analogs)
	{
		if(buttons != null)
		foreach(var item in buttons)
		{
			if (PadControllerManager.Instance.isPressed(item)) return true;
		}
		if (analogs != null)
		foreach(var item in analogs)
		{
			if (PadControllerManager.Instance.AxisPressed(item)) return true;
		}
		return false;
	}
 
	#region Events
	/// <summary>
	/// Raised only when there are subscribers. The sender passed is the selected GameObject, not
	/// this controller.
	/// </summary>
	private void SendSelectEventHeandler(GameObject Obj,AnimationOrTween.Trigger eventType)
	{
		if (ItemSelectedEvent != null)
		{
			ItemSelectedEvent(Obj,eventType);
		}
	}
	private void SendClickEventHeandler(GameObject Obj,AnimationOrTween.Trigger eventType)
	{
		if (ItemClickEvent != null)
		{
			ItemClickEvent(Obj,eventType);
		}
	}
	#endregion
 
	#region Static Methods
	
	/// <summary>
	/// Clears only the single-axis fields; the Analogs arrays stay, so checkClick can still
	/// navigate with the sticks.
	/// </summary>
	public void DisableAxisNavigation()
	{
		AnalogClickToLeft = ControllerAnalogClick.NONE;
		AnalogClickToRight = ControllerAnalogClick.NONE;
		AnalogClickToUP = ControllerAnalogClick.NONE;
		AnalogClickToDown = ControllerAnalogClick.NONE;
	}
	/// <summary>
	/// Clears only the d-pad keys; the analog fields and arrays keep working.
	/// </summary>
	public void DisableNavigationInputs()
	{
		KeyForMoveLeft = ControllerButtons.NONE;
		KeyForMoveRight = ControllerButtons.NONE;
		KeyForMoveUp = ControllerButtons.NONE;
		KeyForMoveDown = ControllerButtons.NONE;
	}
	/// <summary>
	/// Replaces single-axis navigation with arrays covering both sticks and restores the d-pad
	/// keys, so no direction is tested twice through the same axis.
	/// </summary>
	public void SetAllKeysAndStickNavigation()
	{
		DisableAxisNavigation();
		AnalogsClickToLeft = new[] { ControllerAnalogClick.LEFT_STICK_LEFT, ControllerAnalogClick.RIGHT_STICK_LEFT };
		AnalogsClickToRight = new[] { ControllerAnalogClick.LEFT_STICK_RIGHT, ControllerAnalogClick.RIGHT_STICK_RIGHT };
		AnalogsClickToUP = new[] { ControllerAnalogClick.LEFT_STICK_UP,ControllerAnalogClick.RIGHT_STICK_UP };
		AnalogsClickToDown = new[] { ControllerAnalogClick.LEFT_STICK_DOWN,ControllerAnalogClick.RIGHT_STICK_DOWN };
		KeyForMoveLeft = ControllerButtons.LEFT;
		KeyForMoveRight = ControllerButtons.RIGHT;
		KeyForMoveUp = ControllerButtons.UP;
		KeyForMoveDown = ControllerButtons.DOWN;
	}
	/// <summary>
	/// Leaves the Analogs arrays untouched, so stick navigation set through them survives.
	/// </summary>
	public void SetDefaultNavigationInputs()
	{
		KeyForMoveLeft = ControllerButtons.LEFT;
		KeyForMoveRight = ControllerButtons.RIGHT;
		KeyForMoveUp = ControllerButtons.UP;
		KeyForMoveDown = ControllerButtons.DOWN;
		AnalogClickToLeft = ControllerAnalogClick.NONE;
		AnalogClickToRight = ControllerAnalogClick.NONE;
		AnalogClickToUP = ControllerAnalogClick.NONE;
		AnalogClickToDown = ControllerAnalogClick.NONE;
	}
	public void SetAllAxisToNavigate()
	{
		AnalogsClickToLeft = new[] { ControllerAnalogClick.LEFT_STICK_LEFT, ControllerAnalogClick.RIGHT_STICK_LEFT };
		AnalogsClickToRight = new[] { ControllerAnalogClick.LEFT_STICK_RIGHT, ControllerAnalogClick.RIGHT_STICK_RIGHT };
		AnalogsClickToUP = new[] { ControllerAnalogClick.LEFT_STICK_UP,ControllerAnalogClick.RIGHT_STICK_UP };
		AnalogsClickToDown = new[] { ControllerAnalogClick.LEFT_STICK_DOWN,ControllerAnalogClick.RIGHT_STICK_DOWN };
	}
	/// <summary>
	/// Drops the right stick, which SetAllAxisToNavigate had included.
	/// </summary>
	public void SetLeftAxisToNavigate()
	{
		AnalogsClickToLeft = new[] { ControllerAnalogClick.LEFT_STICK_LEFT };
		AnalogsClickToRight = new[] { ControllerAnalogClick.LEFT_STICK_RIGHT };
		AnalogsClickToUP = new[] { ControllerAnalogClick.LEFT_STICK_UP };
		AnalogsClickToDown = new[] { ControllerAnalogClick.LEFT_STICK_DOWN };
	}
 
	public void HideLastHoveredItem()
	{
		// Removes the highlight without moving the cursor. firstElement must be non-null here.
		firstElement.SendMessage(actionForSelect.ToString(), false, SendMessageOptions.DontRequireReceiver);
	}
 
	/// <summary>
	/// Создание листа ControllerClick из GameObjects которые ему принадлежат.
	/// Необходимо для вертикального и горизонтального меню с кнопками.
	/// </summary>
	public static PadControllerClick CreateNodeGrid(List<GameObject> list, Boolean isVertical = true, bool setSircle = false)
	{
		// Nodes are linked in list order, and any object without a PadControllerClick gets one
		// added. For A, B, C vertical: A.down=B, B.top=A, B.down=C, C.top=B. An empty list returns
		// null. Links on the other axis are left as they are.
		PadControllerClick previousController = null;
		PadControllerClick firstController = null;
		var buttons = new List<PadControllerClick>();
		foreach (var go in list)
		{
			var PCC = go.GetComponent<PadControllerClick>();
			if (PCC == null)
			{
				PCC = go.AddComponent<PadControllerClick>();
			}
			buttons.Add(PCC);
			if (previousController != null)
			{
				if (isVertical)
				{
					previousController.down = PCC;
					PCC.top = previousController;
				}
				else
				{
					previousController.right = PCC;
					PCC.left = previousController;
				}
			}
			else
			{
				firstController = PCC;
			}
			previousController = PCC;
		}
		//Соеденяем в кольцо
		if (setSircle && buttons.Count > 1)
		{
			// With setSircle and A, B, C vertical, C.down=A and A.top=C. The count check keeps a
			// single node from linking to itself.
			var total = buttons.Count;
			if (isVertical)
			{
				buttons[total - 1].down = buttons[0];
				buttons[0].top = buttons[total - 1];
			}
			else
			{
				buttons[total - 1].right = buttons[0];
				buttons[0].left = buttons[total - 1];
			}
		}
		return firstController;
	}
	/// <summary>
	/// Создает кольцо из ControllerClick (List)
	/// </summary>
	public static PadControllerClick CreateCircleControllerClicks(List<PadControllerClick> buttons)
	{
		// A single node is returned without links, so it never points to itself.
		if (buttons == null || buttons.Count == 0) return null;
		if (buttons.Count == 1)
		{
			return buttons[0];
		}
		else
		{
			PadControllerClick prev = null;
			PadControllerClick curr = null;
			// Only left and right links are written; vertical links stay as they are. For A, B, C:
			// A.right=B, B.left=A, B.right=C, C.left=B.
			for (int i = 0; i < buttons.Count; i++)
			{
				prev = curr;
				curr = buttons[i];
				if (prev != null)
				{
					curr.left = prev;
					prev.right = curr;
				}
			}
			// Closes the ring: with A, B, C, A.left=C and C.right=A.
			buttons[0].left = buttons[buttons.Count - 1];
			buttons[buttons.Count - 1].right = buttons[0];
			return buttons[0];
		}
 
	}
	/// <summary>
	/// Создает кольцо из ControllerClick (Array)
	/// </summary>
	public static PadControllerClick CreateCircleForFewControllerClicks(params PadControllerClick[] buttons)
	{
		// The params array is copied with ToList. Calling with no arguments gives an empty list
		// and so returns null.
		return CreateCircleControllerClicks(buttons.ToList());
	}
 
	#endregion
	#endregion
}
