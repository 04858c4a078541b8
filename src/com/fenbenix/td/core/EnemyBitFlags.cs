/*
 * Enemy traits as combinable 64-bit flags with XML names; None is 0, so it means no trait at all.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable, Flags]
	public enum EnemyBitFlags : long
	{
        [XmlEnum("None")]           None		            = 0x0,
        [XmlEnum("Ground")]         Ground                  = 0x1,
        [XmlEnum("Air")]            Air                     = 0x2,
        [XmlEnum("Invisible")]      Invisible               = 0x4,
        [XmlEnum("Antistealth")]    Antistealth             = 0x8,
        [XmlEnum("Portal")]         Portal                  = 0x10,
        /// <summary>
        /// All is only Ground | Air, 0x3; it leaves out Invisible, Antistealth and Portal.
        /// </summary>
        [XmlEnum("All")]            All                     = Ground | Air
	}
}
