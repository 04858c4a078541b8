// Stands in for NGUI 2.x: NGUITools (with the game's own additions), NGUIMath and ByteReader.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class NGUITools
{
	static float mSoundVolume = 1f;

	/// <summary>
	/// The volume lives only in this field here, so a value set does not last between runs. NGUI's
	/// NGUITools.soundVolume also loads it from PlayerPrefs and saves it there.
	/// </summary>
	public static float soundVolume { get { return mSoundVolume; } set { mSoundVolume = Mathf.Clamp01(value); } }
	public static float voiceVolume = 1f;

	// The source NGUI plays its sounds on: on the AudioListener's object (or the main camera's), made when missing.
	public static AudioSource GetAudioSource(AudioClip clip)
	{
		if (clip == null) return null;
		AudioListener listener = UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
		GameObject host = listener != null ? listener.gameObject : (Camera.main != null ? Camera.main.gameObject : null);
		if (host == null) return null;
		AudioSource source = host.GetComponent<AudioSource>();
		if (source == null) source = host.AddComponent<AudioSource>();
		return source;
	}

	/// <summary>
	/// With no AudioListener in the scene, this plays on the main camera's object and adds no
	/// listener to it. NGUI's PlaySound adds an AudioListener to a camera when it finds none.
	/// </summary>
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f) return null;
		AudioSource source = GetAudioSource(clip);
		if (source == null) return null;
		source.pitch = pitch;
		source.PlayOneShot(clip, volume);
		return source;
	}

	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (Camera cam in Camera.allCameras)
			if ((cam.cullingMask & mask) != 0) return cam;
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Camera)))
			if ((((Camera)o).cullingMask & mask) != 0) return (Camera)o;
		return null;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		foreach (Transform child in go.transform) child.gameObject.SetActive(state);
	}

	// The game's own: every object below t, at any depth.
	public static void SetAllChildrenActive(Transform t, bool state)
	{
		foreach (Transform child in t)
		{
			SetAllChildrenActive(child, state);
			child.gameObject.SetActive(state);
		}
	}

	// The game's own: whether a pad may use this control now: it is on an active object, enabled, and (when asked) its collider is on.
	public static bool CheckAvtiveForGamePad(Component comp, bool needCollider = true)
	{
		if (comp == null || !comp.gameObject.activeInHierarchy) return false;
		if (comp is Behaviour && !((Behaviour)comp).enabled) return false;
		if (comp is Collider) return ((Collider)comp).enabled;
		if (!needCollider) return true;
		Collider col = comp.GetComponent<Collider>();
		return col != null && col.enabled;
	}

	// Removes the colour codes [rrggbb] and [-].
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; ++i)
		{
			if (text[i] == '[')
			{
				if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']') { i += 2; continue; }
				if (i + 7 < text.Length && text[i + 7] == ']' && IsHex(text, i + 1, 6)) { i += 7; continue; }
			}
			sb.Append(text[i]);
		}
		return sb.ToString();
	}

	static bool IsHex(string s, int start, int count)
	{
		for (int i = start; i < start + count; ++i)
			if (Uri.IsHexDigit(s[i]) == false) return false;
		return true;
	}
}

public static class NGUIMath
{
	// The share of the way a spring of this strength covers in deltaTime seconds (stepped per millisecond, at most one second).
	public static float SpringLerp(float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		return 1f - Mathf.Pow(1f - Mathf.Clamp01(0.001f * strength), ms);
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	static void Corners(UIWidget w, List<Vector3> world)
	{
		Vector2 size = w.relativeSize, off = w.pivotOffset;
		float x0 = off.x * size.x, y0 = off.y * size.y, x1 = x0 + size.x, y1 = y0 - size.y;
		Transform t = w.cachedTransform;
		world.Add(t.TransformPoint(x0, y0, 0f));
		world.Add(t.TransformPoint(x1, y0, 0f));
		world.Add(t.TransformPoint(x0, y1, 0f));
		world.Add(t.TransformPoint(x1, y1, 0f));
	}

	static Bounds Enclose(Transform t, Transform space)
	{
		List<Vector3> pts = new List<Vector3>();
		foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>()) Corners(w, pts);
		if (pts.Count == 0) return new Bounds(space != null ? space.InverseTransformPoint(t.position) : t.position, Vector3.zero);
		Bounds b = new Bounds(space != null ? space.InverseTransformPoint(pts[0]) : pts[0], Vector3.zero);
		foreach (Vector3 p in pts) b.Encapsulate(space != null ? space.InverseTransformPoint(p) : p);
		return b;
	}

	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans) { return Enclose(trans, null); }

	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child) { return Enclose(child, root); }
}

// Reads text assets line by line; ReadDictionary takes "KEY = value" lines (a "\n" in a value is a line break).
public class ByteReader
{
	readonly string[] mLines;
	int mNext;

	public ByteReader(byte[] bytes)
	{
		string text = bytes == null ? "" : Encoding.UTF8.GetString(bytes);
		if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
		mLines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
	}

	public ByteReader(TextAsset asset) : this(asset.bytes) { }

	public bool canRead { get { return mNext < mLines.Length; } }

	public string ReadLine() { return canRead ? mLines[mNext++] : null; }

	public Dictionary<string, string> ReadDictionary()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		while (canRead)
		{
			string line = ReadLine();
			if (line.StartsWith("//")) continue;
			int eq = line.IndexOf('=');
			if (eq < 0) continue;
			string key = line.Substring(0, eq).Trim();
			if (key.Length == 0) continue;
			dict[key] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
		}
		return dict;
	}
}
