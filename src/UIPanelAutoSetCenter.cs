/*
 * Each frame, in edit mode too, recenters a clipped panel's clip area and keeps its width at least
 * minWidth.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIPanelAutoSetCenter : MonoBehaviour
{
	private UIPanel panel;
	public int minWidth = 0;
	public GameObject minWidthEventReceiver;
	public string minWidthEventMethod = "OnMinWidth";

	private void OnEnable()
	{
		this.panel = base.GetComponent<UIPanel>();
	}

	private void Update()
	{
		if (this.panel != null && this.panel.clipping != UIDrawCall.Clipping.None)
		{
			// Example: width 400 and height 300 give center (200, -150).
			this.panel.clipRange = new Vector4(this.panel.clipRange[2] / 2f, -this.panel.clipRange[3] / 2f, this.panel.clipRange[2], this.panel.clipRange[3]);
		}
		if (this.panel != null && this.panel.clipRange[2] < (float)this.minWidth)
		{
			Vector4 clipRange = this.panel.clipRange;
			if (this.minWidthEventReceiver != null)
			{
				// The value sent is negative: width 300 with minWidth 400 sends -100.
				this.minWidthEventReceiver.SendMessage(this.minWidthEventMethod, clipRange[2] - (float)this.minWidth, SendMessageOptions.DontRequireReceiver);
			}
			clipRange[2] = (float)this.minWidth;
			this.panel.clipRange = clipRange;
		}
	}
}
