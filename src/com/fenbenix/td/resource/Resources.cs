/*
 * Loads game assets either through Unity's Resources or from downloaded asset bundles, and holds
 * the XML-mapped data for preferences, localization, cards and random loot groups.
 * AssetBundleManager.Init must run once; with bundles on, the constructor starts a coroutine that
 * fetches each bundle in turn, reports progress and statistics, attaches finished bundles for Load
 * to search, and signals when the startup bundles are ready. GlobalPreferences is built on first
 * access from an XML file into string-keyed Variable wrappers, and its build version picks the
 * bundle file names and cache version.
 */
using com.fenbenix.td.affecting.modifiers;
using System.IO;
using com.fenbenix.td.utils.xml;
using com.fenbenix.td.core;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.resource;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Random = UnityEngine.Random;
using JsonFx.Json;
using com.fenbenix.td.randomgroups;
using System.Xml.Serialization;

/// <summary>
/// Singleton that owns the loaded asset bundles and the download progress; Instance stays null
/// until Init is called.
/// </summary>
public class AssetBundleManager
{
    private const bool _verbose = false;

    private static AssetBundleManager _instance;

    /// <summary>
    /// When false, Load goes straight to Resources.Load and IsAllBundlesDownloaded is true at once.
    /// </summary>
    private bool _useBundles;


    #region Bundles management

    /// <summary>
    /// Filled in download order by AttachBundle; Load searches them in this order and returns the
    /// first match.
    /// </summary>
    private List<AssetBundle> _bundles = new List<AssetBundle>();
    /// <summary>
    /// Name-keyed replacement tables read by DoFixupReferences when it swaps sprite atlases and
    /// label fonts.
    /// </summary>
    private Dictionary<string, UIAtlas> _atlasFixup = new Dictionary<string, UIAtlas>();
    private Dictionary<string, UIFont> _fontFixup = new Dictionary<string, UIFont>();

    private MonoBehaviour _preloaderComponent;

    private bool _allBundlesDownloaded;
    private float _firstBundleProgress;
    private string _sessionId;

    /// <summary>
    /// The download coroutine runs on the passed component, so it lives only as long as that
    /// MonoBehaviour does; with no component nothing is downloaded and the first-loaded callback is
    /// never called.
    /// </summary>
    private AssetBundleManager(bool useBundles, MonoBehaviour component, string[] bundleNames, float[] bundleApproxSize, Action onFirstDownloaded)
    {
        _useBundles = useBundles;
        _preloaderComponent = component;
        _sessionId = System.Guid.NewGuid().ToString().Replace("-", string.Empty); // 32 hex digits

        if (component != null)
        {
            component.StartCoroutine(DownloadBundles(onFirstDownloaded, bundleNames, bundleApproxSize));
        }
    }

    /// <summary>
    /// Only the end of DownloadBundles sets the flag, so with bundles on it stays false if any
    /// bundle fails.
    /// </summary>
    public bool IsAllBundlesDownloaded { get { return !_useBundles || _allBundlesDownloaded; } }

    /// <summary>
    /// Combined progress of bundles 0 and 1 in the range 0 to 1, which DownloadBundles sets while
    /// polling.
    /// </summary>
    public float FirstBundleProgress { get; private set; }

    /// <summary>
    /// Progress over all bundles, weighted by each bundle's share of the approximate sizes.
    /// </summary>
    public float OtherBundlesProgress { get; private set; }

    /// <summary>
    /// May be called only once; a second call logs and throws UnityException. bundleNames and
    /// bundleApproxSize must line up index by index when bundles are used.
    /// </summary>
    public static void Init(bool useBundles, MonoBehaviour component = null, string[] bundleNames = null, float[] bundleApproxSize = null, Action firstDownloaded = null)
    {
        if (_instance != null)
        {
            Debug.LogError("AssetBundleManager already initialized");
            throw new UnityException("AssetBundleManager already initialized");
        }
        _instance = new AssetBundleManager(useBundles, component, bundleNames, bundleApproxSize, firstDownloaded);
    }

    public static AssetBundleManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// The unique Guid of the current game session. Used for logging.
    /// </summary>
    public string SessionId { get { return _sessionId; } }

