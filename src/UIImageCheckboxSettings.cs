/*
 * Drives an extra sprite from a UIImageCheckbox's checked, enabled and visible state, with its own
 * sprite and color for each of the four checked/enabled combinations. Awake subscribes to the
 * checkbox's three events, using a checkbox on the same object if none is assigned, and OnDestroy
 * unsubscribes. OnEnable repaints once to match the checkbox's current state.
 */
using UnityEngine;
using System;

public class UIImageCheckboxSettings : MonoBehaviour
{
	public UIImageCheckbox checkbox;
	public UISprite target;
	public string falseSprite;
	public string trueSprite;
	public string disabledFalseSprite;
	public string disabledTrueSprite;
	public Color trueColor = Color.white;
	public Color disabledTrueColor = Color.white;
	public Color falseColor = Color.white;
	public Color disabledFalseColor = Color.white;

	void Awake()
	{
		if (checkbox == null)
		{
			checkbox = GetComponent<UIImageCheckbox>();
		}
		if (checkbox != null)
		{
			checkbox.IsCheckedChanged += HandleCheckboxIsCheckedChanged;
			checkbox.IsEnabledChanged += HandleCheckboxIsEnabledChanged;
			checkbox.IsVisibleChanged += HandleCheckboxIsVisibleChanged;
		}
	}
	
	void OnEnable()
	{
		HandleCheckboxIsVisibleChanged(null, null);
		// The handlers ignore their arguments, so passing null is enough to resync.
		HandleCheckboxIsEnabledChanged(null, null);
	}

	void HandleCheckboxIsVisibleChanged(object sender, EventArgs e)
	{
		if (target != null)
		{
			target.enabled = checkbox.isVisible;
		}
	}

	void HandleCheckboxIsEnabledChanged(object sender, EventArgs e)
	{
		if (target != null)
		{
			if (checkbox.isChecked)
			{
				// Checked and disabled gives disabledTrueSprite with disabledTrueColor; checked
				// and enabled gives trueSprite with trueColor.
				target.spriteName = !checkbox.isEnabled ? disabledTrueSprite : trueSprite;
				target.color = !checkbox.isEnabled ? disabledTrueColor : trueColor;
			}
			else
			{
				target.spriteName = !checkbox.isEnabled ? disabledFalseSprite : falseSprite;	
				target.color = !checkbox.isEnabled ? disabledFalseColor : falseColor;
			}
			// The sprite is resized to the newly chosen sprite.
			target.MakePixelPerfect();
		}
	}

	void HandleCheckboxIsCheckedChanged(object sender, EventArgs e)
	{
		// A checked change repaints the same way as an enabled change.
		HandleCheckboxIsEnabledChanged(sender, e);
	}

	void OnDestroy()
	{
		if (checkbox != null)
		{
			checkbox.IsCheckedChanged -= HandleCheckboxIsCheckedChanged;
			checkbox.IsEnabledChanged -= HandleCheckboxIsEnabledChanged;
			checkbox.IsVisibleChanged -= HandleCheckboxIsVisibleChanged;
		}
	}
}
