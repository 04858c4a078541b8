/*
 * Collects every card of the pending daily or regular loot into the profile, clears that loot and
 * saves whichever profile parts the collection touched. Profile notifications stay locked while
 * this runs and are released in finally, also when collecting fails.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;
namespace com.fenbenix.td.logic
{
    public class LootTakeAllActionProcessor : IActionProcessor
    {
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            ReturnActionResult result = new ReturnActionResult()
            {
                Type = action.Type,
            };

            // Starts with Main because clearing the loot changes it; CollectCard can add more
            // parts through the ref argument.
            ProfileParts parts = ProfileParts.Main;
            Loot loot;
            if (action.Type == ServerActionTypes.DailyTakeAll)
            {
                loot = ProfileManager.Instance.Profile.Daily;
            }
            else
            {
                loot = ProfileManager.Instance.Profile.Loot;
            }
            if (loot != null)
            {
                ProfileManager.Instance.Profile.LockNotification();
                try
                {
                    foreach (Card card in loot.Cards.Values)
                    {
                        ProfileHelper.CollectCard(card, ProfileManager.Instance.Profile, null, false, ref parts);
                    }
                    if (action.Type == ServerActionTypes.DailyTakeAll)
                    {
                        ProfileManager.Instance.Profile.Daily = null;
                    }
                    else
                    {
                        ProfileManager.Instance.Profile.Loot = null;
                    }
                    ProfileStorage.Instance.SaveCurrentProfile(parts);
                }
                catch (Exception ex)
                {
                    result.Error = new ServerError() { Id = 666, Message = ex.Message };
                }
                finally
                {
                    ProfileManager.Instance.Profile.UnlockNotification(true);
                }
            }
            else
            {
                // Taking all from an absent loot is reported as an error rather than treated as a
                // no-op.
                result.Error = new ServerError() { Id = 500, Message = "Loot not faound" };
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
