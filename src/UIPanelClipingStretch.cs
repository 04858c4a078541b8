/*
 * On each LateUpdate, resizes a UIPanel's clip area from the camera's pixel size and keeps an
 * optional box collider and outline transform at the same size. When the root uses a fixed active
 * height, the pixel size is first converted to UIRoot units. The style selects which axes follow
 * the camera, and relativeSize and offset scale and trim them. When the clip size changes, the
 * draggable panel is pulled back inside its bounds.
 */
using UnityEngine;

/// <summary>
/// Monitors camera view size changes and updates scroll panel's clip region based on camera size.
/// </summary>
public class UIPanelClipingStretch : MonoBehaviour
{
	public Camera uiCamera;
	public BoxCollider bCollider;
	public Transform outline;
	
	public enum Style
	{
		None,
		Horizontal,
		Vertical,
		Both,
		
		/// <summary>
		/// BasedOnHeight derives both width and height from the camera height.
		/// </summary>
		BasedOnHeight
	}
	public Style style;
	
	/// <summary>Stretching size relative to the camera.</summary>
	public Vector2 relativeSize = Vector2.one;
	
	/// <summary>Size adjustment, measured in pixels.</summary>
	public Vector2 offset;
	
	UIPanel _panel;
	UIRoot _root;
	UIDraggablePanel _draggablePanel;
	
	void Awake ()
	{
		_draggablePanel = GetComponent<UIDraggablePanel>();
		_root = NGUITools.FindInParents<UIRoot>(gameObject);
	}
	
	void OnEnable ()
	{
		if (uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
	}
	
	void LateUpdate ()
	{
		if ((uiCamera != null) && (style != Style.None))
		{
			if (_panel == null)
			{
				_panel = gameObject.GetComponent<UIPanel>();
			}
			
			Rect cameraRect = uiCamera.pixelRect;
			float cameraRatioWidth = cameraRect.width;
			float cameraRatioHeight = cameraRect.height;
			// Example: activeHeight 768 on a camera 1536 pixels tall gives a factor of 0.5, so a
			// 2048-pixel width becomes 1024.
			if ((_root != null) && (!_root.automatic) && (cameraRatioHeight > 1f))
			{
				float aspectRatio = _root.activeHeight / cameraRatioHeight;
				cameraRatioWidth = cameraRatioWidth * aspectRatio;
				cameraRatioHeight = cameraRatioHeight * aspectRatio;
			}
			
			// In clipRange, z and w are the clip width and height; x and y, the centre, are kept
			// as they are.
			Vector4 range = _panel.clipRange;
			if (style == Style.BasedOnHeight)
			{
				// Example: relativeSize (0.5, 0.8), a height of 768 and offset (10, 0) give a clip
				// of 374 by 614.4.
				range.z = ((relativeSize.x * cameraRatioHeight)) - offset.x;
				range.w = ((relativeSize.y * cameraRatioHeight) - offset.y);
			}
			else
			{
				if ((style == Style.Both) || (style == Style.Horizontal))
				{
					range.z = ((relativeSize.x * cameraRatioWidth)) - offset.x;
				}
				if ((style == Style.Both) || (style == Style.Vertical))
				{
					range.w = ((relativeSize.y * cameraRatioHeight)) - offset.y;
				}
			}
			
			// The clip is assigned and the panel restricted only when the size changed, not on
			// every frame.
			if ((_panel.clipRange.z != range.z) || (_panel.clipRange.w != range.w))
			{
				_panel.clipRange = range;			
				_draggablePanel.RestrictWithinBounds(true);
			}
			if (bCollider != null)
			{
				// Only x and y follow the clip size; the collider's depth is kept.
				Vector3 currentSize = bCollider.size;
				if (currentSize.x != range.z || currentSize.y != range.w)
				{
					currentSize.x = range.z;
					currentSize.y = range.w;
					bCollider.size = currentSize;
				}
			}
			
			if (outline != null)
			{
				Vector3 currentSize = outline.localScale;
				if (currentSize.x != range.z || currentSize.y != range.w)
				{
					currentSize.x = range.z;
					currentSize.y = range.w;
					outline.localScale = currentSize;
				}
			}
		}
	}
}
