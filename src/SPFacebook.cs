/*
 * Adapts the SocialPlatform interface to FacebookManager. Login, logout, login state and player id
 * go to FacebookManager, and login outcomes are reported through the base class's notifications.
 */
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.model;
using com.fenbenix.td.social;
using UnityEngine;

public class SPFacebook : SocialPlatform
{
	public override void Init(GameObject go)
	{
	}

	public override void LogIn()
	{
		// The boolean result becomes either OnPlayerLoggedIn with the Facebook user id or
		// OnPlayerFailedToLogin with an empty string.
		FacebookManager.Instance.FBLogin(delegate(bool isLogined)
		{
			if (isLogined)
			{
				OnPlayerLoggedIn(FacebookManager.Instance.UserId);
			}
			else
			{
				OnPlayerFailedToLogin(string.Empty);
			}
		});
	}

	public override void NonSilentLogIn()
	{
		LogIn();
	}

	public override void LogOut()
	{
		FacebookManager.Instance.FBLogout();
		// Listeners are notified right after FBLogout returns.
		OnPlayerLoggedOut();
	}

	public override void LoadPlayerData()
	{

	}

	public override void UpadateAchievments()
	{

	}

	public override void UpadateFriends()
	{
	}

	public override void LoadAchievmentsMetadata()
	{
	}

	public override void ReportAchievementProgress(string id, Achieve achieve)
	{
	}

	public override void UnlockAchievment(string id)
	{
	}

	public override void ReportScore(int score, string levelName)
	{
	}

	public override void ShowLeaderboardsUi()
	{
	}

	public override void ShowAchievementsUi()
	{
	}

	public override void ResetAllAchievements()
	{
	}

	public override void ClearFriends()
	{
	}

	public override GCServerPlayer[] GetGCServerPlayerFreinds()
	{
		return new GCServerPlayer[0];
	}

	public override void StartLoadPlayers(string[] playersId, bool loadProfileImages)
	{
	}

	public override bool IsLoggedIn
	{
		get { return FacebookManager.Instance.IsFBLoggedIn; }
	}

	public override string PlayerId
	{
		// Prefixed, so a Facebook user id 123 yields "FB_123".
		get { return "FB_" + FacebookManager.Instance.UserId; }
	}

	public override string AvaratUrl
	{
		get { return string.Empty; }
	}
}
