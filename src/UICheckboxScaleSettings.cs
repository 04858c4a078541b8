/*
 * Sets a transform's local scale from a checkbox's state. With offset set, it instead adds the
 * chosen vector to the current scale on each change.
 */
using System;
using UnityEngine;

public class UICheckboxScaleSettings : MonoBehaviour
{
	public UIImageCheckbox checkbox;
	public Transform target;

	public Vector3 trueScale;
	public Vector3 falseScale;
	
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
		if (!offset)
			HandleCheckboxIsCheckedChanged(checkbox, EventArgs.Empty);
	}
	
	void HandleCheckboxIsCheckedChanged (object sender, EventArgs e)
	{
		if (target != null)
		{
			Vector3 newScale = checkbox.isChecked ? trueScale : falseScale;

			if (!offset)
			{
				if (target.localScale != newScale)
					target.localScale = newScale;
			}
			else
			{
				// The vector is added, not multiplied: a localScale of (1,1,1) with trueScale
				// (0.5,0.5,0) becomes (1.5,1.5,1) when checked.
				target.localScale = target.localScale + newScale;
			}
		}
	}

	void OnDestroy()
	{
		if (checkbox != null)
			checkbox.IsCheckedChanged -= HandleCheckboxIsCheckedChanged;
	}
}
