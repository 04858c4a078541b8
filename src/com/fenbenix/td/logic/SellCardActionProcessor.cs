/*
 * Sells one card for silver. SellBufferCard requests take it from the buffer collection, and any
 * other type takes it from the current collection. A sellable card is credited at its shop sell
 * price and pulled from its deck. Another copy with the same key is put in its place when one
 * exists. The card is then removed and the touched parts saved. Errors are 101 for a wrong request
 * type, 201 for an unknown id, 202 when selling is refused and 666 for exceptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic {
    public class SellCardActionProcessor : IActionProcessor {
        public SellCardActionProcessor() { }

        #region IActionProcessor implementation
        public object Process(ServerAction action)
        {

            ParamAction cardAction = action as ParamAction;
            // The result echoes the incoming action's type, so buffer and current sales each
            // answer with their own type.
            ReturnActionResult result = new ReturnActionResult() { Type = action.Type };
            
            if (cardAction != null) {
                string cardId = cardAction.Param;
                UpdatableDictionary<string, Card> collection = cardAction.Type == ServerActionTypes.SellBufferCard ? ProfileManager.Instance.Profile.BufferCollection : ProfileManager.Instance.Profile.CurrentCollection;
                Card card;
                if (collection.TryGetValue(cardId,out card)) {

                    if (ProfileManager.Instance.Profile.CanSell(card)) {

                        ProfileManager.Instance.Profile.LockNotification();//lock all notifications
                        try
                        {
                            ProfileHelper.AddMoney(card.Params.SellPriceInShop,Currency.Silver, ProfileManager.Instance.Profile);
                            if (StatisticManager.Exists)
                                StatisticManager.ForceInstance.SendCustomEvent("sell", "Silver", "Sell", card.Key.ToString(), card.Params.SellPriceInShop.ToString(), ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());

                            // The save mask is the collection the card came from plus Main,
                            // widened below with a deck part if the card left a deck.
                            ProfileParts parts = cardAction.Type != ServerActionTypes.SellBufferCard ? ProfileParts.CurrentCollection : ProfileParts.BufferCollection;
                            parts |= ProfileParts.Main;
                            if (ProfileHelper.TryRemoveCardFromDeck(card, ProfileManager.Instance.Profile)) {
                                parts |= card.Params.Category == CardCategories.Tower ? ProfileParts.TowerDeck : ProfileParts.MagicDeck;
                                //try add another copy of the card to deck, if existing
                                Card cardOut = ProfileManager.Instance.Profile.CurrentCollection.Values.FirstOrDefault(c => c.Key == card.Key && c.Id != card.Id);
                                if (cardOut != null)
                                    ProfileHelper.TryAddToDeck(cardOut, ProfileManager.Instance.Profile);
                            }
                            // The card leaves its own collection only after the deck has been
                            // refilled.
                            collection.Remove(cardId);
                            ProfileStorage.Instance.SaveCurrentProfile(parts);

                            if (SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics)
                                ProfileManager.Instance.SendStatistics(StatEventTypes.CardSell, card.Key);
                        }
                        catch (Exception e)
                        {
                            result.Error = new ServerError() { Id = 666, Message = e.Message };
                        }
                        finally
                        {
                            // Unlocking runs even after an exception, and silver credited before a
                            // throw is kept.
                            ProfileManager.Instance.Profile.UnlockNotification(true);
                        }
                    }
                    else {
                        result.Error = new ServerError() { Id = 202, Message = "You can not sell this card" };
                    }

                    
                }else {
                    result.Error = new ServerError() { Id = 201, Message = "Card not found" };
                }

            } else {
                result.Error = new ServerError() { Id = 101, Message = "Incorrect type of request" };
            }

            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
