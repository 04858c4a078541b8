/*
 * Bit flags naming profile sections, one bit each from Main (bit 0) to VideoRewardsCDs (bit 19),
 * so that any set of sections fits in one value.
 */
using System;

namespace com.fenbenix.td.logic
{
	[Flags]
	public enum ProfileParts
	{
		None			= 0,
		Main			= 1 << 0,
		StoryLevels		= 1 << 1,
		CurrentCollection = 1 << 2,
		BufferCollection = 1 << 3,
		Talents			= 1 << 4,
		PersonalShop	= 1 << 5,
		TowerDeck		= 1 << 6,
		MagicDeck		= 1 << 7,
		Achieves		= 1 << 8,
		TutorialSteps	= 1 << 9,
		GrindStatistics   = 1 << 10,
		GrindLevelSLEasy	= 1 << 11,
		GrindLevelSLMedium	= 1 << 12,
		GrindLevelSLHard	= 1 << 13,
		GrindLevelSLSurvival = 1 << 14,
		Offers = 1 << 15,
		Buffs = 1 << 16,
		ContextShop	= 1 << 17,
		Arena = 1 << 18,
		VideoRewardsCDs = 1 << 19,
		/// <summary>
		/// 0xFFFFF sets bits 0 through 19, which are exactly the twenty single-section flags.
		/// </summary>
		All = 0xFFFFF,

		Grinds = GrindStatistics | GrindLevelSLEasy | GrindLevelSLMedium | GrindLevelSLHard | GrindLevelSLSurvival,

	}
}
