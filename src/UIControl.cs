/*
 * Base UI control that tracks visible and enabled flags and relays pointer messages as events. The
 * properties raise their change event at once, while writes to the public fields are caught by
 * Update comparing them with the last applied value. The first Update records both states without
 * raising events. When hierarchyVisible is set, a visibility change enables or disables every
 * UISprite and UILabel below this object. Click, Press, UnPress, Over and Out fire only while the
 * component is enabled and the control is both enabled and visible.
 */
using System;
using UnityEngine;

public class UIControl : MonoBehaviour
{
	public bool hierarchyVisible;

	/// <summary>
	/// Last applied values. They stay null until the first Update or property change, which is how
	/// Update tells the first frame from a real change.
	/// </summary>
	protected bool? _prevIsVisible = null;
	protected bool? _prevIsEnabled = null;

	public bool isVisible = true;
	public bool isEnabled = true;

	public event EventHandler IsVisibleChanged;
	public event EventHandler IsEnabledChanged;

	public event EventHandler Click;
	public event EventHandler Press;
	public event EventHandler UnPress;
	public event EventHandler Over;
	public event EventHandler Out;
	
	public bool IsVisible 
	{ 
		get { return isVisible; }
		set 
		{ 
			if (isVisible != value)
			{
				isVisible = value;
				OnIsVisibleChanged(true);
			}
		}
	}

	public bool IsEnabled 
	{
		get { return isEnabled; }
		set 
		{
			if (isEnabled != value)
			{
				isEnabled = value;
				OnIsEnabledChanged(true);
			}
		}
	}

	protected virtual void Update()
	{
		// A null previous value applies the state but passes false, so the initial value raises no
		// event.
		if (_prevIsEnabled != isEnabled || _prevIsEnabled == null)
			OnIsEnabledChanged(_prevIsEnabled != null);

		if (_prevIsVisible != isVisible || _prevIsVisible == null)
			OnIsVisibleChanged(_prevIsVisible != null);
	}

	protected virtual void OnIsEnabledChanged(bool raiseEvent)
	{
		_prevIsEnabled = isEnabled;

		if (raiseEvent && IsEnabledChanged != null)
			IsEnabledChanged(this, EventArgs.Empty);
	}

	protected virtual void OnIsVisibleChanged(bool raiseEvent)
	{
		_prevIsVisible = isVisible;

		if (hierarchyVisible)
		{
			foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
			{
				if (widget is UISprite || widget is UILabel)
				{
					widget.enabled = isVisible;
				}
			}
		}

		if (raiseEvent && IsVisibleChanged != null)
			IsVisibleChanged(this, EventArgs.Empty);
	}

	protected virtual void OnClick()
	{
		if (enabled)
		{
			if (isEnabled && isVisible)
			{
				if (Click != null)
					Click(this, EventArgs.Empty);
			}
		}
	}

	void OnPress(bool isPressed)
	{
		if (enabled)
		{
			if (isEnabled && isVisible)
			{
				if (isPressed)
				{
					if (Press != null)
						Press(this, EventArgs.Empty);
				}
				else
				{
					if (UnPress != null)
						UnPress(this, EventArgs.Empty);
				}
			}
		}
	}

	void OnHover(bool isOver)
	{
		if (enabled)
		{
			if (isEnabled && isVisible)
			{
				if (isOver)
				{
					if (Over != null)
						Over(this, EventArgs.Empty);
				}
				else
				{
					if (Out != null)
						Out(this, EventArgs.Empty);
				}
			}
		}
	}

	protected virtual void OnDestroy()
	{
		IsEnabledChanged = null;
		IsVisibleChanged = null;
	}
}
