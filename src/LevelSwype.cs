/*
 * Turns a horizontal drag on this object into a page change. On release, a local x offset above
 * delta clicks the visible previous button, and an offset below -delta clicks the visible next
 * button. Otherwise the object tweens back to zero in 0.15 s.
 */
using UnityEngine;

public class LevelSwype : MonoBehaviour {
	public LevelInfoController levelInfo;

	public float delta = 10f;

	private void OnPress(bool pressed) {
		if (!pressed) {

			float tweenerDelta = transform.localPosition.x;
			// An offset of exactly zero means there was no drag, so release does nothing.
			if (tweenerDelta == 0) {
				return;
			}

			GameObject selectedButton = null;

			if (tweenerDelta > delta) {
				if (levelInfo.prev.isVisible)
					selectedButton = levelInfo.prev.gameObject;
			} else if (tweenerDelta < -delta) {
				if (levelInfo.next.isVisible)
					selectedButton = levelInfo.next.gameObject;
			}

			if (selectedButton != null) {
				UITweenContainer c = selectedButton.GetComponent<UITweenContainer>();
				if (c != null) {
					// The button's first tween starts from the current drag offset, so with delta
					// 10 a release at x = 25 continues from 25 rather than jumping.
					c.vector3Tweens[0].from = new Vector3(tweenerDelta, 0, 0);
				}
				c.AllTweensFinished += HandleTwAllTweensFinished;
				selectedButton.SendMessage("OnClick");
			}

			if (selectedButton == null) {
				TweenPosition.Begin(gameObject, 0.15f, Vector3.zero);
			}
		}
	}

	void HandleTwAllTweensFinished(object sender, System.EventArgs e)
	{
		var tw = sender as UITweenContainer;
		// The tween start is reset to zero and the handler detached, so a later plain click on the
		// button is not affected.
		tw.vector3Tweens[0].from = Vector3.zero;
		tw.AllTweensFinished -= HandleTwAllTweensFinished;
	}
}
