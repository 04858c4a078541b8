// Stands in for NGUI 2.x: the controls (UIButtonMessage, UIButtonColor, UIButton, UIButtonScale, UIImageButton, UICheckbox, UISlider, UIInput, UIPopupList, UITextList, UILocalize).
using System.Collections.Generic;
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	/// <summary>
	/// The OnDoubleClick trigger never sends here, because no OnDoubleClick handler takes the
	/// message, and there is no includeChildren option. In NGUI's UIButtonMessage a double click
	/// sends, and the message can also go to the target's children.
	/// </summary>
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	void OnHover(bool isOver)
	{
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) Send();
	}

	void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
	}

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject to = target != null ? target : gameObject;
		to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

// Tints the target widget on hover and press.
public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
	public Color pressed = Color.grey;
	public float duration = 0.2f;
	protected Color mColor;
	protected bool mStarted;
	protected bool mHighlighted;

	protected void Init()
	{
		mStarted = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		mColor = w != null ? w.color : Color.white;
	}

	protected virtual void OnDisable()
	{
		if (mStarted && tweenTarget != null)
		{
			TweenColor tc = tweenTarget.GetComponent<TweenColor>();
			if (tc != null) { tc.color = mColor; tc.enabled = false; }
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (!mStarted) Init();
		TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : (mHighlighted ? hover : mColor));
	}

	protected virtual void OnHover(bool isOver)
	{
		if (!enabled) return;
		if (!mStarted) Init();
		mHighlighted = isOver;
		TweenColor.Begin(tweenTarget, duration, isOver ? hover : mColor);
	}
}

/// <summary>
/// This adds nothing to UIButtonColor here. NGUI's UIButton also has a disabled colour and an
/// isEnabled switch tied to its collider.
/// </summary>
public class UIButton : UIButtonColor
{
}

public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;
	Vector3 mScale;
	bool mStarted;
	bool mHighlighted;

	void Init()
	{
		mStarted = true;
		if (tweenTarget == null) tweenTarget = transform;
		mScale = tweenTarget.localScale;
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (!mStarted) Init();
		TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) : (mHighlighted ? Vector3.Scale(mScale, hover) : mScale)).method = UITweener.Method.EaseInOut;
	}

	void OnHover(bool isOver)
	{
		if (!enabled) return;
		if (!mStarted) Init();
		mHighlighted = isOver;
		TweenScale.Begin(tweenTarget.gameObject, duration, isOver ? Vector3.Scale(mScale, hover) : mScale).method = UITweener.Method.EaseInOut;
	}
}

// Swaps the target sprite for hover, press and disabled.
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	public bool isEnabled
	{
		get { Collider col = GetComponent<Collider>(); return col != null && col.enabled; }
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			SetSprite(value ? normalSprite : (string.IsNullOrEmpty(disabledSprite) ? normalSprite : disabledSprite));
		}
	}

	void SetSprite(string sprite)
	{
		if (target != null && !string.IsNullOrEmpty(sprite)) { target.spriteName = sprite; target.MakePixelPerfect(); }
	}

	void OnHover(bool isOver) { if (enabled && isEnabled) SetSprite(isOver ? hoverSprite : normalSprite); }
	void OnPress(bool isPressed) { if (enabled && isEnabled) SetSprite(isPressed ? pressedSprite : normalSprite); }
}

// A checkbox, or a radio button among the checkboxes under radioButtonRoot; reports changes with functionName(bool) to eventReceiver.
public class UICheckbox : MonoBehaviour
{
	public static UICheckbox current;

	public UISprite checkSprite;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public bool startsChecked = true;
	public Transform radioButtonRoot;
	bool mChecked = true;
	bool mStarted;

	public bool isChecked { get { return mChecked; } set { if (radioButtonRoot == null || value || !mStarted) Set(value); } }

	void Awake()
	{
		mChecked = startsChecked;
		if (checkSprite != null) checkSprite.alpha = startsChecked ? 1f : 0f;
	}

	void Start()
	{
		if (eventReceiver == null) eventReceiver = gameObject;
		mChecked = !startsChecked;
		mStarted = true;
		Set(startsChecked);
	}

	void OnClick()
	{
		if (enabled) isChecked = !isChecked;
	}

	void Set(bool state)
	{
		if (!mStarted)
		{
			mChecked = state;
			startsChecked = state;
			if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mChecked == state) return;
		if (radioButtonRoot != null && state)
		{
			foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
		}
		mChecked = state;
		// The check sprite's alpha changes at once here. NGUI's UICheckbox fades it with a tween
		// and can also report through a state-change delegate.
		if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
		current = this;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
		current = null;
	}
}

