using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.statistics;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.xml;
using UnityEngine;
using Xunit;

// The rules the other game modes rest on, through the offline server's processors on a new player's profile:
// survival and event stages, paid entry, the arena stacks and deck, random levels and the loot.
public class ModesRulesTests
{
	static Profile NewPlayer() { return GameBoot.NewPlayer("modes"); }

	static ReturnActionResult Run(IActionProcessor processor, ServerAction action)
	{
		return (ReturnActionResult)processor.Process(action);
	}

	static StageAction Stage(ServerActionTypes type, string level, GameModes mode, int index)
	{
		return new StageAction { Type = type, LevelKey = level, Mode = mode, StageIndex = index };
	}

	// The session's own record of a level, ended as the HUD ends it, through the processor ProfileManager.SessionOver picks.
	static SessionReward Session(IActionProcessor processor, LevelStatistic ls, GameStates result, int waves, int life = 0)
	{
		var state = new SessionState(ls, 100, 20, new Card[0], new Card[0]);
		state.SetWaves(waves);
		state.Over(result, 0, life, 0);
		var answer = (SessionActionResult)processor.Process(state.CreateSessionAction());
		Assert.True(answer.Error == null, "" + processor.GetType().GetProperty("Exception").GetValue(processor));
		return answer.Return;
	}

	[Fact]
	public void SurvivalStagesLootTheirOwnDropAndALossPaysOnlyOnceTheFirstStageIsHeld()
	{
		Profile profile = NewPlayer();
		LevelStatistic ls = profile.GetLevelStatistic("Survival01", GameModes.Survival);
		var stages = new SurvivalStageCompletedActionProcessor();
		// Stage 1's drop is group 2 (Medium); stage 0's would be group 1 (Light).
		Assert.Null(Run(stages, Stage(ServerActionTypes.SurvivalStageCompleted, "Survival01", GameModes.Survival, 1)).Error);
		Assert.Equal(new object[] { LootTypes.LootGame, LootKinds.Medium }, new object[] { profile.Loot.Type, profile.Loot.Kind });
		Loot loot = profile.Loot;
		Assert.Equal(666, Run(stages, Stage(ServerActionTypes.SurvivalStageCompleted, "Survival01", GameModes.Survival, 2)).Error.Id);
		Assert.Same(loot, profile.Loot);

		// Stage 0 holds 2 waves: a loss after 1 wave pays nothing, after 2 it pays 10 + 5 a wave; a win adds the life bonuses.
		Assert.Null(Session(new SurvivalSessionOverActionProcessor(), ls, GameStates.Lose, 1));
		Assert.Equal(0, profile.Silver);
		SessionReward lost = Session(new SurvivalSessionOverActionProcessor(), ls, GameStates.Lose, 2);
		Assert.Equal(new[] { 2, 20, 0 }, new[] { lost.Stars, lost.BaseSilver, lost.LifeSilver });
		Assert.True(profile.Silver >= 20);
		SessionReward won = Session(new SurvivalSessionOverActionProcessor(), ls, GameStates.Win, 3, 20);
		Assert.Equal(new[] { 3, 25, 7 }, new[] { won.Stars, won.BaseSilver, won.LifeSilver });
		Assert.Equal(new[] { 3, 2, 1 }, new[] { ls.Stars, ls.Loses, ls.Wins });
	}

