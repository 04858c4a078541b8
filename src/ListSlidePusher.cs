/*
 * Forwards NGUI press, drag and scroll events received by this object to a ListSlide or ListSlide2
 * on listSlideObject, choosing ListSlide when both are present. Events are forwarded only while
 * this component is enabled and its object is active.
 */
using UnityEngine;

public class ListSlidePusher : MonoBehaviour
{
	public GameObject listSlideObject;
	private ListSlide listSlide;
	private ListSlide2 listSlide2;

	void Awake ()
	{
		if (listSlideObject != null) {
			if (listSlideObject.GetComponent<ListSlide> () != null) {
				listSlide = listSlideObject.GetComponent<ListSlide> ();
			} else if (listSlideObject.GetComponent<ListSlide2> () != null) {
				listSlide2 = listSlideObject.GetComponent<ListSlide2> ();
			}
		}
	}

	void OnPress (bool pressed)
	{
		if (enabled && gameObject.activeSelf && listSlide != null) {
			listSlide.Press (pressed);
		} else if (enabled && gameObject.activeSelf && listSlide2 != null) {
			listSlide2.Press (pressed);
		}
	}
	
	void OnDrag (Vector2 delta)
	{
		if (enabled && gameObject.activeSelf && listSlide != null) {
			listSlide.Drag (delta);
		} else if (enabled && gameObject.activeSelf && listSlide2 != null) {
			// The content width and dots are rebuilt before every forwarded drag, so children
			// added since enable are counted. The drag then goes through DragEvent rather than
			// Drag.
			listSlide2.EnableListSlide ();
			listSlide2.DragEvent (delta);
		}
	}

	void OnScroll (float delta)
	{
		if (enabled && gameObject.activeSelf) {
			if (listSlide != null) {
				// Only ListSlide receives scroll; its Scroll has an empty body.
				listSlide.Scroll (delta);
			}
		}
	}
}
