// Stand-in for the Google Play OBB downloader plug-in: the main expansion file is always present, so nothing is fetched.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	public static string GetExpansionFilePath()
	{
		return Path.Combine(Application.persistentDataPath, "obb");
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (string.IsNullOrEmpty(expansionFilePath))
		{
			return null;
		}
		return Path.Combine(expansionFilePath, "main.obb");
	}

	public static void FetchOBB()
	{
	}
}
