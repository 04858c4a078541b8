/*
 * Holds RandomSL entries read from a data element in XML, found by key and game mode.
 */
using UnityEngine;
using com.fenbenix.td.core;
using System.Xml.Serialization;


[System.Serializable]
public class RandomsSL
{
	
	[XmlAttribute("name")]
	public string name;
	
	[XmlArray("data")]
	[XmlArrayItem("random", typeof(RandomSL))]
	public RandomSL[]	random;

	/// <summary>
	/// Scans in order and returns the first entry that matches both key and mode, or null if none
	/// does.
	/// </summary>
	public RandomSL GetLevel(string key, GameModes mode)
	{
		for(int i = 0; i < random.Length; i++)
		{
			RandomSL temp = random[i];
			if(temp.key == key && temp.mode == mode)
			{
				return temp;
			}
		}
		return null;
	}
}
