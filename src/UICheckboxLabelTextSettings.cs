/*
 * Sets a label's text from a checkbox's checked state. Awake takes the checkbox from this object
 * if none is assigned and subscribes, Start applies the current state once, and each later change
 * reapplies it until OnDestroy unsubscribes.
 */
using System;
using UnityEngine;

public class UICheckboxLabelTextSettings : MonoBehaviour
{
	public UIImageCheckbox checkbox;
	public UILabel target;

	public string trueText;
	public string falseText;

	public bool localize;

	void Awake()
	{
		if (checkbox == null)
			checkbox = GetComponent<UIImageCheckbox>();
		
		if (checkbox != null)
			checkbox.IsCheckedChanged += HandleCheckboxIsCheckedChanged;
	}

	void Start()
	{
		HandleCheckboxIsCheckedChanged(checkbox, EventArgs.Empty);
	}
	
	void HandleCheckboxIsCheckedChanged (object sender, EventArgs e)
	{
		if (target != null)
		{
			string newValue = checkbox.isChecked ? trueText : falseText;
			// With localize set, trueText and falseText are used as keys and looked up in
			// Localization before being shown.
			if (localize)
				newValue = Localization.instance.Get(newValue);
			if (target.text != newValue)
				target.text = newValue;
		}
	}

	void OnDestroy()
	{
		if (checkbox != null)
			checkbox.IsCheckedChanged -= HandleCheckboxIsCheckedChanged;
	}
}
