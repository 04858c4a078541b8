/*
 * Each frame, in edit mode too, places this object against a side, corner or center of a target
 * rectangle. That rectangle is the padded screen, a container panel's clip area, or a container
 * transform's position and scale. Content size comes from this object's clip size or local scale.
 * GetContentPosition turns side, rectangle and size into a local position with y negated, so lower
 * means more negative.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIStick : MonoBehaviour
{
	public Transform container;
	public UIAnchor.Side side;
	public bool forceCenter = false;
	public bool alterSizeInsteadOfPosition = false;
	public RectOffset padding;

	private void Update()
	{
		Rect rect = new Rect((float)this.padding.left, (float)this.padding.top, (float)(Screen.width - this.padding.horizontal), (float)(Screen.height - this.padding.vertical));
		if (this.container != null)
		{
			UIPanel containerPanel = this.container.GetComponent<UIPanel>();
			if (containerPanel != null)
			{
				if (containerPanel.clipping == UIDrawCall.Clipping.None)
				{
					Debug.LogWarning("Container UIPanel has no clipping set. UIStick is not used.");
					return;
				}
				// A clipped container contributes only its clip size; the rectangle's origin comes
				// from padding alone.
				rect.x = (float)this.padding.left;
				rect.y = (float)this.padding.top;
				rect.width = containerPanel.clipRange[2] - this.padding.horizontal;
				rect.height = containerPanel.clipRange[3] - this.padding.vertical;
			}
			else
			{
				// Without a panel, the container's local scale serves as its width and height.
				rect.x = this.container.localPosition.x + (float)this.padding.left;
				rect.y = this.container.localPosition.y + (float)this.padding.top;
				rect.width = this.container.localScale.x - (float)this.padding.horizontal;
				rect.height = this.container.localScale.y - (float)this.padding.vertical;
			}
		}
		UIPanel ownPanel = base.GetComponent<UIPanel>();
		Vector2 contentPosition;
		if (ownPanel != null)
		{
			if (ownPanel.clipping == UIDrawCall.Clipping.None)
			{
				Debug.LogWarning("Space filling UIPanel has no clipping set. UIStick is not used.");
				return;
			}
			Vector2 contentSize = new Vector2(ownPanel.clipRange[2], ownPanel.clipRange[3]);
			contentPosition = UIStick.GetContentPosition(rect, contentSize, this.side);
		}
		else
		{
			contentPosition = UIStick.GetContentPosition(rect, base.transform.localScale, this.side);
		}
		// For Top and Bottom the current x is kept, and for Left and Right the current y is kept.
		// Corners and Center set both axes.
		if (!this.forceCenter)
		{
			if (this.side == UIAnchor.Side.Top || this.side == UIAnchor.Side.Bottom)
			{
				contentPosition.x = base.transform.localPosition.x;
			}
			if (this.side == UIAnchor.Side.Left || this.side == UIAnchor.Side.Right)
			{
				contentPosition.y = base.transform.localPosition.y;
			}
		}
		// When set, the gap between target and current position is added to the clip width and
		// height instead of moving the object.
		if (!this.alterSizeInsteadOfPosition)
		{
			base.transform.localPosition = new Vector3(contentPosition.x, contentPosition.y, base.transform.localPosition.z);
		}
		else
		{
			// This branch needs a UIPanel on this object; without one ownPanel is null here.
			ownPanel.clipRange = new Vector4(ownPanel.clipRange[0], ownPanel.clipRange[1], ownPanel.clipRange[2] + (contentPosition.x - base.transform.localPosition.x), ownPanel.clipRange[3] + (contentPosition.y - base.transform.localPosition.y));
		}
	}

	/// <summary>
	/// Example: a rectangle (10, 20, 1000, 600) with content (200, 100) at BottomRight gives x
	/// 10+1000-200 = 810 and y -(20+600-100) = -520. At Center it gives x 0.5*(1000-200) = 400.
	/// </summary>
	private static Vector2 GetContentPosition(Rect stickTo, Vector2 contentSize, UIAnchor.Side side)
	{
		Vector2 result = Vector2.zero;
		switch (side)
		{
		case UIAnchor.Side.BottomLeft:
		case UIAnchor.Side.Left:
		case UIAnchor.Side.TopLeft:
			result.x = stickTo.x;
			break;
		case UIAnchor.Side.Top:
		case UIAnchor.Side.Bottom:
		case UIAnchor.Side.Center:
			result.x = 0.5f * (stickTo.width - contentSize.x);
			break;
		case UIAnchor.Side.TopRight:
		case UIAnchor.Side.Right:
		case UIAnchor.Side.BottomRight:
			result.x = stickTo.x + stickTo.width - contentSize.x;
			break;
		}
		switch (side)
		{
		case UIAnchor.Side.TopLeft:
		case UIAnchor.Side.Top:
		case UIAnchor.Side.TopRight:
			result.y = -stickTo.y;
			break;
		case UIAnchor.Side.Left:
		case UIAnchor.Side.Right:
		case UIAnchor.Side.Center:
			result.y = -0.5f * (stickTo.height - contentSize.y);
			break;
		case UIAnchor.Side.BottomLeft:
		case UIAnchor.Side.BottomRight:
		case UIAnchor.Side.Bottom:
			result.y = -(stickTo.y + stickTo.height - contentSize.y);
			break;
		}
		return result;
	}
}