    public void AttachBundle(AssetBundle bundle)
    {
        _bundles.Add(bundle);
    }

    public void AddAtlas(UIAtlas atlas)
    {
    }

    public void AddFont(UIFont font)
    {
    }

    /// <summary>
    /// Walks the transform tree depth first and swaps each UISprite atlas and UILabel font whose
    /// name has an entry in the fixup tables; objects with neither component are left alone, but
    /// their children are still visited.
    /// </summary>
    private void DoFixupReferences(Transform tr)
    {
        UISprite sprite = tr.GetComponent<UISprite>();
        if (sprite != null && sprite.atlas != null)
        {
            if (_atlasFixup.ContainsKey(sprite.atlas.name))
            {
                sprite.atlas = _atlasFixup[sprite.atlas.name];
            }
        }

        UILabel label = tr.GetComponent<UILabel>();
        if (label != null && label.font != null)
        {
            if (_fontFixup.ContainsKey(label.font.name))
            {
                label.font = _fontFixup[label.font.name];
            }
        }

        for (int i = 0; i < tr.childCount; i++)
        {
            DoFixupReferences(tr.GetChild(i));
        }
    }

    public void FixupReferences(GameObject go)
    {
    }

    /// <summary>
    /// Loads asset with given name (just a file name, without extension and folders) and optional type from bundles.
    /// If type is specified, will return the first asset that match the name && type
    /// </summary>
    public UnityEngine.Object Load(string name, Type type = null)
    {
        // Resources.Load takes the whole path given, while bundle lookup below keeps only the file
        // name, so "UI/Atlas/Main" becomes "Main" when searching bundles.
        if (!_useBundles)
        {
            return Resources.Load(name, type);
        }

        string justFileName = Path.GetFileName(name);
        UnityEngine.Object obj = null;

        foreach (AssetBundle bundle in _bundles)
        {
            if (bundle.Contains(justFileName))
            {
                if (type != null)
                {
                    string typeName = type.Name;
                    // Atlases are stored as GameObjects in the bundles, so the object is loaded as
                    // a GameObject and its UIAtlas component is returned. Once a GameObject is
                    // found the search stops, even if that component is missing.
                    if (typeName == "UIAtlas")
                    {
                        obj = bundle.LoadAsset(justFileName, typeof(GameObject));
                        if (obj == null) continue;

                        obj = (obj as GameObject).GetComponent<UIAtlas>();
                        return obj;
                    }

                    // A typed load that comes back null moves on to the next bundle that holds the
                    // name.
                    obj = bundle.LoadAsset(justFileName, type);
                    if (obj != null)
                    {
                        return obj;
                    }
                }
                else
                {
                    // Proceed with regular load
                    obj = bundle.LoadAsset(justFileName);
                    if (obj != null)
                    {
                        return obj;
                    }
                }
            }
        }

        // Reached when no bundle holds the name or every load came back null.
        Debug.LogError("Unable to find asset " + justFileName + " in asset bundles");
        return null;
    }

    /// <summary>
    /// For example, baseName "core" and version 27 give Application.dataPath + "/core.27.bundle".
    /// </summary>
    private static string FullBundleURL(string baseName, int version)
    {
        string name = baseName + "." + version + ".bundle";
        return Application.dataPath + "/" + name;
    }

    private static string SecondsPassed(DateTime startTime)
    {
        // Whole seconds since startTime, cut down rather than rounded, as a string for statistics
        // events.
        return ((int)(DateTime.Now - startTime).TotalSeconds).ToString();
    }

