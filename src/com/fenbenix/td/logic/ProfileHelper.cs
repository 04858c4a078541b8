/*
 * Static helpers that change a player profile: currency and experience, card creation with clamped
 * evolution and fuse levels, deck placement, weighted random card drops and loot building.
 * TryBufferingCard puts clones of rewards into BufferCollection. CollectCard applies a card in one
 * of two ways. Persistent cards are cloned into CurrentCollection and a deck slot, and the clone
 * is returned. Consumables such as gold, silver, experience, buffs, chests and boosters are
 * applied and their buffer entry is removed. Random drops start at GenerateCards, whose rolled-key
 * set is shared through nested groups and rarity pools so that repeats are avoided until a pool
 * runs out. Mutating methods OR flags into a ref ProfileParts mask naming the changed profile
 * sections, and much state is read from the ResourceManager and ProfileManager singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.randomgroups;
using com.fenbenix.td.achieve;
using com.fenbenix.td.talents;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.logic
{
	public static class ProfileHelper
	{
		/// <summary>
		/// Adds value to the chosen currency field, so a negative value subtracts. A currency other
		/// than Gold, Silver or Real leaves the profile unchanged.
		/// </summary>
		public static void AddMoney(int value, Currency currency, Profile targetProfile)
		{
			switch (currency)
			{
				case Currency.Gold:
					targetProfile.Gold += value;
					break;
				case Currency.Silver:
					targetProfile.Silver += value;
					break;
				case Currency.Real:
					targetProfile.Real += value;
					break;
			}
		}

		/// <summary>
		/// Each call gives the card a new GUID string Id, so cards made from the same key never
		/// share a key in collections, buffers or loot.
		/// </summary>
		public static Card CreateCard(Cards key)
		{
			Card res = Card.Create(key);
			res.Id = System.Guid.NewGuid().ToString();
			return res;
		}

		/// <summary>
		/// Clamps to the range 1 to the rarity's levelLimit. With levelLimit 10, an input of 0.5
		/// stores 1 and 12 stores 10. Only Tower and Magic cards with a rarity accept the value;
		/// others are untouched and get false. True means a value was stored, even if it was
		/// clamped.
		/// </summary>
		public static bool TrySetFuseLevel(Card card, float fuseLevel)
		{
			if (card.Params.Rarity != CardRarity.None && (card.Params.Category == CardCategories.Tower || card.Params.Category == CardCategories.Magic))
			{
				if (fuseLevel < 1f)
				{
					card.FuseLevel = 1f;
				}
				else if (fuseLevel > card.Params.RaritySetting.levelLimit)
				{
					card.FuseLevel = card.Params.RaritySetting.levelLimit;
				}
				else
				{
					card.FuseLevel = fuseLevel;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same pattern for evolution, but for Tower cards with a rarity only, clamped to 0..3, so
		/// -2 stores 0 and 5 stores 3.
		/// </summary>
		public static bool TrySetEvolLevel(Card card, int evolLevel)
		{
			if (card.Params.Rarity != CardRarity.None && card.Params.Category == CardCategories.Tower)
			{
				if (evolLevel < 0)
				{
					evolLevel = 0;
				}
				else if (evolLevel > 3)
				{
					evolLevel = 3;
				}
				
				card.EvolLevel = evolLevel;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Chooses TowerDeck or MagicDeck by category; other categories, and keys the profile's
		/// CanAddToDeck rejects, give false. The card's Id is written into the first slot in
		/// deck.Order whose Card is null. A full deck gives false and changes nothing.
		/// </summary>
		public static bool TryAddToDeck(Card card, Profile profile)
		{

			Deck deck = null;
			if (card.Params.Category == CardCategories.Tower)
			{
				deck = profile.TowerDeck;
			}
			else if (card.Params.Category == CardCategories.Magic)
			{
				deck = profile.MagicDeck;
			}

			if (deck == null || !profile.CanAddToDeck(card.Key))
			{
				return false;
			}

			
			foreach (var slot in deck.Order)
			{
				if (slot.Card == null)
				{
					slot.CardId = card.Id;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Clears the CardId of the slot that GetDeckWithCard finds. Only the deck reference is
		/// dropped; the card itself stays wherever it is held.
		/// </summary>
		public static bool TryRemoveCardFromDeck(Card card, Profile profile)
		{
			DeckSlot outDeck = profile.GetDeckWithCard(card);
			if (outDeck != null)
			{
				outDeck.CardId = String.Empty;
				return true;
			}
			return false;
		}


		/// <summary>
		/// Card keys of one rarity, limited to cards with no dropUnlock or whose dropUnlock the
		/// ProfileManager profile confirms. Each call builds a new list, so callers may remove from
		/// it.
		/// </summary>
		static List<Cards> GetCardKeyListByRarity(CardRarity rarity)
		{
			Profile profile = ProfileManager.Instance.Profile;
			var res = ResourceManager.Instance.Cards.items.
				Where(cSL => cSL.rarity == rarity && (cSL.dropUnlock == null || cSL.dropUnlock.Confirm(profile))).
				Select(cSL => cSL.key).
				ToList();
			return res;
		}

		/// <summary>
		/// Scales defaultChance down for a rarity Tower card the player owns exactly once and has
		/// not fully evolved. Zero or two or more copies, non-tower or rarity-less cards, and
		/// evolution 3 all keep defaultChance.
		/// </summary>
		static float CalcChance(CardResource res, float defaultChance)
		{
			if (res.CardSL.category == CardCategories.Tower && res.CardSL.rarity != CardRarity.None)
			{
				Card[] cards = ProfileManager.Instance.Profile.CurrentCollection.Values.Where(c => c.Key == res.CardSL.key).ToArray();
				if (cards.Length == 0 || cards.Length >= 2)
				{
					return defaultChance;
				}
				int evolvLevel = 0;
				float fuseLevel = 0;

				for (int i = 0; i < cards.Length; i++)
				{
					evolvLevel += cards[i].EvolLevel;
					fuseLevel += cards[i].FuseLevel;
				}
				if (evolvLevel >= 3)
				{
					return defaultChance; //Уже сделожена
				}

				var rg = ResourceManager.Instance.RandomGroups;

				// Example: defaultChance 100, evolution 1, evolv1DegradeChance 0.2,
				// fuseDegradeChance 0.4 and fuse 5 of levelLimit 10 give degradeChance = 0.2 +
				// 0.4*5/10 = 0.4, so the result is 100*(1-0.4) = 60. Evolution 2 adds both
				// evolution terms.
				float degradeChance = 0;

				if (evolvLevel >= 1)
				{
					degradeChance += rg.evolv1DegradeChance;
				}
				if (evolvLevel >= 2)
				{
					degradeChance += rg.evolv2DegradeChance;
				}

				degradeChance += rg.fuseDegradeChance * fuseLevel / res.RaritySetting.levelLimit;
				defaultChance *= (1 - degradeChance);
				// The floor keeps the card rollable even when degradeChance reaches or passes 1,
				// which would otherwise give a zero or negative weight.
				if (defaultChance < 0.1f) defaultChance = 0.1f;

				return defaultChance;
			}
			else
			{
				return defaultChance;
			}
		}

		/// <summary>
		/// With checkUsefulness, each key gets weight CalcChance(..., 100), and a point in [0,
		/// total) picks the first key whose running total reaches it. Without it, keys are drawn
		/// uniformly. An empty list with checkUsefulness leaves key None and returns null.
		/// </summary>
		static Card GetRandomCardFromList(List<Cards> cardKeyList, System.Random random, bool checkUsefulness, int evolLevel, float fuseLevel)
		{
			Cards key = Cards.None;
			if (checkUsefulness)
			{
				//Корректирующие шансы
				float[] accumChances = new float[cardKeyList.Count];
				float accum = 0;

				var resources = ResourceManager.Instance.CardResources;
				for (int i = 0; i < cardKeyList.Count; i++)
				{
					float chance = CalcChance(resources[cardKeyList[i]], 100);
					accum += chance;
					accumChances[i] = accum;
				}
				// Example: weights 100, 60 and 100 give running totals 100, 160 and 260, and r =
				// 130 selects the second key.
				double r = random.NextDouble() * accum;
				for (int i = 0; i < accumChances.Length; i++)
				{
					if (accumChances[i] >= r)
					{
						key = cardKeyList[i];
						break;
					}
				}
			}
			else
			{
				key = cardKeyList[random.Next(cardKeyList.Count)];
			}
			
			if (key != Cards.None) 
			{
				Card card = CreateCard(key);
				// Levels are applied only when positive, so zero keeps whatever Card.Create set.
				if (evolLevel > 0) TrySetEvolLevel(card, evolLevel);
				if (fuseLevel > 0) TrySetFuseLevel(card, fuseLevel);
				
				return card;
			}

			return null;
		}

		/// <summary>
		/// A random item resolves in priority order: a fixed card_key, else a nested random group
		/// by rg_id, else a rarity pool. An item with none of these yields an empty list.
		/// </summary>
		static List<Card> GetCardsFromRandomItem(RandomItemSL randomItem, HashSet<Cards> rolledCards, System.Random random)
		{
			List<Card> res = new List<Card>();
			if (randomItem.card_key != Cards.None)
			{
				Card card = CreateCard(randomItem.card_key);
				if (randomItem.evolLevel > 0) TrySetEvolLevel(card, randomItem.evolLevel);
				if (randomItem.fuseLevel > 0) TrySetFuseLevel(card, randomItem.fuseLevel);
				res.Add(card);
			}
			else if (randomItem.rg_id > 0)
			{
				// The nested group reuses the same rolledCards set and Random, so exclusions carry
				// across the whole generation.
				res.AddRange(RollCards(randomItem.rg_id, randomItem.checkUsefulness, rolledCards, random));
			}
			else if (randomItem.rarity != CardRarity.None)
			{
				List<Cards> cardKeysList = GetCardKeyListByRarity(randomItem.rarity);
				//Удаляем уже выпавшие
				if (rolledCards != null && rolledCards.Count > 0)
				{
					// Removes keys already rolled in this generation. The index advances only when
					// nothing was removed, because RemoveAt shifts the next element into the
					// current index.
					for (int i = 0; i < cardKeysList.Count; )
					{
						if (rolledCards.Contains(cardKeysList[i]))
						{
							cardKeysList.RemoveAt(i);
						}
						else i++;
					}
					if (cardKeysList.Count == 0)
					{
						//Если все выпало, то разрешаем повторы
						cardKeysList = GetCardKeyListByRarity(randomItem.rarity);
					}
				}

				Card card = GetRandomCardFromList(cardKeysList, random, randomItem.checkUsefulness, randomItem.evolLevel, randomItem.fuseLevel);
				if (card != null) res.Add(card);
			}
			return res;
		}

		/// <summary>
		/// Group type "RG1" rolls every item independently against its percent chance, so it can
		/// give zero or many cards. "RG2" picks at most one item by weight, and any other type
		/// returns an empty list. Every produced key goes into rolledCards, so later rarity items
		/// and RG2 groups avoid it.
		/// </summary>
		static List<Card> RollCards(int randomGroupId, bool checkUsefulness, HashSet<Cards> rolledCards, System.Random random)
		{
			Profile profile = ProfileManager.Instance.Profile;
			List<Card> res = new List<Card>();
			var resGroup = ResourceManager.Instance.RandomGroups.GetGroup(randomGroupId);
			if (resGroup.type == "RG1")
			{
				foreach (var ri in resGroup.random_items)
				{
					// roll lies in [0,100), so a chance of 100 or more always passes and a chance
					// of 0 passes only when roll is exactly 0.
					double roll = random.NextDouble() * 100;
					// Usefulness scaling applies only to fixed-card items; rarity and group items
					// keep their configured chance.
					float chance = (!checkUsefulness || ri.card_key == Cards.None) ? ri.chance : CalcChance(ri.CardResource, ri.chance);
					if (chance >= roll)
					{
						List<Card> cards = GetCardsFromRandomItem(ri, rolledCards, random);
						res.AddRange(cards);
						foreach (var c in cards)
						{
							rolledCards.Add(c.Key);
						}
					}
				}


			}
			else if (resGroup.type == "RG2")
			{
				// totalChances holds running sums aligned index for index with
				// availableRandomItems, so both lists must always be appended together.
				float totalChance = 0;
				List<RandomItemSL> availableRandomItems = new List<RandomItemSL>(resGroup.random_items.Length);
				List<float> totalChances = new List<float>(resGroup.random_items.Length);
				List<RandomItemSL> cardsInStack = new List<RandomItemSL>(resGroup.random_items.Length);

				foreach (var ri in resGroup.random_items)
				{
					// Items with a non-positive chance are skipped entirely, so they cannot reach
					// even the fallback stack.
					if (ri.chance <= 0) continue;

					if (ri.card_key != Cards.None)
					{
						//Условие уже выброшенной
						if (rolledCards.Contains(ri.card_key))
						{
							// Fixed cards already rolled are parked in cardsInStack rather than
							// discarded, to serve as the fallback below.
							cardsInStack.Add(ri);
							continue;
						}
						//Условие с разблокировкой дропа
						if (ri.CardResource.CardSL.dropUnlock != null && !ri.CardResource.CardSL.dropUnlock.Confirm(profile))
						{
							continue;
						}
					}
					//Если все ок, то добавляем
					availableRandomItems.Add(ri);

					float chance = (!checkUsefulness || ri.card_key == Cards.None) ? ri.chance : CalcChance(ri.CardResource, ri.chance);
					totalChance += chance;
					totalChances.Add(totalChance);
				}

				//Если все карты из стека выпали, разрешаем повторы из стека
				if (availableRandomItems.Count == 0 && cardsInStack.Count > 0)
				{
					// The fallback re-checks drop unlocks but not rolledCards, so a repeat can
					// happen only when nothing else was available.
					for (int i = 0; i < cardsInStack.Count; i++)
					{
						RandomItemSL ri = cardsInStack[i];

						//Условие с разблокировкой дропа
						if (ri.CardResource.CardSL.dropUnlock != null && !ri.CardResource.CardSL.dropUnlock.Confirm(profile))
						{
							continue;
						}
						//Если все ок, то добавляем
						availableRandomItems.Add(ri);

						float chance = (!checkUsefulness || ri.card_key == Cards.None) ? ri.chance : CalcChance(ri.CardResource, ri.chance);
						totalChance += chance;
						totalChances.Add(totalChance);
					}
				}

				// A single candidate is taken without rolling, whatever its weight. With no
				// candidates, the else branch finds nothing to scan and the result stays empty.
				if (availableRandomItems.Count == 1)
				{
					//Если после всех манипуляций осталась только одна карта, выпадаем её
					List<Card> cards =  GetCardsFromRandomItem(availableRandomItems[0], rolledCards, random);
					res.AddRange(cards);
					foreach (var c in cards)
					{
						rolledCards.Add(c.Key);
					}
				}
				else
				{
					//По стандартной процедуре через рандом
					double roll = random.NextDouble() * totalChance;
					for (int i = 0; i < totalChances.Count; i++)
					{
						if (totalChances[i] >= roll)
						{
							RandomItemSL ri = availableRandomItems[i];
							List<Card> cards = GetCardsFromRandomItem(ri, rolledCards, random);
							res.AddRange(cards);
							foreach (var c in cards)
							{
								rolledCards.Add(c.Key);
							}
							break;
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		/// The top level never applies usefulness scaling, though nested group items pass their own
		/// checkUsefulness flag. A fresh HashSet and Random per call mean exclusions last for one
		/// generation only.
		/// </summary>
		public static Card[] GenerateCards(int randomGroupId)
		{
			var res = RollCards(randomGroupId, false, new HashSet<Cards>(), new System.Random()).ToArray();
			return res;
		}

		/// <summary>
		/// The level is 1 plus the number of thresholds GetExpForLevel(1), (2), ... that exp has
		/// reached. With the defaults, the thresholds are 75, 300 and 675. So exp 0 is level 1, exp
		/// 75 to 299 is level 2, and exp 300 is level 3.
		/// </summary>
		public static int GetLevelForExp(int exp)
		{
			int lvl = 1;
			while (GetExpForLevel(lvl) <= exp)
			{
				lvl++;
			}

			return lvl;
		}

		/// <summary>
		/// Returns the total experience at which the current level ends (nextMax) and sets progress
		/// to the fraction between the level's start (curMax) and that end. Example with the
		/// defaults (A1=1, D=2, Multiplier=75) and exp 100: the level is 2, nextMax = (2+2)/2*2*75
		/// = 300, curMax = 300 - 3*75 = 75, so progress = 25/225 ≈ 0.11.
		/// </summary>
		public static int ExpForNextLevel(int exp, out float progress)
		{
			int forceMult = 75;
			int defA = 1;
			int defD = 2;
			// When GlobalPreferences exists, its values replace the defaults. GetExpForLevel reads
			// the same three keys, so both formulas use the same parameters.
			if (GlobalPreferences.Exists)
			{
				forceMult = GlobalPreferences.ForceInstance.GetValue("Multiplier").ToInt();
				defA = GlobalPreferences.ForceInstance.GetValue("A1").ToInt();
				defD = GlobalPreferences.ForceInstance.GetValue("D").ToInt();
			}

			int curLvl = GetLevelForExp(exp);
			float nextMax = (2 * defA + (curLvl - 1) * defD) / 2 * curLvl * forceMult;
			float curMax = nextMax - (defA + defD * (curLvl - 1)) * forceMult;

			progress = (exp - curMax) / (nextMax - curMax);

			return (int)nextMax;
		}


		/// <summary>
		/// Sum of an arithmetic series of level terms starting at A1 with step D, times Multiplier.
		/// With the defaults this is 75*level², so level 1 gives 75 and level 3 gives 675. Levels
		/// below 1 are treated as 1.
		/// </summary>
		public static int GetExpForLevel(int level)
		{
			if (level <= 0) level = 1;
			int forceMult = 75;
			int defA = 1;
			int defD = 2;
			if (GlobalPreferences.Exists)
			{
				forceMult = GlobalPreferences.ForceInstance.GetValue("Multiplier").ToInt();
				defA = GlobalPreferences.ForceInstance.GetValue("A1").ToInt();
				defD = GlobalPreferences.ForceInstance.GetValue("D").ToInt();
			}
			int res = level * forceMult * (2 * defA + (level - 1) * defD) / 2;

			return res;
		}
		/// <summary>
		/// Добавление опыта игроку.
		/// </summary>
		/// <param name="parts">Части профиля которые нужно отправить в server.dll</param>
		/// <returns>Дался ли левел ап</returns>
		public static bool AddExp(int added_exp, Profile profile, string source, ref ProfileParts parts)
		{
			// Main is always flagged because Exp changes even without a level-up.
			parts |= ProfileParts.Main;

			int exp = profile.Exp + added_exp;
			int estimateLevel = GetLevelForExp(exp);
			int previousLevel = profile.Level;
			
			profile.Exp = exp;

			// The event reports the ProfileManager profile's level before any level change below,
			// not the level of the profile argument.
			if (StatisticManager.Exists)
			{
				var extraparams = new Dictionary<string, string>();
				extraparams.Add("source", source != null ? StatisticManager.ConvertLevelKey(source) : string.Empty);
				StatisticManager.ForceInstance.SendCustomEvent("exp", "Progress", "Experience", "--",
								added_exp.ToString(), ProfileManager.Instance.Profile.Level.ToString(), extraparams);
			}
			
			// The level is only ever raised: a stored Level at or above the computed one is left
			// as is. A multi-level jump is handled in one pass.
			if (previousLevel < estimateLevel)
			{
				//Изменился уровень
				profile.Level = estimateLevel;
				profile.SetFlag(FlagProperties.LevelUp, true);

				// One Gold per level gained, so going from level 3 to 5 adds 2.
				int addedStars = estimateLevel - previousLevel;
				profile.Gold += addedStars;
				KongregateManager.SubmitStatistics("earnstars", addedStars);

				//Активация новых Талантов
				bool newTalents = false;
				// Unlocks every locked talent whose minPlayerLevel is within the new level,
				// including talents passed over by a multi-level jump.
				foreach (Talent talent in profile.Talents.Values)
				{
					if (talent.Status == (int)TalentState.Lock
						&& talent.TalentSL.minPlayerLevel <= estimateLevel)
					{
						talent.Status = (int)TalentState.Unlock;
						newTalents = true;
					}
				}
				if (newTalents)
				{
					profile.SetFlag(FlagProperties.NewTalents, true);
					parts |= ProfileParts.Talents;
				}

				AchieveHelper.CheckLevelUpAchieves(previousLevel, estimateLevel, ref parts);

				GoogleAnaliticsBinding.ReportReachedLevel(estimateLevel);
				if (StatisticManager.Exists)
				{
					KongregateManager.SubmitStatistics("playerlevel", estimateLevel);
					// Sends a -1 event for the old level and a +1 event carrying the stars gained
					// for the new level.
					StatisticManager.ForceInstance.SendCustomEvent("level", "Progress", "Level", "-", "-1", previousLevel.ToString(), StatisticManager.GetProgressLevelDictionary());
					var plusLevelParams = StatisticManager.GetProgressLevelDictionary();
					plusLevelParams["stars"] = addedStars.ToString();
					StatisticManager.ForceInstance.SendCustomEvent("level", "Progress", "Level", "-", "1", estimateLevel.ToString(), plusLevelParams);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Помещает копию карты в Buffer в зависимости от её категории.
		/// Карты остальных категорий сразу отправляются в метод CollectCard.
		/// </summary>
		public static Card TryBufferingCard(Card card, Profile profile, string cardSource, bool canOverflow, ref ProfileParts parts)
		{
			// Buffered categories are cloned with a new Id and timestamp, so the argument stays
			// untouched, and the clone is returned. Other categories, such as Chest and Booster,
			// go straight to CollectCard with the original card.
			switch (card.Params.Category)
			{
				case CardCategories.Tower:
				case CardCategories.Enchant:
				case CardCategories.Magic:
				case CardCategories.Gold:
				case CardCategories.Silver:
				case CardCategories.Exp:
				case CardCategories.Mirror:
				case CardCategories.RarityUpgrade:
				case CardCategories.Buff:
					Card cl = card.Clone() as Card;
					cl.Id = System.Guid.NewGuid().ToString();						
					cl.Date = DateTime.UtcNow.ToUnixTimeMiliseonds();
					if (!String.IsNullOrEmpty(cardSource))
					{
						cl.Source = cardSource;
					}
					if (canOverflow)
					{
						// The UpgradeBooster bit of Status is the overflow mark that canOverflow sets. The
						// same bit is used in CollectCard and CreateLoot.
						cl.Status = cl.Status.SetBit(CardStatusFlags.UpgradeBooster);
					}
					profile.BufferCollection.Add(cl.Id, cl);
					parts |= ProfileParts.BufferCollection;
					return cl;
				default:
					return CollectCard(card, profile, cardSource, canOverflow, ref parts);
			}
		}

		/// <summary>
		/// Вкладывает карточку в прафиль в зависимости от категории.
		/// </summary>
		/// <param name="canOverflow">Если true, то проставить у карты Overflow</param>
		/// <returns>Реальный результат вложения. Для Gold, Silver и прочих расходуемых карт - null</returns>
		public static Card CollectCard(Card card, Profile profile, string cardSource, bool canOverflow, ref ProfileParts parts)
		{
			// Persistent categories produce a clone that is kept in CurrentCollection and
			// returned. The other handled categories are consumed, remove any BufferCollection
			// entry with the card's Id, and return null. Unlisted categories do nothing and return
			// null.
			switch (card.Params.Category)
			{
				case CardCategories.Tower:
				case CardCategories.Enchant:
				case CardCategories.Magic:
				case CardCategories.Mirror:
				case CardCategories.RarityUpgrade:
					Card cl = card.Clone() as Card;
					cl.Id = System.Guid.NewGuid().ToString();
					cl.Date = DateTime.UtcNow.ToUnixTimeMiliseonds();
					if (canOverflow)
					{
						cl.Status = cl.Status.SetBit(CardStatusFlags.UpgradeBooster);
					}
					if (!String.IsNullOrEmpty(cardSource))
					{
						cl.Source = cardSource;
					}

					// This branch removes no buffer entry. The clone's new Id differs from any
					// buffered copy's Id.
					profile.CurrentCollection.Add(cl.Id, cl);
					// Only cards not yet marked seen (UnseenCard) raise the new-collection flag.
					if (!(cl.Status.CheckBit(CardStatusFlags.UnseenCard)))
					{
						profile.SetFlag(FlagProperties.NewCollection, true);
						parts |= ProfileParts.Main;
					}

					// Only Tower and Magic cards can enter a deck. The deck flag is chosen from
					// the original card's category.
					if (TryAddToDeck(cl, profile))
					{
						parts |= card.Params.Category == CardCategories.Tower ? ProfileParts.TowerDeck : ProfileParts.MagicDeck;
					}
					parts |= ProfileParts.CurrentCollection;

					//Проверка на вхождение в список уникальных карт! По тз
					if (cl.Params.Rarity != CardRarity.None && (cl.Params.Category == CardCategories.Tower || cl.Params.Category == CardCategories.Magic))
					{
						AchieveHelper.CheckGetCardAchieves(cl.Params.Rarity, ref parts);
					}
					ContextOffersHelper.CheckCardTrigers(profile, cl, ref parts);

					if (StatisticManager.Exists)
					{
						// RarityUpgrade and Tower are reported as "Tower", and Enchant and Mirror
						// as "Upgrade".
						string cardCategory = "Tower";
						if (card.Params.Category == CardCategories.Magic)
						{
							cardCategory = "Magic";
						}
						else if (card.Params.Category == CardCategories.Enchant || card.Params.Category == CardCategories.Mirror)
						{
							cardCategory = "Upgrade";
						}
						var progressParams = StatisticManager.GetProgressLevelDictionary();
						progressParams["source"] = StatisticManager.ConvertLevelKey(cl.Source);
						progressParams["silver"] = "0";
						progressParams["stars"] = "0";
						StatisticManager.ForceInstance.SendCustomEvent("card", "Cards", cardCategory, cl.Key.ToString(), "1", ProfileManager.Instance.Profile.Level.ToString(), progressParams);
					}

					return cl;

				// Any existing buff with the same name (card key plus login type) is replaced, so
				// collecting again restarts the timer instead of extending it. EndTime is now plus
				// Param hours. This branch, like the currency and experience branches, acts on the
				// ProfileManager profile, not the profile argument.
				case CardCategories.Buff:
					if (ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id))
					{
						parts |= ProfileParts.BufferCollection;
					}
					ProfileManager.Instance.Profile.Buffs.Remove(card.Key.ToString() + ProfileManager.LoginType);
					Buff buff = new Buff { Name = card.Key.ToString() + ProfileManager.LoginType, EndTime = DateTime.UtcNow.AddHours(card.Params.Param).ToUnixTimeMiliseonds() };
					ProfileManager.Instance.Profile.Buffs.Add(buff.Name, buff);
					parts |= ProfileParts.Buffs;
					if (StatisticManager.Exists)
					{
						var progressParams = StatisticManager.GetProgressLevelDictionary();
						progressParams["source"] = StatisticManager.ConvertLevelKey(card.Source);
						progressParams["silver"] = "0";
						progressParams["stars"] = "0";
						StatisticManager.ForceInstance.SendCustomEvent("card", "Cards", "Buff", card.Key.ToString(), "1", ProfileManager.Instance.Profile.Level.ToString(), progressParams);
					}
					break;

				case CardCategories.Gold:
					// Param is truncated to int, so 2.9 adds 2.
					ProfileManager.Instance.Profile.Gold += (int)card.Params.Param;
					if (ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id))
					{
						parts |= ProfileParts.BufferCollection;
					}
					parts |= ProfileParts.Main;
					// Only a context-offer source replaces the card's own Source before it is
					// reported.
					if (ContextOffersHelper.IsContextOffer(cardSource))
					{
						card.Source = cardSource;
					}
					if (StatisticManager.Exists)
					{
						var progressParams = StatisticManager.GetProgressLevelDictionary();
						progressParams["source"] = StatisticManager.ConvertLevelKey(card.Source);
						progressParams["silver"] = "0";
						progressParams["stars"] = card.Params.Param.ToString();
						StatisticManager.ForceInstance.SendCustomEvent("card", "Cards", "Stars", card.Key.ToString(), card.Params.Param.ToString(), ProfileManager.Instance.Profile.Level.ToString(), progressParams);
					}
					break;

				case CardCategories.Silver:
					ProfileManager.Instance.Profile.Silver += (int)card.Params.Param;
					if (ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id))
					{
						parts |= ProfileParts.BufferCollection;
					}
					parts |= ProfileParts.Main;
					if (ContextOffersHelper.IsContextOffer(cardSource))
					{
						card.Source = cardSource;
					}
					if (StatisticManager.Exists)
					{
						var progressParams = StatisticManager.GetProgressLevelDictionary();
						progressParams["source"] = StatisticManager.ConvertLevelKey(card.Source);
						progressParams["silver"] = card.Params.Param.ToString();
						progressParams["stars"] = "0";
						StatisticManager.ForceInstance.SendCustomEvent("card", "Cards", "Silver", card.Key.ToString(), card.Params.Param.ToString(), ProfileManager.Instance.Profile.Level.ToString(), progressParams);
					}
					break;

				case CardCategories.Exp:
					// An empty cardSource falls back to the card's own Source. AddExp may level up
					// and add its own part flags.
					AddExp((int)card.Params.Param, ProfileManager.Instance.Profile, (string.IsNullOrEmpty(cardSource) ? card.Source : cardSource), ref parts);
					if (ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id))
					{
						parts |= ProfileParts.BufferCollection;
					}
					break;

				case CardCategories.Chest:
					if (ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id))
					{
						parts |= ProfileParts.BufferCollection;
					}
					// Param is used as the random group id. The new loot replaces profile.Loot,
					// and canOverflow and cardSource are passed on to every generated card.
					profile.Loot = CreateLoot((int)card.Params.Param, LootTypes.LootGame, canOverflow, cardSource);
					parts |= ProfileParts.Main;
					break;

				case CardCategories.Booster:
					// If a context offer matches the key, the key becomes the current offer and
					// the card stays in the buffer. Otherwise the card opens as Booster loot,
					// which keeps the source card in LastBoster.
					var offer = ResourceManager.Instance.ContextOffers.GetOfferByKey(card.Key);
					if (offer != null)
					{
						profile.CurrentOffer = card.Key.ToString();
						parts |= ProfileParts.Main;
					}
					else
					{
						if (ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id))
						{
							parts |= ProfileParts.BufferCollection;
						}
						profile.Loot = CreateLoot((int)card.Params.Param, LootTypes.Booster, canOverflow, cardSource);
						profile.Loot.LastBoster = card;
						parts |= ProfileParts.Main;
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// Builds a loot in the BeforeMix state from one GenerateCards run, with a Description such
		/// as "#BOOSTER_DESC" built from the type name. Only LootGame loots get a Sequence order
		/// and a possible fishing card.
		/// </summary>
		public static Loot CreateLoot(int randomGroupId, LootTypes type, bool canOverlfow, string cardSource)
		{
			Loot loot = new Loot
			{
				Description = "#" + type.ToString().ToUpper() + "_DESC",
				Type = type,
				Kind = ResourceManager.Instance.RandomGroups.GetKind(randomGroupId),
				State = LootStates.BeforeMix
			};
			loot.Cards = new com.fenbenix.objectmodel.UpdatableDictionary<string, Card>();
			foreach (Card c in GenerateCards(randomGroupId))
			{
				if (canOverlfow)
				{
					c.Status = c.Status.SetBit(CardStatusFlags.UpgradeBooster);
				}
				c.Source = cardSource;
				loot.Cards.Add(c.Id, c);
			}

			if (type == LootTypes.LootGame)
			{
				// Cards are sorted by descending CalcPriority, so the highest-priority card claims
				// a position first.
				Card[] sortedCards = loot.Cards.Values.OrderByDescending(c1 => c1.Params.CalcPriority()).ToArray();
				// A missing price reads as "0", so any non-negative Silver selects
				// distributionStep2.
				int oneMorePriceSilver = GlobalPreferences.ForceInstance.GetValue("oneMoreBtnPrice" + loot.Kind, "0").ToInt();
				float[] distribution;
				if (ProfileManager.Instance.Profile.Silver >= oneMorePriceSilver * 2)
				{
					distribution = ResourceManager.Instance.RandomGroups.lootGameSetting.distributionStep2;
				}
				else if (ProfileManager.Instance.Profile.Silver >= oneMorePriceSilver)
				{
					distribution = ResourceManager.Instance.RandomGroups.lootGameSetting.distributionStep1;
				}
				else
				{
					distribution = ResourceManager.Instance.RandomGroups.lootGameSetting.distributionDefault;
				}
				List<float> alfaDistribution = new List<float>(distribution.Length);
				float max = 0;

				// Each sequence position gets a weight: the distribution's values for as many
				// positions as there are cards, then weight 1 for positions past the
				// distribution's length. max is the sum of these weights.
				for (int i = 0; i < distribution.Length && i < sortedCards.Length; i++)
				{
					max += distribution[i];
					alfaDistribution.Add(distribution[i]);
				}
				for (; alfaDistribution.Count < sortedCards.Length; )
				{
					max++;
					alfaDistribution.Add(1);
				}

				string[] seq = new string[sortedCards.Length];
				Random r = new Random();
				//Устанавливаем в sequence ссылки на уникальные ИД. 
				foreach (Card c1 in sortedCards)
				{
					// Each card draws p in [0, max) over the still-empty positions only, then
					// subtracts its position's weight from max, so positions are sampled without
					// replacement. Example: with weights 1 and 3 and max 4, the first card takes
					// position 0 if p ≤ 1 and position 1 otherwise. The second card then gets the
					// position left over.
					double p = r.NextDouble() *  max;
					float accum = 0;
					for (int i = 0; i < alfaDistribution.Count; i++)
					{
						if(seq[i] != null)
							continue;
						accum += alfaDistribution[i];
						if (p <= accum)
						{
							seq[i] = c1.Id;
							max -= alfaDistribution[i];
							break;
						}						
					}					
				}				

				loot.Sequence = seq;

				RandomGroupSL rg = ResourceManager.Instance.RandomGroups.GetGroup(randomGroupId);
				// fishingPercent is a percent checked against a roll in [0,100). On success, the
				// card at the last sequence position is replaced by a new copy of the profile's
				// highest-priority collected card. The copy reuses that position's Id, so Sequence
				// still resolves, and the overwritten card leaves the loot.
				if (rg.fishingPercent > 0 && rg.fishingPercent >= r.NextDouble() * 100)
				{
					var bestCard = ProfileManager.Instance.Profile.CurrentCollection.Values.OrderByDescending(c => c.Params.CalcPriority()).FirstOrDefault();
					if (bestCard != null && seq.Length > 0)
					{
						var temp = CreateCard(bestCard.Key);
						if (canOverlfow)
						{
							temp.Status = temp.Status.SetBit(CardStatusFlags.UpgradeBooster);
						}
						temp.Source = cardSource;

						var id = seq[seq.Length - 1];
						temp.Id = id;
						loot.Cards[id] = temp;
					}
				}
			}

			return loot;
		}

		#region static fix

		/// <summary>
		/// Brings the profile's achievements in line with achievesSL. Entries with no definition
		/// are collected first and then removed, so the collection is not modified while it is
		/// enumerated. Each missing definition then gets a fresh Achieve.
		/// </summary>
		public static void FixAchieves(Profile profile, AchievesSL achievesSL)
		{
			var localAchieve = profile.Achieves;
			List<Achieve> toDelete = new List<Achieve>();
			foreach (var achieve in localAchieve.Values)
			{
				if (achievesSL.GetAchieveOrNull(achieve.Key) == null)
				{
					toDelete.Add(achieve);
				}
			}
			if (toDelete.Count > 0)
			{
				foreach (var achieve in toDelete)
				{
					localAchieve.Remove(achieve.Key);
				}
			}
			foreach (AchieveSL actualAchieve in achievesSL.achieves)
			{
				if (!localAchieve.ContainsKey(actualAchieve.key))
				{
					localAchieve.Add(actualAchieve.key, new Achieve() { Key = actualAchieve.key });
				};
			}
		}

		/// <summary>
		/// Same cleanup as FixAchieves, but toDelete is then reused as the list of talents to add.
		/// A missing talent is added, already unlocked, only if the profile level meets its
		/// minPlayerLevel. Other missing talents are not added, so a later call adds them once the
		/// level is reached.
		/// </summary>
		public static void FixTalents(Profile profile, TalentsSL talentsSL)
		{
			var localTalents = profile.Talents;
			List<Talent> toDelete = new List<Talent>();
			foreach (var talent in localTalents.Values)
			{
				if (talentsSL.GetTalentWithName(talent.Key) == null)
				{
					toDelete.Add(talent);
				}
			}
			if (toDelete.Count > 0)
			{
				foreach (var talent in toDelete)
				{
					localTalents.Remove(talent.Key);
				}
				toDelete.Clear();
			}
			foreach (TalentSL actualTalent in talentsSL.talents)
			{
				if (!localTalents.ContainsKey(actualTalent.uniqueName))
				{
					toDelete.Add(new Talent() { Key = actualTalent.uniqueName });
				}
			}
			if (toDelete.Count > 0)
			{
				bool addedTalent = false;
				int playerLevel = profile.Level;
				foreach (var talent in toDelete)
				{
					// TalentSL is read from a Talent that was given only its Key.
					if (talent.TalentSL.minPlayerLevel <= playerLevel)
					{
						talent.Status = (int)TalentState.Unlock;
						addedTalent = true;
						localTalents.Add(talent.Key, talent);
					}
				}
				if (addedTalent)
				{
					profile.SetFlag(FlagProperties.NewTalents, true);
				}
			}
		}
		#endregion static fix

		#region card sale

		/// <summary>
		/// Puts a Red_Diamond_buff card into the buffer at most once per server event id, and
		/// returns it. This needs the "redDiamond" event to be enabled and the profile's
		/// ProgressLevel to lie within the optional minProgress and maxProgress bounds. Otherwise
		/// the method returns null.
		/// </summary>
		public static Card TrySetEventLoot(Profile profile, ref ProfileParts parts)
		{
			ServerEventStatus eventInfo = SyncManager.Instance.GetCurrentServerEvent("redDiamond");

			if (eventInfo == null || !eventInfo.enabled)
			{
				return null;
			}

			if (!string.IsNullOrEmpty(eventInfo.minProgress))
			{
				try
				{
					if (profile.CompareLevels(profile.ProgressLevel, eventInfo.minProgress) < 0)
					{
						return null;
					}
				}
				catch (Exception e)
				{
					// A failed comparison is logged and the bound is treated as met.
					Logger.LogError(e.ToString());
				}
			}

			if (!string.IsNullOrEmpty(eventInfo.maxProgress))
			{
				try
				{
					if (profile.CompareLevels(profile.ProgressLevel, eventInfo.maxProgress) > 0)
					{
						return null;
					}
				}
				catch (Exception e)
				{
					Logger.LogError(e.ToString());
				}
			}
			int evId;
			Card buff;
			if (profile.CanSetRedDiamondBuff() && SyncManager.Instance.TryGetServerEvent("redDiamond", out evId) && !profile.IsComletedTutorial("Red_Diamond_Event" + evId))
			{
				// Removes every tutorial step whose Id contains the event prefix, such as marks
				// from other event ids. The ToArray copy lets steps be removed during the loop.
				foreach (TutorialStep step in profile.TutorialSteps.Values.ToArray())
				{
					if (step.Id.Contains("Red_Diamond_Event"))
					{
						profile.TutorialSteps.Remove(step.Id);
					}
				}
				buff = CreateCard(Cards.Red_Diamond_buff);
				// Source concatenates LastLevel and LastMode.
				buff.Source = string.Concat(profile.LastLevel, profile.LastMode);
				profile.BufferCollection.Add(buff.Id, buff);
				// Marking this event id complete is what prevents a second buff for the same
				// event.
				profile.SetComleteTutorial("Red_Diamond_Event" + evId, true);
				parts |= ProfileParts.BufferCollection;
				parts |= ProfileParts.TutorialSteps;
				return buff;
			}
			return null;
		}

		#endregion

		#region context offers

		/// <summary>
		/// Picks the first affordable card among all but the last in the offer's list. The last
		/// card is the fallback and is never tested for affordability. Returns null when no setting
		/// matches, the shop card is missing, or its requiredMinLevel exceeds the profile's level.
		/// </summary>
		public static Card GetBuyOfferCard(string contextKey, Profile profile)
		{
			Cards key = Cards.None;
			BuyOfferSettingSL offerSetting = ResourceManager.Instance.ShopCards.buyOfferSettings.FirstOrDefault(item => item.contextKey == contextKey);
			if (offerSetting != null && offerSetting.cards != null && offerSetting.cards.Length > 0)
			{
				for (int j = 0; j < offerSetting.cards.Length - 1; j++)
				{
					if (profile.EnoughtMoneyToBuy(offerSetting.cards[j]))
					{
						key = offerSetting.cards[j];
						break;
					}
				}
				if (key == Cards.None)
				{
					key = offerSetting.cards[offerSetting.cards.Length - 1];
				}
			}

			if (key != Cards.None)
			{
				Card card = profile.GetShopCardByKey(key);
				if (card == null) return null;
				if (card.Params.ShopSL.requiredMinLevel > profile.Level) return null;
				return card;
			}
			return null;
		}

		#endregion context offers

		#region arena
		/// <summary>
		/// Picks one arena card of the given category, weighted by its open- or closed-stack
		/// chance, among entries that have a positive chance and pass predicate. If no entries
		/// qualify, it returns null.
		/// </summary>
		public static Card GenerateArenaMGCard(CardCategories category, bool isOpenStack, Func<ArenaCardSL, bool> predicate)
		{
			Random r = new Random(DateTime.UtcNow.Millisecond);
			Card res = null;
			var suit = ResourceManager.Instance.ArenaCards.items.Where(acsl => acsl.CardResource.CardSL.category == category && (isOpenStack ? acsl.openStackChance > 0 : acsl.closedStackChance > 0) && predicate(acsl)).ToList();

			int sum = 0;
			List<int> accums = new List<int>();
			foreach (var ars in suit)
			{
				sum += isOpenStack ? ars.openStackChance : ars.closedStackChance;
				accums.Add(sum);
			}

			double rv = r.NextDouble()*sum;
			for(int i = 0; i < accums.Count; i++)
			{
				if (accums[i] >= rv)
				{

					res = CreateCard(suit[i].key);
					// Random.Next excludes its upper bound, so evolution falls in [minEvolve,
					// maxEvolve), and equals minEvolve when both are equal. Fuse works the same
					// way. The setters then clamp the values and skip cards that are not eligible.
					TrySetEvolLevel(res, r.Next(suit[i].minEvolve, suit[i].maxEvolve));
					int fusel = r.Next(suit[i].minFuse, suit[i].maxFuse);
					TrySetFuseLevel(res, fusel);
					break;
				}
			}

			return res;
		}
		#endregion arena
	}
}
