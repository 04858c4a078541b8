/*
 * Describes one observed fact to test achievement prerequisites against: a category, text values,
 * and an integer when one was given.
 */
namespace com.fenbenix.td.achieve
{
	public class AchievePrereqCheck
	{
		public AchievePrereqCategories Category
		{
			get;
			private set;
		}

		public int? IntValue
		{
			get;
			private set;
		}

		public string[] Values
		{
			get;
			private set;
		}

		public AchievePrereqCheck(AchievePrereqCategories c, string v)
		{
			this.Category = c;
			this.Values = new string[1]
			{
				v
			};
		}

		public AchievePrereqCheck(AchievePrereqCategories c, int v)
		{
			this.Category = c;
			this.Values = new string[1]
			{
				v.ToString()
			};
			// Only this constructor sets IntValue, so Between prerequisites match only checks
			// built from an int; the text copy serves Equals and Not.
			this.IntValue = v;
		}

		public AchievePrereqCheck(AchievePrereqCategories c, System.Collections.Generic.List<string> values)
		{
			this.Category = c;
			this.Values = values.ToArray();
		}

		public AchievePrereqCheck(AchievePrereqCategories c, string[] values)
		{
			this.Category = c;
			this.Values = values;
		}
	}
}
