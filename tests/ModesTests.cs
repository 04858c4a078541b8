using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;
using static PlayerProcess;

// The other game modes played from the menu to their reward by the player's start, each on a copy of a save that has won Level01
// (hard mode on one that has won the story up to Level05).
public class ModesTests : IClassFixture<MenuSave>
{
	readonly MenuSave won;

	public ModesTests(MenuSave won)
	{
		this.won = won;
	}

	string Play(string script, bool events = false, string from = null)
	{
		return Play(File.ReadAllLines(Script(script)), events, from);
	}

	// On a copy of the won save, or of another save.
	string Play(string[] lines, bool events = false, string from = null)
	{
		string save = CopySave(from ?? won.folder, Path.Combine(Path.GetTempPath(), "modes-" + Guid.NewGuid().ToString("N")));
		try
		{
			if (events)
				EventsOn(save);
			return PlayerProcess.Play(lines, save, 6000);
		}
		finally
		{
			Directory.Delete(save, true);
		}
	}

	// Event and arena levels open only while the server runs their event: its ping hands the events to SyncManager, which
	// turns them into buffs (UpdateBuffs). Offline no ping answers, so the test puts the buffs on the save the same way.
	static void EventsOn(string save)
	{
		GameBoot.EditSave(save, profile =>
		{
			Assert.Equal(2, profile.GetLevelStatistic("Level01", GameModes.Normal).Status);
			long end = (long)(DateTime.UtcNow.AddHours(2) - new DateTime(1970, 1, 1)).TotalMilliseconds;
			GameBoot.Ok(ProfileManager.Instance.UpdateBuffs(new[] {
				new ServerEventStatus { name = "paidLevel1", enabled = true, endTime = end, currency = Currency.Silver, price = 300, item = Cards.Paid01_permit },
				new ServerEventStatus { name = "arenaLevel1", enabled = true, endTime = end, currency = Currency.Silver, price = -1, item = Cards.Arena01_permit } }));
		});
	}

	[Fact]
	public void RandomLevelFromItsSatelliteWinsItsLootCardAndReward()
	{
		string log = Play("mode-random.txt");
		AssertInOrder(log, "clicked 01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/MapPanel/Map/Level02Place/", "/normalRandom",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel", "[player] scene Level01",
			"Type=SessionGrindOver LevelKey=Level02, Mode=RandomEasy, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
			"panel HUDRoot/GUICamera/HUD/PANEL_Loot", "clicked HUDRoot/GUICamera/HUD/PANEL_Loot/_button",
			"Type=LootTakeCard", "Type=LootTakeCard, Param=", "ReturnActionResult", "panel HUDRoot/GUICamera/HUD/PANEL_Loot\n", "label titleLabel: ",
			"clicked HUDRoot/GUICamera/HUD/PANEL_Loot/_button", "Type=LootComplete] com.fenbenix.td.transaction.ReturnActionResult",
			"panel HUDRoot/GUICamera/HUD/PANEL_Reward", "[player] scene MenuScene");
	}

	// Left undefended, the random level's creeps walk to its end, and each that reaches it costs lives.
	[Fact]
	public void RandomLevelLeftUndefendedLosesLivesToTheCreepsThatReachItsEnd()
	{
		string[] script = File.ReadAllLines(Script("mode-random.txt"));
		string log = Play(script.Take(Array.IndexOf(script, "click StartButton") + 1).Concat(new[] { "frames 1500", "quit" }).ToArray());
		Func<string, int> lives = state => int.Parse(Regex.Match(log, "GameManager: " + state + @" \(gold \d+, lives (\d+)\)").Groups[1].Value);
		Assert.InRange(lives("GameOver"), 0, lives("Start") - 1);
	}

	// On the save player/scripts/story.txt leaves (Level05 won).
	[Fact]
	public void WinningTheLastStoryLevelOpensHardModeAndTheHeroicLevel01IsWonFromTheModeButton()
	{
		string log = Play("mode-hard.txt", from: StartTests.Story.Value[2]);
		AssertInOrder(log, "Type=SessionOver LevelKey=Level06, Mode=Normal, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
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

	[Fact]
	public void EventLevelIsPaidInSilverThroughItsPermitAndPaysItsStageAndReward()
	{
		string log = Play("mode-event.txt", true);
		AssertInOrder(log, "sprite background: icon_paid", "label timer: 01:5", "clicked 01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/EventButton",
			"label title: Festival", "label priceLabel: 300", "panel MessageBoxManager/TradeDialog(Clone)",
			"Type=PayLevel, Param=Event01Event] com.fenbenix.td.transaction.ReturnActionResult", "Type=TakeCard", "[player] scene Level01",
			"Type=EventStageCompleted LevelKey=Event01, Mode=Event, StageIndex=0] com.fenbenix.td.transaction.ReturnActionResult",
			"Type=EventSessionOver LevelKey=Event01, Mode=Event, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
			"label titleLabel: Victory!", "panel HUDRoot/GUICamera/HUD/PANEL_Reward", "[player] scene MenuScene");
		Assert.Contains("label collectedLabel: 1", log);
		Assert.DoesNotContain("\nException: ", log);
	}

	[Fact]
	public void ArenaDeckIsDraftedFromTheStacksOneBoughtForTheFirstPriceThenTheArenaLevelIsWonWithIt()
	{
		// A closed stack costs arena_cards.xml's first price (100) until one is left locked, then its second (2). Every card after
		// the bought one is taken from stack 2, which keeps an old card when a deal has fewer cards of its category than stacks.
		string log = Play("mode-arena.txt", true);
		AssertInOrder(log, "Map/Arena01Place/Arena01", "label title: Arena", "Type=PayLevel, Param=Arena01Arena] com.fenbenix.td.transaction.ReturnActionResult",
			"Type=DropArenaCard, Param=0", "label Message: Open the arena for 100 silver?", "Type=OpenArenaStack, Param=3", "label price: 2",
			"Type=TakeArenaCard", "Type=TakeArenaCard", "Type=TakeArenaCard", "Type=TakeArenaCard", "Type=TakeArenaCard", "Type=TakeArenaCard",
			"clicked Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel/LevelInfo/play", "[player] scene Level01",
			"Type=EventStageCompleted LevelKey=Arena01, Mode=Arena, StageIndex=0]",
			"Type=EventSessionOver LevelKey=Arena01, Mode=Arena, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
			"panel HUDRoot/GUICamera/HUD/PANEL_Reward", "[player] scene MenuScene");
		Assert.DoesNotContain("\nException: ", log);
	}

	[Fact]
	public void ABoughtBoosterOpensTheLootGameACardIsOpenedOneMoreBoosterIsBoughtAndTheRestIsTakenAtOnce()
	{
		string log = Play("mode-loot.txt");
		AssertInOrder(log, "label titleLabel: Booster", "Type=BuyCard, Param=Booster_1] com.fenbenix.td.transaction.ReturnActionResult",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/LootMiniGame", "label label: Take all", "Type=LootOpenCard",
			"clicked Root/GUICamera/MenuInitPanel/SecondaryMenu/LootMiniGame/_byMoreButton", "panel MessageBoxManager/TradeDialog(Clone)",
			"Type=LootTakeAll", "Type=BuyCard, Param=Booster_1", "panel Root/GUICamera/MenuInitPanel/SecondaryMenu/PANEL_Reward", "Type=TakeCard",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/LootMiniGame", "Type=LootTakeAll] com.fenbenix.td.transaction.ReturnActionResult");
		Assert.DoesNotContain("\nException: ", log);
	}
}
