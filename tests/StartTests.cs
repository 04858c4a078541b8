using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static PlayerProcess;

// Runs the start the way a player does: the built player, a save folder of its own, scripted input or none.
public class StartTests
{
	static void AssertInOrder(string log, params string[] steps)
	{
		PlayerProcess.AssertInOrder(log, steps);
		Assert.DoesNotContain("\nException: ", log);
	}

	// player/scripts/map-tutorial.txt on a new save (Level01 won, the map, Talents, Level02 won, back to the menu), then a second
	// start on that save.
	static readonly Lazy<string[]> Tutorial = new Lazy<string[]>(() =>
	{
		string save = Path.Combine(Path.GetTempPath(), "tutorial-" + Guid.NewGuid().ToString("N"));
		try
		{
			return new[] { Run(save, Script("map-tutorial.txt"), 8000), Play(new[] { "frames 250", "screen", "quit" }, save, 400) };
		}
		finally
		{
			if (Directory.Exists(save))
				Directory.Delete(save, true);
		}
	});

	// player/scripts/story.txt on a new save (Level01 to Level05 won from the map's points, with the jobs they open), then
	// player/scripts/daily.txt on a copy of that save beside the server stand-in started on its own (on the preferences' address,
	// as README's Commands start it). The logs of both come back, then the save, kept for the scripts that go on from it.
	internal static readonly Lazy<string[]> Story = new Lazy<string[]>(() =>
	{
		string save = Path.Combine(Path.GetTempPath(), "story-" + Guid.NewGuid().ToString("N"));
		AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(save, true);
		string story = Run(save, Script("story.txt"), 16000);
		string copy = CopySave(save, save + "-daily");
		using (Process server = StandIn("", out string listening))
		{
			try
			{
				Assert.StartsWith("[server] listening on ", listening);
				return new[] { story, Run(copy, Script("daily.txt"), 1000), save };
			}
			finally
			{
				server.Kill();
				Directory.Delete(copy, true);
			}
		}
	});

	// The silver the top bar shows first after a step of the log.
	static int Silver(string log, string step)
	{
		const string key = "label silverLabel: ";
		int at = log.IndexOf(key, log.IndexOf(step, StringComparison.Ordinal), StringComparison.Ordinal) + key.Length;
		return int.Parse(log.Substring(at, log.IndexOf('\n', at) - at));
	}

	// The map's part of a log: from the first map screen (in the menu after the win) to the next click.
	static string Map(string log, int from = 0)
	{
		int at = log.IndexOf("panel 01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/MapPanel", from, StringComparison.Ordinal);
		return log.Substring(at, log.IndexOf("[player] ", at, StringComparison.Ordinal) - at);
	}

	// The map's arrival runs to its end: the won Level01 is drawn won, the statuses are saved (PanelEnter) and kept over a
	// restart, and the achievement the win earned pops up.
	[Fact]
	public void TheMapsArrivalDrawsTheWonLevelSavesTheStatusesAndShowsTheEarnedAchievement()
	{
		string first = Tutorial.Value[0];
		int menu = first.IndexOf("[player] scene MenuScene", StringComparison.Ordinal);
		AssertInOrder(first.Substring(menu), "clicked Root/GUICamera/MenuInitPanel/SecondaryMenu/ContextOfferPanel/CloseButton",
			"Type=PanelEnter, Param=LevelSelectPanel] com.fenbenix.td.transaction.ReturnActionResult", "panel AchieveHintsManager", "label title: First blood");
		Assert.Contains("sprite background: icon_sword", Map(first, menu));
		Assert.Contains("sprite background: icon_crystal", Map(first, menu));
		// After the Level02 win and a restart both levels are drawn won, and only the Level03 it opened is drawn open.
		string second = Tutorial.Value[1];
		AssertInOrder(second, "[player] scene MenuScene", "Type=PanelEnter, Param=LevelSelectPanel");
		Assert.Equal(2, Map(second).Split("sprite background: icon_sword").Length - 1);
		Assert.Equal(1, Map(second).Split("sprite background: icon_crystal").Length - 1);
	}

	// The tutorial's hint is drawn: step1 on the map once the new Level02 is revealed, step2 in Talents.
	[Fact]
	public void TheTutorialsHintIsDrawnOnTheMapAndInTalents()
	{
		AssertInOrder(Tutorial.Value[0], "Type=FixTutorialStep, Param=step1", "panel TutorialManager/TutorialPrefab", "label TutorialHintLabel: A new level is open: tap it.",
			"sprite TutorialHintIcon: Dialog_icons_info_red", "Type=FixTutorialStep, Param=step2", "panel TutorialManager/TutorialPrefab", "label TutorialHintLabel: Pick a talent.");
	}

