/*
 * Lists of cards for automatically filling a deck, one array per tower or magic slot, read and
 * written through XML serialization.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;

 namespace com.fenbenix.td.level
{
	/// <summary>
	/// Each slot maps to an XML element of the same name, with one "item" child per card.
	/// </summary>
	[Serializable]
	public class AutodeckSL
	{
		[XmlArray("TowerSlot1")]
		[XmlArrayItem("item")]
		public Cards[] TowerSlot1;
		
		[XmlArray("TowerSlot2")]
		[XmlArrayItem("item")]
		public Cards[] TowerSlot2;
		
		[XmlArray("TowerSlot3")]
		[XmlArrayItem("item")]
		public Cards[] TowerSlot3;

        /// <summary>
        /// Cards for tower slots beyond the first three.
        /// </summary>
        [XmlArray("TowerSlotOthers")]
        [XmlArrayItem("item")]
        public Cards[] TowerSlotOthers;

        [XmlArray("MagicSlot1")]
        [XmlArrayItem("item")]
        public Cards[] MagicSlot1;

        [XmlArray("MagicSlot2")]
        [XmlArrayItem("item")]
        public Cards[] MagicSlot2;
	}
}
