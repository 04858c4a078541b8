/*
 * Holds one comic entry's settings, read by XML serialization from attributes plus a nested unlock
 * element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using JsonFx.Json;
using com.fenbenix.td.prerequisits;

[System.Serializable]
public class ComicsData
{
	[XmlAttribute("name")]
	public string name;
	
	[XmlAttribute("title")]
	public string title;
	
	/// <summary>
	/// Reads the XML attribute "info".
	/// </summary>
	[XmlAttribute("info")]
	public string infoIcon;
	
	[XmlAttribute("infoText")]
	public string infoText;
	
	/// <summary>
	/// Stays a default, non-null instance when the XML lacks this element.
	/// </summary>
	[XmlElement(typeof(PrerequisiteSL), ElementName = "unlock_prerequisite")]
	public PrerequisiteSL unlock_prerequisite = new PrerequisiteSL();
	
	[XmlAttribute("sceneName")]
	public string sceneName;
}
