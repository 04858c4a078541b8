/*
 * Wraps the Facebook Unity SDK for the game: initialization, login and logout (simulated locally
 * in the editor), name and locale lookup, fan page like checks, deep link sharing detection, feed
 * sharing and Open Graph story publishing. Open Graph events are turned by CreateFBObject into
 * JSON object requests and queued. Update starts one queued request at a time, only when none is
 * in flight. CreateFBObjectDelegate then posts the story action that references the new object id,
 * and clears the in-flight slot. Deep links read on resume set a sharing flag that callers read
 * and reset, and PlayerPrefs records which shares were already handled.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.fenbenix.td.utils;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using Facebook;
using Facebook.Unity;
using Facebook.MiniJSON;
using System.Text.RegularExpressions;
using Logger = com.fenbenix.td.utils.Logger;

/// <summary>
/// Keeps one live instance in a static field, and overrides BaseMediator's Awake and Update,
/// calling the base versions first.
/// </summary>
public class FacebookManager : BaseMediator
{
	/// <summary>
	/// Fan page id and page URL; OpenFacebookApplicationPage opens the page URL.
	/// </summary>
	public const string FAN_PAGE_ID = "000000000000000";
	public const string FAN_PAGE_URL = "https://www.facebook.com/ExampleGamePage";

	private const string APP_LINK_BASE = "https://apps.facebook.com/";
	/// <summary>
	/// Written as the "url" property of every story object whose event is not NONE.
	/// </summary>
	public const string APP_URL = "http://game.example/?&redirect=1";
	/// <summary>
	/// Image URLs are this prefix plus a lowercased key plus ".jpg", so a card key "Dragon" becomes
	/// the prefix followed by "dragon.jpg".
	/// </summary>
	public const string APP_CDN = "https://cdn.game.example/prods/images/ograph/";

	public const string BASE_IMAGE_URL = "/images/";

	/// <summary>
	/// FeedEvent appends these two query names to shared links, and DeepLinkCallback reads them
	/// back from incoming links.
	/// </summary>
	private const string SHARING_TIME_PARAM_NAME = "SharingTime";
	public const string PARAM_LAST_SHARED_TIME_COUNT = "LAST_SHARED_TIME_COUNT";
	private const string USER_ID_PARAM_NAME = "userId";
	/// <summary>
	/// PlayerPrefs key for the '&amp;'-joined list of handled shares; each entry is a user id
	/// concatenated with a sharing time.
	/// </summary>
	private const string PARAM_OF_KONTEINT_SHAREING = "CONTAINTS_SHARING";

	/// <summary>
	/// Keys of the story JSON built by CreateFBObject, and of the form fields sent with Graph
	/// POSTs.
	/// </summary>
	public const string PROP_TITLE = "title";
	public const string PROP_APP_URL = "url";
	public const string PROP_DESCR = "description";
	public const string PROP_IMAGE_URL = "image";
	public const string PROP_OBJECT = "object";
	public const string PROP_DATA = "data";
	public const string PROP_DIFFICULTY = "difficulty";
	public const string PROP_WAVESCOUNT = "wavescount";
	public const string PROP_GRIND_DIFFICULTY = "grind_difficulty";
	public const string PROP_STAGENUMBER = "stage";
	public const string PROP_LEVELUP = "new_level";
	public const string PROP_CARD = "card";
	public const string PROP_ACHIEVEMENT = "achievement";
	public const string PROP_TALENT = "talent";

	/// <summary>
	/// Gates the story and object id logging in CreateFBObject and CreateFBObjectDelegate.
	/// </summary>
	private static bool DebugLog = true;

	/// <summary>
	/// CreateFBObject skips NONE entirely and has a case for seven of the other values; any other
	/// value builds a story with only the url property.
	/// </summary>
	public enum OpenGraphEvents
	{
		NONE,
		WIN_STORY_LEVEL,
		WIN_STORY_SURVIVAL,
		WIN_GRIND_SURVIVAL,
		LOSE_STORY_SURVIVAL,
		EARN_ACHIEVEMENT,
		BUY_TALENT,
		GOT_CARD,
		EVOLVE_CARD,
		FUSE_CARD,
		LEVEL_UP,
		WIN_GAME
	}

	/// <summary>
	/// Action names, posted as "/me/{namespace}:{action}" once the story object exists.
	/// </summary>
	public static string WIN = "Win";
	public static string WIN_BOSS_LEVEL = "WinBossLevel";
	public static string WIN_STORY_SURVIVAL = "WinStorySurvival";
	public static string WIN_GRIND_SURVIVAL = "WinGrindSurvival";
	public static string WIN_GRIND_LEVEL = "WinGrindLevel";
	public static string LEVELUP = "LevelUp";
	public static string GOT_CARD = "GotCard";
	public static string EVOLVE = "Evolve";
	public static string FUSE = "Fuse";
	public static string EARN_ACHIEVE = "EarnAchievement";
	public static string BUY_TALENT = "BuyTalent";
	/// <summary>
	/// Object type names, appended to "/me/objects/{namespace}:" to form the object-creation path.
	/// </summary>
	public static string LEVEL = "level";
	public static string LEVEL_UP = "level_up";
	public static string CARD = "card";
	public static string ACHIEVEMENT = "achievement";
	public static string TALENT = "talent";

	/// <summary>
	/// One pending Graph POST: its path and form fields, the callback for the response, and the
	/// action and object names plus explicit flag that the follow-up story post needs.
	/// </summary>
	private class InvocationObject
	{
		private string _link;
		private string _currentStoryAction;
		private string _currentStoryObject;
		private Dictionary<string, string> _objectDict;
		private FacebookDelegate<IGraphResult> _delegate;

		public InvocationObject( string link, string fbAction, string fbObject, FacebookDelegate<IGraphResult> fbDelegate, Dictionary<string, string> objectDict, bool isExplicit )
		{
			_link = link;
			_currentStoryAction = fbAction;
			_currentStoryObject= fbObject;
			_objectDict = objectDict;
			_delegate = fbDelegate;
			IsExplicit = isExplicit;
		}

		public string Link { get { return _link; } }
		public string CurrentAction { get { return _currentStoryAction; } }
		public string CurrentObject { get { return _currentStoryObject; } }
		public Dictionary<string, string> Query { get { return _objectDict; } }
		public FacebookDelegate<IGraphResult> FBDelegate { get { return _delegate; } }
		public bool IsExplicit { get; private set; }
	}

	public enum DeepLinkResult
	{
		MoreThen3Count,
		TimeIsOver,
		Successful,
		ItsMyShared,
		SharingAlreadyDone,
		Canceled,
		NeedFacebookLoginInGame,
	}

	/// <summary>
	/// Filled by CreateFBObject and drained by Update, one request per frame, and only while
	/// _currentInvocation is null.
	/// </summary>
	private Queue<InvocationObject> _executionQueue = new Queue<InvocationObject>();

	public bool isFirstOpen = true;

	/// <summary>
	/// The time and user id that FeedEvent put into the most recent link it shared.
	/// </summary>
	public string sharingCreatedTimeForEvent;
	public string userIDForEvent;

	/// <summary>
	/// The sharing values read from the latest deep link; ResetSharingFlag clears them.
	/// </summary>
	public string sharingCreatedTime;
	public string userID;
	
	public DeepLinkResult _deepLinkStatus { get; private set; }

	public enum LikeInformation
	{
		Likes, 
		NotLikes, 
		Unknown
	}

	/// <summary>
	/// Starts as Unknown in Awake and changes only when a CheckLike response arrives, or at once in
	/// the editor.
	/// </summary>
	public LikeInformation LikeRequestResult { get; private set;}

	/// <summary>
	/// APP_LINK_BASE followed by the selected app label and a slash; AppNamespace is the same
	/// label, used as the Open Graph namespace.
	/// </summary>
	public string AppLink { get { return string.Format("{0}{1}/", APP_LINK_BASE, FacebookSettings.AppLabels[FacebookSettings.SelectedAppIndex]); } }
	public string AppNamespace { get { return FacebookSettings.AppLabels[FacebookSettings.SelectedAppIndex]; } }
		
	public FBFriendsRequest FriendsRequest;

	/// <summary>
	/// Opens safariURL through Unity, in the editor and on device alike.
	/// </summary>
	public static void OpenFacebookURL(string fbAppURL, string safariURL)
	{
		if (UnityEngine.Application.isEditor) {
			UnityEngine.Application.OpenURL(safariURL);
			return;
		}
		UnityEngine.Application.OpenURL(safariURL);
	}

	public static void OpenFacebookApplicationPage()
	{
		OpenFacebookURL("fb://profile/000000000000000", FAN_PAGE_URL);
	}

	public bool IsFBInitialized
	{
		get
		{
			return _isFBInitialized;
		}
	}
	
	public string AccessToken
	{
		get
		{
			// Null whenever the SDK has no current token, for example before login.
			return Facebook.Unity.AccessToken.CurrentAccessToken == null ? null : Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
		}
	}
	
	public string UserName { get; private set; }
	public string UserAvatarUrl { get; private set; }
	public bool HaveTriedLogin {get; set;}
	public bool IsFBLoggedInRaw { get { return FB.IsLoggedIn; } }

	bool _checkingLike;

	/// <summary>
	/// Reading this property has a side effect: the first read that sees a logged-in state runs
	/// OnLoggedIn. _loggedInProcessed stops repeats until FBLogout clears it.
	/// </summary>
	public bool IsFBLoggedIn {
		get {
			bool res = false;
			if (Application.isEditor) {
				res = _editorIsFBLogin;
			} else {
				res = FB.IsLoggedIn;
			}

			if (res && !_loggedInProcessed) {
				OnLoggedIn();
			}

			return res;
		}
	}

	/// <summary>
	/// In the editor this is the id set by OnLoggedIn, and an empty string before any login.
	/// </summary>
	public string UserId
	{
		get
		{
			if (Application.isEditor) {
				return _editorUserId;
			}
			return Facebook.Unity.AccessToken.CurrentAccessToken == null ? null : Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
		}
	}

	/// <summary>
	/// The raw request_ids value from the last deep link that carried one.
	/// </summary>
	public string RequestIds { get; private set; }
	private static FacebookManager _instance;

	public static bool Exists { get; private set; }

	/// <summary>
	/// Falls back to finding a GameObject named "FacebookManager" when Awake has not yet stored an
	/// instance. Returns null if no such object exists.
	/// </summary>
	public static FacebookManager Instance {
		get
		{
			if (_instance == null) {
				var obj = GameObject.Find("FacebookManager");
				if (obj != null) {
					_instance = obj.GetComponent<FacebookManager>();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Returns the stored field with no scene lookup, so it stays null until Awake runs.
	/// </summary>
	public static FacebookManager ForceInstance { get { return _instance; } }

	/// <summary>
	/// Removes bracketed markup by copying each character and cutting out the span once ']' closes
	/// an open '['. For "a[b]c", '[' opens at index 1, 'b' and ']' grow the span to 3, Remove(1,3)
	/// leaves "a", and the result is "ac". A later '[' restarts the span, so "a[b[c]" gives "a[b".
	/// An unclosed '[' stays in the text.
	/// </summary>
	public static string RemoveTags(string source)
	{
		char currentChar;
		int tagStart = -1;
		int tagLen = 0;

		StringBuilder planeStringBuilder = new StringBuilder(source.Length);

		for (int i = 0; i < source.Length; i++) {
			currentChar = source[i];
			planeStringBuilder.Append(currentChar);
			if (currentChar == '[') {
				tagStart = planeStringBuilder.Length - 1;
				tagLen = 1;
			}
			else {
				if (tagLen > 0) {
					tagLen++;
					if (currentChar == ']') {
						planeStringBuilder.Remove(tagStart, tagLen);
						tagLen = 0;
						tagStart = -1;
					}
				}
			}
		}

		// Real newlines become spaces, carriage returns are dropped, and the two-character
		// sequence backslash-n is removed.
		planeStringBuilder.Replace("\n", " ");
		planeStringBuilder.Replace("\r", string.Empty);
		planeStringBuilder.Replace(@"\n", string.Empty);
		return planeStringBuilder.ToString();
	}

	/// <summary>
	/// Parses only the text between the first and second '?'. Pairs are split on '&amp;' or ';' and
	/// then on '='. "x?a=1&amp;b=c=d;e" gives a="1", b="c=d" (extra parts are rejoined) and e="".
	/// Empty parts from '=' are discarded, so "a==1" gives a="1". A repeated key makes ToDictionary
	/// throw.
	/// </summary>
	public static Dictionary<string, string> DecodeQueryParameters(string uri)
	{
		if (uri == null){
			throw new ArgumentNullException("uri");
		}
		// An empty string, or one with no '?', yields an empty dictionary rather than an error.
		if (uri.Length == 0) {
			return new Dictionary<string, string>();
		}
		string[] parts = uri.Split('?');
		if (parts.Length < 2){
			return new Dictionary<string, string>();
		}
		string[] keysValuesPairs = parts[1].TrimStart('?').Split(new char[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries);
	    
		return keysValuesPairs.Select(kvp => kvp.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(kvp => kvp[0], kvp => kvp.Length > 2
		                                                                                                                           ? string.Join("=", kvp, 1, kvp.Length - 1)
		                                                                                                                           : kvp.Length > 1 ? kvp[1] : string.Empty);
	}

	/// <summary>
	/// Only one object-creation POST is outstanding at a time. _currentInvocation is cleared by
	/// CreateFBObjectDelegate, or by ExecuteFBAPI when the call throws.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (_currentInvocation == null && _executionQueue.Count > 0) {
			_currentInvocation = _executionQueue.Dequeue();
			ExecuteFBAPI(_currentInvocation);
		}
	}

	/// <summary>
	/// A second instance destroys itself before base.Awake, so only the first ever calls FB.Init.
	/// </summary>
	public override void Awake()
	{
		if (_instance != null)
		{
			Debug.Log ("Ignoring second FacebookManager instance");
			Destroy(gameObject);
			return;
		}

		base.Awake();
		_instance = this;
		Exists = true;
		LikeRequestResult = LikeInformation.Unknown;

		// A stored logout flag marks the login as already tried.
		if (PlayerPrefs.GetInt("FBLogout", 0) > 0)
		{
			HaveTriedLogin = true;
		}

		// Initialization is asynchronous: FBInitHandler sets _isFBInitialized, and both login and
		// deep link refresh wait on that flag.
		FB.Init(FBInitHandler, OnHideUnity);

		FriendsRequest = new FBFriendsRequest();
	}

	private bool _isFBInitialized;
	private bool _editorIsFBLogin = false;
	private bool _loggedInProcessed = false;
	private string _editorUserId = "";

	/// <summary>
	/// Clears both the simulated and the real session state. The stored flag of 1 makes
	/// FBInitHandler skip its /me request and makes the next Awake set HaveTriedLogin. The public
	/// FBLogin resets the flag to 0.
	/// </summary>
	public void FBLogout()
	{
		_editorIsFBLogin = false;
		_editorUserId = "";
		_loggedInProcessed = false;
		SyncManager.SendFacebookFriends = false;

		PlayerPrefs.SetInt("FBLogout", 1);
		UserName = null;
		if (!Application.isEditor) {
			FB.LogOut();
		}
	}

	/// <summary>
	/// In the editor, OnLoggedIn sets _editorIsFBLogin, so the callback receives true. On device
	/// the callback always receives IsFBLoggedIn, whether or not the SDK reported an error.
	/// </summary>
	private void FBLogin(string scope, Action<bool> callback)
	{
		if (Application.isEditor) {
			OnLoggedIn();
			if (callback != null) {
				callback(IsFBLoggedIn);
			}
			return;
		}
		FB.LogInWithPublishPermissions(new []{ scope },
		                               delegate(ILoginResult result) {
			if (!string.IsNullOrEmpty(result.Error)) {
				Debug.Log ("FBLogin2 Error: " + result.Error);
			} else {
				Debug.Log ("FBLogin2 Result: " + result.RawResult);
				OnLoggedIn();
			}
			if (callback != null) {
				callback(IsFBLoggedIn);
			}
		});
	}

	/// <summary>
	/// Accepts only the "ll_CC" form: "de_DE" gives "German". A value without exactly one
	/// underscore, such as "en", or an unlisted language code falls back to "English".
	/// </summary>
	string TranslateLocale(string fbLocale)
	{
		string def = "English";
		string[] languageParts = fbLocale.Split('_');
		if (languageParts.Length != 2) {
			return def;
		}
		string languageCode = languageParts[0];

		switch(languageCode) {
		case "en": return "English";
		case "de": return "German";
		case "ru": return "Russian";
		case "fr": return "French";
		case "uk": return "Ukrainian";
		case "zh": return "Chinese";
		case "es": return "Spanish";
		}
		return def;
	}

	/// <summary>
	/// The callback fires exactly once per response. A usable locale returns early; an error, an
	/// empty body or a missing field all fall through to the English default.
	/// </summary>
	public void GetUserLocale(Action<string> callback)
	{
		if (Application.isEditor) {
			callback(Localization.instance.currentLanguage);
			return;
		}

		FB.API("me?fields=locale", HttpMethod.GET,
		                           delegate(IGraphResult result) {
			if (!string.IsNullOrEmpty(result.Error)) {
				Debug.LogError ("Cannot get FB locale:" + result.Error);
			} else {
				Logger.LogInfo("GetUserLocale Result: " + result.RawResult);
				if (!string.IsNullOrEmpty(result.RawResult))
				{
					Dictionary<string, object> responseDict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
					if (responseDict != null && responseDict.ContainsKey("locale"))
					{
						string loc = responseDict["locale"].ToString();
						if (!string.IsNullOrEmpty(loc)) {
							callback (TranslateLocale(loc));
							return;
						}
					}
				}
			}
			callback (TranslateLocale("en")); // default language
			return;
		});

	}

	/// <summary>
	/// Marks the login as processed before anything else, so the IsFBLoggedIn reads below and in
	/// CheckLike cannot re-enter this method.
	/// </summary>
	void OnLoggedIn() {
		_loggedInProcessed = true;

		// The connect statistic is sent only when the statistic and profile managers and a profile
		// are present.
		if (StatisticManager.Exists && ProfileManager.Instance != null && ProfileManager.Instance.Profile != null) {
			StatisticManager.Instance.SendCustomEvent("connect", "Facebook", "-", "-", "1", ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
		}

		// In the editor, the login state, id, name and avatar are all set locally, and no SDK call
		// is made.
		if (Application.isEditor) {
			_editorIsFBLogin = true;
			_editorUserId = "100000000000000";
			UserName = SystemInfo.deviceName;
			UserAvatarUrl = "https://graph.facebook.com/100000000000000/picture?g&type=square";
			if (ProfileManager.Instance.Profile != null) {
				if (!string.IsNullOrEmpty(UserName)) {
					ProfileManager.Instance.Profile.FacebookName = UserName;
				}
				ProfileManager.Instance.Profile.FacebookAvatarURL = UserAvatarUrl;
			}
			return;
		}
		FB.API("me?fields=name",  HttpMethod.GET,
		       delegate (IGraphResult getNameResult)
		       {
			if (!string.IsNullOrEmpty(getNameResult.Error)) {
				Logger.LogWarning("GetName Error: " + getNameResult.Error);
			} else {
				var result = getNameResult.RawResult;
				Logger.LogInfo("GetName Result: " + result);
				// The fan page like check starts only after the name request succeeds.
				CheckLike ();
				if (!string.IsNullOrEmpty(result))
				{
					Dictionary<string, object> responseDict = Json.Deserialize(result) as Dictionary<string, object>;
					if (responseDict != null && responseDict.ContainsKey("name"))
					{
						UserName = responseDict["name"].ToString();
						if (!string.IsNullOrEmpty(UserName) && ProfileManager.Instance.Profile != null) {
							ProfileManager.Instance.Profile.FacebookName = UserName;
						}
					}
				}
			}
		}	);
		// Built at once from UserId, without waiting for the asynchronous name request above.
		UserAvatarUrl = "https://graph.facebook.com/" + UserId + "/picture?g&type=square";
		if (ProfileManager.Instance.Profile != null) {
			ProfileManager.Instance.Profile.FacebookAvatarURL = UserAvatarUrl;
		}
	}

	/// <summary>
	/// Fails at once through the callback until FB.Init has completed. Otherwise it clears the
	/// stored logout flag and asks for the publish_actions permission.
	/// </summary>
	public void FBLogin(Action<bool> callback)
	{
		if (!_isFBInitialized) {
			if (callback != null) {
				callback(false);
			}
			return;
		}
		Logger.LogInfo("FBLogin Start");
		PlayerPrefs.SetInt("FBLogout", 0);
		FBLogin("publish_actions", callback);
	}

	/// <summary>
	/// Clears the in-flight flag first, so RefreshDeepLink can ask again even when this result
	/// holds nothing usable.
	/// </summary>
	private void DeepLinkCallback(IAppLinkResult result)
	{
		_requestingDeepLink = false;
		if (result.Error != null)
		{
			Debug.Log("DeepLink error text =" + result.Error);
		}
		if (!string.IsNullOrEmpty(result.RawResult))
		{
			Debug.Log("Got deep link: " + result.RawResult);
			Debug.Log("Deep link result text = " + result.RawResult);
			string unescapedString = Uri.UnescapeDataString(result.RawResult);
			Debug.Log("Unescaped deep link: " + unescapedString);

			var dict = DecodeQueryParameters(unescapedString);
			Debug.Log("Parsed URL parts: ");
			foreach (var kvp in dict) {
				Debug.Log(kvp.Key + " = " + kvp.Value);
			}

			string pid;
			// A missing pid leaves pid null, which fails the "fbsharing" comparison.
			dict.TryGetValue("pid", out pid);

			if (pid == "fbsharing") {
				// TryGetValue writes null into these public fields when a key is absent.
				// _gotSharing is set only when both values are non-empty.
				dict.TryGetValue(USER_ID_PARAM_NAME, out userID);
				dict.TryGetValue(SHARING_TIME_PARAM_NAME, out sharingCreatedTime);
				if (!string.IsNullOrEmpty(userID) && !string.IsNullOrEmpty(sharingCreatedTime)) {
					_gotSharing = true;
					Debug.LogWarning(string.Format("Sharing data User = {0} sharing time ={1}", userID, sharingCreatedTime));
				} else {
					Debug.LogError("Error parsing sharing: " + result.RawResult);
				}
			} else {
				Debug.LogError("URL does not look like sharing: " + result.RawResult);
			}

			string requestIds;
			if (dict.TryGetValue("request_ids", out requestIds))
			{
				try
				{
					Debug.Log("requestIds found: " + requestIds);
					RequestIds = requestIds;
				} catch (System.Exception e)
				{
					Debug.LogError("parse requestIds error: " + e.ToString());
				}
			}
		}
	}
	private bool _requestingDeepLink;
	private bool _gotSharing;

	/// <summary>
	/// Looks for an exact entry equal to userID+time. For userID "7" and time "99", the stored
	/// "799&amp;5100" matches on "799".
	/// </summary>
	public bool CheckAlredyContainSharing(string userID, string time)
	{
		if (PlayerPrefs.HasKey(PARAM_OF_KONTEINT_SHAREING)) {
			string idAndTime = userID + time;

			string s = PlayerPrefs.GetString(PARAM_OF_KONTEINT_SHAREING);
			String[] words = s.Split('&');
			foreach (string word in words)
			{
				if (word.Equals(idAndTime))
				{
					return true;
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Appends with a '&amp;' separator, or starts the list when the key is missing. This method
	/// does not check for duplicates.
	/// </summary>
	public void SaveSharingToPlayerPref(string userID, string time)
	{
		string idAndTime = userID + time;
		if (PlayerPrefs.HasKey(PARAM_OF_KONTEINT_SHAREING)) {
			idAndTime = "&" + idAndTime;
			string s = PlayerPrefs.GetString(PARAM_OF_KONTEINT_SHAREING);
			string savedIds = s + idAndTime;
			Debug.LogWarning("SavedIDS = " + savedIds);
			PlayerPrefs.SetString(PARAM_OF_KONTEINT_SHAREING, savedIds);
		} else {
			PlayerPrefs.SetString(PARAM_OF_KONTEINT_SHAREING, idAndTime);
		}
	}

	/// <summary>
	/// Runs only after init, with no request in flight and no unconsumed sharing. A received
	/// sharing therefore blocks new fetches until ResetSharingFlag.
	/// </summary>
	public void RefreshDeepLink()
	{
		Debug.LogWarning("Refreshing DeepLink");
		if (_isFBInitialized && !_requestingDeepLink && !_gotSharing) {
			Debug.LogWarning("Refresh");
			_requestingDeepLink = true;
			FB.GetAppLink(DeepLinkCallback);
		}
	}

	public bool HasGotSharing { get {
			return _gotSharing;
		}
	}
	
	public void ResetSharingFlag() {
		_gotSharing = false;
		userID = string.Empty;
		sharingCreatedTime = string.Empty;
	}

	public void DebugSetSharingFlag() {
		_gotSharing = true;
	}

	/// <summary>
	/// Unity calls this on pause and resume. Only a resume (pause false) refreshes the deep link,
	/// and it rechecks the like only while the profile lacks UserLikedFacebookPage.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		Debug.LogWarning ("Apllication paused");
		if (!pause) {
			RefreshDeepLink();
		}

		if (!pause && ProfileManager.Instance != null && ProfileManager.Instance.Profile != null &&
		    !ProfileManager.Instance.Profile.CheckFlag(FlagProperties.UserLikedFacebookPage)) {
			CheckLike();
		}
	}

	/// <summary>
	/// Always reports Likes in the editor. _checkingLike keeps requests from overlapping. Each
	/// response first resets the result to Unknown: a non-empty data list means Likes, an empty
	/// list means NotLikes, and an error leaves Unknown.
	/// </summary>
	public void CheckLike(){
		if (Application.isEditor) {
			LikeRequestResult = LikeInformation.Likes;
			return;
		}

		if (_checkingLike) {
			return;
		}

		if (IsFBLoggedIn)
		{
			_checkingLike = true;
			FB.API("/me/likes/000000000000000",HttpMethod.GET, delegate (IGraphResult responce)
			{
				_checkingLike = false;
				LikeRequestResult = LikeInformation.Unknown;
				if (!string.IsNullOrEmpty(responce.Error))
				{
					Debug.Log("FB CheckLike error: " + responce.Error);
				}else
				{
					Dictionary<string, object> responseData = Json.Deserialize(responce.RawResult) as Dictionary<string, object>;

					object data;
					if (responseData.TryGetValue(PROP_DATA, out data) && data != null && data is List<System.Object>){
						LikeRequestResult = (responseData[PROP_DATA] as List<System.Object>).Count>0?LikeInformation.Likes:LikeInformation.NotLikes;
					}
					UnityEngine.Debug.Log("FB CheckLike responce: " + responce.RawResult + " Result: " + LikeRequestResult.ToString());
				}
			}
			);
		}
	}
	
	/// <summary>
	/// CheckLike answers asynchronously on device, so this returns the result stored before the new
	/// request, and Unknown on the first call.
	/// </summary>
	public bool IsLiked(){
		CheckLike();
		LikeInformation result = LikeRequestResult;
		return result == LikeInformation.Likes;
	}
	
	public void SendOpenGraphEvent(OpenGraphEvents ogEvent, object actionObject, object optionalObject = null, System.Action<bool> loginCallback = null)
	{
		// Off the main thread, a call with the event and both objects is scheduled on the main
		// thread.
		if (!TaskManager.Instance.IsMainThread()) {
			TaskManager.Instance.DoInMainThread(delegate() {
				SendOpenGraphEvent(ogEvent, actionObject, optionalObject);
			});
			return;
		}
		CreateFBObject(ogEvent, actionObject, optionalObject, loginCallback);
	}

	/// <summary>
	/// On a formatting exception the format string comes back unchanged: "{0} {1}" with one
	/// argument returns "{0} {1}".
	/// </summary>
	public static string SafeFormat(string fmt, params object[] pars) {
		string ret;
		try {
			ret = string.Format(fmt, pars);
		} catch (System.Exception e) {
			Debug.LogError("Exception while formatting FBOG string: " + e.ToString());
			ret = fmt;
		}
		return ret;
	} 

	/// <summary>
	/// Builds a story dictionary (url, title, description, image, data) for the event and
	/// serializes it into the "object" field of a POST to "/me/objects/{namespace}:{type}". In the
	/// editor it is only logged. Explicit events (survival wins, level up, got card, achievement)
	/// are queued only after LoginAndPerformAction succeeds; the others are queued directly.
	/// </summary>
	private void CreateFBObject(OpenGraphEvents ogEvent, object actionObject, object optionalObject, System.Action<bool> loginCallback)
	{
		Dictionary<string, string> objectDict = new Dictionary<string, string>();
		string currentAction = string.Empty;
		string currentObject = string.Empty;
		string link = "/me/objects/" + AppNamespace + ":";
		bool isExplicit = false;

		Dictionary<string, object> storyObject = new Dictionary<string, object>();
		if (ogEvent != OpenGraphEvents.NONE) {
			storyObject[PROP_APP_URL] = APP_URL;
			switch (ogEvent) {
			case OpenGraphEvents.WIN_STORY_LEVEL: {
					if (actionObject != null) {
						link += LEVEL;
						LevelStatistic levelStat = actionObject as LevelStatistic;
						if (levelStat != null) {
							// Without LevelSL, the key is built from LevelKey: "Forest3" becomes
							// "#FOREST3_NAME", and "Boss1" becomes "#LEVEL_BOSS1_NAME".
							string title = Localization.instance.Get((levelStat.LevelSL == null ? ((!levelStat.LevelKey.Contains("Boss")) ? "#" : "#LEVEL_") + levelStat.LevelKey.ToUpper() + "_NAME" : levelStat.LevelSL.name));
							string desc = Localization.instance.Get((levelStat.LevelSL == null ? string.Empty : levelStat.LevelSL.description));

							// Story levels use their own key for the image; random and survival
							// modes switch to shared images and replace the title and description.
							if (!levelStat.Mode.IsSurvival() && !levelStat.Mode.IsRandom()) {
								storyObject[PROP_IMAGE_URL] = APP_CDN + levelStat.LevelKey.ToLower() + ".jpg";
							} else {
								if (levelStat.Mode.IsRandom() && !levelStat.Mode.IsSurvival()) {
									string randomPicPostfix = string.Empty;
									// The map pattern picks the grind image suffix, so Prime1
									// gives "grind_prime.jpg". An unlisted pattern keeps the empty
									// suffix, giving "grind.jpg".
									switch (levelStat.LevelSL.mapPattern) {
									case MapPatterns.Health:
									case MapPatterns.Health1:
										randomPicPostfix = "_enemy";
										break;
									case MapPatterns.Health2:
										randomPicPostfix = "_expl";
										break;
									case MapPatterns.Prime:
									case MapPatterns.Prime1:
										randomPicPostfix = "_prime";
										break;
									case MapPatterns.Prime2:
										randomPicPostfix = "_prime";
										break;
									case MapPatterns.SurvivalHealth:
									case MapPatterns.SurvivalPrime:
										randomPicPostfix = "_surv";
										break;
									}
									storyObject[PROP_IMAGE_URL] = "https://cdn.game.example/prods/images/ograph/" + "grind" + randomPicPostfix + ".jpg";
									title = Localization.instance.Get("#FBOG_WIN_RANDOM_HEADER");
									desc = SafeFormat(Localization.instance.Get("#FBOG_WIN_RANDOM_BODY"), levelStat.Score);
								} else if (levelStat.Mode.IsSurvival()) {
									// For survival, optionalObject is the wave count and must be a
									// boxed int; otherwise the cast throws.
									isExplicit = true;
									storyObject[PROP_IMAGE_URL] = "https://cdn.game.example/prods/images/ograph/" + "survival.jpg";
									title = SafeFormat(Localization.instance.Get("#FBOG_WIN_SURVIVAL_HEADER"), (int)optionalObject);
									desc = Localization.instance.Get("#FBOG_WIN_SURVIVAL_BODY");
								}
							}
							storyObject[PROP_TITLE] = title;
							storyObject[PROP_DESCR] = desc;

							Dictionary<string, string> data = new Dictionary<string, string>();
							storyObject[PROP_DATA] = data;

							// Only Normal and Hard add a difficulty entry.
							if (levelStat.Mode == GameModes.Normal) {
								data[PROP_DIFFICULTY] = Localization.instance.Get("#NORMAL");
							} else
							if (levelStat.Mode == GameModes.Hard) {
								data[PROP_DIFFICULTY] = Localization.instance.Get("#HEROIC");
							}
							// A boss key in a non-random mode wins over every other branch.
							// Survival then records the wave count and chooses story or grind by
							// IsRandom. Other random modes map RandomEasy to easy and everything
							// else to medium.
							if (!levelStat.Mode.IsRandom() && levelStat.LevelKey.Contains("Boss")) {
								currentAction = WIN_BOSS_LEVEL;
							} else if (levelStat.Mode.IsSurvival()) {
								data[PROP_WAVESCOUNT] = optionalObject.ToString();
								if (!levelStat.Mode.IsRandom()) { // story survival
									currentAction = WIN_STORY_SURVIVAL;
								} else { // grind survival
									currentAction = WIN_GRIND_SURVIVAL;
								}
							} else if (levelStat.Mode.IsRandom()) { //grind
								switch (levelStat.Mode) {
								case GameModes.RandomEasy:
									data[PROP_GRIND_DIFFICULTY] = Localization.instance.Get("#RANDOMEASY");
									break;
								default:
									data[PROP_GRIND_DIFFICULTY] = Localization.instance.Get("#RANDOMMEDIUM");
									break;
								}
								currentAction = WIN_GRIND_LEVEL;
							} else {
								currentAction = WIN;
							}
							currentObject = LEVEL;
						}
					}
					break;
				}
			// The header receives actionObject's string form, such as a level number.
			case OpenGraphEvents.LEVEL_UP: {
					if (actionObject != null) {
						isExplicit = true;
						link += LEVEL_UP;
						if (actionObject != null) {
							storyObject[PROP_TITLE] = SafeFormat(Localization.instance.Get("#FBOG_LEVEL_HEADER"), actionObject.ToString());
							storyObject[PROP_DESCR] = Localization.instance.Get("#FBOG_LEVEL_BODY");
							storyObject[PROP_IMAGE_URL] = "https://cdn.game.example/prods/images/ograph/" + "level_up.jpg";
						} else {
							return;
						}
						currentAction = LEVELUP;
						currentObject = LEVEL_UP;
					}
					break;
				}
			case OpenGraphEvents.EVOLVE_CARD: {
					if (actionObject != null) {
						link += CARD;
						Card card = actionObject as Card;
						if (actionObject != null) {
							storyObject[PROP_TITLE] = SafeFormat(Localization.instance.Get("#FBOG_EVOLVE_HEADER"), card.Params.Title);
							storyObject[PROP_DESCR] = SafeFormat(Localization.instance.Get("#FBOG_EVOLVE_BODY"), card.Params.Title);
							storyObject[PROP_IMAGE_URL] = APP_CDN + card.Key.ToString().ToLower() + ".jpg";
						} else {
							return;
						}
						currentAction = FacebookManager.EVOLVE;
						currentObject = CARD;
					}
					break;
				}
			case OpenGraphEvents.FUSE_CARD: {
					if (actionObject != null) {
						link += CARD;
						Card card = actionObject as Card;
						if (actionObject != null) {
							storyObject[PROP_TITLE] = SafeFormat(Localization.instance.Get("#FBOG_FUSE_HEADER"), card.Params.Title);
							storyObject[PROP_DESCR] = Localization.instance.Get("#FBOG_FUSE_BODY");
							storyObject[PROP_IMAGE_URL] = APP_CDN + card.Key.ToString().ToLower() + ".jpg";
						} else {
							return;
						}
						currentAction = FUSE;
						currentObject = CARD;
					}
					break;
				}
			// Nothing is queued when actionObject is not a Card or its title is empty.
			case OpenGraphEvents.GOT_CARD: {
					if (actionObject != null) {
						isExplicit = true;
						link += CARD;
						Card card = actionObject as Card;
						if (card != null && !string.IsNullOrEmpty(card.Params.Title)) {
							storyObject[PROP_TITLE] = SafeFormat(Localization.instance.Get("#FBOG_GOTCARD_NORMAL_HEADER"), card.Params.Title);
							storyObject[PROP_DESCR] = Localization.instance.Get("#FBOG_GOTCARD_NORMAL_BODY");
							storyObject[PROP_IMAGE_URL] = APP_CDN + card.Key.ToString().ToLower() + ".jpg";
						} else {
							return;
						}
						currentAction = GOT_CARD;
						currentObject = CARD;
					}
					break;
				}
			case OpenGraphEvents.BUY_TALENT: {
					if (actionObject != null) {
						link += TALENT;
						Talent talent = actionObject as Talent;
						if (actionObject != null) {
							// The talent's title and description keys come from the first entry of
							// TalentSL.description.
							string talTitle = Localization.instance.Get(talent.TalentSL.description[0].locKey);
							string talDesc = Localization.instance.Get(talent.TalentSL.description[0].locKeyDescr);
							storyObject[PROP_TITLE] = SafeFormat(Localization.instance.Get("#FBOG_TALENT_HEADER"), talTitle);
							storyObject[PROP_DESCR] = SafeFormat(Localization.instance.Get("#FBOG_TALENT_BODY"), talDesc);
							storyObject[PROP_IMAGE_URL] = APP_CDN + talent.TalentSL.icon.ToLower() + ".jpg";
						} else {
							return;
						}
						currentAction = BUY_TALENT;
						currentObject = TALENT;
					}
					break;
				}
			case OpenGraphEvents.EARN_ACHIEVEMENT: {
					if (actionObject != null) {
						isExplicit = true;
						link += ACHIEVEMENT;
						Achieve achieve = actionObject as Achieve;
						if (actionObject != null) {
							storyObject[PROP_TITLE] = achieve.Params.Title;
							storyObject[PROP_DESCR] = SafeFormat(Localization.instance.Get("#FBOG_ACHIEVEMENT_BODY"),
								 achieve.Params.Title,  RemoveTags(achieve.Params.Description));
							storyObject[PROP_IMAGE_URL] = APP_CDN + achieve.Params.AchieveSL.icon.ToLower() + ".jpg";
						} else {
							return;
						}
						currentAction = EARN_ACHIEVE;
						currentObject = ACHIEVEMENT;
					}
					break;
				}
			}

			// The nested data dictionary is serialized together with the story, so it becomes a
			// JSON object inside it.
			string justJson = Json.Serialize(storyObject);
			
			if (FacebookManager.DebugLog) {
				Debug.Log("FBOG Story Object with Action: " + currentAction + " object: " + currentObject + " JSON: " + justJson);
			}
			
			if (!Application.isEditor) {
				objectDict.Add(PROP_OBJECT, justJson);
				if (isExplicit) {
					Debug.Log("FBOG: posting explicit");
					if (!FB.IsLoggedIn) {
						Debug.Log("FBOG: need login");
					}
					// When already logged in, this delegate runs at once; otherwise it runs 1.5 s
					// after a successful login. Success is reported here after queueing, and the
					// second delegate acts only on failure.
					LoginAndPerformAction(delegate() {
						_executionQueue.Enqueue(new InvocationObject(link, currentAction, currentObject, CreateFBObjectDelegate, objectDict, isExplicit));
						if (loginCallback != null) {
							loginCallback(true);
						}
					}, delegate(bool result) {
						if (!result) {
							if (loginCallback != null) {
								loginCallback(false);
							}
						}
					});
				} else {
					_executionQueue.Enqueue(new InvocationObject(link, currentAction, currentObject, CreateFBObjectDelegate, objectDict, isExplicit));
				}
			}
		}
	}


	/// <summary>
	/// Handles the object-creation response. The first run of digits in the raw result becomes the
	/// object id: {"id":"123456"} gives "123456". With no digits, Match has index 0 and length 0,
	/// the substring is empty and the "not matched" branch runs.
	/// </summary>
	private void CreateFBObjectDelegate(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.Error)){
			Debug.Log ("FBOG delegate error: " + result.Error + "\n" + result.RawResult);
		} else {
			string objectId = result.RawResult;
			if (!string.IsNullOrEmpty(objectId)) {
				Match m = Regex.Match(objectId, @"[0-9]+");
				objectId = objectId.Substring(m.Index, m.Length);
				if (!string.IsNullOrEmpty(objectId)) {
					// _currentInvocation still holds the request whose response this is, because
					// it is cleared only at the end of this method.
					string link = "/me/" + AppNamespace + ":" + _currentInvocation.CurrentAction;
					Dictionary<string, string> storyObject = new Dictionary<string, string>();
					storyObject.Add(_currentInvocation.CurrentObject, objectId);

					if (_currentInvocation.IsExplicit) {
						// Only invocations queued as explicit add this property to the story post.
						storyObject.Add("fb:explicitly_shared", "true");
					}

					Debug.Log ("FBOG Post Story with Action: " + _currentInvocation.CurrentAction + " object: " + _currentInvocation.CurrentObject + " link: " + link);

					// The story post bypasses the queue and _currentInvocation, so the next queued
					// object can start while it is pending; its response is only logged.
					ExecuteFBAPI(new InvocationObject(link, _currentInvocation.CurrentAction, _currentInvocation.CurrentObject,
					                 delegate (IGraphResult response){
						Debug.Log ("FBOG responce: " + response.RawResult);
					}
					, storyObject, false));
				} else {
					if (DebugLog) {
						Debug.Log("FBOG - objID not matched");
					}
				}
			} else {
				if (DebugLog) {
					Debug.Log("FBOG - objID is null");
				}
			}
		}
		// Cleared on every path, errors included, so Update can start the next queued request.
		_currentInvocation = null;
	}
	InvocationObject _currentInvocation = null;

	/// <summary>
	/// Sends the query as POST fields. A synchronous exception frees the in-flight slot so the
	/// queue does not stall; failures that come back asynchronously reach the invocation's delegate
	/// instead.
	/// </summary>
	private void ExecuteFBAPI(InvocationObject invocation)
	{
		try {
			FB.API(invocation.Link, Facebook.Unity.HttpMethod.POST,invocation.FBDelegate,invocation.Query);
		}
		catch(System.Exception e )
		{
			Logger.LogInfo(e.Message);
			if (invocation == _currentInvocation) {
				_currentInvocation = null;
			}
		}
	}

	/// <summary>
	/// Shares only while logged in; otherwise it reports false. The current UTC time and user id
	/// are added to the link as query values, which DeepLinkCallback looks for when the link is
	/// opened. Without a link, the app link plus the user id is used.
	/// </summary>
	public void FeedEvent(string link, string linkName, string linkCaption, string linkDescription, string picture, System.Action<bool> callbackAction = null)
	{
		if (FB.IsLoggedIn) {
			sharingCreatedTimeForEvent = System.Convert.ToString(DateTime.UtcNow.ToBinary());
			userIDForEvent = Instance.UserId;

			var link1Url = !string.IsNullOrEmpty(link) ? link : (AppLink + UserId);
			{
				var link1UrlWidthLinkInfo=link1Url+"&"+SHARING_TIME_PARAM_NAME+"="+sharingCreatedTimeForEvent+"&"+USER_ID_PARAM_NAME+"="+userIDForEvent;
				Debug.Log("Link after add info in sharing is "+link1UrlWidthLinkInfo);
				try {
					// In the editor, success is reported without sharing anything.
					if (Application.isEditor) {
						callbackAction(true);
						return;
					}
					FacebookDelegate<IShareResult> shareResultsCallback = delegate(IShareResult result) {
						if (!string.IsNullOrEmpty(result.Error)) {
							Logger.LogWarning("FeedEvent Error: " + result.Error);
							if (callbackAction != null) {
								callbackAction(false);
							}
						} else {
							Logger.LogInfo("FeedEvent Result: " + result.RawResult);
							if (callbackAction != null) {
								// Success means the raw result contains "id".
								callbackAction(result.RawResult.Contains("id"));
							}
						}
					};
					// Both link and picture must form absolute URIs; a constructor exception is
					// caught below and reported as false.
					FB.FeedShare(string.Empty, new System.Uri(link1UrlWidthLinkInfo), linkName, linkCaption, linkDescription, new System.Uri(picture), string.Empty,
					             shareResultsCallback);
				}
				catch (System.Exception e) {
					Logger.LogWarning(e.Message);
					if (callbackAction != null) {
						callbackAction(false);
					}
				}
			}
		}
		else {
			if (callbackAction != null) {
				callbackAction(false);
			}
		}
	}

	/// <summary>
	/// With no network, a message box is shown and false is reported. When logged in, the action
	/// runs at once and callback is not invoked. Otherwise the action runs after a successful
	/// login, and a failed login reports false.
	/// </summary>
	public void LoginAndPerformAction(Action action, Action<bool> callback)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Debug.Log ("FB: showing net error dialog");
			MessageBoxManager.Instance.Show(Localization.instance.Get ("#MSGBOX_FACEBOOK_TITLE"), Localization.instance.Get("#NET_ERROR"), null, Localization.instance.Get("#OK"), null, null, true);
			if (callback != null) {
				callback(false);
			}
			return;
		}

		if (FB.IsLoggedIn) {
			action();
		} else {
			FBLogin(delegate(bool result){
				if (result) {
					StartCoroutine(DelayAction(action, callback));
				} else {
					if (callback != null) {
						callback(false);
					}
				}
			});
		}
	}

	/// <summary>
	/// The UI camera stays locked during the 1.5 s wait; the finally block unlocks it even if the
	/// action throws.
	/// </summary>
	private IEnumerator DelayAction(Action action, Action<bool> callback) {
		GUIUtils.LockUICamera();
		try {
			yield return new WaitForSeconds(1.5f);
			action();
		}
		finally {
			GUIUtils.LockUICamera(false);
		}
		yield return true;
	}

	/// <summary>
	/// The same callback reports the share result through FeedEvent and login or network failures
	/// through LoginAndPerformAction.
	/// </summary>
	public void LoginAndFeedEvent(string link, string linkName, string linkCaption, string linkDescription, string picture, Action<bool> callback)
	{
		LoginAndPerformAction(delegate() {
			FeedEvent(link, linkName, linkCaption, linkDescription, picture, callback);
		}, (callback)
		);
	}


	/// <summary>
	/// FB Life cycle start
	/// </summary>
	private void FBInitHandler()
	{
		Debug.Log("FBInitHandler");
		_isFBInitialized = true;

		// Unless the user logged out, a /me request is sent without a callback, so its result is
		// not read here.
		if (PlayerPrefs.GetInt("FBLogout", 0) != 1)
		{
			FB.API("/me?fields=id,first_name", HttpMethod.GET);
		}
	}
	
	/// <summary>
	/// Takes no action for either value of isGameShown.
	/// </summary>
	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
		}
	}
}
