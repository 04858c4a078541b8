/*
 * Drives the player process through its menu screens from a save that has already won Level01, and
 * reads what happened from the player's text log. MenuSave plays the win once for the class. Each
 * test copies that folder, can first change the profile in process through GameBoot.EditSave, and
 * runs a script that clears the entry chain before doing its own clicks. The player then starts a
 * second time on the same copy to show what was saved. Assertions match panel, label, sprite and
 * click lines in order, and Start, Last and Deck pull numbers and deck rows from the log.
 */
using System;
using System.IO;
using Xunit;
using static PlayerProcess;

// A save that has won Level01 with player/scripts/level01-win.txt, made once; each test copies it and drives the menu
// screens from the player's start with clicks, then starts the player again to see the result kept.
public class MenuSave : IDisposable
{
	/// <summary>
	/// The Guid makes the folder unique to each fixture instance, so no two fixtures write the same
	/// save.
	/// </summary>
	public readonly string folder = Path.Combine(Path.GetTempPath(), "menu-won-" + Guid.NewGuid().ToString("N"));

	public MenuSave()
	{
		// The log must hold Level01's SessionOver with a Win; if this constructor fails, xUnit
		// fails every test of the class.
		string log = PlayerProcess.Run(folder, PlayerProcess.Script("level01-win.txt"), 3000);
		Assert.Contains("Type=SessionOver LevelKey=Level01, Mode=Normal, Result=Win] com.fenbenix.td.transaction.SessionActionResult", log);
	}

	/// <summary>
	/// Removes the shared won save after the class has run; Menu removes each test's own copy.
	/// </summary>
	public void Dispose()
	{
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
	}
}

/// <summary>
/// xUnit builds one MenuSave for the class and hands it to each test's constructor, so the win is
/// played only once.
/// </summary>
public class MenuTests : IClassFixture<MenuSave>
{
	/// <summary>
	/// Path prefixes joined to object names both in the scripted clicks and in the log lines
	/// expected back.
	/// </summary>
	const string Secondary = "Root/GUICamera/MenuInitPanel/SecondaryMenu/";
	const string LevelSelect = "01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/";
	readonly MenuSave won;

	public MenuTests(MenuSave won)
	{
		this.won = won;
	}

	// The silver and gold the won save has once the win's reward cards are collected (it varies with the lives kept).
	static int Start(string log, string label)
	{
		string key = "label " + label + ": ";
		// The search starts at the first click on the context offer's close button, the end of
		// Menu's fixed opening, so the values read are those after the entry chain. The number
		// ends at a newline or at '/', because the limit label reads count/limit: "label
		// limitLabel: 12/50" gives 12.
		int at = log.IndexOf(key, log.IndexOf("ContextOfferPanel/CloseButton", StringComparison.Ordinal), StringComparison.Ordinal) + key.Length;
		return int.Parse(log.Substring(at, log.IndexOfAny(new[] { '\n', '/' }, at) - at).Trim());
	}

	static int Last(string log, string label)
	{
		string key = "label " + label + ": ";
		// Reads the same way as Start, but from the label's last occurrence, giving the value
		// after every click.
		int at = log.LastIndexOf(key, StringComparison.Ordinal) + key.Length;
		return int.Parse(log.Substring(at, log.IndexOfAny(new[] { '\n', '/' }, at) - at).Trim());
	}

	// The deck slots' card sprites as the last collection screen of the log shows them.
	static string Deck(string log)
	{
		// The trailing newline makes the match the panel's own dump line, not a child path such as
		// CollectionPanel/Tabs.
		int at = log.LastIndexOf("panel Root/GUICamera/MenuInitPanel/SecondaryMenu/CollectionPanel\n", StringComparison.Ordinal);
		string deck = "";
		// [1..] skips the panel line itself. Sprite lines indented by two spaces are collected
		// until the next panel line, giving a row such as "sprite mainSprite: aoe_tower;sprite
		// mainSprite: shoot_tower;".
		foreach (string line in log.Substring(at).Split('\n')[1..])
		{
			if (line.StartsWith("panel"))
				break;
			if (line.StartsWith("  sprite mainSprite: "))
				deck += line.Trim() + ";";
		}
		return deck;
	}

	static void AssertInOrder(string log, params string[] steps)
	{
		PlayerProcess.AssertInOrder(log, steps);
		// Besides the order, any log line starting with "Exception: " fails the test; the level
		// test renames the lines it tolerates before calling this.
		Assert.DoesNotContain("\nException: ", log);
	}

	// Runs the clicks after the menu has come up and its entry chain is through (survival opened, the win's reward cards, the
	// offer), then a second start; the logs of both come back, then the preferences saved after the second.
	string[] Menu(params string[] clicks)
	{
		// No profile edit and no extra clicks for the second start.
		return Menu(clicks, new string[0]);
	}

