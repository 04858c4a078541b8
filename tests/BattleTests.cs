using System;
using System.IO;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.core;
using Xunit;
using static PlayerProcess;

// Plays Level01 from the player's start with the scripted input of player/scripts, on a fresh save folder.
public class BattleTests
{
	static string PlayFresh(string script, int frames)
	{
		return PlayFresh(File.ReadAllLines(Script(script)), frames);
	}

	static string PlayFresh(string[] lines, int frames)
	{
		string save = Path.Combine(Path.GetTempPath(), "battle-" + Guid.NewGuid().ToString("N"));
		try
		{
			return Play(lines, save, frames);
		}
		finally
		{
			if (Directory.Exists(save))
				Directory.Delete(save, true);
		}
	}

	static readonly Lazy<string> Won = new Lazy<string>(() => PlayFresh("level01-win-next.txt", 3000));
	static readonly Lazy<string> Lost = new Lazy<string>(() => PlayFresh("level01-lose.txt", 4000));

	// The battle part of a run: up to the load of the menu.
	static string Battle(Lazy<string> run)
	{
		string log = run.Value;
		int menu = log.LastIndexOf("[player] scene ClearScene", StringComparison.Ordinal);
		Assert.True(menu > 0, "the run never left the level");
		string battle = log.Substring(0, menu);
		Assert.DoesNotContain("\nException: ", battle);
		return battle;
	}

	[Fact]
	public void TheHUDComesUpWithGoldLivesAndTheDeckAndStartBeginsTheWaves()
	{
		AssertInOrder(Battle(Won), "[player] scene HUDScene", "GameManager: Ready (gold 100, lives 20)", "[player] scene Level01",
			"panel HUDRoot/GUICamera/HUD/PANEL_Start", "label PrimesLabel: 100", "label LivesLabel: 20", "label WavesLabel: ",
			"sprite CardSprite: aoe_magic", "sprite CardSprite: shoot_tower", "label Label: 30", "sprite CardSprite: aoe_tower", "label Label: 50",
			"GameManager: Start", "GameManager: Play", "clicked HUDRoot/GUICamera/HUD/PANEL_Start/StartButton", "WavesManager: spawned n_small_creep");
	}

	[Fact]
	public void ATowerCardTappedOntoABuildTileBuildsTheTowerForItsPrice()
	{
		AssertInOrder(Battle(Won), "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/DeckPanel/TowerDeck/Cards/DeckCard(Clone)", "touched _Map/Tile(0)_2",
			"MapManager: built Shoot_tower on Tile(0)_2 for 30", "touched _Map/Tile(0)_12", "MapManager: built AOE_tower on Tile(0)_12 for 50");
	}

	[Fact]
	public void TowersShootAndKillEnemiesForGold()
	{
		string log = Battle(Won);
		AssertInOrder(log, "MapManager: built Shoot_tower", "Spawn bullet_arrow", "Hitted bullet_arrow", "WavesManager: n_small_creep killed");
		Assert.Contains("Spawn bullet_cannon", log);
	}

	[Fact]
	public void ATappedTowerOpensItsMenuAndIsSold()
	{
		AssertInOrder(Battle(Won), "MapManager: built Shoot_tower on Tile(0)_2", "touched _Map/Tile(0)_2", "panel HUDRoot/GUICamera/HUD/TowerUpgradePanel",
			"label SellLabel: 21", "label Label: HITS THE NEAREST ENEMY.");
		AssertInOrder(Battle(Lost), "MapManager: built Shoot_tower on Tile(0)_2 for 30", "MapManager: sold Shoot_tower on Tile(0)_2",
			"clicked HUDRoot/GUICamera/HUD/TowerUpgradePanel/SellButton");
	}

	// Tile(0)_8 takes towers but lies on the only route: a tower there would cut it, so the tap builds nothing.
	[Fact]
	public void ATileThatWouldCutEveryRouteIsRefused()
	{
		string log = Battle(Lost);
		AssertInOrder(log, "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/DeckPanel/TowerDeck/Cards/DeckCard(Clone)", "touched _Map/Tile(0)_8",
			"touched _Map/Tile(0)_2", "MapManager: built Shoot_tower on Tile(0)_2 for 30");
		Assert.DoesNotContain("on Tile(0)_8", log);
	}

