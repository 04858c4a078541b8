/*
 * Pages a clipped grid sideways one panel width at a time, moving the grid child with an iTween
 * tween while keeping an optional dot indicator and left and right arrow buttons in step. Awake
 * records the grid's starting x and the panel's clip width. UpdateSlide rebuilds the content width
 * from the list helper's item count, resets the dots, pulls the grid back inside the content, then
 * refreshes the active dot and the buttons. It runs whenever the helper's count changes while this
 * component is enabled. Drag starts a page move once two successive deltas add up to deltaStep.
 * SlideLeft and SlideRight feed it one full step.
 */
using UnityEngine;

public class ListSlide : MonoBehaviour
{
	public DotScrollList dotScroll;

	public UIListHelper listHelper;

	public GameObject leftButton;
	public GameObject rightButton;

	private Transform target;

	private UIButtonController _leftBtn;
	private UIButtonController _rightBtn;

	/// <summary>
	/// Drag threshold, and also the size of the drag that SlideLeft and SlideRight send, so a
	/// single button press always crosses it.
	/// </summary>
	private float deltaStep = 10;
	private float startPosition;
	private Vector2 currentDelta;
	private Vector2 lastDelta;
	/// <summary>
	/// Page width: the panel's clip width, which is how far one slide moves the grid.
	/// </summary>
	private float sizeList;
	/// <summary>
	/// Total content width, computed as cellWidth times the number of columns.
	/// </summary>
	private float allLine;
	private UIGrid grid;
	private int countDot;

	void Awake ()
	{
		// Awake needs a child named Grid; its starting x becomes the origin for every page
		// position and dot index.
		target = gameObject.transform.FindChild ("Grid");
		_leftBtn = leftButton.GetComponent<UIButtonController> ();
		_rightBtn = rightButton.GetComponent<UIButtonController> ();

		startPosition = target.localPosition.x;

		ShowLeftButton (false);
		ShowRightButton (false);

		grid = target.GetComponent<UIGrid> ();

		if (listHelper == null) {
			listHelper = GetComponent<UIListHelper> ();
		}

		if (listHelper != null) {
			listHelper.CountChanged += HandleListHelperCountChanged;
		}

		// NGUI clipRange holds the centre in x,y and the size in z,w, so z is the visible width.
		sizeList = GetComponent<UIPanel> ().clipRange.z;
	}

	void HandleListHelperCountChanged (object sender, System.EventArgs e)
	{
		// Count changes while disabled are ignored; ResetPosition or UpdateSlide must then be
		// called to bring dots and buttons up to date.
		if (enabled) {
			UpdateSlide ();
		}
	}

	public void Press (bool pressed)
	{

	}
	
	public void Scroll (float delta)
	{

	}

	public void ResetPosition ()
	{
		target.transform.localPosition = new Vector3 (startPosition, target.transform.localPosition.y, target.transform.localPosition.z);
		UpdateSlide ();
	}

	public void UpdateSlide ()
	{
		CalcAllLine ();
		CalcDotsCount ();
		CheckLimit ();
		SetCurrentActiveDot ();
		CheckButtons ();
	}

	public void SlideLeft ()
	{
		Vector2 drag = new Vector2 (deltaStep, 0);
		Drag (drag);
	}

	public void SlideRight ()
	{
		Vector2 drag = new Vector2 (-deltaStep, 0);
		Drag (drag);
	}

