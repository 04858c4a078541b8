using System;
using System.IO;
using Xunit;
using static PlayerProcess;

// The other game modes played from the menu to their reward by the player's start, each on a copy of a save that has won Level01.
public class ModesTests : IClassFixture<MenuSave>
{
	readonly MenuSave won;

	public ModesTests(MenuSave won)
	{
		this.won = won;
	}

	string Play(string script)
	{
		string save = Path.Combine(Path.GetTempPath(), "modes-" + Guid.NewGuid().ToString("N"));
		foreach (string file in Directory.GetFiles(won.folder))
		{
			Directory.CreateDirectory(save);
			File.Copy(file, Path.Combine(save, Path.GetFileName(file)));
		}
		try
		{
			return Run(save, Script(script), 6000);
		}
		finally
		{
			Directory.Delete(save, true);
		}
	}

	[Fact]
	public void RandomLevelFromItsSatelliteWinsItsLootCardAndReward()
	{
		string log = Play("mode-random.txt");
		AssertInOrder(log, "clicked 01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/MapPanel/Map/Level02Place/", "/normalRandom",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel", "[player] scene Level01",
			"Type=SessionGrindOver LevelKey=Level02, Mode=RandomEasy, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
			"panel HUDRoot/GUICamera/HUD/PANEL_Loot", "clicked HUDRoot/GUICamera/HUD/PANEL_Loot/_button",
			"Type=LootTakeCard", "Type=LootTakeCard, Param=", "ReturnActionResult", "Type=LootComplete] com.fenbenix.td.transaction.ReturnActionResult",
			"panel HUDRoot/GUICamera/HUD/PANEL_Reward", "[player] scene MenuScene");
	}

	[Fact]
	public void WinningTheLastStoryLevelOpensHardModeAndTheHeroicLevel01IsWonFromTheModeButton()
	{
		string log = Play("mode-hard.txt");
		AssertInOrder(log, "Type=SessionOver LevelKey=Level02, Mode=Normal, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
			"[player] scene MenuScene", "label mainTitleLabel: Hard mode opened", "clicked 01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/gameMode",
			"Map/Level01Place/Level01", "label title: Green valley", "[player] scene Level01",
			"Type=SessionOver LevelKey=Level01, Mode=Hard, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
			"clicked HUDRoot/GUICamera/HUD/PANEL_EndGame/NextButton", "clicked HUDRoot/GUICamera/HUD/PANEL_Reward/InfoCard/collectButton", "[player] scene MenuScene");
	}

	[Fact]
	public void SurvivalLevelPaysALootGameAtEachStageAndItsRewardAtTheEnd()
	{
		string log = Play("mode-survival.txt");
		AssertInOrder(log, "clicked 01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/MapPanel/Map/Survival01Place/Survival01",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel", "[player] scene Level01",
			"Type=SurvivalStageCompleted LevelKey=Survival01, Mode=Survival, StageIndex=0] com.fenbenix.td.transaction.ReturnActionResult",
			"panel HUDRoot/GUICamera/HUD/PANEL_Loot", "Type=LootTakeCard", "Type=LootComplete", "GameManager: NewStage",
			"Type=SurvivalStageCompleted LevelKey=Survival01, Mode=Survival, StageIndex=1] com.fenbenix.td.transaction.ReturnActionResult",
			"Type=LootTakeCard", "Type=SurvivalSessionOver LevelKey=Survival01, Mode=Survival, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
			"label titleLabel: Victory!", "panel HUDRoot/GUICamera/HUD/PANEL_Reward", "[player] scene MenuScene");
		Assert.DoesNotContain("\nException: ", log);
	}
}