	[Fact]
	public void ASpellCardIsCastOnATile()
	{
		AssertInOrder(Battle(Won), "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/DeckPanel/MagicDeck/Cards/DeckCard(Clone)", "touched _Map/Tile(0)_7",
			"MapManager: cast AOE_magic on Tile(0)_7");
	}

	[Fact]
	public void AnEnchantCardTappedOntoATowerIsAppliedForItsPrice()
	{
		AssertInOrder(Battle(Won), "MapManager: cast AOE_magic on Tile(0)_7", "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/DeckPanel/MagicDeck/Cards/DeckCard(Clone)",
			"touched _Map/Tile(0)_2", "MapManager: enchanted Shoot_tower on Tile(0)_2 with Damage_enchant for 20");
	}

	[Fact]
	public void TheNextWaveIsCalledEarlyAndPauseResumeAndSpeedRun()
	{
		AssertInOrder(Battle(Won), "GameManager: Play", "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/WavesPanel/CallWaveButton", "GameManager: Pause",
			"clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/ControlsPanel/PauseButton", "GameManager: Resume", "GameManager: Play",
			"clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/ControlsPanel/PauseButton", "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/ControlsPanel/SpeedButton");
	}

	// Level01's achievements (levels.xml) are listed with their saved progress; opened again after two towers are built, the
	// forecast counts them.
	[Fact]
	public void TheLevelInfoWindowShowsTheWaveEnemiesAndForecastsTheAchievements()
	{
		AssertInOrder(Battle(Won), "GameManager: Pause", "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/ControlsPanel/InfoButton", "Type=ForecastAchieve LevelKey=Level01",
			"panel HUDRoot/GUICamera/SessionLevelInfo(Clone)", "label CaptionLabel: Green valley", "sprite sprite: ach_firstwin", "label title: First blood",
			"sprite sprite: ach_builder", "label title: Builder [999999](0/10)", "sprite Sprite: n_small_creep", "sprite Sprite: n_base_creep",
			"clicked HUDRoot/GUICamera/SessionLevelInfo(Clone)/ContinueButton", "MapManager: built AOE_tower on Tile(0)_12",
			"clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/ControlsPanel/InfoButton", "panel HUDRoot/GUICamera/SessionLevelInfo(Clone)", "label title: Builder [999999](2/10)");
	}

	[Fact]
	public void TheHelpButtonShowsTheSessionHintsUntilAKeyIsPressed()
	{
		AssertInOrder(Battle(Won), "GameManager: Pause", "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/ControlsPanel/InfoButton",
			"clicked HUDRoot/GUICamera/SessionLevelInfo(Clone)/HelpButton", "panel HUDRoot/GUICamera/SessionHintsPanel(Clone)",
			"label Hint: Tower cards: tap one, then a free tile beside the road.", "label Hint: Magic cards: tap one, then a tile on the road or a tower.",
			"GameManager: Resume", "GameManager: Play", "clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/DeckPanel/MagicDeck");
	}

	// Level01's map dialogs: the first step shows once the play starts and goes on building a tower, which
	// brings the next step; casting the spell dismisses it.
	[Fact]
	public void TheLevelsTutorialStepsAppearAndAdvanceOnTheActionsTheyName()
	{
		AssertInOrder(Battle(Won), "GameManager: Play", "panel HUDRoot/GUICamera/UINotifications", "label Text: Tap a tower card",
			"MapManager: built Shoot_tower", "====>", "panel HUDRoot/GUICamera/UINotifications", "label Text: When the enemies come, tap the spell card",
			"MapManager: cast AOE_magic", "====>");
	}

	// The level started through LevelManager on the game's data; its waves walk to the end and cost lives.
	[Fact]
	public void EnemiesThatReachTheEndCostLives()
	{
		string log = Battle(Lost);
		AssertInOrder(log, "GameManager: Start (gold 100, lives 20)", "WavesManager: spawned n_small_creep at (0.0, 0.0, -60.0)",
			"WavesManager: spawned n_base_creep", "GameManager: GameOver", "lives 0)", "GameManager: Lose");
		Assert.DoesNotContain("WavesManager: n_base_creep killed", log);
	}

