/*
 * Hint kinds numbered from zero; MAX is 4, one past GUI.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
	public enum HintTypes
	{
        None,
        Camera,
        Map,
        GUI,
        MAX
	}
}