	// A profile the game's rules reach only after long progress: the won save is loaded in process, changed and saved
	// back before the player starts on it.
	string[] Menu(Action<com.fenbenix.td.model.Profile> change, string[] clicks, string[] after)
	{
		return Menu(clicks, after, change);
	}

	string[] Menu(string[] clicks, string[] after, Action<com.fenbenix.td.model.Profile> change = null)
	{
		// Each test gets a fresh copy, deleted in finally, so no test sees another's clicks and
		// the won save stays as the win left it.
		string save = Path.Combine(Path.GetTempPath(), "menu-" + Guid.NewGuid().ToString("N"));
		try
		{
			CopySave(won.folder, save);
			if (change != null)
				GameBoot.EditSave(save, change);
			// The fixed opening waits 200 frames, closes the level-up pop-up, collects the win's
			// three reward cards, and answers the following dialog with ButtonCenter. It then
			// closes the context offer, waits for the map, opens and closes Level02's info, and
			// dumps the screen. Start relies on the offer's close click being here.
			string[] head = { "frames 200", "screen", "click " + Secondary + "LevelUpPanel/continueButton", "frames 20", "click " + Secondary + "PANEL_Reward/InfoCard/collectButton", "frames 30",
				"click " + Secondary + "PANEL_Reward/InfoCard/collectButton", "frames 30", "click " + Secondary + "PANEL_Reward/InfoCard/collectButton", "frames 30", "click ButtonCenter", "click " + Secondary + "ContextOfferPanel/CloseButton", "frames 250",
				"click Level02", "frames 30", "click " + Secondary + "LevelInfoPanel/CloseButton", "frames 20", "screen" };
			// The test's clicks follow the opening, then a last screen dump and quit, so the array
			// is two lines longer than head and clicks together.
			string[] lines = new string[head.Length + clicks.Length + 2];
			head.CopyTo(lines, 0);
			clicks.CopyTo(lines, head.Length);
			lines[lines.Length - 2] = "screen";
			lines[lines.Length - 1] = "quit";
			// The first start gets the long limit of 3000, and the second, which only loads the
			// menu and runs the after clicks, gets 400.
			string first = Play(lines, save, 3000);
			string[] again = new string[after.Length + 3];
			again[0] = "frames 200";
			after.CopyTo(again, 1);
			again[again.Length - 2] = "screen";
			again[again.Length - 1] = "quit";
			string second = Play(again, save, 400);
			// PlayerPrefs.txt is read here, before finally removes the folder.
			return new[] { first, second, File.ReadAllText(Path.Combine(save, "PlayerPrefs.txt")) };
		}
		finally
		{
			if (Directory.Exists(save))
				Directory.Delete(save, true);
		}
	}

	[Fact]
	public void TheWonSaveOpensTheMenuWithTheTopBarTheEntryPopUpTheSettingsTheCreditsAndTheAchievements()
	{
		string[] log = Menu("click " + LevelSelect + "MenuButton", "frames 20", "click OptionsButton", "frames 10", "screen",
			"click MusicIco", "frames 5", "click ContinueButton", "frames 5", "click OptionsButton", "frames 10", "click CreditsButton", "frames 30",
			"screen", "click 01_MainMenu_animation/Credits/CreditsController/CreditsPanel/BackButton", "frames 20", "click AchievesButton", "frames 20");
		AssertInOrder(log[0], "[player] scene MenuScene", "panel Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelUpPanel",
			"label mainTitleLabel: Survival mode opened", "panel Root/GUICamera/TopPanel", "label xpLabel: Level: 1", "label silverLabel: ",
			"label goldLabel: ", "label limitLabel: ", "Type=PanelEnter, Param=SurvivalOpenedPanel", "panel 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel",
			"panel MessageBoxManager/Settings(Clone)", "clicked MessageBoxManager/Settings(Clone)/ContinueButton",
			"panel 01_MainMenu_animation/Credits/CreditsController/CreditsPanel", "label Title: Development", "label CreditName(Clone): The team",
			"panel 01_MainMenu_animation/Credits/CreditsController/AchievesPanel", "label title: First blood", "label title: Builder", "label _loadText: 1/3");
		// On the second start no LevelUpPanel may appear after the menu scene loads, since the
		// first start closed the survival pop-up for good.
		Assert.DoesNotContain("LevelUpPanel", log[1].Substring(log[1].IndexOf("[player] scene MenuScene", StringComparison.Ordinal)));
	}

