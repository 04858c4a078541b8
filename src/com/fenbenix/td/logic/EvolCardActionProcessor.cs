/*
 * Performs a card evolution against the locally held profile. It merges two cards from the current
 * collection into a new card in the buffer collection, charges silver, saves the profile parts it
 * touched and reports statistics. Profile change notifications are locked for the whole operation
 * and released in a finally block. Failures inside the operation become a ServerError on the
 * returned result instead of propagating. Only the synchronous Process path is supported;
 * StartProcess throws.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class EvolCardActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            EvolutionAction dispatchAction = action as EvolutionAction;
            // Return starts as an empty string, so a failed evolution still yields a non-null
            // value; it is set to the new card id only on success.
            ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.EvolCard, Return = string.Empty };
            if(dispatchAction != null)
            {
                // Locking here, with the unlock in finally, makes the removals, the silver change
                // and the new card reach listeners as one update rather than one per mutation.
                ProfileManager.Instance.Profile.LockNotification();
                try
                {
                    // Main and both collections always change; a deck part is added below only
                    // when a consumed card sat in a deck, so the save writes just the parts that
                    // were touched.
                    ProfileParts operationParts = ProfileParts.Main | ProfileParts.CurrentCollection | ProfileParts.BufferCollection;
                    // If either lookup throws, the catch below turns it into error 666 before
                    // anything has been removed or charged.
                    Card sourceCard = ProfileManager.Instance.Profile.CurrentCollection[dispatchAction.FirstId];
                    Card targetCard = ProfileManager.Instance.Profile.CurrentCollection[dispatchAction.SecondId];
                    Card evolCard = targetCard;
                    // A Mirror target stands in for a copy of the source: a fresh card of the
                    // source's key at evolution and fuse level 1 feeds the level math, while the
                    // mirror card itself is still the one consumed.
                    if(targetCard.Params.Category == CardCategories.Mirror)
                    {
                        evolCard = Card.Create(sourceCard.Key);
                        evolCard.EvolLevel = 1;
                        evolCard.FuseLevel = 1;
                    }

                    Card resultCard = sourceCard.Clone() as Card;
                    // The higher fuse level of the two wins, e.g. 4 and 2.5 give 4.
                    resultCard.FuseLevel = sourceCard.FuseLevel > evolCard.FuseLevel ? sourceCard.FuseLevel : evolCard.FuseLevel;
                    // A new id keeps the result from colliding with the source id, whose card is
                    // removed below.
                    resultCard.Id = Guid.NewGuid().ToString();
                    // Evolution levels add and are clamped to 1..3, e.g. 1 + 1 gives 2, 1 + 2
                    // gives 3, and 2 + 2 also gives 3.
                    resultCard.EvolLevel = Mathf.Clamp(sourceCard.EvolLevel + evolCard.EvolLevel, 1, 3);
                    resultCard.Source = "Evolution";
                    // Only the 2-and-2 pair, whose sum is cut by the clamp, gets the extra
                    // EvolBonus from the forge parameters.
                    if(sourceCard.EvolLevel == 2 && evolCard.EvolLevel == 2)
                    {
                        resultCard.EvolBonus = resultCard.Params.ForgeParams.twoOnTwoEvolution;
                    }
                    // The price comes from the result card's parameters, which are cloned from the
                    // source card.
                    int price = resultCard.Params.GetEvolPrice();
                    resultCard.Status = resultCard.Status.SetBit(CardStatusFlags.ForgeReady);
                    resultCard.Status = resultCard.Status.SetBit(CardStatusFlags.New);
                    // A consumed card leaves its deck; a non-Tower card marks MagicDeck dirty and
                    // a Tower card marks TowerDeck.
                    if(ProfileHelper.TryRemoveCardFromDeck(sourceCard, ProfileManager.Instance.Profile))
                    {
                        operationParts |= sourceCard.Params.Category != CardCategories.Tower ? ProfileParts.MagicDeck : ProfileParts.TowerDeck;
                    }

                    if(ProfileHelper.TryRemoveCardFromDeck(targetCard, ProfileManager.Instance.Profile))
                    {
                        operationParts |= targetCard.Params.Category != CardCategories.Tower ? ProfileParts.MagicDeck : ProfileParts.TowerDeck;
                    }
                    
                    ProfileManager.Instance.Profile.CurrentCollection.Remove(sourceCard.Id);
                    ProfileManager.Instance.Profile.CurrentCollection.Remove(targetCard.Id);
                    ProfileManager.Instance.Profile.Silver -= price;
                    // The result goes to the buffer collection, not back into the current
                    // collection.
                    ProfileManager.Instance.Profile.BufferCollection.Add(resultCard.Id, resultCard);
                    // The save runs only after every mutation, so it writes the final state.
                    ProfileStorage.Instance.SaveCurrentProfile(operationParts);
                    // Server statistics are sent only when a SyncManager exists and allows it.
                    if(SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics)
                    {
                        ProfileManager.Instance.SendStatistics(StatEventTypes.CardEvol, resultCard.Key);
                    }
                    result.Return = resultCard.Id;

                    // Both analytics events share one progress dictionary with the new evolution
                    // level added.
                    if(StatisticManager.Exists)
                    {
                        var progressLevelDictionary = StatisticManager.GetProgressLevelDictionary();
                        progressLevelDictionary["evol_level"] = resultCard.EvolLevel.ToString();

                        StatisticManager.Instance.SendCustomEvent(
                        "evolution",
                        "Craft",
                        "Evolution",
                        resultCard.Key.ToString(),
                        price.ToString(),
                        ProfileManager.Instance.Profile.Level.ToString(),
                        progressLevelDictionary);

                        StatisticManager.Instance.SendCustomEvent(
                        "purchase",
                        "Silver",
                        "Craft",
                        "Evolution",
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
                // Any action that is not an EvolutionAction gets error 101 and leaves the profile
                // untouched.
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