    /// <summary>
    /// Downloads the bundles one at a time in array order, polling every 0.2 s. Bundles 0 and 1
    /// drive FirstBundleProgress, and firstLoaded is called once bundle 1 is loaded with all its
    /// assets. A failed bundle stops the loop, so later bundles are never attached.
    /// </summary>
    private IEnumerator DownloadBundles(Action firstLoaded, string[] bundleNames, float[] bundleApproxSize)
    {
        if (!_useBundles)
        {
            // Waits one frame so the caller finishes setting up before the callback runs.
            yield return new WaitForEndOfFrame();

            firstLoaded();
            yield break;
        }

        Debug.Log("Application data path: " + Application.dataPath);

        int version = 0;
        // The third dot-separated part of the build version becomes the bundle version: "1.4.27"
        // gives 27. Anything without exactly three parts, or a part that does not parse, leaves
        // version 0.
        string bigVersionString = GlobalPreferences.Instance.GetVersion();
        if (!string.IsNullOrEmpty(bigVersionString))
        {
            string[] parts = bigVersionString.Split('.');
            if (parts.Length == 3)
            {
                int.TryParse(parts[2], out version);
            }
        }
        Debug.Log("Application version: " + version);

        if (Caching.ready)
        {
            Debug.Log("Unity caching is ready");
        }
        else
        {
            Debug.LogWarning("Unity caching is not ready");
        }


        float sum = bundleApproxSize.Sum();
        // Turns sizes into shares of the total: approximate sizes 30, 10 and 60 become 0.3, 0.1
        // and 0.6.
        float[] sizes = bundleApproxSize.Select(x => x / sum).ToArray();


        string bundleCacheKey = "CACHED_BUNDLE_VERSION";
        {
            // The last version is kept in PlayerPrefs and starts at -1, so the first run or any
            // version change empties Unity's whole bundle cache before loading.
            int prevVersion = PlayerPrefs.GetInt(bundleCacheKey, -1);
            if (prevVersion != version)
            {
                Debug.Log(string.Format("Version updated from {0} to {1}, cleaning up cache", prevVersion, version));
                Caching.CleanCache();
                PlayerPrefs.SetInt(bundleCacheKey, version);
            }
        }


        int numDownoadedBundles = 0;

        DateTime startTime = DateTime.Now;

        Dictionary<string, string> miscData = new Dictionary<string, string> {
                    {"version", version.ToString()}
                };

        for (int i = 0; i < bundleNames.Length; i++)
        {
            string url = FullBundleURL(bundleNames[i], version);

            // Bundles not cached yet are counted as downloaded for the final "downloadfinished"
            // event.
            bool cached = Caching.IsVersionCached(url, version);
            Debug.Log("Loading asset bundle " + url + " , the version is " + (cached ? " cached" : "NOT cached"));
            if (!cached)
            {
                numDownoadedBundles++;
            }

            using (var www = WWW.LoadFromCacheOrDownload(url, version))
            {
                www.threadPriority = ThreadPriority.BelowNormal;

                int ktCounter = 0;
                while (true)
                {
                    bool done = false;
                    try
                    {
                        // An exception from isDone is only logged; done stays false, so polling
                        // goes on.
                        done = www.isDone;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Error while downloading asset bundle: " + e.ToString());
                    }

                    if (done)
                    {
                        break;
                    }

                    if (i <= 1)
                    {
                        if (cached)
                        {
                            FirstBundleProgress = 1;
                        }
                        else
                        {
                            // Bundle 0 fills the first half and bundle 1 the second half: bundle 1
                            // at 40 percent gives 0.5 + 0.2 = 0.7. For a cached bundle the value
                            // jumps to 1.
                            FirstBundleProgress = www.progress * 0.5f + (i == 1 ? 0.5f : 0);
                        }
                    }
                    else
                    {
                        FirstBundleProgress = 1;
                    }

                    OtherBundlesProgress = 0;
                    // Adds the shares of the bundles already loaded plus the current one's part.
                    // With shares 0.3, 0.1, 0.6 and bundle 1 at 50 percent: 0.3 + 0.05 = 0.35.
                    for (int j = 0; j < i; j++)
                    {
                        OtherBundlesProgress += sizes[j];
                    }
                    OtherBundlesProgress += www.progress * sizes[i];
                    Debug.Log("Progress(2): " + OtherBundlesProgress);

                    // For bundles actually being fetched, a progress event is sent every tenth
                    // poll, about every 2 seconds at 0.2 s per poll.
                    if (!cached)
                    {
                        ktCounter++;
                        if (ktCounter == 10)
                        {
                            ktCounter = 0;

                            if (StatisticManager.Exists)
                            {
                                StatisticManager.Instance.SendCustomEvent("downloadprogress", "AppLaunch", bundleNames[i], _sessionId,
                                                                          SecondsPassed(startTime), Mathf.FloorToInt(OtherBundlesProgress * 100).ToString(),
                                                                          miscData);
                            }
                        }
                    }

                    yield return new WaitForSeconds(0.2f);
                }

                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError(www.error);

                    if (i == 0)
                    {
                        // Resets first progress only when bundle 0 fails; a failure of bundle 1
                        // leaves its last value.
                        FirstBundleProgress = 0;
                    }

                    if (StatisticManager.Exists)
                    {
                        StatisticManager.Instance.SendCustomEvent("downloaderror", "AppLaunch", bundleNames[i], _sessionId,
                                                                  SecondsPassed(startTime), Mathf.FloorToInt(OtherBundlesProgress * 100).ToString(),
                                                                  new Dictionary<string, string> {
                            {"error", www.error}
                        });
                    }

                    yield break; // since we failed during loading, don't try to load the rest of bundles
                }

                AssetBundle bundle = www.assetBundle;

                if (i == 1)
                {
                    // Loads every asset of bundle 1 before the callback, so the startup content is
                    // in memory when firstLoaded runs.
                    bundle.LoadAllAssets();

                    if (StatisticManager.Exists && !cached)
                    {
                        StatisticManager.Instance.SendCustomEvent("downloadstartupbundles", "AppLaunch", "startup_bundles", _sessionId,
                                                                  SecondsPassed(startTime), "1", miscData);
                    }

                    firstLoaded();
                }


                // Attached after the callback, so during firstLoaded Load cannot see bundle 1 yet.
                Instance.AttachBundle(bundle);

                Debug.Log("Loaded bundle #" + i + " " + bundleNames[i]);
            }
        }

