/*
 * Runs a repeating reminder notification and reports how the app was opened. The reminder's state
 * lives in PlayerPrefs as an index into a list of minute delays, a due date and an expired flag.
 * Going to the background schedules the next reminder, and coming back counts it as passed once
 * its date is over. Each frame, Update checks for the device token, installation id and object id
 * until all three exist and the user is logged in, then sends them once. Launches and resumes
 * caused by local or remote notifications are sent to analytics.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.system;

public class IosNotificationManager : BaseMediator
{
	private const string NOTIFICATION_INTERVAL_KEY = "ReminderNotificationIndex";
	private const string NOTIFICATION_DATE_KEY = "ReminderNotificationDate";
	private const string NOTIFICATION_EXPIRED_KEY = "ReminderNotificationExpired";
	private const string NOTIFICATIONS_ENABLED_KEY = "RemoteNotificationsEnabled";

	/// <summary>
	/// Delays in minutes, indexed by the stored interval index and filled in Start.
	/// </summary>
	private static int[] _intervals;

	public static IosNotificationManager Instance { get; private set; }
	public static bool Exists { get; private set; }

	[SerializeField]
	private bool DebugNotifications;
	[SerializeField]
	private bool VeryVerbose;

	public bool DebugPause;
	public bool DebugUnPause;

	private bool _isTokenSent;
	private bool _remoteNotificationsEnabled;
	private List<PushNotificationInfo> _pendingNotifications = new List<PushNotificationInfo>(); 

	#region PlayerPref stuff
	/// <summary>
	/// Flag 0 means a reminder is scheduled and not yet counted. Once its stored date is past, the
	/// index moves to the next delay and the flag goes back to 1. If the app resumes before that
	/// date, the index stays the same and the next pause schedules the same delay again.
	/// </summary>
	private void CheckNotificationExpired()
	{
		DateTime now = DateTime.Now;
		if (DebugNotifications)
			Debug.Log("Checking if notification is expired...");

		if (PlayerPrefs.HasKey(NOTIFICATION_INTERVAL_KEY))
		{
			int flag = PlayerPrefs.GetInt(NOTIFICATION_EXPIRED_KEY, 1);
			if (flag == 0)
			{
				int currIndex = PlayerPrefs.GetInt(NOTIFICATION_INTERVAL_KEY, 0);
				// The date is stored as the string form of DateTime.ToBinary, so it is parsed back
				// to a long before FromBinary.
				long dateLong = Convert.ToInt64(PlayerPrefs.GetString(NOTIFICATION_DATE_KEY));
				DateTime date = DateTime.FromBinary(dateLong);
				if (date < now)
				{
					currIndex ++;
					PlayerPrefs.SetInt(NOTIFICATION_INTERVAL_KEY, currIndex);
					PlayerPrefs.SetInt(NOTIFICATION_EXPIRED_KEY, 1);
					if (DebugNotifications)
						Debug.Log ("Notification expired, new interval index is " + currIndex.ToString());
				}
				else
				{
					if (DebugNotifications)
						Debug.Log ("Notification not yet expired");
				}
			}
		}
		else
		{
			// On first run, start at the first delay with no reminder pending.
			if (DebugNotifications)
				Debug.Log ("Initializing notification queue...");
			PlayerPrefs.SetInt(NOTIFICATION_INTERVAL_KEY, 0);
			PlayerPrefs.SetInt(NOTIFICATION_EXPIRED_KEY, 1);
		}
	}
	#endregion

	#region MonoBehaviour methods
	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();

		// Instance is set here rather than in Awake, so OnApplicationPause does nothing with
		// reminders until Start has run and _intervals exists.
		Instance = this;
		Exists = true;

		if (DebugNotifications)
			_intervals = new int[]{1, 2, 2, 2};
	    else
            _intervals = new int[] { 1440, 2880, 2880, 2880 };
		
		CheckNotificationExpired();
		Debug.Log("IosNotificationManager: " + this._remoteNotificationsEnabled);
		// The enabled choice is kept in PlayerPrefs, so it is restored on later launches without
		// checking the profile again.
		if (PlayerPrefs.GetInt(NOTIFICATIONS_ENABLED_KEY, 0) == 1)
		    EnableRemoteNotifications();
		else
		    Debug.Log("Remote notificaiton initialization postponed...");

		ProfileManager.Instance.ProfileLoaded += HandleProfileLoaded;

		CheckActivationByNotification("launched");
	}

	public bool NeedEnableRemoteNotifications(Profile profile)
	{
        // True only while remote notifications are off and the profile has at least one win on
        // Level06 in Normal mode.
        return (!this._remoteNotificationsEnabled && profile.GetStoryLevel("Level06" + GameModes.Normal).Wins > 0);
	}
	void HandleProfileLoaded (object sender, EventArgs args)
	{
		if (_remoteNotificationsEnabled)
			return;
        ProfileManager profileManager = sender as ProfileManager;

	    if (NeedEnableRemoteNotifications(profileManager.Profile))
	        this.EnableRemoteNotifications();
	}
	public void EnableRemoteNotifications()
	{
	    if (this._remoteNotificationsEnabled)
	        Debug.Log("Push notifications already enabled...");
	    else
	    {
            Debug.Log("Enabling push notifications...");
            PlayerPrefs.SetInt(NOTIFICATIONS_ENABLED_KEY, 1);
            this._remoteNotificationsEnabled = true;
	    }
	}
	
	private void RescheduleNotifications()
	{
		// The interval key is missing only before CheckNotificationExpired has set it up.
		if (!PlayerPrefs.HasKey(NOTIFICATION_INTERVAL_KEY))
			return;
		
		int index = PlayerPrefs.GetInt(NOTIFICATION_INTERVAL_KEY);
		// Reminders stop after the last delay. For example, after four counted reminders the index
		// is 4, which is not below the length of 4.
		if (index >= _intervals.Length)
			return;
		
		DateTime date = DateTime.Now.AddMinutes(_intervals[index]);

        // The delay is converted from minutes to milliseconds. For example, 1440 minutes gives
        // 86,400,000 ms, a day later. 2880 minutes gives 172,800,000 ms, which still fits in an
        // int.
        AndroidUtils.ShowNotification(Localization.instance.Get("#REMINDER_NOTIFICATION_ACTION"), Localization.instance.Get("#REMINDER_NOTIFICATION_BODY"), Localization.instance.Get("#REMINDER_NOTIFICATION_ACTION"), (long)(_intervals[index] * 60000));

		if (DebugNotifications)
			Debug.Log ("New notification set to " + date.ToString());
		
		PlayerPrefs.SetInt(NOTIFICATION_EXPIRED_KEY, 0);
		PlayerPrefs.SetString(NOTIFICATION_DATE_KEY, date.ToBinary().ToString());
	}
	
    private void PushDeviceToken_Done(ITransaction transaction){
        if (transaction.Error == null) 
            return;

        if (DebugNotifications)
            Debug.Log ("Error sending device token " + transaction.Error.Message);
    }

    #region Update
    public override void Update()
	{
		// The flag is set as soon as the request is issued, not when it succeeds. A failed send is
		// only logged in PushDeviceToken_Done and is not sent again.
		if (!_isTokenSent) {
            string deviceTocken = AndroidUtils.GetParseDeviceToken();
		    string installationId = AndroidUtils.GetParseInstalationId();
            string objectId = AndroidUtils.GetParseObjectId();
            if(deviceTocken != null && installationId != null && objectId != null)
			{
                if(SyncManager.Instance != null && SyncManager.Instance.IsLogin)
				{
					if (DebugNotifications)
						Debug.Log ("Sending deviceToken " + deviceTocken);
                    ProfileManager.Instance.PushDeviceTokenAndroid(deviceTocken, installationId, objectId).Done += new TransactionDelegate(this.PushDeviceToken_Done);
					_isTokenSent = true;
				}
				else if (VeryVerbose)
					Debug.Log ("Got deviceToken but not yet logged in");
			}
			else if (VeryVerbose)
				Debug.Log ("Still waiting on device token");
		}
	}
	#endregion

	/// <summary>
	/// Returns null when the key is absent or its value is null, otherwise the value's ToString.
	/// </summary>
	private string FetchStringSafe(string key, IDictionary data)
	{
		bool contains = data.Contains(key);
		if (!contains)
			return null;
		
		object valObj = data[key];
		if (valObj == null)
			return null;
		
		return valObj.ToString();
	}

	private void ProcessPushData(string alert, IDictionary data)
	{
	}

	private void CheckActivationByNotification(string verb)
	{
		bool localNotification = SysUtilsProxy.CheckActivatedByLocalNotification();
		bool remoteNotification = SysUtilsProxy.CheckActivatedByRemoteNotification();
		if (!localNotification && !remoteNotification)
			return;
		
		// Runs before the StatisticManager check, so this report is sent even when no
		// StatisticManager exists.
		GoogleAnaliticsBinding.ReportOpenedWithPush(localNotification);

		if (!StatisticManager.Exists) 
			return;

		string currentLevelId;
		Dictionary<string, string> stateDictionary;
		if (ProfileManager.Instance != null && ProfileManager.Instance.Profile != null)
		{
			currentLevelId = ProfileManager.Instance.Profile.Level.ToString ();
			stateDictionary = StatisticManager.GetProgressLevelDictionary ();
		} 
		else
		{
			currentLevelId = "0";
			stateDictionary = new Dictionary<string, string>();
		}
		
		if (localNotification)
		{
			Debug.Log ("NotificationManager: " + verb + " by local notification");
			StatisticManager.Instance.SendCustomEvent("localnotification", "AppLaunch", "-", "-",
			                                          "1", currentLevelId, stateDictionary);
		}
		
		// Both flags can be true, in which case one event is sent for each.
		if (remoteNotification)
		{
			Debug.Log ("NotificationManager: " + verb + " by remote notification");
			StatisticManager.Instance.SendCustomEvent("remotenotification", "AppLaunch", "-", "-",
			                                          "1", currentLevelId, stateDictionary);
		}

	}
	
	private void OnApplicationPause(bool pause)
	{
		// Runs on every resume, even before Start has set Instance.
		if (!pause)
		{
			CheckActivationByNotification("activated");
		}

		if (Instance == null)
			return;

		if (pause)
			RescheduleNotifications();
		else
			CheckNotificationExpired();
	}
	#endregion

	
	public void DebugQueuePendingNotification(PushNotificationInfo info)
	{
		_pendingNotifications.Add(info);
	}

	public bool HasPendingNotifications()
	{
		return _pendingNotifications.Count > 0;
	}

	public PushNotificationInfo DequeuePendingNotification()
	{
		// Items are taken in the order they were added. Calling this on an empty list throws, so
		// check HasPendingNotifications first.
		var result = _pendingNotifications[0];
		_pendingNotifications.RemoveAt(0);
		return result;
	}
}
