/*
 * Fuses source cards into a target card. It sums the sources' fuse power into the target's new
 * fuse level and puts a fresh copy of the target with that level into the buffer collection. It
 * then removes the target and the sources it consumed from the current collection, charges silver,
 * saves the touched profile parts and reports statistics. Notifications stay locked until the
 * finally block. A deck slot freed by a source is refilled with another card of the same key when
 * one remains.
 */
using System;
using com.fenbenix.td.core;
using System.Collections.Generic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using System.Linq;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class FuseCardActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            CardUpgradeAction dispatchAction = action as CardUpgradeAction;
            ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.FuseCard, Return = string.Empty };
            if(dispatchAction != null)
            {
                ProfileManager.Instance.Profile.LockNotification();
                try
                {
                    // Main and both collections always change; deck parts are added only when a
                    // removed card sat in a deck.
                    ProfileParts operationParts = ProfileParts.Main | ProfileParts.CurrentCollection | ProfileParts.BufferCollection;
                    // The target lookup happens before anything is removed, so a missing id fails
                    // without altering the profile.
                    Card targetCard = ProfileManager.Instance.Profile.CurrentCollection[dispatchAction.TargetId];
                    float res = 0;
                    float fuseResult = 0;
                    List<Card> sourceCards = new List<Card>();
                    // Sources are consumed in request order; once the running power reaches the
                    // level limit the loop stops, so later ids are neither charged for nor
                    // removed.
                    foreach (var id in dispatchAction.SourceIds)
                    {
                        var sourceCard = ProfileManager.Instance.Profile.CurrentCollection[id];
                        res += sourceCard.Params.FusePower;
                        sourceCards.Add(ProfileManager.Instance.Profile.CurrentCollection[id]);
						fuseResult = targetCard.Params.GetLevelByAddFusePower(res);
                        if (fuseResult >= targetCard.Params.RaritySetting.levelLimit)
                        {
                            fuseResult = targetCard.Params.RaritySetting.levelLimit;
                            break;
                        }
                    }

                    // The result is a clone of the target with a new id, so the target itself can
                    // be removed below.
                    Card resultCard = targetCard.Clone() as Card;
                    resultCard.FuseLevel = fuseResult;
                    resultCard.Id = Guid.NewGuid().ToString();
                    resultCard.Source = "Fuse";
                    resultCard.Status = resultCard.Status.SetBit(CardStatusFlags.ForgeReady);
                    resultCard.Status = resultCard.Status.SetBit(CardStatusFlags.New);

                    // The price depends on the number of sources actually consumed, not on how
                    // many ids were sent.
                    int price = targetCard.Params.GetFusePrice(sourceCards.Count);
                    ProfileManager.Instance.Profile.Silver -= price;
                    
                    for(int i = 0; i < sourceCards.Count; i++)
                    {
                        var sourceCard = sourceCards[i];
                        if(ProfileHelper.TryRemoveCardFromDeck(sourceCard, ProfileManager.Instance.Profile))
                        {
                            operationParts |= sourceCard.Params.Category != CardCategories.Tower ? ProfileParts.MagicDeck : ProfileParts.TowerDeck;
                            // Another card with the same key, other than the one being removed,
                            // takes over the freed deck slot.
                            var otherInstanceCard = ProfileManager.Instance.Profile.CurrentCollection.Values.FirstOrDefault(c => c.Key == sourceCard.Key && c.Id != sourceCard.Id);
                            if (otherInstanceCard != null)
                            {
                                ProfileHelper.TryAddToDeck(otherInstanceCard, ProfileManager.Instance.Profile);
                            }
                        }

                        // Every consumed source leaves the collection, whether or not it was in a
                        // deck.
                        ProfileManager.Instance.Profile.CurrentCollection.Remove(sourceCards[i].Id);
                    }

                    // The target also leaves its deck, but its slot is not refilled.
                    if(ProfileHelper.TryRemoveCardFromDeck(targetCard, ProfileManager.Instance.Profile))
                    {
                        operationParts |= targetCard.Params.Category != CardCategories.Tower ? ProfileParts.MagicDeck : ProfileParts.TowerDeck;
                    }

                    ProfileManager.Instance.Profile.CurrentCollection.Remove(targetCard.Id);
                    // The result goes to the buffer collection, not back into the current
                    // collection.
                    ProfileManager.Instance.Profile.BufferCollection.Add(resultCard.Id, resultCard);
                    // The save runs after every mutation, with the deck parts collected above.
                    ProfileStorage.Instance.SaveCurrentProfile(operationParts);
                    if(SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics)
                    {
                        ProfileManager.Instance.SendStatistics(StatEventTypes.CardFuse, resultCard.Key);
                    }
                    result.Return = resultCard.Id;
                    if (StatisticManager.Exists)
                    {
                        var progressLevelDictionary = StatisticManager.GetProgressLevelDictionary();
                        // Both analytics events share this dictionary with the new fuse level
                        // added.
                        progressLevelDictionary["fuse_level"] = resultCard.FuseLevel.ToString();

                        StatisticManager.Instance.SendCustomEvent(
                        "fusion",
                        "Craft",
                        "Fusion",
                        resultCard.Key.ToString(),
                        price.ToString(),
                        ProfileManager.Instance.Profile.Level.ToString(),
                        progressLevelDictionary);

                        StatisticManager.Instance.SendCustomEvent(
                        "purchase",
                        "Silver",
                        "Craft",
                        "Fusion",
                        price.ToString(),
                        ProfileManager.Instance.Profile.Level.ToString(),
                        progressLevelDictionary);
                    }
                }
                catch (Exception ex)
                {
                    result.Error = new ServerError()
                    {
                        Id = 666,
                        Message = ex.Message
                    };
                }
                finally
                {
                    // Runs on success and on failure, so notifications are never left locked.
                    ProfileManager.Instance.Profile.UnlockNotification(true);
                }
            }
            else
            {
                result.Error = new ServerError()
                {
                    Id = 101,
                    Message = "Incorrect type of request"
                };
            }

            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
    }
}