	[Fact]
	public void EventStagesBufferTheirDropAndEveryEndPaysButOnlyTheBestScoreCountsAsEventScore()
	{
		Profile profile = NewPlayer();
		LevelStatistic ls = profile.GetLevelStatistic("Event01", GameModes.Event);
		var stages = new EventStageCompletedActionProcessor();
		ReturnActionResult stage = Run(stages, Stage(ServerActionTypes.EventStageCompleted, "Event01", GameModes.Event, 0));
		Assert.Null(stage.Error);
		Assert.Equal("1", stage.Return);
		Assert.Single(profile.BufferCollection.Values, c => c.Source == "Event01Event");
		Assert.Equal(666, Run(stages, Stage(ServerActionTypes.EventStageCompleted, "Event01", GameModes.Event, 1)).Error.Id);
		Assert.Single(profile.BufferCollection.Values);

		// Leaving pays nothing; a loss pays its waves; a better win adds only its gain to EventScore, never to Score.
		Assert.Null(Session(new EventSessionOverActionProcessor(), ls, GameStates.Exit, 1));
		SessionReward lost = Session(new EventSessionOverActionProcessor(), ls, GameStates.Lose, 1);
		Assert.Equal(new[] { 15, 45, 45 }, new[] { profile.Silver, lost.TotalScore, profile.EventScore });
		SessionReward won = Session(new EventSessionOverActionProcessor(), ls, GameStates.Win, 2, 20);
		Assert.True(won.NewHighScore && won.BaseSilver == 20 && won.LifeSilver > 0 && won.TotalScore > 45);
		Assert.Equal(new[] { won.TotalScore, 0, 3, 2 }, new[] { profile.EventScore, profile.Score, ls.GamesCount, ls.Stars });
		Assert.False(Session(new EventSessionOverActionProcessor(), ls, GameStates.Lose, 1).NewHighScore);
		Assert.Equal(won.TotalScore, profile.EventScore);
	}

	[Fact]
	public void PaidEntryNeedsTheEventBuffAndItsPriceAndThePermitItBuysOpensTheLevelWhileTheEventLasts()
	{
		Profile profile = NewPlayer();
		LevelStatistic ls = profile.GetLevelStatistic("Event01", GameModes.Event);
		Currency currency;
		Assert.Equal(1, profile.GetLevelPrice(ls, out currency));
		Assert.Equal(Currency.Gold, currency);
		Assert.False(profile.EnoughtMoneyToEnter(ls));
		Assert.False(profile.EventLevelPermitted(ls));
		Assert.Null(profile.GetLevelCard(ls));

		// The server's event sells the level's permit for 300 silver from Level01 on (SyncManager hands it to UpdateBuffs).
		var buffs = new UpdateBuffsActionProcessor();
		var paidLevel = new ServerEventStatus { name = "paidLevel1", enabled = true, item = Cards.Paid01_permit, currency = Currency.Silver, price = 300,
			endTime = (long)(DateTime.UtcNow.AddHours(1) - new DateTime(1970, 1, 1)).TotalMilliseconds, minProgress = "Level01Normal" };
		Assert.Null(Run(buffs, new ServerEventAction(new[] { paidLevel })).Error);
		Assert.Equal(1, profile.GetLevelPrice(ls, out currency));
		profile.ProgressLevel = "Level01Normal";
		Assert.Equal(300, profile.GetLevelPrice(ls, out currency));
		Assert.Equal(Currency.Silver, currency);
		profile.Silver = 299;
		Assert.False(profile.EnoughtMoneyToEnter(ls));
		profile.Silver = 300;
		Assert.True(profile.EnoughtMoneyToEnter(ls));

		// Paying (LevelInfoPanelController.PayLevel_Done) charges the price, then the level's card goes to the buffer and is taken.
		Assert.Null(Run(new PayLevelActionProcessor(), new ParamAction(ServerActionTypes.PayLevel, ls.LevelKey + ls.Mode)).Error);
		Assert.Equal(0, profile.Silver);
		Card permit = profile.GetLevelCard(ls);
		profile.BufferCollection.Add(permit.Id, permit);
		Assert.Null(Run(new TakeCardActionProcessor(), new ParamAction(ServerActionTypes.TakeCard, permit.Id)).Error);
		Assert.True(profile.EventLevelPermitted(ls));

		// Once the event is over the permit no longer opens the level and the level's own price is back.
		paidLevel.enabled = false;
		Run(buffs, new ServerEventAction(new[] { paidLevel }));
		Assert.False(profile.EventLevelPermitted(ls));
		Assert.Equal(1, profile.GetLevelPrice(ls, out currency));
	}

