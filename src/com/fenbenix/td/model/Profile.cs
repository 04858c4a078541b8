/*
 * Holds one player's saved state and answers game-rule questions about it. The state covers
 * currencies and level progress, card collections, decks, shops, buffs, achievements, tutorial
 * steps, bit flags and the arena. Most properties read and write the inherited Get/Set store by
 * name with a default, so missing values fall back rather than fail. DailySharingCount,
 * AchievesByCategory and RewardsCDs are derived from that store on first read. UpdateShop rebuilds
 * the shop dictionaries from ResourceManager data, and the context shop adds, expires and removes
 * offers and persists them through ProfileStorage. Level navigation reads the inherited
 * StoryLevels together with Grinds, and event and arena levels are gated by buffs whose names end
 * in ProfileManager.LoginType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.objectmodel;
using com.fenbenix.td.achieve;
using com.fenbenix.td.appstore;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.prerequisits;
using com.fenbenix.td.resource;
using com.fenbenix.td.social;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using Debug = UnityEngine.Debug;

namespace com.fenbenix.td.model
{
    /// <summary>
    /// Declares two int-typed property names at class level; this class has no accessors for either
    /// of them.
    /// </summary>
    [UpdateHideProperty("RateWinsCounter", typeof(int))]
    [UpdateHideProperty("FacebookLikeWinsCounter", typeof(int))]
    public class Profile : Player
    {
        #region Static fields and constants
        /// <summary>
        /// Used as the default for Flags when the store has no value, and filled by the static
        /// constructor. It is public and mutable, so changing it alters the starting flags of every
        /// profile that has no stored Flags.
        /// </summary>
        public static long startFlags = 0L;
        #endregion

        #region Fields
        /// <summary>
        /// Cached entry count of DailySharing. Null means the value must be recomputed;
        /// HandlePropertiesChanged sets it to null whenever DailySharing changes.
        /// </summary>
        private int? _dailySharingCount;
        /// <summary>
        /// Achievements grouped by category, built on the first read of AchievesByCategory. Nothing
        /// in this class resets it, so changes to Achieves after that first read leave the grouping
        /// as it was.
        /// </summary>
        private Dictionary<AchieveCategories, Achieve[]> _achievesByCategory;
        /// <summary>
        /// Video reward cooldown end times in Unix seconds, keyed by card. RewardsCDs builds it
        /// from VideoRewardsCDs on first use, and SetVideoRewardCD then updates it alongside the
        /// stored dictionary.
        /// </summary>
        private Dictionary<Cards, long> _videoRewardsCDs;
        /// <summary>
        /// When true, the progress-gated panel checks (TalentsOpened, CollectionOpened, ShopOpened,
        /// ForgeOpened, RarityUpgradeOpened, CanSetRedDiamondBuff) return true whatever the
        /// player's progress.
        /// </summary>
        public bool openAllPanels;
        #endregion

        #region Properties

//-----------------Для дебажных целей-------------------
        [UpdateProperty]
		public bool TestKA { get { return Get<bool>("TestKA", GlobalPreferences.UseTestKontagent); } set { Set("TestKA", value); } }
//-----------------Для дебажных целей-------------------

        #region Currency and LevelProgressing
         [UpdateProperty(PropertyType = typeof (SecureInt32))]
        public int Level { get { var value = Get<SecureInt32>("Level", SecureInt32.One); return value.Value; } set { Set("Level", new SecureInt32(value)); } }
        /// <summary>
        /// Like Level above, Exp is stored as a SecureInt32: the getter unwraps it and the setter
        /// wraps a new instance. The default is zero. ExpForNextLevel reads both Exp and Level.
        /// </summary>
        [UpdateProperty(PropertyType = typeof (SecureInt32))]
        public int Exp { get { var value = Get<SecureInt32>("Exp", SecureInt32.Zero); return value.Value; } set { Set("Exp", new SecureInt32(value)); } }

        /// <summary>
        /// Silver balance. EnoughtMoneyToBuy and EnoughtMoneyToEnter compare Silver prices against
        /// it.
        /// </summary>
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int Silver { get { var value = Get<SecureInt32>("Silver", SecureInt32.Zero); return value.Value; } set { Set("Silver", new SecureInt32(value)); } }
        /// <summary>
        /// Gold balance. EnoughtMoneyToBuy and EnoughtMoneyToEnter compare Gold prices against it.
        /// </summary>
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int Gold { get { var value = Get<SecureInt32>("Gold", SecureInt32.Zero); return value.Value; } set { Set("Gold", new SecureInt32(value)); } }
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int Real { get { var value = Get<SecureInt32>("Real", SecureInt32.Zero); return value.Value; } set { Set("Real", new SecureInt32(value)); } }
        /// <summary>
        /// Collection capacity, defaulting to zero. GetCardCollectionSpace subtracts the number of
        /// owned cards from it, so the result can be negative.
        /// </summary>
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int CardLimit { get { var value = Get<SecureInt32>("CardLimit", SecureInt32.Zero); return value.Value; } set { Set("CardLimit", new SecureInt32(value)); } }

        /// <summary>
        /// Must be empty, "Start", or a key of StoryLevels. CompareLevels and GetProgressLevelIndex
        /// treat empty and "Start" as index 0 and look anything else up in StoryLevels.
        /// </summary>
        [UpdateProperty]
        public string ProgressLevel { get { return Get("ProgressLevel", string.Empty); } set { Set("ProgressLevel", value); } }
        /// <summary>
        /// A level key without its mode suffix, paired with LastMode. GetLastLevel and
        /// GetLastStoryLevel write "Level01" here when it is empty.
        /// </summary>
        [UpdateProperty]
        public string LastLevel { get { return Get("LastLevel", string.Empty); } set { Set("LastLevel", value); } }
        /// <summary>
        /// Mode of the last level played, defaulting to Normal. SetLastLevel writes it together
        /// with LastLevel.
        /// </summary>
        [UpdateProperty]
        public GameModes LastMode { get { return Get("LastMode", GameModes.Normal); } set { Set("LastMode", value); } }
        #endregion

        [UpdateProperty]
        public int DailyProgress { get { return Get("DailyProgress", 0); } set { Set("DailyProgress", value); } }
        /// <summary>
        /// A comma-separated list of share keys. DailySharingCount counts its entries, and
        /// IsSharePaid checks it for a key by substring.
        /// </summary>
        [UpdateProperty]
        public string DailySharing { get { return Get("DailySharing", string.Empty); } set { Set("DailySharing", value); } }
        
        /// <summary>
        /// The number of comma-separated entries in DailySharing, recomputed only when the cache
        /// has been cleared. For example, "a,b,c" gives 3 and an empty string gives 0; Split keeps
        /// empty pieces, so "a,," also gives 3.
        /// </summary>
        public int DailySharingCount
        {
            get
            {
                // The constructor seeds the cache with 0, so until a DailySharing change clears
                // it, this read returns 0 without parsing the string.
                if (!_dailySharingCount.HasValue)
                {
                    var dsString = DailySharing;

                    if (string.IsNullOrEmpty(dsString))
                        _dailySharingCount = 0;
                    else
                        _dailySharingCount = DailySharing.Split(',').Length;
                }

                // The branch above always assigns a value, so the fallback of 0 only guards the
                // nullable type.
                return _dailySharingCount ?? 0;
            }
        }

        #region Integrity validation
        [UpdateProperty]
        public string SyncHash { get { return Get("SyncHash", string.Empty); } set { Set("SyncHash", value); } }
        #endregion

        #region Context shop
        [UpdateProperty]
        public string CurrentOffer { get { return Get("CurrentOffer", string.Empty); } set { Set("CurrentOffer", value); } }
        /// <summary>
        /// A 64-bit set in which each FlagProperties value is used as a bit index through
        /// FlagsHelper. SetFlag and CheckFlag are its accessors, and startFlags is its default.
        /// </summary>
        [UpdateProperty]
        public long Flags { get { return Get("Flags", startFlags); } set { Set("Flags", value); } }
        #endregion
        #region Loot
        /// <summary>
        /// The "as" cast yields null when nothing, or something of another type, is stored. The
        /// constructor does not create a Loot.
        /// </summary>
        [UpdateProperty]
        public Loot Loot { get { return Get("Loot") as Loot; } set { Set("Loot", value); } }
        /// <summary>
        /// May be null for the same reason as Loot; the constructor does not create it either.
        /// </summary>
        [UpdateProperty]
        public Loot Daily { get { return Get("Daily") as Loot; } set { Set("Daily", value); } }
        #endregion

        #region Collection
        /// <summary>
        /// Owned cards keyed by card Id, the key field given in the constructor. Both main decks
        /// are built over this collection, and most deck and rule checks scan its values.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, Card> CurrentCollection { get { return Get("CurrentCollection") as UpdatableDictionary<string, Card>; } set { Set("CurrentCollection", value); } }
        /// <summary>
        /// Cards held apart from the main collection, keyed by Id. The two buffer methods filter it
        /// for cards that are neither boosters nor chests.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, Card> BufferCollection { get { return Get("BufferCollection") as UpdatableDictionary<string, Card>; } set { Set("BufferCollection", value); } }
        /// <summary>
        /// Talents keyed by their Key field. GetTalentForDeckSlot searches its values by talent
        /// type.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, Talent> Talents { get { return Get("Talents") as UpdatableDictionary<string, Talent>; } set { Set("Talents", value); } }
        #endregion
        #region Shop
        /// <summary>
        /// Keyed by card Id. Shop lookups search it before GeneralShop.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, Card> PersonalShop { get { return Get("PersonalShop") as UpdatableDictionary<string, Card>; } set { Set("PersonalShop", value); } }
        /// <summary>
        /// Keyed by the card key's enum name, which ContextShopUpdate uses when adding and
        /// CardInContextShop uses when checking.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, ContextOffer> ContextShop { get { return Get("ContextShop") as UpdatableDictionary<string, ContextOffer>; } set { Set("ContextShop", value); } }
        /// <summary>
        /// The four plain dictionaries here are not written through Set. UpdateShop rebuilds them
        /// from ResourceManager data, using each card key's name as the dictionary key.
        /// </summary>
        public Dictionary<string, Card> PremiumShop { get; set; }
        public Dictionary<string, Card> RedDiamondShop { get; set; }

        public Dictionary<string, Card> SpecialShop { get; set; }

        public Dictionary<string, Card> GeneralShop { get; set; }

        /// <summary>
        /// A deck built over CurrentCollection in the constructor. Slots are looked up by int
        /// index, and Order lists them in sequence.
        /// </summary>
        [UpdateProperty]
        public Deck TowerDeck { get { return Get("TowerDeck") as Deck; } set { Set("TowerDeck", value); } }
        [UpdateProperty]
        public Deck MagicDeck { get { return Get("MagicDeck") as Deck; } set { Set("MagicDeck", value); } }
        #endregion

        #region Grind and achieves
        /// <summary>
        /// One statistic per random mode, keyed by mode. GetLevelStatistic and GetAnyGrind use it
        /// instead of StoryLevels for random modes.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<GameModes, LevelStatistic> Grinds { get { return Get("Grinds") as UpdatableDictionary<GameModes, LevelStatistic>; } set { Set("Grinds", value); } }
        /// <summary>
        /// Keyed by achievement Key. Level featured-achievement arrays are looked up in it by that
        /// key.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, Achieve> Achieves { get { return Get("Achieves") as UpdatableDictionary<string, Achieve>; } set { Set("Achieves", value); } }
        /// <summary>
        /// Groups Achieves values by their AchieveSL category into arrays. For example, three
        /// achievements in two categories give two entries. The grouping is computed once and
        /// reused.
        /// </summary>
        public Dictionary<AchieveCategories, Achieve[]> AchievesByCategory
        {
            get
            {
                return _achievesByCategory ?? ( _achievesByCategory = 
                                    (from a in Achieves.Values group a by a.Params.AchieveSL.category into g select new {key = g.Key, value=g.ToArray()}).ToDictionary((i)=>i.key,(i)=>i.value));
            }
        }
        /// <summary>
        /// Holds LastContextOffer. The constructor does not create it, and ContextShopUpdate,
        /// CheckLastContextOffer and GetLastContextOffer dereference it.
        /// </summary>
        [UpdateProperty]
        public Offers Offers { get { return Get("Offers") as Offers; } set { Set("Offers", value); } }
        #endregion

        #region Cooldowns
        /// <summary>
        /// Stored cooldowns keyed by the card key's enum name. Each value carries the card key and
        /// the cooldown end in Unix seconds.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, VideoRewardCD> VideoRewardsCDs { get { return Get("VideoRewardsCDs") as UpdatableDictionary<string, VideoRewardCD>; } set { Set("VideoRewardsCDs", value); } }
        /// <summary>
        /// A card-keyed view of VideoRewardsCDs. It is an empty dictionary when the store has none,
        /// and it is built once and then updated by SetVideoRewardCD.
        /// </summary>
        public Dictionary<Cards, long> RewardsCDs
        {
            get
            {
                if (_videoRewardsCDs == null)
                {
                    if (VideoRewardsCDs == null)
                        _videoRewardsCDs = new Dictionary<Cards, long>();
                    else
                        _videoRewardsCDs = VideoRewardsCDs.Values.ToDictionary((i) => i.Key, (i) => i.Cooldown);
                }

                return _videoRewardsCDs;
            }
        }
        #endregion

        #region Social
        /// <summary>
        /// Friend players keyed by Id. Both leaderboard methods build their entries from these.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, Player> Friends { get { return Get("Friends") as UpdatableDictionary<string, Player>; } set { Set("Friends", value); } }
        #endregion

        #region Tutorial
        /// <summary>
        /// Tutorial completion keyed by step Id. Card "opened" state is kept here too, using the
        /// card key's name as the step Id.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, TutorialStep> TutorialSteps { get { return Get("TutorialSteps") as UpdatableDictionary<string, TutorialStep>; } set { Set("TutorialSteps", value); } }
        #endregion

        #region Buffs
        /// <summary>
        /// Buffs keyed by Name. GetActiveBuff removes expired entries, and event and arena access
        /// is looked up here.
        /// </summary>
        [UpdateProperty]
        public UpdatableDictionary<string, Buff> Buffs { get { return Get("Buffs") as UpdatableDictionary<string, Buff>; } set { Set("Buffs", value); } }
        #endregion

        #region Arena
        /// <summary>
        /// The getter never returns null: when nothing is stored, it creates an Arena and stores it
        /// before returning it.
        /// </summary>
        [UpdateProperty]
        public Arena Arena
        {
            get
            {
                var value = Get("Arena") as Arena;
                if (value == null)
                {
                    value = new Arena();
                    Set("Arena", value);                    
                }

                return value;
            }
            set { Set("Arena", value); }
        }
        #endregion

        #endregion
        #region Constructors
        /// <summary>
        /// Creates every stored collection with its key field and subscribes to property changes.
        /// Loot, Daily and Offers are not created here.
        /// </summary>
        public Profile()
        {
            CurrentCollection = new UpdatableDictionary<string, Card>("Id");
            BufferCollection = new UpdatableDictionary<string, Card>("Id");
            Talents = new UpdatableDictionary<string, Talent>("Key");
            PersonalShop = new UpdatableDictionary<string, Card>("Id");
            ContextShop = new UpdatableDictionary<string, ContextOffer>("Key");
            PremiumShop = new Dictionary<string, Card>();
            RedDiamondShop = new Dictionary<string, Card>();
            SpecialShop = new Dictionary<string, Card>();
            // Both decks are given CurrentCollection, so they must be created after that property
            // is assigned above.
            TowerDeck = new Deck(CurrentCollection);
            MagicDeck = new Deck(CurrentCollection);
            Grinds = new UpdatableDictionary<GameModes, LevelStatistic>("Mode");
            Achieves = new UpdatableDictionary<string, Achieve>("Key");
			Friends = new UpdatableDictionary<string, Player>("Id");
            TutorialSteps = new UpdatableDictionary<string, TutorialStep>("Id");
            GeneralShop = new Dictionary<string, Card>();
            Buffs = new UpdatableDictionary<string, Buff>("Name");
			VideoRewardsCDs = new UpdatableDictionary<string, VideoRewardCD>("Key");
            // Keeps the DailySharingCount cache in step with later writes to DailySharing.
            PropertiesChanged += HandlePropertiesChanged;
            _dailySharingCount = 0;
        }
        #endregion

        #region Static construtor

        /// <summary>
        /// Sets four bits in startFlags once per type, so a profile with no stored Flags starts
        /// with LastGameDay, AvatarChoosed, GlobalChatExpand and NotifyMsg on.
        /// </summary>
        static Profile()
        {
            startFlags = FlagsHelper.SetBit(startFlags, (int)FlagProperties.LastGameDay);
            startFlags = FlagsHelper.SetBit(startFlags, (int)FlagProperties.AvatarChoosed);
            startFlags = FlagsHelper.SetBit(startFlags, (int)FlagProperties.GlobalChatExpand);
            startFlags = FlagsHelper.SetBit(startFlags, (int)FlagProperties.NotifyMsg);
        }

        #endregion
        

        #region Methods
        /// <summary>
        /// Clears the cache when a change batch includes DailySharing, so the next
        /// DailySharingCount read splits the string again.
        /// </summary>
        private void HandlePropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            if (e.Contains("DailySharing")) _dailySharingCount = null;
        }
        /// <summary>
        /// Records a cooldown end as Unix seconds in both the cached RewardsCDs and the stored
        /// VideoRewardsCDs. It does not save the profile.
        /// </summary>
        public void SetVideoRewardCD(Cards key, DateTime newCD)
        {
            // Reading RewardsCDs first builds the cache from the existing store, so both
            // dictionaries end up holding this new entry.
            RewardsCDs[key] = newCD.ToUnixTimeSeconds();
            if (VideoRewardsCDs == null)
                VideoRewardsCDs = new UpdatableDictionary<string, VideoRewardCD>("VideoRewardsCDs");

            // Stored under the key's enum name, matching how VideoRewardsCDs is keyed elsewhere.
            VideoRewardsCDs[key.ToString()] = new VideoRewardCD()
                                  {
                                      Key = key, Cooldown = newCD.ToUnixTimeSeconds()
                                  };

        }
        /// <summary>
        /// Converts the stored Unix seconds back to local time. Returns null when the card has no
        /// cooldown entry.
        /// </summary>
        public DateTime? GetVideoRewardCD(Cards key)
        {
            long result;

            if (RewardsCDs.TryGetValue(key, out result))
                return result.FromUnixTimeSeconds().ToLocalTime();

            return null;
        }
        /// <summary>
        /// Returns the time left until the cooldown ends, which becomes negative once the end has
        /// passed. Returns null when there is no entry.
        /// </summary>
        public TimeSpan? GetVideoRewardCDSpan(Cards key)
        {
            var cdTime = GetVideoRewardCD(key);

            if (!cdTime.HasValue)
                return null;

            return (cdTime.HasValue ? cdTime.Value : new DateTime()) - DateTime.Now;
        }
        /// <summary>
        /// True only when an end time exists and it is not earlier than now. For example, an end 10
        /// seconds ahead gives true, and one a second ago gives false.
        /// </summary>
        public bool HasVideoRewardCD(Cards key)
        {
            var vrCDEnd = GetVideoRewardCD(key);

            if (!vrCDEnd.HasValue)
                return false;

            if (vrCDEnd.HasValue && vrCDEnd.Value < DateTime.Now)
                return false;

            return true;
        }
        /// <summary>
        /// "Simple" cards are those whose category is neither Booster nor Chest. With
        /// sessionReward, a card also needs a non-null Source that is not "Server" and does not
        /// start with "#". An empty buffer gives false. This filter must match
        /// GetBufferSimpleCards.
        /// </summary>
        public bool BufferContainesSimpleCards(bool sessionReward)
        {
            var b = BufferCollection;
            return !sessionReward ? 
                (b.Count == 0 ? false : b.Values.FirstOrDefault(c=>(c.Params.Category != CardCategories.Booster &&
                                                                    c.Params.Category != CardCategories.Chest)) != null)
                :
                (b.Count == 0 ? false :
                 b.Values.FirstOrDefault(c => (c.Params.Category != CardCategories.Booster &&
                                               c.Params.Category != CardCategories.Chest &&
                                               c.Source != null && c.Source != "Server" &&
                                               !c.Source.StartsWith("#"))) != null);
                
        }
        /// <summary>
        /// Returns the cards that BufferContainesSimpleCards looks for, using the same two filters,
        /// as an array.
        /// </summary>
        public Card[] GetBufferSimpleCards(bool sessionReward)
        {
            return !sessionReward
                       ? BufferCollection.Values.Where(
                           c => (c.Params.Category != CardCategories.Booster &&
                                 c.Params.Category != CardCategories.Chest)).ToArray()
                       : BufferCollection.Values.Where(
                           c => (c.Params.Category != CardCategories.Booster &&
                                 c.Params.Category != CardCategories.Chest &&
                                 c.Source != null && c.Source != "Server" &&
                                 !c.Source.StartsWith("#"))).ToArray();
        }
        /// <summary>
        /// Returns the named buff only if it has not ended and ProgressLevel lies within its
        /// optional MinProgress..MaxProgress window. An ended buff is removed through FinishBuff,
        /// which also saves the profile, so reading can change stored state.
        /// </summary>
        public Buff GetActiveBuff(string name)
        {
            Buff buff;
            if(Buffs.TryGetValue(name, out buff))
            {
                // DtEndTime is compared against UTC now, so it is expected to be in UTC.
                if (buff.DtEndTime >= DateTime.UtcNow)
                {
                    if (!string.IsNullOrEmpty(buff.MinProgress))
                    {
                        try
                        {
                            // Below the minimum progress means inactive. For example,
                            // ProgressLevel at index 2 with MinProgress at index 4 makes
                            // CompareLevels negative, so null is returned.
                            if (CompareLevels(ProgressLevel, buff.MinProgress) < 0) return null;
                        }
                        catch (Exception ex)
                        {
                            // A failed comparison is only logged, so the minimum check counts as
                            // passed.
                            Logger.LogError(ex.ToString());
                        }
                    }

                    if (!string.IsNullOrEmpty(buff.MaxProgress))
                    {
                        try
                        {
                            // Beyond the maximum progress means inactive. A failed comparison here
                            // is also only logged and treated as passed.
                            if (CompareLevels(ProgressLevel, buff.MaxProgress) > 0) return null;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex.ToString());
                        }
                    }

                    return buff;
                }
                else
                {
                    // Side effect: the ended buff is deleted and the Buffs part is saved.
                    FinishBuff(name);
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the names in the order given and returns the first buff that is active and within
        /// its progress window. Unlike GetActiveBuff, it leaves ended buffs in place.
        /// </summary>
        public Buff GetFirstActiveBuff(params string[] names)
        {
            Buff buff;
            foreach (var name in names)
            {
                if (Buffs.TryGetValue(name, out buff))
                {
                    if (buff.DtEndTime >= DateTime.UtcNow)
                    {
                        if (!string.IsNullOrEmpty(buff.MinProgress))
                        {
                            try
                            {
                                if (CompareLevels(ProgressLevel, buff.MinProgress) < 0) continue;
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex.ToString());
                            }
                        }

                        if (!string.IsNullOrEmpty(buff.MaxProgress))
                        {
                            try
                            {
                                if (CompareLevels(ProgressLevel, buff.MaxProgress) > 0) continue;
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex.ToString());
                            }
                        }

                        return buff;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Calls GetActiveBuff, so it shares the removal of ended buffs.
        /// </summary>
        public bool IsActiveBuff(string name)
        {
            return GetActiveBuff(name) != null;
        }

        /// <summary>
        /// Removes the buff and saves only the Buffs part, even when no buff has that name.
        /// </summary>
        public void FinishBuff(string name)
        {
            Buffs.Remove(name);
            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Buffs);
        }
        /// <summary>
        /// Assigns the inherited Name and reports success unconditionally.
        /// </summary>
        public bool TrySetCurrentProfileGCName(string name)
        {
			Name = name;
			return true;
        }

        /// <summary>
        /// Assigns the inherited AvatarURL and reports success unconditionally.
        /// </summary>
        public bool TrySetCurrentProfileAvatar(string avatarUrl)
        {
			AvatarURL = avatarUrl;
			return true;
        }
        /// <summary>
        /// Writes the whole Flags value back through its setter, with the bit for the flag set or
        /// cleared.
        /// </summary>
        public void SetFlag(FlagProperties flagProperty, bool value)
        {
            if (value)
                Flags = FlagsHelper.SetBit(Flags, (int)flagProperty);
            else
                Flags = FlagsHelper.UnSetBit(Flags, (int)flagProperty);
        }
        public bool CheckFlag(FlagProperties flagProperty)
        {
            return FlagsHelper.CheckBit(Flags, (int)flagProperty);
        }

        /// <summary>
        /// A card counts as open when any owned card has its key, or when the tutorial step named
        /// after the key is complete. The first case also marks that step, so the card stays open
        /// after it leaves the collection.
        /// </summary>
        public bool IsOpenCard(Cards key)
        {
            if (CurrentCollection.Values.Any(c => c.Key == key))
            {
                SetCardIsOpen(key);
                return true;
            }
            if (IsComletedTutorial(key.ToString()))
                return true;
            return false;
        }
        /// <summary>
        /// Marks the card's tutorial step complete. Returns true only when it was not already
        /// complete.
        /// </summary>
        public bool SetCardIsOpen(Cards key)
        {
            var stepId = key.ToString();
            if (!IsComletedTutorial(stepId))
            {
               SetComleteTutorial(stepId, true);
               return true;
            }
            return false;
        }
        /// <summary>
        /// True while fewer shares than FacebookSettings.paidSharing have been made and this key is
        /// not yet in DailySharing. For example, paidSharing 3 with DailySharing "A,B" gives 2 &lt;
        /// 3, so key "C" returns true. The check is by substring, so a key contained in another
        /// key's name also matches.
        /// </summary>
        public bool IsSharePaid(ShareKeys shareKey)
        {
            var result = DailySharingCount < ResourceManager.Instance.FacebookSettings.paidSharing && !DailySharing.Contains(shareKey.ToString());
            return result;
        }
        /// <summary>
        /// A missing step counts as not completed.
        /// </summary>
        public bool IsComletedTutorial(string id)
        {
            return TutorialSteps.ContainsKey(id) ? TutorialSteps[id].Completed : false;
        }
        /// <summary>
        /// Updates an existing step or adds a new one with the given Id.
        /// </summary>
        public void SetComleteTutorial(string id, bool completed)
        {
            if (TutorialSteps.ContainsKey(id)) TutorialSteps[id].Completed = completed;
            else TutorialSteps.Add(id, new TutorialStep { Id = id, Completed = completed });
        }
        /// <summary>
        /// Requires the target to allow evolution and some owned card's params to accept evolving
        /// into it. The false passed to CanEvolInto is kept as given.
        /// </summary>
        public bool CanEvolution(Card targetCard)
        {
            if (!targetCard.Params.CanBeEvol) return false;
            return CurrentCollection.Values.Any(c => c.Params.CanEvolInto(targetCard, false));
        }
        /// <summary>
        /// The target must be at EvolLevel 3, and some owned card must be of category RarityUpgrade
        /// with a rarity exactly one above the target's. For example, a target of rarity 2 needs an
        /// upgrade card of rarity 3.
        /// </summary>
        public bool CanRarityUpgrade(Card targetCard)
        {
            if (targetCard.EvolLevel != 3) return false;

            return CurrentCollection.Values.Any(c => c.Params.Category == CardCategories.RarityUpgrade
                                                     && (int)c.Params.Rarity - 1 == (int)targetCard.Params.Rarity);
        }

        /// <summary>
        /// True as soon as any owned card's params accept fusing into the target, given this
        /// profile.
        /// </summary>
        public bool CanFuse(Card targetCard)
        {
            foreach (var currentCard in CurrentCollection.Values)
            {
                if (currentCard.Params.CanFuseInto(targetCard, this))
                    return true;
            }

            return false;
        }

        public int GetCardCollectionSpace()
        {
            return CardLimit - CurrentCollection.Count;
        }

        /// <summary>
        /// Checks by card Id in the personal and general shops. UpdateShop sets general shop Ids to
        /// the key name.
        /// </summary>
        public bool CardInShop(Card targetCard)
        {
            return PersonalShop.ContainsKey(targetCard.Id) || GeneralShop.ContainsKey(targetCard.Id);
        }
        /// <summary>
        /// Checks the premium and red diamond dictionaries by card Id.
        /// </summary>
        public bool CardInPremiumShop(Card targetCard)
        {
            return PremiumShop.ContainsKey(targetCard.Id) || RedDiamondShop.ContainsKey(targetCard.Id);
        }
        public bool CardInSpecialShop(Card targetCard)
        {
            return  SpecialShop.ContainsKey(targetCard.Id);
        }

        public bool CardInSpecialShop(string cardId)
        {
            return  SpecialShop.ContainsKey(cardId);
        }

        /// <summary>
        /// A card can be sold when its rarity is at least 1 and it is not a Buff. If its CardSL
        /// marks the last copy as permanent, another owned card with the same key must exist; that
        /// is a different instance, compared by reference.
        /// </summary>
        public bool CanSell(Card targetCard)
        {
            return ((int)targetCard.Params.Rarity) >= 1
                && targetCard.Params.Category != CardCategories.Buff
                && (!targetCard.Params.CardSL.lastIsPermanent || CurrentCollection.Values.Any(c => c.Key == targetCard.Key && c != targetCard));
        }

        /// <summary>
        /// Only Gold and Silver prices are checked against balances; any other currency counts as
        /// affordable.
        /// </summary>
        public bool EnoughtMoneyToBuy(Card target)
        {
            switch (target.Params.CurrencyInShop)
            {
                case Currency.Gold:
                    return target.Params.PriceInShop <= Gold;
                case Currency.Silver:
                    return target.Params.PriceInShop <= Silver;
            }

            return true;
        }

        /// <summary>
        /// Reads the shop entry that UpdateShop writes into CardResources. No shop entry gives
        /// false, and currencies other than Gold and Silver give true.
        /// </summary>
        public bool EnoughtMoneyToBuy(Cards key)
        {
            var shop = ResourceManager.Instance.CardResources[key].ShopSL;
            if (shop == null)
                return false;
            switch (shop.currency)
            {
                case Currency.Gold:
                    return shop.price <= Gold;
                case Currency.Silver:
                    return shop.price <= Silver;
            }

            return true;
        }

        /// <summary>
        /// Creates a card for the level's buff-granted item. Logs and returns null when there is no
        /// item or creation fails.
        /// </summary>
        public Card GetLevelCard(LevelStatistic ls)
        {
            Cards cardKey;
            if(!GetLevelItem(ls, out cardKey))
            {
                Debug.Log("Empty card key");
                return null;
            }
            var card = Card.Create(cardKey);           
            
            if (card == null) {
                Debug.Log("Card null");
                return null;
            }
            return card;
        }

        /// <summary>
        /// Only Event and Arena levels with an active matching buff yield an item: the buff's Cards
        /// value. Otherwise it returns false with cardKey set to Cards.AOE_tower, and the callers
        /// shown here only use cardKey after a true result.
        /// </summary>
        public bool GetLevelItem(LevelStatistic ls, out Cards cardKey)
        {
            if(ls.Mode == GameModes.Event || ls.Mode == GameModes.Arena)
            {
                var buff = GetBuffByEventLevel(ls);
                if(buff != null)
                {
                    cardKey = buff.Cards;
                    return true;
                }
            }

            cardKey = Cards.AOE_tower;
            return false;
        }

        /// <summary>
        /// Starts from the level's playPrice and currency. For Event or Arena levels, an active
        /// buff with a Price other than -1 replaces both. For example, a buff Price of 50 in Gold
        /// overrides a level price of 100 in Silver.
        /// </summary>
        public int GetLevelPrice(LevelStatistic ls, out Currency currency)
        {
            var result = ls.LevelSL.playPrice;
            currency = ls.LevelSL.playPriceCurrency;

            if (ls.Mode == GameModes.Event || ls.Mode == GameModes.Arena)
            {
                var buff = GetBuffByEventLevel(ls);
                if (buff != null && buff.Price != -1)
                {
                    result = buff.Price;
                    currency = buff.Currency;
                }
            }

            return result;
        }

        /// <summary>
        /// A price of zero or less is free. Otherwise the balance is checked for Gold or Silver,
        /// and any other currency passes.
        /// </summary>
        public bool EnoughtMoneyToEnter(LevelStatistic ls)
        {
            var currency = Currency.None;
            var price = GetLevelPrice(ls, out currency);
            if (price <= 0) return true;
            switch (currency)
            {
                case Currency.Gold:
                    return price <= Gold;
                case Currency.Silver:
                    return price <= Silver;
            }

            return true;
        }

        /// <summary>
        /// Reads the arithmetic-progression settings "A1", "D" and "Multiplier". It returns the
        /// total experience needed to finish the current level and sets progress to the fraction of
        /// the way from the previous threshold to that one.
        /// </summary>
        public int ExpForNextLevel(out float progress)
        {
            var multiplier = GlobalPreferences.ForceInstance.GetValue("Multiplier").ToInt();
            var baseValue = GlobalPreferences.ForceInstance.GetValue("A1").ToInt();
            var increment = GlobalPreferences.ForceInstance.GetValue("D").ToInt();
            var exp = Exp;
            var level = Level;

            // The arithmetic is in ints before the float conversion, with /2 applied before the
            // multiplications. With A1=10, D=5, Multiplier=1 and level 3: (20+10)/2=15, 15*3=45;
            // nsLevel = 45-(10+5*2) = 25.
            float n1Level = (2 * baseValue + (level - 1) * increment) / 2 * level * multiplier;
            float nsLevel = n1Level - (baseValue + increment * (level - 1)) * multiplier;

            // Continuing the example, Exp 35 gives (35-25)/(45-25) = 0.5. Progress can fall
            // outside 0..1 if Exp is outside the span.
            progress = (exp - nsLevel) / (n1Level - nsLevel);

            return (int)n1Level;
        }

        /// <summary>
        /// Searches the personal, general, premium and red diamond shops in that order and returns
        /// the first card with the key, or null.
        /// </summary>
        public Card GetShopCardByKey(Cards cardKey)
        {
            var shopCard = PersonalShop.Count <= 0 ? null : PersonalShop.Values.FirstOrDefault(c => c.Key == cardKey);
            if (shopCard != null) return shopCard;
            shopCard = GeneralShop.Values.FirstOrDefault(c => c.Key == cardKey);
            if (shopCard != null) return shopCard;
            shopCard = PremiumShop.Values.FirstOrDefault(c => c.Key == cardKey);
            if (shopCard != null) return shopCard;
            shopCard = RedDiamondShop.Values.FirstOrDefault(c => c.Key == cardKey);

            return shopCard;
        }

        /// <summary>
        /// Joins the personal then general cards whose category is in the list and sorts them by
        /// CardSL.index. OrderBy is stable, so for equal indexes personal cards come first. An
        /// empty list of categories gives no cards.
        /// </summary>
        public Card[] GetShopCards(params CardCategories[] categories)
        {
            var forPersonalShop = PersonalShop.Values.Where(c => categories.Contains(c.Params.Category));
            var result = forPersonalShop.Concat(GeneralShop.Values.Where(c => categories.Contains(c.Params.Category)));

            return result.OrderBy(c => c.Params.CardSL.index).ToArray();
        }

        public bool IsSpecialShowed()
        {
            return ResourceManager.Instance.ShopCards.showSpecial;
        }

        /// <summary>
        /// Works on a copy, dropping cards whose shop entry can expire and whose expireDate has
        /// passed in UTC. SpecialShop itself is unchanged.
        /// </summary>
        public Card[] GetSpecialShopCards()
        {
            var result = new List<Card>(SpecialShop.Values);
            result.RemoveAll(c => c.Params.ShopSL.canExpire && c.Params.ShopSL.expireDate < DateTime.UtcNow);
            return result.OrderBy(c => c.Params.CardSL.index).ToArray();
        }

        public Card[] GetShopCards()
        {
            var forPersonalShop = PersonalShop.Values;
            var result = forPersonalShop.Concat(GeneralShop.Values);

            return result.OrderBy(c => c.Params.CardSL.index).ToArray();
        }

        /// <summary>
        /// Chooses the red diamond or premium dictionary, then filters by category and sorts by
        /// CardSL.index.
        /// </summary>
        public Card[] GetPremiumShopCards(bool redDiamond, params CardCategories[] categories)
        {
            var result = (redDiamond ? RedDiamondShop : PremiumShop).Values.Where(c => categories.Contains(c.Params.Category));

            return result.OrderBy(c => c.Params.CardSL.index).ToArray();
        }

        public Card[] GetPremiumShopCards(bool redDiamond)
        {
            return (redDiamond ? RedDiamondShop : PremiumShop).Values.OrderBy(c => c.Params.CardSL.index).ToArray();
        }
        
        /// <summary>
        /// forPaying entries are shown to players with the AlreadyBoughtSomething flag, and
        /// forNotPaying entries to players without it. An entry with both is always shown, and one
        /// with neither is never shown.
        /// </summary>
        public bool IsCardVisible(ShopCardSL card)
        {
            return (card.forPaying && CheckFlag(FlagProperties.AlreadyBoughtSomething)) ||
                (card.forNotPaying && !CheckFlag(FlagProperties.AlreadyBoughtSomething));
        }
        
        /// <summary>
        /// Rebuilds the shop dictionaries from ResourceManager.ShopCards, skipping entries
        /// IsCardVisible rejects. GeneralShop is always cleared. The premium, red diamond and
        /// special shops are rebuilt only when their source list is non-null; otherwise they keep
        /// their previous contents.
        /// </summary>
        public void UpdateShop()
        {
            // Writes each shop entry into its card resource first, so later reads of
            // CardResources[key].ShopSL, as in EnoughtMoneyToBuy(Cards), see the current data.
            foreach (var card in ResourceManager.Instance.ShopCards.items)
            {
				ResourceManager.Instance.CardResources[card.key].ShopSL = card;
            }

            GeneralShop.Clear();

            foreach (var card in ResourceManager.Instance.ShopCards.generalShop)
            {
                if (!IsCardVisible(card))
                    continue;
                var newCard = Card.Create(card.key);

                // The Id is the key name, so a key may appear only once per list; a second Add
                // with the same Id throws.
                newCard.Id = card.key.ToString();
                // Only general shop cards get an evolution level and a power (FuseLevel) from the
                // entry.
                newCard.EvolLevel = card.evolLevel;
                newCard.FuseLevel = card.power;
                // Marks the new card with the InShop status bit, as is done for every shop built
                // here.
                newCard.Status = FlagsHelper.SetBit(newCard.Status, CardStatusFlags.InShop);
                GeneralShop.Add(newCard.Id, newCard);
            }
            
            if (ResourceManager.Instance.ShopCards.premiumShop != null)
            {
                PremiumShop.Clear();

                foreach (var card in ResourceManager.Instance.ShopCards.premiumShop)
                {
                    if (!IsCardVisible(card))
                        continue;
                    var newCard = Card.Create(card.key);

                    newCard.Id = card.key.ToString();
                    newCard.Status = FlagsHelper.SetBit(newCard.Status, CardStatusFlags.InShop);
                    PremiumShop.Add(newCard.Id, newCard);
                }
            }

            if(ResourceManager.Instance.ShopCards.redDiamondShop != null)
            {
                RedDiamondShop.Clear();

                foreach (var card in ResourceManager.Instance.ShopCards.redDiamondShop)
                {
                    if (!IsCardVisible(card))
                        continue;
                    var newCard = Card.Create(card.key);

                    newCard.Id = card.key.ToString();
                    newCard.Status = FlagsHelper.SetBit(newCard.Status, CardStatusFlags.InShop);
                    RedDiamondShop.Add(newCard.Id, newCard);
                }
            }

            if (ResourceManager.Instance.ShopCards.specialShop != null)
            {
                SpecialShop.Clear();

                foreach (var card in ResourceManager.Instance.ShopCards.specialShop)
                {
                    if (!IsCardVisible(card))
                        continue;

                    var newCard = Card.Create(card.key);

                    newCard.Id = card.key.ToString();
                    newCard.Status = FlagsHelper.SetBit(newCard.Status, CardStatusFlags.InShop);
                    SpecialShop.Add(newCard.Id, newCard);
                }
            }
        }

        /// <summary>
        /// Returns the achievement named at the given position in the level's featured list.
        /// Returns null when the list is missing, too short, or the key is not in Achieves.
        /// </summary>
        public Achieve GetAchieveInLevel(LevelStatistic ls, int index)
        {
            if (ls.LevelSL.featuredAchieves != null &&
                    ls.LevelSL.featuredAchieves.Length > index)
            {
                Achieve achieve = null;
                Achieves.TryGetValue(ls.LevelSL.featuredAchieves[index], out achieve);
                return achieve;
            }

            return null;
        }

        /// <summary>
        /// Collects the level's featured achievements that exist in Achieves, skipping unknown
        /// keys. A null LevelSL or an empty list gives an empty list.
        /// </summary>
        public List<Achieve> GetAchievesInLevel(LevelStatistic ls)
        {
            var result = new List<Achieve>(2);

            if (ls.LevelSL != null &&
                ls.LevelSL.featuredAchieves != null &&
                ls.LevelSL.featuredAchieves.Length > 0)
            {
                Achieve achieve = null;

                foreach( var key in ls.LevelSL.featuredAchieves)
                {
                    if (Achieves.TryGetValue(key, out achieve))
                        result.Add(achieve);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the cards in slot order with empty slots removed. Categories other than Tower
        /// and Magic give null, not an empty array.
        /// </summary>
        public Card[] GetCardsInDeck(CardCategories category)
        {
            IEnumerable<DeckSlot> deckSlots = null;

            if (category == CardCategories.Tower)            
                deckSlots = TowerDeck.Order;            
            else if (category == CardCategories.Magic)            
                deckSlots = MagicDeck.Order;            

            if (deckSlots != null)
                return deckSlots.Where(ds => ds.Card != null).Select(ds => ds.Card).ToArray();

            return null;
        }

        /// <summary>
        /// Counts filled slots across both main decks.
        /// </summary>
        public int GetCardsCountInDeck()
        {
            var result = TowerDeck.Values.Where(ds => ds.Card != null).Count();
            result += MagicDeck.Values.Where(ds => ds.Card != null).Count();

            return result;
        }

        /// <summary>
        /// Returns the slot at the given index from the tower or magic deck. Returns null for other
        /// categories or a missing index.
        /// </summary>
        public DeckSlot GetDeckSlot(CardCategories category, int index)
        {
            DeckSlot result = null;

            if (category == CardCategories.Tower)            
                TowerDeck.TryGetValue(index, out result);            
            else if (category == CardCategories.Magic)            
                MagicDeck.TryGetValue(index, out result);            

            return result;
        }

        /// <summary>
        /// Matches by reference against the deck of the card's own category. Other categories give
        /// false.
        /// </summary>
        public bool CardInDeck(Card card)
        {
            if (card.Params.Category == CardCategories.Magic)
            {
                return MagicDeck.Values.Any(d => d.Card == card);
            }
            if (card.Params.Category == CardCategories.Tower)
            {
                return TowerDeck.Values.Any(d => d.Card == card);
            }

            return false;
        }

        /// <summary>
        /// A Magic card may be added when no slot holds its key. A Tower card is also blocked when
        /// a slot holds its other-rarity twin from GetAnotherRarityCardKey. Other categories give
        /// false.
        /// </summary>
        public bool CanAddToDeck(Cards key)
        {
            var result = false;
            var category = ResourceManager.Instance.GetCategory(key);

            if (category == CardCategories.Magic)
            {
                result = MagicDeck.Values.All(d => d.Card == null || d.Card.Key != key);
            }
            else if (category == CardCategories.Tower)
            {
                var anotherKey = CardParams.GetAnotherRarityCardKey(key);

                if (anotherKey != Cards.None)
                    result = TowerDeck.Values.All(d => d.Card == null || (d.Card.Key != key && d.Card.Key != anotherKey));
                else
                    result = TowerDeck.Values.All(d => d.Card == null || d.Card.Key != key);

            }

            return result;
        }

        /// <summary>
        /// With allRarity, a Tower key also matches its other-rarity twin. Otherwise only the exact
        /// key is checked in the deck of its category.
        /// </summary>
        public bool InDeck(Cards key, bool allRarity)
        {
            var category = ResourceManager.Instance.GetCategory(key);

            if (allRarity && category == CardCategories.Tower)
            {
                var anotherKey = CardParams.GetAnotherRarityCardKey(key);

                if (anotherKey != Cards.None)
                    return TowerDeck.Values.Any(d => d.Card != null && (d.Card.Key == key || d.Card.Key == anotherKey));
            }

            if (category == CardCategories.Magic)
            {
                return MagicDeck.Values.Any(d => d.Card != null && d.Card.Key == key);
            }
            if (category == CardCategories.Tower)
            {
                return TowerDeck.Values.Any(d => d.Card != null && d.Card.Key == key);
            }

            return false;
        }

        /// <summary>
        /// Returns the slot of the matching deck that holds this exact card instance, or null.
        /// </summary>
        public DeckSlot GetDeckWithCard(Card card)
        {
            Deck deck = null;

            if (card.Params.Category == CardCategories.Magic)            
                deck = MagicDeck;            
            else if (card.Params.Category == CardCategories.Tower)            
                deck = TowerDeck;            

            if (deck != null)
            {
                foreach (var d in deck.Values)
                {
                    if (d.Card == card)
                        return d;
                }
            }

            return null;
        }


        /// <summary>
        /// True when either the tower or the magic deck passes the check below.
        /// </summary>
        public bool EmptySlotsInDeck()
        {
            if (EmptySlotsInDeck(CardCategories.Tower)) return true;
            return EmptySlotsInDeck(CardCategories.Magic);
        }

        /// <summary>
        /// True when the deck has empty slots and the collection holds more distinct keys of that
        /// category than there are filled slots. For example, 5 slots with 2 empty and 4 distinct
        /// tower keys gives 4 &gt; 3. Any category other than Tower is checked against MagicDeck.
        /// </summary>
        public bool EmptySlotsInDeck(CardCategories category)
        {
            var deck = category == CardCategories.Tower ? TowerDeck : MagicDeck;
            var slotsCount = deck.Values.Count(d => d.Card == null);

            if (slotsCount > 0)
            {
                var cardsToDeck = CurrentCollection.Values
                                                   .Where(c => c.Params.Category == category)
                                                   .Select(c => c.Key)
                                                   .Distinct().Count();

                return cardsToDeck > (deck.Count - slotsCount);
            }

            return false;
        }

        /// <summary>
        /// Returns the first slot-opening talent still at level 0: tower slot indexes 4 to 6, then
        /// magic slot indexes 1 and 2. Null means all are unlocked or none is found.
        /// </summary>
        public Talent GetTalentForAddDeckSlot(CardCategories category)
        {
            if (category == CardCategories.Tower)
            {
                for (int i = 4; i < 7; i++)
                {                    
                    var towerTalent = GetTalentForDeckSlot(category, i);                    
                    if (towerTalent != null && towerTalent.Level == 0)                                            
                        return towerTalent;
                }
            }
            else if (category == CardCategories.Magic)
            {
                for (int i = 1; i < 3; i++)
                {
                    var towerTalent = GetTalentForDeckSlot(category, i);
                    if (towerTalent != null && towerTalent.Level == 0)
                        return towerTalent;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a deck and slot index to the talent type that opens it. An index with no mapping
        /// stays MAX and gives null.
        /// </summary>
        public Talent GetTalentForDeckSlot(CardCategories category, int index)
        {
            TalentsNameTypes type = TalentsNameTypes.MAX;

            if (category == CardCategories.Tower)
            {
                if (index == 4) type = TalentsNameTypes.Open5TowerSlot;
                else if (index == 5) type = TalentsNameTypes.Open6TowerSlot;
                else if (index == 6) type = TalentsNameTypes.Open7TowerSlot;

            }
            else if (category == CardCategories.Magic)
            {
                if (index == 1) type = TalentsNameTypes.Open2MagicSlot;
                else if (index == 2) type = TalentsNameTypes.Open3MagicSlot;
            }

            if (type != TalentsNameTypes.MAX)            
                return Talents.Values.FirstOrDefault(t => t.TalentSL.type == type);            

            return null;
        }

        /// <summary>
        /// Compares two level keys by their LevelSL.index, with empty or "Start" counting as 0. For
        /// example, index 3 against index 5 gives -1.
        /// </summary>
        public int CompareLevels(string level1, string level2)
        {
            int i1 = string.IsNullOrEmpty(level1) || level1 == "Start" ? 0 : StoryLevels[level1].LevelSL.index;
            int i2 = string.IsNullOrEmpty(level2) || level2 == "Start" ? 0 : StoryLevels[level2].LevelSL.index;

            return i1.CompareTo(i2);
        }

        /// <summary>
        /// Returns locked survival levels whose unlock prerequisite this profile already satisfies.
        /// </summary>
        public List<LevelStatistic> GetSurvivalToOpen()
        {
            var result = new List<LevelStatistic>();

            foreach (var ls in StoryLevels.Values.Where(ls => ls.Mode.IsSurvival() && ls.Status == LevelStatisticStates.Locked))
            {
                if(ls.LevelSL.unlockPrerequisite.Confirm(this))
                {
                    result.Add(ls);
                }
            }

            return result;
        }

        public bool ContainesNewStorySurvival()
        {
            return StoryLevels.Values.Any(ls => ls.Mode.IsSurvival() && ls.Status == LevelStatisticStates.New);
        }

        /// <summary>
        /// For random modes, the key is ignored and Grinds is used. Otherwise the StoryLevels key
        /// is the level key plus the mode's enum name, for example "Level01" with Normal giving
        /// "Level01Normal".
        /// </summary>
        public LevelStatistic GetLevelStatistic(string key, GameModes mode)
        {
            LevelStatistic result = null;

            if (mode.IsRandom())
            {
                if (Grinds.ContainsKey(mode))
                    result = Grinds[mode];
            }
            else
                StoryLevels.TryGetValue(key + mode, out result);

            return result;
        }

        /// <summary>
        /// The reverse of the mapping in GetBuffByEventLevel; the two must change together. An
        /// unknown buff name gives null.
        /// </summary>
        public LevelStatistic GetEventLevelByBuffName(string buffName)
        {
            string levelKey = null;
            GameModes mode = GameModes.None;

            if (buffName == "paidLevel1" + ProfileManager.LoginType)
            {
                levelKey = "Event01";
                mode = GameModes.Event;
            }
            else if (buffName == "paidLevel2" + ProfileManager.LoginType)
            {
                levelKey = "Event02";
                mode = GameModes.Event;
            }
            else if (buffName == "paidLevel3" + ProfileManager.LoginType)
            {
                levelKey = "Event03";
                mode = GameModes.Event;
            }
            else if (buffName == "arenaLevel1" + ProfileManager.LoginType)
            {
                levelKey = "Arena01";
                mode = GameModes.Arena;
            }
            else if (buffName == "arenaLevel2" + ProfileManager.LoginType)
            {
                levelKey = "Arena02";
                mode = GameModes.Arena;
            }
            else if (buffName == "arenaLevel3" + ProfileManager.LoginType)
            {
                levelKey = "Arena03";
                mode = GameModes.Arena;
            }

            if (string.IsNullOrEmpty(levelKey))
                return null;

            return GetStoryLevel(levelKey + mode);
        }

        public LevelStatistic GetStoryLevel(string keyMode)
        {
            LevelStatistic result;
            if (StoryLevels.TryGetValue(keyMode, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns the first level with the key whose mode matches the requested hardness. Event
        /// and Arena levels match either way.
        /// </summary>
        public LevelStatistic GetStoryLevel(string levelKey, bool hard)
        {
            return StoryLevels.Values.FirstOrDefault(ls => ls.LevelKey == levelKey && (ls.Mode.IsHard() == hard || ls.Mode == GameModes.Event || ls.Mode == GameModes.Arena));
        }

        public int GetProgressLevelIndex()
        {
            string levelKey = ProgressLevel;
            if (string.IsNullOrEmpty(levelKey) || levelKey == "Start")
                return 0;
            return StoryLevels[levelKey].LevelSL.index;
        }

        /// <summary>
        /// Returns the unlocked level (Status above Locked) with the highest index in exactly
        /// Normal or Hard mode, or null when none is unlocked.
        /// </summary>
        public LevelStatistic GetEndStoryLevel(bool isNormal)
        {
            var mode = isNormal ? GameModes.Normal : GameModes.Hard;
            var maxIndex = Int32.MinValue;
            LevelStatistic result = null;

            foreach (var ls in StoryLevels.Values)
            {
                if (ls.Mode == mode && ls.Status > LevelStatisticStates.Locked && ls.LevelSL.index > maxIndex)
                {
                    maxIndex = ls.LevelSL.index;
                    result = ls;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string instead of null when no level is unlocked.
        /// </summary>
        public string GetEndStoryLevelKey(bool isNormal)
        {
            var result = GetEndStoryLevel(isNormal);
            return result != null ? result.LevelKey : string.Empty;
        }

        public void SetLastLevel(LevelStatistic ls)
        {
            LastLevel = ls.LevelKey;
            LastMode = ls.Mode;
        }

        /// <summary>
        /// Reading has a side effect: an empty LastLevel is replaced with "Level01" and stored.
        /// </summary>
        public LevelStatistic GetLastLevel()
        {
            var levelKey = LastLevel;
            if(string.IsNullOrEmpty(levelKey))
            {
                levelKey = "Level01";
                LastLevel = levelKey;
            }
            var mode = LastMode;

            return GetLevelStatistic(levelKey, mode);
        }

        /// <summary>
        /// Like GetLastLevel, but a random last mode is mapped to Normal so that a story level is
        /// returned.
        /// </summary>
        public LevelStatistic GetLastStoryLevel()
        {
            var levelKey = LastLevel;
            if (string.IsNullOrEmpty(levelKey))
            {
                levelKey = "Level01";
                LastLevel = levelKey;
            }
            var mode = LastMode;
            if (mode.IsRandom()) mode = GameModes.Normal;

            return GetLevelStatistic(levelKey, mode);
        }

        /// <summary>
        /// Unlike the other stored properties, this one carries no UpdateProperty attribute.
        /// </summary>
        public string LastSessionResult { get { return Get("LastSessionResult", string.Empty); } set { Set("LastSessionResult", value); } }

        /// <summary>
        /// Returns the first listed mode present in Grinds, or null.
        /// </summary>
        public LevelStatistic GetAnyGrind(params GameModes[] modes)
        {
            var grinds = Grinds;

            foreach (var mode in modes)
            {
                if (grinds.ContainsKey(mode))
                    return grinds[mode];
            }

            return null;
        }

        /// <summary>
        /// Random modes cycle Easy, Medium, Hard, Survival and back to Easy, skipping modes with no
        /// grind. Story levels return the unlocked level with the smallest index above the current
        /// one on the same track: Normal, or Hard together with Event and Arena.
        /// </summary>
        public LevelStatistic GetNextOpenedLevel(LevelStatistic current)
        {
            if (current.Mode.IsRandom())
            {
                switch (current.Mode)
                {
                    case GameModes.RandomEasy:
                        return GetAnyGrind(GameModes.RandomMedium, GameModes.RandomHard, GameModes.RandomSurvival);
                    case GameModes.RandomMedium:
                        return GetAnyGrind(GameModes.RandomHard, GameModes.RandomSurvival, GameModes.RandomEasy);
                    case GameModes.RandomHard:
                        return GetAnyGrind(GameModes.RandomSurvival, GameModes.RandomEasy, GameModes.RandomMedium);
                    case GameModes.RandomSurvival:
                        return GetAnyGrind(GameModes.RandomEasy, GameModes.RandomMedium, GameModes.RandomHard);
                }

                return null;
            }
            else
            {
                if (current.Mode.IsNormal())
                    return StoryLevels.Values
                                      .OrderBy(ls => ls.LevelSL.index)
                                      .FirstOrDefault(ls => ls.Status > LevelStatisticStates.Locked && ls.Mode.IsNormal() && ls.LevelSL.index > current.LevelSL.index);

                return StoryLevels.Values
                                      .OrderBy(ls => ls.LevelSL.index)
                                      .FirstOrDefault(ls => ls.Status > LevelStatisticStates.Locked && (ls.Mode.IsHard() || ls.Mode == GameModes.Event || ls.Mode == GameModes.Arena) && ls.LevelSL.index > current.LevelSL.index);
            }
        }

        /// <summary>
        /// Returns the same-mode level with the next index, whether or not it is unlocked.
        /// </summary>
        public LevelStatistic GetNextLevel(LevelStatistic current)
        {
            return StoryLevels.Values
                              .FirstOrDefault(ls => ls.Mode == current.Mode && ls.LevelSL.index == current.LevelSL.index + 1);
        }

        /// <summary>
        /// Matches across all modes, so the first level found with that index is returned.
        /// </summary>
        public LevelStatistic GetLevelByIndex(int index)
        {
            return StoryLevels.Values
                              .FirstOrDefault(ls => ls.LevelSL.index == index);
        }

        /// <summary>
        /// The mirror of GetNextOpenedLevel: random modes cycle backwards, and story levels give
        /// the unlocked level with the largest index below the current one.
        /// </summary>
        public LevelStatistic GetPrevOpenedLevel(LevelStatistic current)
        {
            if (current.Mode.IsRandom())
            {
                switch (current.Mode)
                {
                    case GameModes.RandomEasy:
                        return GetAnyGrind(GameModes.RandomSurvival, GameModes.RandomHard, GameModes.RandomMedium);
                    case GameModes.RandomMedium:
                        return GetAnyGrind(GameModes.RandomEasy, GameModes.RandomSurvival, GameModes.RandomHard);
                    case GameModes.RandomHard:
                        return GetAnyGrind(GameModes.RandomMedium, GameModes.RandomEasy, GameModes.RandomSurvival);
                    case GameModes.RandomSurvival:
                        return GetAnyGrind(GameModes.RandomHard, GameModes.RandomMedium, GameModes.RandomEasy);
                }

                return null;
            }
            else
            {
                if (current.Mode.IsNormal())
                    return StoryLevels.Values
                                      .OrderByDescending(ls => ls.LevelSL.index)
                                      .FirstOrDefault(ls => ls.Status > LevelStatisticStates.Locked && ls.Mode.IsNormal() && ls.LevelSL.index < current.LevelSL.index);

                return StoryLevels.Values
                                      .OrderByDescending(ls => ls.LevelSL.index)
                                      .FirstOrDefault(ls => ls.Status > LevelStatisticStates.Locked && (ls.Mode.IsHard() || ls.Mode == GameModes.Event || ls.Mode == GameModes.Arena) && ls.LevelSL.index < current.LevelSL.index);
            }
        }

        /// <summary>
        /// Takes the level's index from the Normal-mode resource data, then checks story levels of
        /// every mode at or above that index for any losses.
        /// </summary>
        public bool HasLossesAfter(string levelKey)
        {
            var level = ResourceManager.Instance.Levels.GetLevelWithKey(levelKey, GameModes.Normal).index;

            foreach (var level2 in StoryLevels.Values)
            {
                if (level2.LevelSL.index >= level && level2.Loses > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The progress index thresholds are: talents 1, collection 3, forge 4, shop 5, red diamond
        /// buff 6.
        /// </summary>
        public bool TalentsOpened()
        {
            return openAllPanels || GetProgressLevelIndex() >= 1;
        }
        public bool CollectionOpened()
        {
            return openAllPanels || GetProgressLevelIndex() >= 3;
        }
        public bool CanSetRedDiamondBuff()
        {
            return openAllPanels || GetProgressLevelIndex() >= 6;
        }
        public bool ShopOpened()
        {
            return openAllPanels || GetProgressLevelIndex() >= 5;
        }
        public bool ForgeOpened()
        {
            return openAllPanels || GetProgressLevelIndex() >= 4;
        }
        /// <summary>
        /// The threshold level comes from the "rarityUpgradeOpen" preference and falls back to
        /// "Boss04Normal".
        /// </summary>
        public bool RarityUpgradeOpened()
        {
			return openAllPanels || CompareLevels(ProgressLevel, GlobalPreferences.ForceInstance.GetValue("rarityUpgradeOpen", "Boss04Normal").ToString()) >= 0;
        }

        public bool CanCollectFacebookOffer() 
        {
	        return CompareLevels(ProgressLevel, "Level05Normal") >= 0;
        }

        /// <summary>
        /// True after a loss or exit once the first normal boss is unlocked, when the last story
        /// level has never been won and is at or beyond that boss's index.
        /// </summary>
        public bool CanForgeHelpShow(GameStates lastResult)
        {            
            if(lastResult == GameStates.Lose || lastResult == GameStates.Exit)
            {
                LevelStatistic boss1LS = StoryLevels["Boss01" + GameModes.Normal];
                if(boss1LS.Status > LevelStatisticStates.Locked)
                {
                    LevelStatistic lastLS = GetLastStoryLevel();
                    if(lastLS != null && lastLS.Wins == 0 && lastLS.LevelSL.index >= boss1LS.LevelSL.index)
                        return true;
                }
            }
            return false;
        }

        public bool IsNewCardsAvailable()
        {
            return CompareLevels(ProgressLevel, "Level15Normal") >= 0;
        }

        /// <summary>
        /// Ranks friends who have a score for the map together with the player, if the player's
        /// score is above 0, and keeps the first maxLength entries. A player ranked beyond the cut
        /// replaces the last kept entry with their true position: with maxLength 3 and the player
        /// 5th, the result is positions 1, 2, 5.
        /// </summary>
        public PlayerScorePosition[] GetFriendLeaderboardInStoryLevel(string mapKey, int maxLength)
        {
            List<PlayerScorePosition> result = null;

            if (Friends.Count > 0)
            {
                result = Friends.Values
                                .Where(f => f.StoryLevels.ContainsKey(mapKey))
                                .Select(f => new PlayerScorePosition(f)
                                               {
                                                   score = f.StoryLevels[mapKey].Score
                                               }).ToList();
            }

            LevelStatistic ls = StoryLevels[mapKey];

            if (ls.Score > 0)
            {
                if (result != null && result.Count > 0)
                {
                    result.Add(new PlayerScorePosition(this)
                               {
                                   score = ls.Score
                               });
                }
                else
                {
                    // The player scored but no friend has a score, so the player is returned alone
                    // at position 1.
                    return new[]
                           {
                               new PlayerScorePosition(this)
                               {
                                   score = ls.Score, position = 1
                               }
                           };
                }
            }
            else
            {
                // Neither the player nor any friend has a score, so the result is empty.
                if (result == null || result.Count == 0)
                    return new PlayerScorePosition[0];
            }

            // Negating the comparison sorts by descending score.
            result.Sort((x, y) => -x.score.CompareTo(y.score));

            PlayerScorePosition player = null;

            for (int i = 0; i < result.Count; i++)
            {
                result[i].position = i + 1;

                // The player is recognised by the inherited Id, and only remembered when their
                // position falls outside the kept range.
                if (result[i].id == Id && i >= maxLength)
                    player = result[i];
            }

            if(player != null)
                result[maxLength - 1] = player;

            return result.Take(maxLength).ToArray();
        }

        /// <summary>
        /// Ranks all friends plus the player by their overall Score, including zero scores. Ties
        /// get distinct positions in an order List.Sort does not fix.
        /// </summary>
        public PlayerScorePosition[] GetFriendLeaderboard()
        {
            List<PlayerScorePosition> result = Friends.Values
                                  .Select(f => new PlayerScorePosition(f)
                                  {
                                      score = f.Score
                                  }).ToList();

            result.Add(new PlayerScorePosition(this)
                        {
                            score = Score
                        });

            result.Sort((x, y) => -x.score.CompareTo(y.score));

            for (int i = 0; i < result.Count; i++)
                result[i].position = i + 1;
            
            return result.ToArray();
        }

        /// <summary>
        /// Context offers are keyed by the card key's name, not the card Id.
        /// </summary>
        public bool CardInContextShop(Card targetCard)
        {
            return ContextShop.ContainsKey(targetCard.Key.ToString());
        }

        public bool CardInContextShop(Cards key)
        {
            return ContextShop.ContainsKey(key.ToString());
        }

        /// <summary>
        /// Adds an offer for the card unless the special shop is shown and already holds that key,
        /// or an offer already exists. The new offer's expiry is in Unix milliseconds, and it
        /// becomes LastContextOffer. Nothing is saved here.
        /// </summary>
        public bool ContextShopUpdate(Card card)
        {
            if (!IsSpecialShowed() || !CardInSpecialShop(card.Key.ToString()))
            {
                if (!CardInContextShop(card))
                {
                    var offer = new ContextOffer()
                                {
                                    Key = card.Key,
                                    Card = card,
                                    ExpireTime = CalculateExpireTime(card.Key).ToUnixTimeMiliseonds()
                                };

                    ContextShop.Add(card.Key.ToString(), offer);
                    Offers.LastContextOffer = card.Key;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// After a successful removal, CheckLastContextOffer picks a replacement if the removed
        /// offer was the last one.
        /// </summary>
        public bool ContextShopRemove(Card card)
        {
            if (CardInContextShop(card))
            {
                var result = ContextShop.Remove(card.Key.ToString());
                if (result) CheckLastContextOffer();
                return result;
            }

            return false;
        }

        /// <summary>
        /// The first time this runs with FirstBuy set and no last offer, it clears FirstBuy and
        /// adds the first-buy booster offer. Offers and ContextShop are saved only if that offer
        /// was added.
        /// </summary>
        public Cards GetLastContextOffer()
        {
            if (Offers.LastContextOffer == Cards.None && CheckFlag(FlagProperties.FirstBuy))
            {
                SetFlag(FlagProperties.FirstBuy, false);

                var card = ProfileHelper.CreateCard(Cards.Booster_firstbuy);

                if (ContextShopUpdate(card))
                {
                    var storage = ProfileStorage.Instance;
                    if (storage != null)
                    {
                        var parts = ProfileParts.Offers | ProfileParts.ContextShop;
                        storage.SaveProfile(this, parts);
                    }
                }
            }

            return Offers.LastContextOffer;
        }

        /// <summary>
        /// Iterates over a copy because ContextShopRemove changes ContextShop during the loop.
        /// Returns whether anything was removed.
        /// </summary>
        public bool ContextShopCheck()
        {
            var result = false;
            var offers = new List<ContextOffer>(ContextShop.Values);

            foreach (var offer in offers)
            {
                if (ContextOfferExpired(offer))
                {
                    result = true;
                    ContextShopRemove(offer.Card);
                }
            }

            return result;
        }

        /// <summary>
        /// Falls back to DateTime.MinValue when no offer configuration exists for the card.
        /// </summary>
        private DateTime CalculateExpireTime(Cards card)
        {
            var rm = ResourceManager.Instance;

            if (rm != null && rm.ContextOffers != null)
            {
                var offerSL = rm.ContextOffers.GetOfferByKey(card);

                if (offerSL != null)
                {
                    return offerSL.CalculateExpireTime();
                }
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// When the last offer is gone, the last remaining offer in enumeration order whose key
        /// name contains "buy" becomes last, or Cards.None if there is none.
        /// </summary>
        private void CheckLastContextOffer()
        {
            if (!CardInContextShop(Offers.LastContextOffer))
            {
                var offers = new List<ContextOffer>(ContextShop.Values);
                var buyOffer = offers.FindLast(offer => offer.Card.Key.ToString().Contains("buy"));
                Offers.LastContextOffer = (buyOffer == null) ? Cards.None : buyOffer.Card.Key;
            }
        }

        /// <summary>
        /// An offer whose key name contains "buy" expires only when its dropUnlock exists and no
        /// longer confirms. Other offers expire when any ProgressLevel prerequisite inside a
        /// PrerequisiteContainer fails, or otherwise when the offer can expire and its time is up.
        /// </summary>
        public bool ContextOfferExpired(ContextOffer offer)
        {
            if (offer.Card.Key.ToString().Contains("buy"))
            {
                var rm = ResourceManager.Instance;

                if (rm != null && rm.CardResources != null && rm.CardResources.ContainsKey(offer.Card.Key))
                {
                    var cr = rm.CardResources[offer.Card.Key];

                    if(cr != null && cr.CardSL != null && cr.CardSL.dropUnlock != null)
                        return !cr.CardSL.dropUnlock.Confirm(this);
                }
            }
            else
            {
                var rm = ResourceManager.Instance;

                if (rm != null && rm.CardResources != null && rm.CardResources.ContainsKey(offer.Card.Key))
                {
                    var cr = rm.CardResources[offer.Card.Key];
                    if (cr != null && cr.CardSL != null && cr.CardSL.dropUnlock != null &&
                        cr.CardSL.dropUnlock.Prerequisite is PrerequisiteContainer)
                    {
                        var pContainer = cr.CardSL.dropUnlock.Prerequisite as PrerequisiteContainer;
                        if (pContainer.Items != null && pContainer.Items.Count > 0)
                        {
                            foreach(var req in pContainer.Items)
                            {
                                if (req is ProfilePrerequisite)
                                {
                                    if((req as ProfilePrerequisite).ProfileProperty == "ProgressLevel" && !req.Confirm(this))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return offer.CanExpire() && offer.TimeExpired();
            }

            return false;
        }

        /// <summary>
        /// Prunes expired offers, saves Offers and ContextShop only if something was removed, then
        /// returns the remaining cards unsorted.
        /// </summary>
        private Card[] CheckContextShopCards()
        {
            if (ContextShopCheck())
            {
                var storage = ProfileStorage.Instance;
                if (storage != null)
                {
                    var parts = ProfileParts.Offers | ProfileParts.ContextShop;
                    storage.SaveProfile(this, parts);
                }
            }

            var cards = new List<Card>();

            foreach (KeyValuePair<string, ContextOffer> kp in ContextShop)
            {
                cards.Add(kp.Value.Card);
            }

            return cards.ToArray();
        }

        public Card[] GetContextShopCards()
        {
            var cards = CheckContextShopCards();

            return cards.OrderBy(c => c.Params.CardSL.index).ToArray();
        }

        /// <summary>
        /// Merges special shop cards with context offer cards, dropping a special card only when
        /// its key is a context offer key already present among the offers. The result is sorted by
        /// CardSL.index.
        /// </summary>
        public Card[] GetSpecialAndContextShopCards()
        {
            var cards = GetContextShopCards();
            var contextKeys = cards.Select(c => c.Key).ToList();
            var special = GetSpecialShopCards().Where(c => !c.Key.IsContextOffer() || !contextKeys.Contains(c.Key));

            return special.Concat(cards).OrderBy(c => c.Params.CardSL.index).ToArray();
        }

        public ContextOffer GetContextShopOfferByKey(Cards key)
        {
            return !CardInContextShop(key) ? null : ContextShop[key.ToString()];
        }

        /// <summary>
        /// Lists the keys of levels in the same mode whose active buff grants the same card as this
        /// level. The result is empty when this level grants nothing. Each check may remove ended
        /// buffs.
        /// </summary>
        public List<string> GetLevelsByItem(LevelStatistic ls)
        {
            var result = new List<string>();
            Cards cardKey;
            if(GetLevelItem(ls, out cardKey))
            {
                foreach(var level in StoryLevels.Values)
                {
                    Cards key;
                    if(level.Mode == ls.Mode && GetLevelItem(level, out key) && cardKey == key)
                    {
                        result.Add(level.LevelKey);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps an Event or Arena level key to its buff name suffixed with the login type. Any
        /// other key leaves the name empty before the lookup.
        /// </summary>
        private Buff GetBuffByEventLevel(LevelStatistic ls)
        {
            var buffName = string.Empty;
            switch (ls.LevelKey)
            {
                case "Event01":
                    buffName = "paidLevel1" + ProfileManager.LoginType;
                    break;
                case "Event02":
                    buffName = "paidLevel2" + ProfileManager.LoginType;
                    break;
                case "Event03":
                    buffName = "paidLevel3" + ProfileManager.LoginType;
                    break;
                case "Arena01":
                    buffName = "arenaLevel1" + ProfileManager.LoginType;
                    break;
                case "Arena02":
                    buffName = "arenaLevel2" + ProfileManager.LoginType;
                    break;
                case "Arena03":
                    buffName = "arenaLevel3" + ProfileManager.LoginType;
                    break;
            }

            return GetActiveBuff(buffName);
        }

        /// <summary>
        /// Returns the localized premium shop price of the card granted by the level's active buff,
        /// or an empty string.
        /// </summary>
        public string GetEventLevelPriceReal(LevelStatistic ls)
        {
            var result = string.Empty;

            var buff = GetBuffByEventLevel(ls);
            if (buff != null && buff.Cards != Cards.None)
            {
                var card = ProfileHelper.CreateCard(buff.Cards);
                if (card != null && card.Params != null)
                {
                    result = card.Params.LocalPriceInPremiumShop;
                }
            }

            return result;
        }

        /// <summary>
        /// Permits entry when a buff named after the granted card key plus the login type exists.
        /// That buff's end time is not checked here.
        /// </summary>
        public bool EventLevelPermitted(LevelStatistic ls)
        {
            Cards cardKey;
            if(GetLevelItem(ls, out cardKey))
            {
                Buff buff;
                var key = cardKey.ToString();
                if (Buffs.TryGetValue(key + ProfileManager.LoginType, out buff))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the buff named after the level's granted card key plus the login type, and saves
        /// Buffs.
        /// </summary>
        public void RemoveEventLevelBuff(LevelStatistic ls)
        {
            Cards cardKey;
            if(GetLevelItem(ls, out cardKey))
            {
                var buffKey = cardKey.ToString() + ProfileManager.LoginType;
                Debug.Log("Remove buff: " + buffKey);
                FinishBuff(buffKey);
            }
        }

        /// <summary>
        /// True only when every slot of both arena decks holds a card.
        /// </summary>
        public bool ArenaDeckPrepared(string levelKey)
        {
            foreach (var slot in Arena.TowerDeck.Order)
            {
                if (slot.Card == null) return false;
            }
            foreach (var slot in Arena.MagicDeck.Order)
            {
                if (slot.Card == null) return false;
            }

            return true;
        }

        /// <summary>
        /// Refills the arena decks from the level's cards when the current contents do not belong
        /// to that level.
        /// </summary>
        public void ValidateArenaDeckForLevel(string levelKey)
        {            
            if (!ArenaDeckBelongLevel(levelKey))
                UpdateArenaDeckForLevel(levelKey);
        }

        /// <summary>
        /// False when any filled slot holds a card from another source. Also false when every slot
        /// is empty but the arena collection has cards from the level, so that an empty deck is
        /// filled.
        /// </summary>
        bool ArenaDeckBelongLevel(string levelKey)
        {
            var towerEmptyCount = 0;
            foreach (var slot in Arena.TowerDeck.Order)
            {
                if (slot.Card == null) towerEmptyCount++;
                else if (slot.Card.Source != levelKey) return false;
            }
            var magicEmptyCount = 0;
            foreach (var slot in Arena.MagicDeck.Order)
            {
                if (slot.Card == null) magicEmptyCount++;
                else if (slot.Card.Source != levelKey) return false;
            }

            // For example, with 3 tower and 2 magic slots all empty and one collection card
            // sourced from the level, 5 == 5, so the method returns false.
            if (towerEmptyCount + magicEmptyCount == Arena.TowerDeck.Count + Arena.MagicDeck.Count
                && ArenaCollectionContainsLevelSource(levelKey))
                return false;
            
            return true;
        }

        bool ArenaCollectionContainsLevelSource(string levelKey)
        {
            foreach (var card in Arena.CardCollection.Values)
            {
                if (card.Source == levelKey) return true;
            }

            return false;
        }

        /// <summary>
        /// Assigns the level's cards to the slots by index in collection order. Leftover slots get
        /// an empty CardId, and surplus cards are left out. Indexes 0 to Count-1 must exist in each
        /// deck.
        /// </summary>
        void UpdateArenaDeckForLevel(string levelKey)
        {
            var cards = GetArenaCollectionCards(levelKey, CardCategories.Tower);

            for (int i = 0; i < Arena.TowerDeck.Count; i++)
                Arena.TowerDeck[i].CardId = i < cards.Length ? cards[i].Id : string.Empty;

            cards = GetArenaCollectionCards(levelKey, CardCategories.Magic);

            for (int i = 0; i < Arena.MagicDeck.Count; i++)
                Arena.MagicDeck[i].CardId = i < cards.Length ? cards[i].Id : string.Empty;
        }

        /// <summary>
        /// Category None matches every category.
        /// </summary>
        public Card[] GetArenaCollectionCards(string source, CardCategories category)
        {
            return Arena.CardCollection.Values.Where(c => c.Source == source
                                                        && (category == CardCategories.None || c.Params.Category == category)).ToArray();
        }

        /// <summary>
        /// Matches sources that contain the text and orders them by what follows its length. For
        /// example, "Arena01_b" and "Arena01_a" sort as "_a" then "_b".
        /// </summary>
        public Card[] GetArenaCollectionCards(string source)
        {
            return Arena.CardCollection.Values.Where(c => c.Source.Contains(source)).
                                               OrderBy(c => c.Source.Substring(source.Length)).ToArray();
        }
        
        /// <summary>
        /// Magic is chosen only at exactly 2 filled tower slots with no magic, or 4 tower with 1
        /// magic; every other count gives Tower.
        /// </summary>
        public CardCategories ArenaMGDropCategory()
        {
            var towerCount = Arena.TowerDeck.Values.Count(ds => ds.Card != null);
            var magicCount = Arena.MagicDeck.Values.Count(ds => ds.Card != null);

            if ((towerCount == 2 && magicCount == 0) ||
                (towerCount == 4 && magicCount == 1))
                return CardCategories.Magic;

            return CardCategories.Tower;
        }

        /// <summary>
        /// The counter stored under the level key plus the postfix is used when present; otherwise
        /// the default mask constant is returned.
        /// </summary>
        public int ArenaMGOpenStackMask(string levelKey)
        {
            var key = levelKey + Constants.ARENA_MG_OPEN_STACK_POSTFIX;

            return Arena.CardDropCounters.ContainsKey(key) ? Arena.CardDropCounters[key].Counter : Constants.ARENA_MG_OPEN_STACK_MASK;
        }

        public bool CardInArenaDeck(Cards key)
        {
            foreach (var ds in Arena.TowerDeck.Order)
            {
                if (ds.Card != null && ds.Card.Key == key) return true;
            }

            foreach (var ds in Arena.MagicDeck.Order)
            {
                if (ds.Card != null && ds.Card.Key == key) return true;
            }

            return false;
        }

        /// <summary>
        /// The counter key is the level key, "_" and the card key. A drop exists when there is no
        /// counter or it is below maxDropCount: with a max of 2, a counter of 1 gives true and 2
        /// gives false.
        /// </summary>
        public bool CardDropExists(ArenaCardSL acsl, string levelKey)
        {
            var key = levelKey + "_" + acsl.key;

            return !Arena.CardDropCounters.ContainsKey(key) || acsl.maxDropCount > Arena.CardDropCounters[key].Counter;
        }

        /// <summary>
        /// Returns the counters whose Name contains the level key as a substring.
        /// </summary>
        public CardDropCounter[] GetArenaDropCounters(string levelKey)
        {
            return Arena.CardDropCounters.Values.Where(c => c.Name.Contains(levelKey)).ToArray();
        }

        /// <summary>
        /// In Arena mode the arena decks are used instead of the main ones. Any category other than
        /// Tower returns the magic deck's slots.
        /// </summary>
        public IEnumerable<DeckSlot> GetDeckSlots(CardCategories category)
        {
            if(LevelManager.Instance.CurrentMode == GameModes.Arena)
            {
                if (category == CardCategories.Tower)
                    return Arena.TowerDeck.Order;
                else
                    return Arena.MagicDeck.Order;
            }

            if (category == CardCategories.Tower)
                return TowerDeck.Order;
            else
                return MagicDeck.Order;
        }

        /// <summary>
        /// Returns the slot at the given index from the arena's tower or magic deck. Returns null
        /// for other categories or a missing index.
        /// </summary>
        public DeckSlot GetArenaDeckSlot(CardCategories category, int index)
        {
            DeckSlot result = null;

            if (category == CardCategories.Tower)
            {
                Arena.TowerDeck.TryGetValue(index, out result);
            }
            else if (category == CardCategories.Magic)
            {
                Arena.MagicDeck.TryGetValue(index, out result);
            }

            return result;
        }
        #endregion
    }
}
