/*
 * Animates a UILabel's integer text toward a new value. When the text differs from the value this
 * script wrote last, the count runs from the old number to the new one, showing each step as a
 * whole number. A particle effect plays while it counts. The speed per second is OnesPerSecond
 * plus the distance still left, so large gaps close fast.
 */
using UnityEngine;

public class LabelGainingValue : MonoBehaviour
{
	UILabel label;
	float _oldValue = 0f;
	int _newValue = 0;
	private string _prevValue;

	public int OnesPerSecond = 30;

	public bool firstInit = false;

	public ParticleSystem fx;

	/// <summary>
	/// Writes the label and remembers the text, so Update can tell its own writes apart from
	/// changes made elsewhere.
	/// </summary>
	private string LabelSet { 
		set { label.text = value; _prevValue = value; }
	}
	
	
	
	private void Awake()
	{
		label = gameObject.GetComponent<UILabel>();
		_prevValue = string.Empty;
		_oldValue = 0f;
	}
	
	private void Update()
	{
		bool _isIdleCounting = false;

        // firstInit takes the current text as the starting value, with no animation.
        if (firstInit)
        {
            firstInit = false;
            LabelSet = label.text;
        }
		
		if (_prevValue != label.text && !_isIdleCounting)
		{
			// The label text must parse as an int; int.Parse throws otherwise.
			_newValue = int.Parse(label.text);

            if (_prevValue != string.Empty)
            {
                _oldValue = float.Parse(_prevValue);
            }
            else
            {
                _oldValue = 0f;
            }
		}
		
		if (_isIdleCounting)
		{
			_oldValue = float.Parse(label.text);
		}
		
		bool isInit = !(_oldValue == _newValue);
		int onesPerSecond = OnesPerSecond;
		
		if (_oldValue < _newValue || _oldValue > _newValue) 
		{
			if (isInit == true) 
			{
				if (_oldValue < _newValue) 
				{
					// Example: counting from 0 to 100 with OnesPerSecond 30 and a 0.02 s frame
					// adds 0.02 × 130 = 2.6. Any overshoot is clamped to the target.
					_oldValue += Time.deltaTime * (onesPerSecond + (_newValue - _oldValue));
					if (_oldValue > _newValue)
					{
						_oldValue = _newValue;
					}
				}
				
				if (_oldValue > _newValue) 
				{
					_oldValue -= Time.deltaTime * (onesPerSecond + (_oldValue - _newValue));
					if (_oldValue < _newValue) 
					{
						_oldValue = _newValue;
					}
				}
			
				LabelSet = ((int)_oldValue).ToString();
				
				_isIdleCounting = true;
				
				if(fx != null)
				{
					if(fx.isPlaying == false)
					{
						fx.Play();
					}
				}
				
				return;
			}
		}
		
		// Once the value reaches the target, a playing effect is stopped.
		_isIdleCounting = false;
		if(fx != null)
		{
			if(fx.isPlaying == true)
			{
				fx.Stop();
			}
		}
	}
}