        if (StatisticManager.Exists)
        {
            StatisticManager.Instance.SendCustomEvent("downloadfinished", "AppLaunch", "-", _sessionId,
                                                      SecondsPassed(startTime), numDownoadedBundles.ToString(), miscData);
        }

        // Reached only when every bundle loaded without error.
        _allBundlesDownloaded = true;
    }

    /// <summary>
    /// Yields a frame at a time until all bundles are in; with bundles off it ends at once, and
    /// after a failed download it keeps waiting.
    /// </summary>
    public IEnumerator WaitAllBundlesDownloaded()
    {
        while (!IsAllBundlesDownloaded)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    #endregion
}

namespace com.fenbenix.td.resource
{
    public class AvatarResource
    {
        /// <summary>
        /// Plain holder tying an avatar id and URL to its material; only Url can be changed later.
        /// </summary>
        public AvatarResource(string id, string url, Material avatarMaterial)
        {
            Id = id;
            Url = url;
            AvatarMaterial = avatarMaterial;
        }

        public string Url { get; set; }
        public Material AvatarMaterial { get; private set; }
        public string Id { get; private set; }
    }
    /// <summary>
    /// Gathers the settings behind one card: card data, shop settings, entity and shooter settings,
    /// forge parameters for its category, the rarity settings and modifier objects built from the
    /// settings.
    /// </summary>
    public class CardResource
	{
		#region Public
		public CardResource(
			CardSL cardSL,
			ShopCardSettingSL shopSL,
			GameEntitySL entitySL,
			GameEntitySL shooterSL)
		{
			CardSL = cardSL;
			ShopSL = shopSL;
			EntitySL = entitySL;
			// Enchant, Mirror and RarityUpgrade cards never get an entity modifier, so
			// CurrentEntityModifier stays null for them, as it does when any link in the settings
			// chain is missing.
			if (CardSL.category != CardCategories.Enchant 
                && CardSL.category != CardCategories.Mirror 
                && CardSL.category != CardCategories.RarityUpgrade
                && EntitySL != null
                && EntitySL.setting != null
                && EntitySL.setting.modifier != null)
			{
				CurrentEntityModifier = EntitySL.setting.modifier.GetModifier();
			}
			ShooterSL = shooterSL;
			if (ShooterSL != null 
                && ShooterSL.setting != null 
                && ShooterSL.setting.modifier != null)
			{
				CurrentShooterModifier = ShooterSL.setting.modifier.GetModifier();
			}
			// Needs ResourceManager.Instance and its Cards data to exist. With no forge parameters
			// for the category, RaritySetting stays null.
			ForgeParams = ResourceManager.Instance.Cards.GetForgeParams(cardSL.category);
			if (ForgeParams != null)
			{
				RaritySetting = ForgeParams.GetSettingsByRarity(cardSL.rarity);
			}
		}

