/*
 * Categories of achievements and of their prerequisites. Each member is bound by XmlEnum to a
 * string equal to its name, so XmlSerializer reads and writes them as text. AchieveCategories has
 * no member for 7, because SurvivalWaves is 6 and SpendTalents is 8. Its values are not
 * contiguous, so the highest value, 24, is not a count of its members.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.achieve
{
	[Serializable]
	public enum AchieveCategories
	{
		[XmlEnum("GainAchieve")]
		GainAchieve = 0,
		[XmlEnum("BuyCards")]
		BuyCards = 1,
		[XmlEnum("BuyTowers")]
		BuyTowers = 2,
		[XmlEnum("BuyMagic")]
		BuyMagic = 3,
		[XmlEnum("BuyEnchants")]
		BuyEnchants = 4,
		[XmlEnum("WinLevel")]
		WinLevel = 5,
		[XmlEnum("SurvivalWaves")]
		SurvivalWaves = 6,
		/// <summary>
		/// Casting 7 to this enum yields a value with no name, which XmlSerializer cannot write as
		/// text and rejects.
		/// </summary>
		[XmlEnum("SpendTalents")]
		SpendTalents = 8,
		[XmlEnum("GainGold")]
		GainGold = 9,
		[XmlEnum("GainSilver")]
		GainSilver = 10,
		[XmlEnum("GainLevel")]
		GainLevel = 11,
		[XmlEnum("UseMagic")]
		UseMagic = 12,
		[XmlEnum("UseEnchant")]
		UseEnchant = 13,
		[XmlEnum("BuildTower")]
		BuildTower = 14,
		[XmlEnum("UpgradeTower")]
		UpgradeTower = 15,
		[XmlEnum("DealMagicDamage")]
		DealMagicDamage = 16,
		[XmlEnum("SellTower")]
		SellTower = 17,
		[XmlEnum("ForceWave")]
		ForceWave = 18,
		[XmlEnum("KillCreep")]
		KillCreep = 19,
		[XmlEnum("KillTotem")]
		KillTotem = 20,
		[XmlEnum("WinLevelWithoutUpgrades")]
		WinLevelWithoutUpgrades = 21,
		[XmlEnum("WinLevelBuildTower")]
		WinLevelBuildTower = 22,
		[XmlEnum("GainCards")]
		GainCards = 23,
		[XmlEnum("KillWaves")]
		KillWaves = 24,
	}

	[Serializable]
	public enum AchievePrereqCategories
	{
		/// <summary>
		/// These values run without gaps from 0 to 17, unlike AchieveCategories.
		/// </summary>
		[XmlEnum("Level")]
		Level = 0,
		[XmlEnum("ID")]
		ID = 1,
		/// <summary>
		/// Session-prefixed members test values from a single session: autodeck, mode, stars,
		/// health left, prime left and mode expansion.
		/// </summary>
		[XmlEnum("SessionAutodeck")]
		SessionAutodeck = 2,
		[XmlEnum("SessionMode")]
		SessionMode = 3,
		[XmlEnum("SessionStars")]
		SessionStars = 4,
		[XmlEnum("SessionHealthLeft")]
		SessionHealthLeft = 5,
		[XmlEnum("SessionPrimeLeft")]
		SessionPrimeLeft = 6,
		/// <summary>
		/// ActionPerSession and ActionGlobal split counting by scope, one session against all play.
		/// </summary>
		[XmlEnum("ActionPerSession")]
		ActionPerSession = 7,
		[XmlEnum("ActionGlobal")]
		ActionGlobal = 8,
		[XmlEnum("Tier")]
		Tier = 9,
		[XmlEnum("TowersBuildCount")]
		TowersBuildCount = 10,
		[XmlEnum("MagicUsedCount")]
		MagicUsedCount = 11,
		[XmlEnum("EnchantsUsedCount")]
		EnchantsUsedCount = 12,
		[XmlEnum("TowerUsedId")]
		TowerUsedId = 13,
		[XmlEnum("MagicUsedId")]
		MagicUsedId = 14,
		[XmlEnum("EnchantUsedId")]
		EnchantUsedId = 15,
		[XmlEnum("GainedCardRarity")]
		GainedCardRarity = 16,
		[XmlEnum("SessionModeExpansion")]
		SessionModeExpansion = 17,
	}
}