	// The options dialog by touch, then with a pad: a press on the music slider's thumb and one on the sound slider's bar set
	// them from the points pressed, the language flags stay hidden; the pad moves up from Continue to the voice slider and
	// turns it down, B closes the dialog and Y opens the credits. The volumes are kept after the restart.
	[Fact]
	public void TheOptionsSlidersMoveByTouchAndPadAndKeepTheirVolumesAndThePadsBAndYWork()
	{
		// The sliders stand 480 units before the camera, 1.3 pixels a unit: 760,490 is on the music thumb (at the bar's right
		// end) 8 units left of its centre, 575,425 a quarter along the sound bar. The map's reveal holds the UI camera first.
		string[] log = Menu("frames 100", "click " + LevelSelect + "MenuButton", "frames 20", "click OptionsButton", "frames 10",
			"tap 760 490", "tap 575 425", "click flag1", "click ContinueButton", "frames 5", "joystick Gamepad", "click OptionsButton", "frames 10",
			"axis Joystick 6th 1", "frames 2", "axis Joystick 6th 0", "frames 2", "axis Joystick 6th 1", "frames 2", "axis Joystick 6th 0",
			"axis Joystick 5th -1", "frames 5", "axis Joystick 5th 0", "key JoystickButton1", "frames 10", "screen",
			"click OptionsButton", "frames 10", "key JoystickButton3", "frames 30");
		// Splitting on the OptionsButton click gives one piece before the first open and one after
		// each of the three opens: touch, pad, and the open that Y leaves for the credits.
		string[] opened = log[0].Split("[player] clicked 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel/OptionsButton");
		Assert.Equal(4, opened.Length);
		AssertInOrder(opened[1], "tapped MessageBoxManager/Settings(Clone)/sliderMusic/Thumb", "tapped MessageBoxManager/Settings(Clone)/sliderVolume",
			"nothing to click: flag1", "clicked MessageBoxManager/Settings(Clone)/ContinueButton");
		// The screen dump after B lists nothing of the dialog, so B closed it.
		Assert.DoesNotContain("Settings(Clone)", opened[2]);
		Assert.Contains("panel 01_MainMenu_animation/Credits/CreditsController/CreditsPanel", opened[3]);
		// The music thumb was pressed near the bar's right end, giving about 0.96, and the sound
		// bar a quarter along, about 0.25. The voice slider only has to lie between 0.1 and 0.9
		// after the pad turned it down.
		Assert.InRange(Preference(log[2], "musicVolume"), 0.95f, 0.97f);
		Assert.InRange(Preference(log[2], "soundVolume"), 0.24f, 0.26f);
		Assert.InRange(Preference(log[2], "voiceVolume"), 0.1f, 0.9f);
	}

	static float Preference(string prefs, string key)
	{
		// Finds the key followed by a tab and "f", then parses the rest of that line with the
		// invariant culture, so the decimal point reads the same on any locale. For musicVolume
		// the value starts 13 characters past the match: the 11-letter key plus the two marker
		// characters.
		int at = prefs.IndexOf(key + "\tf", StringComparison.Ordinal) + key.Length + 2;
		return float.Parse(prefs.Substring(at, prefs.IndexOf('\n', at) - at), System.Globalization.CultureInfo.InvariantCulture);
	}