		public CardSL CardSL { get; private set; }

		public ForgeParamsSL ForgeParams { get; private set; }

		public RaritySL RaritySetting { get; private set; }

		public GameEntitySL ShooterSL { get; private set; }

		public ShopCardSettingSL ShopSL { get; set; }

		public GameEntitySL EntitySL { get; private set; }

		public Modifier CurrentEntityModifier { get; set; }

		public Modifier CurrentShooterModifier { get; set; }
		
		#endregion
	}
}

/// <summary>
/// Root of the preferences XML: plain items under data, range-limited items under range_data and
/// id-keyed items under rg_data, each array item written as an item element.
/// </summary>
[Serializable]
public class PreferencesSL
{
    [XmlAttribute("name")]
    public string name;

    [XmlArray("data"), XmlArrayItem(typeof(PreferenceSL), ElementName = "item")]
    public PreferenceSL[] preferences;

    [XmlArray("range_data"), XmlArrayItem(typeof(RangePreferenceSL), ElementName = "item")]
    public RangePreferenceSL[] rangePreferences;

    [XmlArray("rg_data"), XmlArrayItem(typeof(RGPreferenceSL), ElementName = "item")]
    public RGPreferenceSL[] rgPreferences;
}

/// <summary>
/// One named value: the element text is the value, and the optional sprite attribute goes to the
/// sprite table.
/// </summary>
[Serializable]
public class PreferenceSL
{
    [XmlAttribute("name")]
    public string name;

    [XmlAttribute("sprite")]
    public string sprite;

    [XmlText]
    public string data;
}

[Serializable]
public class RangePreferenceSL : PreferenceSL
{
    [XmlAttribute("from")]
    public float from = float.MinValue;
    
    [XmlAttribute("to")]
    public float to = float.MaxValue;
}

[Serializable]
public class RGPreferenceSL : PreferenceSL
{
    /// <summary>
    /// Together with name, the id picks one entry in GetRGPrice4Btn.
    /// </summary>
    [XmlAttribute("id")]
    public int id;
}


/// <summary>
/// Lazily built store of named preference values read from XML; the first Instance access loads the
/// file and fills the lookup tables.
/// </summary>
public class GlobalPreferences
{
    public TextAsset preferencesFile;

    private Dictionary<string, Variable> _preferencesDict;

    private Dictionary<string, Variable> _rgSpritesDict;

    private static GlobalPreferences _instance;

    private RangePreferenceSL[] _rangePreferences = new RangePreferenceSL[] { };

    private RGPreferenceSL[] _rgPreferences = new RGPreferenceSL[] { };

    private static bool? _useTestKontagent;

    /// <summary>
    /// The first access builds and loads the instance and sets Exists; it is not guarded against
    /// threads.
    /// </summary>
    public static GlobalPreferences Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GlobalPreferences();
                Exists = true;
                _instance.Init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Get the preferences instance, even if it not created yet. NEVER create a preferences instance while releasing payload. 
    /// </summary>
    public static GlobalPreferences ForceInstance
    {
        get
        {
            return _instance;
        }
    }

    public static bool Exists { get; private set; }

    public static bool UseTestKontagent
    {
        get
        {
            if (!_useTestKontagent.HasValue)
            {
                _useTestKontagent = Instance.GetValue("useTestKontagent", "false").ToBool();
            }

            // The first access reads the "useTestKontagent" preference and keeps it; anything that
            // does not parse as a boolean counts as false.
            return _useTestKontagent.HasValue && _useTestKontagent.Value;
        }
    }

