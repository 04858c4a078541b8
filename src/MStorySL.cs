/*
 * Defines the XML shape of an encyclopedia story for XmlSerializer: a named root that holds a hero
 * array and a comics array under the element and attribute names given here. Each array has a
 * linear lookup by exact name.
 */
using System.Xml;
using System.Xml.Serialization;
using com.fenbenix.td.prerequisits;

[System.Serializable]
public class EncyclopediaStorySL {
	[XmlAttribute("name")]
	public string name;

	[XmlArray("hero_data")]
	[XmlArrayItem(typeof(Hero), ElementName = "hero")]
	public Hero[] hero;

	[XmlArray("comics_data")]
	[XmlArrayItem(typeof(ComicsData), ElementName = "comics")]
	public ComicsData[] comics;

    /// <summary>
    /// Returns the first comics entry whose name equals the argument, or null if there is none. The
    /// comics array must already be filled, because foreach over a null array throws.
    /// </summary>
    public ComicsData GetComicsDataAtName(string name)
    {
        foreach(ComicsData data in comics)
        {
            if (data.name == name) return data;
        }
        return null;
    }

    public Hero GetHeroAtName(string name)
    {
        foreach(Hero data in hero)
        {
            if (data.name == name) return data;
        }
        return null;
    }
}

[System.Serializable]
public class Hero {
    
	[XmlAttribute("name")]
	public string name;

    [XmlAttribute("keyName")]
    public string keyName;

	[XmlAttribute("img")]
	public string img;

	[XmlAttribute("title")]
	public string title;

    /// <summary>
    /// The initializer gives a hero with no unlock_prerequisite element an empty prerequisite
    /// object rather than null.
    /// </summary>
    [XmlElement(typeof(PrerequisiteSL), ElementName = "unlock_prerequisite")]
    public PrerequisiteSL unlock_prerequisite = new PrerequisiteSL();
}