	// Step2 highlights the first talent and ends when a talent is picked (here unlocked with gold): the hint goes; bought with
	// silver, the talent starts Level02 with 10% more gold, and after the Level02 win the reward panel goes back to the menu.
	[Fact]
	public void TheTalentsStepEndsWhenATalentIsPickedAndTheNextWinGoesBackToTheMenu()
	{
		string log = Tutorial.Value[0];
		AssertInOrder(log, "label TutorialHintLabel: Pick a talent.", "[TalentAction: Type=BuyTalent, Param=1, Unlocked=False] com.fenbenix.td.transaction.ReturnActionResult",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/TalentsPanel", "label Buy: Buy", "Type=BuyTalent, Param=1, Unlocked=True] com.fenbenix.td.transaction.ReturnActionResult", "label PrimesLabel: 110", "Type=SessionOver LevelKey=Level02, Mode=Normal, Result=Win]",
			"clicked HUDRoot/GUICamera/HUD/PANEL_Reward/InfoCard/collectButton", "[player] scene MenuScene", "Type=PanelEnter, Param=LevelUpPanel");
		Assert.DoesNotContain("label TutorialHintLabel", log.Substring(log.IndexOf("Type=BuyTalent", StringComparison.Ordinal)));
		Assert.DoesNotContain("for tutorial step!", log);
	}

	// Each win opens the next story level on the map, and the story goes on from its point to Level05. Until Level02 is won the
	// forge's rarity upgrade names the level that opens it.
	[Fact]
	public void TheStoryIsPlayedFromEachNewPointOnTheMapToLevel05AndTheRarityUpgradeNamesTheLevelThatOpensIt()
	{
		string log = Story.Value[0];
		AssertInOrder(log, "label lockLabel: Win Old bridge to open the rarity upgrade.", "Type=SessionOver LevelKey=Level02, Mode=Normal, Result=Win]");
		for (int level = 3; level <= 5; level++)
			AssertInOrder(log, "Type=SessionOver LevelKey=Level0" + (level - 1) + ", Mode=Normal, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
				"clicked 01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/MapPanel/Map/Level0" + level + "Place/Level0" + level, "[player] scene Level01",
				"Type=SessionOver LevelKey=Level0" + level + ", Mode=Normal, Result=Win] com.fenbenix.td.transaction.SessionActionResult");
	}

	// Once Level04 is won the forge is open: in Level05 a tapped tower (the cannon, evolved in the forge) is upgraded in battle,
	// its sale price then counts the upgrade's, and tapped again its menu shows the upgrade's stats raised 30% by the evolution.
	// Once Level05 is won the shop is open: a spare arrow tower is sold from its card info. The six rarity stones Level03 gave
	// raise the cannon's rarity for 500 silver, and the first-buy offer the new profile was given stands in the shop.
	[Fact]
	public void TheForgeOpensTheTowerUpgradeInBattleAndTheShopTheSaleFromTheCardInfoTheStonesUpgradeTheRarityAndTheFirstBuyOfferIsInTheShop()
	{
		string log = Story.Value[0];
		AssertInOrder(log, "Type=SessionOver LevelKey=Level04, Mode=Normal, Result=Win]", "MapManager: built AOE_tower on Tile(0)_12",
			"panel HUDRoot/GUICamera/HUD/TowerUpgradePanel", "label UpgradeLabel: 25", "clicked HUDRoot/GUICamera/HUD/TowerUpgradePanel/UpgradeButton",
			"label SellLabel: 52", "label UpgradeLabel: 50", "touched _Map/Tile(0)_12", "panel HUDRoot/GUICamera/HUD/TowerUpgradePanel/InfoPanel",
			"label Label: 195", "label Label: 1.04", "label Label: 182", "Type=SessionOver LevelKey=Level05, Mode=Normal, Result=Win]");

		const string Secondary = "Root/GUICamera/MenuInitPanel/SecondaryMenu/";
		string menu = log.Substring(log.IndexOf("Type=SessionOver LevelKey=Level05", StringComparison.Ordinal));
		int at = menu.IndexOf("panel " + Secondary + "ShopPanel/Tabs/Special/special\n", StringComparison.Ordinal);
		Assert.Contains("label titleLabel: Starter pack", menu.Substring(at, menu.IndexOf("\npanel ", at, StringComparison.Ordinal) - at));
		AssertInOrder(menu.Substring(at), "clicked " + Secondary + "ShopPanel/Tabs/Special/special/Grid/special_0", "label Caption: Connection error",
			"label Message: Appstore no purchase available");
		AssertInOrder(menu, "label titleLabel: Arrow tower", "label label: Sell", "clicked Root/GUICamera/InfoCardMain/shopButton", "label Caption: Sell", "label Label: 70",
			"Type=SellCard", "label silverLabel: " + (Silver(menu, "clicked Root/GUICamera/InfoCardMain/shopButton") + 70));
		AssertInOrder(menu, "panel " + Secondary + "ForgePanel/Tabs/RarityUpgrade", "label titleLabel: Rarity stone", "label titleLabel: Cannon", "Rarity: [b33c15]Unique",
			"label moneyLabel: 500", "SourceIdsCount=6]", "label titleLabel: Great cannon",
			"label silverLabel: " + (Silver(menu, "clicked " + Secondary + "ForgePanel/CardSelector/okButton") - 500));
		// The save keeps them: the next start (daily.txt) syncs the profile with the Great cannon, no stone and the silver left.
		string sync = Story.Value[1].Substring(Story.Value[1].IndexOf("[ParamAction: Type=Sync, Param=", StringComparison.Ordinal));
		sync = sync.Substring(0, sync.IndexOf('\n'));
		Assert.Contains("{\"name\":\"Silver\",\"data\":\"" + Silver(menu, "label titleLabel: Great cannon") + "\"}", sync);
		Assert.Contains("{\"name\":\"Key\",\"data\":\"AOE_tower2\"}", sync);
		Assert.DoesNotContain("{\"name\":\"Key\",\"data\":\"Rarity_to_Unique\"}", sync);
	}

	// After the Level05 win the map's entry chain opens the daily bonus on the daily loot the server stand-in gives at the day's
	// first sync: today's card is taken and its silver counted.
	[Fact]
	public void AfterTheLevel05WinTheDailyBonusOpensOnTheDailyLootOfTheServersFirstSyncOfTheDay()
	{
		string log = Story.Value[1];
		AssertInOrder(log, "Type=Sync, Param=", "\"name\":\"Daily\"", "\"data\":\"Silver1\"", "[player] scene MenuScene", "Type=DailyTakeCard", "Type=DailyComplete",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/DailyBonusGame", "label _titleLabel: Daily bonus", "clicked Root/GUICamera/InfoCardMain/collectButton",
			"label silverLabel: " + (Silver(log, "label _titleLabel: Daily bonus") + 100), "clicked Root/GUICamera/MenuInitPanel/SecondaryMenu/DailyBonusGame/_button");
		Assert.DoesNotContain("panel Root/GUICamera/MenuInitPanel/SecondaryMenu/DailyBonusGame", log.Substring(log.LastIndexOf("DailyBonusGame/_button", StringComparison.Ordinal)));
	}

	[Fact]
	public void NewPlayerGoesToLevel01AndAfterTheWinTheNextRunGoesToTheMenu()
	{
		string save = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
		try
		{
			string first = Run(save, Script("level01-win.txt"), 3000);
			AssertInOrder(first, "[player] scene StartScene", "Bundle preloader: going to LaunchScene", "[player] scene LaunchScene",
				"Device id = ", "ResourceManager_LoadCompleted", "SetupEmptyProfile", "{\"name\":\"Profile\"", "LoadProfile_Done",
				"LoadLibrary_Done", "[player] scene LibraryScene_english", "LoadInitScene_Done", "[player] scene InitScene",
				"[player] scene ClearScene", "[player] scene HUDScene", "[player] scene Level01", "GameManager: Win",
				"Type=SessionOver LevelKey=Level01, Mode=Normal, Result=Win] com.fenbenix.td.transaction.SessionActionResult");
			Assert.True(File.Exists(Path.Combine(save, "PlayerPrefs.txt")));

			// The won Level01 (SessionOverActionProcessor) ends FirstPlay, so the saved player goes to the menu.
			string second = Run(save);
			AssertInOrder(second, "[player] scene LaunchScene", "LoadProfile_Done", "LoadInitScene_Done", "[player] scene ClearScene", "[player] scene MenuScene");
			Assert.DoesNotContain("{\"name\":\"Profile\"", second);
			Assert.DoesNotContain("[player] scene Level01", second);
		}
		finally
		{
			if (Directory.Exists(save))
				Directory.Delete(save, true);
		}
	}
}
