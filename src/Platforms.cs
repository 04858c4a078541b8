/*
 * Maps Unity's runtime platform and screen size onto the Platform enum, and keeps the GPU checks
 * in static flags. IsTegra, IsTegra4 and the Tegra part of NewGen stay false until CheckTegra has
 * run.
 */
using UnityEngine;

public enum Platform
{
	Android,
	iPhone,
	iPhoneRetina,
	Standalone,
	StandaloneDebug
}

public static class Platforms
{
	private static bool _isTegra;
	private static bool _isTegra4;

	public static bool IsTegra
	{
		get { return _isTegra; }
	}

	public static bool IsTegra4
	{
		get { return _isTegra4; }
	}

	// Devices with four or more cores get the higher quality tier and real shadows.
	public static bool NewGen
	{
		get { return _isTegra4 || SystemInfo.processorCount >= 4; }
	}

	public static Platform platform
	{
		get
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return Platform.Android;
				case RuntimePlatform.IPhonePlayer:
					// On iOS, either side at 960 pixels or more counts as retina, so a 640 by 960
					// screen is iPhoneRetina.
					return Screen.width >= 960 || Screen.height >= 960 ? Platform.iPhoneRetina : Platform.iPhone;
				default:
					return Application.isEditor ? Platform.StandaloneDebug : Platform.Standalone;
			}
		}
	}

	public static bool IsRetina
	{
		get { return platform == Platform.iPhoneRetina; }
	}

	// Screens under 768 pixels high use the compact iPhone layouts.
	public static bool LessThen768
	{
		get { return Application.platform == RuntimePlatform.IPhonePlayer && Mathf.Min(Screen.width, Screen.height) < 768; }
	}

	public static int iOSVersion
	{
		get
		{
			if (Application.platform != RuntimePlatform.IPhonePlayer)
				return 0;
			// Takes the first run of digits in the OS string, so "iPhone OS 6.1" gives 6; a string
			// with no digits leaves an empty substring and returns 0.
			string os = SystemInfo.operatingSystem;
			int start = 0;
			while (start < os.Length && !char.IsDigit(os[start]))
				start++;
			int end = start;
			while (end < os.Length && char.IsDigit(os[end]))
				end++;
			int version;
			return int.TryParse(os.Substring(start, end - start), out version) ? version : 0;
		}
	}

	public static void CheckTegra()
	{
		string gpu = SystemInfo.graphicsDeviceName ?? string.Empty;
		_isTegra = gpu.ToLowerInvariant().Contains("tegra");
		// A Tegra GPU whose name contains "4" or "K1" counts as Tegra 4.
		_isTegra4 = _isTegra && (gpu.Contains("4") || gpu.Contains("K1"));
	}

	public static bool IsTv()
	{
		return AndroidUtils.IsTvMode();
	}

	public static string GetSceneName(string baseName)
	{
		return baseName;
	}
}
