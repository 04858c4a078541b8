using System;
using System.Collections.Generic;
using UnityEngine;

public class SPGameCenter : com.fenbenix.td.social.SocialPlatform {
  public static string LEADERBOARD_PREFIX = "com.fenbenix.pwdefenders";

  /// <summary>
  /// The getter always yields null, so callers get no friend map from this class.
  /// </summary>
  public Dictionary<string, System.Object> Friends { get { return null; } }

  public override void Init(GameObject go)
  {
  }

  public override void LogIn()
  {
  }
  public override void NonSilentLogIn()
  {
    // Delegates to LogIn, so non-silent and silent login behave identically here.
    LogIn();
  }

  public override void LogOut()
  {
  }

  public override void LoadPlayerData()
  {

  }

  public override string AvaratUrl
  {
    get
    {
      return !IsLoggedIn ? string.Empty : "gc://" + PlayerId;
    }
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

  public override void ReportAchievementProgress( string id, com.fenbenix.td.model.Achieve achieve )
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
    // Because Friends always returns null, this guard skips Clear and the call ends without
    // effect.
    if (Friends != null)
      Friends.Clear();
  }

  public override com.fenbenix.td.gamecenter.GCServerPlayer[] GetGCServerPlayerFreinds()
  {
    // Callers receive null rather than an empty array and must check for it.
    return null;
  }

  public override void StartLoadPlayers( string[] playersId, bool loadProfileImages )
  {
  }

  void OnLocalPlayerLoggedIn()
  {
    // Reports the login to the inherited OnPlayerLoggedIn with a fixed message.
    OnPlayerLoggedIn("Logged in");
  }
}
