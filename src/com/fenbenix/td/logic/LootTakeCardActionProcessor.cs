/*
 * Moves one card, chosen by its key in Param, out of the daily or regular loot into the profile's
 * buffer collection under a new GUID. It saves the Main and BufferCollection parts and returns the
 * new id. DailyOpenCard and DailyTakeCard read the daily loot; every other action type reads the
 * regular loot.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;
namespace com.fenbenix.td.logic
{
    public class LootTakeCardActionProcessor : IActionProcessor
    {
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            ReturnActionResult result = new ReturnActionResult()
            {
                Type = action.Type,
            };

            if (paramAction != null)
            {

                Loot loot;
                if ((action.Type == ServerActionTypes.DailyOpenCard) || (action.Type == ServerActionTypes.DailyTakeCard))
                {
                    loot = ProfileManager.Instance.Profile.Daily;
                }
                else
                {
                    loot = ProfileManager.Instance.Profile.Loot;
                }
                if (loot != null)
                {
                    // This lookup and the Clone below sit outside the try, so anything thrown here
                    // leaves Process; MockServer.Update then reports it through Done with a null
                    // response instead of as error 666.
                    Card card = loot.Cards[paramAction.Param];
                    Card clonedCard = card.Clone() as Card;
                    // The clone gets a new GUID, so the buffer entry never reuses the loot card's
                    // id.
                    clonedCard.Id = Guid.NewGuid().ToString();
                    ProfileManager.Instance.Profile.LockNotification();
                    try
                    {
                        loot.Cards.Remove(paramAction.Param);

                        ProfileManager.Instance.Profile.BufferCollection.Add(clonedCard.Id, clonedCard);

                        ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main | ProfileParts.BufferCollection);
                        // Return is set only after the save succeeds.
                        result.Return = clonedCard.Id;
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
                    result.Error = new ServerError() { Id = 500, Message = "Loot not faound" };
                }
            }
            else
            {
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
