/*
 * Buys the card whose Id is in ParamAction.Param from either the general or the personal shop. It
 * charges the shop price in the shop currency and hands the card to TryBufferingCard, which may
 * extend the save flag through ref. Then it saves the touched parts, sends statistics and syncs if
 * allowed. Return holds the Id of any disassembled card and otherwise stays empty. A card that is
 * not found gives error 401, a wrong type gives 101, and an exception gives 666.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
	public class BuyCardActionProcessor : IActionProcessor
	{
		public object Process(ServerAction action)
		{
			var par = action as ParamAction;
			ReturnActionResult result = new ReturnActionResult { Type = action.Type, Return = string.Empty };
			if (par != null)
			{
				Card card = null;
				string source = null;
				ProfileParts flag = ProfileParts.None;
				// Any other action type leaves card null and so ends in error 401.
				if (action.Type == ServerActionTypes.BuyCard)
				{
					source = ESource.GeneralShop.ToString();
					ProfileManager.Instance.Profile.GeneralShop.TryGetValue(par.Param, out card);
				}
				else if (action.Type == ServerActionTypes.BuyPersonalCard)
				{
					source = ESource.PersonalShop.ToString();
					ProfileManager.Instance.Profile.PersonalShop.TryGetValue(par.Param, out card);
				}

				if (card != null)
				{
					ProfileManager.Instance.Profile.LockNotification();
					try
					{
						// Only personal shop cards whose CardSL.isCollect is set leave the shop.
						// Other personal cards and all general shop cards stay listed.
						if ((action.Type == ServerActionTypes.BuyPersonalCard) && card.Params.CardSL.isCollect)
						{
							ProfileManager.Instance.Profile.PersonalShop.Remove(card.Id);
							flag |= ProfileParts.PersonalShop;
						}

						// The price is negated, so AddMoney takes it off the player's balance in
						// CurrencyInShop.
						ProfileHelper.AddMoney(-card.Params.PriceInShop, card.Params.CurrencyInShop, ProfileManager.Instance.Profile);
						flag |= ProfileParts.Main;

						// Boosters and chests get the card key added to the source, for example
						// "GeneralShop_" + key, and they are routed to the buffer collection.
						if ((card.Params.Category == CardCategories.Booster) || (card.Params.Category == CardCategories.Chest))
							source += "_" + card.Key;

						bool toBufferCollection = card.Params.Category == CardCategories.Booster || card.Params.Category == CardCategories.Chest;
						// The flag is passed by ref so TryBufferingCard can add the parts it
						// changed. It must run before the save below, or those parts would not be
						// saved.
						var disassembledCard = ProfileHelper.TryBufferingCard(card, ProfileManager.Instance.Profile, source, toBufferCollection, ref flag);
						if (disassembledCard != null)
						{
							result.Return = disassembledCard.Id;
						}

						ProfileStorage.Instance.SaveCurrentProfile(flag);
						if (SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics)
						{
							ProfileManager.Instance.SendStatistics(StatEventTypes.CardBuy, card.Key);
						}

						//send kontagent
						string kontagenttype = card.Params.CardSL.category.ToString();
						if (StatisticManager.Exists)
						{
							// These two booster keys are reported under the Upgrade category
							// instead of their own category.
							if (card.Key == Cards.Booster_4_1 || card.Key == Cards.Booster_2_3)
							{
								kontagenttype = ECategory.Upgrade.ToString();
							}
							// Gold prices are reported as Stars and every other currency as
							// Silver.
							StatisticManager.Instance.SendCustomEvent(EKontagentType.purchase.ToString(),
							                                          card.Params.CurrencyInShop != Currency.Gold
								                                          ? ECurrency.Silver.ToString()
								                                          : ECurrency.Stars.ToString(),
							                                          kontagenttype, card.Key.ToString(),
							                                          card.Params.PriceInShop.ToString(),
							                                          ProfileManager.Instance.Profile.Level.ToString(),
							                                          StatisticManager.GetProgressLevelDictionary());
						}

						// Syncing runs only after the local save has succeeded.
						if (SyncManager.Instance != null && SyncManager.Instance.CanSynchronize)
						{
							ProfileManager.Instance.SyncProfile();
						}
					}
					catch (Exception e)
					{
						result.Error = new ServerError { Id = 666, Message = e.Message };
					}
					finally
					{
						ProfileManager.Instance.Profile.UnlockNotification(true);
					}
				}
				else
				{
					result.Error = new ServerError { Id = 401, Message = "Card not found" };
				}
			}
			else
			{
				result.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
			}

			return result;
		}

		public ITask StartProcess(ServerAction action)
		{
			throw new NotSupportedException();
		}
	}
}