	public void Drag (Vector2 delta)
	{

		// Any running tween on the grid blocks new drags, so a page move always finishes before
		// the next one starts.
		if (iTween.Count (target.gameObject) > 0)
			return;

		// Only the current and previous deltas are summed, not a running total. Two drags of 6
		// give 12 and cross the threshold of 10. Drags of 4 give 4, then 8, then 8 again, so they
		// never cross it.
		currentDelta = new Vector2 (lastDelta.x + delta.x, lastDelta.y + delta.y);
		lastDelta = delta;
		
		if (currentDelta.x <= -deltaStep || currentDelta.x >= deltaStep) {
			// The threshold guarantees currentDelta.x is not zero, so sign is +1 or -1.
			int sign = Mathf.CeilToInt (currentDelta.x / Mathf.Abs (currentDelta.x));
			bool canSlide;
			if (sign < 0) {
				// A leftward page is allowed only while another page lies beyond the current one.
				// With start 0, allLine 1500 and sizeList 500, at -500 the check is -1000 > -1499
				// and passes; at -1000 it is -1500 > -1499 and fails, which leaves pages at 0,
				// -500 and -1000.
				canSlide = target.localPosition.x - sizeList > startPosition - allLine + 1;
			} else {
				// Going back is allowed only if one page back does not pass the start. CeilToInt
				// absorbs float drift left by the tweens.
				canSlide = Mathf.CeilToInt (target.localPosition.x + sizeList) <= Mathf.CeilToInt (startPosition);
			}

			if (canSlide) {
				iTween.MoveTo (target.gameObject, iTween.Hash ("position", new Vector3 (target.localPosition.x + sign * sizeList,
				                                                                       target.localPosition.y, target.localPosition.z), "time", 0.5f, "islocal", true, "onComplete", "CheckButtons"));

				if (dotScroll != null) {
					// The dot index comes from the destination, not the current position. From
					// -500, moving left with size 500 gives (0 - (-1000)) / 500 = 2.
					float index = (startPosition - (target.localPosition.x + sign * sizeList)) / sizeList;
					int aIndex = Mathf.Abs ((int)index);
					dotScroll.SetActiveDot (aIndex);
				}

				if (sign < 0 && rightButton != null) {
					// The right button hides when the destination is the last page. From -500 the
					// test is -1500 < -1499.
					if (target.localPosition.x - sizeList * 2 < startPosition - allLine + 1) {
						ShowRightButton (false);
					}
					ShowLeftButton (true);
				} else if (leftButton != null) {
					if (Mathf.CeilToInt (target.localPosition.x + sizeList) == Mathf.CeilToInt (startPosition)) {
						ShowLeftButton (false);
					}
					ShowRightButton (true);
				}
			}
			
			// The accumulated deltas are cleared whenever the threshold is reached, even if the
			// bounds blocked the move.
			currentDelta = new Vector2 (0, 0);
			lastDelta = new Vector2 (0, 0);
		}
	}

    private void SetCurrentActiveDot() {
        if (dotScroll != null) {
            float index = (startPosition - target.localPosition.x) / sizeList;
            int aIndex = Mathf.Abs((int)index);
            dotScroll.SetActiveDot(aIndex);
        }
    }

	private void CalcAllLine ()
	{
		// Columns round up, so 7 items at 3 per line make 3 columns.
		float exactColumns = (listHelper.Items.Count / (float)grid.maxPerLine);

		int columns = Mathf.CeilToInt (exactColumns);

		allLine = grid.cellWidth * columns;
	}

	private void CalcDotsCount ()
	{
		if (dotScroll != null) {
			countDot = Mathf.CeilToInt (allLine / sizeList);
			// A content width that fits in a single page is passed as zero dots rather than one.
			dotScroll.ResetupDot (countDot == 1 ? 0 : countDot);
		}
	}

	/// <summary>
	/// Snaps the grid back when it sits at or past the end of the content, for example after items
	/// were removed, and moves it to start when the list is empty.
	/// </summary>
	private void CheckLimit ()
	{
		if (allLine == 0) {
			target.localPosition = new Vector3 (startPosition, target.localPosition.y, target.localPosition.z);
		} else if (allLine <= Mathf.Abs (target.localPosition.x - startPosition)) {
			int page = 0;
			float elementPos = startPosition;
			
			// Steps back one page width until the offset reaches allLine, then steps forward once.
			// With allLine 1200 and size 500 the loop reaches -1500 and the grid lands at -1000.
			while (allLine > Mathf.Abs (elementPos - startPosition)) {
				page++;
				elementPos -= sizeList;
			}
			page--;
			elementPos += sizeList;

			target.localPosition = new Vector3 (elementPos, target.localPosition.y, target.localPosition.z);
		}
	}

	private void CheckButtons ()
	{
		if (leftButton != null) {
			Vector3 pos = target.localPosition;
			// The left button shows only when the grid is away from the first page and there is
			// content.
			if (Mathf.CeilToInt (pos.x) == Mathf.CeilToInt (startPosition) || allLine == 0) {
				ShowLeftButton (false);
			} else {
				ShowLeftButton (true);
			}
		}
			
		if (rightButton != null) {
			// The right button shows only when at least one more page exists to the right, using
			// the same bound as Drag.
			if (target.localPosition.x - sizeList < startPosition - allLine + 1 || allLine == 0) {
				ShowRightButton (false);
			} else {
				ShowRightButton (true);
			}
		}
	}

	private void ShowLeftButton (bool t)
	{
		// Uses the UIButtonController's visibility when the button has one, and otherwise
		// activates or deactivates the whole object.
		if (_leftBtn) {
			_leftBtn.IsVisible = t;
		} else {
			leftButton.SetActive (t);
		}
	}

	private void ShowRightButton (bool t)
	{
		if (_rightBtn) {
			_rightBtn.IsVisible = t;
		} else {
			rightButton.SetActive (t);
		}
	}
}