    private void Init()
    {
        if (_preferencesDict != null)
        {
            return;
        }
        _preferencesDict = new Dictionary<string, Variable>();

        if (_rgSpritesDict != null)
        {
            return;
        }
        _rgSpritesDict = new Dictionary<string, Variable>();

        if (preferencesFile == null)
        {
            // Falls back to the preferences XML under Resources when no file was assigned.
            preferencesFile = (TextAsset) Resources.Load("TextResources/XML/preferences");
        }

        PreferencesSL preSL = SerializeUtility.XmlStr2Obj<PreferencesSL>(preferencesFile.text);

        // Names must be unique: Dictionary.Add throws on a repeated name, and the sprite table
        // gets the same keys, holding null sprites for items without the attribute.
        foreach (PreferenceSL item in preSL.preferences)
        {
            _preferencesDict.Add(item.name, new Variable(item.data));
            _rgSpritesDict.Add(item.name, new Variable(item.sprite));
        }

        if (preSL.rangePreferences != null)
        {
            _rangePreferences = preSL.rangePreferences;
        }

        if (preSL.rgPreferences != null)
        {
            _rgPreferences = preSL.rgPreferences;
        }

        _useTestKontagent = GetValue("useTestKontagent", "false").ToBool();
    }

    /// <summary>
    /// Plain items are overwritten or added by name. Range items only replace an existing entry
    /// with the same name (the first one found), and unknown names are logged and dropped; rg_data
    /// is never merged.
    /// </summary>
    public void MergeWith(PreferencesSL source)
    {
        foreach (PreferenceSL item in source.preferences)
        {
            _preferencesDict[item.name] = new Variable(item.data);
            _rgSpritesDict[item.name] = new Variable(item.sprite);
        }

        if (source.rangePreferences != null)
        {
            foreach (var item in source.rangePreferences)
            {
                int i =0;
                // Linear search that stops at the first range entry whose name matches; i equal to
                // Length means none matched.
                for (; i < _rangePreferences.Length && _rangePreferences[i].name!=item.name; ++i);
                if(i < _rangePreferences.Length)
                    _rangePreferences[i] = item;
                else
                    Debug.Log("Error merging preferences: key " + item.name + " does not exist in original data");
            }
        }

        if (source.rgPreferences != null && source.rgPreferences.Length > 0)
        {
            Debug.Log("Error merging preferences: rg_data cannot be merged to preferences");
        }
    }

    /// <summary>
    /// Returns null when the key is missing, so callers must check before converting.
    /// </summary>
    public Variable GetValue(string key)
    {
        Variable variable = null;
        _preferencesDict.TryGetValue(key, out variable);
        return variable;
    }

    /// <summary>
    /// A missing key gives a new Variable around defaultValue, which is not stored in the table.
    /// </summary>
    public Variable GetValue(string key, string defaultValue)
    {
        Variable variable = null;
        if (!_preferencesDict.TryGetValue(key, out variable))
        {
            variable = new Variable(defaultValue);
        }
        return variable;
    }

    public Variable GetRGSprite(string key)
    {
        Variable variable = null;
        _rgSpritesDict.TryGetValue(key, out variable);
        return variable;
    }

    /// <summary>
    /// Bounds are inclusive and entries are checked in file order: for an entry with from 10 and to
    /// 20, the values 10 and 20 both match, and the first match wins when ranges overlap.
    /// </summary>
    public Variable GetFirstRangeValue(string key, float fValue)
    {
        var res = _rangePreferences.FirstOrDefault(rp => rp.name == key && rp.from <= fValue && rp.to >= fValue);

        return (res == null) ? null : new Variable(res.data);
    }

    /// <summary>
    /// Null when no rg_data item has this name and id.
    /// </summary>
    public Variable GetRGPrice4Btn(string key, int id)
    {
        var res = _rgPreferences.FirstOrDefault(rg => rg.name == key && rg.id == id);

        return (res == null) ? null : new Variable(res.data);
    }

    public string GetVersion()
    {
        // String.Format turns a missing "buildVersion" (null) into an empty string, which
        // DownloadBundles reads as version 0.
        return string.Format("{0}", this.GetValue("buildVersion"));
    }

