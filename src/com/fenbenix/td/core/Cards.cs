/*
 * Every card has an explicit number, and the numbers are grouped into blocks of 100 that line up
 * with the CardCategories values, so towers sit from 0, enchants from 100, magic from 200 and so
 * on up to creeps from 1000. Within a block, related cards are spaced by fixed offsets rather than
 * by position, so declaration order does not always follow numeric order. Creep names repeat names
 * from EnemyTypes but with different numbers, so the two enums must be matched by name, never by
 * casting. None and MAX lie outside every block.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{

    public enum Cards
    {
        /// <summary>
        /// Base towers take 0 to 25; each base value also starts its tower's chain of variants
        /// below.
        /// </summary>
        AOE_tower = 0,
        /// <summary>
        /// A "2" variant is its base plus 30, e.g. AOE_tower 0 becomes AOE_tower2 30 and
        /// Frost_tower 19 becomes Frost_tower2 49.
        /// </summary>
        AOE_tower2 = 30,
        L_Poison_tower = 1,
        Poison_tower = 2,
        Poison_tower2 = 32,
        Stun_tower = 3,
        Stun_tower2 = 33,
        Shoot_tower = 4,
        Shoot_tower2 = 34,
        Stone_tower = 5,
        Buff_tower = 6,
        Buff_tower2 = 36,
        Cone_tower = 7,
        L_Air_tower = 8,
        L_Frost_tower = 9,
        L_Shoot_tower = 10,
        Ray_tower = 11,
        Ray_tower2 = 41,
        /// <summary>
        /// A "_real" variant is its base plus 60: Ray_tower 11, Ray_tower2 41, Ray_tower_real 71;
        /// Chain, Machinegun and Sniper follow the same pattern.
        /// </summary>
        Ray_tower_real = 71,
        Crit_tower = 12,
        Crit_tower2 = 42,
        Air_tower = 13,
        Air_tower2 = 43,
        Chain_tower = 14,
        Chain_tower2 = 44,
        Chain_tower_real = 74,
        Curse_tower = 15,
        Curse_tower2 = 45,
        Flare_tower = 16,
        KNB_tower = 17,
        KNB_tower2 = 47,
        Fire_tower = 18,
        Fire_tower2 = 48,
        Frost_tower = 19,
        Frost_tower2 = 49,
        Assault_tower = 20,
        L18_tower = 21,
        Machinegun_tower = 22,
        Machinegun_tower2 = 52,
        Machinegun_tower_real = 82,
        Sniper_tower = 23,
        Sniper_tower2 = 53,
        Sniper_tower_real = 83,
        Air_poison_tower = 24,
        Air_poison_tower2 = 54,
        Zone_shoot_tower = 25,
        Zone_shoot_tower2 = 55,
        ///////////////////
        Damage_enchant = 100,
        /// <summary>
        /// Enchant cards occupy 100 to 106, the block that begins at the Enchant category value,
        /// with Damage_enchant just above at 100.
        /// </summary>
        Flare_enchant = 101,
        Speed_enchant = 102,
        KNB_enchant = 103,
        Frost_enchant = 104,
        Rarity_Magic_enchant = 105,
        Unique_Magic_enchant = 106,
        ///////////////////
        Three_hits_magic = 200,
        /// <summary>
        /// Magic cards run 200 to 213 in one consecutive block starting at Three_hits_magic.
        /// </summary>
        AOE_magic = 201,
        Curse_magic = 202,
        Flare_magic = 203,
        Frost_magic = 204,
        KNB_magic = 205,
        Stun_magic = 206,
        Fire_Rain_magic = 207,
        Poison_magic = 208,
        Small_AOE_magic = 209,
        Mine_magic = 210,
        Kill_All_magic = 211,
        Thunderball_magic = 212,
        Magma_magic = 213,
        ///////////////////
        Gold1 = 300,
        /// <summary>
        /// Plain gold cards are 300 to 309 in order; each BuffGoldN is GoldN plus 6, e.g. Gold5 304
        /// and BuffGold5 310.
        /// </summary>
        Gold2 = 301,
        Gold3 = 302,
        Gold4 = 303,
        Gold5 = 304,
        BuffGold5 = 310,
        Gold6 = 305,
        BuffGold6 = 311,
        Gold7 = 306,
        BuffGold7 = 312,
        Gold8 = 307,
        BuffGold8 = 313,
        Gold9 = 308,
        BuffGold9 = 314,
        Gold10 = 309,
        BuffGold10 = 315,
        ///////////////////
        Silver1 = 400,
        Silver2 = 401,
        Silver3 = 402,
        Silver4 = 403,
        Silver5 = 404,
        /// <summary>
        /// Plain silver cards are 400 to 409, but buffed silver goes 410 then 412 to 416, so no
        /// single offset maps every SilverN to BuffSilverN the way it does for gold.
        /// </summary>
        BuffSilver5 = 410,
        Silver6 = 405,
        BuffSilver6 = 412,
        Silver7 = 406,
        BuffSilver7 = 413,
        Silver8 = 407,
        BuffSilver8 = 414,
        Silver9 = 408,
        BuffSilver9 = 415,
        Silver10 = 409,
        BuffSilver10 = 416,
        ///////////////////
        Experience1 = 500,
        /// <summary>
        /// Experience cards are 500 to 503 in order.
        /// </summary>
        Experience2 = 501,
        Experience3 = 502,
        Experience4 = 503,
        ////////////////////
        Small_chest = 600,
        /// <summary>
        /// Chests run 600 to 604 from smallest to largest.
        /// </summary>
        Medium_chest = 601,
        Large_chest = 602,
        XLarge_chest = 603,
        XXLarge_chest = 604,
        ////////////////////
        Booster_1 = 700,
        /// <summary>
        /// Boosters 700 to 718 are consecutive in declaration order.
        /// </summary>
        Booster_2 = 701,
        Booster_3 = 702,
        Booster_4 = 703,
        Booster_1_1 = 704,
        Booster_2_1 = 705,
        Booster_3_1 = 706,
        Booster_4_1 = 707,
        Booster_1_2 = 708,
        Booster_2_2 = 709,
        Booster_3_2 = 710,
        Booster_4_2 = 711,
        Booster_1_3 = 712,
        Booster_2_3 = 713,
        Booster_3_3 = 714,
        Booster_1_4 = 715,
        Booster_2_4 = 716,
        Booster_3_4 = 717,
        Booster_4_4 = 718,
        /// <summary>
        /// From here the values no longer follow declaration order (firstbuy 750, secondbuy 740),
        /// so sorting by value gives a different order than the one written here.
        /// </summary>
        Booster_firstbuy = 750,
        Booster_secondbuy = 740,
        Booster_thirdbuy = 741,
        Booster_superbuy = 742,
        Booster_context1 = 751,
        Booster_context2 = 752,
        Booster_context3 = 753,
        Booster_context4 = 754,
        Booster_context5 = 743,
        Booster_context6 = 744,
        Booster_invisibility = 745,
        Booster_low = 746,
        Booster_facebook = 755,
        Booster_tegra = 756,
        Booster_Silver_Gold = 757,
        BoosterBuff_Silver_Gold = 758,
        ////////////////////
        Rarity_mirror = 800,
        /// <summary>
        /// Each _real mirror is its plain mirror plus 2: Rarity 800 to 802, Unique 801 to 803.
        /// </summary>
        Rarity_mirror_real = 802,
        Unique_mirror = 801,
        Unique_mirror_real = 803,
        ////////////////////
        Rarity_to_Unique = 900,
        /// <summary>
        /// Rarity upgrade cards take 900 and 901, the block that starts at the RarityUpgrade
        /// category value.
        /// </summary>
        Unique_to_Legendary = 901,
        ////////////////////
        Red_Diamond_buff = 950,
        ////////////////////
        Arena01_permit = 961,
        Arena02_permit = 962,
        Arena03_permit = 963,
        Paid01_permit = 964,
        Paid02_permit = 965,
        Paid03_permit = 966,

        /// <summary>
        /// Creep cards come in consecutive triples of base, mod1 and mod2, e.g. n_small_creep 1000,
        /// 1001, 1002; EnemyTypes numbers n_small_creep 5, so convert between the two by name, not
        /// by casting.
        /// </summary>
        n_small_creep = 1000,
        n_small_creep_mod1 = 1001,
        n_small_creep_mod2 = 1002,
        n_base_creep = 1003,
        n_base_creep_mod1 = 1004,
        n_base_creep_mod2 = 1005,
        n_small2_creep = 1006,
        n_small2_creep_mod1 = 1007,
        n_small2_creep_mod2 = 1008,
        n_fly_creep = 1009,
        n_fly_creep_mod1 = 1010,
        n_fly_creep_mod2 = 1011,
        n_swarm_creep = 1012,
        n_swarm_creep_mod1 = 1013,
        n_swarm_creep_mod2 = 1014,
        n_large_creep = 1015,
        n_large_creep_mod1 = 1016,
        n_large_creep_mod2 = 1017,
        n_carrier_creep = 1018,
        n_carrier_creep_mod1 = 1019,
        n_carrier_creep_mod2 = 1020,
        n_mage_creep = 1021,
        n_mage_creep_mod1 = 1022,
        n_mage_creep_mod2 = 1023,
        n_stealth_creep = 1024,
        n_stealth_creep_mod1 = 1025,
        n_stealth_creep_mod2 = 1026,
        n_immune_creep = 1027,
        n_immune_creep_mod1 = 1028,
        n_immune_creep_mod2 = 1029,
        n_swarm_fly_creep = 1030,
        n_swarm_fly_creep_mod1 = 1031,
        n_swarm_fly_creep_mod2 = 1032,
        n_teleporter_creep = 1033,
        n_teleporter_creep_mod1 = 1034,
        n_teleporter_creep_mod2 = 1035,

        /// <summary>
        /// Totems take 1036 to 1039, right after the teleporter triple.
        /// </summary>
        n_totem = 1036,
        n_heal_totem = 1037,
        n_accelerate_totem = 1038,
        n_buff_totem = 1039,

        /// <summary>
        /// Portals take 1040 to 1042.
        /// </summary>
        n_small_portal = 1040,
        n_empty_portal = 1041,
        n_large_portal = 1042,
        n_miniboss_creep = 1043,

        /// <summary>
        /// Bosses and the large2 triple continue consecutively up to 1053.
        /// </summary>
        n_boss2_creep = 1044,
        n_boss_creep = 1045,
        n_miniboss2_creep = 1046,
        n_boss3_creep = 1047,
        n_boss_portal = 1048,
        n_fly_boss_creep = 1049,
        n_mainboss_creep = 1050,
        n_large2_creep = 1051,
        n_large2_creep_mod1 = 1052,
        n_large2_creep_mod2 = 1053,

        /// <summary>
        /// None is 2000, the same number as CardCategories.Other, not -1 like CardCategories.None.
        /// </summary>
        None = 2000,
        /// <summary>
        /// MAX is the largest int, above every card value.
        /// </summary>
        MAX  = Int32.MaxValue
    }    
}
