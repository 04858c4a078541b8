using System;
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
		// After the Level02 win and a restart both levels are drawn won, and nothing is revealed again.
		string second = Tutorial.Value[1];
		AssertInOrder(second, "[player] scene MenuScene", "Type=PanelEnter, Param=LevelSelectPanel");
		Assert.Equal(2, Map(second).Split("sprite background: icon_sword").Length - 1);
		Assert.DoesNotContain("icon_crystal", Map(second));
	}

	// The tutorial's hint is drawn: step1 on the map once the new Level02 is revealed, step2 in Talents.
	[Fact]
	public void TheTutorialsHintIsDrawnOnTheMapAndInTalents()
	{
		AssertInOrder(Tutorial.Value[0], "Type=FixTutorialStep, Param=step1", "panel TutorialManager/TutorialPrefab", "label TutorialHintLabel: A new level is open: tap it.",
			"sprite TutorialHintIcon: Dialog_icons_info_red", "Type=FixTutorialStep, Param=step2", "panel TutorialManager/TutorialPrefab", "label TutorialHintLabel: Pick a talent.");
	}

	// Step2 highlights the first talent and ends when a talent is picked (here unlocked with gold): the hint goes, and after the
	// Level02 win the reward panel goes back to the menu.
	[Fact]
	public void TheTalentsStepEndsWhenATalentIsPickedAndTheNextWinGoesBackToTheMenu()
	{
		string log = Tutorial.Value[0];
		AssertInOrder(log, "label TutorialHintLabel: Pick a talent.", "[TalentAction: Type=BuyTalent, Param=1, Unlocked=False] com.fenbenix.td.transaction.ReturnActionResult",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/TalentsPanel", "label Buy: Buy", "Type=SessionOver LevelKey=Level02, Mode=Normal, Result=Win]",
			"clicked HUDRoot/GUICamera/HUD/PANEL_Reward/InfoCard/collectButton", "[player] scene MenuScene", "Type=PanelEnter, Param=LevelUpPanel");
		Assert.DoesNotContain("label TutorialHintLabel", log.Substring(log.IndexOf("Type=BuyTalent", StringComparison.Ordinal)));
		Assert.DoesNotContain("for tutorial step!", log);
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
