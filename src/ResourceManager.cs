/*
 * Loads the game data resources one after another, stores them by name and exposes them through
 * lazily cached properties. StartLoad starts a chain in which each finished load requests the next
 * entry in resourceSettings and reports progress. After the last entry, card resources are built,
 * random map texts may be cached, and LoadCompleted fires. Avatars each get their own material,
 * while textures are shared per URL or path. Ids waiting on a texture are parked per URL and
 * updated, raising AvatarUpdated, when it arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.td.resource;
using com.fenbenix.td.level;
using com.fenbenix.td.randomgroups;
using com.fenbenix.td.achieve;
using com.fenbenix.td.talents;
using com.fenbenix.td.model;
using com.fenbenix.td.hints;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.appstore;
using com.fenbenix.td.social;
using com.fenbenix.td.transaction;

/// <summary>
/// The single live instance is published through Instance in Awake and cleared in OnDestroy.
/// </summary>
public class ResourceManager : BaseMediator {
    /// <summary>
    /// Folder under Resources from which random map text assets are loaded by file name.
    /// </summary>
    public const string MAPS_PATH = "TextResources/Maps/";
    public Material defaultAvatarMaterial;
    /// <summary>
    /// Ordered list of resources to load; Awake drops entries whose download is false, and loads
    /// follow array order.
    /// </summary>
    public ResourceSetting[] resourceSettings;

    LevelsSL _levels;
    TalentsSL _talents;
    AchievesSL _achieves;
    CardsSL _cards;
    GameEntitiesSL _creeps;
    GameEntitiesSL _primes;
    GameEntitiesSL _mapObjects;
    HintsSL _hints;
    GameEntitiesSL _magic;
    GameEntitiesSL _magicShooters;
    RandomsSL _randoms;
    RandomGroupsSL _randomGroups;
    RandomMapsSL _randomLevels;
    GameEntitiesSL _enchants;
    GameEntitiesSL _towers;
    GameEntitiesSL _towerShooters;
    ShopCardsSL _shopCards;
    TutorialSL _tutorial;
    EncyclopediaStorySL _encyclopediaStory;
    CreditsSL _credits;
    DamageTypesSL _damageTypes;
    ContextOffersSL _contextOffers;
    ArenaCardsSL _arenaCards;
    FacebookSettingsSL _facebookSettings;
    /// <summary>
    /// Loaded resources keyed by ResourceSetting.resourceName; filled by the load chain and by
    /// SetResource.
    /// </summary>
    Dictionary<string, object> _resources = new Dictionary<string, object>();
    /// <summary>
    /// Index of the next setting to load in the chain; StartLoad resets it to zero.
    /// </summary>
    int _counter = 0;
    public bool cacheRandomMaps = true;

    /// <summary>
    /// Raised before each load with the resource name, the fraction done before it and the fraction
    /// done after it.
    /// </summary>
    public event Action<string, float, float> LoadingProgressChanged;
    public event EventHandler LoadCompleted;
    public event Action<string> AvatarUpdated;
    
    public static ResourceManager Instance { get; private set; }

    /// <summary>
    /// Edge length in pixels that oversized avatar textures are scaled to; Awake sets it to 100 on
    /// retina displays, otherwise 50.
    /// </summary>
    int _avatarSize = 50;
    /// <summary>
    /// Maps each avatar id to its resource and private material.
    /// </summary>
    Dictionary<string, AvatarResource> _avatarDict = new Dictionary<string, AvatarResource>();
    /// <summary>
    /// Maps a URL or file path to the avatar ids waiting for that texture; the set is emptied when
    /// a load finishes or fails.
    /// </summary>
    Dictionary<string, HashSet<string>> _waitingAvatarDict = new Dictionary<string, HashSet<string>>();
    /// <summary>
    /// URLs or paths whose load has already started, so a repeated request does not start another.
    /// </summary>
    HashSet<string> _loadingTextures = new HashSet<string>();
    /// <summary>
    /// Loaded textures keyed by URL or path; each key has one texture, shared by every avatar
    /// material that shows it.
    /// </summary>
    public Dictionary<string, Texture2D> _textureDict = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Adds or replaces a resource. Fields already cached by the lazy properties are not refreshed,
    /// except through the ShopCards setter.
    /// </summary>
    public void SetResource(string name, object res)
    {
        if (_resources.ContainsKey(name))
        {
            _resources[name] = res;
        }else
        {
            _resources.Add(name, res);
        }
    }

    /// <summary>
    /// Returns the resource stored under name, or null cast to T when the name is absent. A stored
    /// object of an unrelated type makes the cast throw.
    /// </summary>
    public T GetResource<T>(string name)
    {
        object result = null;

        _resources.TryGetValue(name, out result);

        return (T)result;
    }

    /// <summary>
    /// Finds the first setting whose resourceType matches and returns the resource under its name.
    /// Returns default(T) when no setting has that type; if several settings share a type, only the
    /// first is found.
    /// </summary>
    public T GetResource<T>(ResourceTypes type)
    {
        ResourceSetting resource = resourceSettings.FirstOrDefault(r => r.resourceType == type);
        if (resource != null)
        {
            object result = null;

            _resources.TryGetValue(resource.resourceName, out result);

            return (T)result;
        }

        return default(T);
    }

    /// <summary>
    /// Each property below caches its resource on the first successful lookup. Until the resource
    /// is loaded, the getter returns null and tries again on the next call.
    /// </summary>
    public LevelsSL Levels
    {
        get
        {
            if (_levels == null)
            {
                _levels = GetResource<LevelsSL>("levels");
            }
            return _levels;
        }
    }

    public TalentsSL Talents
    {
        get
        {
            if (_talents == null)
            {
                _talents = GetResource<TalentsSL>("talents");
            }
            return _talents;
        }
    }

    public AchievesSL Achieves
    {
        get
        {
            if (_achieves == null)
            {
                _achieves = GetResource<AchievesSL>("achieves");
            }
            return _achieves;
        }
    }

    public CardsSL Cards
    {
        get
        {
            if (_cards == null)
            {
                _cards = GetResource<CardsSL>("cards");
            }
            return _cards;
        }
    }

    public Dictionary<Cards, CardResource> CardResources { get; private set; }
	
	/// <summary>
	/// Returns None until SetupCardResources has built CardResources.
	/// </summary>
	public CardCategories GetCategory(Cards key)
	{
		if(CardResources != null)
		{	
			return CardResources[key].CardSL.category;
		}
		
		return CardCategories.None;
	}

    public GameEntitiesSL Creeps
    {
        get
        {
            if (_creeps == null)
            {
                _creeps = GetResource<GameEntitiesSL>("creeps");
            }
            return _creeps;
        }
    }

    public GameEntitiesSL Primes
    {
        get
        {
            if (_primes == null)
            {
                _primes = GetResource<GameEntitiesSL>("primes");
            }
            return _primes;
        }
    }

    public GameEntitiesSL MapObjects
    {
        get
        {
            if (_mapObjects == null)
            {
                _mapObjects = GetResource<GameEntitiesSL>("mapObjects");
            }
            return _mapObjects;
        }
    }

    public HintsSL Hints
    {
        get
        {
            if (_hints == null)
            {
                _hints = GetResource<HintsSL>("hints");
            }
            return _hints;
        }
    }

    public GameEntitiesSL Magic
    {
        get
        {
            if (_magic == null)
            {
                _magic = GetResource<GameEntitiesSL>("magic");
            }
            return _magic;
        }
    }

    public GameEntitiesSL MagicShooters
    {
        get
        {
            if (_magicShooters == null)
            {
                _magicShooters = GetResource<GameEntitiesSL>("magic_shooters");
            }
            return _magicShooters;
        }
    }

    public RandomsSL Randoms
    {
        get
        {
            if (_randoms == null)
            {
                _randoms = GetResource<RandomsSL>("random");
            }
            return _randoms;
        }
    }

    public RandomGroupsSL RandomGroups
    {
        get
        {
            if (_randomGroups == null)
            {
                _randomGroups = GetResource<RandomGroupsSL>("random_groups");
            }
            return _randomGroups;
        }
    }

    public RandomMapsSL RandomLevels
    {
        get
        {
            if (_randomLevels == null)
            {
                _randomLevels = GetResource<RandomMapsSL>("randomlevels");
            }
            return _randomLevels;
        }
    }

    public GameEntitiesSL Enchants
    {
        get
        {
            if (_enchants == null)
            {
                _enchants = GetResource<GameEntitiesSL>("enchants");
            }
            return _enchants;
        }
    }

    public GameEntitiesSL Towers
    {
        get
        {
            if (_towers == null)
            {
                _towers = GetResource<GameEntitiesSL>("towers");
            }
            return _towers;
        }
    }

    public GameEntitiesSL TowerShooters
    {
        get
        {
            if (_towerShooters == null)
            {
                _towerShooters = GetResource<GameEntitiesSL>("shooters");
            }
            return _towerShooters;
        }
    }

    public ShopCardsSL ShopCards
    {
        get
        {
            if (_shopCards == null)
            {
                _shopCards = GetResource<ShopCardsSL>("shop");
            }
            return _shopCards;
        }
        // Replaces both the cached field and the stored resource so that lookups by name and by
        // property agree.
        set
        {
            _shopCards = value;
            SetResource("shop", value);
        }
    }

    public TutorialSL Tutorial
    {
        get
        {
            if (_tutorial == null)
            {
                _tutorial = GetResource<TutorialSL>("tutorial");
            }
            return _tutorial;
        }
    }

    public EncyclopediaStorySL EncyclopediaStory
    {
        get
        {
            if (_encyclopediaStory == null)
            {
                _encyclopediaStory = GetResource<EncyclopediaStorySL>("story");
            }
            return _encyclopediaStory;
        }
    }

    public CreditsSL Credits
    {
        get
        {
            if (_credits == null)
            {
                _credits = GetResource<CreditsSL>("credits");
            }
            return _credits;
        }
    }

    public DamageTypesSL DamageTypes
    {
        get
        {
            if (_damageTypes == null)
            {
                _damageTypes = GetResource<DamageTypesSL>("damagetypes");
            }
            return _damageTypes;
        }
    }

    public ContextOffersSL ContextOffers
    {
        get
        {
            if (_contextOffers == null)
            {
                _contextOffers = GetResource<ContextOffersSL>("context_offers");
            }
            return _contextOffers;
        }
    }

    public ArenaCardsSL ArenaCards
    {
        get
        {
            if (_arenaCards == null)
            {
                _arenaCards = GetResource<ArenaCardsSL>("arena_cards");
            }
            return _arenaCards;
        }
    }

    public com.fenbenix.td.social.FacebookSettingsSL FacebookSettings
    {
        get
        {
            if (_facebookSettings == null)
            {
                _facebookSettings = GetResource<FacebookSettingsSL>("fb");
            }
            return _facebookSettings;
        }
    }

    public static bool Exists
    {
        get
        {
            return (null != Instance);
        }
    }

    /// <summary>
    /// Instance is assigned before base.Awake runs. Maps is created here because the last load step
    /// adds to it.
    /// </summary>
    public override void Awake()
    {
        Instance = this;

        if (Platforms.IsRetina)
        {
            _avatarSize = 100;
        }else
        {
            _avatarSize = 50;
        }

        Maps = new Dictionary<string, string>();

        base.Awake();

        // Settings marked download false are removed once, so neither the load chain nor lookup by
        // type ever sees them.
        if (resourceSettings.Any(rs => !rs.download))
        {
            resourceSettings = resourceSettings.Where(rs => rs.download).ToArray();
        }
    }

    /// <summary>
    /// Passing null resets the counter and requests the first setting.
    /// </summary>
    public void StartLoad()
    {
        HandleTransaction_Done(null);
    }

    /// <summary>
    /// Called once by StartLoad with null, then as the Done handler of each load transaction. A
    /// finished transaction is unsubscribed, and its result is stored under the name carried by its
    /// ParamAction before the next setting is requested. A transaction with an error ends the
    /// chain: nothing further loads and LoadCompleted is not raised.
    /// </summary>
    private void HandleTransaction_Done(ITransaction sender)
    {
        if (sender == null)
        {
            _counter = 0;
        }else
        {
            sender.Done -= HandleTransaction_Done;

            if (sender.Error != null)
            {
                return;
            }

            string name = (sender.Action as ParamAction).Param;
            var res = sender.GetResult();

            // Add requires each resourceName to be distinct across the settings.
            _resources.Add(name, res);

            _counter++;
        }

        if (_counter < resourceSettings.Length)
        {
            ResourceSetting resourceSetting = resourceSettings[_counter];

            if (LoadingProgressChanged != null)
            {
                // For example, with 4 settings and counter 1 this reports 0.25 before this
                // resource and 0.5 after it.
                LoadingProgressChanged(resourceSetting.resourceName, (float)_counter / (float)resourceSettings.Length, ((float)_counter + 1f) / ((float)resourceSettings.Length));
            }

            var loadResourceTransaction = ProfileManager.Instance.LoadResource(resourceSetting);
            loadResourceTransaction.Done += HandleTransaction_Done;
        }else
        {
            // Runs only after every setting has loaded, because it reads Cards, ShopCards and the
            // entity tables.
            SetupCardResources();

            if (cacheRandomMaps)
            {
                Logger.LogInfo("Caching random maps");
                foreach (RandomMapSL random in RandomLevels.maps)
                {
                    // A missing asset gives a null TextAsset, and a repeated mapFile makes Add
                    // throw. Either case is logged as not found and the map is skipped.
                    try
                    {
                        Maps.Add(random.mapFile, (Resources.Load(MAPS_PATH + random.mapFile) as TextAsset).text);
                    }
                    catch
                    {
                        Logger.LogError(random.mapFile + " not found");
                    }
                }
            }

            if (LoadCompleted != null)
            {
                LoadCompleted(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Maps a random map file name to its text; filled only when cacheRandomMaps is set.
    /// </summary>
    public Dictionary<string, string> Maps { get; private set; }

    /// <summary>
    /// Builds one CardResource per card in Cards.items, pairing its shop setting with the entity
    /// found by card key in its category's table. Tower and Magic cards also get a shooter looked
    /// up by the entity's type. Enchant and Creeps cards get no shooter, and other categories get
    /// neither. Entity and shooter are reset on each pass so values never carry over between cards.
    /// </summary>
    void SetupCardResources()
    {
        CardResources = new Dictionary<Cards, CardResource>();

        ShopCardSettingSL setting = null;
        GameEntitySL entity = null;
        GameEntitySL shooter = null;

        foreach (var i in Cards.items)
        {
            shooter = null;
            entity = null;
            setting = ShopCards.GetByKey(i.key);
            if (i.category == CardCategories.Tower)
            {
                entity = Towers.GetEntityWithName(i.key.ToString());
                if (entity != null && !string.IsNullOrEmpty(entity.type))
                    shooter = TowerShooters.GetEntityWithName(entity.type);
            }
            else if (i.category == CardCategories.Magic)
            {
                entity = Magic.GetEntityWithName(i.key.ToString());
                if (entity != null && !string.IsNullOrEmpty(entity.type))
                    shooter = MagicShooters.GetEntityWithName(entity.type);
            }
            else if (i.category == CardCategories.Enchant)
            {
                entity = Enchants.GetEntityWithName(i.key.ToString());
            }
            else if (i.category == CardCategories.Creeps)
            {
                entity = Creeps.GetEntityWithName(i.key.ToString());
            }

            // Add throws if Cards.items repeats a key.
            CardResources.Add(i.key, new CardResource(i, setting, entity, shooter));
        }
    }

    #region Avatar

    /// <summary>
    /// Called with the file path of a downloaded platform profile photo. It reads the file into the
    /// texture shared for that path and scales it down if oversized. It then applies the texture to
    /// each avatar waiting on the path and raises AvatarUpdated for each. A missing file only drops
    /// the waiters.
    /// </summary>
    public void GCProfilePhotoLoaded ( string path )
    {
        Logger.LogInfo("GCProfilePhotoLoaded " + path);

        // After this, GetAvatarMaterial treats the path as already loading and does not request it
        // again.
        _loadingTextures.Add(path);
        HashSet<string> set = null;
        if (!_waitingAvatarDict.TryGetValue (path, out set))
        {
            set = null;
        }

        if (File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            
            Texture2D texture;
            if (!_textureDict.TryGetValue(path, out texture)) {
                // A 0x0 texture serves as a placeholder that LoadImage resizes to the image.
                texture = new Texture2D (0, 0);
                _textureDict.Add(path, texture);
            }

            // A failed decode still falls through and assigns the texture to the waiters.
            if (!texture.LoadImage (bytes)) {
                Logger.LogWarning ( "GCProfilePhotoLoaded LoadImage " + path + " false" );
            } else if (texture.width > _avatarSize || texture.height > _avatarSize) {
                try {
                    TextureScale.Point(texture, _avatarSize, _avatarSize);
                } catch (Exception ex) {
                    Logger.LogWarning ("TextureScale " + ex.Message);
                }
            }
            
            if (set != null) {
                foreach (var key in set) {
                    AvatarResource avatarR = _avatarDict[key];
                    if (avatarR.AvatarMaterial.mainTexture != texture) {
                        avatarR.AvatarMaterial.mainTexture = texture;
                    }
                    if (AvatarUpdated != null) {
                        AvatarUpdated (key);
                    }
                }

                set.Clear ();
            }
        } else {
            Logger.LogWarning ( "GCProfilePhotoLoaded FileNoExists " + path );
            if (set != null) {
                set.Clear ();
            }
        }
    }

    /// <summary>
    /// Uses id "0" with no URL, the shared default slot showing defaultAvatarMaterial's texture.
    /// </summary>
    public Material GetDefaultAvatarMaterial()
    {
        return GetAvatarMaterial(null, null);
    }

    /// <summary>
    /// Builds the local PNG path for a platform player id with colons removed; for example, id
    /// "G:42" gives "G42.png" under persistentDataPath. An empty id gives an empty string.
    /// </summary>
    public string GetGCPhotoPath(string gcId)
    {
        if (string.IsNullOrEmpty(gcId))
        {
            return string.Empty;
        }else
        {
            return Path.Combine(Application.persistentDataPath, string.Format("{0}.png", gcId).Replace(":", string.Empty));
        }
    }

    /// <summary>
    /// Returns the material for id, creating one with the default texture on first use. It never
    /// changes the texture or starts a load. An empty id maps to "0".
    /// </summary>
    public Material GetAvatarMaterial (string id)
    {
        if (string.IsNullOrEmpty (id)) {
            id = "0";
        }

        AvatarResource avatarR;
        if (!_avatarDict.TryGetValue(id, out avatarR)) {
            avatarR = new AvatarResource(id, null, CreateAvatarMaterial());
            _avatarDict.Add(id, avatarR);
        }

        return avatarR.AvatarMaterial;
    }

    public Material GetAvatarMaterial (string id, string url)
    {
        Logger.LogInfo("GetAvatarMaterial: " + id + " : " + url);

        // An empty id always uses the default slot and discards the url.
        if (string.IsNullOrEmpty(id))
        {
            id = "0";
            url = null;
        }

        AvatarResource avatarR;
        if (!_avatarDict.TryGetValue(id, out avatarR)) {
            avatarR = new AvatarResource(id, null, CreateAvatarMaterial());
            _avatarDict.Add(id, avatarR);
        }

        string gcId = string.Empty;
        if (!string.IsNullOrEmpty(url))
        {
            if (url.StartsWith("gc://"))
            {
                gcId = url.Substring(5);
                if (gcId == string.Empty)
                {
                    url = string.Empty;
                }
                else
                {
                    url = GetGCPhotoPath(gcId);
                }
            }
            else if (url == "local")
            {
                if (SocialPlatformsController.Exists &&
                    SocialPlatformsController.Instance.IsPrimaryLoggedIn())
                {
                    gcId = SocialPlatformsController.Instance.GetPrimiryPlayerId();
                    url = GetGCPhotoPath(gcId);
                }
                else
                {
                    gcId = string.Empty;
                    url = string.Empty;
                }
            }
        }

        if (string.IsNullOrEmpty(url))
        {
            avatarR.Url = url;
            if (avatarR.AvatarMaterial.mainTexture != defaultAvatarMaterial.mainTexture)
            {
                avatarR.AvatarMaterial.mainTexture = defaultAvatarMaterial.mainTexture;
            }
        }else if (avatarR.Url != url) {
            avatarR.Url = url;
        }

        if (!string.IsNullOrEmpty(avatarR.Url)) {
            Logger.LogInfo("GetAvatarMaterial set texture: " + avatarR.Url);

            // A texture already loaded for this url is applied straight away.
            if (_textureDict.ContainsKey(avatarR.Url)) {
                Texture2D texture = _textureDict[avatarR.Url];

                if (avatarR.AvatarMaterial.mainTexture != texture) {
                    avatarR.AvatarMaterial.mainTexture = texture;
                }
            } else {
                // Otherwise the id is parked under the url so the finished load can update it; the
                // set keeps each id only once.
                if (!_waitingAvatarDict.ContainsKey(avatarR.Url)) {
                    _waitingAvatarDict.Add(avatarR.Url, new HashSet<string>()); 
                }

                _waitingAvatarDict[avatarR.Url].Add(avatarR.Id);

                if (!_loadingTextures.Contains(avatarR.Url)) {
                    // Network urls start a WWW load here. Platform photos are requested from the
                    // social controller only while the primary player is logged in; otherwise the
                    // id stays parked and no load starts.
                    if (string.IsNullOrEmpty(gcId)) {
                        _loadingTextures.Add(avatarR.Url);
                        StartLoadingAvatarByUrl(avatarR.Url);
                    }
                    else if ( SocialPlatformsController.Exists && SocialPlatformsController.Instance.IsPrimaryLoggedIn() ) {
                        _loadingTextures.Add(avatarR.Url);
                        SocialPlatformsController.Instance.StartLoadPlayers( new string[]{ gcId }, true );
                    }
                }
            }
        }

        return avatarR.AvatarMaterial;
    }

    /// <summary>
    /// On a non-editor web player with Facebook logged in, a Graph API url is first resolved
    /// through the API with redirect=false, taking the direct image url from data.url. If that call
    /// or the parsing fails, the original url is used. Either way the loader is keyed by the
    /// original url, which is the key used by LoadAvatar_Done and the waiting table.
    /// </summary>
    private void StartLoadingAvatarByUrl(string url)
    {
        if(Application.isWebPlayer && !Application.isEditor && FacebookManager.Instance.IsFBLoggedIn
            && url.StartsWith("https://graph.facebook.com/"))
        {
            string facebookApiSubstring = url.Replace("https://graph.facebook.com/", string.Empty) + "&redirect=false";

            Facebook.Unity.FB.API(facebookApiSubstring, Facebook.Unity.HttpMethod.GET, delegate(Facebook.Unity.IGraphResult getAvatartResult)
            {
                string requestUrl = url;
                if (string.IsNullOrEmpty(getAvatartResult.Error))
                {
                    try
                    {
                        string resultStrung = getAvatartResult.RawResult;
                        Debug.Log("Get Avatar URL answer: " + resultStrung);

                        var dict = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(resultStrung);
                        var dataDict = dict["data"] as Dictionary<string, object>;
                        requestUrl = dataDict["url"].ToString();
                    }
                    catch(Exception e)
                    {
                        Logger.LogWarning("Get Avatar URL error: " + e.ToString());
                    }
                }
                WWWQueuedLoader.Create(url, requestUrl, LoadAvatar_Done, null);
            });
        }else
        {
            WWWQueuedLoader.Create(url, url, LoadAvatar_Done, null);
        }
    }

    /// <summary>
    /// Returns the loaded texture for the avatar id's current url, or null when the id, url or
    /// texture is missing.
    /// </summary>
    public Texture2D GeTexture2D(string Key)
    {
        AvatarResource avatarR;
        _avatarDict.TryGetValue(Key, out avatarR);

        if (avatarR != null && !string.IsNullOrEmpty(avatarR.Url))
        {
            Texture2D texture;
            _textureDict.TryGetValue(avatarR.Url, out texture);
            return texture;
        }
        return null;
    }

    /// <summary>
    /// Handles the end of a WWW avatar load keyed by e.Name, the url the avatars registered under.
    /// The in-flight mark is cleared so a later request can retry. On an error from the loader or
    /// the WWW, the waiters are dropped and keep their current texture. On success the image fills
    /// the url's shared texture, is scaled down if oversized, and is applied to every waiter with
    /// AvatarUpdated raised per id.
    /// </summary>
    private void LoadAvatar_Done(object sender, WaiterWWWEventArgs e)
    {
        _loadingTextures.Remove(e.Name);
        string error = null;
        if (e.Error != null) {
            error = e.Error;
        } else if (!string.IsNullOrEmpty(e.Target.error)) {
            error = e.Target.error;
        }

        HashSet<string> set = null;
        if (!_waitingAvatarDict.TryGetValue (e.Name, out set))
        {
            set = null;
        }

        if (error != null) {
            Logger.LogInfo ("LoadAvatar_Done Error: " + error);
            if (set != null) {
                set.Clear();
            }
        } else {
            Logger.LogInfo ("LoadAvatar_Done:WWW " + e.Name);
            WWW www = e.Target;
            Texture2D texture;
            // Reusing the existing texture for the url updates every material already pointing at
            // it.
            if (!_textureDict.TryGetValue(e.Name, out texture)) {
                texture = new Texture2D (0, 0);
                _textureDict.Add(e.Name, texture);
            }
            www.LoadImageIntoTexture(texture);
            // For example, with _avatarSize 50 a 200x150 image becomes 50x50, while a 40x40 image
            // is left unchanged.
            if (texture.width > _avatarSize || texture.height > _avatarSize) {
                try {
                    TextureScale.Point(texture, _avatarSize, _avatarSize);
                }catch (Exception ex) {
                    Logger.LogWarning ("TextureScale " + ex.Message);
                }
            }

            if (GlobalEventManager.Instance.DebugMode) {
                Logger.LogInfo (string.Format ("LoadAvatar_Done texture: width {0},  height {1}", texture.width, texture.height));
            }

            if (set != null) {
                foreach (var key in set) {
                    AvatarResource avatarR = _avatarDict[key];
                    if (avatarR.AvatarMaterial.mainTexture != texture) {
                        avatarR.AvatarMaterial.mainTexture = texture;
                    }
                    if (AvatarUpdated != null) {
                        AvatarUpdated (key);
                    }
                }

                set.Clear();   
            }
        }
    }

    /// <summary>
    /// Gives each avatar its own material with the default shader and texture, so changing one
    /// avatar's texture leaves the others and defaultAvatarMaterial untouched.
    /// </summary>
    private Material CreateAvatarMaterial()
    {
        Material newMaterial = new Material(defaultAvatarMaterial.shader);

        newMaterial.mainTexture = defaultAvatarMaterial.mainTexture;

        return newMaterial;
    }

    #endregion


    /// <summary>
    /// Clears the static reference so Exists reports false once this manager is destroyed.
    /// </summary>
    void OnDestroy()
    {
        Instance = null;
    }
}