	[Fact]
	public void ArenaStacksOpenBitByBitDropsAreCountedAndTakingOneClearsTheDealIntoTheDeck()
	{
		Profile profile = NewPlayer();
		var arena = new ArenaActionProcessor();
		Assert.Equal(0b00111, profile.ArenaMGOpenStackMask("Arena01"));
		Assert.Null(Run(arena, new ArenaAction(ServerActionTypes.OpenArenaStack, "3", "Arena01")).Error);
		Assert.Equal(0b01111, profile.ArenaMGOpenStackMask("Arena01"));
		Run(arena, new ArenaAction(ServerActionTypes.OpenArenaStack, "-1", "Arena01"));
		Assert.Equal(666, Run(arena, new ArenaAction(ServerActionTypes.OpenArenaStack, "x", "Arena01")).Error.Id);
		Assert.Equal(0b01111, profile.ArenaMGOpenStackMask("Arena01"));

		Cards[] deal = Enumerable.Repeat(Cards.Shoot_tower, 5).ToArray();
		for (int i = 0; i < deal.Length; i++)
			Assert.Null(Run(arena, new ArenaAction(ServerActionTypes.DropArenaCard, i.ToString(), deal[i], 1, 1, "Arena01")).Error);
		Assert.Equal(Enumerable.Range(0, 5).Select(i => "Arena01" + Constants.ARENA_MG_DROP_POSTFIX + i),
			profile.GetArenaCollectionCards("Arena01" + Constants.ARENA_MG_DROP_POSTFIX).Select(c => c.Source));
		ArenaCardSL[] cards = ResourceManager.Instance.ArenaCards.items;
		// The arrow tower has dropped as often as arena_cards.xml allows (5); the others may still drop.
		Assert.Equal(cards.Select(c => c.key != Cards.Shoot_tower), cards.Select(c => profile.CardDropExists(c, "Arena01")));

		Assert.Null(Run(arena, new ArenaAction(ServerActionTypes.TakeArenaCard, Cards.AOE_tower, 1, 2, "Arena01")).Error);
		Card taken = Assert.Single(profile.Arena.CardCollection.Values);
		Assert.Equal(new object[] { Cards.AOE_tower, "Arena01", 2f }, new object[] { taken.Key, taken.Source, taken.FuseLevel });
		Assert.Same(taken, profile.Arena.TowerDeck[0].Card);
		Assert.Equal(Constants.ARENA_MG_OPEN_STACK_MASK, profile.ArenaMGOpenStackMask("Arena01"));
	}

	[Fact]
	public void ArenaDeckIsReadyOnlyWhenFullBelongsToOneLevelAndResetEmptiesIt()
	{
		Profile profile = NewPlayer();
		var arena = new ArenaActionProcessor();
		Action<Cards> take = key => Assert.Null(Run(arena, new ArenaAction(ServerActionTypes.TakeArenaCard, key, 1, 1, "Arena01")).Error);
		take(Cards.Shoot_tower);
		take(Cards.AOE_tower);
		Assert.Equal(CardCategories.Magic, profile.ArenaMGDropCategory());
		take(Cards.AOE_magic);
		Assert.Equal(CardCategories.Tower, profile.ArenaMGDropCategory());
		foreach (Cards key in new[] { Cards.Shoot_tower, Cards.AOE_tower, Cards.Shoot_tower })
			take(key);
		Assert.False(profile.ArenaDeckPrepared("Arena01"));
		take(Cards.AOE_magic);
		Assert.True(profile.ArenaDeckPrepared("Arena01"));
		take(Cards.AOE_tower);
		Assert.Equal(8, profile.Arena.CardCollection.Count);

		// Another arena's level empties the deck; coming back refills it from this level's cards.
		profile.ValidateArenaDeckForLevel("Arena02");
		Assert.All(profile.Arena.TowerDeck.Order.Concat(profile.Arena.MagicDeck.Order), s => Assert.Null(s.Card));
		profile.ValidateArenaDeckForLevel("Arena01");
		Assert.True(profile.ArenaDeckPrepared("Arena01"));

		Run(arena, new ArenaAction(ServerActionTypes.DropArenaCard, "0", Cards.AOE_tower, 1, 1, "Arena01"));
		Assert.Null(Run(arena, new ArenaAction(ServerActionTypes.ResetArenaDeck, "Arena01")).Error);
		Assert.Empty(profile.GetArenaCollectionCards("Arena01", CardCategories.None));
		Assert.Empty(profile.GetArenaDropCounters("Arena01"));
		Assert.False(profile.ArenaDeckPrepared("Arena01"));
	}