	[Fact]
	public void TheWonLevelShowsStarsScoreAndRewardsFromTheServerAndSavesThem()
	{
		Assert.Contains("\"achievement_full_name\":\"FirstWin\"", Battle(Won));
		AssertInOrder(Battle(Won), "GameManager: GameOver", "GameManager: Win",
			"Type=SessionOver LevelKey=Level01, Mode=Normal, Result=Win] com.fenbenix.td.transaction.SessionActionResult",
			"panel HUDRoot/GUICamera/HUD/PANEL_EndGame", "label healthLabel: ", "label coinsLabel: ", "label expLabel: ", "label scoreLabel: ",
			"sprite star1: star", "label titleLabel: Victory!", "clicked HUDRoot/GUICamera/HUD/PANEL_EndGame/NextButton",
			"panel HUDRoot/GUICamera/HUD/PANEL_Reward", "label titleLabel: Cannon", "clicked HUDRoot/GUICamera/HUD/PANEL_Reward/InfoCard/collectButton",
			"Type=TakeCard");
	}

	[Fact]
	public void TheLostLevelShowsTheDefeatPanelWhoseReplayRestartsTheLevel()
	{
		AssertInOrder(Battle(Lost), "GameManager: Lose (gold", "panel HUDRoot/GUICamera/HUD/PANEL_Defeat", "label toolTipLabel: ",
			"GameManager: Reset", "GameManager: Ready (gold 100, lives 20)", "clicked HUDRoot/GUICamera/HUD/PANEL_Defeat/RestartButton",
			"panel HUDRoot/GUICamera/HUD/PANEL_Start", "GameManager: Start (gold 100, lives 20)", "GameManager: Lose");
	}

	// Replay on the victory panel of a first win shows the win's reward cards first; once they are taken the level is
	// reset and its start panel starts it again.
	[Fact]
	public void ReplayAfterAFirstWinTakesTheRewardCardsAndStartsTheLevelAgain()
	{
		string[] win = File.ReadAllLines(Script("level01-win.txt"));
		string log = PlayFresh(win.Take(win.Length - 1).Concat(new[] { "click ReplayButton", "frames 30", "click collectButton", "frames 30",
			"click collectButton", "frames 30", "click collectButton", "frames 30", "click StartButton", "frames 30", "quit" }).ToArray(), 3500);
		AssertInOrder(log, "GameManager: Win", "clicked HUDRoot/GUICamera/HUD/PANEL_EndGame/ReplayButton", "clicked HUDRoot/GUICamera/HUD/PANEL_Reward/InfoCard/collectButton",
			"GameManager: Ready (gold 100, lives 20)", "GameManager: Start (gold 100, lives 20)", "clicked HUDRoot/GUICamera/HUD/PANEL_Start/StartButton");
	}

	[Fact]
	public void ContinueAfterADefeatAndNextAfterAWinGoBackToTheMenu()
	{
		AssertInOrder(Lost.Value, "GameManager: Stop", "GameManager: Exit", "clicked HUDRoot/GUICamera/HUD/PANEL_Defeat/ContinueButton",
			"[player] scene ClearScene", "[player] scene MenuScene");
		AssertInOrder(Won.Value, "clicked HUDRoot/GUICamera/HUD/PANEL_EndGame/NextButton", "GameManager: Stop", "GameManager: Exit",
			"[player] scene ClearScene", "[player] scene MenuScene");
	}

	// In process, as the player runs it: scene 0 to Level01 on a fresh save, then Start.
	static void InLevel01(Action play)
	{
		string save = Path.Combine(Path.GetTempPath(), "battle-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", save);
		try
		{
			EngineHost.Reset();
			SceneTable.RegisterAll();
			EngineHost.LoadFirstScene();
			for (int i = 0; i < 600 && !(GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready); i++)
				EngineHost.Step();
			Assert.True(GameManager.Exists, "stopped in " + Application.loadedLevelName);
			Assert.Equal(100f, GameManager.Instance.Gold);
			play();
		}
		finally
		{
			EngineHost.Reset();
			if (Directory.Exists(save))
				Directory.Delete(save, true);
		}
	}

