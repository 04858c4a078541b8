/*
 * Sizes a hint box around its label and places a continue label and an OK button under it. Start
 * resets the background to unit scale and calls UpdateGUI, which measures the wrapped text and
 * scales the sliced background with padding. CompleteTween marks the tween done and positions the
 * continue label and button against the background's current scale. If the continue label is
 * visible, it also shows a gamepad hint. OnDisable resets the scale and the flag and hides that
 * hint, so each reopening starts from unit scale.
 */
using UnityEngine;

public class HelperController : MonoBehaviour
{
	public UISprite circle;
	public UISlicedSprite field;
	public UILabel label;
	public UILabel continueLabel;
	public GameObject okButton;
	public Transform okButtonTransform;
	public bool tweenComplete;
	private float _height;
	private Vector2 startRect;
	public int labelW = 400;
	public int widthOffset = 45;
	public int heightOffset = 70;
	/// <summary>
	/// Never changed here, so the larger padding branches in UpdateGUI are the ones taken.
	/// </summary>
	private bool _x2 = true;

	private void Start()
	{
		if (okButton != null)
		{
			this.okButtonTransform = okButton.transform;
		}
		this.tweenComplete = false;
		field.cachedTransform.localScale = Vector3.one;
		UpdateGUI();
	}

	public void CompleteTween()
	{
		tweenComplete = true;
		ArrangeGUI(true);
	}

	public void UpdateGUI()
	{
        startRect = TextUtils.GetMultilineTextFieldRect(label, labelW);
		if (!Platforms.IsRetina || Application.platform == RuntimePlatform.Android)
		{
			// Example: text measuring 300 by 40, with widthOffset 45 and heightOffset 70, gives a
			// scale of 390 by 180.
			field.cachedTransform.localScale = new Vector3(startRect.x + (float)(widthOffset * 2), startRect.y + (float)((!_x2) ? heightOffset : (2 * heightOffset)), 1f);
		}
		else
		{
			// On a retina screen that is not Android, the padded height is halved, and 20 is added
			// when the text is under 100 tall. For the same example this gives (40 + 85) * 0.5 +
			// 20 = 82.5.
			field.cachedTransform.localScale = new Vector3(startRect.x + (float)(widthOffset * 2), (startRect.y + (float)((!_x2) ? heightOffset : (heightOffset + 15f))) * 0.5f + ((!_x2) ? 0f : ((!(startRect.y < 100f)) ? 0f : 20f)), 1f);
		}
	}

	private void ArrangeGUI(bool final)
	{
		// With empty text, nothing is repositioned and no pad hint is shown.
		if (string.IsNullOrEmpty(this.label.text))
		{
			return;
		}
		Vector2 vector = TextUtils.GetMultilineTextFieldRect(this.label, this.labelW);
		if (this.continueLabel != null)
		{
			if (final)
			{
				if (!Platforms.IsRetina || Application.platform == RuntimePlatform.Android)
				{
					// The continue label goes 13 units below the text on non-retina screens or
					// Android, and 35 units above the background's lower extent otherwise.
					this.continueLabel.cachedTransform.localPosition = new Vector3(this.field.cachedTransform.localPosition.x + this.field.cachedTransform.localScale.x / 2f, this.label.cachedTransform.localPosition.y - vector.y - 13f, 0f);
				}
				else
				{
					this.continueLabel.cachedTransform.localPosition = new Vector3(this.field.cachedTransform.localPosition.x + this.field.cachedTransform.localScale.x / 2f, this.field.cachedTransform.localPosition.y - this.field.cachedTransform.localScale.y + 35f, 0f);
				}
				if (this.continueLabel.gameObject.activeSelf && this.continueLabel.enabled)
				{
					MessageBoxManager.Instance.ShowPadHelper("HelperController", GamePadHelpController.GetContinue(), MessageBoxManager.PadHelpPriorities.Top, true);
				}
			}
		}
		if (this.okButtonTransform != null)
		{
			if (final)
			{
				// The button is placed half the background's width across from its position and 17
				// units above a point one background height below it.
				this.okButtonTransform.localPosition = new Vector3(this.field.cachedTransform.localPosition.x + this.field.cachedTransform.localScale.x / 2f, this.field.cachedTransform.localPosition.y - this.field.cachedTransform.localScale.y + 17f, 0f);
			}
		}
	}

	private void OnDisable()
	{
		this.field.cachedTransform.localScale = Vector3.one;
		this.tweenComplete = false;
		MessageBoxManager.Instance.HidePadHelper("HelperController");
	}
}
