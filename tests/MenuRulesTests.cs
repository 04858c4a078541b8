/*
 * Exercises the menu's game rules without any screen: each test boots the managers and loads the
 * default profile, then sends ProfileManager requests and checks the profile's money, collections,
 * decks, talents and loot. Ok runs a request and fails on any error, while ErrorId runs one and
 * returns its server error id, so each refusal is checked by its id and by an unchanged profile.
 * Add and Buffer put cards straight into the collection or the buffer, to set up a case without a
 * request.
 */
using System;
using System.IO;
using System.Linq;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;
using static GameBoot;

// The rules the menu screens rest on, through ProfileManager's requests to the offline server (MockServer and its processors)
// on a profile loaded from the default profile and the XML resources, as LaunchManager loads them.
public class MenuRulesTests
{
	/// <summary>
	/// Read through Instance on every use, so the value follows whatever manager the latest Boot
	/// created.
	/// </summary>
	static ProfileManager Manager { get { return ProfileManager.Instance; } }
	static Profile P { get { return ProfileManager.Instance.Profile; } }

	static Profile Boot()
	{
		Load("menurules");
		new GameObject("FacebookManager").AddComponent<FacebookManager>();
		Manager.SetupEmptyProfile();
		Ok(Manager.LoadProfile());
		// At Level01 the rarity upgrade stays closed; the rarity test moves progress to Level02 to
		// open it.
		P.ProgressLevel = "Level01Normal";
		return P;
	}

	static int ErrorId(ITransaction t)
	{
		ServerActionException error = Run(t).Error as ServerActionException;
		// Zero both when the request succeeded and when it failed with something other than a
		// server refusal, so a test expecting a refusal id fails in either case.
		return error == null ? 0 : error.Id;
	}

	static Card Add(Profile profile, Cards key, int evol, float fuse)
	{
		Card card = ProfileHelper.CreateCard(key);
		card.EvolLevel = evol;
		card.FuseLevel = fuse;
		// The card goes straight into the collection under its own Id, with no request, no charge
		// and no deck placement.
		profile.CurrentCollection.Add(card.Id, card);
		return card;
	}

	static Card Buffer(Profile profile, Cards key)
	{
		ProfileParts parts = ProfileParts.None;
		// The parts flags the helper reports are dropped, since nothing here saves them.
		return ProfileHelper.TryBufferingCard(ProfileHelper.CreateCard(key), profile, "Reward", false, ref parts);
	}

	[Fact]
	public void ShopSellsAtItsPriceInItsCurrencyAndOnlyWhatIsOnSale()
	{
		Profile profile = Boot();
		Card shopCard = profile.GeneralShop[Cards.Shoot_tower.ToString()];
		// The bought card lands in the buffer under the id the request returns, with the shop as
		// its source. Silver drops to 400, which from the 500 the fuse test starts from is a price
		// of 100, and the shop keeps its row.
		Card bought = profile.BufferCollection[Ok(Manager.BuyCard(shopCard))];
		Assert.Equal(400, profile.Silver);
		Assert.Equal(Cards.Shoot_tower, bought.Key);
		Assert.Equal("GeneralShop", bought.Source);
		Assert.True(profile.GeneralShop.ContainsKey(shopCard.Id));

		Card notOnSale = Card.Create(Cards.AOE_tower2);
		notOnSale.Id = "AOE_tower2";
		// The id is not a key of GeneralShop, so the buy is refused with 401 and nothing is
		// charged.
		Assert.Equal(401, ErrorId(Manager.BuyCard(notOnSale)));
		Assert.Equal(400, profile.Silver);
	}

	[Fact]
	public void MoneyCheckRefusesWhatThePlayerCannotPayAndLeavesRealMoneyToBilling()
	{
		Profile profile = Boot();
		profile.Silver = 100;
		profile.Gold = 1;
		// With 100 silver and 1 gold, the shop's Shoot_tower is affordable but AOE_magic and the
		// special shop's Silver1 are not. At 2 gold, Silver1 and the premium Gold1 pass, while the
		// creep card still fails.
		Assert.True(profile.EnoughtMoneyToBuy(profile.GeneralShop[Cards.Shoot_tower.ToString()]));
		Assert.False(profile.EnoughtMoneyToBuy(Cards.AOE_magic));
		Assert.False(profile.EnoughtMoneyToBuy(profile.SpecialShop[Cards.Silver1.ToString()]));
		profile.Gold = 2;
		Assert.True(profile.EnoughtMoneyToBuy(Cards.Silver1));
		Assert.True(profile.EnoughtMoneyToBuy(profile.PremiumShop[Cards.Gold1.ToString()]));
		Assert.False(profile.EnoughtMoneyToBuy(Cards.n_small_creep));
	}

