/*
 * Handles a rarity-upgrade request. The target card and the listed source cards leave the current
 * collection, and a new card of the upgraded key, carrying the target's evol and fuse levels, goes
 * into the buffer collection. Silver is charged at the new card's upgrade price, the touched
 * profile parts are saved and statistics are sent. The new card's id is returned, or an error code
 * on failure.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic {
    public class RarityUpgradeCardActionProcessor : IActionProcessor {
        public RarityUpgradeCardActionProcessor() { }

        #region IActionProcessor implementation
        public object Process(ServerAction action)
        {

            // A request of any other type leaves cardAction null and yields error 101 with an
            // empty Return.
            CardUpgradeAction cardAction = action as CardUpgradeAction;
            ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.RarityUpgradeCard, Return = string.Empty };

            if (cardAction != null) {
                // Notifications stay locked for the whole edit; the finally block unlocks them
                // whether the edit succeeds or throws.
                ProfileManager.Instance.Profile.LockNotification(); //lock all notifications
                try
                {
                    ProfileParts parts = ProfileParts.Main | ProfileParts.CurrentCollection | ProfileParts.BufferCollection;
                    Card target = ProfileManager.Instance.Profile.CurrentCollection[cardAction.TargetId];
                    List<Card> sources = new List<Card>();
                    // All sources are looked up before any change is made, so a failing source
                    // lookup stops the request before silver is spent or cards are removed.
                    foreach (var sourceId in cardAction.SourceIds) {
                        Card sourceCard = ProfileManager.Instance.Profile.CurrentCollection[sourceId];
                        sources.Add(sourceCard);
                    }
                    // The key comes from the target's key through the rarity-upgrade mapping; both
                    // levels carry over, and the new card is flagged New and NotVisited.
                    Card newCard = ProfileHelper.CreateCard(CardParams.GetRarityUpgradeKey(target.Key));
                    newCard.EvolLevel = target.EvolLevel;
                    newCard.FuseLevel = target.FuseLevel;
                    newCard.Source = "RarityUpgrade";

                    newCard.Status = FlagsHelper.SetBit(newCard.Status, CardStatusFlags.New);
                    newCard.Status = FlagsHelper.SetBit(newCard.Status, CardStatusFlags.NotVisited);

                    // The price is read from the new card's parameters, not the target's.
                    int price = newCard.Params.GetRarityUpgradePrice();
                    ProfileManager.Instance.Profile.Silver -= price;

                    for (int i = 0; i < sources.Count; i++) {
                        ProfileManager.Instance.Profile.CurrentCollection.Remove(sources[i].Id);
                    }
                    // Only when the target was in a deck is the matching deck part added to the
                    // save mask: towers in the tower deck, the rest in the magic deck.
                    if (ProfileHelper.TryRemoveCardFromDeck(target, ProfileManager.Instance.Profile)) {
                        parts |= target.Params.Category == CardCategories.Tower ? ProfileParts.TowerDeck : ProfileParts.MagicDeck;
                    }
                    ProfileManager.Instance.Profile.CurrentCollection.Remove(target.Id);
                    ProfileManager.Instance.Profile.BufferCollection.Add(newCard.Id, newCard);
                    // Saves Main and both collections, plus a deck part only when the target had
                    // to leave a deck.
                    ProfileStorage.Instance.SaveCurrentProfile(parts);

                    if (SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics) {
                        ProfileManager.Instance.SendStatistics(StatEventTypes.RarityUpgrade, newCard.Key);
                    }
                    // Return is set only after saving, so a throw before this point leaves it as
                    // the empty string next to the error.
                    result.Return = newCard.Id;

                    // Both analytics events share one parameter dictionary that carries the new
                    // fuse level; the second records the price as silver spent on crafting.
                    if (StatisticManager.Exists) {
                        Dictionary<string, string> eventparams = StatisticManager.GetProgressLevelDictionary();
                        eventparams["fuse_level"] = newCard.FuseLevel.ToString();
                        StatisticManager.Instance.SendCustomEvent(
                            "fusion",
                            "Craft",
                            "Fusion",
                            newCard.Key.ToString(),
                            price.ToString(),
                            ProfileManager.Instance.Profile.Level.ToString(), eventparams);

                        StatisticManager.Instance.SendCustomEvent(
                            "purchase",
                            "Silver",
                            "Craft",
                            "Fusion",
                            price.ToString(),
                            ProfileManager.Instance.Profile.Level.ToString(), eventparams);
                    }
                } catch (Exception e) {
                    // Any exception becomes error 666 with its message; changes made before the
                    // throw are kept, since nothing is rolled back.
                    result.Error = new ServerError() { Id = 666, Message = e.Message };
                } finally {
                    ProfileManager.Instance.Profile.UnlockNotification(true);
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