	[Fact]
	public void ACollectionCardTappedThenADeckSlotTappedSwapsTheDeckAndTheDeckIsKept()
	{
		string[] open = { "click " + LevelSelect + "colletionButton", "frames 30" };
		// Tapping Tower_1 and then deck slot 0 turns the first two sprites from shoot_tower,
		// aoe_tower into aoe_tower, shoot_tower through one deck action with two slot changes. The
		// second start opens the collection again and must show the same deck row.
		string[] log = Menu(new[] { open[0], open[1], "screen", "click " + Secondary + "CollectionPanel/towerFilter/Grid/3", "frames 10",
			"click " + Secondary + "CollectionPanel/Tabs/Tower/listTower/Grid/Tower_1", "frames 5",
			"click " + Secondary + "CollectionPanel/DeckView/towerDeckPanel/DeckTower_0", "frames 10" },
			new[] { "click " + Secondary + "LevelUpPanel/continueButton", "frames 20", open[0], open[1] });
		AssertInOrder(log[0], "Type=PanelEnter, Param=CollectionPanel", "panel Root/GUICamera/MenuInitPanel/SecondaryMenu/CollectionPanel",
			"sprite mainSprite: shoot_tower", "sprite mainSprite: aoe_tower", "[DeckAction: SlotChangesCount=2]",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/CollectionPanel", "sprite mainSprite: aoe_tower", "sprite mainSprite: shoot_tower");
		Assert.StartsWith("sprite mainSprite: aoe_tower;sprite mainSprite: shoot_tower;", Deck(log[0]));
		Assert.Equal(Deck(log[0]), Deck(log[1]));
	}

	// The magic tab swaps the magic deck's cards as the tower tab does the towers', the enchant tab lists its cards, and the
	// locked third tower slot takes no tap, even with a card selected.
	[Fact]
	public void TheMagicTabSwapsTheMagicDeckTheEnchantTabListsItsCardsAndTheLockedTowerSlotTakesNoTap()
	{
		const string Collection = Secondary + "CollectionPanel/";
		string[] log = Menu("click " + LevelSelect + "colletionButton", "frames 30", "click " + Collection + "Tabs/MagicTab", "frames 30",
			"click " + Collection + "Tabs/Magic/listMagic/Grid/Magic_0", "frames 5", "click " + Collection + "DeckView/magicDeckPanel/DeckMagic_1", "frames 10",
			"click " + Collection + "Tabs/EnchantTab", "frames 30", "screen", "click " + Collection + "Tabs/TowerTab", "frames 30",
			"click " + Collection + "Tabs/Tower/listTower/Grid/Tower_1", "frames 5", "click " + Collection + "DeckView/towerDeckPanel/DeckTower_2", "frames 10");
		AssertInOrder(log[0], "clicked " + Collection + "Tabs/MagicTab", "[DeckAction: SlotChangesCount=2]", "clicked " + Collection + "Tabs/EnchantTab",
			"panel " + Collection + "Tabs/Enchant/listEnchant", "label titleLabel: Sharp rune", "clicked " + Collection + "Tabs/Tower/listTower/Grid/Tower_1",
			"nothing to click: " + Collection + "DeckView/towerDeckPanel/DeckTower_2");
		// The row keeps the towers in their first order, as the tap on the locked slot changed
		// nothing, followed by the enchant and the magic deck.
		Assert.StartsWith("sprite mainSprite: shoot_tower;sprite mainSprite: aoe_tower;sprite mainSprite: damage_enchant;sprite mainSprite: aoe_magic;", Deck(log[0]));
	}

	[Fact]
	public void AShopCardIsBoughtWithSilverThroughTheTradeDialogAndARealMoneyItemIsRefusedUnpaid()
	{
		string[] log = Menu("click " + LevelSelect + "shopButton", "frames 30", "screen",
			"click " + Secondary + "ShopPanel/Tabs/BoostersTab", "frames 10", "click " + Secondary + "ShopPanel/Tabs/Boosters/boosters/Grid/boosters_1", "frames 10", "screen", "click ButtonRight", "frames 30",
			"click Root/GUICamera/InfoCardMain/collectButton", "frames 30", "click " + Secondary + "ShopPanel/Tabs/MoneyTab", "frames 10",
			"click " + Secondary + "ShopPanel/Tabs/Money/money/Grid/money_0", "frames 10");
		// Silver and limit are measured from the values after the opening: the buy costs 100
		// silver, and the take adds one to the count before the slash. The money tab's item ends
		// in the connection-error message instead of a purchase.
		AssertInOrder(log[0], "Type=PanelEnter, Param=ShopPanel", "label titleLabel: Arrow tower", "label priceLabel: 100",
			"panel MessageBoxManager/TradeDialog(Clone)", "label Caption: Buy", "label Message: Arrow tower", "label Label: 100",
			"Type=BuyCard, Param=Shoot_tower", "Type=TakeCard", "label silverLabel: " + (Start(log[0], "silverLabel") - 100), "label limitLabel: " + (Start(log[0], "limitLabel") + 1) + "/",
			"label Caption: Connection error", "label Message: Appstore no purchase available");
		AssertInOrder(log[1], "[player] scene MenuScene", "label silverLabel: " + (Start(log[0], "silverLabel") - 100), "label limitLabel: " + (Start(log[0], "limitLabel") + 1) + "/");
	}

	[Fact]
	public void TheForgeFusesTwoArrowTowersForSilverAndTheFusedCardIsKept()
	{
		string[] log = Menu("click " + LevelSelect + "shopButton", "frames 30",
			"click " + Secondary + "ShopPanel/Tabs/BoostersTab", "frames 10", "click " + Secondary + "ShopPanel/Tabs/Boosters/boosters/Grid/boosters_1", "frames 10", "click ButtonRight", "frames 30",
			"click Root/GUICamera/InfoCardMain/collectButton", "frames 30", "click " + Secondary + "ShopPanel/CloseButton", "frames 20",
			"click " + LevelSelect + "fuseButton", "frames 30", "click changeButton1", "frames 10", "click ForgeCard_0", "frames 5",
			"click " + Secondary + "ForgePanel/CardSelector/okButton", "frames 10", "click changeButton2", "frames 10", "click ForgeCard_0", "frames 5",
			"click " + Secondary + "ForgePanel/CardSelector/okButton", "frames 10", "click splitButton", "frames 10", "screen",
			"click ButtonRight", "frames 300", "screen", "click Root/GUICamera/InfoCardMain/collectButton", "frames 30");
		// Silver after the 100-silver shop buy; the fuse must leave less than that.
		int silver = Start(log[0], "silverLabel") - 100;
		AssertInOrder(log[0], "label silverLabel: " + silver, "label Caption: Fuse split title", "[CardUpgradeAction: TargetId=", "SourceIdsCount=1]",
			"label levelLabel: Level 2/", "label silverLabel: " + Last(log[0], "silverLabel"));
		Assert.True(Last(log[0], "silverLabel") < silver);
		// On the second start the count is back at its opening value, because the bought card and
		// the card it fused with became one.
		AssertInOrder(log[1], "[player] scene MenuScene", "label silverLabel: " + Last(log[0], "silverLabel"), "label limitLabel: " + Start(log[0], "limitLabel") + "/");
	}

	[Fact]
	public void ATalentIsUnlockedWithGoldThenBoughtWithSilverAndStaysBought()
	{
		string[] log = Menu("click " + LevelSelect + "talentButton", "frames 30", "click 001", "frames 5", "screen", "click PlusButton", "frames 5", "screen",
			"click ButtonRight", "frames 20", "click PlusButton", "frames 5", "click ButtonRight", "frames 20");
		// "click 001" selects Treasury. The first PlusButton and ButtonRight unlock it
		// (Unlocked=False in the request), and the second pair buy it (Unlocked=True), for 200
		// silver and 5 gold in all.
		AssertInOrder(log[0], "Type=PanelEnter, Param=TalentsPanel", "label talentName: Treasury", "label Buy: Unlock",
			"label Message: Talents unlock", "[TalentAction: Type=BuyTalent, Param=1, Unlocked=False]", "[TalentAction: Type=BuyTalent, Param=1, Unlocked=True]",
			"label Buy: Bought", "label silverLabel: " + (Start(log[0], "silverLabel") - 200), "label goldLabel: " + (Start(log[0], "goldLabel") - 5));
		AssertInOrder(log[1], "[player] scene MenuScene", "label silverLabel: " + (Start(log[0], "silverLabel") - 200), "label goldLabel: " + (Start(log[0], "goldLabel") - 5));
	}

	[Fact]
	public void TheForgeEvolvesTwoArrowTowersForSilverAtTheAnimationsEndAndTheEvolvedCardShowsItsX2Stats()
	{
		const string Evol = Secondary + "ForgePanel/Tabs/Evolution/";
		// The same clicks in both runs open the collection and the first card's info.
		string[] info = { "click " + LevelSelect + "colletionButton", "frames 30", "click infoButton#0", "frames 30", "screen" };
		string[] log = Menu(new[] { "click " + LevelSelect + "shopButton", "frames 30",
			"click " + Secondary + "ShopPanel/Tabs/BoostersTab", "frames 10", "click " + Secondary + "ShopPanel/Tabs/Boosters/boosters/Grid/boosters_1", "frames 10", "click ButtonRight", "frames 30",
			"click Root/GUICamera/InfoCardMain/collectButton", "frames 30", "click " + Secondary + "ShopPanel/CloseButton", "frames 20",
			"click " + LevelSelect + "fuseButton", "frames 30", "click " + Secondary + "ForgePanel/Tabs/EvolutionTab", "frames 10",
			"click " + Evol + "changeButton1", "frames 10", "click ForgeCard_0", "frames 5", "click " + Secondary + "ForgePanel/CardSelector/okButton", "frames 10",
			"click " + Evol + "changeButton2", "frames 10", "click ForgeCard_0", "frames 5", "click " + Secondary + "ForgePanel/CardSelector/okButton", "frames 10",
			"click " + Evol + "splitButton", "frames 10", "screen", "click ButtonRight", "frames 300", "click Root/GUICamera/InfoCardMain/collectButton", "frames 30",
			"click " + Secondary + "ForgePanel/CloseButton", "frames 20", info[0], info[1], info[2], info[3], info[4],
			"click Root/GUICamera/InfoCardMain/checkboxX2", "frames 10" },
			new[] { "click " + Secondary + "LevelUpPanel/continueButton", "frames 20", info[0], info[1], info[2], info[3], info[4] });
		// Silver after the 100-silver buy; the evolution takes 200 more, so the end value is 300
		// below the opening one.
		int silver = Start(log[0], "silverLabel") - 100;
		// The info card's param3 reads 180 and then 192 with x2 checked, and the second start must
		// show the evolved Arrow tower's label of 15 again.
		AssertInOrder(log[0], "label silverLabel: " + silver, "Efficiency: [b33c15]+20%[000000]\n(Fire rate: [b33c15]+0.3[000000],\nDamage: [b33c15]+16[000000],\nRange: [b33c15]+30[000000] )",
			"label Caption: Evol split title", "[EvolutionAction: FirstId=",
			"panel Root/GUICamera/InfoCardMain", "label param3ValueLabel: 180", "label titleLabel: Arrow tower", "label label: 15",
			"clicked Root/GUICamera/InfoCardMain/checkboxX2", "panel Root/GUICamera/InfoCardMain", "label param3ValueLabel: 192", "label silverLabel: " + (silver - 200));
		AssertInOrder(log[1], "[player] scene MenuScene", "label silverLabel: " + (silver - 200), "label limitLabel: " + Start(log[0], "limitLabel") + "/",
			"panel Root/GUICamera/InfoCardMain", "label titleLabel: Arrow tower", "label label: 15");
	}

	[Fact]
	public void TheScoreButtonOpensTheBoardsWithThePlayersOwnRowAndItsScoreAndTheMapsTabShowsTheLevelsBoardPagedByItsArrowsAndModeButton()
	{
		string[] open = { "click " + LevelSelect + "MenuButton", "frames 20", "click ScoreButton", "frames 30", "screen" };
		string[] log = Menu(new[] { open[0], open[1], open[2], open[3], open[4], "click WorldTab", "frames 20", "click MapsTab", "frames 30", "screen",
			"click nextMap", "frames 10", "click nextMap", "frames 10", "screen", "click modeButton", "frames 10", "screen", "click prevMap", "frames 10", "click prevMap", "frames 10" },
			new[] { "click " + Secondary + "LevelUpPanel/continueButton", "frames 20", open[0], open[1], open[2], open[3] });
		// The score is cut from the first FriendsScoreLabel line: 25 is the length of "label
		// FriendsScoreLabel: ", and the text runs to the line's end. The same number must appear
		// as the world score, in the player's row and as the first map's score.
		string score = log[0].Substring(log[0].IndexOf("label FriendsScoreLabel: ", StringComparison.Ordinal) + 25).Split('\n')[0];
		AssertInOrder(log[0], "clicked 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel/ScoreButton",
			"panel 01_MainMenu_animation/Credits/CreditsController/ScorePanel", "label FriendsPlaceLabel: Your place [feff83]1", "label WorldScoreLabel: " + score,
			"panel 01_MainMenu_animation/Credits/CreditsController/ScorePanel/Tabs/Friends", "label PlaceLabel: 1", "label NameLabel: Player", "label ScoreLabel: " + score, "clicked 01_MainMenu_animation/Credits/CreditsController/ScorePanel/Tabs/WorldTab",
			"panel 01_MainMenu_animation/Credits/CreditsController/ScorePanel/Tabs/Maps", "label LevelLabel: Green valley", "label levelScore: " + score,
			"MapScoreRow(Clone)", "label NameLabel: Player", "label ScoreLabel: " + score, "clicked 01_MainMenu_animation/Credits/CreditsController/ScorePanel/nextMap",
			"label LevelLabel: Old bridge", "clicked 01_MainMenu_animation/Credits/CreditsController/ScorePanel/Tabs/Maps/modeButton", "label LevelLabel: Old bridge Heroic\n",
			"label modeButtonLabel: Normal", "clicked 01_MainMenu_animation/Credits/CreditsController/ScorePanel/prevMap", "label LevelLabel: Green valley Heroic\n", "label modeButtonLabel: Normal");
		Assert.True(int.Parse(score) > 0);
		AssertInOrder(log[1], "panel 01_MainMenu_animation/Credits/CreditsController/ScorePanel", "label ScoreLabel: " + score);
	}

	[Fact]
	public void ALevelPointOpensTheLevelInfoWithTheDeckCloseClosesItAndPlayStartsTheLevel()
	{
		string[] log = Menu("click Level01", "frames 30", "screen", "click " + Secondary + "LevelInfoPanel/CloseButton", "frames 30", "screen",
			"click Level01", "frames 30", "click " + Secondary + "LevelInfoPanel/LevelInfo/play", "frames 150");
		// Everything after the last "Clearing scene..." belongs to the level's load, and the menu
		// part before it is checked on its own.
		int load = log[0].LastIndexOf("Clearing scene...", StringComparison.Ordinal);
		Assert.True(load > 0);
		AssertInOrder(log[0].Substring(0, load), "clicked 01_MainMenu_animation/Credits/CreditsController/LevelSelectPanel/MapPanel/Map/Level01Place/Level01",
			"panel Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel", "label title: Green valley", "label description: Stop the first raid.",
			"sprite mainSprite: shoot_tower", "clicked " + Secondary + "LevelInfoPanel/CloseButton", "panel " + LevelSelect + "MapPanel",
			"clicked " + LevelSelect + "MapPanel/Map/Level01Place/Level01", "clicked Root/GUICamera/MenuInitPanel/SecondaryMenu/LevelInfoPanel/LevelInfo/play");
		string closed = log[0].Substring(log[0].IndexOf("clicked " + Secondary + "LevelInfoPanel/CloseButton", StringComparison.Ordinal));
		// Between closing the info and the next click on the level select, no new LevelInfoPanel
		// dump may appear.
		Assert.DoesNotContain("panel " + Secondary + "LevelInfoPanel", closed.Substring(0, closed.IndexOf("clicked " + LevelSelect, StringComparison.Ordinal)));
		// Exception lines in the level part are renamed, so AssertInOrder's ban on "\nException: "
		// does not apply there; only the scene loads and the GameManager's ready line are
		// required.
		AssertInOrder(log[0].Substring(load).Replace("\nException: ", "\nlevel exception: "), "[player] scene ClearScene", "[player] scene HUDScene",
			"GameManager: Ready (gold 100, lives 20)", "[player] scene Level01");
	}

	[Fact]
	public void TheEncyclopediaButtonOpensTheEnemiesTheCardsAndTheStoryWithTheTappedEntrysCard()
	{
		const string Encyclopedia = "01_MainMenu_animation/Credits/CreditsController/EncyclopediaPanel";
		string[] log = Menu("click " + LevelSelect + "MenuButton", "frames 20", "click encyclopediaButton", "frames 30", "screen",
			"click CardTab", "frames 20", "click 4/Shoot_tower", "frames 10", "screen", "click StoryTab", "frames 20");
		AssertInOrder(log[0], "clicked 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel/encyclopediaButton", "panel " + Encyclopedia,
			"label titleLabel: Runner", "panel " + Encyclopedia + "/Tabs/Enemy", "clicked " + Encyclopedia + "/Tabs/Card/cardGridPanel/cardGrid/4/Shoot_tower",
			"panel " + Encyclopedia, "label param1ValueLabel: 1.5", "label titleLabel: Arrow tower", "panel " + Encyclopedia + "/Tabs/Card",
			"clicked " + Encyclopedia + "/Tabs/StoryTab", "panel " + Encyclopedia, "label titleLabel: Captain", "panel " + Encyclopedia + "/Tabs/Story");
	}

	[Fact]
	public void ExitAsksFirstCancelKeepsTheMenuAndTheQuitButtonsExitQuits()
	{
		string[] log = Menu("click " + LevelSelect + "MenuButton", "frames 20", "click ExitButton", "frames 10", "screen", "click ButtonLeft", "frames 10",
			"click QuitButton", "frames 10", "screen", "click ButtonRight", "frames 60");
		AssertInOrder(log[0], "clicked 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel/ExitButton", "panel MessageBox", "label Caption: Exit title",
			"label Label: Cancel", "label Label: Exit", "clicked MessageBoxManager/MessageBox(Clone)/Buttons/ButtonLeft", "clicked Root/GUICamera/BackButtons/QuitButton",
			"label Caption: Exit title", "clicked MessageBoxManager/MessageBox(Clone)/Buttons/ButtonRight", "Application.Quit");
		// The split count minus one is the number of "Application.Quit" lines: exactly one, from
		// the second exit, because Cancel on the first kept the menu.
		Assert.Equal(1, log[0].Split("Application.Quit").Length - 1);
	}

	// A tower card at evolution level 3 (set on the profile) shows its stats at x4 in its card info.
	[Fact]
	public void TheCardInfoOfATowerAtEvolutionLevel3ShowsItsX4Stats()
	{
		// Card "1" is set to evolution 3 in the copied save before the first start; param2 then
		// reads 104, and 156 with x4 checked.
		string[] log = Menu(p => p.CurrentCollection["1"].EvolLevel = 3, new[] { "click " + LevelSelect + "colletionButton", "frames 30", "click infoButton#0", "frames 30",
			"screen", "click Root/GUICamera/InfoCardMain/checkboxX4", "frames 10" }, new string[0]);
		AssertInOrder(log[0], "panel Root/GUICamera/InfoCardMain", "label param2ValueLabel: 104", "clicked Root/GUICamera/InfoCardMain/checkboxX4",
			"panel Root/GUICamera/InfoCardMain", "label param2ValueLabel: 156");
	}

	// A level-up (set on the profile as the session's reward would) and the rate flag (set after wins from player level 3)
	// open the level map's entry pop-ups one after the other, with the context offer the win left; each closes for good.
	// The win's reward cards are taken as collected (the reward panel is not part of these screens).
	[Fact]
	public void TheEntryPopUpsShowTheLevelUpTheModeUnlockedTheUnpaidContextOfferAndTheRatePanelWithItsButtonsTextsOnceAndTheOfferButtonReopensTheOffer()
	{
		string[] log = Menu(p =>
		{
			p.Level = 2;
			p.SetFlag(com.fenbenix.td.model.FlagProperties.LevelUp, true);
			p.SetFlag(com.fenbenix.td.model.FlagProperties.Rate, true);
			// The buffer is emptied so no reward panel comes up among the pop-ups; level 2 with
			// LevelUp gives the New level panel, and Rate gives the rate panel.
			p.BufferCollection.Clear();
		}, new[] { "screen", "click " + Secondary + "LevelUpPanel/continueButton", "frames 20", "screen", "click " + Secondary + "ContextOfferPanel/buyButton", "frames 10",
			"screen", "click ButtonCenter", "frames 10", "click " + Secondary + "ContextOfferPanel/CloseButton", "frames 20", "screen", "click " + Secondary + "RatePanel/laterBtn", "frames 20",
			"screen", "click " + LevelSelect + "FirstBuy/button", "frames 20" }, new string[0]);
		AssertInOrder(log[0], "panel " + Secondary + "LevelUpPanel", "label mainTitleLabel: New level", "label levelLabel: 2", "label messageLabel: New talents",
			"Type=PanelEnter, Param=LevelUpPanel", "panel " + Secondary + "LevelUpPanel", "label mainTitleLabel: Survival mode opened", "Type=PanelEnter, Param=SurvivalOpenedPanel",
			"panel " + Secondary + "ContextOfferPanel", "label label: $1.99", "label title: Special offer", "clicked " + Secondary + "ContextOfferPanel/buyButton",
			"label Caption: Connection error", "label Message: Appstore no purchase available", "Type=PanelEnter, Param=ContextOfferPanel",
			"panel " + Secondary + "RatePanel", "label label: Rate button1", "label label: Rate button2", "label label: Rate button3", "clicked " + Secondary + "RatePanel/laterBtn", "Type=PanelEnter, Param=RatePanel",
			"clicked " + LevelSelect + "FirstBuy/button", "panel " + Secondary + "ContextOfferPanel", "label title: Special offer");
		// On the second start none of the three pop-ups may come up again.
		string again = log[1].Substring(log[1].IndexOf("[player] scene MenuScene", StringComparison.Ordinal));
		foreach (string popUp in new[] { "LevelUpPanel", "ContextOfferPanel", "RatePanel" })
			Assert.DoesNotContain("panel " + Secondary + popUp, again);
	}

	// Once the shop is open (story index 5, Level06 here) the victory panel offers x2 for a video: the stand-in has none, so
	// it says so. Share asks Facebook for a login first, which the stand-in declines.
	[Fact]
	public void TheVictoryPanelsShareAsksFacebookToLogInAndItsX2FindsNoVideo()
	{
		// With progress at Level06 in the save, Level01 is played by placing the four deck cards
		// on tiles and waiting 1500 frames for the end-game panel.
		string[] log = Menu(p => p.ProgressLevel = "Level06Normal", new[] { "click Level01", "frames 30", "click " + Secondary + "LevelInfoPanel/LevelInfo/play", "frames 250",
			"click StartButton", "frames 55", "click DeckCard(Clone)#2", "touch Tile(0)_2", "touch Tile(0)_2", "click DeckCard(Clone)#3", "touch Tile(0)_12",
			"click DeckCard(Clone)#0", "touch Tile(0)_7", "click DeckCard(Clone)#1", "touch Tile(0)_2", "frames 1500", "screen",
			"click HUDRoot/GUICamera/HUD/PANEL_EndGame/shareButton", "frames 10", "click x2Button", "frames 10" }, new string[0]);
		AssertInOrder(log[0], "panel HUDRoot/GUICamera/HUD/PANEL_EndGame", "FBLogin Start", "clicked HUDRoot/GUICamera/HUD/PANEL_EndGame/shareButton",
			"FBLogin2 Error: Login declined", "clicked HUDRoot/GUICamera/HUD/PANEL_EndGame/x2Button", "label Caption: Connection error");
	}

	// Offline the friends board holds only the player: the strip's deck shows the player's own card first, and stays
	// closed, as the strip opens only with friends to page through.
	[Fact]
	public void ThePlayMenusFriendsStripShowsThePlayersOwnCardAtItsPlace()
	{
		// Only the click and 30 frames are run, so the strip's labels come from the final screen
		// dump Menu adds.
		string[] log = Menu("click " + LevelSelect + "MenuButton", "frames 30");
		AssertInOrder(log[0], "clicked " + LevelSelect + "MenuButton", "panel 01_MainMenu_animation/Credits/CreditsController/PlayMenuPanel/FriendsPanel",
			"label Label: Player", "label label: 1");
	}

	// The won save unlocks the story tab's comic: its card starts it, the pages play through in turn, and only once the
	// last one is over does the skip button (which skips a page still playing) go back to the menu's story tab.
	[Fact]
	public void TheStoryTabsComicStartsFromItsCardPlaysThroughItsPagesAndThenGoesBackToTheStoryTab()
	{
		const string Encyclopedia = "01_MainMenu_animation/Credits/CreditsController/EncyclopediaPanel";
		const string Book = "Comics01/CamContainer/Camera/ComicsBook";
		// The 400 frames let the pages play, and the skip button then goes back to the story tab
		// as the comic's textures are unloaded.
		string[] log = Menu("click " + LevelSelect + "MenuButton", "frames 20", "click encyclopediaButton", "frames 30", "click StoryTab", "frames 20",
			"click Comics01", "frames 20", "screen", "click StartComics", "frames 400", "screen", "click ButtonStopAnim", "frames 200");
		AssertInOrder(log[0], "clicked " + Encyclopedia + "/Tabs/Story/storyGridPanel/storyGrid/Comics/Comics01", "sprite comicsIcon: Encyclop_comiks_s_01",
			"label storyLabel: How it began.", "clicked " + Encyclopedia + "/comicsCard/StartComics", "Comics Comics01 textures loaded", "[player] scene Comics01",
			"panel " + Book, "sprite Picture: comics01_2_2\n", "label Label: Btn continue", "clicked " + Book + "/ButtonStopAnim",
			"Comics textures unloaded", "[player] scene MenuScene", "panel " + Encyclopedia + "/Tabs/Story", "sprite Icon: Comics01", "label Label: The raid");
	}
}
