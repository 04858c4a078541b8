/*
 * Wraps the Supersonic ad agent for rewarded videos and the offerwall, and caps rewarded videos at
 * a daily count kept in PlayerPrefs. Init starts the agent, puts a SupersonicEvents component on a
 * new GameObject and subscribes the private handlers to its static events; Shutdown removes the
 * same handlers. ShowRewardedVideo checks reachability and availability, stores the caller's
 * callback, shows a wait box, mutes audio and starts a timeout coroutine. The closed and rewarded
 * events then close the wait box, restore audio, raise today's count and call the callback with
 * true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using UnityEngine;
using Logger = com.fenbenix.td.utils.Logger;

namespace PWD
{
  public class SupersonicManager
  {
    /// <summary>
    /// Daily cap. RewardedVideoCount is this minus the stored count, clamped at zero: with 58
    /// watched it reports 2, and with 61 it reports 0.
    /// </summary>
    private const int MAX_VIDEO_PER_DAY = 60;
    /// <summary>
    /// Seconds WaitTimeOut waits before it closes a wait box that is still showing when no close
    /// event has set _videoRewardClosed.
    /// </summary>
    private const int VIDEO_TIME_OUT_SECONDS = 30;
    /// <summary>
    /// The count key holds the number of videos rewarded on the date stored under the day key,
    /// which is the local date as yyyy-MM-dd.
    /// </summary>
    private const string WATCHED_VIDEO_COUNT_KEY = "WatchedRewardedVideos";
    private const string WATCHED_VIDEO_DAY_KEY = "WatchedRewardedVideosDay";

    public const string DEFAULT_REWARDED_VIDEO = "DefaultRewardedVideo";

    private GameObject _eventsGo;

    /// <summary>
    /// Init success events set these and init fail events clear them; TryReinit re-inits only the
    /// parts still false.
    /// </summary>
    private bool _offerwallInited;
    private bool _videoRewardsInited;

    /// <summary>
    /// Set only at the end of Init or TryReinit when no exception was thrown. Until then the
    /// properties report no video, a reached limit, and OnAppPaused does nothing.
    /// </summary>
    private bool _inited;
    /// <summary>
    /// Cleared when a video is shown and set by the ad closed event; WaitTimeOut reads it to tell
    /// whether the ad closed in time.
    /// </summary>
    private bool _videoRewardClosed;

    /// <summary>
    /// Callback of the current show. The rewarded event calls it with true and then drops it.
    /// </summary>
    private Action<bool> _videoRewardCallback;
    private bool _needApplyVideoRewardLoot;

    /// <summary>
    /// Asks the agent only; unlike RewardedVideoAvailability it ignores the daily cap and the shop
    /// state.
    /// </summary>
    public bool CanHasRewardedVideo
    {
      get
      {
        if (!_inited)
          return false;
        UpdateCount();
        return Supersonic.Agent.isRewardedVideoAvailable();
      }
    }

    public int RewardedVideoCount
    {
      get
      {
        if (!_inited) // Dirty Hack
          return 0;
        // UpdateCount runs first so that on a new day the read sees zero rather than yesterday's
        // total.
        UpdateCount();
        var watched = GetWatchedVideoCount();
        return Mathf.Max(0, MAX_VIDEO_PER_DAY - watched);
      }
    }

    public bool IsLimitReached
    {
      get
      {
        if (!_inited) // Dirty Hack
          return true;
        // True once the stored count reaches 60.
        return MAX_VIDEO_PER_DAY <= GetWatchedVideoCount();
      }
    }

    public bool RewardedVideoVisability
    {
      get
      {
        // True only when the player profile reports the shop as opened.
        return ProfileManager.Instance.Profile.ShopOpened();
      }
    }

    public bool RewardedVideoAvailability
    {
      get
      {
        if (!_inited)
          return false;
        UpdateCount();
        // All three must hold: the agent has a video, today's count is under 60, and the shop is
        // open.
        return Supersonic.Agent.isRewardedVideoAvailable()
          && MAX_VIDEO_PER_DAY > GetWatchedVideoCount() && RewardedVideoVisability;
      }
    }

    public bool OfferwallAvailability
    {
      // Always false, so the offerwall reports unavailable whatever the agent's state.
      get { return false; }
    }

    public bool Inited
    {
      get { return _inited; }
    }

    private static string ApiKey
    {
      get
      {
        return "YOUR_SUPERSONIC_APP_KEY";
      }
    }

    public void Init()
    {
      // Resets a stale daily count before the SDK starts, even if the start then throws.
      UpdateCount();

      try
      {
        // An exception anywhere from here to AddComponent logs and returns before any handler is
        // subscribed, leaving _inited false, so TryReinit will run Init again.
        Supersonic.Agent.start();

        // The same keychain UUID is the user id for both the rewarded video and the offerwall
        // inits.
        var uid = KeychainUUID.GetUUID();
        SupersonicConfig.Instance.setClientSideCallbacks(true);
        Supersonic.Agent.initRewardedVideo(ApiKey, uid);
        Supersonic.Agent.initOfferwall(ApiKey, uid);

        _eventsGo = new GameObject("SupersonicEvents");
        _eventsGo.AddComponent<SupersonicEvents>();
      }
      catch (Exception e)
      {
        Logger.LogError("[SUPERSONIC] " + e.Message);
        return;
      }


      // Each successful Init adds one subscription per handler, and Shutdown removes one of each.
      SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
      SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
      SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
      SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
      SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
      SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
      SupersonicEvents.onVideoStartEvent += VideoStartEvent;
      SupersonicEvents.onVideoEndEvent += VideoEndEvent;

      SupersonicEvents.onOfferwallInitSuccessEvent += OfferwallInitSuccessEvent;
      SupersonicEvents.onOfferwallInitFailEvent += OfferwallInitFailEvent;
      SupersonicEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
      SupersonicEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
      SupersonicEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
      SupersonicEvents.onOfferwallShowFailEvent += OfferwallShowFailEvent;
      SupersonicEvents.onGetOfferwallCreditsFailEvent += GetOfferwallCreditsFailEvent;
      _inited = true;
    }

    /// <summary>
    /// Re-inits only the parts whose init-success event has not fired. It creates no events object
    /// and subscribes no handlers; those come only from Init, which it runs if Init has not completed.
    /// </summary>
    public void TryReinit()
    {
      if (!_inited)
      {
        Init();
        return;
      }
      UpdateCount();
      var uid = KeychainUUID.GetUUID();
      try
      {
        if (!_videoRewardsInited)
        {
          Supersonic.Agent.initRewardedVideo(ApiKey, uid);
        }
        if (!_offerwallInited)
        {
          Supersonic.Agent.initOfferwall(ApiKey, uid);
        }
      }
      catch (Exception e)
      {
        Logger.LogError("[SUPERSONIC]" + e.Message);
        return;
      }
      _inited = true;
    }

    /// <summary>
    /// Only unsubscribes; it leaves _inited, the events GameObject and the agent as they are.
    /// </summary>
    public void Shutdown()
    {
      SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
      SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
      SupersonicEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
      SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
      SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
      SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
      SupersonicEvents.onVideoStartEvent -= VideoStartEvent;
      SupersonicEvents.onVideoEndEvent -= VideoEndEvent;

      SupersonicEvents.onOfferwallInitSuccessEvent -= OfferwallInitSuccessEvent;
      SupersonicEvents.onOfferwallInitFailEvent -= OfferwallInitFailEvent;
      SupersonicEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;
      SupersonicEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
      SupersonicEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
      SupersonicEvents.onOfferwallShowFailEvent -= OfferwallShowFailEvent;
      SupersonicEvents.onGetOfferwallCreditsFailEvent -= GetOfferwallCreditsFailEvent;
    }

    /// <summary>
    /// In the editor the callback gets true at once, with no ad and no change to the count.
    /// Offline, it shows the connection error and the callback gets false. An unavailable video
    /// logs an error and the callback gets false. The daily cap is not checked here; callers use
    /// RewardedVideoAvailability for that.
    /// </summary>
    public void ShowRewardedVideo(string name, bool needApplyLoot, string context, Action<bool> callback = null)
    {
      if (Application.isEditor)
      {
        if (callback != null)
          callback(true);
        return;
      }

      if (Application.internetReachability == NetworkReachability.NotReachable)
      {
        MessageBoxManager.Instance.ShowConnectionError();
        if (callback != null)
          callback(false);
        return;
      }

      if (!Supersonic.Agent.isRewardedVideoAvailable())
      {
        Logger.LogError("[SUPERSONIC] Rewarded video isn't available!");
        if (callback != null)
          callback(false);
        return;
      }
      // The callback and flags are stored before the show call so the agent's events find them
      // when they fire.
      _needApplyVideoRewardLoot = needApplyLoot;
      _videoRewardCallback = callback;
      MessageBoxManager.Instance.ShowWait();
      _videoRewardClosed = false;
      // The coroutine runs on MonetizationManager because this class is not a MonoBehaviour and
      // cannot start one itself.
      MonetizationManager.Instance.StartCoroutine(WaitTimeOut());
      Supersonic.Agent.showRewardedVideo(name);
      MuteSound();
    }

    private void MuteSound()
    {
      if(AudioManager.Instance != null)
      {
        AudioManager.Instance.MusicMute = true;
        AudioManager.Instance.SoundMute = true;
      }
    }
    private void UnMuteSound()
    {
      if (AudioManager.Instance != null)
      {
        AudioManager.Instance.MusicMute = false;
        AudioManager.Instance.SoundMute = false;
      }
    }
    private void RewardedVideoInitSuccessEvent()
    {
      _videoRewardsInited = true;
      com.fenbenix.td.utils.Logger.LogInfo(
      "[SUPERSONIC] Supersonic RewardedVideoInitSuccessEvent");
    }

    private void RewardedVideoInitFailEvent(SupersonicError error)
    {
      _videoRewardsInited = false;
      Logger.LogError(
      String.Format("[SUPERSONIC] Supersonic Video Reward Error: [{0}]: {1}",
        error.getErrorCode(), error.getDescription()));
    }

    private void RewardedVideoAdOpenedEvent()
    {
      Logger.LogInfo(
              "[SUPERSONIC] Supersonic RewardedVideoAdOpenedEvent");
    }

    /// <summary>
    /// Setting the flag makes the timeout from the show skip its close. The second WaitTimeOut
    /// started here finds the flag set as long as no new show clears it within 30 seconds.
    /// </summary>
    private void RewardedVideoAdClosedEvent()
    {
      Logger.LogInfo(
      "[SUPERSONIC] Supersonic RewardedVideoAdClosedEvent");
      _videoRewardClosed = true;
      MonetizationManager.Instance.StartCoroutine(WaitTimeOut());
      if (MessageBoxManager.Instance.WaitShowing)
        MessageBoxManager.Instance.CloseWait();
      UnMuteSound();
    }

    private void VideoAvailabilityChangedEvent(bool available)
    {
      Logger.LogInfo(
          string.Format(
              "[SUPERSONIC] Supersonic VideoAvailabilityChangedEvent: available={0}",
              available));

    }

    private void VideoStartEvent()
    {
      Logger.LogInfo(
                    "[SUPERSONIC] Supersonic VideoStartEvent");
    }

    private void VideoEndEvent()
    {
      Logger.LogInfo(
      "[SUPERSONIC] Supersonic VideoEndEvent");
    }

    /// <summary>
    /// Placement name and reward amount are only logged. The callback is cleared after its call, so
    /// a repeated rewarded event raises the count again but does not call it twice.
    /// </summary>
    private void RewardedVideoAdRewardedEvent(
        SupersonicPlacement placement)
    {
      var name = placement.getPlacementName();
      var count = placement.getRewardAmount();
      Logger.LogInfo(
          string.Format(
              "[SUPERSONIC] Supersonic RewardedVideoAdRewardedEvent: name={0}, count={1}",
              name, count));
      VideoEnded();
      if (_videoRewardCallback != null)
      {
        _videoRewardCallback(true);
        _videoRewardCallback = null;
      }
    }

    /// <summary>
    /// No callback is involved here; the wait box and muted audio stay until the closed or
    /// show-fail event.
    /// </summary>
    public void ShowOfferwall()
    {
      if (Application.internetReachability == NetworkReachability.NotReachable)
      {
        MessageBoxManager.Instance.ShowConnectionError();
        return;
      }

      if (!Supersonic.Agent.isOfferwallAvailable())
      {
        Logger.LogError("[SUPERSONIC] Offerwall isn't available!");
        return;
      }
      MuteSound();
      MessageBoxManager.Instance.ShowWait();
      Supersonic.Agent.showOfferwall();
    }

    private void OfferwallInitSuccessEvent()
    {
      _offerwallInited = true;
    }

    private void OfferwallInitFailEvent(SupersonicError error)
    {
      _offerwallInited = false;
      Logger.LogError(
          String.Format("[SUPERSONIC] Supersonic Offerwall Error: [{0}]: {1}",
              error.getErrorCode(),
              error.getDescription()));
    }

    private void OfferwallOpenedEvent()
    {
    }

    private void OfferwallShowFailEvent(SupersonicError error)
    {
      Logger.LogError(
          String.Format("[SUPERSONIC] Offerwall show fail: {0} : {1}",
              error.getErrorCode(), error.getDescription()));
      // Closes the wait box and restores audio that ShowOfferwall set, since no closed event may
      // follow a failed show.
      MessageBoxManager.Instance.CloseWait();
      UnMuteSound();
    }

    private void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
    {
      int amount = 0;
      bool parsed = Int32.TryParse(dict["credits"].ToString(), out amount);
      if (parsed && amount > 0)
      {
      }
    }

    private void GetOfferwallCreditsFailEvent(SupersonicError error)
    {
      Logger.LogError(
          String.Format("[SUPERSONIC] Get offerwall credits fail: {0} : {1}",
              error.getErrorCode(), error.getDescription()));
    }

    private void OfferwallClosedEvent()
    {
      UnMuteSound();
      MessageBoxManager.Instance.CloseWait();
    }

    /// <summary>
    /// Runs UpdateCount first so the first reward of a day stores 1 rather than yesterday's total
    /// plus one. For example, with 5 stored yesterday, the first reward today stores 1.
    /// </summary>
    private void VideoEnded()
    {
      UpdateCount();
      PlayerPrefs.SetInt(WATCHED_VIDEO_COUNT_KEY, GetWatchedVideoCount() + 1);
    }

    // The count is per day: the first look on a new day starts it again.
    private void UpdateCount()
    {
      // Uses the local device date, so day boundaries follow the device clock and time zone.
      string today = DateTime.Now.ToString("yyyy-MM-dd");
      if (PlayerPrefs.GetString(WATCHED_VIDEO_DAY_KEY, string.Empty) != today)
      {
        PlayerPrefs.SetString(WATCHED_VIDEO_DAY_KEY, today);
        PlayerPrefs.SetInt(WATCHED_VIDEO_COUNT_KEY, 0);
      }
    }

    private int GetWatchedVideoCount()
    {
      return PlayerPrefs.GetInt(WATCHED_VIDEO_COUNT_KEY, 0);
    }

    /// <summary>
    /// Forwards application pause and resume to the agent, but only after init has succeeded.
    /// </summary>
    public void OnAppPaused(bool pause)
    {
      if (!_inited)
      {
        return;
      }
      if (pause)
      {
        Supersonic.Agent.onPause();
      }
      else
      {
        Supersonic.Agent.onResume();
      }
    }

    /// <summary>
    /// After 30 seconds, if no close event has set the flag, logs a warning and closes the wait box
    /// if it is still up. It does not call or clear the pending callback, and it does not restore
    /// audio.
    /// </summary>
    private IEnumerator WaitTimeOut()
    {
      yield return new WaitForSeconds(VIDEO_TIME_OUT_SECONDS);
      if (!_videoRewardClosed)
      {
        Logger.LogWarning("[SUPERSONIC] Supersonic TimeOut");
        if (MessageBoxManager.Instance.WaitShowing)
          MessageBoxManager.Instance.CloseWait();
      }
    }
  }
}
