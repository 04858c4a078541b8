/*
 * Base button that applies a UIControl's visible and enabled state to its label, background,
 * collider and pad controller. Awake finds a missing collider or pad controller on the same
 * object, then records the current look for each property that disabledSettings opts into.
 * OnIsEnabledChanged then switches between the disabled settings and that recorded enabled look.
 * Input works only while the button is both visible and enabled.
 */
using UnityEngine;
using System;

public class UIButtonController : UIControl
{
	[Serializable]
	public class BtnSettings
	{
		public bool useColor;
		public Color color;
		public bool useFontColor;
		public Color fontColor;
		public bool useSpriteName;
		public string spriteName;
	}

	public UILabel label;
	public UISprite background; 
	public Collider eventCollider;
	public BtnSettings disabledSettings;
	private BtnSettings _enabledSettings = null;
	public PadControllerClick padController;

	public string Text
	{
		get { return label != null ? label.text : null; } 
		set 
		{ 
			if (label != null)
			{
				label.text = value;
			}
		}
	}

	protected virtual void Awake()
	{
		if (eventCollider == null)
		{
			eventCollider = GetComponent<Collider>();
		}

		if (padController == null)
		{
			padController = GetComponent<PadControllerClick>();
		}

		// The enabled look is captured here, so colors or sprites set on the widgets before Awake
		// are what re-enabling restores.
		DisabledSettingsSetup();
	}

	protected virtual void DisabledSettingsSetup()
	{
		if (disabledSettings != null)
		{
			// Only the properties flagged in disabledSettings are captured; the other flags stay
			// false, so re-enabling leaves those properties alone.
			_enabledSettings = new BtnSettings();
			if (disabledSettings.useColor && background != null)
			{
				_enabledSettings.useColor = true;
				_enabledSettings.color = background.color;
			}
			if (disabledSettings.useFontColor && label != null)
			{
				_enabledSettings.useFontColor = true;
				_enabledSettings.fontColor = label.color;
			}
			if (disabledSettings.useSpriteName && background != null)
			{
				_enabledSettings.useSpriteName = true;
				_enabledSettings.spriteName = background.spriteName;
			}
		}
	}

	protected override void OnIsVisibleChanged(bool raiseEvent)
	{
		if (label != null)
		{
			label.enabled = isVisible;
		}
		if (background != null)
		{
			background.enabled = isVisible;
		}
		if (eventCollider != null)
		{
			eventCollider.enabled = isVisible && isEnabled;
		}
		if (padController != null)
		{
			padController.enabled = isVisible && isEnabled;
		}
		
		// The base call comes last so listeners see the widgets already updated.
		base.OnIsVisibleChanged(raiseEvent);
	}

	protected override void OnIsEnabledChanged(bool raiseEvent)
	{
		if (eventCollider != null)
		{
			eventCollider.enabled = isVisible && isEnabled;
		}
		if (padController != null)
		{
			padController.enabled = isVisible && isEnabled;
		}
		if (disabledSettings != null)
		{
			// Disabled uses the inspector settings; enabled uses the snapshot taken in
			// DisabledSettingsSetup.
			BtnSettings settings = !isEnabled ? disabledSettings : _enabledSettings;
			if (settings.useSpriteName && background != null)
			{
				background.spriteName = settings.spriteName;
			}
			if (settings.useColor && background != null)
			{
				// A running TweenColor is stopped so it cannot paint over the disabled color;
				// enabling again does not restart it.
				if (!isEnabled)
				{
					TweenColor tc = background.GetComponent<TweenColor>();
					if (tc != null)
					{
						tc.enabled = false;
					}
				}
				background.color = settings.color;
			}
			if (settings.useFontColor && label != null)
			{
				if (!isEnabled)
				{
					TweenColor tc = label.GetComponent<TweenColor>();
					if (tc != null)
					{
						tc.enabled = false;
					}
				}
				label.color = settings.fontColor;
			}
		}

		base.OnIsEnabledChanged(raiseEvent);
	}
}
