/*
 * Colours target with trueColor or falseColor to match the checkbox. Awake subscribes to
 * IsCheckedChanged, Start applies the current state once, and OnDestroy unsubscribes.
 */
using UnityEngine;
using System;

public class UICheckboxColorSettings : MonoBehaviour 
{
	public UIImageCheckbox checkbox;
	public UIWidget target;

	public Color trueColor = Color.white;
	public Color falseColor = Color.white;

	void Awake() 
	{
		if (checkbox == null) checkbox = GetComponent<UIImageCheckbox>();
		if (checkbox != null)
		{
			checkbox.IsCheckedChanged += HandleCheckboxIsCheckedChanged;
		}
	}

	void Start()
	{
		HandleCheckboxIsCheckedChanged(checkbox, EventArgs.Empty);
	}

	void HandleCheckboxIsCheckedChanged (object sender, EventArgs e)
	{
		if (target != null)
		{
			Color color = checkbox.isChecked ? trueColor : falseColor;
			// Assigns only when the colour actually differs.
			if (target.color != color) target.color = color;
		}
	}

	void OnDestroy()
	{
		if (checkbox != null)
		{
			checkbox.IsCheckedChanged -= HandleCheckboxIsCheckedChanged;
		}
	}
}