	[Fact]
	public void TakingABufferedCardCollectsItByCategoryAndOnlyOnce()
	{
		Profile profile = Boot();
		Card tower = Buffer(profile, Cards.AOE_tower2);
		Card silver = Buffer(profile, Cards.Silver1);

		Card taken = profile.CurrentCollection[Ok(Manager.TakeCard(tower))];
		Assert.Equal(Cards.AOE_tower2, taken.Key);
		// A taken tower joins the collection only, not the tower deck, while the silver card is
		// paid out instead (500 to 600). A second take of the same card finds nothing in the
		// buffer and gets 301.
		Assert.DoesNotContain(profile.TowerDeck.Values, s => s.CardId == taken.Id);
		Ok(Manager.TakeCard(silver));
		Assert.Equal(600, profile.Silver);
		Assert.Empty(profile.BufferCollection);
		Assert.Equal(301, ErrorId(Manager.TakeCard(tower)));
	}

	[Fact]
	public void SellPaysTheSellPriceRefillsTheDeckSlotAndRefusesTheLastPermanentCopyBuffsAndUnknownCards()
	{
		Profile profile = Boot();
		// Marks the loaded resource row, so the copy left after the sale counts as the last
		// permanent one; each Boot loads the resources again.
		ResourceManager.Instance.CardResources[Cards.Shoot_tower].CardSL.lastIsPermanent = true;
		Card sold = profile.CurrentCollection["1"];
		Card copy = Add(profile, Cards.Shoot_tower, 1, 1f);
		// Card "1" sits in tower slot 0, and selling it pays 70 (500 to 570) and moves the copy
		// into the freed slot. A second sale of "1" gets 201, and the copy gets 202, as does the
		// buffered permit, which stays in the buffer with no silver paid.
		Ok(Manager.SellCard(sold));
		Assert.Equal(570, profile.Silver);
		Assert.False(profile.CurrentCollection.ContainsKey("1"));
		Assert.Equal(copy.Id, profile.TowerDeck[0].CardId);
		Assert.Equal(201, ErrorId(Manager.SellCard(sold)));
		Assert.Equal(202, ErrorId(Manager.SellCard(copy)));

		Card permit = Buffer(profile, Cards.Paid01_permit);
		Assert.Equal(202, ErrorId(Manager.SellCard(permit)));
		Assert.True(profile.BufferCollection.ContainsKey(permit.Id));
		Assert.Equal(570, profile.Silver);
	}

	[Fact]
	public void DeckHoldsAKeyOnceCountingTheRarityTwinAndChangeDeckKeepsTheChange()
	{
		Profile profile = Boot();
		// All three keys are refused at first, and once slot 1 is emptied AOE_tower2 is allowed,
		// so the card in that slot was what blocked it.
		Assert.False(profile.CanAddToDeck(Cards.Shoot_tower));
		Assert.False(profile.CanAddToDeck(Cards.AOE_tower2));
		Assert.False(profile.CanAddToDeck(Cards.AOE_magic));

		Card twin = Add(profile, Cards.AOE_tower2, 1, 1f);
		DeckSlot slot = profile.TowerDeck[1];
		slot.CardId = string.Empty;
		Assert.True(profile.CanAddToDeck(Cards.AOE_tower2));
		Assert.True(ProfileHelper.TryAddToDeck(twin, profile));
		Assert.Equal(twin.Id, slot.CardId);
		Ok(Manager.ChangedDeck(CardCategories.Tower, slot));

		DifferenceTreeNode saved;
		// The deck change is checked as saved: the stored difference tree is applied to a fresh
		// empty profile, and slot 1 must come back holding the twin.
		Assert.True(ProfileStorage.Instance.TryLoad(out saved));
		Profile reloaded = Manager.CreateEmptyProfile();
		Updater.Update(saved, reloaded);
		Assert.Equal(twin.Id, reloaded.TowerDeck[1].CardId);
	}

