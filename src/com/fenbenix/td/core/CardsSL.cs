/*
 * XML-loaded card catalogue with shared forge parameters and one entry per card. GetByKey is a
 * linear search, and each entry holds attribute settings, localisation keys, forge settings and a
 * drop unlock prerequisite.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using com.fenbenix.td.prerequisits;
using com.fenbenix.td.resource;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.core
{
  public class CardsSL
  {
    [XmlAttribute("name")] public string name;

    [XmlElement("forgeParams")]
    public ForgeParamsSL forgeParams;

    [XmlArray("data")]
    [XmlArrayItem(typeof (CardSL), ElementName = "item")]
    public CardSL[] items;

    /// <summary>
    /// Returns the first entry whose key matches. It returns null when items was not loaded or no
    /// entry matches.
    /// </summary>
    public CardSL GetByKey(Cards key)
    {
      return items == null ? null : items.FirstOrDefault(c => c.key == key);
    }

    /// <summary>
    /// The category is ignored, and every category gets the same forgeParams.
    /// </summary>
    public ForgeParamsSL GetForgeParams(CardCategories category)
    {
      return forgeParams;
    }
  }

  //нельзя удалять и менять местами существующие карты и менять их индексы
  public class CardSL
  {
    [XmlAttribute("index")] public int index;
    [XmlAttribute("key")] public Cards key;  
    [XmlAttribute("category")] public CardCategories category;
    [XmlAttribute("sprite_key")] public String spriteKey;
    [XmlAttribute("param")] public Single param;
    [XmlAttribute("rarity")] public CardRarity rarity;
    /// <summary>
    /// Fields with initializers keep these defaults when the XML omits the attribute, because
    /// XmlSerializer sets only attributes that are present.
    /// </summary>
    [XmlAttribute("permanent")] public bool lastIsPermanent = false;
    [XmlAttribute("is_collect")] public bool isCollect = true;
    [XmlAttribute("in_encyclopedia")] public bool inEncyclopedia = true;

    string _logName;
    [XmlElement("logName")]
    public string logName
    {
      // A null or empty logName falls back to the enum name of key.
      get{ return !string.IsNullOrEmpty(_logName) ? _logName : key.ToString(); }
      set { _logName = value; }
    }

    [XmlElement("titleLocalKey")]
    public String titleLocalKey;

    [XmlElement("descritionLocalKey")]
    public String descritionLocalKey;

    [XmlElement("forge_settings")]
    public ForgeSL forgeSettings;

    [XmlElement("drop_unlock")]
    public PrerequisiteSL dropUnlock;
  }
}
