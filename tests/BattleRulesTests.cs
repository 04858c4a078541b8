using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.statistics;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.xml;
using UnityEngine;
using Xunit;

// The rules the battle rests on, through the game's own classes: path blocking and routing,
// damage, armour and damage types, ability triggers, rewards and stars.
public class BattleRulesTests
{
	static Profile NewPlayer() { return GameBoot.NewPlayer("battlerules"); }

	// The session's own record of a level (SessionState) makes the action that SessionOver turns into rewards.
	static SessionReward Finish(GameStates result, int life, int prime = 0, int sellPool = 0)
	{
		var state = new SessionState(ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal), 100, 20, new Card[0], new Card[0]);
		state.Over(result, prime, life, sellPool);
		var processor = new SessionOverActionProcessor();
		var answer = (SessionActionResult)processor.Process(state.CreateSessionAction());
		Assert.True(answer.Error == null, "" + processor.Exception);
		return answer.Return;
	}

	[Fact]
	public void StarsFollowLivesLeftAndOnlyNewStarsPayGold()
	{
		Profile profile = NewPlayer();
		LevelStatistic level = profile.GetLevelStatistic("Level01", GameModes.Normal);
		int[] lives = { 9, 10, 19, 20, 0 }, stars = { 1, 2, 2, 3, 1 }, gold = { 1, 1, 0, 1, 0 };
		for (int i = 0; i < lives.Length; i++)
		{
			int before = profile.Gold, levelUps = -profile.Level;
			Assert.Equal(stars[i], Finish(GameStates.Win, lives[i]).Stars);
			levelUps += profile.Level;
			Assert.Equal(gold[i], profile.Gold - before - levelUps);
		}
		Assert.Equal(3, level.Stars);
	}

	[Fact]
	public void WinPaysLifeAndMoneyBonusesFirstWinAloneGivesBonusCardsAndUnlocksAndReplaysLoseSteps()
	{
		Profile profile = NewPlayer();
		LevelStatistic level = profile.GetLevelStatistic("Level01", GameModes.Normal);
		level.LevelSL.reward.rewardMoney.bonus = 10;

		// First win, all 20 lives, 100 gold over the sell pool: base 50 + bonus 10, +1% a life, +10% for all lives.
		SessionReward first = Finish(GameStates.Win, 20, 150, 50);
		Assert.Equal(new[] { 60, 18, 78 }, new[] { first.BaseSilver, first.LifeSilver, first.TotalSilver });
		Assert.Equal(new[] { 60, 18, 178 }, new[] { first.BaseExp, first.LifeExp, first.TotalExp });
		Assert.Equal(new[] { 60, 132, 292 }, new[] { first.BaseScore, first.LifeScore, first.TotalScore });
		Assert.True(first.NewHighScore);
		Assert.Equal(292, profile.Score);
		Assert.Equal(2, level.Status);
		Assert.Equal(1, profile.GetLevelStatistic("Level02", GameModes.Normal).Status);
		int buffer = profile.BufferCollection.Count;
		Assert.Contains(profile.BufferCollection.Values, c => c.Key.ToString() == "AOE_tower");

		// A replay: no bonus money, no cards, and a lower score leaves the best alone.
		int silver = profile.Silver;
		SessionReward second = Finish(GameStates.Win, 10);
		Assert.Equal(55, second.TotalSilver);
		Assert.Equal(silver + 55, profile.Silver);
		Assert.False(second.NewHighScore);
		Assert.Equal(292, profile.Score);
		Assert.Equal(buffer, profile.BufferCollection.Count);

		// The 4th win has 3 earlier wins, one full step of 3: silver and exp keep 90%, score keeps all.
		level.Wins = 3;
		SessionReward fourth = Finish(GameStates.Win, 0);
		Assert.Equal(new[] { 45, 54, 60 }, new[] { fourth.TotalSilver, fourth.TotalExp, fourth.TotalScore });

		// A loss counts and pays nothing.
		silver = profile.Silver;
		Assert.Null(Finish(GameStates.Lose, 0));
		Assert.Equal(1, level.Loses);
		Assert.Equal(silver, profile.Silver);
		Assert.Equal("Level01Normal_Lose", profile.LastSessionResult);
	}

	// Build_Pathable tiles 60 apart, joined when nearer than 80 as XMLMapLoader does, one way from S to F:
	//   S A .      two ways from S to J (through A or C), J the only way on,
	//   C J D      then two ways from J to F (through D or E).
	//   . E F
	static GraphPathFinder2<MapWaypointEntity> Crossing(out Node<MapWaypointEntity>[] n)
	{
		EngineHost.Reset();
		var tiles = new List<MapWaypointEntity>();
		foreach (var t in new[] { ("S", 0, 0, TileTypes.Start), ("A", 60, 0, TileTypes.Build_Pathable), ("C", 0, 60, TileTypes.Build_Pathable),
			("J", 60, 60, TileTypes.Build_Pathable), ("D", 120, 60, TileTypes.Build_Pathable), ("E", 60, 120, TileTypes.Build_Pathable), ("F", 120, 120, TileTypes.Finish) })
		{
			GameObject go = new GameObject(t.Item1);
			go.transform.position = new Vector3(t.Item2, 0, t.Item3);
			MapWaypointEntity tile = go.AddComponent<MapWaypointEntity>();
			tile.tileType = t.Item4;
			tiles.Add(tile);
		}
		Graph<MapWaypointEntity> graph = new GraphPathFinder<MapWaypointEntity>().InitWithNodes(tiles);
		var paths = new GraphPathFinder2<MapWaypointEntity>(graph.Nodes);
		paths.InitWays(new[] { new WaySL { index = 0, OrderedPaths = new[] { new PathSL("S", "F") } } });
		paths.UpdateLockedNodes();
		n = tiles.Select(t => paths.GetPathNodeByKey(t.name)).ToArray();
		return paths;
	}

	static string Route(VectorNode<MapWaypointEntity> from, bool preview)
	{
		string route = "";
		for (VectorNode<MapWaypointEntity> v = from; v != null; v = v.GetNextVector(preview))
			route += v.Node.stringKey;
		return route;
	}

	[Fact]
	public void ATileThatWouldCutEveryRouteIsLockedAndATowerLocksItsLastAlternative()
	{
		Node<MapWaypointEntity>[] n;
		GraphPathFinder2<MapWaypointEntity> paths = Crossing(out n);
		Assert.Equal("J", string.Concat(n.Where(x => x.isLockPath && x.Value.tileType == TileTypes.Build_Pathable).Select(x => x.stringKey)));

		// A tower on A leaves C the only way from S to J, so C locks; D and E still stand in for each other.
		n[1].Value.occupied = true;
		paths.UpdateAllPaths();
		paths.UpdateLockedNodes();
		Assert.Equal("CJ", string.Concat(n.Where(x => x.isLockPath && x.Value.tileType == TileTypes.Build_Pathable).Select(x => x.stringKey)));

		// Selling it frees C again.
		n[1].Value.occupied = false;
		paths.UpdateAllPaths();
		paths.UpdateLockedNodes();
		Assert.False(n[2].isLockPath);
	}

	[Fact]
	public void EnemiesRouteAroundTowersAndAPreviewLeavesTheLiveRouteAlone()
	{
		Node<MapWaypointEntity>[] n;
		GraphPathFinder2<MapWaypointEntity> paths = Crossing(out n);
		string live = Route(paths.GetVectorNode(n[0], n[6]), false);
		Assert.Equal(5, live.Length);
		char first = live[1], second = live[3];

		// Previewing towers on the tiles the route takes turns the preview route aside only.
		paths.UpdateAllPreviewPaths(new[] { n.First(x => x.stringKey[0] == first), n.First(x => x.stringKey[0] == second) });
		string preview = Route(paths.GetPreviewVectorNode(n[0], n[6]), true);
		Assert.Equal(5, preview.Length);
		Assert.DoesNotContain(first, preview);
		Assert.DoesNotContain(second, preview);
		Assert.Equal(live, Route(paths.GetVectorNode(n[0], n[6]), false));

		// Built for real, the live route turns aside the same way.
		n.First(x => x.stringKey[0] == first).Value.occupied = true;
		n.First(x => x.stringKey[0] == second).Value.occupied = true;
		paths.UpdateAllPaths();
		Assert.Equal(preview, Route(paths.GetVectorNode(n[0], n[6]), false));
	}

	static ModifierField Field(ModifierFieldTypes type, float value, ModifierValueTypes valueType = ModifierValueTypes.isRealValue)
	{
		return new ModifierField { modType = type, modValue = value, defaultValue = value, valueType = new ValueTypeSL { type = valueType } };
	}

	static float Health(GameEntity unit)
	{
		return unit.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
	}

	static T Unit<T>(string name, float health) where T : GameEntity
	{
		T unit = new GameObject(name).AddComponent<T>();
		unit.modifierComponent.ApplyModifier(new Modifier(new[] { Field(ModifierFieldTypes.Health, health) }), true);
		return unit;
	}

	// What a bullet does on a hit (BaseBulletEntity): an affect carrying the shot's modifier and abilities, applied to the target.
	static Affect Hit(GameEntity target, GameEntity source, Modifier shot, params AbilitySettingsSL[] abilities)
	{
		Affect affect = new GameObject("affect").AddComponent<Affect>();
		affect.InitializeAffect(shot, abilities.Select(a => (IAbility)Ability.CreateAbility(a)).ToList(), 1);
		affect.Activate();
		affect.ApplyToEntityBy(target, source);
		return affect;
	}

	[Fact]
	public void AttackAndConstantAbilitiesFireOnDamageOnlyAndPassiveOnesFromTheStart()
	{
		EngineHost.Reset();
		GameEntity tower = Unit<GameEntity>("tower", 1);
		// A poison (-10) that the shot carries joins a damaging hit for the Attack and Constant triggers, not a heal nor another trigger.
		float[] shots = { -20, -20, 20, -20 };
		AbilityTriggers[] triggers = { AbilityTriggers.Attack, AbilityTriggers.Constant, AbilityTriggers.Attack, AbilityTriggers.Hit };
		float[] health = { 20, 20, 70, 30 };
		for (int i = 0; i < shots.Length; i++)
		{
			GameEntity enemy = Unit<GameEntity>("enemy", 100);
			Hit(enemy, tower, new Modifier(new[] { Field(ModifierFieldTypes.Health, -50) }));
			Hit(enemy, tower, new Modifier(new[] { Field(ModifierFieldTypes.Health, shots[i]) }),
				new AbilitySettingsSL { abilityType = AbilityTypes.Dot, trigger = triggers[i], healthReal = -10 });
			Assert.Equal(health[i], Health(enemy));
		}

		// Armour (a passive Buff) works from the moment it is put on, with no hit to trigger it: damage is halved, a heal stops at full health.
		GameEntity armoured = Unit<GameEntity>("enemy", 100);
		Hit(armoured, tower, null, new AbilitySettingsSL { abilityType = AbilityTypes.Buff, trigger = AbilityTriggers.Passive, durationSeconds = -1, healthPercent = 50 });
		Hit(armoured, tower, new Modifier(new[] { Field(ModifierFieldTypes.Health, -20) }));
		Assert.Equal(90, Health(armoured));
		Hit(armoured, tower, new Modifier(new[] { Field(ModifierFieldTypes.Health, 30) }));
		Assert.Equal(100, Health(armoured));
	}

	[Fact]
	public void ADamageTypeChangesTheHitOnlyOnEnemiesThatHaveIt()
	{
		// A damage-type table in the game's own format whose entries halve (Air_Resist) or raise by half (Armored_Weak) a hit.
		GameBoot.Load("battlerules").SetResource("damagetypes", SerializeUtility.XmlStr2Obj("<DamageTypesSL name=\"damagetypes\"><data>"
			+ "<damageType><modifiers><modField modType=\"DamageType\" modValue=\"1\" damageBitFlag=\"Air_Resist\"><valueType>isPercent</valueType></modField>"
			+ "<modField modType=\"Health\" modValue=\"-50\"><valueType>isPercent</valueType></modField></modifiers></damageType>"
			+ "<damageType><modifiers><modField modType=\"DamageType\" modValue=\"1\" damageBitFlag=\"Armored_Weak\"><valueType>isPercent</valueType></modField>"
			+ "<modField modType=\"Health\" modValue=\"50\"><valueType>isPercent</valueType></modField></modifiers></damageType>"
			+ "</data></DamageTypesSL>", typeof(DamageTypesSL)));
		GameEntity tower = Unit<GameEntity>("tower", 1);
		DamageTypeBitFlags[] enemyTypes = { DamageTypeBitFlags.Ground_Resist, DamageTypeBitFlags.Air_Resist, DamageTypeBitFlags.Armored_Weak };
		float[] health = { 80, 90, 70 };
		for (int i = 0; i < enemyTypes.Length; i++)
		{
			BaseEnemyEntity enemy = Unit<BaseEnemyEntity>("enemy", 100);
			enemy.SetDamageBitType(enemyTypes[i]);
			// The shot's own limits: without them an affect keeps a hit within its first value (SaveToDefault).
			ModifierField shot = Field(ModifierFieldTypes.Health, -20);
			shot.minValue = -100;
			shot.damageTypes = new[] { new DamageTypeSL { type = DamageTypeBitFlags.Air_Resist }, new DamageTypeSL { type = DamageTypeBitFlags.Armored_Weak } };
			Hit(enemy, tower, new Modifier(new[] { shot }));
			Assert.Equal(health[i], Health(enemy));
		}
	}

	[Fact]
	public void ATimedSlowTakesHalfTheDefaultSpeedAndComesOffWhenItsTimeIsUp()
	{
		EngineHost.Reset();
		GameEntity tower = Unit<GameEntity>("tower", 1);
		GameEntity enemy = new GameObject("enemy").AddComponent<GameEntity>();
		enemy.modifierComponent.ApplyModifier(new Modifier(new[] { Field(ModifierFieldTypes.Health, 100), Field(ModifierFieldTypes.Speed, 10) }), true);
		Affect affect = Hit(enemy, tower, new Modifier(new[] { Field(ModifierFieldTypes.Health, -1) }),
			new AbilitySettingsSL { abilityType = AbilityTypes.Slowdown, trigger = AbilityTriggers.Attack, speedPercent = -50, durationSeconds = 2 });
		Func<float> speed = () => enemy.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
		Assert.Equal(5, speed());
		affect.abilityComponent.updateOnPauseState = true;
		float start = Time.time;
		while (Time.time - start < 1.9f)
			EngineHost.Step();
		Assert.Equal(5, speed());
		while (Time.time - start < 2.2f)
			EngineHost.Step();
		Assert.Equal(10, speed());
	}

	// A creep that leaves at the finish is no kill in the session's record, which the kill achievements count.
	[Fact]
	public void ACreepThatReachesTheFinishIsNoKill()
	{
		EngineHost.Reset();
		NewPlayer();
		GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
		new GameObject("WavesManager").AddComponent<WavesManager>();
		game.SessionState = new SessionState(ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal), 100, 20, new Card[0], new Card[0]);
		BaseEnemyEntity creep = Unit<BaseEnemyEntity>("creep", 100);
		creep.creepType = "n_small_creep";
		creep.waveState = new WaveState(new Wave(), null);
		creep.AddToKillList();
		Assert.DoesNotContain(game.SessionState.CreateSessionAction().Creeps, k => k.Kills > 0);
	}

	// From the player's start: the deck reads each card's price and cooldown from its own pooled entity, so an enchant
	// card played after the spell card is not left with the spell's cooldown (an enchant has no in-game price, CardParams).
	[Fact]
	public void AnEnchantCardKeepsNoCooldownOfTheSpellCardBeforeIt()
	{
		string[] win = File.ReadAllLines(PlayerProcess.Script("level01-win.txt"));
		string save = Path.Combine(Path.GetTempPath(), "battlerules-" + Guid.NewGuid().ToString("N"));
		string log = PlayerProcess.Play(win.Take(Array.IndexOf(win, "frames 1500")).Concat(new[] { "frames 5", "screen" }).ToArray(), save, 3000);
		Directory.Delete(save, true);
		int at = log.IndexOf("MapManager: enchanted Shoot_tower", StringComparison.Ordinal);
		Assert.True(at > 0);
		Assert.Equal("  label Label: ", log.Substring(log.IndexOf("sprite CardSprite: damage_enchant", at, StringComparison.Ordinal)).Split('\n')[1]);
	}

	// From the player's start with a gamepad plugged in: the level info window opened a second time is closed by one
	// Continue, which resumes the game once.
	[Fact]
	public void WithAPadTheLevelInfoWindowOpenedTwiceResumesOnce()
	{
		string info = "click HUDRoot/GUICamera/HUD/PANEL_InPlay/ControlsPanel/InfoButton", cont = "click HUDRoot/GUICamera/SessionLevelInfo(Clone)/ContinueButton";
		string save = Path.Combine(Path.GetTempPath(), "battlerules-" + Guid.NewGuid().ToString("N"));
		string log = PlayerProcess.Play(new[] { "joystick Gamepad", "frames 250", "click StartButton", "frames 55",
			"click PauseButton", info, cont, "frames 20", "click PauseButton", info, cont, "frames 20", "quit" }, save, 400);
		Directory.Delete(save, true);
		string second = log.Substring(log.LastIndexOf("clicked HUDRoot/GUICamera/HUD/PANEL_InPlay/ControlsPanel/InfoButton", StringComparison.Ordinal));
		Assert.Contains("clicked HUDRoot/GUICamera/SessionLevelInfo(Clone)/ContinueButton", second);
		Assert.Single(second.Split('\n'), line => line.StartsWith("GameManager: Resume", StringComparison.Ordinal));
	}
}
