/*
 * Connects the game's social layer to Google Play Games through the PlayGameServices and
 * GPGManager plugin. Init loads a level-to-leaderboard table from an XML resource and subscribes
 * to plugin events. Those events come back into the private On* handlers, which update local state
 * and raise the base class events. Achievement ids are translated through a table built lazily
 * from the player profile. A flag kept in PlayerPrefs remembers a cancelled sign-in across
 * restarts, and it gates LogIn together with the per-run _wasLoginCall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.model;
using com.fenbenix.td.social;
using com.fenbenix.td.utils;
using UnityEngine;

public class SPGooglePlay : SocialPlatform
{
    /// <summary>
    /// Maps level names to leaderboard ids and is deserialized in Init; it stays null when the
    /// resource is absent.
    /// </summary>
    private AndroidLeaderboardsSL _leaderboardsCrossTable;
    /// <summary>
    /// Maps game achievement keys to platform achievement ids; it is built lazily and stays null
    /// until a profile with achievements exists.
    /// </summary>
    private Dictionary<string, string> _achiveCrosstable;

    public SPGooglePlay()
    {
    }

	private const string LOGIN_CANCELED_KEY = "SPGP_LOGIN_CANCELED";

	/// <summary>
	/// Set on the first IsLoggedIn read; until then OnLocalPlayerLoggedIn ignores every sign-in
	/// event.
	/// </summary>
	private bool _callbacksInited;
	private string _loadedAvatarUrl;
	/// <summary>
	/// User id of the last handled sign-in, used to drop repeated success events for the same
	/// player; LogOut clears it.
	/// </summary>
	private string _prevLoggedInUserId;
	/// <summary>
	/// True after the first LogIn call in this run; it decides whether a failure counts as a cancel
	/// and whether a stored cancel is bypassed.
	/// </summary>
	private bool _wasLoginCall;
	private bool? _loginCanceled;

	/// <summary>
	/// Persisted in PlayerPrefs as 1 or 0 so it survives restarts; the getter reads storage once
	/// and then uses the cached value.
	/// </summary>
	private bool LoginCanceled
	{
		get
		{
			if (!_loginCanceled.HasValue)
			{
				_loginCanceled = PlayerPrefs.GetInt(LOGIN_CANCELED_KEY, 0) == 1;
			}

			return _loginCanceled.Value;
		}

		set
		{
			// Writes only when the value changes or nothing was cached, which avoids redundant
			// PlayerPrefs writes.
			if (_loginCanceled != value || !_loginCanceled.HasValue)
			{
				_loginCanceled = value;
				PlayerPrefs.SetInt(LOGIN_CANCELED_KEY, _loginCanceled.Value ? 1 : 0);
			}
		}
	}

    #region implemented abstract members of SocialPlatform

    public override void Init(GameObject go)
    {
        PlayGameServices.enableDebugLog(false);
        // A missing resource leaves the leaderboard table null, and every ReportScore call then
        // fails.
        var x = Resources.Load("TextResources/XML/android_leaderboards") as TextAsset;
        if (x != null)
        {
            var serializer = new XmlSerializer(typeof(AndroidLeaderboardsSL));
            var sreader = new MemoryStream(x.bytes);
            _leaderboardsCrossTable = serializer.Deserialize(sreader) as AndroidLeaderboardsSL;
        }

        // Handlers are added each time Init runs, so a second Init makes each event invoke its
        // handler twice.
        GPGManager.authenticationSucceededEvent += OnLocalPlayerLoggedIn;
        GPGManager.authenticationFailedEvent += OnLocalPlayerFailedToLogin;
        GPGManager.userSignedOutEvent += OnPlayerLoggedOut;

        GPGManager.profileImageLoadedAtPathEvent += OnLocalProfilePhotoLoaded;
        GPGManager.unlockAchievementSucceededEvent += OnLocalReportAchievementFinished;
        GPGManager.unlockAchievementFailedEvent += OnLocalReportAchievementFailed;
        GPGManager.submitScoreSucceededEvent += OnLocalReportScoreFinished;
        GPGManager.submitScoreFailedEvent += OnLocalReportScoreFailed;
    }

    private void FillAchievmetsTable()
    {
        if (ProfileManager.Instance == null)
        {
            return;
        }

        var profile = ProfileManager.Instance.Profile;
        if (profile == null || profile.Achieves == null)
        {
            return;
        }

        // Add throws if two achievements share a Key.
        _achiveCrosstable = new Dictionary<string, string>();
        foreach (var ach in ProfileManager.Instance.Profile.Achieves.Values)
        {
            if (ach.Params != null && ach.Params.AchieveSL != null)
            {
                _achiveCrosstable.Add(ach.Key, ach.Params.AchieveSL.androidKey);
            }
        }

    }

    public override bool IsLoggedIn
    {
        get
        {
            var loggedIn = PlayGameServices.isSignedIn();
            // Only the first read can replay a sign-in that is already in place, for example after
            // the app resumes. The flag is set before the call so OnLocalPlayerLoggedIn passes its
            // guard.
            if (!_callbacksInited)
            {
                _callbacksInited = true;
				// if already logged in on app resume
                if (loggedIn)
                {
                    OnLocalPlayerLoggedIn(PlayerId);
                }
            }

            return loggedIn;
        }
    }

    public override string PlayerId
    {
        get
        {
            var info = PlayGameServices.getLocalPlayerInfo();
            return info == null ? null : info.playerId;
        }
    }

    public override string AvaratUrl
    {
        get
        {
            // Reading IsLoggedIn here can trigger the first-read login handling.
            return IsLoggedIn ? _loadedAvatarUrl : string.Empty;
        }
    }

    public override void LogIn()
    {
        Debug.Log(string.Format("SPGooglePlay->LogIn: WasLoginCall={0}, LoginCanceled={1}", _wasLoginCall, LoginCanceled));
		// If User canceled Login previously, should call LogIn only when it is explicitly required
		if (_wasLoginCall || !LoginCanceled) 
		{
			PlayGameServices.authenticate();
		}

		// Set after the check, so only the first call in a run honours a stored cancel; later
		// calls always authenticate.
		_wasLoginCall = true;
    }

    public override void NonSilentLogIn()
    {
        LogIn();
    }

    public override void LogOut()
    {
        PlayGameServices.signOut();
        // Cleared so that signing the same player back in is handled again rather than dropped as
        // a repeat.
        _prevLoggedInUserId = null;
        OnPlayerLoggedOut();
    }

    public override void LoadPlayerData()
    {
    }

    public override void UpadateAchievments()
    {
        var results = GetAchievmentList();
        OnAchievementsLoaded(results);
    }

    public override void UpadateFriends()
    {
    }

    public override void LoadAchievmentsMetadata()
    {
        // The list is built straight after the reload request, from whatever metadata the plugin
        // holds at that moment.
        PlayGameServices.reloadAchievementAndLeaderboardData();
        var results = GetAchievmentList();
        OnAchievementMetadataLoaded(results);
    }

    private List<SocialAchievment> GetAchievmentList()
    {
        var results = new List<SocialAchievment>();
        if (_achiveCrosstable == null)
        {
            FillAchievmetsTable();
        }

        var metadata = PlayGameServices.getAllAchievementMetadata();
        foreach (var ach in metadata)
        {
            // This is a reverse lookup over the table. With no match the Id stays empty, and if
            // several keys share one platform id, the last key enumerated wins.
            var key = string.Empty;
            foreach (var pair in _achiveCrosstable ?? new Dictionary<string, string>())
            {
                if (pair.Value == ach.achievementId)
                {
                    key = pair.Key;
                }
            }

            // Completed is always false here, and Progress is carried over as a float.
            SocialAchievment steamAchievment = new SocialAchievment 
            {
                Id = key,
                Name = ach.name,
                Completed = false,
                Progress = (float)ach.progress
            };
            results.Add(steamAchievment);
        }

        return results;
    }

    public override void ReportAchievementProgress(string id, Achieve achieve)
    {
        if (_achiveCrosstable == null)
        {
            FillAchievmetsTable();
        }

        string gpgId = null;
        if (_achiveCrosstable != null)
            _achiveCrosstable.TryGetValue(id, out gpgId);
        if (string.IsNullOrEmpty(gpgId))
        {
            Logger.LogWarning("Android id for achievement '" + id + "' was not found!");
            return;
        }

        var oldProgress = 0f;
        var achievments = GetAchievmentList();
        foreach (var ach in achievments)
        {
            if (ach.Id != id)
            {
                continue;
            }

            // The increment is the listed progress minus achieve.Progress; for example, 40 listed
            // and 25 reported give 15. If no listed entry matches id, it stays 0.
            oldProgress = ach.Progress - achieve.Progress;
            break;
        }

        // The cast truncates, so 15.7 becomes 15.
        PlayGameServices.incrementAchievement(gpgId, (int)oldProgress);
    }

    public override void UnlockAchievment(string id)
    {
        if (_achiveCrosstable == null)
        {
            FillAchievmetsTable();
        }

        string gpgId = null;
        if (_achiveCrosstable != null)
            _achiveCrosstable.TryGetValue(id, out gpgId);
        if (string.IsNullOrEmpty(gpgId))
        {
            Logger.LogWarning("Android id for achievement '" + id + "' was not found!");
            return;
        }

        PlayGameServices.unlockAchievement(gpgId, true);
    }

    public override void ReportScore(int score, string levelName)
    {
        if (_leaderboardsCrossTable == null)
        {
            // Without a leaderboard table, the failure is reported through the achievement-failure
            // event.
            OnReportAchievementFailed("_leaderboardsCrossTable == null");
            return;
        }

        // A null or empty id logs a warning and submits nothing, and no failure event is raised.
        var leaderboardId = _leaderboardsCrossTable.GetAndroidId(levelName);
        if (string.IsNullOrEmpty(leaderboardId))
        {
            Debug.LogWarning("Android id for leaderboard '" + levelName + "' was not found!");
            return;
        }

        PlayGameServices.submitScore(leaderboardId, score);
    }

    public override void ShowLeaderboardsUi()
    {
        PlayGameServices.showLeaderboards();
    }

    public override void ShowAchievementsUi()
    {
        PlayGameServices.showAchievements();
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

    #endregion

    public override void StartLoadPlayers(string[] playersId, bool loadProfileImages)
    {
    }

    private void OnLocalPlayerLoggedIn(string userId)
    {
        // Drops events that arrive before the first IsLoggedIn read.
        if (!_callbacksInited)
        {
            return;
        }

        // Repeated success for the same id is ignored. A null userId while nothing is stored also
        // compares equal and is dropped.
        if (_prevLoggedInUserId == userId)
        {
            return;
        }

        _prevLoggedInUserId = userId;
        // A successful sign-in clears any stored cancel, so the next run's first LogIn
        // authenticates again.
        LoginCanceled = false;
        var info = PlayGameServices.getLocalPlayerInfo();
        if (info != null)
        {
            // Setting the name also writes it to the current profile.
            LocalPlayerName = info.name;
            if (!string.IsNullOrEmpty(info.avatarUrl))
            {
                // The image arrives later through profileImageLoadedAtPathEvent and
                // OnLocalProfilePhotoLoaded.
                PlayGameServices.loadProfileImageForUri(info.avatarUrl);
            }
            else
            {
                Debug.LogError("No avatar Url");
            }
        }

        PlayGameServices.reloadAchievementAndLeaderboardData();
        OnPlayerLoggedIn(userId);
    }

    private void OnLocalReportAchievementFinished(string achievementId, bool newlyUnlocked)
    {
        OnReportAchievementFinished(achievementId);
    }

    private void OnLocalReportAchievementFailed(string achievementId, string error)
    {
        OnReportAchievementFailed(error);
    }

    private void OnLocalReportScoreFinished(string leaderboardId, Dictionary<string, object> report)
    {
        OnReportScoreFinished(leaderboardId);
    }

    private void OnLocalReportScoreFailed(string leaderboardId, string error)
    {
        OnReportScoreFailed(error);
    }

    private void OnLocalPlayerFailedToLogin(string error)
    {
		// A failure counts as a cancel only once LogIn has been called in this run.
		if(_wasLoginCall)
		{
			LoginCanceled = true;
		}

        Debug.Log(string.Format("SPGooglePlay->FailedToLogin: WasLoginCall={0}, LoginCanceled={1}", _wasLoginCall, LoginCanceled));
        OnPlayerFailedToLogin(error);
    }

    private void OnLocalProfilePhotoLoaded(string url)
    {
        // Cached for AvaratUrl, which returns it only while signed in.
        _loadedAvatarUrl = url;
        OnProfilePhotoLoaded(url);
    }

}
