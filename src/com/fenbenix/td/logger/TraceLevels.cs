/*
 * Log severity levels, ordered from ALL (0) up to ERROR (4).
 */
namespace com.fenbenix.td.logger
{
	public enum TraceLevels
	{
		ALL,
		DEBUG,
		INFO,
		WARNING,
		ERROR
	}
}
