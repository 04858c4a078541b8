/*
 * Talent categories, with None as the zero default value.
 */
namespace com.fenbenix.td.talents
{
	public enum TalentType
	{
		None,
		Tech,
		Magic,
		Prime,
	}
}