	static void Click(string path)
	{
		Assert.True(UICamera.Click(GameObject.Find(path)), path);
		EngineHost.Step();
	}

	const string TowerCard = "HUDRoot/GUICamera/HUD/PANEL_InPlay/DeckPanel/TowerDeck/Cards/DeckCard(Clone)";

	// One boot per test process (the game's singletons outlive EngineHost.Reset). A tower card on the path is refused;
	// pause stops the clock and the speed button doubles it; the upgrade button shows only once the forge is open
	// (progress level 4) and a tower has as many upgrades as its card's evolution level opens, so the test opens every
	// panel on the profile as the game's console does and evolves the arrow tower card, then builds, taps, upgrades,
	// enchants and sells, and casts the spell.
	[Fact]
	public void InProcessThePathRefusesATowerPauseAndSpeedWorkATappedTowerIsUpgradedEnchantedAndSoldATwistTurnsTheCameraAndASpellHurts()
	{
		InLevel01(() =>
		{
			ProfileManager.Instance.Profile.openAllPanels = true;
			ProfileManager.Instance.Profile.CurrentCollection["1"].EvolLevel = 3;
			// Timer dialogs beside the level's own at 0, one time given twice, out of order and with no talks.
			var map = MapManager.Instance.map;
			map.dialogs = map.dialogs.Concat(new[] { 0.5f, 0.2f, 0.3f, 0.2f }.Select(t => new DialogSL { trigger = new DialogTriggerSL { type = DialogTriggerTypes.Timer, value = t } })).ToArray();
			Click("StartButton");
			Click("PauseButton");
			Assert.Equal(GameStates.Pause, GameManager.Instance.currentGameState);
			float played = WavesManager.Instance.GlobalPlayTime;
			EngineHost.RunFrames(30);
			Assert.Equal(played, WavesManager.Instance.GlobalPlayTime);
			Click("PauseButton");
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Click("SpeedButton");
			Assert.Equal(2f, Time.timeScale);
			// Each timer comes once, the smallest first.
			var times = new System.Collections.Generic.List<float> { NotificationManager.Instance.NextDialogTime };
			for (int i = 0; i < 60; i++)
			{
				EngineHost.Step();
				if (NotificationManager.Instance.NextDialogTime != times.Last())
					times.Add(NotificationManager.Instance.NextDialogTime);
			}
			Assert.Equal(new[] { 0.2f, 0.3f, 0.5f, -1f }, times);
			Click("SpeedButton");
			Assert.Equal(1f, Time.timeScale);

			Click(TowerCard);
			Touch("Tile(0)_7");
			Assert.Empty(MapManager.Instance.placedTowers);
			Assert.Equal(100f, GameManager.Instance.Gold);
			Touch("Tile(0)_2");
			BaseTowerEntity tower = MapManager.Instance.placedTowers[0];
			Assert.Equal(70f, GameManager.Instance.Gold);
			Touch("Tile(0)_2");
			Assert.Equal(tower, GameObject.Find("TowerUpgradePanel").GetComponent<SessionTowerMenuUIPanelController>().alteringTower);
			int level = tower.UpgradeLevel;
			Click("HUDRoot/GUICamera/HUD/TowerUpgradePanel/UpgradeButton");
			Assert.Equal(level + 1, tower.UpgradeLevel);
			Assert.Equal(55f, GameManager.Instance.Gold);

			// An enchant card as its deck card selects it (the starting deck holds none), then a tap on the tower: the tower's
			// shooter takes it, and the menu and the next hit show the shooter's damage (the upgrade's 10, raised 30% by the card's
			// evolution level 3) raised by 20%.
			GameManager.Instance.SetPlayState(GamePlayStates.ApplyingEnchant, new EntitySelectedEventArgs(new com.fenbenix.td.model.Card { Key = Cards.Damage_enchant }), true);
			Touch("Tile(0)_2");
			Assert.Equal(Cards.Damage_enchant, tower.shooter.appliedEnchant.enchantType);
			Assert.Equal(GamePlayStates.ApplyEnchant, GameManager.Instance.currentPlayState);
			Assert.Equal(35f, GameManager.Instance.Gold);
			Touch("Tile(0)_2");
			Assert.Equal("156", GameObject.Find("TowerUpgradePanel/InfoPanel/param1/Label").GetComponent<UILabel>().text);
			BaseEnemyEntity[] creeps = UnityEngine.Object.FindObjectsOfType<BaseEnemyEntity>();
			float[] health = creeps.Select(Health).ToArray();
			for (int i = 0; i < 300 && creeps.Select(Health).SequenceEqual(health); i++)
				EngineHost.Step();
			Assert.Contains(15.6f, creeps.Select((c, i) => health[i] - Health(c)));

			// Once the level's camera hint lets the camera go, the screen turns to portrait (ScreenResolutionManager reports it):
			// a two-finger twist orbits the camera at its height, by the gesture's angle over the width/height ratio (below one).
			for (int i = 0; i < 3000 && CameraManager.Instance.Focused; i++)
				EngineHost.Step();
			Screen.SetResolution(720, 1280, true);
			try
			{
				EngineHost.Step();
				Vector2 a = new Vector2(300, 600), b = new Vector2(420, 600), turn = new Vector2(0.91f, -10.42f);
				UICamera.Tap(a);
				EngineHost.SetTouches(new Touch { fingerId = 0, position = a, phase = TouchPhase.Began }, new Touch { fingerId = 1, position = b, phase = TouchPhase.Began });
				EngineHost.Step();
				Vector3 before = Camera.main.transform.position;
				EngineHost.SetTouches(new Touch { fingerId = 0, position = a + turn, deltaPosition = turn, phase = TouchPhase.Moved },
					new Touch { fingerId = 1, position = b - turn, deltaPosition = -turn, phase = TouchPhase.Moved });
				EngineHost.Step();
				EngineHost.SetTouches();
				Assert.Equal(before.y, Camera.main.transform.position.y, 1);
				Assert.NotEqual(before.x, Camera.main.transform.position.x);
			}
			finally
			{
				Screen.SetResolution(1280, 720, true);
			}

			// Selling gives back the price the menu shows: the tower's 30 and its upgrade's 15, less the 30% penalty in battle.
			Touch("Tile(0)_2");
			int sale = int.Parse(GameObject.Find("SellLabel").GetComponent<UILabel>().text);
			float gold = GameManager.Instance.Gold;
			Click("HUDRoot/GUICamera/HUD/TowerUpgradePanel/SellButton");
			Assert.Equal(new[] { 31f, gold + 31 }, new[] { sale, GameManager.Instance.Gold });

			// The spell card on the tile nearest a creep: its fireball lands there and its splash takes half the spell's 40
			// from a creep around it.
			creeps = UnityEngine.Object.FindObjectsOfType<BaseEnemyEntity>();
			health = creeps.Select(Health).ToArray();
			BaseEnemyEntity creep = creeps.First(c => c.isActive && c.isAlive);
			FieldTileEntity tile = UnityEngine.Object.FindObjectsOfType<FieldTileEntity>().OrderBy(t => (t.transform.position - creep.transform.position).sqrMagnitude).First();
			Click("HUDRoot/GUICamera/HUD/PANEL_InPlay/DeckPanel/MagicDeck/Cards/DeckCard(Clone)");
			Touch(tile.name);
			EngineHost.RunFrames(30);
			Assert.Contains(20f, creeps.Select((c, i) => health[i] - Health(c)));
		});
	}

	static float Health(GameEntity unit)
	{
		return unit.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
	}

	// A finger on a world object, as the player's touch command gives it.
	static void Touch(string name)
	{
		Vector2 at = Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position);
		UICamera.Tap(at);
		foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
		{
			EngineHost.SetTouches(new Touch { position = at, phase = phase });
			EngineHost.Step();
		}
		EngineHost.SetTouches();
		EngineHost.Step();
	}
}