	[Fact]
	public void FuseStopsAtTheRarityLevelLimitAndChargesOnlyTheCardsItConsumed()
	{
		Profile profile = Boot();
		Card target = profile.CurrentCollection["2"];
		Card inDeck = profile.CurrentCollection["1"];
		// Six sources: card "1" from deck slot 0 plus five new Shoot_tower copies. The fuse stops
		// at level 5, so sources[5] is left unused: it stays in the collection and takes slot 0,
		// while target "2"'s slot 1 is left empty. The charge is 60 silver, and the forecast gave
		// the same level as the real fuse.
		Card[] sources = new[] { inDeck }.Concat(Enumerable.Range(0, 5).Select(i => Add(profile, Cards.Shoot_tower, 1, 1f))).ToArray();

		Card forecast = ForgeHelper.GetFuseForecastCard(target, sources.ToList());
		Card result = profile.BufferCollection[Ok(Manager.FuseCard(target, sources))];
		Assert.Equal(5f, result.FuseLevel);
		Assert.Equal(result.FuseLevel, forecast.FuseLevel);
		Assert.Equal(target.Key, result.Key);
		Assert.True(result.Status.CheckBit(CardStatusFlags.ForgeReady) && result.Status.CheckBit(CardStatusFlags.New));
		Assert.Equal(500 - 60, profile.Silver);
		Assert.False(profile.CurrentCollection.ContainsKey(target.Id));
		Assert.Equal(new[] { sources[5].Id }, profile.CurrentCollection.Values.Where(c => c.Key == Cards.Shoot_tower).Select(c => c.Id));
		Assert.Equal(sources[5].Id, profile.TowerDeck[0].CardId);
		Assert.Equal(string.Empty, profile.TowerDeck[1].CardId);
	}

	[Fact]
	public void EvolutionAddsLevelsUpToThreeWithTheTwoOnTwoBonusAndAMirrorCountsAsLevelOne()
	{
		Profile profile = Boot();
		profile.Silver = 1000;
		Card one = Add(profile, Cards.Shoot_tower, 1, 2f);
		// Card "1" with a level-1 copy at fuse 2 gives level 2 at fuse 2 with no bonus, for 200
		// silver (1000 to 800), and its deck slot is left with no card.
		Card result = profile.BufferCollection[Ok(Manager.EvolutionCard(profile.CurrentCollection["1"], one))];
		Assert.Equal(2, result.EvolLevel);
		Assert.Equal(2f, result.FuseLevel);
		Assert.Equal(0f, result.EvolBonus);
		Assert.Equal(800, profile.Silver);
		Assert.Null(profile.TowerDeck[0].Card);

		// Two level-2 cards give level 3 with a bonus of 50 for 300 silver. A level-2 card with
		// the mirror also gives 3, so the mirror counts as 1, with no bonus, for another 300.
		// Silver goes 1000, 800, 500, 200.
		Card twoOnTwo = profile.BufferCollection[Ok(Manager.EvolutionCard(Add(profile, Cards.AOE_tower, 2, 1f), Add(profile, Cards.AOE_tower, 2, 1f)))];
		Assert.Equal(3, twoOnTwo.EvolLevel);
		Assert.Equal(50f, twoOnTwo.EvolBonus);
		Assert.Equal(500, profile.Silver);

		Card mirrored = profile.BufferCollection[Ok(Manager.EvolutionCard(Add(profile, Cards.AOE_tower, 2, 1f), Add(profile, Cards.Rarity_mirror, 0, 1f)))];
		Assert.Equal(Cards.AOE_tower, mirrored.Key);
		Assert.Equal(3, mirrored.EvolLevel);
		Assert.Equal(0f, mirrored.EvolBonus);
		Assert.Equal(200, profile.Silver);
		Assert.True(mirrored.Status.CheckBit(CardStatusFlags.ForgeReady) && mirrored.Status.CheckBit(CardStatusFlags.New));
	}

	[Fact]
	public void RarityUpgradeOpensAtItsLevelKeepsTheLevelsUnderTheNextRarityKeyAndRefusesTheTopRarity()
	{
		Profile profile = Boot();
		Assert.False(profile.RarityUpgradeOpened());
		profile.ProgressLevel = "Level02Normal";
		Assert.True(profile.RarityUpgradeOpened());
		Card target = Add(profile, Cards.AOE_tower, 3, 2.5f);
		Card upgrade = Add(profile, Cards.Rarity_to_Unique, 0, 1f);
		Assert.True(upgrade.Params.CanUpgradeTarget(target));
		Assert.False(upgrade.Params.CanUpgradeTarget(profile.CurrentCollection["2"]));
		// The forge's offer for the target's rarity is the stone, at its shop price.
		Card offer = ProfileHelper.GetBuyOfferCard("RarityUpgrade" + target.Params.Rarity, profile);
		Assert.Equal(Cards.Rarity_to_Unique, offer.Key);
		Assert.Equal(500, offer.Params.PriceInShop);

		// The stone turns AOE_tower into the next-rarity key AOE_tower2 and keeps evolution 3 and
		// fuse 2.5. It spends the 500 silver the offer priced it at and uses up both cards.
		Card result = profile.BufferCollection[Ok(Manager.RarityUpgradeCard(target, new[] { upgrade }))];
		Assert.Equal(Cards.AOE_tower2, result.Key);
		Assert.Equal(3, result.EvolLevel);
		Assert.Equal(2.5f, result.FuseLevel);
		Assert.True(result.Status.CheckBit(CardStatusFlags.New) && result.Status.CheckBit(CardStatusFlags.NotVisited));
		Assert.Equal(0, profile.Silver);
		Assert.False(profile.CurrentCollection.ContainsKey(target.Id) || profile.CurrentCollection.ContainsKey(upgrade.Id));

		Card top = Add(profile, Cards.AOE_tower2, 3, 1f);
		Card[] another = { Add(profile, Cards.Rarity_to_Unique, 0, 1f) };
		int cards = profile.CurrentCollection.Count;
		// AOE_tower2 has no higher rarity, so the request fails, with any non-zero id accepted,
		// and no card or silver is taken.
		Assert.NotEqual(0, ErrorId(Manager.RarityUpgradeCard(top, another)));
		Assert.Equal(cards, profile.CurrentCollection.Count);
		Assert.Equal(0, profile.Silver);
	}

