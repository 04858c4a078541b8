/*
 * Events that can be shared, with None as the zero default.
 */
namespace com.fenbenix.td.social
{
	public enum ShareKeys
	{
		None,
		WinLevel,
		WinBoss,
		WinSurvival,
		GetCard,
		GetCardEvolveFuse,
		GetCardFuse,
		LevelUp,
		EndGame,
		OpenHardMode,
		OpenSurvival,
	}
}
