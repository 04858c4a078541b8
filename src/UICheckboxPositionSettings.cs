/*
 * Moves a transform between two local positions as a checkbox toggles. With offset set, it instead
 * shifts the transform by the chosen vector on each change.
 */
using System;
using UnityEngine;

public class UICheckboxPositionSettings : MonoBehaviour
{
	public UIImageCheckbox checkbox;
	public Transform target;

	public Vector3 truePosition;
	public Vector3 falsePosition;

	public bool offset = false;

	void Awake()
	{
		if (checkbox == null)
			checkbox = GetComponent<UIImageCheckbox>();

		if (checkbox != null)
			checkbox.IsCheckedChanged += HandleCheckboxIsCheckedChanged;
	}

	void Start()
	{
		// In offset mode Start applies nothing, so the target keeps its placed position until the
		// first toggle.
		if (!offset)
			HandleCheckboxIsCheckedChanged(checkbox, EventArgs.Empty);
	}
	
	void HandleCheckboxIsCheckedChanged (object sender, EventArgs e)
	{
		if (target != null)
		{
			Vector3 newPosition = checkbox.isChecked ? truePosition : falsePosition;

			if (!offset)
			{
				if (target.localPosition != newPosition)
					target.localPosition = newPosition;

			}
			else
			{
				// Offsets accumulate: with truePosition (0,10,0) and falsePosition (0,-10,0), a
				// check moves the target up 10 and an uncheck moves it back.
				target.localPosition = target.localPosition + newPosition;
			}
		}
	}

	void OnDestroy()
	{
		if (checkbox != null)
			checkbox.IsCheckedChanged -= HandleCheckboxIsCheckedChanged;
	}
}