    /// <summary>
    /// Adds the dot-separated parts together: "1.2.30" gives 1 + 2 + 30 = 33. A part that is not a
    /// number makes int.Parse throw, and a missing key throws on the null Variable.
    /// </summary>
    public int GetIntVersion()
    {
        string[] intVersion = GetValue("buildVersion").ToString().Split('.');
        int version = 0;
        for (int i = 0; i < intVersion.Length; i++)
        {
            version += int.Parse(intVersion[i]);
        }
        return version;
    }

    void OnDestroy()
    {
        _instance = null;
    }
}

/// <summary>
/// Wraps a preference string and keeps the last parsed value, so repeated reads of the same type
/// skip parsing.
/// </summary>
public class Variable
{
    private string _data;

    /// <summary>
    /// Holds one parsed value at a time; asking for another type parses again and replaces it.
    /// </summary>
    private object _cache;

    public Variable(string data)
    {
        _data = data;
    }

    public override string ToString()
    {
        // Clears the cached parse along with returning the raw text.
        _cache = null;
        return _data;
    }

    public int ToInt()
    {
        if (_cache == null || !(_cache is int))
        {
            int value = 0;
            // Text that does not parse gives 0 and is cached as 0.
            int.TryParse(_data, out value);
            _cache = value;
        }
        return (int)_cache;
    }

    public float ToFloat()
    {
        if (_cache == null || !(_cache is float))
        {
            float value = 0;
            float.TryParse(_data, out value);
            _cache = value;
        }
        return (float)_cache;
    }

    public bool ToBool()
    {
        if (_cache == null || !(_cache is bool))
        {
            bool value = false;
            // bool.TryParse accepts only "true" or "false", ignoring case; anything else gives
            // false.
            bool.TryParse(_data, out value);
            _cache = value;
        }
        return (bool)_cache;
    }

    public string[] ToStringArray()
    {
        if (_cache == null || !(_cache is string[]))
        {
            // Splits on commas only and does not trim spaces, so "a, b" gives "a" and " b".
            _cache = this.ToString().Split(',');
        }
        return (string[])_cache;
    }
}

namespace com.fenbenix.td.resource
{
    /// <summary>
    /// One localization entry mapping a key attribute to its translation attribute.
    /// </summary>
    public class LocalizationItemSL
    {
        [XmlAttribute("key")]
        public string key;

        [XmlAttribute("translation")]
        public string translation;
    }

    /// <summary>
    /// Root mapping a data element whose item elements become the entries.
    /// </summary>
    public class LocalizationSL
    {
        [XmlArray("data")]
        [XmlArrayItem("item")]
        public LocalizationItemSL[] data;
    }
}

namespace com.fenbenix.td.randomgroups
{
    /// <summary>
    /// Loot settings: base priorities for each card category and rarity, priority increases and
    /// chance lists for each distribution step.
    /// </summary>
    public class LootGameSettingSL
    {
        [XmlArray("priorities")]
        [XmlArrayItem(typeof(PrioritySL), ElementName = "item")]
        public PrioritySL[] priorities = new PrioritySL[] { };

        [XmlAttribute]
        public float evolv1IncreasePriority;

        [XmlAttribute]
        public float evolv2IncreasePriority;

        [XmlAttribute]
        public float fuseIncreasePriority;

        [XmlArray("distributionDefault"), XmlArrayItem("chance")]
        public float[] distributionDefault;

        [XmlArray("distributionStep1"), XmlArrayItem("chance")]
        public float[] distributionStep1;

        [XmlArray("distributionStep2"), XmlArrayItem("chance")]
        public float[] distributionStep2;

        /// <summary>
        /// Returns the first priority entry's base value for this category and rarity, or 0 when
        /// the list is empty or nothing matches.
        /// </summary>
        public float GetBasePriority(CardCategories category, CardRarity rarity)
        {
            if (priorities.Length == 0)
                return 0;

            var res = priorities.FirstOrDefault(p => p.category == category && p.rarity == rarity);

            if (res != null)
                return res.basePriority;

            return 0;
        }
    }

