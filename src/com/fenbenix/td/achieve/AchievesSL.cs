/*
 * XML-mapped collection of achievement definitions with lookups by key and by category, both built
 * together from the achieves array on first use of either.
 */
using JsonFx.Json;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace com.fenbenix.td.achieve
{
	[System.Serializable]
	public class AchievesSL
	{
        [System.Xml.Serialization.XmlAttribute("name")]
		public string name;

		[System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        private Dictionary<AchieveCategories, AchieveSL[]> _categoryDict;

        [System.Xml.Serialization.XmlArray("data")]
        [System.Xml.Serialization.XmlArrayItem(typeof(AchieveSL), ElementName = "achieve")]
        public AchieveSL[] achieves;

		[System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public Dictionary<string, AchieveSL> _achieveDict;
        [XmlIgnore]
        [JsonIgnore]
        public Dictionary<AchieveCategories, AchieveSL[]> CategoryDict
		{
			get
			{
                if (_categoryDict == null)
				{
					// Fills both dictionaries, so achieves must be non-null by the time this runs.
					FillDictionaries();
				}
                return _categoryDict;
			}
		}

        [XmlIgnore]
        [JsonIgnore]
        public Dictionary<string, AchieveSL> AchieveDict
		{
			get
			{
                if (_achieveDict == null)
				{
					FillDictionaries();
				}
                return _achieveDict;
			}
		}

		public AchieveSL GetAchieveOrNull(string key)
		{
			AchieveSL result;
            if (AchieveDict.TryGetValue(key, out result))
			{
				return result;
			}
			return null;
		}

		public AchieveSL[] GetAchieves(AchieveCategories cat)
		{
			AchieveSL[] result;
            // Returns null rather than an empty array when a category has no achievements.
            if (CategoryDict.TryGetValue(cat, out result))
			{
				return result;
			}
			return null;
		}

		private void FillDictionaries()
		{
            // ToDictionary throws on duplicate or null keys, so every achievement key must be set
            // and unique.
            _achieveDict = achieves.ToDictionary(a => a.key);
            // GroupBy keeps array order within each category.
            _categoryDict = achieves.GroupBy((AchieveSL a) => a.category).ToDictionary((System.Linq.IGrouping<AchieveCategories, AchieveSL> g) => g.Key, (System.Linq.IGrouping<AchieveCategories, AchieveSL> g) => g.ToArray<AchieveSL>());
		}
	}
}
