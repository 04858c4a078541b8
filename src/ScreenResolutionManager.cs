/*
 * A singleton that polls the screen size every frame and raises ChangedResolution when the width
 * or height differs from the last recorded size. Instance creates the object on demand. Awake
 * keeps the first instance across scene loads and destroys any later duplicate.
 */
using System;
using UnityEngine;

public class ScreenResolutionManager : BaseMediator
{
	private static ScreenResolutionManager _instance;

	private Resolution _current;

	public event EventHandler ChangedResolution;

	public static ScreenResolutionManager Instance
	{
		get
		{
			// AddComponent runs Awake at once, so _instance is set before the return.
			if (_instance == null)
				new GameObject("ScreenResolutionManager").AddComponent<ScreenResolutionManager>();
			return _instance;
		}
	}

	public Resolution CurrentResolution
	{
		get { return _current; }
	}

	public override void Awake()
	{
		base.Awake();
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
		_current.width = Screen.width;
		_current.height = Screen.height;
	}

	private void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	public override void Update()
	{
		// Only width and height are compared and stored. The other fields of _current keep their
		// default values.
		if (Screen.width == _current.width && Screen.height == _current.height)
			return;
		_current.width = Screen.width;
		_current.height = Screen.height;
		if (ChangedResolution != null)
			ChangedResolution(this, EventArgs.Empty);
	}
}
