/*
 * Lists the comparison kinds an achievement prerequisite can use, each named in XML by its own
 * text.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.achieve
{
    [Serializable]
    public enum AchievePrereqTypes
    {
        [XmlEnum("Equals")]   Equals,   //Equal
        [XmlEnum("Not")]      Not,      //Not equal
        [XmlEnum("Between")]  Between
    }
}
