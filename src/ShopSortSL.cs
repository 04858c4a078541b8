/*
 * An XML-serialisable table that maps string keys to integer positions under a named sort.
 * GetPositionAtName scans the entries in order and returns the position of the first match.
 */
using System.Xml.Serialization;

[System.Serializable]
public class ShopSortSL {

	[XmlAttribute("name")]
	public string name;

	[XmlArray("data")]
	[XmlArrayItem(typeof(ShopSortPositionSL), ElementName="item")]
	public ShopSortPositionSL[] position;

	public int GetPositionAtName(string name)
	{
		foreach (ShopSortPositionSL pos in position)
		{
			if (pos.key == name)
				return pos.positionNum;
		}
		// An unknown name yields 0, which is the same value a real entry at position 0 returns.
		return 0;
	}

}

[System.Serializable]
public class ShopSortPositionSL {
	
	[XmlAttribute("key")]
	public string key;
	
	[XmlAttribute("position")]
	public int positionNum;
}
