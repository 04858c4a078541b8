/*
 * Applies arena actions to the current profile: it opens a stack slot, resets one arena's cards,
 * decks and counters, takes a card into the collection and a deck, or records a dropped card with
 * a count for each level and card key. Each branch adds ProfileParts.Arena to the save flag only
 * once it decides to change data. SaveProfile then runs with that flag even when it is still None.
 * Notifications are locked for the whole change and unlocked in the finally block. Any exception
 * becomes error 666, and an action that is not an ArenaAction gets error 101.
 */
using System;

using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class ArenaActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            ArenaAction arenaAction = action as ArenaAction;

            ReturnActionResult result = new ReturnActionResult { Type = action.Type };
            if (arenaAction != null)
            {

                // Locking comes before any profile change, and the finally block always unlocks
                // with true, so a branch that throws still releases the lock.
                ProfileManager.Instance.Profile.LockNotification();
                try
                {
                    var profile = ProfileManager.Instance.Profile;
                    // Each branch ORs in only the parts it touches. If no branch matches or a
                    // guard fails, the flag stays None but is still passed to SaveProfile below.
                    var flag = ProfileParts.None;

                    if (action.Type == ServerActionTypes.OpenArenaStack)
                    {
                        // Param carries the stack index. A non-numeric Param makes int.Parse
                        // throw, and the catch turns that into error 666. A negative index skips
                        // the branch.
                        int index = int.Parse(arenaAction.Param);
                        var mgLevelKey = arenaAction.LevelKey;
                        if (!string.IsNullOrEmpty(mgLevelKey) && index >= 0 && index <= Int32.MaxValue)
                        {
                            flag |= ProfileParts.Arena;

                            // One counter per level, keyed by level key plus the open-stack
                            // postfix, holds the opened stacks as bits. It is created with the
                            // mask constant on first use, and then bit index is set with
                            // FlagsHelper.SetBit.
                            var key = mgLevelKey + Constants.ARENA_MG_OPEN_STACK_POSTFIX;
                            if (!profile.Arena.CardDropCounters.ContainsKey(key))
                            {
                                profile.Arena.CardDropCounters.Add(key,
                                    new CardDropCounter() { Name = key, Counter = Constants.ARENA_MG_OPEN_STACK_MASK });
                            }

                            profile.Arena.CardDropCounters[key].Counter = FlagsHelper.SetBit(profile.Arena.CardDropCounters[key].Counter, index);
                        }
                    }
                    else if (action.Type == ServerActionTypes.ResetArenaDeck)
                    {
                        var arenaName = arenaAction.LevelKey;
                        if (!string.IsNullOrEmpty(arenaName))
                        {
                            flag |= ProfileParts.Arena;
                            // All arena collection cards that GetArenaCollectionCards returns for
                            // this arena name with category None are removed by Id.
                            var arenaCards = profile.GetArenaCollectionCards(arenaName, CardCategories.None);
                            foreach (var card in arenaCards)
                            {
                                profile.Arena.CardCollection.Remove(card.Id);
                            }

                            // reset decks
                            foreach (var deckSlot in profile.Arena.TowerDeck.Order)
                            {
                                deckSlot.CardId = string.Empty;
                            }
                            foreach (var deckSlot in profile.Arena.MagicDeck.Order)
                            {
                                deckSlot.CardId = string.Empty;
                            }

                            // was opened cards
                            var dropCounters = profile.GetArenaDropCounters(arenaName);
                            foreach (var dropCounter in dropCounters)
                            {
                                profile.Arena.CardDropCounters.Remove(dropCounter.Name);
                            }
                        }
                    }
                    else if (action.Type == ServerActionTypes.TakeArenaCard)
                    {
                        // CreateCard may return null for the card key. In that case nothing
                        // changes and the flag stays None.
                        var card = ProfileHelper.CreateCard(arenaAction.CardKey);
                        if (card != null)
                        {
                            flag |= ProfileParts.Arena;
                            // A taken card's Source is the bare level key. Dropped cards carry the
                            // level key plus the drop postfix and an index, and that drop prefix
                            // is what the cleanup below passes to GetArenaCollectionCards.
                            card.Source = arenaAction.LevelKey;
                            ProfileHelper.TrySetEvolLevel(card, arenaAction.EvolLevel);
                            ProfileHelper.TrySetFuseLevel(card, arenaAction.FuseLevel);

                            // add card to collection
                            profile.Arena.CardCollection.Add(card.Id, card);

                            // remove drop cards
                            var dropedCards = profile.GetArenaCollectionCards(arenaAction.LevelKey + Constants.ARENA_MG_DROP_POSTFIX);
                            foreach (var dropCard in dropedCards)
                            {
                                profile.Arena.CardCollection.Remove(dropCard.Id);
                            }

                            // add card to deck
                            var deck = card.Params.Category == CardCategories.Tower ? profile.Arena.TowerDeck : profile.Arena.MagicDeck;
                            foreach (var deckSlot in deck.Order)
                            {
                                if (deckSlot.Card == null)
                                {
                                    deckSlot.CardId = card.Id;
                                    break;
                                }
                            }

                            // Taking a card removes the level's open-stack counter, so the next
                            // OpenArenaStack for this level starts again from the mask constant.
                            var key = arenaAction.LevelKey + Constants.ARENA_MG_OPEN_STACK_POSTFIX;
                            if (profile.Arena.CardDropCounters.ContainsKey(key))
                            {
                                profile.Arena.CardDropCounters.Remove(key);
                            }
                        }
                    }
                    else if (action.Type == ServerActionTypes.DropArenaCard)
                    {
                        var card = ProfileHelper.CreateCard(arenaAction.CardKey);
                        if (card != null)
                        {
                            flag |= ProfileParts.Arena;

                            // Param is the drop index, and it is appended to Source. For example,
                            // index 2 gives levelKey + drop postfix + "2", so each drop of a level
                            // has its own source.
                            int index = int.Parse(arenaAction.Param);
                            card.Source = arenaAction.LevelKey + Constants.ARENA_MG_DROP_POSTFIX + index;
                            ProfileHelper.TrySetEvolLevel(card, arenaAction.EvolLevel);
                            ProfileHelper.TrySetFuseLevel(card, arenaAction.FuseLevel);

                            // add card to collection
                            profile.Arena.CardCollection.Add(card.Id, card);

                            // The counter key is level key + "_" + card key. The first drop
                            // creates Counter 1 and each later drop adds one, so a third drop of
                            // the same card on the same level reads 3.
                            var key = arenaAction.LevelKey + "_" + arenaAction.CardKey;
                            if (!profile.Arena.CardDropCounters.ContainsKey(key))
                                profile.Arena.CardDropCounters.Add(key, new CardDropCounter { Name = key, Counter = 1 });
                            else
                                profile.Arena.CardDropCounters[key].Counter += 1;
                        }
                    }

                    // Saving runs inside the try, so a failed save is also reported as error 666.
                    ProfileStorage.Instance.SaveProfile(profile, flag);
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
                // A wrong action type leaves the profile unlocked, unchanged and unsaved.
                result.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
            }

            return result;
        }

        /// <summary>
        /// Only the synchronous Process path is supported.
        /// </summary>
        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
    }
}
