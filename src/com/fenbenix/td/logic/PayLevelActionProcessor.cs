/*
 * Charges the price of the story level named by Param. The profile gives the price and its
 * currency, the amount is subtracted through AddMoney, a purchase statistic is sent and the Main
 * part is saved. Any exception along the way becomes error 666 with its message.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;
namespace com.fenbenix.td.logic
{
    public class PayLevelActionProcessor : IActionProcessor
    {
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            ReturnActionResult result = new ReturnActionResult()
            {
                Type = ServerActionTypes.PayLevel
            };

            if (paramAction != null)
            {
                try
                {
                    LevelStatistic levelStatistic = ProfileManager.Instance.Profile.GetStoryLevel(paramAction.Param);
                    Currency currency;
                    int price = ProfileManager.Instance.Profile.GetLevelPrice(levelStatistic, out currency);
                    // The negated price makes AddMoney subtract; a price of 50 becomes
                    // AddMoney(-50, currency, profile).
                    ProfileHelper.AddMoney(-price, currency, ProfileManager.Instance.Profile);
                    // The currency label sent is "Stars" for Gold and "Silver" for any other
                    // currency.
                    StatisticManager.Instance.SendCustomEvent("purchase", currency != Currency.Gold ? "Silver" : "Stars", "PaidStage", StatisticManager.ConvertLevelKey(levelStatistic.LevelKey), price.ToString(),
                                           ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                }
                catch (Exception ex)
                {
                    result.Error = new ServerError() { Id = 666, Message = ex.Message };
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
