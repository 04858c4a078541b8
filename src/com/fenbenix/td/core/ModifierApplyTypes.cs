/*
 * How a modifier value combines with its target: by adding, multiplying or replacing, with
 * matching XML names.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
	public enum ModifierApplyTypes
	{
        [XmlEnum("Additive")]       Additive,
        [XmlEnum("Multiplicative")] Multiplicative,
        [XmlEnum("Replacive")]      Replacive
	}
}