	[Fact]
	public void RandomLevelWinPaysLootsAndRenewsItsGrindALossOnlyCounts()
	{
		Profile profile = NewPlayer();
		// Opening Level02 (SessionOver) makes its satellite grind, which the way back to the menu builds (LevelManager).
		Assert.True(GrindsHelper.TryGenerateGrinds(profile.GetLevelStatistic("Level02", GameModes.Normal), profile, false));
		LevelStatistic grind = profile.GetLevelStatistic("Level02", GameModes.RandomEasy);
		Assert.Null(grind.LevelSL);
		GrindsHelper.UpdateGrinds(profile, true);
		Assert.Equal("Random01_map", grind.LevelSL.mapFile);
		Assert.InRange(grind.LevelSL.gold, 100, 120);
		Assert.InRange(grind.LevelSL.waves.OrderedWaves.Length, 2, 4);

		int silver = profile.Silver;
		profile.Loot = null;
		Session(new SessionGrindOverActionProcessor(), grind, GameStates.Lose, 1);
		Assert.Equal(new object[] { 1, silver, null }, new object[] { grind.Loses, profile.Silver, profile.Loot });
		Assert.Same(grind, profile.GetLevelStatistic("Level02", GameModes.RandomEasy));

		// 40 silver and 50 exp, +1% a life and +10% for all 20 lives; the level's drop group makes the loot.
		SessionReward won = Session(new SessionGrindOverActionProcessor(), grind, GameStates.Win, 3, 20);
		Assert.Equal(new[] { 40, 12, 50, 15 }, new[] { won.BaseSilver, won.BonusSilver, won.BaseExp, won.BonusExp });
		Assert.True(profile.Silver >= silver + 52);
		Assert.Equal(new object[] { LootTypes.LootGame, LootKinds.Light }, new object[] { profile.Loot.Type, profile.Loot.Kind });
		LevelStatistic renewed = profile.GetLevelStatistic("Level02", GameModes.RandomEasy);
		Assert.NotSame(grind, renewed);
		GrindsHelper.UpdateGrinds(profile, true);
		Assert.NotNull(renewed.LevelSL);
	}

	[Fact]
	public void GrindMapIsDrawnFromAllTheRandomLevelsFreeMaps()
	{
		NewPlayer();
		// randomlevels.xml holds one map; a second copy of it under another key and scene makes the draw visible.
		RandomMapSL second = SerializeUtility.XmlStr2Obj<RandomMapsSL>((string)new GetStaticResourceActionProcessor().Process(new ParamAction { Param = "randomlevels" })).maps[0];
		second.key = second.sceneName = "Random02";
		ResourceManager.Instance.RandomLevels.maps = ResourceManager.Instance.RandomLevels.maps.Append(second).ToArray();
		ResourceManager.Instance.Randoms.GetLevel("Level02", GameModes.RandomEasy).randomMaps = new[] { "Random01", "Random02" };
		var drawn = Enumerable.Range(0, 30).Select(i => GrindsHelper.GenerateGrindLevelSL("Level02", GameModes.RandomEasy, null).sceneName).ToList();
		Assert.Contains("Level01", drawn);
		Assert.Contains("Random02", drawn);
		Assert.Equal("Random02", GrindsHelper.GenerateGrindLevelSL("Level02", GameModes.RandomEasy, new List<string> { "Random01" }).sceneName);

		// With more gold than any creep can answer, each wave takes the nearest creep at its fastest spawn.
		RandomSL random = ResourceManager.Instance.Randoms.GetLevel("Level02", GameModes.RandomEasy);
		random.start_gold_min = random.start_gold_max = 100000;
		Assert.All(GrindsHelper.GenerateGrindLevelSL("Level02", GameModes.RandomEasy, null).waves.OrderedWaves,
			wave => Assert.Equal(wave.waveCreep.randomRules.spawnTimeMin, wave.spawnTimer));
	}

