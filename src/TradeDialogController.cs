/*
 * Message box that lays out its background, buttons and caption around a content area of a given
 * height.
 */
using UnityEngine;

public class TradeDialogController : MessageBoxController
{
	public IconTextFieldController target;
	public IconTextFieldController price;

	public void HandleArrange(float height)
	{
		// The background is 55 units taller than the content, and the buttons sit at its lower
		// half-height.
		panelBg.transform.localScale = new Vector3(PanelWidth, height + 55f, 1);
		buttonPanel.transform.localPosition = new Vector3(0, -height / 2, 0);
		captionBg.transform.localPosition = new Vector3(0, Mathf.Round(height / 2) + 62f, 0);
		// The caption background is the printed caption width plus 140 units, capped at 20 units
		// less than the panel width; with PanelWidth 400 and a 300-wide caption, 440 is cut to
		// 380.
		float captionWidth = TextUtils.GetPrintedWidth(captionLabel) + 140f;
		if(captionWidth + 20 > PanelWidth)
			captionWidth = PanelWidth - 20;
		captionBg.transform.localScale = new Vector3(captionWidth, 50f, 1);
		captionLabel.transform.localPosition = new Vector3(0, Mathf.Round(height / 2) + 65f, 0);
		// Records that the layout has been applied.
		isArrange = true;
	}
}
