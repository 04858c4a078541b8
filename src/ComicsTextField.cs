/*
 * Sizes a speech-bubble text box once after start-up. Start takes a font and a reference scale
 * from the LabelViewSizeList on the camera that renders this object's layer, and gives the owner
 * transform the inverse of that scale. On the first Update, ArrangeGUI sets the label's wrap
 * width, measures the text and stretches the background and arrow to fit. It then moves the label
 * so its left edge sits half the text width left of centre.
 */
using UnityEngine;

public class ComicsTextField : MonoBehaviour
{
	public UISlicedSprite _backGround;

	public UILabel _text;

	public UISprite _arrow;

	public int labelWidth = 400;

	public int widthOffset = 20;

	public int heightOffset = 15;

	public Transform ownerScale;

	public bool _tweenComplete;

	/// <summary>
	/// Local scale of the listener's target transform; every width and offset in ArrangeGUI is
	/// multiplied by its x component.
	/// </summary>
	private Vector3 relScale;
	private Vector3 saveArrowScale;

	void Start()
	{
		_tweenComplete = false;

		if (_arrow)
			saveArrowScale = _arrow.transform.localScale;

		Camera cam = NGUITools.FindCameraForLayer(this.gameObject.layer);
		LabelViewSizeList listener = cam.GetComponent<LabelViewSizeList>();
		UIFont font = listener.GetLabelFont();

		if (_text)
		{
			_text.font = font;
			_text.MakePixelPerfect();
		}
			
		if (null != listener.targetScale)
			relScale = listener.targetScale.localScale;

		// The inverse scale cancels the reference scale on the owner; for example, a target scale
		// of 0.5 gives the owner a scale of 2.
		Vector3 ownerWantScale = new Vector3(1.0f/relScale.x, 1.0f/relScale.y, 1.0f);
		if (ownerScale)
			ownerScale.localScale = ownerWantScale;
	}

	void Update()
	{
		if (!_tweenComplete)
			ArrangeGUI();
	}

	private void ArrangeGUI()
	{
		// complete tween and set up correct position
		_tweenComplete = true;

		// Example: with labelWidth 400 and relScale.x 0.5, the wrap width is ceil(400 * 1.0) =
		// 400.
		int currentLabelWidth = Mathf.CeilToInt(labelWidth*(relScale.x*2.0f));
		if (_text)
			_text.lineWidth = currentLabelWidth;
		Vector2 sizeResult = TextUtils.GetMultilineTextFieldRect(_text, currentLabelWidth);

		if (_arrow)
			_arrow.transform.localScale = new Vector3(saveArrowScale.x*relScale.x, saveArrowScale.y, saveArrowScale.z);

		if (null != _backGround)
		{

			// On non-retina screens or Android, both offsets are doubled by the scale. Otherwise
			// the height offset counts once and the whole height is halved.
			if (!Platforms.IsRetina || Application.platform == RuntimePlatform.Android)
			{
				_backGround.transform.localScale = new Vector3(sizeResult.x + (float)(widthOffset * relScale.x*2.0f), sizeResult.y + (float)(heightOffset * relScale.x*2.0f), 1.0f); 
			}
			else
			{
				_backGround.transform.localScale = new Vector3(sizeResult.x + (float)(widthOffset * relScale.x*2.0f), (sizeResult.y + (float)(heightOffset * relScale.x)) * 0.5f, 1.0f);					
			}

			_backGround.MakePixelPerfect();
		}

		// The label moves left by half the measured width, and both coordinates are rounded to
		// whole units.
		if (_text)
			_text.transform.localPosition = new Vector3(Mathf.Round(-(sizeResult.x / 2)), Mathf.Round(_text.transform.localPosition.y), _text.transform.localPosition.z);

	}
}