    public class PrioritySL
    {
        /// <summary>
        /// Defaults to CardCategories.None when the attribute is missing from the XML.
        /// </summary>
        [XmlAttribute]
        public CardCategories category = CardCategories.None;

        [XmlAttribute]
        public CardRarity rarity;

        [XmlAttribute]
        public float basePriority;
    }

    [Serializable]
    public class RandomGroupsSL
    {
        [XmlAttribute("name")]
        public string name;

        [XmlAttribute("evolv1DegradeChance")]
        public float evolv1DegradeChance;

        [XmlAttribute("evolv2DegradeChance")]
        public float evolv2DegradeChance;

        [XmlAttribute("fuseDegradeChance")]
        public float fuseDegradeChance;

        [XmlArray("data"), XmlArrayItem(typeof(RandomGroupSL), ElementName = "random_group")]
        public RandomGroupSL[] random_groups;

        [XmlElement("lootGameSetting")]
        public LootGameSettingSL lootGameSetting = new LootGameSettingSL();


        /// <summary>
        /// Id lookup kept out of XML and JSON output and built only on first use.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        private Dictionary<int, RandomGroupSL> _dict;

        /// <summary>
        /// The first call indexes random_groups by id, and a repeated id makes Add throw. The index
        /// is built once, so later changes to random_groups are not seen; a missing id gives null.
        /// </summary>
        public RandomGroupSL GetGroup(int id)
        {
            if (_dict == null)
            {
                _dict = new Dictionary<int, RandomGroupSL>();
                foreach (RandomGroupSL group in random_groups)
                {
                    _dict.Add(group.id, group);
                }
            }

            RandomGroupSL rgsl;
            _dict.TryGetValue(id, out rgsl);

            return rgsl;
        }

        /// <summary>
        /// Returns LootKinds.None for an id with no group.
        /// </summary>
        public LootKinds GetKind(int id)
        {
            var group = GetGroup(id);

            if (group != null)
            {
                return group.kind;
            }
            
            return LootKinds.None;
        }
    }

    [Serializable]
    public class RandomGroupSL
    {
        [XmlAttribute("id")]
        public int id;

        [XmlAttribute("type")]
        public string type;

        [XmlAttribute("kind")]
        public LootKinds kind;

        [XmlAttribute("collected_count")]
        public int collectedCount;

        /// <summary>
        /// Read as a float, with 0 when the attribute is missing.
        /// </summary>
        [XmlAttribute("fishing_percent")]
        public float fishingPercent;        

        [XmlArray("items"), XmlArrayItem(typeof(RandomItemSL), ElementName = "random_item")]
        public RandomItemSL[] random_items;

        
    }

    [Serializable]
    public class RandomItemSL
    {
        #region Public

        [XmlAttribute("category")]
        public RandomGroupsTypes category;

        [XmlAttribute("chance")]
        public float chance;

        [XmlAttribute("min")]
        public int min;

        [XmlAttribute("max")]
        public int max;

        /// <summary>
        /// Cards.None means the item points to no card, and the CardResource lookup is skipped.
        /// </summary>
        [XmlAttribute("card_key")]
        public Cards card_key = Cards.None;

        [XmlIgnore]
        public CardResource CardResource
        {
            // Looks the card up in ResourceManager on first use and keeps it. A failed lookup
            // leaves the field null, so the lookup runs again on the next access.
            get
            {
                if (_cardResource == null && card_key != Cards.None)
                {
                    ResourceManager.Instance.CardResources.TryGetValue(card_key, out _cardResource);
                }

                return _cardResource;
            }
        }

        [XmlAttribute("rg_id")]
        public int rg_id;

        [XmlAttribute("rarity")]
        public CardRarity rarity;

        /// <summary>
        /// Single is the same type as float.
        /// </summary>
        [XmlAttribute("fuseLevel")]
        public Single fuseLevel;

        [XmlAttribute("evolLevel")]
        public int evolLevel;

        [XmlAttribute("checkUsefulness")]
        public bool checkUsefulness;

        #endregion

        #region Private

        private CardResource _cardResource;
        #endregion
    }
}
