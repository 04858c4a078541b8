/*
 * XML-mapped prerequisite rule that accepts or rejects an AchievePrereqCheck first by category,
 * then by text equality, by exclusion, or by an inclusive integer range.
 */
namespace com.fenbenix.td.achieve
{
	[System.Serializable]
	public class AchievePrereqSL
	{
		[System.Xml.Serialization.XmlAttribute("category")]
		public AchievePrereqCategories category;

		[System.Xml.Serialization.XmlAttribute("type")]
		public AchievePrereqTypes type;

		[System.Xml.Serialization.XmlAttribute("min")]
		public int min;

		[System.Xml.Serialization.XmlAttribute("max")]
		public int max;

		[System.Xml.Serialization.XmlAttribute("val")]
		public string val = string.Empty;

		[System.Xml.Serialization.XmlAttribute("val_not")]
		public string valNot = string.Empty;

		public bool Check(AchievePrereqCheck inc)
		{
			if (category != inc.Category)
			{
				return false;
			}
			switch (type)
			{
			case AchievePrereqTypes.Equals:
			{
				string[] values = inc.Values;
				foreach (string value in values)
				{
					// One matching value is enough, and the comparison ignores case.
					if (string.Compare(value, val, System.StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						return true;
					}
				}
				return false;
			}
			case AchievePrereqTypes.Not:
			{
				string[] values = inc.Values;
				foreach (string value2 in values)
				{
					if (string.Compare(value2, valNot, System.StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						return false;
					}
				}
				// Passes when no value equals valNot, including when Values is empty.
				return true;
			}
			case AchievePrereqTypes.Between:
				// Inclusive at both ends: min 3 and max 5 accept 3 and 5 but reject 6, and a check
				// without IntValue always fails.
				return inc.IntValue.HasValue && inc.IntValue.HasValue && min <= inc.IntValue.Value && inc.IntValue.HasValue && max >= inc.IntValue.Value;
			default:
				return false;
			}
		}
	}
}
