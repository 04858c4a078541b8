/*
 * Holds shared game constants; string keys for entity types, events, animations, bones and runes;
 * helpers that classify game modes; forge settings mapped to XML; and a struct of cached component
 * references for a game object. The forge classes are shaped for System.Xml.Serialization, whose
 * attributes map fields to XML attribute and element names, and their lookup methods scan the
 * loaded arrays. Apart from PlayformTypes, the string keys are static fields rather than
 * constants, so code can reassign them at runtime.
 */
using UnityEngine;
using System;
using Object = System.Object;

using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    //-- Game constants

    public class PlayformTypes
    {
        public const String WEB_DEV = "dev";
        public const String FACEBOOK = "fb";
        public const String WEB = "web";
        public const String PW_STANDALONE = "pwsa";

        /// <summary>
        /// A mutable static, unlike the constants above; it starts as the FACEBOOK value "fb".
        /// </summary>
        public static string currentPlatform = FACEBOOK;
    }

    /// <summary>
    /// Extension methods on GameModes whose groups overlap: Survival is both IsSurvival and
    /// IsNormal, RandomSurvival is both IsRandom and IsSurvival, and HardSurvival is both
    /// IsSurvival and IsHard.
    /// </summary>
    public static class GameModesExpansions
    {
        public static bool IsRandom(this GameModes mode)
        {
            return (mode == GameModes.RandomEasy || mode == GameModes.RandomMedium || mode == GameModes.RandomHard || mode == GameModes.RandomSurvival);
        }

        public static bool IsSurvival(this GameModes mode)
        {
            return mode == GameModes.Survival || mode == GameModes.RandomSurvival || mode == GameModes.HardSurvival;
        }

        public static bool IsNormal(this GameModes mode)
        {
            return mode == GameModes.Survival || mode == GameModes.Normal || mode == GameModes.Event || mode == GameModes.Arena;
        }

        public static bool IsHard(this GameModes mode)
        {
            return mode == GameModes.Hard || mode == GameModes.HardSurvival;
        }
    }
    public class GameEntityTypes
    {
        public static string Unknown = "unknown";
        public static string Tower = "towers";
        public static string Random = "random";
        public static string Tutorial = "tutorial";
        public static string EncyclopediaStorySL = "story";
        public static string Shooter = "shooters";
        public static string Magic_Shooter = "magic_shooters";
        public static string Creep = "creeps";
        public static string Magic = "magic";
        public static string Talent = "talents";
        public static string Hints = "hints";
        public static string Enchant = "enchants";
        public static string Upgrade = "upgrades";
        public static string Tile = "tiles";
        public static string Bullet = "bullets";
        public static string Path_Hint = "path_hint";
        public static string Prime = "primes";
        public static string MapObjects = "mapObjects";
        public static string Runes = "runes";
        public static string Totems = "totems";
        public static string Achieves = "achieves"; 
        public static string Lives = "lives";
        public static string Random_Groups = "random_groups";
    }

    /// <summary>
    /// Each event key's value equals its field name, and the same holds in GameEntityEvents and
    /// GlobalEvents.
    /// </summary>
    public class GameEntityEventNames
    {
        public static string OnActivated = "OnActivated";
        public static string OnDeactivated = "OnDeactivated";
        public static string OnShoot = "OnShoot";
        public static string OnDamage = "OnDamage";
        public static string OnDie = "OnDie";
    }

    public class GameEntityEvents
    {
        public static string DEMON_TOTEM_DIE = "DEMON_TOTEM_DIE";
        public static string ALL_DEMON_TOTEM_DEAD = "ALL_DEMON_TOTEM_DEAD";
    }

    public class GlobalEvents
    {
        public static string SHAKE_CAMERA = "SHAKE_CAMERA";
        public static string GIVE_PRIME = "GIVE_PRIME";
        public static string TOGGLE_FULLSCREEN = "TOGGLE_FULLSCREEN";
    }
    /// <summary>
    /// Each constructor fills one value and leaves the other at its default, 0 for the float and
    /// null for the string; the parameterless one leaves both at their defaults.
    /// </summary>
    public class GlobalEventsArgs : EventArgs
    {
        public GlobalEventsArgs(float argValue)
        {
            ArgFloatValue = argValue;
        }
        public GlobalEventsArgs(string argValue)
        {
            ArgStringValue = argValue;
        }

        public GlobalEventsArgs(){}

        public float ArgFloatValue { get; private set; }
        public string ArgStringValue { get; private set; }
    }

    public class AnimationNames
    {
        public static string Default = "default";
        public static string None = "none";
        public static string Run = "run";
        public static string Walk = "walk";
        public static string Death = "death";
        public static string Stun = "stun";
        public static string Fall = "fall";
        public static string Spawn = "spawn";
        public static string Despawn = "despawn";
        public static string TowerShoot = "shoot";
        public static string Idle = "idle";
        public static string Idle1 = "idle1";
        public static string Idle2 = "idle2";
        public static string TowerRotation = "rotate";
    }

    public class BoneNames
    {
        public static string Bone_RotY = "RotateY";
        public static string Bone_RotX = "RotateX";
    }

    /// <summary>
    /// Each upgrade rune name is its base rune name with "_upgrade" appended.
    /// </summary>
    public class RuneNames
    {
        public static string Health_Rune = "fx_rune_health";
        public static string FireRange_Rune = "fx_rune_fireRange";
        public static string FireRate_Rune = "fx_rune_fireRate";

        public static string Health_Rune_Upgrade = "fx_rune_health_upgrade";
        public static string FireRate_Rune_Upgrade = "fx_rune_fireRate_upgrade";
        public static string FireRange_Rune_Upgrade = "fx_rune_fireRange_upgrade";
    }

    /// <summary>
    /// The private constructor means instance always returns the single object created when the
    /// class loads; every value is static, so that object holds no data of its own.
    /// </summary>
    public sealed class Constants
    {
        private Constants() {}
        public static Constants instance
        {
            get {return _instance;}
        }
        private static readonly Constants _instance = new Constants();
        
        public static string MANAGERS_NAME = "_Managers";
        public static string LIBRARY_NAME = "Library";
#region Z levels
        /// <summary>
        /// Z positions along one float axis; the game fade sits 10 units beyond the all-screen fade
        /// (1220 against 1210).
        /// </summary>
        public static float ALL_FADE_Z_POSITION = 1210f;
        public static float GUI_Z_POSITION = 0f;
        public static float GAME_FADE_Z_POSITION = 1220f;
#endregion
        /// <summary>
        /// Layer names, turned into indices with LayerMask.NameToLayer, as UIFXComponent does for
        /// LOADSCREEN_LAYER.
        /// </summary>
        public static string GUI_LAYER = "GUI";
        public static string LOADSCREEN_LAYER = "LoadScreen";
        public static string ENEMIES_LAYER = "Enemies";
        public static string TILES_LAYER = "Tiles";
        public static string TOWERS_LAYER = "Towers";
        public static string CAMERA_CONTROLLER_LAYER = "CameraController";
        public static string CAMERA_ROTATION = "cameraRotation";
        
        public static  float SALE_TOWER_PERCENT = 30f;
        public static  float CARD_HOLD_DELAY =1f;
        /// <summary>
        /// Ten HUD object names, in a fixed order.
        /// </summary>
        public static string[] HUD_ELEMENT_NAMES = new string[] { "LifeButton", "PrimeButton", "DeckPanel", "CallNextWaveButton", "MenuButton", "PauseButton", "SettingsButton", "SpeedButton", "SellButton", "UpgradeButton" }; 

        /// <summary>
        /// Deck slot counts per card kind: 6 towers, 2 enchants and 2 magic, 10 in total.
        /// </summary>
        public static int NUM_DECK_TOWERS = 6;
        public static int NUM_DECK_ENCHANTS = 2;
        public static int NUM_DECK_MAGIC = 2;

        public static int TRIGGER_STAY_PERIOD = 60; // frames

        /// <summary>
        /// Evaluates to 0.019, so a value of 1000 scales to 19.
        /// </summary>
        public static float AREA_SCALE_FACTOR = 19.0f / 1000.0f;

        // Debuffs Colors
        public static Color DOT_COLOR = new Color(0.11f, 0.5f, 0.11f);
        /// <summary>
        /// RGB components in the 0–1 range; the three-argument Color constructor sets alpha to 1.
        /// </summary>
        public static Color SLOWDOWN_COLOR = new Color(0.27f, 0.39f, 0.7f);

        public static bool unselectables = false;

        public static float TIMEOUT_CONNECTION = 20f;
        public static string ARENA_MG_DROP_POSTFIX = "_ArenaMGDrop";
        public static string ARENA_MG_OPEN_STACK_POSTFIX = "_ArenaMGOpenStack";
        /// <summary>
        /// &lt;&lt; binds tighter than |, so the mask is 4 | 2 | 1 = 7, the lowest three bits set.
        /// </summary>
        public static int ARENA_MG_OPEN_STACK_MASK = 1 << 2 | 1 << 1 | 1;
    }
    public sealed class EnemyMask
    {
        public EnemyMask() { }
        public int value { get; set; }
        public static string MaskToName(int mask)
        {
            return "mask";
        }
        public static int NameToMask(string enemyName)
        {
            return 0;
        }
    }

    /// <summary>
    /// Read with XmlSerializer: items come from &lt;distributePattern&gt; with &lt;item&gt;
    /// children, abilities from &lt;distributeAbilitiesPattern&gt;, and fuseMod from an attribute.
    /// </summary>
    public class ForgeSL
    {
        [XmlArray("distributePattern"), XmlArrayItem(typeof(ForgeDistributePatternSL), ElementName = "item")]
        public ForgeDistributePatternSL[] items;
        [XmlArray("distributeAbilitiesPattern"), XmlArrayItem(typeof(ForgeAbilityPatternSL), ElementName = "item")]
        public ForgeAbilityPatternSL[] abilities;
        /// <summary>
        /// Stays 1 when the attribute is absent, because the serializer fills a newly constructed
        /// object.
        /// </summary>
        [XmlAttribute("fuseMod")]
        public float fuseMod = 1;

        /// <summary>
        /// Scans every item and keeps the last one whose mod matches exactly (case-sensitive) and
        /// whose type matches; returns 0 when none match or items is null.
        /// </summary>
        public int GetPercentByType(string mod, ModifierFieldTypes type)
        {
            int fieldPercent = 0;
            if (items != null)
            {
                foreach (ForgeDistributePatternSL item in items)
                {
                    if (item.mod == mod && item.type == type)
                    {
                        fieldPercent = item.percent;
                    }
                }
            }
            return fieldPercent;
        }

        /// <summary>
        /// Unlike GetPercentByType, it returns the first matching ability's key, or an empty string
        /// when none match or abilities is null.
        /// </summary>
        public string GetAbilityDiffLocKey(AbilityTypes abilityType)
        {
            if (abilities != null)
            {
                foreach (ForgeAbilityPatternSL item in abilities)
                {
                    if (item.abilityType == abilityType)
                    {
                        return item.difLocKey;
                    }
                }
            }
            return String.Empty;
        }
    }

    /// <summary>
    /// evolutionSettings is read from &lt;evolutionSettings&gt; with &lt;evol&gt; children, and
    /// rarityCardSettings from &lt;rarity&gt; with &lt;card&gt; children.
    /// </summary>
    public class ForgeParamsSL
    {
        [XmlArray("evolutionSettings"), XmlArrayItem(typeof(EvolSL), ElementName = "evol")]
        public EvolSL[] evolutionSettings;
        [XmlArray("rarity"), XmlArrayItem(typeof(RaritySL), ElementName = "card")]
        public RaritySL[] rarityCardSettings;

        /// <summary>
        /// The backing wrappers start at Zero; each property below unwraps through Value on read
        /// and builds a new wrapper on write, which is also how the XML reader sets them.
        /// </summary>
        private SecureInt32 _fuseIncreasePercent = SecureInt32.Zero; 
        private SecureFloat _baseFusePrice = SecureFloat.Zero;
        private SecureFloat _fuseLevelBonus = SecureFloat.Zero;
        private SecureFloat _twoOnTwoEvolution = SecureFloat.Zero;

        [XmlAttribute("fuseIncreasePercent")]
        public int fuseIncreasePercent
        {
            get { return _fuseIncreasePercent.Value; }
            set { _fuseIncreasePercent = new SecureInt32(value); }
        }

        [XmlAttribute("baseFusePrice")]
        public float baseFusePrice
        {
            get { return _baseFusePrice.Value; }
            set { _baseFusePrice = new SecureFloat(value); }
        }

        [XmlAttribute("fuseLevelBonus")]
        public float fuseLevelBonus
        {
            get { return _fuseLevelBonus.Value; }
            set { _fuseLevelBonus = new SecureFloat(value); }
        }

        [XmlAttribute("twoOnTwoEvolution")]
        public float twoOnTwoEvolution
        {
            get { return _twoOnTwoEvolution.Value; }
            set { _twoOnTwoEvolution = new SecureFloat(value); }
        }

        /// <summary>
        /// The last entry with the given level wins; null when no entry matches or the array is
        /// missing.
        /// </summary>
        public EvolSL GetSettingsByEvolLevel(int evolLevel)
        {
            EvolSL settings = null;
            if (evolutionSettings != null)
            {
                foreach (EvolSL item in evolutionSettings)
                {
                    if (item.level == evolLevel)
                    {
                        settings = item;
                    }
                }
            }
            return settings;
        }
        /// <summary>
        /// Uses the same last-match rule, keyed by rarity.
        /// </summary>
        public RaritySL GetSettingsByRarity(CardRarity rarity)
        {
            RaritySL settings = null;
            if (rarityCardSettings != null)
            {
                foreach (RaritySL item in rarityCardSettings)
                {
                    if (item.rarity == rarity)
                    {
                        settings = item;
                    }
                }
            }
            return settings;
        }
    }
    /// <summary>
    /// Settings for one evolution level, each value read from an attribute of &lt;evol&gt;.
    /// </summary>
    public class EvolSL
    {
        [XmlAttribute("level")]
        public int level;
        [XmlAttribute("increasePercent")]
        public float increasePercent;
        [XmlAttribute("capacityMod")]
        public float capacityMod;
        [XmlAttribute("baseEvolPrice")]
        public float baseEvolPrice;
        [XmlAttribute("powerMod")]
        public float powerMod;
    }

    /// <summary>
    /// Per-rarity card settings, read from the attributes of &lt;card&gt;.
    /// </summary>
    public class RaritySL
    {
        [XmlAttribute("rarity")]
        public CardRarity rarity;
        [XmlAttribute("levelLimit")]
        public int levelLimit;
        [XmlAttribute("upPrice")]
        public int upPrice;
        [XmlAttribute("basePrice")]
        public int basePrice;

        [XmlAttribute("pwr")]
        public float pwr; //ForceMod
        [XmlAttribute("capacity")]
        public float capacity; // CapacityMod

        [XmlAttribute("priceFuseMod")]
        public float priceFuseMod;
        [XmlAttribute("priceEvolMod")]
        public float priceEvolMod;

        [XmlAttribute("addFusePrice")]
        public float addFusePrice; // Additional price for previous result

        [XmlAttribute("capacityFuseLevelMod")]
        public float capacityFuseLevelMod;
        [XmlAttribute("priceFuseLevelMod")]
        public float priceFuseLevelMod;
    }
    /// <summary>
    /// ForgeSL.GetPercentByType matches on mod and type together.
    /// </summary>
    public class ForgeDistributePatternSL
    {
        [XmlAttribute("mod")]
        public string mod;
        [XmlAttribute("type")]
        public ModifierFieldTypes type;
        [XmlAttribute("percent")]
        public int percent;
    }

    public class ForgeAbilityPatternSL
    {
        /// <summary>
        /// [NonSerialized] affects runtime binary serialization only; XmlSerializer does not honor
        /// it and still maps the abilityType attribute.
        /// </summary>
        [XmlAttribute("abilityType")]
        [NonSerialized]
        public AbilityTypes abilityType;
        [XmlAttribute("difLocKey")]
        public string difLocKey;

        /// <summary>
        /// The field distribution for one ability, read from &lt;fields&gt; with &lt;field&gt;
        /// children.
        /// </summary>
        [XmlArray("fields"), XmlArrayItem(typeof(ForgeAbilityDistributePatternSL), ElementName = "field")]
        public ForgeAbilityDistributePatternSL[] fieldsDistribution;
    }
    public class ForgeAbilityDistributePatternSL
    {
        [XmlAttribute("mod")]
        public string mod;
        [XmlAttribute("percent")]
        public float percent;
    }

    /// <summary>
    /// Cached data structure based on Unity's Mono Events
    /// </summary>
    public struct GameObjectInfo
    {
        /// <summary>
        /// GameObjectInfo is a struct, so assigning it copies all these references, and setting a
        /// property on a copy leaves the original unchanged.
        /// </summary>
        private Transform _transform;
        private GameObject _gameObject;
        private Transform[] _children;

        private MeshRenderer _meshRenderer;
        private Renderer _renderer;
        private Renderer[] _modelRenderers;
        private SkinnedMeshRenderer _skinnedRenderer;
        private Rigidbody _rigidBody;
        private Animation _animation;
        private MeshFilter _mesh;
        private Collider _collider;
        private ParticleEmitter[] _particleEmitters;
        private ParticleSystem[] _particleSystems;

        private Bounds _bounds;

        private Transform _model;
        /// <summary>
        /// A public field, unlike the other members, which go through properties.
        /// </summary>
        public Vector3 mapOffset;
        public Transform transform
        {
            get { return _transform; }
            set { _transform = value; }
        }
        public GameObject gameObject
        {
            get { return _gameObject; }
            set { _gameObject = value; }
        }
        public Transform[] children
        {
            get { return _children; }
            set { _children = value; }
        }
        public MeshRenderer meshRenderer
        {
            get { return _meshRenderer; }
            set { _meshRenderer = value; }
        }
        /// <summary>
        /// Returns the mesh renderer if set, otherwise the skinned renderer, otherwise the generic
        /// one; with both _meshRenderer and _renderer set, the mesh renderer wins.
        /// </summary>
        public Renderer renderer
        {
            get 
            {
                if (null != _meshRenderer)
                {
                    return _meshRenderer;
                }

                if (null != _skinnedRenderer)
                {
                    return _skinnedRenderer;
                }

                return _renderer;
            }
            // The setter writes only the generic field, so a value assigned here is returned only
            // while neither specialized renderer is set.
            set { _renderer = value; }
        }
        public Renderer[] modelRenderers
        {
            get { return _modelRenderers; }
            set { _modelRenderers = value; }
        }
        public SkinnedMeshRenderer skinnedRenderer
        {
            get { return _skinnedRenderer; }
            set { _skinnedRenderer = value; }
        }
        public Rigidbody rigidBody
        {
            get { return _rigidBody; }
            set { _rigidBody = value; }
        }
        public Animation animation
        {
            get { return _animation; }
            set { _animation = value; }
        }
        public MeshFilter mesh
        {
            get { return _mesh; }
            set { _mesh = value; }
        }
        public Collider collider
        {
            get { return _collider; }
            set { _collider = value; }
        }
        public ParticleEmitter[] particleEmitters
        {
            get { return _particleEmitters; }
            set { _particleEmitters = value; }
        }
        public ParticleSystem[] particleSystems
        {
            get { return _particleSystems; }
            set { _particleSystems = value; }
        }
        public Bounds bounds
        {
            get { return _bounds; }
            set {_bounds = value; }
        }
        public Transform model
        {
            get { return _model; }
            set { _model = value; }
        }
    }

}
