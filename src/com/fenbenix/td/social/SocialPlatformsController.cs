/*
 * Manages the game's social platform for the current runtime: Game Center on iOS, Facebook on the
 * Windows and OSX web players, and Google Play Game Services otherwise. Awake registers the
 * singleton, builds that platform and subscribes to all its events, then initializes it. Login,
 * score, achievement and UI requests go to the platform only when it exists and is logged in. A
 * primary login records the player id, updates the profile avatar, loads player data, and then
 * either re-syncs through SyncManager when the stored token changes or refreshes achievements and
 * friends. Loaded achievements are compared with the local profile in a coroutine, and
 * BindToProfile pushes later profile achievement and score changes to every platform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.model;
using UnityEngine;
using Logger = com.fenbenix.td.utils.Logger;

using Stat = com.fenbenix.td.statistics;

namespace com.fenbenix.td.social
{
	/// <summary>
	/// Only one live instance is expected: Awake stores itself in the static Instance unless
	/// destroyOnAwake is set.
	/// </summary>
	public class SocialPlatformsController:BaseMediator
    {
		public enum Platforms
		{
            GameCenter, GooglePlayGameServices, Facebook, Kongregate
		}

		/// <summary>
		/// When set, Awake destroys this object and returns before touching Instance or Exists.
		/// </summary>
		public bool destroyOnAwake;

		/// <summary>
		/// Default platform for login, player id, avatar, friends and StartLoadPlayers; assigned
		/// only in InitPlatformSpecific.
		/// </summary>
		Platforms _primaryPlatform;

		/// <summary>
		/// Id from the last handled primary login; a repeated login with the same id is ignored,
		/// and failure or logout clears it to null.
		/// </summary>
		string _lastPlayerId;
		/// <summary>
		/// True from a LogIn or NonSilentLogIn request until the next login or failure callback, so
		/// a failure can be tied to a request made here.
		/// </summary>
		bool _internalLogin;
		
		public event Action<Platforms> LoginStateChanged;

        /// <summary>
        /// Set true at the end of Awake; cleared when a requested primary login fails with an error
        /// containing Unknown error.
        /// </summary>
        public Boolean ForcePrimaryLogin { get; set; }

        private readonly Dictionary<Platforms, SocialPlatform> _platforms = new Dictionary<Platforms, SocialPlatform>();

		/// <summary>
		/// Order GetSocialName walks; it always holds the single platform that InitPlatformSpecific
		/// registered.
		/// </summary>
		List<Platforms> _platformPriority = new List<Platforms> ();

		protected virtual void OnLoginStateChanged(Platforms platform)
		{
			// Copying the delegate before the null check keeps a handler removed in between from
			// causing a null call.
			var handler = LoginStateChanged;
			if (handler != null)
			{
				handler(platform);
			}
		}
        /// <summary>
        /// Reverse lookup by reference equality; returns null for a platform object that is not
        /// registered.
        /// </summary>
        private Platforms? GetPlatformType(SocialPlatform platform)
        {
            foreach (KeyValuePair<Platforms, SocialPlatform> kpv in _platforms)
            {
                if (kpv.Value == platform)
                {
                    return kpv.Key;
                }
            }
            return null;
        }
        /// <summary>
        /// Ids from the last metadata load; while empty, ReportAchievementProgress forwards
        /// nothing.
        /// </summary>
        private string[] _achievementIds = new string[] { };
        private static SocialPlatformsController _instance;

		/// <summary>
		/// Null until an Awake without destroyOnAwake has run.
		/// </summary>
		public static SocialPlatformsController Instance
		{
			get
			{ 
				return _instance;
			}
		}
		
		public static bool Exists
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Order matters: platforms are created before the loop, and every handler is attached
		/// before that platform's Init, so events raised from Init already reach this object.
		/// </summary>
		public override void Awake()
		{
			if (destroyOnAwake)
			{
				Destroy(gameObject);
				return;
			}
			DontDestroyOnLoad(gameObject);
			
			_instance = this;
			Exists = true;
			
            InitPlatformSpecific();

			foreach (SocialPlatform platform in _platforms.Values)
			{
			    platform.PlayerLoggedIn += OnPlayerLoggedIn;
			    platform.PlayerFailedToLogin += OnPlayerFailedToLogin;
			    platform.PlayerLoggedOut += OnPlayerLoggedOut;
			
			    platform.AchievementsLoaded += OnAchievementsLoaded;
			    platform.ProfilePhotoLoaded += OnProfilePhotoLoaded;

			    platform.AchievementMetadataLoaded += OnAchievementMetadataLoaded;
			    platform.RetrieveAchievementMetadataFailed += OnRetrieveAchievementMetadataFailed;
			
			    platform.LoadAchievementsFailed += OnLoadAchievementsFailed;
			    platform.ReportAchievementFinished += OnReportAchievementFinished;
			    platform.ReportAchievementFailed += OnReportAchievementFailed;
			    platform.ReportScoreFinished += OnReportScoreFinished;
			    platform.ReportScoreFailed += OnReportScoreFailed;
			    platform.LoadPlayerDataFailed += OnLoadPlayerDataFailed;
			    platform.ProfilePhotoFailed += OnProfilePhotoFailed;
			    platform.ResetAchievementsFinished += OnResetAchievementsFinished;
			    platform.ResetAchievementsFailed += OnResetAchievementsFailed;

				platform.Init(gameObject);
			}

            ForcePrimaryLogin = true;
		}

        /// <summary>
        /// Registers exactly one platform and makes it both the priority list and the primary; any
        /// runtime not matched above, including the editor, gets Google Play.
        /// </summary>
        private void InitPlatformSpecific()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _platforms.Add(Platforms.GameCenter, new SPGameCenter());
                _platformPriority = new List<Platforms>() { Platforms.GameCenter };
                _primaryPlatform = Platforms.GameCenter;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                _platforms.Add(Platforms.GooglePlayGameServices, new SPGooglePlay());
                _platformPriority = new List<Platforms>() { Platforms.GooglePlayGameServices };
                _primaryPlatform = Platforms.GooglePlayGameServices;
            }
            else if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
            {
                _platforms.Add(Platforms.Facebook, new SPFacebook());
                _platformPriority = new List<Platforms>() { Platforms.Facebook };
                _primaryPlatform = Platforms.Facebook;
            }
            else
            {
                _platforms.Add(Platforms.GooglePlayGameServices, new SPGooglePlay());
                _platformPriority = new List<Platforms>() { Platforms.GooglePlayGameServices };
                _primaryPlatform = Platforms.GooglePlayGameServices;
            }
        }

		/// <summary>
		/// Returns null instead of throwing for an unregistered platform, which is why every caller
		/// below checks for null.
		/// </summary>
		SocialPlatform this[Platforms platform] 
		{
			get 
			{
				if (!_platforms.ContainsKey(platform))
				{
					return null;
				}
				return _platforms[platform];
			}
		}

		/// <summary>
		/// True only when this exact object is the one stored under the primary key.
		/// </summary>
		bool IsPrimary(SocialPlatform platform)
		{
			return _platforms
				.Where(pair => ReferenceEquals(platform, pair.Value))
					.Any(pair => pair.Key == _primaryPlatform);
		}

		public bool IsPrimaryLoggedIn()
		{
			return IsLoggedIn(_primaryPlatform);
		}

		public void LogInPrimary()
		{
			LogIn(_primaryPlatform);
		}

        public void StartLoadPlayers(string[] playersID, bool loadProfileImages)
        {
            SocialPlatform platform = this[_primaryPlatform];
            if (platform == null) return;
            platform.StartLoadPlayers(playersID, loadProfileImages);
        }

        public bool IsLoggedIn(Platforms platform)
		{
			SocialPlatform p = this[platform];
			if (p == null) return false;
		
			return p.IsLoggedIn;
		}

	    string GetPlayerId(Platforms platform)
		{
			SocialPlatform p = this[platform];
			if (p == null || !p.IsLoggedIn) return string.Empty;
			return p.PlayerId;
		}

        string GetPlayerName(Platforms platform)
        {
            SocialPlatform p = this[platform];
            if (p == null || !p.IsLoggedIn) return string.Empty;
            return p.LocalPlayerName;
        }

		string GetAvatarUrl(Platforms platform)
		{
			SocialPlatform p = this[platform];
			if (p == null || !p.IsLoggedIn) return string.Empty;
			return p.AvaratUrl;
		}

		/// <summary>
		/// Does nothing when already logged in; otherwise marks the login as requested here, which
		/// OnPlayerFailedToLogin reads.
		/// </summary>
		public void LogIn(Platforms platform)
		{
			SocialPlatform p = this[platform];
			if (p == null || p.IsLoggedIn) return;
			_internalLogin = true;
			p.LogIn();
		}

        /// <summary>
        /// Takes the same steps as LogIn.
        /// </summary>
        public void NonSilentLogIn(Platforms platform)
        {
            SocialPlatform p = this[platform];
            if (p == null || p.IsLoggedIn) return;
            _internalLogin = true;
            p.LogIn();
        }

		public void LogOut(Platforms platform)
		{
			SocialPlatform p = this[platform];
			if (p == null || !p.IsLoggedIn) return;
			p.LogOut();
		}

		/// <summary>
		/// Forwarded only for ids present in the last achievement metadata load; other ids are
		/// dropped without notice.
		/// </summary>
		public void ReportAchievementProgress(Platforms platform, string id, Achieve achieve)
		{
			SocialPlatform p = this[platform];
			if (p == null || !p.IsLoggedIn) return;
            
			if (_achievementIds.Contains(id))
			{
				p.ReportAchievementProgress(id, achieve);
			}
		}
		
		public void ReportScore(Platforms platform, int score, string leaderboard)
		{
			SocialPlatform p = this[platform];
			if (p == null || !p.IsLoggedIn) return;
			
			p.ReportScore(score, leaderboard);
		}
		
	    public void ShowLeaderboardsUi(Platforms platform)
		{
			SocialPlatform p = this[platform];
			if (p == null || !p.IsLoggedIn) return;

			p.ShowLeaderboardsUi();
		}

		public void ShowAchievementsUi(Platforms platform)
		{
			SocialPlatform p = this[platform];
			if (p == null || !p.IsLoggedIn) return;

			p.ShowAchievementsUi();
		}
		
		public void ResetAllAchievements(Platforms platform)
		{
			SocialPlatform p = this[platform];
			if (p == null || !p.IsLoggedIn) return;

			p.ResetAllAchievements();
		}

		/// <summary>
		/// Runs the single-platform overload for each registered platform, which skips any that are
		/// not logged in.
		/// </summary>
		public void ResetAllAchievements()
		{
			foreach (Platforms platform in _platforms.Keys)
			{
				ResetAllAchievements (platform);
			}
		}

		void OnPlayerLoggedIn(SocialPlatform platform, string result)
		{
			// Any login callback ends a pending request, even one from a platform that is not
			// primary.
			_internalLogin = false;
			if (!IsPrimary(platform))
			{
				return;
			}
		    UnityEngine.Debug.Log("Primary log in");
			string playerId = platform.PlayerId;
            // A second callback for the same player stops here, so sync and reload do not run
            // twice.
            if (_lastPlayerId == playerId)
            {
                return;
            }

		    Platforms? platformType = GetPlatformType(platform);
            UnityEngine.Debug.Log("Primiry platform type = " + platformType);
            if (platformType != null)
            {
                OnLoginStateChanged(platformType.Value);
            }

			_lastPlayerId = playerId;
            
            // Stops an achievement sync coroutine still running from earlier data.
            StopAllCoroutines();

            if (ProfileManager.Instance.Profile != null)
            {
                ProfileManager.Instance.Profile.TrySetCurrentProfileAvatar(platform.AvaratUrl);
            }

            platform.LoadPlayerData();

            // ProfileManager.Token holds the id the profile syncs under. When it differs, it is
            // replaced and SyncManager re-logs in, and TokenChanged is set only if a non-empty
            // token existed before. When it matches, achievements and friends refresh here
            // instead.
            if (ProfileManager.Token != playerId)
            {
                if (!string.IsNullOrEmpty(ProfileManager.Token))
                {
                    SyncManager.Instance.TokenChanged = true;
                }

                ProfileManager.Token = playerId;
                SyncManager.Instance.Relogin();
            }
		    else
		    {
                UpdateAchievemts();
                UpdateFriends(platform);
            }

		    // Runs on both branches; its result replaces _achievementIds.
		    platform.LoadAchievmentsMetadata();
		}

		void OnPlayerFailedToLogin(SocialPlatform platform, string error)
		{
			if (IsPrimary(platform) && !string.IsNullOrEmpty(error))
			{
				
				Debug.Log (error);
				// Only a failure of a login requested through this class with an Unknown error
				// message turns ForcePrimaryLogin off.
				if (_internalLogin && error.Contains("Unknown error"))
				{
					ForcePrimaryLogin = false;
				}
			}
			_internalLogin = false;
			// Clearing the id lets the next successful login be handled in full, even for the same
			// player.
			_lastPlayerId = null;
			
			StopAllCoroutines();
			platform.ResetPlayerData();
						
			Logger.LogWarning("OnPlayerFailedToAuthenticate error: " + error);
		}

		/// <summary>
		/// Unlike login, this does not check IsPrimary: any platform's logout clears the primary id
		/// and raises LoginStateChanged.
		/// </summary>
		void OnPlayerLoggedOut(SocialPlatform platform)
		{
			Logger.LogInfo("OnPlayerLoggedOut");
			
			StopAllCoroutines();
		    platform.ResetPlayerData();

			_lastPlayerId = null;

            Platforms? platformType = GetPlatformType(platform);
            if (platformType != null)
            {
                OnLoginStateChanged(platformType.Value);
            }
		}

		void OnAchievementsLoaded(SocialPlatform platform, List<SocialAchievment> achievements)
		{
			// Stops a running sync first, so at most one StartSyncAchievements coroutine runs.
			StopAllCoroutines();
			if (achievements != null && achievements.Count > 0)
			{
				Dictionary<string, SocialAchievment> values = new Dictionary<string, SocialAchievment>();
				// Duplicate ids keep the first entry: the list a, b, a gives the map a and b
				// holding the first a.
				foreach (SocialAchievment achievement in achievements)
				{
					if (!values.ContainsKey(achievement.Id))
					{
						values.Add(achievement.Id, achievement);
					}
				}

				Logger.LogInfo("Successfully loaded " + achievements.Count + " achievements ");

				StartCoroutine(StartSyncAchievements(values));
			}
			else
			{
				Logger.LogInfo("No completed achievements was loaded ");
			}
		}

		void OnProfilePhotoLoaded(SocialPlatform platform, string path)
		{
			if (IsPrimary(platform))
			{
                ResourceManager.Instance.GCProfilePhotoLoaded(path);
            }
		}

		void OnAchievementMetadataLoaded(SocialPlatform platform, List<SocialAchievment> achievements)
		{
			// Replaces the id list wholesale; an empty result leaves ReportAchievementProgress
			// forwarding nothing.
			_achievementIds = achievements.Select (a => a.Id).ToArray();
		}

		void OnRetrieveAchievementMetadataFailed(SocialPlatform platform, string error)
		{
			Logger.LogInfo(string.Format("{0}: retrieveAchievementMetadataFailed error: {1}", platform.GetType(), error));
		}

		void OnLoadAchievementsFailed(SocialPlatform platform, string error)
		{
			Logger.LogInfo(string.Format("{0}: loadAchievementsFailed error: {1}", platform.GetType(), error));
		}
		
		void OnReportAchievementFinished(SocialPlatform platform, string result)
		{
			Logger.LogInfo(string.Format("{0}: reportAchievementFinished id: {1}", platform.GetType(), result));
		}
		
		void OnReportAchievementFailed(SocialPlatform platform, string error)
		{
			Logger.LogWarning(string.Format("{0}: reportAchievementFailed error: {1}", platform.GetType(), error));
		}
		
		void OnReportScoreFinished(SocialPlatform platform, string result)
		{
			Logger.LogInfo(string.Format("{0}: reportScoreFinished category: {1}", platform.GetType(), result));
		}
		
		void OnReportScoreFailed(SocialPlatform platform, string error)
		{
			Logger.LogWarning(string.Format("{0}: reportScoreFailed error: {1}", platform.GetType(), error));
		}
		
		void OnLoadPlayerDataFailed(SocialPlatform platform, string error)
		{
			Logger.LogWarning(string.Format("{0}: loadPlayerDataFailed error: {1}", platform.GetType(), error));
		}
		
		void OnProfilePhotoFailed(SocialPlatform platform, string error)
		{
			Logger.LogWarning(string.Format("{0}: profilePhotoFailed error: {1}", platform.GetType(), error));
		}
		
		void OnResetAchievementsFinished(SocialPlatform platform)
		{
			Logger.LogInfo(string.Format("{0}: resetAchievementsFinished:", platform.GetType()));
		}
		
		void OnResetAchievementsFailed(SocialPlatform platform, string error)
		{
			Logger.LogWarning(string.Format("{0}: resetAchievementsFailed error: {1}", platform.GetType(), error));
		}

		/// <summary>
		/// For each profile achievement whose key, with spaces turned to underscores, matches a
		/// loaded one, it reports to every platform when completion differs or the platform's
		/// progress is lower.
		/// </summary>
		IEnumerator StartSyncAchievements (Dictionary<string, SocialAchievment> achievments)
		{
			foreach (var achieve in ProfileManager.Instance.Profile.Achieves.Values)
			{
				SocialAchievment achievemet;
				if (achievments.TryGetValue(achieve.Key.SpacesToUnderscores(), out achievemet))
				{
					// Percent progress: 3 done of a targetCount of 4 gives 3*100/4 = 75, and a
					// completed achievement counts as 100.
					var progress = !achieve.Completed ? achieve.Progress * 100 / achieve.Params.AchieveSL.targetCount : 100;
					if (achievemet.Completed != achieve.Completed || achievemet.Progress < progress)
					{
						foreach (SocialPlatform pl in _platforms.Values)
						{
							pl.ReportAchievementProgress(achievemet.Id, achieve);
						}
						// Waits only after a report, so achievements that match do not slow the
						// loop.
						yield return new WaitForSeconds(0.1f);
					}
				}
			}
		} 

		/// <summary>
		/// Needs ProfileManager.Instance.Profile already set; each call adds the handlers again, so
		/// a second call makes every change report twice.
		/// </summary>
		public void BindToProfile()
		{
			foreach (Achieve achieve in ProfileManager.Instance.Profile.Achieves.Values)
			{
				achieve.PropertiesChanged += Achieve_PropertiesChanged;
			}
			foreach (var level in ProfileManager.Instance.Profile.StoryLevels.Values) 
			{
				level.PropertiesChanged += Level_PropertiesChanged;
			}
		}

		void Level_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
		{
			if (e.Contains("Score"))
			{
				var level = sender as LevelStatistic;
				// Leaderboard key is the lower-cased level key plus N for Normal mode or H for any
				// other; level key Forest1 in Normal gives forest1N.
				var leadboardKey = level.LevelKey.ToLower() + (level.Mode == core.GameModes.Normal ? "N" : "H");
                // Sent to every registered platform with no logged-in check here.
                foreach (SocialPlatform pl in _platforms.Values)
				{
					pl.ReportScore(level.Score, leadboardKey);
				}
			}
		}

		void Achieve_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
		{
			Achieve achieve = sender as Achieve;
			// If the change names both Completed and Progress, only this branch runs, and it
			// unlocks only when the achievement is now completed.
			if (e.Contains("Completed"))
			{
				if (achieve.Completed)
				{
					foreach (SocialPlatform pl in _platforms.Values)
					{
						// Uses the raw Key, not the underscore form matched in
						// StartSyncAchievements.
						pl.UnlockAchievment(achieve.Key);
					}
				}
			}
			else if (e.Contains("Progress"))
			{
				foreach (SocialPlatform pl in _platforms.Values)
				{
					pl.ReportAchievementProgress(achieve.Key, achieve);
				}
			}
		}

		/// <summary>
		/// Refreshes friends on every platform, then reloads achievements, whose arrival starts the
		/// sync coroutine.
		/// </summary>
		public void Sync()
		{
			foreach (SocialPlatform platform in _platforms.Values)
			{
				UpdateFriends(platform);
			}
			UpdateAchievemts();

		}

		private void UpdateAchievemts()
		{
			// Stops any running sync before each platform is asked to reload achievements.
			StopAllCoroutines();

			foreach (SocialPlatform platform in _platforms.Values)
			{
				platform.UpadateAchievments();
			}
		}

		private void UpdateFriends(SocialPlatform platform)
		{
			platform.UpadateFriends();
		}

		public void ClearFriends()
		{
		}

		/// <summary>
		/// Returns the id stored on the last handled primary login, not a live platform value: null
		/// before any login and after logout or failure.
		/// </summary>
		public string GetPrimiryPlayerId()
		{
			return _lastPlayerId;
		}

		public string GetPrimiryAvatarUrl()
		{
		    return GetAvatarUrl(_primaryPlatform);
		}

		/// <summary>
		/// Stores the current id under PrimarySocialPlayerId, which PrimiryPlayerIdChanged compares
		/// against.
		/// </summary>
		public void SavePrimiryPlayerId ()
		{
			PlayerPrefs.SetString("PrimarySocialPlayerId", _lastPlayerId);
		}

		public bool PrimiryPlayerIdChanged ()
		{
			return _lastPlayerId != PlayerPrefs.GetString("PrimarySocialPlayerId");
		}

		/// <summary>
		/// Walks the priority list and keeps the last non-empty platform name, falling back to the
		/// profile name when none has one.
		/// </summary>
		public string GetSocialName()
		{
			string socialName = null;
			foreach (Platforms platform in this._platformPriority)
			{
				SocialPlatform social = this[platform];
				if (social == null) continue;

				if (!string.IsNullOrEmpty(social.LocalPlayerName))
				{
					socialName = social.LocalPlayerName;
				}
			}
			return string.IsNullOrEmpty(socialName) ?  ProfileManager.Instance.Profile.Name : socialName;
		}

        /// <summary>
        /// Returns an empty array, not null, when the primary platform is missing or logged out.
        /// </summary>
        public GCServerPlayer[] GetFriends()
        {
            var p = this[_primaryPlatform];
            if (p == null || !p.IsLoggedIn)
            {
                return new GCServerPlayer[0];
            }
            return p.GetGCServerPlayerFreinds();
        }
		
	}
}