// A horizontal slider: foreground is scaled (or filled) to the value, the thumb sits at its end; reports functionName(float) to eventReceiver.
public class UISlider : MonoBehaviour
{
	public static UISlider current;

	public Transform foreground;
	public Transform thumb;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public Vector2 fullSize = Vector2.zero;
	public float rawValue = 1f;
	bool mStarted;

	/// <summary>
	/// The slider is only horizontal and continuous here, and it reports only by SendMessage.
	/// NGUI's UISlider also has a vertical direction, numberOfSteps snapping and a value-change
	/// delegate.
	/// </summary>
	public float sliderValue { get { return rawValue; } set { Set(value, false); } }

	void Start()
	{
		mStarted = true;
		if (foreground != null && fullSize == Vector2.zero) fullSize = foreground.localScale;
		// A press or drag on the thumb moves the slider as one on the bar does.
		if (thumb != null && thumb.GetComponent<Collider>() != null)
		{
			UIEventListener listener = UIEventListener.Get(thumb.gameObject);
			listener.onPress += (go, pressed) => OnPress(pressed);
			listener.onDrag += (go, delta) => OnDrag(delta);
		}
		Set(rawValue, true);
	}

	void Set(float input, bool force)
	{
		float val = Mathf.Clamp01(input);
		if (val < 0.001f) val = 0f;
		if (!force && val == rawValue) return;
		rawValue = val;
		if (foreground != null)
		{
			UIFilledSprite filled = foreground.GetComponent<UIFilledSprite>();
			if (filled != null) filled.fillAmount = val;
			else if (fullSize != Vector2.zero) foreground.localScale = new Vector3(fullSize.x * val, fullSize.y, foreground.localScale.z);
			if (thumb != null)
			{
				Vector3 p = thumb.localPosition;
				thumb.localPosition = new Vector3(foreground.localPosition.x + fullSize.x * val, p.y, p.z);
			}
		}
		if (!mStarted && !force) return;
		current = this;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, val, SendMessageOptions.DontRequireReceiver);
		current = null;
	}

	// A press or drag on the slider moves it to the touch point.
	void UpdateDrag()
	{
		Camera cam = UICamera.currentCamera;
		if (cam == null || foreground == null || fullSize.x == 0f) return;
		Ray ray = cam.ScreenPointToRay(UICamera.currentTouch.pos);
		Plane plane = new Plane(transform.rotation * -Vector3.forward, transform.position);
		float dist;
		if (!plane.Raycast(ray, out dist)) return;
		Vector3 local = transform.InverseTransformPoint(ray.GetPoint(dist));
		sliderValue = (local.x - foreground.localPosition.x) / fullSize.x;
	}

	void OnPress(bool pressed) { if (enabled && pressed) UpdateDrag(); }
	void OnDrag(Vector2 delta) { if (enabled) UpdateDrag(); }
}

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// Here text is a plain property with no label and no typing. NGUI's UIInput shows it through
	/// its label and edits it from keyboard input.
	/// </summary>
	public string text { get; set; } = "";
	public bool selected { get; set; }
}

/// <summary>
/// This is an empty component here, with no items, no popup and no selection messages, all of which
/// NGUI's UIPopupList has.
/// </summary>
public class UIPopupList : MonoBehaviour
{
}

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;

	/// <summary>
	/// Only Clear exists here, and it just blanks the label. NGUI's UITextList also adds lines and
	/// keeps them in paragraphs.
	/// </summary>
	public void Clear()
	{
		if (textLabel != null) textLabel.text = "";
	}
}

// Sets its label's text (or sprite's name) from the localization key on start and on each language change.
public class UILocalize : MonoBehaviour
{
	public string key;
	string mLanguage;
	bool mStarted;

	void OnLocalize(Localization loc)
	{
		if (!enabled || loc == null || mLanguage == loc.currentLanguage) return;
		UIWidget w = GetComponent<UIWidget>();
		UILabel lbl = w as UILabel;
		UISprite sp = w as UISprite;
		if (string.IsNullOrEmpty(key)) key = lbl != null ? lbl.text : (sp != null ? sp.spriteName : null);
		string val = string.IsNullOrEmpty(key) ? "" : loc.Get(key);
		if (lbl != null) lbl.text = val;
		else if (sp != null) { sp.spriteName = val; sp.MakePixelPerfect(); }
		mLanguage = loc.currentLanguage;
	}

	void OnEnable()
	{
		if (mStarted && Localization.instance != null) OnLocalize(Localization.instance);
	}

	void Start()
	{
		mStarted = true;
		if (Localization.instance != null) OnLocalize(Localization.instance);
	}
}
