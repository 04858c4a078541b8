/*
 * Defines the XML- and JSON-serialized configuration for levels, random maps, stages and rewards.
 * LevelsSL holds the level table and finds entries by scanning it in order, returning the first
 * match or null. LevelSL describes one level: its scenes, comic names, map and wave files,
 * starting values, rewards and prerequisites. LevelManager reaches it through
 * LevelStatistic.LevelSL to choose scenes and wave files. The reward classes keep their numbers in
 * SecureInt32 or SecureFloat wrappers behind plain int or float properties, and LevelSLExpansions
 * combines a base value with a per-wave bonus to get a total.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using com.fenbenix.td.core;
using JsonFx.Json;
using com.fenbenix.td.map;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.model;
using com.fenbenix.td.prerequisits;
using com.fenbenix.td.logic;
using com.fenbenix.objectmodel;
using com.fenbenix.td.utils.xml;


namespace com.fenbenix.td.level
{
    [Serializable]
    public class LevelsSL
    {
        [XmlAttribute("name")]
        public string name;
        [XmlArray("data"), XmlArrayItem("item")]
        public LevelSL[] levels;

        /// <summary>
        /// Every lookup here scans levels in order and returns the first entry that matches, so a
        /// repeated name and mode pair hides later entries; null means nothing matched.
        /// </summary>
        public LevelSL GetLevelWithName(string name, GameModes mode)
        {
            foreach (LevelSL info in levels)
                if(info.name == name && info.mode == mode)
                    return info;
            return null;
        }

        public LevelSL GetLevelWithKey(string key, GameModes mode)
        {
            foreach (LevelSL info in levels)
                if(info.key == key && info.mode == mode)
                    return info;
            return null;
        }

        /// <summary>
        /// Ignores mode, so it returns whichever mode of the key appears first in the table.
        /// </summary>
        public LevelSL GetFirstLevelWithKey(string key)
        {
            foreach (LevelSL info in levels)
                if (info.key == key)
                    return info;
            return null;
        }

        public LevelSL GetLevelWithIndex(int indx, GameModes mode)
        {
            foreach (LevelSL info in levels)
                if (info.index == indx && info.mode == mode)
                    return info;
            return null;
        }

        /// <summary>
        /// Entries with no featuredAchieves array are skipped; matching uses the Linq Contains
        /// extension on the array.
        /// </summary>
        public LevelSL GetLevelWithAchieveKey(string key)
        {
            foreach (LevelSL info in levels)
				if (info.featuredAchieves != null && info.featuredAchieves.Contains(key))
                    return info;
            return null;
        }


        /// <summary>
        /// Matches the key joined to the mode's enum name; for example, key Level01 in Normal mode
        /// matches "Level01Normal".
        /// </summary>
        public LevelSL GetLevelWithLevelKeyMode(string levelKeyMode)
        {
            foreach (LevelSL info in levels)
                if (info.key + info.mode == levelKeyMode)
                    return info;
            return null;
        }
    }

    [Serializable]
    public class LevelSL : ICloneable
    {
        /// <summary>
        /// Each new instance gets a fresh GUID. Deserialization replaces it when the guid attribute
        /// is present, and Clone copies it, so a clone keeps the same identity.
        /// </summary>
        [XmlAttribute("guid")]
        public string guid = Guid.NewGuid().ToString();
        [XmlAttribute("name")]
        public string name;
        [XmlAttribute("key")]
        public string key;
        [XmlAttribute("mode")]
        public GameModes mode;
        [XmlAttribute("logName")]
        public string logName = string.Empty;
        [XmlAttribute("fbid")]
        public string fbID;
        [XmlElement("musicName")]
        public string musicName;
        [XmlElement("ambientName")]
        public string ambientName;
        [XmlElement("index")]
        public int index;
        /// <summary>
        /// Defaults to Health1 when the XML has no map_pattern element, whereas RandomMapSL
        /// defaults to Health.
        /// </summary>
        [XmlElement("map_pattern")]
        public MapPatterns mapPattern = MapPatterns.Health1;
        [XmlElement("sceneName")]
        public string sceneName;
        [XmlElement("introComicsName")]
        public string introComicsName;
        [XmlElement("comicsName")]
        public string comicsName;
        [XmlElement("mapFile")]
        public string mapFile;
        [XmlElement("wavesFile")]
        public string wavesFile;
        /// <summary>
        /// In Arena mode LevelManager picks one of these at random in place of wavesFile.
        /// </summary>
        [XmlArray("randomWavesFiles"), XmlArrayItem("randomWavesFile")]
        public string[] randomWavesFiles;
        [XmlElement("bundleVersion")]
        public int bundleVersion;

        [XmlArray("achieves"), XmlArrayItem("achieve")]
        public string[] featuredAchieves;

        [XmlArray("uniqueWaveIcons"), XmlArrayItem("icon")]
        public string[] uniqueWaveIcons;

        //  rewards
        [XmlElement(typeof(RewardSL), ElementName = "Reward")]
        public RewardSL reward;

        //  game starting values
        [XmlElement("health")]
        public float health;
        [XmlElement("gold")]
        public float gold;
        /// <summary>
        /// The difficulty coefficient is held in a SecureFloat that starts as One; XML reads and
        /// writes it through the difficultyCoef property.
        /// </summary>
        private SecureFloat _difficultyCoef = SecureFloat.One;
        [XmlElement("playPriceCurrency")]
        public Currency playPriceCurrency = Currency.Silver;

        [XmlElement("difficultyCoef")]
        public float difficultyCoef
        {
          get { return _difficultyCoef.Value; }
          set { _difficultyCoef = new SecureFloat(value); }
        }

        //  waves
        [XmlElement("waves")]
        public Waves waves;

        //  map
        [JsonIgnore]
        [XmlElement("map")]
        public Map<MapWaypointEntity> map;

        [XmlElement("grindMap")]
        public DiffMapSL grindMap;

        //  description
        [XmlElement("description")]
        public string description;

        //  другие пререквизиты
        [XmlElement("unlock_prerequisite")]
        public PrerequisiteSL unlockPrerequisite;
        [XmlElement("card_prerequisite")]
        public PrerequisiteSL cardPrerequisite;

        [XmlIgnore, JsonIgnore]
        public bool IsBossLevel
        {
          // Random-mode levels never count as boss levels; in other modes, any key containing
          // "Boss", such as Boss06, does.
          get { return !GameModesExpansions.IsRandom(mode) && key.Contains("Boss"); }
        }

        [XmlElement("autodeck")]
        public AutodeckSL autodeck;

        //  спутники
        [XmlElement("satellites")]
        public int satellites;

        [XmlElement("blockBuild")]
        public bool blockBuild;

        [XmlElement("playPrice")]
        public int playPrice;

        [XmlArray("stages"), XmlArrayItem("stage")]
        public StageSL[] stages;

        /// <summary>
        /// The arrays, reward and waves are cloned, while map, grindMap, the prerequisites and
        /// autodeck are shared by reference with the copy. Fields not assigned here, such as
        /// logName, playPrice and stages, start at their initial values in the copy.
        /// </summary>
        public object Clone()
        {
            LevelSL levelSL = new LevelSL();
            levelSL.guid = guid;
            levelSL.name = name;
            levelSL.key = key;
            levelSL.mode = mode;
            levelSL.index = index;
            levelSL.mapPattern = mapPattern;
            levelSL.sceneName = sceneName;
            levelSL.introComicsName = introComicsName;
            levelSL.comicsName = comicsName;
            levelSL.mapFile = mapFile;
            levelSL.wavesFile = wavesFile;
            levelSL.bundleVersion = bundleVersion;
            levelSL.randomWavesFiles = CloneUtils.CloneArray(randomWavesFiles);
            levelSL.featuredAchieves = CloneUtils.CloneArray(featuredAchieves);
            levelSL.uniqueWaveIcons = CloneUtils.CloneArray(uniqueWaveIcons);
            levelSL.reward = reward == null ? null : reward.Clone() as RewardSL;
            levelSL.health = health;
            levelSL.gold = gold;
            levelSL.waves = waves == null ? null : waves.Clone() as Waves;
            levelSL.map = map;
            levelSL.grindMap = grindMap;
            levelSL.description = description;
            levelSL.unlockPrerequisite = unlockPrerequisite;
            levelSL.cardPrerequisite = cardPrerequisite;
            levelSL.autodeck = autodeck;
            levelSL.satellites = satellites;
            levelSL.difficultyCoef = difficultyCoef;
            return levelSL;
        }

        public static object Parse(DifferenceTreeNode node)
        {
            // Builds the level from the JSON text held in the node's Data.
            LevelSL result = SerializeUtility.JsonStr2Obj<LevelSL>(node.Data);
            return result;
        }
    }

    public static class LevelSLExpansions
    {
        /// <summary>
        /// The total is base money plus the first stage's wave count times the per-wave bonus; for
        /// example, base 100, bonus 10 and 5 waves give 150. stages needs at least one entry, and
        /// reward and its money part must be set.
        /// </summary>
        public static int GetEventRewardMoney(this LevelSL levelSL)
        {
            return levelSL.reward.rewardMoney.baseMoney + levelSL.stages[0].wavesCount * levelSL.reward.rewardMoney.bonus;
        }
        /// <summary>
        /// Uses the same formula for experience; for example, base 50, bonus 20 and 3 waves give
        /// 110.
        /// </summary>
        public static int GetEventRewardExp(this LevelSL levelSL)
        {
            return levelSL.reward.rewardXP.baseXP + levelSL.stages[0].wavesCount * levelSL.reward.rewardXP.bonus;
        }
        /// <summary>
        /// Survival money uses the same base-plus-per-wave formula as the event reward, again based
        /// on the first stage's waves.
        /// </summary>
        public static int GetSurvivalRewardMoney(this LevelSL levelSL)
        {
            return levelSL.reward.rewardMoney.baseMoney + levelSL.stages[0].wavesCount * levelSL.reward.rewardMoney.bonus;
        }
        public static int GetSurvivalRewardExp(this LevelSL levelSL)
        {
            return levelSL.reward.rewardXP.baseXP + levelSL.stages[0].wavesCount * levelSL.reward.rewardXP.bonus;
        }
        /// <summary>
        /// Reads the drop id from the first stage's own reward rather than from the level's reward.
        /// </summary>
        public static int GetSurvivalRewardDropId(this LevelSL levelSL)
        {
            return levelSL.stages[0].reward.rewardDrop.rg;
        }
    }

    [Serializable]
    public class RandomMapsSL
    {
        [XmlAttribute("name")]
        public String          name;
        [XmlArray("data"), XmlArrayItem("item")]
        public RandomMapSL[]   maps;

        /// <summary>
        /// Returns the first map whose key matches, or null if none does; GetMapWithScene matches
        /// on sceneName the same way.
        /// </summary>
        public RandomMapSL GetMapWithKey(String name)
        {
            foreach (RandomMapSL info in maps)
                if (info.key == name)
                    return info;
            return null;
        }
        public RandomMapSL GetMapWithScene(String sceneName)
        {
            foreach (RandomMapSL info in maps)
                if (info.sceneName == sceneName)
                    return info;
            return null;
        }

    }

    [Serializable]
    public class RandomMapSL
    {
        [XmlAttribute("key")]
        public String                                           key;
        [XmlElement("sceneName")]
        public string                                           sceneName;
        [XmlElement("mapFile")]
        public string                                           mapFile;
        [XmlElement("bundleVersion")]
        public int                                              bundleVersion;

        /// <summary>
        /// Both coefficients stay at 1 when their elements are absent from the XML, because the
        /// initializers run before deserialization.
        /// </summary>
        [XmlElement("topology_coef")]
        public float topology_coef = 1f;
        [XmlElement("speed_coef")]
        public float speed_coef = 1f;
        [XmlArray("randomSettings"), XmlArrayItem(typeof(RandomRangeSL), ElementName = "rnd")]
        public RandomRangeSL[]                                rndItems;
        [XmlArray("ways"), XmlArrayItem(typeof(WaySL), ElementName = "way")]
        public WaySL[]                                        ways;

        [XmlElement("map")]
        public Map<MapWaypointEntity>                       map;
        [XmlElement("map_pattern")]
        public MapPatterns mapPattern = MapPatterns.Health;

        public RandomRangeSL GetRandomItemWithName(string name)
        {
            // A null or empty rndItems array yields null before any scan; otherwise the first item
            // with the given name wins.
            if (rndItems == null || rndItems.Length == 0)
                return null;
 
            foreach (RandomRangeSL info in rndItems)
                if (info.name == name)
                    return info;
            return null;
        }

    }

    [Serializable]
    public class RewardDropSL : ICloneable
    {
        /// <summary>
        /// The drop id starts as SecureInt32.MinusOne until the rg attribute sets it.
        /// </summary>
        private SecureInt32 _rg = SecureInt32.MinusOne;
        [XmlAttribute("rg")]
        public int rg { get { return _rg.Value; } set { _rg = new SecureInt32(value); } } // farm entity id

        public RewardDropSL()
        {
        }

        public object Clone()
        {
            // Copies the wrapped field directly instead of unwrapping and rewrapping it through
            // rg.
            RewardDropSL rewardDropSL = new RewardDropSL();
            rewardDropSL._rg = _rg;
            return rewardDropSL;
        }
    }

    [Serializable]
    public class RewardMoneySL : ICloneable
    {
        private SecureInt32 _baseMoney = SecureInt32.Zero;
        [XmlAttribute("base")]
        public int baseMoney { get { return _baseMoney.Value; } set { _baseMoney = new SecureInt32(value); } }
        private SecureInt32 _bonus = SecureInt32.Zero;
        [XmlAttribute("bonus")]
        public int bonus { get { return _bonus.Value; } set { _bonus = new SecureInt32(value); } } // bonus money for each wave

        public RewardMoneySL()
        {
        }

        public object Clone()
        {
            // Copies through the properties, so the clone gets newly wrapped values.
            RewardMoneySL rewardMoneySL = new RewardMoneySL();
            rewardMoneySL.baseMoney = baseMoney;
            rewardMoneySL.bonus = bonus;
            return rewardMoneySL;
        }
    }

    [Serializable]
    public class RewardSL : ICloneable
    {
        [XmlElement(typeof(RewardXPSL), ElementName = "XP")]
        public RewardXPSL     rewardXP;
        [XmlElement(typeof(RewardMoneySL), ElementName = "Money")]
        public RewardMoneySL  rewardMoney;
        // колода и карточки
        [XmlElement(typeof(RewardDropSL), ElementName = "DropRg")]
        public RewardDropSL   rewardDrop;    // farm deck

        [XmlArray("Cards"), XmlArrayItem("item")]
        public Cards[]  rewardCards;

        public RewardSL()
        {
        }

        public object Clone()
        {
            // Each reward part is cloned when present and left null when absent; the cards array
            // is copied with CloneUtils.CloneArray.
            RewardSL rewardSL = new RewardSL();
            rewardSL.rewardXP     = rewardXP == null ? null : rewardXP.Clone() as RewardXPSL;
            rewardSL.rewardDrop   = rewardDrop == null ? null : rewardDrop.Clone() as RewardDropSL;
            rewardSL.rewardMoney  = rewardMoney == null ? null : rewardMoney.Clone() as RewardMoneySL;
            rewardSL.rewardCards  = CloneUtils.CloneArray<Cards>(rewardCards);
            return rewardSL;
        }
    }

    [Serializable]
    public class RewardXPSL : ICloneable
    {
        private SecureInt32 _baseXP = SecureInt32.Zero;
        [XmlAttribute("base")]
        public int baseXP { get { return _baseXP.Value; } set { _baseXP = new SecureInt32(value); } }
        private SecureInt32 _bonus = SecureInt32.Zero;
        [XmlAttribute("bonus")]
        public int bonus { get { return _bonus.Value; } set { _bonus = new SecureInt32(value); } } // bonus experience for each wave

        public RewardXPSL()
        {
        }

        public object Clone()
        {
            RewardXPSL rewardXPSL = new RewardXPSL();
            rewardXPSL.baseXP = baseXP;
            rewardXPSL.bonus = bonus;
            return rewardXPSL;
        }
    }

    /// <summary>
    /// XmlType gives this type the name LevelStageSL in XML.
    /// </summary>
    [XmlType("LevelStageSL")]
    public class StageSL
    {
        /// <summary>
        /// The first stage's wavesCount multiplies the per-wave bonuses in LevelSLExpansions.
        /// </summary>
        [XmlAttribute("wavesCount")]
        public int      wavesCount;
        [XmlElement("Reward")]
        public RewardSL reward;
    }
}
