/*
 * Discards the pending loot without collecting its cards: DailyComplete clears the daily loot, any
 * other action type clears the regular loot, and then the Main profile part is saved.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;
namespace com.fenbenix.td.logic
{
    public class LootCompleteActionProcessor : IActionProcessor
    {
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            if (action.Type == ServerActionTypes.DailyComplete)
            {
                ProfileManager.Instance.Profile.Daily = null;
            }
            else
            {
                ProfileManager.Instance.Profile.Loot = null;
            }

            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);

            ReturnActionResult result = new ReturnActionResult()
            {
                Type = action.Type,
            };

            // No error is ever set, even when the loot was already null.
            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
