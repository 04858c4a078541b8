/*
 * Adds an image sprite to the button that follows visibility and has its own disabled color and
 * sprite, recorded and restored the same way as the base button's settings. If no image is
 * assigned, Awake looks for a child named "Image".
 */
using UnityEngine;
using System;

public class UIButtonWithImageController : UIButtonController
{
	[Serializable]
	public class BtnImageSettings
	{
		public bool useColor;
		public Color color;
		public bool useSpriteName;
		public string spriteName;
	}
	
	public UISprite image;

	public BtnImageSettings imageDisabledSettings;
	private BtnImageSettings _imageEnabledSettings = null;

	protected override void Awake()
	{
		if (image == null)
		{
			Transform obj = transform.FindChild("Image");
			if (obj != null)
			{
				image = obj.GetComponent<UISprite>();
			}
		}
		// The image is found before base.Awake because base.Awake calls the overridden
		// DisabledSettingsSetup, which needs the image to record its enabled look.
		base.Awake();
	}

	protected override void  DisabledSettingsSetup()
	{
		base.DisabledSettingsSetup();

		if (imageDisabledSettings != null)
		{
			_imageEnabledSettings = new BtnImageSettings();
			if (imageDisabledSettings.useColor && image != null)
			{
				_imageEnabledSettings.useColor = true;
				_imageEnabledSettings.color = image.color;
			}
			if (imageDisabledSettings.useSpriteName && image != null)
			{
				_imageEnabledSettings.useSpriteName = true;
				_imageEnabledSettings.spriteName = image.spriteName;
			}
		}
	}

	protected override void OnIsVisibleChanged(bool raiseEvent)
	{
		if (image != null)
		{
			image.enabled = isVisible;
		}

		base.OnIsVisibleChanged(raiseEvent);
	}
	
	protected override void OnIsEnabledChanged(bool raiseEvent)
	{
		if (imageDisabledSettings != null)
		{
			// Disabled uses the inspector settings; enabled restores the color and sprite recorded
			// at Awake.
			BtnImageSettings settings = !isEnabled ? imageDisabledSettings : _imageEnabledSettings;
			if (settings.useColor && image != null)
			{
				// Stopping the image's TweenColor keeps it from overwriting the disabled color.
				if (!isEnabled)
				{
					TweenColor tc = image.GetComponent<TweenColor>();
					if (tc != null)
					{
						tc.enabled = false;
					}
				}
				image.color = settings.color;
			}
			if (settings.useSpriteName && image != null)
			{
				image.spriteName = settings.spriteName;
			}
		}
		base.OnIsEnabledChanged(raiseEvent);
	}
}
