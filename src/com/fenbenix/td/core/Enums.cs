/*
 * Holds ability triggers, numbered from zero, and ability kinds as 64-bit combinable flags, both
 * with XML names equal to their member names.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{

    /// <summary>
    /// Triggers are not marked as flags; each value is a plain index from 0 to 5, and they are not
    /// meant to be combined as a mask.
    /// </summary>
    [Serializable]
	public enum AbilityTriggers
	{
        [XmlEnum("Constant")]  Constant,
        [XmlEnum("Attack")]    Attack,
        [XmlEnum("Death")]     Death,
        [XmlEnum("Timer")]     Timer,
        [XmlEnum("Hit")]       Hit,
        [XmlEnum("Passive")]   Passive
	}

    /// <summary>
    /// Each kind is one bit, so several kinds combine into one mask, e.g. Dot | Stun is 0x42, which
    /// lets a single field such as blockAbilitiesOnApply in IAbility hold a whole set of kinds.
    /// </summary>
    [Serializable, Flags]
    public enum AbilityTypes : long
    {
        /// <summary>
        /// Unknown is bit 0x1 rather than zero, so it is a real bit; an empty mask is 0 and has no
        /// named member.
        /// </summary>
        [XmlEnum("Unknown")]            Unknown          = 0x0001,
        [XmlEnum("Dot")]                Dot              = 0x0002,
        [XmlEnum("CriticalDamage")]     CriticalDamage   = 0x0004,
        [XmlEnum("Splash")]             Splash           = 0x0008,
        [XmlEnum("Debuff")]             Debuff           = 0x0010,
        [XmlEnum("Slowdown")]           Slowdown         = 0x0020,
        [XmlEnum("Stun")]               Stun             = 0x0040,
        [XmlEnum("Knockback")]          Knockback        = 0x0080,
        [XmlEnum("Despeller")]          Despeller        = 0x0100,
        [XmlEnum("Beam")]               Beam             = 0x0200,
        [XmlEnum("Chain")]              Chain            = 0x0400,
        [XmlEnum("RangeBuff")]          RangeBuff        = 0x0800,
        [XmlEnum("Buff")]               Buff             = 0x1000,
        [XmlEnum("Booster")]            Booster          = 0x2000,
        [XmlEnum("Antistealth")]        Antistealth      = 0x4000,
        [XmlEnum("Shield")]             Shield           = 0x8000,
        [XmlEnum("Ghost")]              Ghost            = 0x10000,
        [XmlEnum("Invisible")]          Invisible        = 0x20000,
        [XmlEnum("Mage")]               Mage             = 0x40000,
        [XmlEnum("Healer")]             Healer           = 0x80000,
        [XmlEnum("Transporter")]        Transporter      = 0x100000,
        [XmlEnum("Accelerator")]        Accelerator      = 0x200000,
        [XmlEnum("Spawner")]            Spawner          = 0x400000,
        [XmlEnum("Regenerator")]        Regenerator      = 0x800000,
        [XmlEnum("Antislower")]         Antislower       = 0x1000000,
        [XmlEnum("Antidot")]            Antidot          = 0x2000000,
        [XmlEnum("Teleporter")]         Teleporter       = 0x4000000,
        [XmlEnum("SlowOnDamage")]       SlowOnDamage     = 0x8000000,
        [XmlEnum("Mine")]               Mine             = 0x10000000,
        [XmlEnum("Bomb")]               Bomb             = 0x20000000,
        [XmlEnum("MagicSplash")]        MagicSplash      = 0x40000000,
        /// <summary>
        /// RangeAccelerator is bit 31 and the four members after it go past 32 bits, which is why
        /// the type is long; an int-backed enum could not hold Deminishing 0x100000000 or anything
        /// above it.
        /// </summary>
        [XmlEnum("RangeAccelerator")]   RangeAccelerator = 0x80000000,
        [XmlEnum("Deminishing")]        Deminishing      = 0x100000000,
        [XmlEnum("Magic")]              Magic            = 0x200000000,
        [XmlEnum("Volley")]             Volley           = 0x400000000,
        [XmlEnum("Spell")]              Spell            = 0x800000000
    }
}
