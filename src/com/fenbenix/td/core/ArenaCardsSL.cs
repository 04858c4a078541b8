/*
 * XML-loaded arena card settings: two prices for opening a closed stack and a list of card
 * entries. Each entry carries evolve and fuse ranges, two stack chances and a drop cap. It
 * resolves its card resource from its key when first asked.
 */
using System.Xml.Serialization;
using com.fenbenix.td.resource;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.core
{
  public class ArenaCardsSL
  {
    [XmlElement("firstOpenPrice")]
    public ClosedStackSettingSL firstOpenPrice;

    [XmlElement("secondOpenPrice")]
    public ClosedStackSettingSL secondOpenPrice;

    [XmlArray("data")]
    [XmlArrayItem(typeof (ArenaCardSL), ElementName = "item")]
    public ArenaCardSL[] items;
  }

  public class ClosedStackSettingSL
  {
    /// <summary>
    /// The price is kept in a SecureInt32. The setter wraps each value, the getter unwraps it, and
    /// an unset price reads through SecureInt32.Zero.
    /// </summary>
    SecureInt32 _price = SecureInt32.Zero;
    [XmlAttribute("currency")] public Currency currency;
    [XmlAttribute("price")] public int price { get { return _price.Value; } set { _price = new SecureInt32(value); } }
  }

  public class ArenaCardSL
  {
    [XmlAttribute("key")] public Cards key = Cards.None;

    [XmlAttribute("minEvolve")] public int minEvolve;
    [XmlAttribute("maxEvolve")] public int maxEvolve;

    [XmlAttribute("minFuse")] public int minFuse;
    [XmlAttribute("maxFuse")] public int maxFuse;

    [XmlAttribute("openStackChance")] public int openStackChance;
    [XmlAttribute("closedStackChance")] public int closedStackChance;

    [XmlAttribute("maxDropCount")] public int maxDropCount;

    CardResource _cardResource;
    [XmlIgnore] public CardResource CardResource
    {
      get
      {
        // The resource is cached only after a lookup succeeds. If the key is None or missing from
        // CardResources, null is returned and the lookup runs again on the next read.
        if(_cardResource == null && key != Cards.None)
          ResourceManager.Instance.CardResources.TryGetValue(key, out _cardResource);
        return _cardResource;
      }
    }
  }
}