	[Fact]
	public void LootCardsAreTakenOneByOneOrAllAtOnceAndOneMoreBoosterIsBoughtAfresh()
	{
		Profile profile = NewPlayer();
		Assert.Equal(500, Run(new LootTakeCardActionProcessor(), new ParamAction(ServerActionTypes.LootTakeCard, "1")).Error.Id);
		Assert.Equal(500, Run(new LootTakeAllActionProcessor(), new ServerAction(ServerActionTypes.LootTakeAll)).Error.Id);

		// The general shop's booster opens its loot when bought.
		Card booster = profile.GeneralShop[Cards.Booster_1.ToString()];
		profile.Gold = 20;
		Assert.Null(Run(new BuyCardActionProcessor(), new ParamAction(ServerActionTypes.BuyCard, booster.Id)).Error);
		Loot loot = profile.Loot;
		Assert.Equal(new object[] { 10, LootTypes.Booster, LootKinds.Large, booster }, new object[] { profile.Gold, loot.Type, loot.Kind, loot.LastBoster });
		int count = loot.Cards.Count;

		// Take one: the card leaves the loot for the buffer under a new id; the daily actions read the daily loot only.
		Card first = loot.Cards.Values.First(c => c.Key != Cards.Experience1);
		Assert.Equal(500, Run(new LootTakeCardActionProcessor(), new ParamAction(ServerActionTypes.DailyOpenCard, first.Id)).Error.Id);
		ReturnActionResult one = Run(new LootTakeCardActionProcessor(), new ParamAction(ServerActionTypes.LootOpenCard, first.Id));
		Assert.NotEqual(first.Id, one.Return);
		Assert.Equal(first.Key, profile.BufferCollection[one.Return].Key);
		Assert.Equal(count - 1, loot.Cards.Count);
		Assert.False(loot.Cards.ContainsKey(first.Id));

		// One more booster (LootMiniGameManager.DialogBuy_ReturnResult): take all that is left, then buy the last booster again.
		int exp = profile.Exp;
		Assert.Null(Run(new LootTakeAllActionProcessor(), new ServerAction(ServerActionTypes.LootTakeAll)).Error);
		Assert.Null(profile.Loot);
		Assert.Equal(exp + 50, profile.Exp);
		int gold = profile.Gold;
		Assert.Null(Run(new BuyCardActionProcessor(), new ParamAction(ServerActionTypes.BuyCard, loot.LastBoster.Id)).Error);
		Assert.Equal(gold - 10, profile.Gold);
		Assert.NotSame(loot, profile.Loot);
		Assert.Equal(LootTypes.Booster, profile.Loot.Type);

		// Completing the daily loot leaves this one; completing this one ends it.
		profile.Daily = ProfileHelper.CreateLoot(1, LootTypes.LootGame, false, "Daily");
		Run(new LootCompleteActionProcessor(), new ServerAction(ServerActionTypes.DailyComplete));
		Assert.Null(profile.Daily);
		Assert.NotNull(profile.Loot);
		Run(new LootCompleteActionProcessor(), new ServerAction(ServerActionTypes.LootComplete));
		Assert.Null(profile.Loot);
	}

	[Fact]
	public void ChestLootFishesAFreshCopyOfTheBestOwnedCard()
	{
		Profile profile = NewPlayer();
		// No group in random_groups.xml fishes; the chest's group 2 always fishes here.
		ResourceManager.Instance.RandomGroups.GetGroup(2).fishingPercent = 100;
		Card owned = ProfileHelper.CreateCard(Cards.AOE_tower);
		owned.Status = 1 << CardStatusFlags.UnseenCard | 1 << CardStatusFlags.InDeck;
		profile.CurrentCollection.Add(owned.Id, owned);
		Card chest = Card.Create(Cards.Small_chest);
		chest.Id = chest.Key.ToString();
		profile.GeneralShop.Add(chest.Id, chest);
		profile.Silver = 250;
		Assert.Null(Run(new BuyCardActionProcessor(), new ParamAction(ServerActionTypes.BuyCard, chest.Id)).Error);
		Card fished = profile.Loot.Cards[profile.Loot.Sequence.Last()];
		Assert.Equal(Cards.AOE_tower, fished.Key);
		Assert.NotEqual(owned.Id, fished.Id);
		// Bought loot may overflow the collection: every card, the fished one too, carries that bit alone.
		Assert.All(profile.Loot.Cards.Values, c => Assert.Equal(1 << CardStatusFlags.UpgradeBooster, c.Status));
	}
}
