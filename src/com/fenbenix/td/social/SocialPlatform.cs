/*
 * Abstract base for social platform adapters. Subclasses implement login, achievements, scores and
 * friends, and they report outcomes by calling the protected On* methods, which raise the matching
 * public events with the platform as sender. The base keeps the local player name: the getter
 * falls back to the profile name, and every change is written into the current profile through
 * ProfileManager. ResetPlayerData clears the name and the default player id.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.model;
using UnityEngine;

namespace com.fenbenix.td.social
{
	public abstract class SocialPlatform
	{
		private string _localPlayerName;

		/// <summary>
		/// Backing value for the default PlayerId; ResetPlayerData clears it.
		/// </summary>
		protected string PId;

		#region events
		/// <summary>
		/// Every event passes the raising platform as its first argument, so one listener can serve
		/// several platforms.
		/// </summary>
		public event Action<SocialPlatform, string> PlayerLoggedIn;
		public event Action<SocialPlatform, string> PlayerFailedToLogin;
		public event Action<SocialPlatform, List<GCPlayer>> PlayerDataLoaded;
		public event Action<SocialPlatform> PlayerLoggedOut;
		public event Action<SocialPlatform, List<SocialAchievment>> AchievementsLoaded;
		public event Action<SocialPlatform, string> ProfilePhotoLoaded;
		public event Action<SocialPlatform, List<SocialAchievment>> AchievementMetadataLoaded;
		public event Action<SocialPlatform, string> RetrieveAchievementMetadataFailed;
		public event Action<SocialPlatform, string> LoadAchievementsFailed;
		public event Action<SocialPlatform, string> ReportAchievementFinished;
		public event Action<SocialPlatform, string> ReportAchievementFailed;
		public event Action<SocialPlatform, string> ReportScoreFinished;
		public event Action<SocialPlatform, string> ReportScoreFailed;
		public event Action<SocialPlatform, string> LoadPlayerDataFailed;
		public event Action<SocialPlatform, string> ProfilePhotoFailed;
		public event Action<SocialPlatform> ResetAchievementsFinished;
		public event Action<SocialPlatform, string> ResetAchievementsFailed;
		#endregion

		#region abstract methods
		public abstract string AvaratUrl { get; }

		public abstract void Init(GameObject go);

		public abstract void LogIn();
		public abstract void NonSilentLogIn();
		public abstract void LogOut();
		public abstract void LoadPlayerData();
		public abstract void UpadateAchievments();
		public abstract void UpadateFriends();

		/// <summary>
		/// Loads the achievments metadata.
		/// </summary>
		public abstract void LoadAchievmentsMetadata();
		public abstract void ReportAchievementProgress(string id, Achieve achieve);
		public abstract void UnlockAchievment(string id);
		public abstract void ReportScore(int score, string levelName);
		public abstract void ShowLeaderboardsUi();
		public abstract void ShowAchievementsUi();
		public abstract void ResetAllAchievements();
		public abstract void ClearFriends();
		public abstract GCServerPlayer[] GetGCServerPlayerFreinds();
		public abstract void StartLoadPlayers(string[] playersId, bool loadProfileImages);
		#endregion

		#region Event invokes

		/// <summary>
		/// Each invoker copies the delegate to a local first, so an unsubscribe between the null
		/// check and the call cannot leave a null delegate to invoke.
		/// </summary>
		protected virtual void OnPlayerLoggedIn(string obj)
		{
			var handler = PlayerLoggedIn;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnPlayerFailedToLogin(string obj)
		{
			var handler = PlayerFailedToLogin;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnPlayerDataLoaded(List<GCPlayer> obj)
		{
			var handler = PlayerDataLoaded;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnPlayerLoggedOut()
		{
			var handler = PlayerLoggedOut;
			if (handler != null)
			{
				handler(this);
			}
		}

		protected virtual void OnAchievementsLoaded(List<SocialAchievment> obj)
		{
			var handler = AchievementsLoaded;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnProfilePhotoLoaded(string obj)
		{
			var handler = ProfilePhotoLoaded;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnAchievementMetadataLoaded(List<SocialAchievment> obj)
		{
			var handler = AchievementMetadataLoaded;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnRetrieveAchievementMetadataFailed(string obj)
		{
			var handler = RetrieveAchievementMetadataFailed;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnLoadAchievementsFailed(string obj)
		{
			var handler = LoadAchievementsFailed;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnReportAchievementFinished(string obj)
		{
			var handler = ReportAchievementFinished;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnReportAchievementFailed(string obj)
		{
			var handler = ReportAchievementFailed;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnReportScoreFinished(string obj)
		{
			var handler = ReportScoreFinished;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnReportScoreFailed(string obj)
		{
			var handler = ReportScoreFailed;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnLoadPlayerDataFailed(string obj)
		{
			var handler = LoadPlayerDataFailed;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnProfilePhotoFailed(string obj)
		{
			var handler = ProfilePhotoFailed;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		protected virtual void OnResetAchievementsFinished()
		{
			var handler = ResetAchievementsFinished;
			if (handler != null)
			{
				handler(this);
			}
		}

		protected virtual void OnResetAchievementsFailed(string obj)
		{
			var handler = ResetAchievementsFailed;
			if (handler != null)
			{
				handler(this, obj);
			}
		}

		#endregion

		/// <summary>
		/// Gets a value indicating whether this instance is logged in.
		/// </summary>
		/// <value><c>true</c> if this instance is logged in; otherwise, <c>false</c>.</value>
		public virtual bool IsLoggedIn { get { return false; } }

		public string LocalPlayerName
		{
			get 
			{ 
                // Falls back to the profile name when nothing is set or the name was reset to
                // null; this needs ProfileManager.Instance and its Profile to be non-null.
                return _localPlayerName ?? ProfileManager.Instance.Profile.Name;
			}
			set
			{
				// Profile writes happen only on a change. Null or empty stores the localized
				// default name in the profile, while the field itself keeps the given value.
				if (_localPlayerName != value)
				{
					_localPlayerName = value;
					ProfileManager.Instance.Profile.TrySetCurrentProfileGCName(string.IsNullOrEmpty(_localPlayerName) ?  Localization.instance.Get("#DEFAULT_PLAYER_NAME") : _localPlayerName);
				}
			}
	
		}

		/// <summary>
		/// Gets the player identifier.
		/// </summary>
		/// <value>The player identifier.</value>
		public virtual string PlayerId { get { return PId; } }

		/// <summary>
		/// Setting the name to null writes the default name to the profile only if a name was set
		/// before; if it was already null, nothing is written.
		/// </summary>
		public void ResetPlayerData()
		{
			LocalPlayerName = null;
			PId = null;
		}

	}
}
