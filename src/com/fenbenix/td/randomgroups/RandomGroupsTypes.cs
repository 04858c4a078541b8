/*
 * Kinds of random-group entries, written in XML as "card" or "rg".
 */
using System;

using System.Xml.Serialization;

namespace com.fenbenix.td.randomgroups
{
	[Serializable]
	public enum RandomGroupsTypes
	{
		[XmlEnum("card")]
		card,

		[XmlEnum("rg")]
		rg       
	}
}
