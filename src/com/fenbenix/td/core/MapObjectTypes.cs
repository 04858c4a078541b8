/*
 * Kinds of object placed on a map, with XML names equal to member names.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
    public enum MapObjectTypes
    {
        [XmlEnum("Rune")]       Rune,
        [XmlEnum("Totem")]      Totem,
        [XmlEnum("BuiltTower")] BuiltTower
    }
}
