/*
 * Moves a card, found by the action's Param, out of the profile's buffer collection through
 * ProfileHelper.CollectCard, and saves the affected parts. Return holds the collected card's Id,
 * or an empty string when CollectCard returns null or an exception occurs. Unknown ids give error
 * 301 and wrong action types give 101.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class TakeCardActionProcessor : IActionProcessor
    {
        public TakeCardActionProcessor()
        {
        }

        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            ReturnActionResult result = new ReturnActionResult {Type = ServerActionTypes.TakeCard, Return = String.Empty};
            if (paramAction != null)
            {
                Card card;
                // Param is used directly as the BufferCollection key, so it must equal the card's
                // Id.
                if (ProfileManager.Instance.Profile.BufferCollection.TryGetValue(paramAction.Param, out card))
                {
                    ProfileManager.Instance.Profile.LockNotification();
                    try
                    {
                        // The card is removed before collecting, so an exception thrown later
                        // leaves it removed in memory without this method saving.
                        ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id); // Save action was raise, but notification is not

                        ProfileParts parts = ProfileParts.BufferCollection;
                        // Boosters priced in real currency are sent straight into the profile; all
                        // other cards go through the normal collecting path.
                        bool directToProfile = card.Params.Category == CardCategories.Booster && card.Params.CurrencyInShop == Currency.Real;

                        // CollectCard can add more flags to parts, and all of them are saved
                        // together on the next line.
                        Card addedCard = ProfileHelper.CollectCard( card, ProfileManager.Instance.Profile, null, directToProfile, ref parts );
                        if ( addedCard != null )
                            result.Return = addedCard.Id;

                        ProfileStorage.Instance.SaveCurrentProfile(parts);
                    }
                    catch (Exception ex)
                    {
                        result.Error = new ServerError {Id = 666, Message = ex.Message};
                    }
                    finally
                    {
                        ProfileManager.Instance.Profile.UnlockNotification(true);
                    }
                }
                else
                {
                    result.Error = new ServerError {Id = 301, Message = "Card not found"};
                }
            }
            else
            {
                result.Error = new ServerError {Id = 101, Message = "Incorrect type of request"};
            }
            return result;
        }

        public ITask StartProcess( ServerAction action )
        {
            // Only Process is supported; the task-based path always throws.
            throw new NotSupportedException();
        }
    }
}
