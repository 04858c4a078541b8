/*
 * Event-driven paging for a grid. DragEvent turns a swipe of at least 10 into SlideRightEvent or
 * SlideLeftEvent, and moves the grid itself only when MoveByItself is set. Drag measures the page
 * size from the parent panel's clip rect on each call. Each move locks the UI camera and tells
 * iTween to call EventHadleOn on completeTweenTarget when the tween ends. Press clears the
 * accumulated drag and raises UnpressedEvent on release. EnableListSlide rebuilds the content
 * width and the dots when the component is enabled.
 */
using UnityEngine;

public class ListSlide2 : MonoBehaviour
{
	public DotScrollList dotScroll;

	/// <summary>
	/// Set only through MoveByItself; false unless a caller sets it, so by default swipes raise
	/// events without moving anything.
	/// </summary>
	private bool _moveByItself;

	public Transform target;
	public GameObject completeTweenTarget;
	private float startPosition;
	private Vector2 currentDelta;
	private Vector2 lastDelta;
	private float allLine;
	private UIGrid grid;

	public UIPanelController _panel;

	public event System.EventHandler SlideRightEvent;
	public event System.EventHandler SlideLeftEvent;
	public event System.EventHandler UnpressedEvent;

	public bool MoveByItself {
		set {
			_moveByItself = value;
		}
	}

	void Awake ()
	{
		// Pages are measured from local x 0, not from where the grid starts.
		startPosition = 0;
		grid = target.GetComponent<UIGrid> ();
	}

	public void Press (bool pressed)
	{
		currentDelta = new Vector2 (0, 0);
		lastDelta = new Vector2 (0, 0);
		// UnpressedEvent fires on release only, after the drag state has been cleared.
		if(!pressed && UnpressedEvent != null) {
			this.UnpressedEvent(this, System.EventArgs.Empty);
		}
	}

	void OnEnable ()
	{
		EnableListSlide ();
	}

	public void EnableListSlide ()
	{
		// childCount counts every child transform, inactive ones included, so hidden items still
		// add columns.
		float i = (grid.transform.childCount / (float)grid.maxPerLine);
		int n = Mathf.CeilToInt (i);


		allLine = grid.cellWidth * n;

		if (dotScroll != null) {
			// The dots always use the clip width z, even when Drag pages by height for a
			// horizontal grid.
			float sizeList = transform.parent.GetComponent<UIPanel> ().clipRange.z;
			int countDot = Mathf.CeilToInt (allLine / sizeList);
			dotScroll.ResetupDot (countDot);

			float index = (startPosition - target.localPosition.x) / sizeList;
			int aIndex = Mathf.Abs ((int)index);
			dotScroll.SetActiveDot (aIndex);
		}
	}

	public void DragEvent (Vector2 delta)
	{
		// A swipe does nothing unless the matching event has a subscriber. When MoveByItself is
		// set, the grid moves before the event fires. The delta is already at least 10, so Drag
		// moves on that single call.
		if(delta.x <= -10) {
			if(SlideRightEvent != null) {
				if(_moveByItself) {
					Drag(delta);
				}
				this.SlideRightEvent(this, System.EventArgs.Empty);
			}
		} else if(delta.x >= 10) {
			if(SlideLeftEvent != null) {
				if(_moveByItself) {
					Drag(delta);
				}
				this.SlideLeftEvent(this, System.EventArgs.Empty);
			}
		}
	}

	public void Drag (Vector2 delta)
	{
		if (iTween.Count (target.gameObject) > 0)
			return;

		currentDelta = new Vector2 (lastDelta.x + delta.x, lastDelta.y + delta.y);
		lastDelta = delta;

		float sizeList = 0;
		// Any other arrangement leaves sizeList at 0.
		if (grid.arrangement == UIGrid.Arrangement.Vertical) {
			sizeList = transform.parent.GetComponent<UIPanel> ().clipRange.z;
		}

		if (grid.arrangement == UIGrid.Arrangement.Horizontal) {
			sizeList = transform.parent.GetComponent<UIPanel> ().clipRange.w;
		}
		
		if (currentDelta.x <= -10) {
			// Same end-of-content bound as ListSlide. The camera locks only when a move actually
			// starts.
			if (target.localPosition.x - sizeList > startPosition - allLine + 1) {
				GUIUtils.LockUICamera(true);
				iTween.MoveTo (target.gameObject, iTween.Hash ("position", new Vector3 (target.localPosition.x - sizeList,
				                                                                       target.localPosition.y, target.localPosition.z), "time", 0.5f, "islocal", true, "oncomplete", "EventHadleOn", "oncompletetarget", completeTweenTarget));
				
				// The dot index is computed from the destination position.
				float index = (startPosition - (target.localPosition.x - sizeList)) / sizeList;
				int aIndex = Mathf.Abs ((int)index);
				if (dotScroll != null) {
					dotScroll.SetActiveDot (aIndex);
				}
			}
			
			// The deltas reset after crossing the threshold whether or not the move was allowed.
			currentDelta = new Vector2 (0, 0);
			lastDelta = new Vector2 (0, 0);
		} else if (currentDelta.x >= 10) {
			if (Mathf.CeilToInt (target.localPosition.x + sizeList) <= Mathf.CeilToInt (startPosition)) {
				GUIUtils.LockUICamera(true);
				iTween.MoveTo (target.gameObject, iTween.Hash ("position", new Vector3 (target.localPosition.x + sizeList,
				                                                                       target.localPosition.y, target.localPosition.z), "time", 0.5f, "islocal", true, "oncomplete", "EventHadleOn", "oncompletetarget", completeTweenTarget));
				
				float index = (startPosition - (target.localPosition.x + sizeList)) / sizeList;
				int aIndex = Mathf.Abs ((int)index);
				if (dotScroll != null) {
					dotScroll.SetActiveDot (aIndex);
				}
			}
			
			currentDelta = new Vector2 (0, 0);
			lastDelta = new Vector2 (0, 0);
		}		
	}

	public bool SlideLeft() {
		// Returns false while an iTween component sits on the panel object. Otherwise it returns
		// true even if Drag was blocked by bounds or by a tween already running on the grid.
		if(_panel.gameObject.GetComponent<iTween>() == null) {
			Vector2 drag = new Vector2();
			if(grid.arrangement == UIGrid.Arrangement.Vertical) {
				drag = new Vector2 (10, 0);
			}
			
			if(grid.arrangement == UIGrid.Arrangement.Horizontal) {
				// Drag pages on x for either arrangement, so the step goes on x here too.
				drag = new Vector2 (10, 0);
			} 
			Drag (drag);
			return true;
		}
		return false;
	}
	
	public bool SlideRight() {
		if(_panel.gameObject.GetComponent<iTween>() == null) {
			Vector2 drag = new Vector2();
			// For an arrangement other than Vertical or Horizontal the drag stays zero, and Drag
			// then does nothing.
			if(grid.arrangement == UIGrid.Arrangement.Vertical) {
				drag = new Vector2 (-10, 0);
			}
			
			if(grid.arrangement == UIGrid.Arrangement.Horizontal) {
				drag = new Vector2 (-10, 0);
			}
			Drag (drag);
			return true;
		}
		return false;
	}
}
