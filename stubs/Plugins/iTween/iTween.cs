// Stand-in for iTween: each tween is a component on its target that moves a value over time in the player loop and sends onupdate/oncomplete.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic,
		easeOutSine
	}

	public static class Defaults
	{
		public static bool isLocal = false;
	}

	enum Kind { Move, Scale, Fade, Value }

	Kind _kind;
	Hashtable _args;
	bool _local;
	bool _started;
	bool _done;
	bool _paused;
	float _delay;
	float _time;
	float _elapsed;
	EaseType _ease;
	Vector3 _from3;
	Vector3 _to3;
	float _fromF;
	float _toF;
	bool _fromSet;

	public string Name { get; private set; }

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		// An odd trailing argument is silently dropped here, while iTween's Hash logs an error and
		// returns null instead.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		MoveTo(target, Hash("position", position, "time", time));
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Move, args, false);
	}

	public static void MoveFrom(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Move, args, true);
	}

	public static void ScaleFrom(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Scale, args, true);
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Fade, args, false);
	}

	public static void FadeFrom(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Fade, args, true);
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Value, args, false);
	}

	public static void Stop()
	{
		foreach (iTween tween in FindObjectsOfType<iTween>())
		{
			tween.Dispose();
		}
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.Dispose();
		}
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (tween.Name == name)
			{
				tween.Dispose();
			}
		}
	}

	public static void Pause(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween._paused = true;
		}
	}

	public static void Resume(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween._paused = false;
		}
	}

	public static int Count(GameObject target)
	{
		int count = 0;
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (!tween._done)
			{
				count++;
			}
		}
		return count;
	}

	static void Launch(GameObject target, Kind kind, Hashtable raw, bool from)
	{
		Hashtable args = new Hashtable();
		foreach (DictionaryEntry entry in raw)
		{
			object value = entry.Value;
			if (value is int || value is double || value is long)
			{
				value = Convert.ToSingle(value);
			}
			args[entry.Key.ToString().ToLowerInvariant()] = value;
		}
		iTween tween = target.AddComponent<iTween>();
		tween._kind = kind;
		tween._args = args;
		tween.Name = args["name"] as string;
		tween._local = args.Contains("islocal") ? (bool)args["islocal"] : Defaults.isLocal;
		tween._time = args.Contains("time") ? (float)args["time"] : 1f;
		tween._delay = args.Contains("delay") ? (float)args["delay"] : 0f;
		// With no easetype this stub eases linearly, while iTween defaults to easeOutExpo; a name
		// outside this five-value enum makes Enum.Parse throw.
		tween._ease = args.Contains("easetype") ? ToEase(args["easetype"]) : EaseType.linear;
		if (from)
		{
			tween.Capture();
			tween.Swap();
			tween.Apply(0f);
			tween._fromSet = true;
		}
	}

	static EaseType ToEase(object value)
	{
		return value is string ? (EaseType)Enum.Parse(typeof(EaseType), (string)value) : (EaseType)value;
	}

	void Capture()
	{
		switch (_kind)
		{
		case Kind.Move:
			_from3 = _local ? transform.localPosition : transform.position;
			_to3 = _from3;
			if (_args.Contains("position"))
			{
				_to3 = (Vector3)_args["position"];
			}
			_to3 = new Vector3(Axis("x", _to3.x), Axis("y", _to3.y), Axis("z", _to3.z));
			break;
		case Kind.Scale:
			_from3 = transform.localScale;
			_to3 = _args.Contains("scale") ? (Vector3)_args["scale"] : _from3;
			break;
		case Kind.Fade:
			Renderer renderer = GetComponentInChildren<Renderer>();
			_fromF = renderer != null ? renderer.material.color.a : 1f;
			_toF = _args.Contains("alpha") ? (float)_args["alpha"] : _args.Contains("amount") ? (float)_args["amount"] : 0f;
			break;
		case Kind.Value:
			// Here from and to must be boxed floats; iTween's ValueTo also tweens Vector2,
			// Vector3, Color and Rect values, which would fail this cast.
			_fromF = (float)_args["from"];
			_toF = (float)_args["to"];
			break;
		}
	}

	float Axis(string key, float value)
	{
		return _args.Contains(key) ? (float)_args[key] : value;
	}

	void Swap()
	{
		Vector3 v = _from3;
		_from3 = _to3;
		_to3 = v;
		float f = _fromF;
		_fromF = _toF;
		_toF = f;
	}

	void Update()
	{
		if (_done || _paused)
		{
			return;
		}
		if (_delay > 0f)
		{
			_delay -= Time.deltaTime;
			return;
		}
		if (!_started)
		{
			_started = true;
			if (!_fromSet)
			{
				Capture();
			}
			if (_kind != Kind.Value)
			{
				foreach (iTween other in GetComponents<iTween>())
				{
					if (other != this && other._kind == _kind && other._started && !other._done)
					{
						other.Dispose();
					}
				}
			}
		}
		// This always uses scaled Time.deltaTime and ignores any ignoretimescale key, unlike
		// iTween, which then runs on real time.
		_elapsed += Time.deltaTime;
		float t = _time > 0f ? Mathf.Clamp01(_elapsed / _time) : 1f;
		float value = Apply(t);
		Send("onupdate", "onupdatetarget", _kind == Kind.Value ? value : _args["onupdateparams"]);
		if (t >= 1f && !_done)
		{
			_done = true;
			Send("oncomplete", "oncompletetarget", _args["oncompleteparams"]);
			Destroy(this);
		}
	}

	float Apply(float t)
	{
		float e = Ease(_ease, t);
		float value = _fromF + (_toF - _fromF) * e;
		switch (_kind)
		{
		case Kind.Move:
			Vector3 current = _from3 + (_to3 - _from3) * e;
			if (_local)
			{
				transform.localPosition = current;
			}
			else
			{
				transform.position = current;
			}
			break;
		case Kind.Scale:
			transform.localScale = _from3 + (_to3 - _from3) * e;
			break;
		case Kind.Fade:
			// Only Renderer materials are faded here, while iTween's fade also covers GUITexture
			// and GUIText.
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
			{
				Color color = renderer.material.color;
				color.a = value;
				renderer.material.color = color;
			}
			break;
		}
		return value;
	}

	static float Ease(EaseType ease, float t)
	{
		switch (ease)
		{
		case EaseType.easeInCubic:
			return t * t * t;
		case EaseType.easeOutCubic:
			t -= 1f;
			return t * t * t + 1f;
		case EaseType.easeInOutCubic:
			return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
		case EaseType.easeOutSine:
			return Mathf.Sin(t * Mathf.PI / 2f);
		default:
			return t;
		}
	}

	void Send(string methodKey, string targetKey, object parameter)
	{
		string method = _args[methodKey] as string;
		if (string.IsNullOrEmpty(method))
		{
			return;
		}
		GameObject target = _args[targetKey] as GameObject ?? gameObject;
		if (parameter != null)
		{
			target.SendMessage(method, parameter, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		}
	}

	void Dispose()
	{
		_done = true;
		Destroy(this);
	}
}
