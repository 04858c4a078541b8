/*
 * XML-mapped achievement definition that holds display data, rewards and prerequisites, and
 * decides whether a set of checks qualifies for it. Prerequisites are read from the prereqs array,
 * but they are edited and evaluated through a list copy built on first use.
 */
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using System.Xml.Serialization;

namespace com.fenbenix.td.achieve
{
	[System.Serializable]
	public class AchieveSL
	{
		[System.Xml.Serialization.XmlAttribute("key")]
		public string key = string.Empty;

		[System.Xml.Serialization.XmlAttribute("androidKey")]
		public string androidKey = string.Empty;

		[System.Xml.Serialization.XmlAttribute("locId")]
		public string locId;

		[System.Xml.Serialization.XmlAttribute("category")]
		public AchieveCategories category;

		[System.Xml.Serialization.XmlAttribute("targetCount")]
		public int targetCount;

		[System.Xml.Serialization.XmlAttribute("weight")]
		public int weight;

		[System.Xml.Serialization.XmlAttribute("title")]
		public string title = string.Empty;

		[System.Xml.Serialization.XmlAttribute("icon")]
		public string icon = string.Empty;

		[System.Xml.Serialization.XmlAttribute("bg")]
		public int bg = 1;

		[System.Xml.Serialization.XmlAttribute("description")]
		public string description = string.Empty;

		[System.Xml.Serialization.XmlAttribute("rewardXP")]
        public int rewardXP;

		[System.Xml.Serialization.XmlAttribute("rewardGold")]
        public int rewardGold;

		[System.Xml.Serialization.XmlAttribute("rewardSilver")]
        public int rewardSilver;

		[System.Xml.Serialization.XmlArray("prereqs")]
		[System.Xml.Serialization.XmlArrayItem(typeof(AchievePrereqSL), ElementName = "prereq")]
        public AchievePrereqSL[] prereqs;

		[System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        private List<AchievePrereqSL> _prereqList;

		[XmlIgnore]
        [JsonIgnore]
        public List<AchievePrereqSL> PrereqList
		{
			get
			{
                // Copied once on first access, so later list changes do not reach prereqs; a null
                // prereqs gives null.
                if (_prereqList == null && prereqs != null)
				{
                    _prereqList = prereqs.ToList();
				}
                return _prereqList;
			}
		}

		public void AddPrereq()
		{
            // Requires prereqs to be non-null; the new entry exists only in PrereqList.
            PrereqList.Add(new AchievePrereqSL());
		}

		public bool Qualify(AchieveCategories checkCategory, AchievePrereqCheck[] checkPrereqs)
		{
			if (category != checkCategory)
			{
				return false;
			}
            // Every prerequisite needs at least one check that passes it, and an empty list
            // qualifies. For example, a Between 1..3 prerequisite passes with a check carrying the
            // int 2.
            for (int i = 0; i < PrereqList.Count; i++)
			{
				bool matched = false;
				for (int j = 0; j < checkPrereqs.Length; j++)
				{
                    if (PrereqList[i].Check(checkPrereqs[j]))
					{
						matched = true;
						break;
					}
                    // A failed Not rule against a check of its own category means the excluded
                    // value was present, so qualification fails at once.
                    if (PrereqList[i].type == AchievePrereqTypes.Not && PrereqList[i].category == checkPrereqs[j].Category)
					{
						return false;
					}
				}
				if (!matched)
				{
					return false;
				}
			}
			return true;
		}

		public AchievePrereqSL GetPrereq(AchievePrereqCategories prereqCategory)
		{
            // Searches the array, not PrereqList, and returns the first prerequisite of that
            // category, or null.
            foreach (AchievePrereqSL prereq in prereqs)
			{
				if (prereq.category == prereqCategory)
				{
					return prereq;
				}
			}
			return null;
		}
	}
}
