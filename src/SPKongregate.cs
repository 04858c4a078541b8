/*
 * Adapts KongregateManager.Instance to SocialPlatform: player id, name, avatar and friends are
 * read from the manager, while achievement, score and UI calls do nothing. LogIn either completes
 * at once or waits for the manager's login event. OnLogin then marks this instance logged in,
 * copies the user name, pushes friends into the profile and raises PlayerLoggedIn.
 */
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.model;
using com.fenbenix.td.social;
using UnityEngine;

public class SPKongregate : SocialPlatform
{
	/// <summary>
	/// OnLogin is the only place that sets this, to true, and nothing here clears it, so LogOut
	/// leaves it unchanged.
	/// </summary>
	private bool _isLoggedIn = false;

    public SPKongregate()
    {
    }

    #region implemented abstract members of SocialPlatform
    public override string AvaratUrl
    {
        get
        {
            return KongregateManager.Instance.AvatarUrl;
        }
    }

    public override bool IsLoggedIn
    {
        get
        {
			return _isLoggedIn;
        }
    }

    public override string PlayerId
    {
        get
        {
            return KongregateManager.Instance.UserId;
        }
    }

    public override void Init (GameObject go)
    {
    }

    public override void LogIn ()
    {
        if (KongregateManager.Instance.IsLoggedIn)
        {
            OnLogin();
        }
        else
        {
            // Each call made while logged out adds another subscription, so a single login event
            // can run OnLogin several times.
            KongregateManager.Instance.KongregateLoggedIn += OnLogin;
            KongregateManager.Instance.Login();
        }
    }

    public override void NonSilentLogIn()
    {
        LogIn();
    }

    public override void LogOut ()
    {
    }

    public override void LoadPlayerData ()
    {
    }

    public override void UpadateAchievments ()
    {
    }

    public override void UpadateFriends ()
    {
    }

    public override void LoadAchievmentsMetadata ()
    {
    }

    public override void ReportAchievementProgress (string id, Achieve achieve)
    {
    }

    public override void UnlockAchievment (string id)
    {
    }

    public override void ReportScore (int score, string levelName)
    {
    }

    public override void ShowLeaderboardsUi ()
    {

    }

    public override void ShowAchievementsUi ()
    {

    }

    public override void ResetAllAchievements ()
    {

    }

    public override void ClearFriends ()
    {

    }
    #endregion

    private void OnLogin()
    {
		_isLoggedIn = true;
        LocalPlayerName = KongregateManager.Instance.UserName;
        ProfileManager.Instance.PutFriendsGC();
        // The argument is a fixed text, not the user id.
        OnPlayerLoggedIn("Logged in");
    }

    public override GCServerPlayer[] GetGCServerPlayerFreinds()
    {
        return KongregateManager.Instance.Friends.ToArray();
    }


    public override void StartLoadPlayers(string[] playersId, bool loadProfileImages)
    {
    }

}
