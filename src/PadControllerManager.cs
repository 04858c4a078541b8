/*
 * A single pad manager that survives scene loads. It samples joystick axes at most once per frame
 * and turns them into held and edge states for the sticks, triggers and d-pad. Face, bumper and
 * menu buttons are read straight from Unity's key codes. Every query calls Refresh first, and
 * Refresh swaps the current and previous buffers only once per frame, so any script asking during
 * that frame sees the same edges.
 */
using UnityEngine;

public class PadControllerManager : BaseMediator
{
	/// <summary>
	/// An axis counts as a direction or click past plus or minus 0.5: a left Y of 0.6 sets
	/// LEFT_STICK_UP, while 0.4 sets nothing.
	/// </summary>
	private const float ClickThreshold = 0.5f;
	/// <summary>
	/// Values with a magnitude below 0.2 after clamping read as 0, so getAnalog returns 0 for a raw
	/// 0.15.
	/// </summary>
	private const float DeadZone = 0.2f;

	// Indexed by ControllerAnalogs, then the d-pad and trigger axes.
	private static readonly string[] AxisNames = { "Joystick X", "Joystick Y", "Joystick 3rd", "Joystick 4th", "Joystick 5th", "Joystick 6th", "Joystick 7th", "Joystick 8th" };
	/// <summary>
	/// These are positions in AxisNames and _axes, so they must follow that array's order.
	/// </summary>
	private const int DpadX = 4;
	private const int DpadY = 5;
	private const int LeftTrigger = 6;
	private const int RightTrigger = 7;

	private static PadControllerManager _instance;

	public bool DEBUG;

	private float[] _axes = new float[AxisNames.Length];
	/// <summary>
	/// Indexed by the int value of ControllerAnalogClick, so each array must be longer than the
	/// largest index Refresh writes.
	/// </summary>
	private bool[] _clicks = new bool[11];
	private bool[] _prevClicks = new bool[11];
	/// <summary>
	/// Indexed by ControllerButtons cast to int; only the UP, DOWN, LEFT and RIGHT entries are
	/// written.
	/// </summary>
	private bool[] _dpad = new bool[15];
	private bool[] _prevDpad = new bool[15];
	private bool _stick;
	private bool _prevStick;
	/// <summary>
	/// Starts at -1 so the first query in any frame, frame 0 included, samples the pad.
	/// </summary>
	private int _frame = -1;

	public static bool Exists
	{
		get { return _instance != null; }
	}

	public static PadControllerManager Instance
	{
		get { return _instance; }
	}

	public static bool ContollerEnabled
	{
		get { return Exists && _instance.PadCount() > 0; }
	}

	public override void Awake()
	{
		base.Awake();
		// A later copy, for example one from a reloaded scene, destroys its own object and keeps
		// the first instance registered.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		// Only the registered instance clears the field, so destroying a duplicate leaves the
		// singleton in place.
		if (_instance == this)
			_instance = null;
	}

	public override void Update()
	{
		// Refreshing every frame keeps the previous buffers current; after frames with no queries,
		// a press held since then would otherwise show up as new.
		Refresh();
		if (DEBUG)
		{
			// This loop relies on BUTA through STICK_RIGHT being contiguous in the enum.
			for (ControllerButtons button = ControllerButtons.BUTA; button <= ControllerButtons.STICK_RIGHT; button++)
			{
				if (isPressed(button))
					Debug.Log("Pad button " + button);
			}
		}
	}

	public int PadCount()
	{
		int count = 0;
		// Disconnected slots can show up as empty names and are not counted.
		foreach (string name in Input.GetJoystickNames())
		{
			if (!string.IsNullOrEmpty(name))
				count++;
		}
		return count;
	}

	public bool isPressed(ControllerButtons button)
	{
		Refresh();
		// The d-pad comes in on axes, so its press is the rising edge between the two d-pad
		// buffers rather than a key-down.
		if (IsDpad(button))
			return _dpad[(int)button] && !_prevDpad[(int)button];
		return button != ControllerButtons.NONE && Input.GetKeyDown(ButtonKey(button));
	}

	public bool isDown(ControllerButtons button)
	{
		Refresh();
		if (IsDpad(button))
			return _dpad[(int)button];
		return button != ControllerButtons.NONE && Input.GetKey(ButtonKey(button));
	}

	public bool IsUp(ControllerButtons button)
	{
		Refresh();
		if (IsDpad(button))
			return !_dpad[(int)button] && _prevDpad[(int)button];
		return button != ControllerButtons.NONE && Input.GetKeyUp(ButtonKey(button));
	}

