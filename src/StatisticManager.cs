/*
 * StatisticManager is a Unity singleton component that forwards analytics events, device
 * information and revenue to an IKontagentImplementation, which is always the native class created
 * in Awake. Awake claims the singleton, chooses test or production mode from PlayerPrefs or global
 * preferences, starts a session, then optionally loads an XML update package obtained from
 * DynamicValueForKey, merges any preference override it carries, and finally sends device
 * information. Event methods move themselves to the main thread through TaskManager before
 * building the string dictionaries they pass on. ProcessXmlUpdate checks a versioned package of
 * compressed, hashed files and replaces _updatedXML only when the whole package passes;
 * MergePreferences and GetUpdatedXml read that map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using com.fenbenix.td.model;
using Logger = com.fenbenix.td.utils.Logger;

/// <summary>
/// Every member has an empty body, so each call StatisticManager routes through _impl returns
/// without sending anything.
/// </summary>
public class KontagentNativeImplementation : IKontagentImplementation
{
  public KontagentNativeImplementation() 
  {
  }

  public void EnableDebug() 
  {
  }

  public void DisableDebug() 
  {
  }

  public void StartSession(string key, bool debug) 
  {
  }

  public void StopSession() 
  {
  }

  public void SendDeviceInformation(Dictionary <string, string> data) 
  {
  }

  public void CustomEvent(string eventName, Dictionary<string, string> eventParams) 
  {
  }

  public void RevenueTracking(int value, Dictionary <string, string> revenueData) 
  {
  }

  public void SetUserId( string id )
  {
  }
}

public class StatisticManager : BaseMediator
{
  /// <summary>
  /// Set by Awake; Instance falls back to a scene lookup while it is still null.
  /// </summary>
  private static StatisticManager _instance;
  private IKontagentImplementation _impl;
  /// <summary>
  /// Maps a file name to the decoded text of the last accepted XML update package. ProcessXmlUpdate
  /// replaces it as a whole, and Awake clears it when MergePreferences fails.
  /// </summary>
  private Dictionary<string, string> _updatedXML = new Dictionary<string, string>();

  /// <summary>
  /// Must equal the root "version" attribute of an XML update package exactly, or the whole package
  /// is rejected.
  /// </summary>
  public const string GLOBAL_VERSION = "3";
  /// <summary>
  /// KN_ values are passed as the event name (kEvent) of SendCustomEvent; for example
  /// SendTutorialEvent sends KN_STEP with KE_TUTORIAL as st1.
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

  /// <summary>
  /// KO_ values go in the st2 slot, as in the level-start event SendTutorialEvent sends with
  /// KO_LEVEL.
  /// </summary>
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

  /// <summary>
  /// Gates the extra Debug.Log output in Restart and SendTutorialEvent.
  /// </summary>
  [SerializeField]
  private bool DebugEvents = false;
  /// <summary>
  /// When true and running in the editor, DynamicValueForKey answers the "XMLUpdate" key with the
  /// bundled test package.
  /// </summary>
  [SerializeField]
  private bool LocalTextUpdateXML = false;

  /// <summary>
  /// Persisted under the PlayerPrefs key "PROFILE_ID_KEY"; empty means no profile id is known yet,
  /// and Awake then sends null device information.
  /// </summary>
  private string _profileId = string.Empty;

  public static bool Exists { get; private set; }
  /// <summary>
  /// While no instance is cached, each read searches the scene for an object named
  /// "StatisticManager"; if none is found it returns null and sets Exists to false.
  /// </summary>
  public static StatisticManager Instance
  {
    get
    {
      if (_instance == null)
      {
        GameObject managerObject = GameObject.Find("StatisticManager");
        if (managerObject != null)
        {
          _instance = managerObject.GetComponent<StatisticManager>();
          Exists = true;
        }
        else
        {
          Exists = false;
        }
      }

      return _instance;
    }
  }

  /// <summary>
  /// "DEFAULT_VALUE" is the sentinel callers treat as no value. Only in the editor, with
  /// LocalTextUpdateXML set and the key "XMLUpdate", does it return real text. Awake asks for
  /// "LiveXMLUpdate" in production mode, so that key always gets the sentinel here.
  /// </summary>
  public string DynamicValueForKey( string key )
  {
    if(UnityEngine.Application.isEditor)
    {
      if (key == "XMLUpdate" && LocalTextUpdateXML)
      {
        TextAsset textAsset = Resources.Load("TextResources/Test/KTPatchTest") as TextAsset;
        string text = textAsset.text;
        // The text has already been copied out, so the asset can be released right away.
        Resources.UnloadAsset(textAsset);
        return text;
      }
      return "DEFAULT_VALUE";
    }
    return "DEFAULT_VALUE";
  }

  private const string TEST_API_KEY = "YOUR_KONTAGENT_TEST_API_KEY";
  private const string PROD_API_KEY = "YOUR_KONTAGENT_PROD_API_KEY";
  /// <summary>
  /// Selects the test or production API key in StartSession; Awake sets it and Restart changes it.
  /// </summary>
  private bool _test = false;

  /// <summary>
  /// Swaps a leading "Level" for "Stage", for example "Level12" becomes "Stage12". A key that is
  /// exactly "Level" is not longer than the prefix, so it comes back unchanged, and so do null and
  /// empty keys. The prefix match is case-sensitive.
  /// </summary>
  public static string ConvertLevelKey(string key)
  {
    if (string.IsNullOrEmpty(key))
    {
      return key;
    }
    if (key.Length > KO_LEVEL.Length && key.Substring(0, KO_LEVEL.Length) == KO_LEVEL)
    {
      return "Stage" + key.Substring(KO_LEVEL.Length);
    }
    return key;
  }

  /// <summary>
  /// Needs ProfileManager.Instance.Profile to be loaded, because both level keys are read from it.
  /// </summary>
  public static Dictionary<string, string> GetProgressLevelDictionary()
  {
    Profile profile = ProfileManager.Instance.Profile;
    Dictionary<string, string> data = new Dictionary<string, string>();
    data.Add("progress_level", ConvertLevelKey(profile.ProgressLevel));
    data.Add("last_level", ConvertLevelKey(profile.LastLevel));
    return data;
  }

  /// <summary>
  /// Returns the cached instance with no scene lookup, so it is null before Awake has run.
  /// </summary>
  public static StatisticManager ForceInstance
  {
    get { return _instance; }
  }

  /// <summary>
  /// Returns true when there is no "preferences_update" entry or the merge succeeds. It returns
  /// false when deserializing or merging throws, and Awake then discards every updated file.
  /// </summary>
  private bool MergePreferences()
  {
    // merge preferences
    if (_updatedXML.ContainsKey("preferences_update"))
    {
      try
      {
        object obj = SerializeUtility.XmlStr2Obj(_updatedXML["preferences_update"], typeof(PreferencesSL));
        GlobalPreferences.Instance.MergeWith(obj as PreferencesSL);
      }
      catch (Exception e)
      {
        Debug.Log("Kontagent: error loading and merging preferences : " + e.Message);
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Maps card keys to tutorial step ids for ConditionalSendTutorialCard; cards not listed here
  /// produce no event.
  /// </summary>
  private static Dictionary<string, string> _cardMap = new Dictionary<string, string> {
    {"L_Poison_tower", "1_Poison_tower"},
    {"L_Air_tower", "2_Slingshot"},
    {"Cone_tower", "3_Fire_tower"},
    {"Stone_tower", "4_Stone"},
    {"Damage_enchant", "4_Force_sign"},
    {"L_Shoot_tower", "4_Wooden_tower"},
    {"Silver4", "4_Silver"},
    {"Frost_magic", "5_Ice_storm"},
    {"Speed_enchant", "5_Wind_sign"}
  };

  /// <summary>
  /// Taken appends "_next" to the mapped step id, so the showing and the taking of a card are
  /// reported as separate steps.
  /// </summary>
  public enum CardPhase
  {
    Display,
    Taken
  }

  /// <summary>
  /// Reads the API key from GlobalPreferences and falls back to the constant. In TV mode both
  /// branches use the "androidTVkontagentProd" key. Test mode starts with debug set to true and
  /// then disables debug right away.
  /// </summary>
  private void StartSession()
  {
    if(_test)
    {
      string key = "kontagentTest";
      if( AndroidUtils.IsTvMode() )
        key = "androidTVkontagentProd";
      _impl.StartSession(GlobalPreferences.Instance.GetValue(key, TEST_API_KEY).ToString(), true);
      _impl.DisableDebug();
    }
    else
    {
      string key = "kontagentProd";
      if ( AndroidUtils.IsTvMode() )
        key = "androidTVkontagentProd";
      _impl.StartSession(GlobalPreferences.Instance.GetValue(key, PROD_API_KEY).ToString(), false);
    }
  }

  /// <summary>
  /// A second instance destroys its own GameObject, so only the first one lives. The order matters:
  /// the session starts before the update package is read, preferences are merged only after it is
  /// parsed, and device information is sent last.
  /// </summary>
  public override void Awake()
  {
    if (_instance != null)
    {
      Destroy(gameObject);
      return;
    }

    _impl = new KontagentNativeImplementation();
    Exists = true;

    _instance = this;
    base.Awake();

    _profileId = PlayerPrefs.GetString("PROFILE_ID_KEY", String.Empty);

    // The "useTestKontagent" value that Restart writes to PlayerPrefs overrides the
    // GlobalPreferences default.
    bool isTestMode = PlayerPrefs.HasKey("useTestKontagent") ? PlayerPrefs.GetInt("useTestKontagent") == 1 : GlobalPreferences.UseTestKontagent;
    _test = isTestMode;

    StartSession();

    // check if there is XMLUpdate coming, decode, check integrity and parse
    ConsoleManager.SetDebugText("No XML update");
    // Test mode reads "XMLUpdate" and production mode reads "LiveXMLUpdate".
    string key = !_test ? "LiveXMLUpdate" : "XMLUpdate";
    string xmlUpdate = DynamicValueForKey(key);
    if (xmlUpdate != "DEFAULT_VALUE")
    {
      ProcessXmlUpdate(xmlUpdate);
    }

    // merge updated preferences
    if(!MergePreferences())
    {
      _updatedXML.Clear();
    }

    // With no stored profile id, empty device information is sent; otherwise a forced
    // UpdateProfileId resends the stored id.
    if (_profileId == String.Empty)
    {
      Debug.Log("Sending empty Kontagent CPU");
      _impl.SendDeviceInformation(null);
    }
    else
    {
      Debug.Log("Refreshing Kontagent CPU - has profileID of " + _profileId);
      UpdateProfileId(_profileId, true);
    }
  }

  public void SetSocialId( string id )
  {
    _impl.SetUserId( id );
  }

  /// <summary>
  /// Ignores null, empty and "StartId" ids, and an unchanged id unless forceUpdate is set. It
  /// stores the id, then sends the profile, device and keychain ids as JSON together with the build
  /// version, which defaults to "1.1".
  /// </summary>
  public void UpdateProfileId(string profileId, bool forceUpdate = false)
  {
    if (string.IsNullOrEmpty(profileId) || profileId == "StartId")
      return;

    if (!forceUpdate && profileId == _profileId)
      return;

    _profileId = profileId;
    PlayerPrefs.SetString("PROFILE_ID_KEY", _profileId);

    Logger.LogInfo("Updating Kontagent deviceInfo with profileID " + _profileId);
    Dictionary<string, string> data = new Dictionary<string, string>();
    data["profileID"] = profileId;
    data["unityID"] = SystemInfo.deviceUniqueIdentifier;
    data["keychainID"] = KeychainUUID.GetUUID();

    Dictionary<string, string> revenueData = new Dictionary<string, string>();
    revenueData["v_maj"] = GlobalPreferences.Instance.GetValue("buildVersion", "1.1").ToString();
    revenueData["data"] = SerializeUtility.Obj2JsonStr(data);
      _impl.SendDeviceInformation(revenueData);
  }

  /// <summary>
  /// Does nothing when the mode is already the requested one. Otherwise it persists the choice for
  /// the next Awake, stops and restarts the session with the other key, and forces the device
  /// information to be sent again.
  /// </summary>
  public void Restart(bool test)
  {
    if(_test != test)
    {
      _test = test;
      PlayerPrefs.SetInt("useTestKontagent", test ? 1 : 0);
      if (DebugEvents)
      {
        Debug.Log("Restarting Kontagent to " + (!_test ? "production" : "test") + " mode");
      }
      _impl.StopSession();
      StartSession();
      UpdateProfileId(_profileId, true);
    }
  }

  /// <summary>
  /// Example: key "Stone_tower" with Display sends "4_Stone", and with Taken sends "4_Stone_next".
  /// </summary>
  public void ConditionalSendTutorialCard(string key, CardPhase phase)
  {
    string id;
    if (!_cardMap.TryGetValue(key, out id))
      return;
    if (phase == CardPhase.Taken)
      id += "_next";
    SendTutorialEvent(id);
  }

  /// <summary>
  /// Reruns itself on the main thread before touching PlayerPrefs and the profile. Each tutorId is
  /// reported at most once per device: the PlayerPrefs flag "KA_" plus tutorId is checked, and set
  /// before the event is sent.
  /// </summary>
  public void SendTutorialEvent(string id, string suffix = "")
  {
    if (string.IsNullOrEmpty(id))
      return;
    if (!TaskManager.Instance.IsMainThread())
    {
      TaskManager.Instance.DoInMainThread(() => SendTutorialEvent(id, suffix));
      return;
    }
    string tutorId = id+suffix;
    string tutorKey = "KA_" + tutorId;
    if (PlayerPrefs.HasKey(tutorKey) && PlayerPrefs.GetInt(tutorKey) == 1)
    {
      if(DebugEvents)
        Debug.Log("Kontagent event " + tutorId + " already reported, skipping");
      return;
    }
    PlayerPrefs.SetInt(tutorKey, 1);
    // The first stage start also sends a level progress event before the tutorial step.
    if(tutorId == "1_Stage_1_start")
    {
      SendCustomEvent(StatisticManager.KN_LEVEL, StatisticManager.KE_PROGRESS, StatisticManager.KO_LEVEL, "-", ProfileManager.Instance.Profile.Level.ToString(), "1", GetProgressLevelDictionary());
    }

    if(DebugEvents)
      Debug.Log("KONTAGENT TUTORIAL: " + tutorId);
    SendCustomEvent(StatisticManager.KN_STEP, StatisticManager.KE_TUTORIAL,
      tutorId,
      "--", "1", ProfileManager.Instance.Profile.Level.ToString(), GetProgressLevelDictionary());
  }

  /// <summary>
  /// Hops to the main thread only when TaskManager exists; otherwise it sends on the calling
  /// thread. An empty kEvent is ignored. Null or empty fields become a single space. data is always
  /// serialized to JSON, but only a Dictionary&lt;string,string&gt; is also logged entry by entry.
  /// </summary>
  public void SendCustomEvent(string kEvent, string st1 = null, string st2 = null, string st3 = null, string v = null, string l = null, object data = null)
  {
    if (TaskManager.Exists && !TaskManager.Instance.IsMainThread())
    {
      TaskManager.Instance.DoInMainThread(() => SendCustomEvent(kEvent, st1, st2, st3, v, l, data));
      return;
    }

    if (!string.IsNullOrEmpty(kEvent))
    {
      Dictionary<string, string> eventData = new Dictionary<string, string>();
      eventData.Add("st1", !string.IsNullOrEmpty(st1) ? st1 : " ");
      eventData.Add("st2", !string.IsNullOrEmpty(st2) ? st2 : " ");
      eventData.Add("st3", !string.IsNullOrEmpty(st3) ? st3 : " ");
      eventData.Add("v", !string.IsNullOrEmpty(v) ? v : " ");
      eventData.Add("l", !string.IsNullOrEmpty(l) ? l : " ");
      eventData.Add("data", SerializeUtility.Obj2JsonStr(data));
      _impl.CustomEvent(kEvent, eventData);
      Logger.LogInfo("SendCustomEvent: " + kEvent + 
        " st1 " + eventData["st1"] +
        " st2 " + eventData["st2"] +
        " st3 " + eventData["st3"] +
        " v " + eventData["v"] +
        " l " + eventData["l"] +
        " data " +  eventData["data"]);
      if (data != null && data is Dictionary<string, string>)
      {
        Dictionary<string, string> data2 = data as Dictionary<string, string>;
        foreach (var item in data2)
        {
          // Entries with a null key or value are left out of the log but still appear in the JSON.
          if (item.Key != null && item.Value != null)
          {
            Logger.LogInfo(string.Format("    {0} = {1}", item.Key.ToString(), item.Value.ToString()));
          }
        }
      }
    }
  }

  /// <summary>
  /// Unlike SendCustomEvent, this sends on the calling thread, with the type and opt_data
  /// serialized to JSON.
  /// </summary>
  public void TrackRevenue(int value, string type, Dictionary<string, string> opt_data)
  {
    Dictionary<string, string> revenueData = new Dictionary<string, string>();
    revenueData["type"] = type;
    revenueData["data"] = SerializeUtility.Obj2JsonStr(opt_data);
    _impl.RevenueTracking(value, revenueData);
  }

  /// <summary>
  /// Returns null when the package had no file of that name or no package was accepted.
  /// </summary>
  public string GetUpdatedXml(string name)
  {
    if (_updatedXML.ContainsKey(name))
      return _updatedXML[name];
    return null;
  }

  /// <summary>
  /// Expects a root with version equal to GLOBAL_VERSION and a comment, holding "file" elements
  /// that carry name, method "z64" and hash. Each element's text is decoded from base64,
  /// decompressed, hashed with MD5 and decoded as UTF-8. Any failure throws into the catch, which
  /// only logs, so _updatedXML keeps its old contents and the package is all-or-nothing.
  /// </summary>
  private void ProcessXmlUpdate(string data)
  {
    try
    {
      Dictionary <string, string> updatedXML = new Dictionary<string, string>();
      XmlDocument doc = new XmlDocument();
      // With no resolver, external entities and DTDs are not fetched while parsing.
      doc.XmlResolver = null;
      doc.LoadXml(data);

      XmlElement root = doc.DocumentElement;
      
      // root should have attributes 'version' and 'comment'
      // check version
      if (!root.HasAttribute("version")) 
      {
        throw new Exception("Missing version attribute");
      } else
      {
        if (root.Attributes["version"].Value != GLOBAL_VERSION)
        {
          throw new Exception("Package version mismatch");
        }
      }

      if (!root.HasAttribute("comment"))
      {
        throw new Exception("Missing comment attribute");
      }
      string kontaComment = root.Attributes["comment"].Value;

      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("Loaded XMLUpdate '{0}' files: ", kontaComment);

      if (root.HasChildNodes)
      {
        // iterate over files and read them in
        for (int i=0; i<root.ChildNodes.Count; i++)
        {
          XmlNode fileNode = root.ChildNodes[i];
          // Children with any other name, such as text or comment nodes, are skipped rather than
          // rejected.
          if (fileNode.Name != "file")
            continue;
          
          XmlElement node = fileNode as XmlElement;
          if(!node.HasAttribute("name") || !node.HasAttribute("method") || !node.HasAttribute("hash"))
          {
            throw new Exception("Missing attribute(s) in file element");
          }

          string fileName = node.Attributes["name"].Value;
          string storageMethod = node.Attributes["method"].Value;
          string storedHash = node.Attributes["hash"].Value;
          

          if (storageMethod != "z64")
            throw new Exception("Unknown storage method");

          // A repeated file name rejects the whole package.
          if (updatedXML.ContainsKey(fileName))
            throw new Exception("Duplicate file " + fileName);

          // load the data from innerText of element
          string base64 = node.InnerXml.Trim();
          // uncompress
          byte [] src = Convert.FromBase64String(base64);
          byte [] unpacked = NetUtility.Zip(src, System.IO.Compression.CompressionMode.Decompress);

          // calculate hash
          string calculatedHash = SerializeUtility.GetMd5Hash(unpacked);

          // check if corresponds
          if (storedHash != calculatedHash)
          {
            throw new Exception("Hash mismatch in " + fileName);
          }

          // merge it
          string unzipped = System.Text.Encoding.UTF8.GetString(unpacked);

          updatedXML[fileName] = unzipped;

          sb.Append(fileName).Append(" ");
        }
        
      }

      // Assigned only after every file has passed, so a partly valid package never replaces the
      // current map.
      _updatedXML = updatedXML;

      Debug.Log(sb.ToString());
      ConsoleManager.SetDebugText(kontaComment);
    }
    catch (Exception ex)
    {
      Debug.Log("Error parsing XMLUpdate: " + ex.ToString());
    }
  }

  /// <summary>
  /// Ends the analytics session when the application quits.
  /// </summary>
  private void OnApplicationQuit()
  {
    if (_impl != null)
    {
      _impl.StopSession();
    }
  }

}
