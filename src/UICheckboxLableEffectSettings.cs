/*
 * Switches a label's effect style and effect color between two configured pairs as a checkbox
 * toggles. Awake takes an unassigned checkbox from this object and an unassigned label from its
 * children, then subscribes. Start applies the current state once, and OnDestroy unsubscribes.
 */
using System;
using UnityEngine;

public class UICheckboxLableEffectSettings : MonoBehaviour
{
	public UIImageCheckbox checkbox;
	public UILabel label;

	public UILabel.Effect trueEffect;
	public UILabel.Effect falseEffect;

	public Color trueEffectColor = Color.white;
	public Color falseEffectColor = Color.white;

	void Awake()
	{
		if (checkbox == null)
			checkbox = GetComponent<UIImageCheckbox>();

		if (label == null)
			label = GetComponentInChildren<UILabel>();

		if (checkbox != null)
			checkbox.IsCheckedChanged += HandleCheckboxIsCheckedChanged;
	}

	void Start()
	{
		HandleCheckboxIsCheckedChanged(checkbox, EventArgs.Empty);
	}
	
	void HandleCheckboxIsCheckedChanged (object sender, EventArgs e)
	{
		if (label != null)
		{
			UILabel.Effect newEffect = checkbox.isChecked ? trueEffect : falseEffect;
			Color newEffectColor = checkbox.isChecked ? trueEffectColor : falseEffectColor;

			// Each property is written only when it differs, so repeated calls with the same state
			// leave the label untouched.
			if (label.effectStyle != newEffect)
				label.effectStyle = newEffect;

			if (label.effectColor != newEffectColor)
				label.effectColor = newEffectColor;
		}
	}

	void OnDestroy()
	{
		if (checkbox != null)
			checkbox.IsCheckedChanged -= HandleCheckboxIsCheckedChanged;
	}
}