	public bool AxisPressed(ControllerAnalogClick click)
	{
		Refresh();
		// True only on the frame the value crosses the threshold; holding past it stays false
		// until it drops back and crosses again.
		return click != ControllerAnalogClick.NONE && _clicks[(int)click] && !_prevClicks[(int)click];
	}

	public float getAnalog(ControllerAnalogs analog)
	{
		Refresh();
		return _axes[(int)analog];
	}

	public bool StickMoved()
	{
		Refresh();
		// Rising edge of the left stick's length: (0.4, 0.4) has length about 0.57 and counts,
		// even though neither axis crosses 0.5 on its own.
		return _stick && !_prevStick;
	}

	// Edges are kept per frame, whichever script asks first.
	private void Refresh()
	{
		if (_frame == Time.frameCount)
			return;
		_frame = Time.frameCount;
		for (int i = 0; i < AxisNames.Length; i++)
		{
			float value = Mathf.Clamp(Input.GetAxis(AxisNames[i]), -1f, 1f);
			_axes[i] = Mathf.Abs(value) < DeadZone ? 0f : value;
		}
		// The arrays are swapped, not copied: last frame's state becomes previous, and the old
		// previous array is reused for the new state.
		bool[] swap = _prevClicks;
		_prevClicks = _clicks;
		_clicks = swap;
		float leftX = _axes[(int)ControllerAnalogs.LEFTX];
		float leftY = _axes[(int)ControllerAnalogs.LEFTY];
		float rightX = _axes[(int)ControllerAnalogs.RIGHTX];
		float rightY = _axes[(int)ControllerAnalogs.RIGHTY];
		_clicks[(int)ControllerAnalogClick.LEFT_STICK_UP] = leftY > ClickThreshold;
		_clicks[(int)ControllerAnalogClick.LEFT_STICK_DOWN] = leftY < -ClickThreshold;
		_clicks[(int)ControllerAnalogClick.LEFT_STICK_LEFT] = leftX < -ClickThreshold;
		_clicks[(int)ControllerAnalogClick.LEFT_STICK_RIGHT] = leftX > ClickThreshold;
		_clicks[(int)ControllerAnalogClick.RIGHT_STICK_UP] = rightY > ClickThreshold;
		_clicks[(int)ControllerAnalogClick.RIGHT_STICK_DOWN] = rightY < -ClickThreshold;
		_clicks[(int)ControllerAnalogClick.RIGHT_STICK_LEFT] = rightX < -ClickThreshold;
		_clicks[(int)ControllerAnalogClick.RIGHT_STICK_RIGHT] = rightX > ClickThreshold;
		_clicks[(int)ControllerAnalogClick.LEFT_TRIGGER] = _axes[LeftTrigger] > ClickThreshold;
		_clicks[(int)ControllerAnalogClick.RIGHT_TRIGGER] = _axes[RightTrigger] > ClickThreshold;
		swap = _prevDpad;
		_prevDpad = _dpad;
		_dpad = swap;
		_dpad[(int)ControllerButtons.UP] = _axes[DpadY] > ClickThreshold;
		_dpad[(int)ControllerButtons.DOWN] = _axes[DpadY] < -ClickThreshold;
		_dpad[(int)ControllerButtons.LEFT] = _axes[DpadX] < -ClickThreshold;
		_dpad[(int)ControllerButtons.RIGHT] = _axes[DpadX] > ClickThreshold;
		_prevStick = _stick;
		_stick = new Vector2(leftX, leftY).magnitude > ClickThreshold;
	}

	private static bool IsDpad(ControllerButtons button)
	{
		return button == ControllerButtons.UP || button == ControllerButtons.DOWN || button == ControllerButtons.LEFT || button == ControllerButtons.RIGHT;
	}

	private static KeyCode ButtonKey(ControllerButtons button)
	{
		switch (button)
		{
			case ControllerButtons.BUTA: return KeyCode.JoystickButton0;
			case ControllerButtons.BUTB: return KeyCode.JoystickButton1;
			case ControllerButtons.BUTX: return KeyCode.JoystickButton2;
			case ControllerButtons.BUTY: return KeyCode.JoystickButton3;
			case ControllerButtons.BUMPER_LEFT: return KeyCode.JoystickButton4;
			case ControllerButtons.BUMPER_RIGHT: return KeyCode.JoystickButton5;
			case ControllerButtons.BACK: return KeyCode.JoystickButton6;
			case ControllerButtons.PAUSE: return KeyCode.JoystickButton7;
			case ControllerButtons.STICK_LEFT: return KeyCode.JoystickButton8;
			default: return KeyCode.JoystickButton9;
		}
	}
}
