/*
 * Maps hint XML onto nested types. A named root holds one hint group per screen, and each group
 * holds arrows with coordinates and text settings. GetHintWithKey picks one screen's group by its
 * key.
 */
using UnityEngine;
using System;


namespace com.fenbenix.td.hints
{
	[Serializable]
	public class HintsSL
	{
		
		[System.Xml.Serialization.XmlAttributeAttribute("name")]
		public String name;
		
		[System.Xml.Serialization.XmlArrayItem("item", typeof(ScreenHintsSL))]
		[System.Xml.Serialization.XmlArray("data")]
		public ScreenHintsSL[] screenHints;
		
		/// <summary>
		/// Returns the first group whose key matches, so a later duplicate key is never found.
		/// Returns null when nothing matches.
		/// </summary>
		public ScreenHintsSL GetHintWithKey(string key)
		{
			foreach(var hint in screenHints)
			{
				if(hint.key == key)
				{
					return hint;
				}
			}
			
			return null;
		}
		
	}

	[Serializable]
	public class ScreenHintsSL
	{
		
		[System.Xml.Serialization.XmlAttributeAttribute("key")]
		public string key;
		
		/// <summary>
		/// Arrows are read from a screenHints element, one per hint child.
		/// </summary>
		[System.Xml.Serialization.XmlArray("screenHints")]
		[System.Xml.Serialization.XmlArrayItem("hint", typeof(HintArrowSL))]
		public HintArrowSL[] hint;
		
	}

	[Serializable]
	public class HintArrowSL
	{
		
		[System.Xml.Serialization.XmlElement("name")]
		public string hintName;
		
		[System.Xml.Serialization.XmlElement("coords")]
		public HintCoordsSL coords;

		[System.Xml.Serialization.XmlElement("text")]
		public HintTextSL text;
		
	}
	
	[Serializable]
	public class HintCoordsSL
	{
		
		[System.Xml.Serialization.XmlAttributeAttribute("startX")]
		public int startX;

		[System.Xml.Serialization.XmlAttributeAttribute("startY")]
		public int startY;
		
		[System.Xml.Serialization.XmlAttributeAttribute("endX")]
		public int endX;

		[System.Xml.Serialization.XmlAttributeAttribute("endY")]
		public int endY;

		/// <summary>
		/// The field names differ from the XML: steps comes from the value attribute and
		/// vectorSteps from the step attribute.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute("value")]
		public int steps;

		[System.Xml.Serialization.XmlAttributeAttribute("step")]
		public int vectorSteps;

	}

	[Serializable]
	public class HintTextSL
	{
		
		[System.Xml.Serialization.XmlAttributeAttribute("x")]
		public int x;
		
		[System.Xml.Serialization.XmlAttributeAttribute("y")]
		public int y;
		
		[System.Xml.Serialization.XmlAttributeAttribute("max")]
		public int max;

		/// <summary>
		/// The field and its attribute share this exact spelling, and the XML must use it too for
		/// the value to load.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute("aligment")]
		public string aligment;

		[System.Xml.Serialization.XmlAttributeAttribute("bigText")]
		public string bigText;
		
		[System.Xml.Serialization.XmlAttributeAttribute("smallText")]
		public string smallText;

	}
	
}
