// Stand-in for the Google Play Game Services plug-in (PlayGameServices, GPGManager, GPGPlayerInfo, GPGAchievementMetadata): never signed in; sign-in and reports fail.
using System;
using System.Collections.Generic;

public class GPGPlayerInfo
{
	public string playerId;
	public string name;
	public string avatarUrl;
}

public class GPGAchievementMetadata
{
	public string achievementId;
	public string name;
	public double progress;
}

public static class GPGManager
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action userSignedOutEvent;
	public static event Action<string> profileImageLoadedAtPathEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static event Action<string, string> submitScoreFailedEvent;

	internal static void AuthenticationFailed(string error)
	{
		if (authenticationFailedEvent != null)
		{
			authenticationFailedEvent(error);
		}
	}

	internal static void UnlockAchievementFailed(string id, string error)
	{
		if (unlockAchievementFailedEvent != null)
		{
			unlockAchievementFailedEvent(id, error);
		}
	}

	internal static void SubmitScoreFailed(string id, string error)
	{
		if (submitScoreFailedEvent != null)
		{
			submitScoreFailedEvent(id, error);
		}
	}
}

public static class PlayGameServices
{
	const string NotSignedIn = "Not signed in to Google Play Games";

	public static void enableDebugLog(bool shouldEnable)
	{
	}

	public static bool isSignedIn()
	{
		return false;
	}

	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		return null;
	}

	public static void authenticate()
	{
		PluginCallbacks.Post(delegate { GPGManager.AuthenticationFailed("Sign-in declined"); });
	}

	public static void signOut()
	{
	}

	public static void reloadAchievementAndLeaderboardData()
	{
	}

	public static List<GPGAchievementMetadata> getAllAchievementMetadata()
	{
		return new List<GPGAchievementMetadata>();
	}

	public static void incrementAchievement(string achievementId, int numSteps)
	{
		PluginCallbacks.Post(delegate { GPGManager.UnlockAchievementFailed(achievementId, NotSignedIn); });
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		PluginCallbacks.Post(delegate { GPGManager.UnlockAchievementFailed(achievementId, NotSignedIn); });
	}

	public static void submitScore(string leaderboardId, long score)
	{
		PluginCallbacks.Post(delegate { GPGManager.SubmitScoreFailed(leaderboardId, NotSignedIn); });
	}

	/// <summary>
	/// showLeaderboards and showAchievements open nothing here; the plug-in shows Google Play's own
	/// leaderboard and achievement screens.
	/// </summary>
	public static void showLeaderboards()
	{
	}

	public static void showAchievements()
	{
	}

	/// <summary>
	/// Nothing is loaded and profileImageLoadedAtPathEvent is never raised; the plug-in raises it
	/// with the path of the saved image.
	/// </summary>
	public static void loadProfileImageForUri(string uri)
	{
	}
}
