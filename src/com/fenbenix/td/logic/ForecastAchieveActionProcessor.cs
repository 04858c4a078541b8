/*
 * Answers an achievement forecast request by passing the session action to
 * AchieveHelper.ForecastAchieves and returning its answer in a ForecastAchieveActionResult. The
 * processor itself saves nothing and locks no notifications.
 */
using System;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    /// <summary>
    /// Класс-обработчик действия прогноза достижений.
    /// </summary>
    public class ForecastAchieveActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            // Only a SessionAction is accepted; any other action type gets error 101 and no
            // forecast is made.
            SessionAction dispatchAction = action as SessionAction;
            ForecastAchieveActionResult result = new ForecastAchieveActionResult() { Type = ServerActionTypes.ForecastAchieve };
            if(dispatchAction != null)
            {
                result.Return = AchieveHelper.ForecastAchieves(dispatchAction);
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
