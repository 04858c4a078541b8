/*
 * Damage-type traits as combinable 64-bit flags with XML names; each trait has its own Resist bit
 * and Weak bit, so one mask can describe several traits at once.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable, Flags]
    public enum DamageTypeBitFlags : long
    {
        /// <summary>
        /// None is bit 0x1, not zero, so it is a set bit of its own: Air_Resist | None is 0x3, and
        /// checking for None tests that bit rather than an empty mask.
        /// </summary>
        [XmlEnum("None")]               None			= 0x1,
        [XmlEnum("Air_Resist")]         Air_Resist      = 0x2,
        [XmlEnum("Air_Weak")]           Air_Weak        = 0x4,
        [XmlEnum("Ground_Resist")]      Ground_Resist   = 0x8,
        [XmlEnum("Ground_Weak")]        Ground_Weak     = 0x10,
        [XmlEnum("Magical_Resist")]     Magical_Resist  = 0x20,
        [XmlEnum("Magical_Weak")]       Magical_Weak    = 0x40,
        [XmlEnum("Poison_Resist")]      Poison_Resist   = 0x80,
        [XmlEnum("Poison_Weak")]        Poison_Weak     = 0x100,
        [XmlEnum("Boss_Resist")]        Boss_Resist     = 0x200,
        [XmlEnum("Boss_Weak")]          Boss_Weak       = 0x400,
        [XmlEnum("Mech_Resist")]        Mech_Resist     = 0x800,
        [XmlEnum("Mech_Weak")]          Mech_Weak       = 0x1000,
        [XmlEnum("Special_Resist")]     Special_Resist  = 0x2000,
        [XmlEnum("Special_Weak")]       Special_Weak    = 0x4000,
        [XmlEnum("Fast_Resist")]        Fast_Resist     = 0x8000,
        [XmlEnum("Fast_Weak")]          Fast_Weak       = 0x10000,
        [XmlEnum("Armored_Resist")]     Armored_Resist  = 0x20000,
        [XmlEnum("Armored_Weak")]       Armored_Weak    = 0x40000,
        /// <summary>
        /// For Totem the Weak bit 0x80000 comes before the Resist bit 0x100000, unlike every
        /// earlier pair, where Resist takes the lower bit.
        /// </summary>
        [XmlEnum("Totem_Weak")]         Totem_Weak      = 0x80000,
        [XmlEnum("Totem_Resist")]       Totem_Resist    = 0x100000
    }
}
