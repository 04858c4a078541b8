/*
 * Stat fields a modifier can target, with XML names equal to member names and values numbered from
 * zero in declaration order.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
    public enum ModifierFieldTypes
    {
        /// <summary>
        /// Unknown is 0, so an unset field defaults to it; members are numbered by position, so new
        /// fields belong at the end to keep earlier values unchanged wherever they are stored as
        /// numbers.
        /// </summary>
        [XmlEnum("Unknown")]            Unknown,
        [XmlEnum("Health")]             Health,
        [XmlEnum("FireRange")]          FireRange,
        [XmlEnum("FireRate")]           FireRate,
        [XmlEnum("BulletFlyDistance")]  BulletFlyDistance,
        [XmlEnum("BulletHitsAmount")]   BulletHitsAmount,
        [XmlEnum("ConeRadius")]         ConeRadius,
        [XmlEnum("Speed")]              Speed,
        [XmlEnum("Lives")]              Lives,
        [XmlEnum("Gold")]               Gold,
        [XmlEnum("EnemyType")]          EnemyType,
        [XmlEnum("ShootCount")]         ShootCount,
        [XmlEnum("Cooldown")]           Cooldown,
        [XmlEnum("ShakeCamera")]        ShakeCamera,
        [XmlEnum("Prime")]              Prime,
        [XmlEnum("AttackPriority")]     AttackPriority,
        [XmlEnum("DemonTotemsCount")]   DemonTotemsCount,
        [XmlEnum("DamageType")]         DamageType,
        [XmlEnum("FusePrice")]          FusePrice,
        [XmlEnum("EvolPrice")]          EvolPrice,
        [XmlEnum("CardPrice")]          CardPrice,
        [XmlEnum("TowerPrice")]         TowerPrice
    }
}
