/*
 * Checkbox or radio button that shows its checked state through a target sprite, colors and label
 * color. Update calls SetState whenever isChecked differs from the last applied value, so the
 * first frame and inspector edits are applied. SetState records the state, unchecks other boxes
 * under the same radioButtonRoot, repaints through OnIsEnabledChanged, and raises IsCheckedChanged
 * only when the state changed. A click toggles a plain checkbox; in a radio group it can only
 * check an unchecked box.
 */
using UnityEngine;
using System;

[AddComponentMenu("NGUI/UI/Image Checkbox")]
[ExecuteInEditMode]
public class UIImageCheckbox : UIControl
{
	[Serializable]
	public class ImageCheckboxSettings
	{
		public bool useColor;
		public Color color;
		public bool useFontColor;
		public Color fontColor;
	}

    /// <summary>
    /// Null until the first SetState, so the first Update always applies the state.
    /// </summary>
    private bool? _prevIsChecked;
	public event EventHandler IsCheckedChanged;
	
	public Collider eventCollider;
	public UILabel label;
	public UISprite target;
	public string falseSprite;
	public string trueSprite;
	public Color trueColor = Color.white;
	public Color fontTrueColor = Color.white;
	public Color falseColor = Color.white;
	public Color fontFalseColor = Color.white;
	public bool isChecked = true;
	public string disabledFalseSprite;
	public string disabledTrueSprite;
	public Transform radioButtonRoot;
	public bool optionCanBeNone = false;
	public ImageCheckboxSettings disabledSettings;
	public PadControllerClick padController;
	
	public string Text
	{
		get
        { 
            return label != null ? label.text : null; 
        } 
		set 
		{
            if (label != null)
            { 
                label.text = value;
            }
        }
	}

	void Awake()
	{
		if (eventCollider == null)
		{
			eventCollider = GetComponent<Collider>();
		}

		if(padController == null)
			padController = GetComponent<PadControllerClick>();
	}

    protected override void Update()
    {
        base.Update();

        if (_prevIsChecked != isChecked || !_prevIsChecked.HasValue)
        {
            SetState(isChecked);
        }
    }

	public void SetState(bool state)
	{
        // First call: changed. Previous true, new false: changed. Previous false, field false, new
        // false: not changed. The isChecked test catches a field edited directly before Update has
        // applied it.
        bool _isCheckedChanged = !_prevIsChecked.HasValue || _prevIsChecked.Value != state || isChecked != state;
        _prevIsChecked = state;
        isChecked = state;

        if (radioButtonRoot != null && isChecked) 
		{
            // Each box found calls SetState(false), which does not spread further because the
            // radio pass runs only for a checked box.
            UIImageCheckbox[] gos = radioButtonRoot.GetComponentsInChildren<UIImageCheckbox>();
            foreach (UIImageCheckbox go in gos)
            {
                if (go != this && go.radioButtonRoot == radioButtonRoot)
				{
					go.SetState(false);
				}
			}
        }

        // Repaints for the new state without raising the enabled event.
        OnIsEnabledChanged(false);

        if (_isCheckedChanged && IsCheckedChanged != null)
        {
            IsCheckedChanged(this, EventArgs.Empty);
        }
	}

	protected override void OnIsEnabledChanged(bool raiseEvent)
	{
		// When disabled and disabledSettings is null, the sprite and colors are left as they are;
		// only input is switched.
		if (isEnabled)
        {
			if (label != null)
			{
				label.color = isChecked ? fontTrueColor : fontFalseColor;
			}
			if (target != null)
			{
				target.spriteName = isChecked ? trueSprite : falseSprite;
				target.color = isChecked ? trueColor : falseColor;
			}
		}
		else if (disabledSettings != null)
		{
			if (target != null)
			{
				// The disabled sprites are applied whenever disabledSettings is set, with no use
				// flag.
				target.spriteName = isChecked ? disabledTrueSprite : disabledFalseSprite;
			}
			if (disabledSettings.useColor && target != null)
			{
				if (!isEnabled)
				{
					TweenColor tc = target.GetComponent<TweenColor>();
					if (tc != null)
					{
						tc.enabled = false;
					}
				}
				target.color = disabledSettings.color;
			}
			if (disabledSettings.useFontColor && label != null)
			{
				if (!isEnabled)
				{
					TweenColor tc = label.GetComponent<TweenColor>();
					if (tc != null)
					{
						tc.enabled = false;
					}
				}
				label.color = disabledSettings.fontColor;
			}
		}
		if (eventCollider != null)
		{
			eventCollider.enabled = isEnabled && isVisible;
		}
		if (padController != null)
		{
			padController.enabled = isEnabled && isVisible;
		}
		
		base.OnIsEnabledChanged(raiseEvent);
	}

	protected override void OnIsVisibleChanged(bool raiseEvent)
	{
		if (eventCollider != null)
		{
			eventCollider.enabled = isEnabled && isVisible;
		}
		if (padController != null)
		{
			padController.enabled = isEnabled && isVisible;
		}
		if (label != null)
		{
			label.enabled = isVisible;
		}
		if (target != null)
		{
			target.enabled = isVisible;
		}
		
		base.OnIsVisibleChanged(raiseEvent);
	}

	protected override void OnClick()
	{
		base.OnClick();

		if (enabled && isEnabled && isVisible)
		{
			// In a radio group a checked box ignores clicks, so only clicking another member moves
			// the selection.
			if (radioButtonRoot == null || !isChecked)
			{
				SetState(!isChecked);
			}
		}
	}
}
