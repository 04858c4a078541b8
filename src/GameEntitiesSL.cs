/*
 * Holds a named list of entity records read from XML and finds one by name or by group and tier,
 * scanning from the end so the last matching record wins.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using com.fenbenix.td.core;

public class GameEntitiesSL
{
	[XmlAttribute("name")]
	public string name;
	
	[XmlArray("data")]
	[XmlArrayItem(typeof(GameEntitySL), ElementName="item")]
	public GameEntitySL[] gameEntities;
	
	public GameEntitiesSL() { }
	
	// convenient methods
	public GameEntitySL GetEntityWithName(string name)
	{
		for(int i = gameEntities.Count() - 1; i >= 0; i--)
		{
			if(gameEntities[i].name == name)
			{
				return gameEntities[i];
			}
		}
		return null;
	}
	
	public GameEntitySL GetEntityWithGroupsAndTier(string groups, int tier)
	{
		for(int i = gameEntities.Count() - 1; i >= 0; i--)
		{
			// Both the whole groups string and the tier must match; a match on only one of them is
			// skipped.
			if(gameEntities[i].groups == groups && gameEntities[i].tier == tier)
			{
				return gameEntities[i];
			}
		}
		return null;
	}
}