	[Fact]
	public void TalentIsUnlockedThenBoughtForItsPricesAndTheCardLimitTalentRaisesTheLimit()
	{
		Profile profile = Boot();
		Talent talent = profile.Talents["3"];
		Assert.Equal(TalentState.Lock, talent.Status);
		// Unlocking talent "3" costs gold and leaves it at level 0. Buying it raises it to level 1
		// for more gold (15 to 10) and lifts the card limit to 50, while an unknown key gets 401.
		Ok(Manager.UnlockTalent(talent));
		Assert.Equal(TalentState.Unlock, talent.Status);
		Assert.Equal(0, talent.Level);
		Assert.Equal(15, profile.Gold);

		Ok(Manager.BuyTalent(talent));
		Assert.Equal(TalentState.Opened, talent.Status);
		Assert.Equal(1, talent.Level);
		Assert.Equal(10, profile.Gold);
		Assert.Equal(50, profile.CardLimit);

		Assert.Equal(401, ErrorId(Manager.BuyTalent(new Talent { Key = "NoSuchTalent" })));
	}

	[Fact]
	public void ALevelUpUnlocksTheTalentsItsLevelAllowsAndTheTalentsPanelMarksThemSeen()
	{
		Profile profile = Boot();
		// One Experience1 card does not raise the level past 1. The second reaches level 2, brings
		// gold to 21, sets NewTalents and unlocks every talent. Run, not Ok, sends the panel
		// request, so its result is not checked, only that entering the panel clears the flag and
		// opens every talent.
		Ok(Manager.TakeCard(Buffer(profile, Cards.Experience1)));
		Assert.Equal(1, profile.Level);
		Assert.All(profile.Talents.Values, t => Assert.Equal(TalentState.Lock, t.Status));

		Ok(Manager.TakeCard(Buffer(profile, Cards.Experience1)));
		Assert.Equal(2, profile.Level);
		Assert.Equal(21, profile.Gold);
		Assert.True(profile.CheckFlag(FlagProperties.NewTalents));
		Assert.All(profile.Talents.Values, t => Assert.Equal(TalentState.Unlock, t.Status));

		Run(Manager.PanelEnter("TalentsPanel"));
		Assert.False(profile.CheckFlag(FlagProperties.NewTalents));
		Assert.All(profile.Talents.Values, t => Assert.Equal(TalentState.Opened, t.Status));
	}

	[Fact]
	public void DailyBonusCardIsTakenFromTheDailyLootAndCompletingItLeavesTheGameLoot()
	{
		Profile profile = Boot();
		// With no daily loot the take is refused with 500; a daily holding one Silver1 card and an
		// empty game loot are then set up.
		Assert.Equal(500, ErrorId(Manager.LootTakeCard("none", LootTypes.LootGame, true)));
		profile.Daily = new Loot { Type = LootTypes.LootGame };
		Card day = ProfileHelper.CreateCard(Cards.Silver1);
		profile.Daily.Cards.Add(day.Id, day);
		profile.Loot = new Loot { Type = LootTypes.LootGame };

		// The taken card gets a new id in the buffer and the daily is left empty, and completing
		// the loot then drops the daily but keeps the game loot.
		Card taken = profile.BufferCollection[Ok(Manager.LootTakeCard(day.Id, LootTypes.LootGame, true))];
		Assert.Equal(Cards.Silver1, taken.Key);
		Assert.NotEqual(day.Id, taken.Id);
		Assert.Empty(profile.Daily.Cards);

		Ok(Manager.LootComplete(true));
		Assert.Null(profile.Daily);
		Assert.NotNull(profile.Loot);
	}
}
