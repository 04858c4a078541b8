/*
 * Data types for random picks. RollEntity groups a creep, an ability and an included creep.
 * RandomEntitySL is read from XML attributes, including a chance.
 */
using System.Xml.Serialization;
using com.fenbenix.td.affecting.abilities;

public class RollEntity
{
	public GameEntitySL creep;
	public AbilitySL ability;
	public GameEntitySL included_creep;

	public RollEntity(GameEntitySL creep, AbilitySL ability, GameEntitySL included_creep)
	{
		this.creep = creep;
		this.ability = ability;
		this.included_creep = included_creep;
	}
}

[System.Serializable]
public class RandomEntitySL
{
	[XmlAttribute("type")]
	public string type;

	[XmlAttribute("name")]
	public string name;

	[XmlAttribute("subType")]
	public string subType;

	[XmlAttribute("chance")]
	public float chance;
}
