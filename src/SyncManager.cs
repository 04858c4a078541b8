/*
 * Keeps the client's login state with the game server by polling it from Update. While not logged
 * in it sends an offline login, otherwise a ping, and polling pauses until that transaction's Done
 * callback resets the timer. A login result that reports an unsync or a list of profiles leads
 * through chains of dialogs: progress choice, profile choice and confirmations. Their callbacks
 * either reload the game through ErrorManager, or clear UsyncConflict and sync the social
 * platforms. Ping results refresh a cache of named server events, which goes to
 * ProfileManager.UpdateBuffs when anything changed, and report finished purchases through
 * PurchasesFinished.
 */
using UnityEngine;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.utils;
using com.fenbenix.td.logic;
using com.fenbenix.td.social;

public class SyncManager : BaseMediator
{
    public static SyncManager Instance { get; private set; }

    /// <summary>
    /// Empty after a successful login or ping; otherwise a localized message describing the last
    /// connection or server error.
    /// </summary>
    public static string ServerStatus;

    /// <summary>
    /// While false, every successful ping re-sends the Facebook friend list if the user is logged
    /// in to Facebook.
    /// </summary>
    public static bool SendFacebookFriends;

	/// <summary>
	/// Static, so once the shop resource has loaded, later logins in this run skip loading it
	/// again.
	/// </summary>
	public static bool ExternalResourcesLoaded;

	/// <summary>
	/// Copied into IsLogin by Start, so the first poll can ping instead of logging in.
	/// </summary>
	public static bool StartIsLogin;

    /// <summary>
    /// Raised with only the purchases whose status is completed or failed, and only when there is
    /// at least one.
    /// </summary>
    public event Action<PurchaseStatus[]> PurchasesFinished;

    /// <summary>
    /// Seconds that must pass since the last transaction before Update starts another login or
    /// ping.
    /// </summary>
    private float period = 60f;

    public bool sendStatistic;

    public bool UsyncConflict { get; set; }
    public bool TokenChanged { get; set; }

    private float _lastTransactionTime;

    /// <summary>
    /// True while a login or ping is in flight, so Update does not start a second one. The Done
    /// handlers set it back to false.
    /// </summary>
    private bool _paused;

    /// <summary>
    /// Guards against opening a second progress or profile choice dialog while one is already on
    /// screen.
    /// </summary>
    private bool _messageBoxShown;

    /// <summary>
    /// Last login result, kept because the dialog callbacks later read its Exp, ProgressLevel and
    /// Profiles.
    /// </summary>
    private LoginReturn _loginReturn;


    /// <summary>
    /// Cache of server events by name, filled by UpdateEvents from ping results or by
    /// MockServerEvent.
    /// </summary>
    private Dictionary<string, ServerEventStatus> _serverEvents = new Dictionary<string, ServerEventStatus>();


    public override void Awake()
    {
        base.Awake();
        Instance = this;
        // Unity does not call Update on a disabled component, so no polling happens until enabled
        // is set to true.
        enabled = false;
        // Counting from now means the first poll fires one period after Awake.
        _lastTransactionTime = Time.realtimeSinceStartup;
        
    }

    #region server events

    /// <summary>
    /// Returns the cached event, or null when the name is unknown. An enabled event whose end time
    /// has passed is switched to disabled in the cache itself, so it stays disabled until a later
    /// UpdateEvents sets it again.
    /// </summary>
    public ServerEventStatus GetCurrentServerEvent(string eventName)
    {
        if (_serverEvents.Count == 0)
        {
            return null;
        }

        ServerEventStatus result;
        if (_serverEvents.TryGetValue(eventName, out result))
        {
            if (result.enabled)
            {
                var endTime = DateTimeExtensions.FromUnixTimeMiliseonds(result.endTime);
                // endTime holds Unix milliseconds, so it is compared against UTC.
                if (endTime < DateTime.UtcNow)
                {
                    result.enabled = false;
                }
            }
            return result;
        }

        return null;
    }

