/*
 * Forwards calls to static methods of one Java class, but only when running on Android. Elsewhere,
 * value calls return the type's default (false or null) and void calls do nothing. The two
 * capability checks keep their first answer for the rest of the process.
 */
using UnityEngine;

public static class AndroidUtils
{
	private const string JavaClass = "com.fenbenix.pwdefenders.AndroidUtils";

	private static bool? _tvMode;
	private static bool? _supports4096;

	public static bool IsTvMode()
	{
		// The first answer is cached, including the false that comes back off Android, so later
		// calls make no Java call.
		if (!_tvMode.HasValue)
			_tvMode = Call<bool>("isTvMode");
		return _tvMode.Value;
	}

	public static bool Supports4096tetures()
	{
		if (!_supports4096.HasValue)
			_supports4096 = Call<bool>("supports4096textures");
		return _supports4096.Value;
	}

	public static void HideNavigationPanel()
	{
		Call("hideNavigationPanel");
	}

	public static void BugSenceSetUserId(string userId)
	{
		Call("bugSenseSetUserId", userId);
	}

	public static void ExcheptionToBugSence(string text)
	{
		Call("exceptionToBugSense", text);
	}

	public static void ShowNotification(string title, string text, string ticker, long delay)
	{
		Call("showNotification", title, text, ticker, delay);
	}

	public static string GetParseDeviceToken()
	{
		return Call<string>("getParseDeviceToken");
	}

	public static string GetParseInstalationId()
	{
		return Call<string>("getParseInstallationId");
	}

	public static string GetParseObjectId()
	{
		return Call<string>("getParseObjectId");
	}

	/// <summary>
	/// A new Java class handle is created on every call that reaches Android.
	/// </summary>
	private static T Call<T>(string method, params object[] args)
	{
		// Off Android the string getters give null and the boolean queries give false.
		if (Application.platform != RuntimePlatform.Android)
			return default(T);
		return new AndroidJavaClass(JavaClass).CallStatic<T>(method, args);
	}

	private static void Call(string method, params object[] args)
	{
		if (Application.platform == RuntimePlatform.Android)
			new AndroidJavaClass(JavaClass).CallStatic(method, args);
	}
}
