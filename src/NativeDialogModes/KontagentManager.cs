/*
 * Wraps an analytics session for the game in a single scene component that starts on Awake, picks
 * a test or production key, and forwards device data, custom events and revenue to an
 * IKontagentImplementation. During Awake it first starts the session, then reads an optional XML
 * update package, which ProcessXmlUpdate validates and unpacks into a map of named files.
 * MergePreferences then merges the "preferences_update" file into the global preferences. Event
 * sending is marshalled onto the main thread, and tutorial steps are deduplicated through
 * PlayerPrefs flags so that each is reported only once on a device.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;
using System.Text;
using System.IO.Compression;

using com.fenbenix.td.model;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;


/// <summary>
/// Platform-side operations the manager calls through its _impl field; Awake creates the one used
/// here, so no method may be called before Awake has run.
/// </summary>
internal interface IKontagentImplementation {
    void EnableDebug();
    void DisableDebug();
    /// <summary>
    /// The bool is true only for the test key; in that case the manager then calls DisableDebug.
    /// </summary>
    void StartSession(string key, bool debug);
    void StopSession();

    void SendDeviceInformation(Dictionary<string, string> data);
    void CustomEvent(string eventName, Dictionary<string, string> eventParams);
    void RevenueTracking(int value, Dictionary<string, string> revenueData);
    void SetUserId(string id);
}

public class KontagentManager : BaseMediator {
    /// <summary>
    /// The root element of an XML update package must carry exactly this value in its "version"
    /// attribute, or the whole package is rejected.
    /// </summary>
    public const string GLOBAL_VERSION = "3";

    /// <summary>
    /// KN_ values are used as the event name in the SendCustomEvent calls shown here, KE_ values as
    /// st1 and KO_ values as st2.
    /// </summary>
    public const string KN_LEVEL = "level";
    public const string KN_WIN = "win";
    public const string KN_LOSS = "loss";
    public const string KN_EXIT = "exit";
    public const string KN_RESET = "reset";
    public const string KN_EXP = "exp";
    public const string KN_CARD = "card";
    public const string KN_PURCHASE = "purchase";
    public const string KN_SELL = "sell";
    public const string KN_DECLINE = "decline";
    public const string KN_FIRSTBUY = "first_buy";
    public const string KN_EVOLUTION = "evolution";
    public const string KN_FUSION = "fusion";
    public const string KN_STEP = "step";
    public const string KN_ACHIEVEMENT = "achievement";
    public const string KN_CONNECT = "connect";
    public const string KN_LIKE_REWARD = "likereward";
    public const string KN_APPLICATION_PAGE = "applicationpage";
    public const string KN_SHARING_REWARD = "sharingreward";
    public const string KN_LOCAL_NOTIFICATION = "localnotification";
    public const string KN_REMOTE_NOTIFICATION = "remotenotification";
    public const string KN_DOWNLOAD_PROGRESS = "downloadprogress";
    public const string KN_DOWNLOAD_ERROR = "downloaderror";
    public const string KN_DOWNLOAD_STARTUP_BUNDLES = "downloadstartupbundles";
    public const string KN_DOWNLOAD_FINISHED = "downloadfinished";
    public const string KN_FACEBOOK_APP_LOGIN_FAILED = "facebookapploginfailed";
    public const string KN_FACEBOOK_APP_LOGIN_DIALOG = "facebookapplogindialog";
    public const string KN_FACEBOOK_APP_LOGGED_IN = "facebookapploggedin";

    public const string KE_PROGRESS = "Progress";
    public const string KE_CARDS = "Cards";
    public const string KE_MONETIZATION = "Monetization";
    public const string KE_STARS = "Stars";
    public const string KE_SILVER = "Silver";
    public const string KE_CRAFT = "Craft";
    public const string KE_TUTORIAL = "Tutorial";
    public const string KE_FACEBOOK = "Facebook";
    public const string KE_APP_LAUNCH = "AppLaunch";

    public const string KO_LEVEL = "Level";
    public const string KO_CAMPAIGN = "Campaign";
    public const string KO_FARM = "Farm";
    public const string KO_EXP = "Experience";
    public const string KO_TOWER = "Tower";
    public const string KO_MAGIC = "Magic";
    public const string KO_UPGRADE = "Upgrade";
    public const string KO_SILVER = "Silver";
    public const string KO_STARS = "Stars";
    public const string KO_OFFER = "Offer";
    public const string KO_FIRST = "First";
    public const string KO_BOOSTER = "Booster";
    public const string KO_CHEST = "ShopChest";
    public const string KO_TALENTS = "Talents";
    public const string KO_CRAFT = "Craft";
    public const string KO_EVOL = "Evolution";
    public const string KO_FUSE = "Fusion";
    public const string KO_BUFF = "Buff";
    public const string KO_ACHIEVEMENT = "Achievement";
    public const string KO_PAID_STAGE = "PaidStage";
    public const string KO_TALENTS_UNLOCK = "TalentsUnlock";
    public const string KO_ARENA = "Arena";
    public const string KO_TUTORIAL_SKIP = "SkipTutorial";

    const string TEST_API_KEY = "YOUR_KONTAGENT_TEST_API_KEY";
    const string PROD_API_KEY = "YOUR_KONTAGENT_PROD_API_KEY";

    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject, so this stays the
    /// single live manager.
    /// </summary>
    static KontagentManager _instance;

    /// <summary>
    /// Files unpacked from the XML update, keyed by their "name" attribute; it is replaced as a
    /// whole only after a package is fully valid, and cleared if the preferences merge fails.
    /// </summary>
    Dictionary<string, string> _updatedXML = new Dictionary<string, string>();
    /// <summary>
    /// Persisted under "PROFILE_ID_KEY"; an empty value means no profile has been reported yet on
    /// this device.
    /// </summary>
    string _profileId = string.Empty;
    IKontagentImplementation _impl;

    [SerializeField]
    bool DebugEvents;
    [SerializeField]
    bool LocalTextUpdateXML;


    /// <summary>
    /// Maps card keys to tutorial step ids for ConditionalSendTutorialCard; a key that is not
    /// listed sends nothing.
    /// </summary>
    static Dictionary<string, string> _cardMap = new Dictionary<string, string>() {
        { "L_Poison_tower", "1_Poison_tower" },
        { "L_Air_tower", "2_Slingshot" },

        { "Cone_tower", "3_Fire_tower" },

        { "Stone_tower", "4_Stone" },
        { "Damage_enchant", "4_Force_sign" },
        { "L_Shoot_tower", "4_Wooden_tower"},
        { "Silver4", "4_Silver" },


        { "Frost_magic", "5_Ice_storm" },
        { "Speed_enchant", "5_Wind_sign" } };


    /// <summary>
    /// Chooses the test or production session key and whether Awake reads "XMLUpdate" or
    /// "LiveXMLUpdate".
    /// </summary>
    bool _test;

    public static bool Exists { get; private set; }

    /// <summary>
    /// Looks up a GameObject named "KontagentManager" only while no instance is cached, and updates
    /// Exists to match the lookup result.
    /// </summary>
    public static KontagentManager Instance {
        get {
            if (_instance == null) {
                GameObject kmi = GameObject.Find("KontagentManager");

                if (kmi != null) {
                    _instance = kmi.GetComponent<KontagentManager>();
                    Exists = true;
                } else {
                    Exists = false;
                }
            }
            return _instance;
        }
    }

    static string _kontagentDynamicValueForKey(string keyName) {
        return "DEFAULT_VALUE";
    }

    /// <summary>
    /// "DEFAULT_VALUE" is the sentinel Awake checks for "no update available". Only in the editor,
    /// with LocalTextUpdateXML set and the key "XMLUpdate", is a local test patch loaded from
    /// Resources and returned in its place.
    /// </summary>
    public string DynamicValueForKey(string key) {
        if (Application.isEditor) {
            if (key == "XMLUpdate" && LocalTextUpdateXML) ///< Only used for the editor
            {
                TextAsset asset = (TextAsset)Resources.Load("TextResources/Test/KTPatchTest");
                string textAsString = asset.text;
                Resources.UnloadAsset(asset);

                return textAsString;
            } else {
                return "DEFAULT_VALUE";
            }
        } else {
            return _kontagentDynamicValueForKey(key);
        }
    }

    /// <summary>
    /// Renames level keys for reporting, e.g. "Level12" becomes "Stage12"; a key must be longer
    /// than five characters, so "Level" alone and null or empty keys come back unchanged.
    /// </summary>
    public static string ConvertLevelKey(string key) {
        if (String.IsNullOrEmpty(key)) {
            return key;
        }
        if (key.Length > 5 && key.Substring(0, 5) == KO_LEVEL) {
            return "Stage" + key.Substring(5);
        }
        return key;
    }

    /// <summary>
    /// Extra data attached to progress and tutorial events; it needs ProfileManager to already hold
    /// a profile.
    /// </summary>
    public static Dictionary<string, string> GetProgressLevelDictionary() {
        Profile p = ProfileManager.Instance.Profile;

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("progress_level", ConvertLevelKey(p.ProgressLevel));
        dict.Add("last_level", ConvertLevelKey(p.LastLevel));

        return dict;
    }

    /// <summary>
    /// Returns the cached instance without a scene lookup, so it is null before Awake and does not
    /// update Exists.
    /// </summary>
    public static KontagentManager ForceInstance {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// Returns false only when the "preferences_update" file fails to deserialize or merge; Awake
    /// then discards every updated file, so GetUpdatedXml returns null for all names.
    /// </summary>
    bool MergePreferences() {
        if (_updatedXML.ContainsKey("preferences_update") == true) {
            try {
                PreferencesSL newPreferences = SerializeUtility.XmlStr2Obj(_updatedXML["preferences_update"], typeof(PreferencesSL)) as PreferencesSL;
                GlobalPreferences.Instance.MergeWith(newPreferences);
                return true;
            } catch (Exception e) {
                Debug.Log("Kontagent: error loading and merging preferences : " + e.Message);
                return false;
            }
        } else {
            return true; ///< not having this attribute is not a problem, and means the preferences are ready to use.
        }
    }

    /// <summary>
    /// The API key comes from global preferences, with the constant as fallback, so a merged
    /// preferences update can change it. In test mode the session is started with debug set to
    /// true.
    /// </summary>
    void StartSession() {
        if (_test) {
            string key = "kontagentTest";
            if (AndroidUtils.IsTvMode()) {
                key = "androidTVkontagentProd";
            }
            _impl.StartSession(GlobalPreferences.Instance.GetValue(key, TEST_API_KEY).ToString(), true);
            _impl.DisableDebug();
        } else {
            string key = "kontagentProd";
            if (AndroidUtils.IsTvMode()) {
                key = "androidTVkontagentProd";
            }
            _impl.StartSession(GlobalPreferences.Instance.GetValue(key, PROD_API_KEY).ToString(), false);
        }
    }

    /// <summary>
    /// The order matters: _impl must exist before StartSession, and ProcessXmlUpdate must fill
    /// _updatedXML before MergePreferences reads it.
    /// </summary>
    public override void Awake() {
        if (_instance != null) {
            GameObject.Destroy(gameObject);
            return;
        }

        _impl = new KontagentNativeImplementation();
        Exists = true;
        _instance = this;


        base.Awake();

        _profileId = PlayerPrefs.GetString("PROFILE_ID_KEY", string.Empty);

        // A stored "useTestKontagent" PlayerPrefs value, written by Restart, overrides the global
        // default.
        bool useTestKontagent = GlobalPreferences.UseTestKontagent;
        if (PlayerPrefs.HasKey("useTestKontagent")) {
            useTestKontagent = (PlayerPrefs.GetInt("useTestKontagent") == 1);
        }
        _test = useTestKontagent;

        StartSession();

        ConsoleManager.SetDebugText("No XML update");

        string xmlKey = _test ? "XMLUpdate" : "LiveXMLUpdate";

        string xmlUpdate = DynamicValueForKey(xmlKey);
        if (xmlUpdate != "DEFAULT_VALUE") {
            ProcessXmlUpdate(xmlUpdate);
        }

        if (MergePreferences() == false) {
            _updatedXML.Clear();
        }

        // Without a stored profile, device information is sent with null data; otherwise it is
        // resent through a forced UpdateProfileId, even though the id is unchanged.
        if (_profileId == string.Empty) {
            Debug.Log("Sending empty Kontagent CPU");
            _impl.SendDeviceInformation(null);
        } else {
            Debug.Log("Refreshing Kontagent CPU - has profileID of " + _profileId);

            UpdateProfileId(_profileId, true);
        }
    }

    public void SetSocialId(string id) {
        _impl.SetUserId(id);
    }

    /// <summary>
    /// Ignores null, empty and the placeholder "StartId"; an id equal to the stored one is skipped
    /// unless forceUpdate is set. The id is persisted before sending so the next launch can resend
    /// it from Awake.
    /// </summary>
    public void UpdateProfileId(string profileId, bool forceUpdate = false) {
        if (string.IsNullOrEmpty(profileId) || profileId == "StartId") {
            return;
        }

        if (!forceUpdate && profileId == _profileId) {
            return;
        }

        _profileId = profileId;
        PlayerPrefs.SetString("PROFILE_ID_KEY", _profileId);

        Logger.LogInfo("Updating Kontagent deviceInfo with profileID " + _profileId);


        Dictionary<string, string> cpu = new Dictionary<string, string>();
        cpu["profileID"] = profileId;
        cpu["unityID"] = SystemInfo.deviceUniqueIdentifier;
        cpu["keychainID"] = KeychainUUID.GetUUID();

        // Device ids go into a JSON string under "data", and the build version from preferences
        // (default "1.1") goes under "v_maj".
        Dictionary<string, string> package = new Dictionary<string, string>();
        package["v_maj"] = GlobalPreferences.Instance.GetValue("buildVersion", "1.1").ToString();
        package["data"] = SerializeUtility.Obj2JsonStr(cpu);
        _impl.SendDeviceInformation(package);
    }

    /// <summary>
    /// Does nothing when the mode is unchanged. Otherwise it persists the new mode for future
    /// launches, restarts the session with the matching key and re-sends the profile id to the new
    /// session.
    /// </summary>
    public void Restart(bool test) {
        if (_test != test) {
            _test = test;
            PlayerPrefs.SetInt("useTestKontagent", test ? 1 : 0);

            if (DebugEvents) {
                Debug.Log("Restarting Kontagent to " + ((_test) ? "test" : "production") + " mode");
            }
            _impl.StopSession();
            StartSession();

            UpdateProfileId(_profileId, true);
        }
    }

    public enum CardPhase { Display, Taken };

    /// <summary>
    /// For example, "Cone_tower" sends "3_Fire_tower" on Display and "3_Fire_tower_next" on Taken.
    /// </summary>
    public void ConditionalSendTutorialCard(string key, CardPhase phase) {
        string val;
        if (!_cardMap.TryGetValue(key, out val)) {
            return;
        }

        if (phase == CardPhase.Taken) {
            val += "_next";
        }
        SendTutorialEvent(val, "");
    }

    /// <summary>
    /// Calls from other threads are re-queued on the main thread, where PlayerPrefs is used.
    /// </summary>
    public void SendTutorialEvent(string id, string suffix = "") {
        if (String.IsNullOrEmpty(id)) {
            return;
        }
		
        if(!TaskManager.Instance.IsMainThread())
        {
			TaskManager.Instance.DoInMainThread(delegate(){
				SendTutorialEvent(id, suffix);
			});
			return;
        }

        var kontagentEventKey = id + suffix;
        // The flag is set before the event is sent, so each id and suffix combination is reported
        // at most once per device, even if sending fails.
        string keyKA = "KA_" + kontagentEventKey;
        if (PlayerPrefs.HasKey(keyKA) && PlayerPrefs.GetInt(keyKA) == 1) {
            if (DebugEvents) {
                Debug.Log("Kontagent event " + kontagentEventKey + " already reported, skipping");
            }
            return;
        }
        PlayerPrefs.SetInt(keyKA, 1);


        // The first stage start also sends a level progress event ahead of the tutorial step.
        if (kontagentEventKey == "1_Stage_1_start") {
            SendCustomEvent(KN_LEVEL, KE_PROGRESS, KO_LEVEL, "-", ProfileManager.Instance.Profile.Level.ToString(), "1", GetProgressLevelDictionary());
        }

        if (DebugEvents) {
            Debug.Log("KONTAGENT TUTORIAL: " + kontagentEventKey);
        }
        SendCustomEvent(KN_STEP, KE_TUTORIAL, kontagentEventKey, "--", "1", ProfileManager.Instance.Profile.Level.ToString(), GetProgressLevelDictionary());

    }

    /// <summary>
    /// The main-thread hop only happens when a TaskManager exists. Otherwise the call continues on
    /// the current thread.
    /// </summary>
    public void SendCustomEvent(string kEvent, string st1 = null, string st2 = null, string st3 = null, string v = null, string l = null, System.Object data = null) {
        if(TaskManager.Exists &&!TaskManager.Instance.IsMainThread())
        {
			TaskManager.Instance.DoInMainThread(delegate(){
				SendCustomEvent(kEvent, st1, st2, st3, v, l, data);
			});
			return;
        }
		
        if (String.IsNullOrEmpty(kEvent)) {
            return;
        }

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        // Null or empty string parameters are sent as a single space rather than being left out,
        // so all six keys are always present.
        parameters.Add("st1", String.IsNullOrEmpty(st1) ? " " : st1);
        parameters.Add("st2", String.IsNullOrEmpty(st2) ? " " : st2);
        parameters.Add("st3", String.IsNullOrEmpty(st3) ? " " : st3);
        parameters.Add("v", String.IsNullOrEmpty(v) ? " " : v);
        parameters.Add("l", String.IsNullOrEmpty(l) ? " " : l);
        parameters.Add("data", SerializeUtility.Obj2JsonStr(data));

        _impl.CustomEvent(kEvent, parameters);

        Logger.LogInfo("SendCustomEvent: " + kEvent
                                    + " st1 " + parameters["st1"]
                                    + " st2 " + parameters["st2"]
                                    + " st3 " + parameters["st3"]
                                    + " v " + parameters["v"]
                                    + " l " + parameters["l"]
                                    + " data " + parameters["data"]);

        // Only dictionary data is logged entry by entry, and entries with a null key or value are
        // skipped.
        if (data != null && data is Dictionary<string, string>) {
            Dictionary<string, string> d = data as Dictionary<string, string>;
            foreach (KeyValuePair<string, string> kvp in d) {
                if (kvp.Key != null && kvp.Value != null) {
                    Logger.LogInfo(string.Format("    {0} = {1}", kvp.Key.ToString(), kvp.Value.ToString()));
                }
            }
        }
    }

    /// <summary>
    /// The extra data is serialized to a JSON string under "data", next to the revenue "type".
    /// </summary>
    public void TrackRevenue(int value, string type, Dictionary<string, string> opt_data) {
        Dictionary<string, string> revenueData = new Dictionary<string, string>();
        revenueData["type"] = type;
        revenueData["data"] = SerializeUtility.Obj2JsonStr(opt_data);

        _impl.RevenueTracking(value, revenueData);
    }

    /// <summary>
    /// Returns null when no update was loaded, when the name is not in the package, or after a
    /// failed preferences merge.
    /// </summary>
    public string GetUpdatedXml(string name) {
        if (_updatedXML.ContainsKey(name) == true) {
            return _updatedXML[name];
        } else {
            return null;
        }
    }

    /// <summary>
    /// Expects a root with "version" and "comment" attributes and "file" children that carry
    /// "name", "method" and "hash". Other child nodes are skipped. Any failure is logged and leaves
    /// the previous _updatedXML untouched.
    /// </summary>
    void ProcessXmlUpdate(string data) {
        try {
            Dictionary<string, string> updatedXML = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(data);

            XmlElement root = doc.DocumentElement;

            if (!root.HasAttribute("version")) {
                throw new Exception("Missing version attribute");
            }
            if (root.Attributes["version"].Value != GLOBAL_VERSION) {
                throw new Exception("Package version mismatch");
            }
            if (!root.HasAttribute("comment")) {
                throw new Exception("Missing comment attribute");
            }
            string comment = root.Attributes["comment"].Value;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Loaded XMLUpdate '{0}' files: ", comment);

            if (root.HasChildNodes) {
                for (int i = 0; i < root.ChildNodes.Count; ++i) {
                    XmlNode node = root.ChildNodes[i];
                    if (node.Name != "file") {
                        continue;
                    }

                    XmlElement elem = node as XmlElement;
                    if (!elem.HasAttribute("name") || !elem.HasAttribute("method") || !elem.HasAttribute("hash")) {
                        throw new Exception("Missing attribute(s) in file element");
                    }
                    string name = elem.Attributes["name"].Value;
                    string method = elem.Attributes["method"].Value;
                    string hash = elem.Attributes["hash"].Value;

                    // "z64" is the only accepted method: the element text is Base64-decoded, then
                    // decompressed.
                    if (method != "z64") {
                        throw new Exception("Unknown storage method");
                    }

                    // A repeated name rejects the entire package rather than letting the later
                    // file win.
                    if (updatedXML.ContainsKey(name)) {
                        throw new Exception("Duplicate file " + name);
                    }

                    byte[] compressedData = System.Convert.FromBase64String(elem.InnerXml.Trim());
                    byte[] data2 = NetUtility.Zip(compressedData, CompressionMode.Decompress);
                    string data2Hash = SerializeUtility.GetMd5Hash(data2);

                    // The hash attribute is compared with GetMd5Hash of the decompressed bytes, so
                    // a corrupted or altered file rejects the whole package.
                    if (hash != data2Hash) {
                        throw new Exception("Hash mismatch in " + name);
                    }
                    string str = Encoding.UTF8.GetString(data2);

                    updatedXML[name] = str;

                    sb.Append(name).Append(" ");
                }
            }
            // Assigned only after every file has passed, so a package is applied entirely or not
            // at all.
            _updatedXML = updatedXML;

            Debug.Log(sb.ToString());
            ConsoleManager.SetDebugText(comment);
        } catch (Exception ex) {
            Debug.Log("Error parsing XMLUpdate: " + ex.ToString());
            return;
        }
    }

    /// <summary>
    /// A duplicate instance destroyed in Awake never set _impl, so the null check keeps it from
    /// stopping the live session.
    /// </summary>
    void OnApplicationQuit() {
        if (_impl != null) {
            _impl.StopSession();
        }
    }
}

namespace NativeDialogModes {
    /// <summary>
    /// Explicit values fix the integer for each mode, so 0 maps to the web view dialog and 1 to the
    /// fast app switch share dialog.
    /// </summary>
    public enum eModes {
        WEBVIEW_DIALOG_MODE = 0,
        FAST_APP_SWITCH_SHARE_DIALOG = 1
    }
}