    public bool IsServerEventActive(string eventName)
    {
        var eventStatus = GetCurrentServerEvent(eventName);
        return eventStatus != null && eventStatus.enabled;
    }

    /// <summary>
    /// Unlike GetCurrentServerEvent, this reports the id of any cached event regardless of whether
    /// it is enabled or expired.
    /// </summary>
    public bool TryGetServerEvent(string eventName, out int id)
    {
        id = 0;

        if (_serverEvents.Count == 0)
        {
            return false;
        }

        ServerEventStatus result;
        if (_serverEvents.TryGetValue(eventName, out result))
        {
            id = result.id;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates or overwrites a local event: enabled, ending one day from now, with a random id in
    /// [0, 100000), priced at 5 gold and with no card item. It does not call UpdateBuffs.
    /// </summary>
    public void MockServerEvent(string eventName)
    {
        ServerEventStatus eventStatus;
        if (!_serverEvents.TryGetValue(eventName, out eventStatus))
        {
            eventStatus = new ServerEventStatus();
            _serverEvents.Add(eventName, eventStatus);
        }

        eventStatus.name = eventName;
        eventStatus.id = UnityEngine.Random.Range(0, 100000);
        eventStatus.enabled = true;
        eventStatus.endTime = DateTime.UtcNow.AddDays(1f).ToUnixTimeMiliseonds();
        eventStatus.currency = Currency.Gold;
        eventStatus.price = 5;
        eventStatus.item = Cards.None;
    }

    #endregion

    public bool IsLogin { get; private set; }

    public bool HaveAccessToServer
    {
        get { return IsLogin && Application.internetReachability != NetworkReachability.NotReachable; }
    }

    public bool CanSendStatistics 
    {
        get { return HaveAccessToServer && sendStatistic;}
    }

    /// <summary>
    /// Synchronizing needs server access and no unresolved conflict between local and server
    /// progress.
    /// </summary>
    public bool CanSynchronize
    {
        get { return HaveAccessToServer && !UsyncConflict; }
    }

    /// <summary>
    /// Zeroing the timestamp makes the elapsed time equal to the whole run time. Once the game has
    /// run longer than period, the next Update sends a login straight away.
    /// </summary>
    public void Relogin()
    {
        IsLogin = false;
        _lastTransactionTime = 0;
    }

    #region events

    public override void Start()
    {
		Logger.LogInfo ("SyncManager: Start");
        base.Start();

		if(StartIsLogin)
		{
			IsLogin = StartIsLogin;

            // Social platform login or sync is skipped in the editor.
            if (!Application.isEditor && SocialPlatformsController.Exists)
            {
                if (!SocialPlatformsController.Instance.IsPrimaryLoggedIn())
                {
                    if (SocialPlatformsController.Instance.ForcePrimaryLogin)
                    {
                        SocialPlatformsController.Instance.LogInPrimary();
                    }
                }
                else
                {
                    SocialPlatformsController.Instance.Sync();
                    SocialPlatformsController.Instance.SavePrimiryPlayerId();
                }
            }
		}
	}

    public override void Update()
    {
        // Example: with period 60, a transaction finishing at 100 s means the next one starts on
        // the first frame after 160 s.
        if (!_paused &&  Time.realtimeSinceStartup - _lastTransactionTime > period)
        {
            // With no network, the client is marked logged out and the timer restarts without
            // sending anything, so the check repeats one period later.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                IsLogin = false;

                _lastTransactionTime = Time.realtimeSinceStartup;
                ServerStatus = Localization.instance.Get("#CHECK_CONNECTION1_SA");

                return;
            }

            // Not logged in sends an offline login, and logged in sends a ping. Both pause polling
            // until their Done handler runs.
            if (!IsLogin) 
            {
                _paused = true;
                var op = ProfileManager.Instance.OfflineLogin(Localization.instance.currentLanguage);
                op.Done += OfflineLogin_Done;
            }
            else
            {
                _paused = true;
                var op = ProfileManager.Instance.OfflinePing();
                op.Done += Ping_Done;
            }
        }
    }

    #endregion

    #region private

    /// <summary>
    /// Merges the server's event list into the cache field by field and notes whether anything
    /// changed. Events missing from the response are removed, and a null or empty list clears the
    /// cache. ProfileManager.UpdateBuffs is called only when something changed, and it gets an
    /// empty array in place of null.
    /// </summary>
    public void UpdateEvents(ServerEventStatus[] events)
    {
        bool dirty = false;
        if (events == null || events.Length == 0)
        {
            if (_serverEvents.Count > 0)
            {
                _serverEvents.Clear();
                dirty = true;
            }
        }
        else
        {
            ServerEventStatus result;
            foreach (var newEvent in events)
            {
                // A name not seen before is added, and it counts as a change even if the rest of
                // its fields are zero.
                if (!_serverEvents.TryGetValue(newEvent.name, out result))
                {
                    dirty = true;
                    result = new ServerEventStatus { name = newEvent.name };
                    _serverEvents.Add(result.name, result);
                }

                if (result.id != newEvent.id)
                {
                    result.id = newEvent.id;
                    dirty = true;
                }
                if (result.enabled != newEvent.enabled)
                {
                    result.enabled = newEvent.enabled;
                    dirty = true;
                }
                if (result.currency != newEvent.currency)
                {
                    result.currency = newEvent.currency;
                    dirty = true;
                }
                if (result.price != newEvent.price)
                {
                    result.price = newEvent.price;
                    dirty = true;
                }
                if (result.endTime != newEvent.endTime)
                {
                    result.endTime = newEvent.endTime;
                    dirty = true;
                }
                if (result.maxProgress != newEvent.maxProgress)
                {
                    result.maxProgress = newEvent.maxProgress;
                    dirty = true;
                }
                if (result.minProgress != newEvent.minProgress)
                {
                    result.minProgress = newEvent.minProgress;
                    dirty = true;
                }
                if (result.item != newEvent.item)
                {
                    result.item = newEvent.item;
                    dirty = true;
                }
            }

            // Stale names are looked for only when the counts differ. Example: cache {A, B} and
            // response {A, C} give {A, B, C} after the loop, 3 against 2, so B is removed.
            if (events.Length != _serverEvents.Count)
            {
                dirty = true;

                // есть события, которые отсутствуют в ответе, удалим их
                var currentKeys = _serverEvents.Keys.ToArray();
                foreach (var key in currentKeys)
                {
                    if (events.All(e => e.name != key))
                    {
                        _serverEvents.Remove(key);
                    }
                }
            }
        }

        // Called at most once per update, and only when something changed.
        if(dirty)
            ProfileManager.Instance.UpdateBuffs(events == null? new ServerEventStatus [0]: events);
    }

    /// <summary>
    /// Ignores null or empty input. Statuses are matched case-insensitively, so "Completed" and
    /// "FAILED" both count as finished.
    /// </summary>
    private void UpdatePurchases(PurchaseStatus[] purchases)
    {
        if (purchases == null || purchases.Length == 0)
        {
            return;
        }

        var completePurchases = new List<PurchaseStatus>();
        foreach (var p in purchases)
        {
            if (string.Compare(p.status, "completed", StringComparison.InvariantCultureIgnoreCase) == 0
                || string.Compare(p.status, "failed", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                completePurchases.Add(p);
            }
        }

        if (completePurchases.Count > 0)
        {
            if (PurchasesFinished != null)
            {
                PurchasesFinished(completePurchases.ToArray());
            }
        }
    }

    /// <summary>
    /// Any finished ping resumes polling from now. An aborted transaction leaves login state and
    /// status untouched. Any other error marks the client logged out, so the next poll sends a
    /// login rather than a ping.
    /// </summary>
    private void Ping_Done(ITransaction sender)
    {
        _paused = false;
        _lastTransactionTime =  Time.realtimeSinceStartup;

        if (sender.Error != null)
        {
            if (sender.Error is TransactionAbortException)
            {
                return;
            }

            IsLogin = false;

            ServerStatus = ErrorManager.Instance.GetMessage(sender.Error);
        }
        else
        {
            // A result that is not a PingActionResult is treated as having no events and no
            // purchases, which clears the event cache.
            var result = sender.GetResult() as PingActionResult;

            UpdateEvents(result != null ? result.events : null);
            UpdatePurchases(result != null ? result.purchases : null);

            ServerStatus = string.Empty;
            _paused = false;
            _lastTransactionTime = Time.realtimeSinceStartup;

            // The invite login is tried on each successful ping until FacebookLoginByInvite_Done
            // sets the flag. It needs both pending request ids and a Facebook id on the profile.
            if (!ProfileManager.Instance.Profile.CheckFlag(FlagProperties.FacebookLoginByInvite))
            {
                if (!string.IsNullOrEmpty(FacebookManager.Instance.RequestIds) && !string.IsNullOrEmpty(ProfileManager.Instance.Profile.FacebookId))
                {
                    if (ProfileManager.Instance.Profile.CheckFlag(FlagProperties.FacebookLoginByInvite) == false)
                    {
                        var op = ProfileManager.Instance.FacebookLoginByInvite(ProfileManager.Instance.Profile.FacebookId, FacebookManager.Instance.RequestIds);
                        op.Done += FacebookLoginByInvite_Done;

                    }
                }
            }


            if (!SendFacebookFriends && (FacebookManager.Instance.IsFBLoggedIn))
            {
                ProfileManager.Instance.PutFriendsFB();
            }


        }
    }

    /// <summary>
    /// Sets the flag and saves the main profile part only on success, so a failed attempt is
    /// retried on a later ping.
    /// </summary>
    void FacebookLoginByInvite_Done(ITransaction sender)
    {
        if (sender.Error == null)
        {
            ProfileManager.Instance.Profile.SetFlag(FlagProperties.FacebookLoginByInvite, true);
            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
        }
    }

    /// <summary>
    /// Handles the offline login result. On success it loads the shop if needed and checks
    /// TokenChanged. It then picks one path: progress choice dialog, profile sync followed by
    /// profile choice, or clearing the conflict and syncing.
    /// </summary>
    private void OfflineLogin_Done(ITransaction sender)
    {
        _paused = false;
        _lastTransactionTime = Time.realtimeSinceStartup;

        if (sender.Error != null)
        {
            // An aborted login changes nothing apart from resuming polling.
            if (sender.Error is TransactionAbortException)
            {
                return;
            }

            IsLogin = false;
 
            var serverException = sender.Error as ServerActionException;
            // For this server error id, when Context is null or sorts before "014" and the current
            // settings are "Offline", the settings switch to "AltOffline". The timer is zeroed so
            // the login retries without waiting a full period, and no error status is shown.
            if (serverException != null && serverException.Id == 3)
            {
                if (serverException.Context == null || string.Compare(serverException.Context, "014") < 0)
                {
                    if (TransactionManager.Instance.settingsName == "Offline")
                    {
                        TransactionManager.Instance.SetSettings("AltOffline");
                        _lastTransactionTime = 0;
                        return;
                    }
                }
            }

            ServerStatus = ErrorManager.Instance.GetMessage(sender.Error);
        }
        else
        {
            ServerStatus = string.Empty;
            IsLogin = true;
            _paused = false;
            _lastTransactionTime = Time.realtimeSinceStartup;

            // The shop is requested after every successful login until one load succeeds.
            if (!ExternalResourcesLoaded)
            {
                var loadShopOp = ProfileManager.Instance.LoadResource("shop", typeof(ShopCardsSL), "server");
                loadShopOp.Done += LoadShop_Done;
            }

            // A token change during an unsync flags a conflict and reloads instead of reconciling.
            if (TokenChanged)
            {
                // в процессе введения Unsync произошел выход (login или reset settings, например)
                UsyncConflict = true;
                ErrorManager.Instance.Reload();
                return;
            }

            _loginReturn = (sender.GetResult() as OfflineLoginActionResult).Return;
            // An unsync report means local and server progress disagree, so synchronization stays
            // blocked until one side is chosen.
            if (_loginReturn.Unsync)
            {
                UsyncConflict = true;

                // If the primary social account's player id differs from the one stored in
                // PlayerPrefs, the game reloads rather than asking the user.
                if (!Application.isEditor && SocialPlatformsController.Exists
                    && SocialPlatformsController.Instance.IsPrimaryLoggedIn() && PlayerPrefs.HasKey("PrimarySocialPlayerId") 
                    && SocialPlatformsController.Instance.PrimiryPlayerIdChanged())
                {
                    ErrorManager.Instance.Reload();
                    return;
                }

                // A choice dialog is already open from an earlier login, so nothing more is shown.
                if (_messageBoxShown)
                {
                    return;
                }

                // полный sync
                if (_loginReturn.Exp != 0 && _loginReturn.Exp > ProfileManager.Instance.Profile.Exp)
                {
                    // выбор прогресса
                    _messageBoxShown = true;
                    // The progress choice is offered only when the server has non-zero Exp greater
                    // than the local profile's. Gameplay is paused first if running.
                    if (GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Play)
                    {
                        GameManager.Instance.SetState(GameStates.Pause);
                    }
                    MessageBoxManager.Instance.ShowChoiceProgressDialog(ProfileManager.Instance.Profile.Exp, ProfileManager.Instance.Profile.ProgressLevel,
                        _loginReturn.Exp, _loginReturn.ProgressLevel, Handle_DialogResult);
                    return;
                }

                if (_loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0)
                {
                    // выбор профиля
                    if (GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Play)
                    {
                        GameManager.Instance.SetState(GameStates.Pause);
                    }
                    GUIUtils.LockUICamera(true);

                    var op = ProfileManager.Instance.SyncProfile();
                    op.Done += Sync_Done;
                    return;
                }
            }
            else if (_loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0)
            {
                // Without an unsync, a non-empty profile list still runs a profile sync, and
                // Sync_Done then offers the profile choice.
                GUIUtils.LockUICamera(true);
                var op = ProfileManager.Instance.SyncProfile();
                op.Done += Sync_Done;
                return;
            }

            // Reached only when no dialog or profile choice is needed: the conflict is cleared,
            // then the profile is synced if allowed and social platforms are synced.
            UsyncConflict = false;

            if (CanSynchronize)
            {
                ProfileManager.Instance.SyncProfile();
            }

            if (!Application.isEditor && SocialPlatformsController.Exists)
            {
                if (!SocialPlatformsController.Instance.IsPrimaryLoggedIn())
                {
                    if (SocialPlatformsController.Instance.ForcePrimaryLogin)
                    {
                        SocialPlatformsController.Instance.LogInPrimary();
                    }
                }
                else
                {
                    SocialPlatformsController.Instance.Sync();
                    SocialPlatformsController.Instance.SavePrimiryPlayerId();
                }
            }
        }
    }

    /// <summary>
    /// Unlocks the UI camera. After a successful sync with profiles, it makes sure the local
    /// profile is in the list and refreshes that entry's Id, Exp, ProgressLevel and login type from
    /// the local data. It then shows the profile choice dialog.
    /// </summary>
    private void Sync_Done(ITransaction sender)
    {
        GUIUtils.LockUICamera(false);
        if (sender.Error == null && _loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0)
        {
            var profiles = _loginReturn.Profiles.ToList();
            var currentProfileDescription = profiles.FirstOrDefault(p => p.Id == ProfileManager.Instance.Profile.Id);
            if (currentProfileDescription == null)
            {
                currentProfileDescription = new ProfileDescription();
                profiles.Add(currentProfileDescription);
            }

            currentProfileDescription.Id = ProfileManager.Instance.Profile.Id;
            currentProfileDescription.Exp = ProfileManager.Instance.Profile.Exp;
            currentProfileDescription.ProgressLevel = ProfileManager.Instance.Profile.ProgressLevel;
            currentProfileDescription.Type = ProfileManager.LoginType.ToString();

            AndroidUtils.BugSenceSetUserId(currentProfileDescription.Id);

            // The local profile sorts first through the int.MaxValue key, then the others by Exp,
            // highest first. Example: local Exp 50, others 200 and 120 gives local, 200, 120.
            _loginReturn.Profiles = profiles.OrderByDescending(p => p.Id == ProfileManager.Instance.Profile.Id ? int.MaxValue : p.Exp).ToArray();
            _messageBoxShown = true;
            MessageBoxManager.Instance.ShowChoiceProfileDialog(_loginReturn.Profiles, HandleChoice_DialogResult);
        }
        else
        {
            // A failed sync or an empty profile list re-allows dialogs on later logins.
            _messageBoxShown = false;
        }

    }

    /// <summary>
    /// Asks for confirmation and passes the clicked button value on to the confirmation dialog.
    /// </summary>
    void HandleChoice_DialogResult(object sender, ResultEventArgs e)
    {
        MessageBoxManager.Instance.Show(Localization.instance.Get("#ACCEPT_PROFILE_DIALOG_TITLE"), Localization.instance.Get("#ACCEPT_PROFILE_MESSAGE"),
             Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#OK"), AcceptProfile_DialogResult, true, e.ClikedButton);
    }

    /// <summary>
    /// Cancel reopens the profile choice. OK reads e.Content as the chosen profile id and sets it.
    /// Choosing a different profile ends in a reload, and keeping the local one ends the conflict
    /// without reloading.
    /// </summary>
    void AcceptProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonLeft")
        {
            MessageBoxManager.Instance.ShowChoiceProfileDialog(_loginReturn.Profiles, HandleChoice_DialogResult);
        }
        else if (e.ClikedButton == "ButtonRight")
        {
            var profileId = e.Content.ToString();

            GUIUtils.LockUICamera(true);

            if (profileId != ProfileManager.Instance.Profile.Id)
            {
                var op = ProfileManager.Instance.SetProfile(profileId);
                op.Done += SetProfile_Done;
            }
            else
            {
                var op = ProfileManager.Instance.SetProfile(profileId);
                op.Done += SetMyProfile_Done;
            }
        }
    }

    /// <summary>
    /// Reloads whatever the outcome of SetProfile, so the game restarts with the selected profile.
    /// </summary>
    void SetProfile_Done(ITransaction sender)
    {
        GUIUtils.LockUICamera(false);
        _messageBoxShown = false;

        ErrorManager.Instance.Reload();
    }

    /// <summary>
    /// Keeping the current profile clears the conflict and then runs the same social platform login
    /// or sync as a normal login.
    /// </summary>
    void SetMyProfile_Done(ITransaction sender)
    {
        GUIUtils.LockUICamera(false);
        _messageBoxShown = false;
        UsyncConflict = false;

        if (!Application.isEditor && SocialPlatformsController.Exists)
        {
            if (!SocialPlatformsController.Instance.IsPrimaryLoggedIn())
            {
                if (SocialPlatformsController.Instance.ForcePrimaryLogin)
                {
                    SocialPlatformsController.Instance.LogInPrimary();
                }
            }
            else
            {
                SocialPlatformsController.Instance.Sync();
                SocialPlatformsController.Instance.SavePrimiryPlayerId();
            }
        }
    }

    /// <summary>
    /// On success the shop cards are replaced only when premiumShop is present, but product
    /// information is requested from billing either way. On failure the client is marked logged out
    /// so the next poll logs in again and retries the shop.
    /// </summary>
    private void LoadShop_Done(ITransaction sender)
    {
        if (sender.Error == null)
        {
            ExternalResourcesLoaded = true;
            var cards = sender.GetResult() as ShopCardsSL;
            if (cards.premiumShop != null)
            {
                ResourceManager.Instance.ShopCards = cards;
                ProfileManager.Instance.Profile.UpdateShop();
            }
			BillingController.Instance.RequestProducts();
        }
        else
        {
            IsLogin = false;
            ServerStatus = ErrorManager.Instance.GetMessage(sender.Error);
        }
    }

    /// <summary>
    /// Left chooses local progress and right chooses server progress. Each opens a confirmation
    /// whose cancel button returns to the progress choice dialog.
    /// </summary>
    private void Handle_DialogResult(object sender, ResultEventArgs e)
    {
        _messageBoxShown = false;
        if (e.ClikedButton == "ButtonLeft")
        {
            // save local
            MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"), Localization.instance.Get("#SAVE_LOCAL_PROFILE_MESSAGE"),
             Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#OK"), SaveLocalProfile_DialogResult, true);
        }
        else if (e.ClikedButton == "ButtonRight")
        {
            // save server
            MessageBoxManager.Instance.Show(Localization.instance.Get("#UNSYNC_DIALOG_TITLE"), Localization.instance.Get("#SAVE_SERVER_PROFILE_MESSAGE"),
              Localization.instance.Get("#CANCEL"), null, Localization.instance.Get("#OK"), SaveSeverProfile_DialogResult, true);
        }
    }

    private void SaveLocalProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonLeft")
        {
            // назад
            MessageBoxManager.Instance.ShowChoiceProgressDialog(ProfileManager.Instance.Profile.Exp, ProfileManager.Instance.Profile.ProgressLevel,
                            _loginReturn.Exp, _loginReturn.ProgressLevel, Handle_DialogResult);
        }
        else if (e.ClikedButton == "ButtonRight")
        {
            // сохраняем локально или выбор профиля
            if (_loginReturn.Profiles != null && _loginReturn.Profiles.Length > 0)
            {
                GUIUtils.LockUICamera(true);
                var op = ProfileManager.Instance.SyncProfile();
                op.Done += Sync_Done;
            }
            else
            {
                _messageBoxShown = false;
                UsyncConflict = false;

                if (CanSynchronize)
                {
                    ProfileManager.Instance.SyncProfile();
                }

                if (!Application.isEditor && SocialPlatformsController.Exists)
                {
                    if (!SocialPlatformsController.Instance.IsPrimaryLoggedIn())
                    {
                        if (SocialPlatformsController.Instance.ForcePrimaryLogin)
                        {
                            SocialPlatformsController.Instance.LogInPrimary();
                        }
                    }
                    else
                    {
                        SocialPlatformsController.Instance.Sync();
                        SocialPlatformsController.Instance.SavePrimiryPlayerId();
                    }
                }
            }
        }
    }

    private void SaveSeverProfile_DialogResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonLeft")
        {
            // назад
            MessageBoxManager.Instance.ShowChoiceProgressDialog(ProfileManager.Instance.Profile.Exp, ProfileManager.Instance.Profile.ProgressLevel,
                                  _loginReturn.Exp, _loginReturn.ProgressLevel, Handle_DialogResult);
        }
        else if (e.ClikedButton == "ButtonRight")
        {
            _messageBoxShown = false;
            ErrorManager.Instance.Reload();
        }
    }

    void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Quits through LevelManager whatever the transaction's outcome.
    /// </summary>
    void SyncOnQuit_Done(ITransaction t)
    {
        LevelManager.Instance.Quit();

    }

    /// <summary>
    /// Quits through LevelManager whichever button was clicked.
    /// </summary>
    void SyncOnQuit_DialogResult(object sender, ResultEventArgs e)
    {
        LevelManager.Instance.Quit();

    }

	private void OnDestroy()
	{
		Instance = null;
	}

    #endregion
}
