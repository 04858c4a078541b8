/*
 * Grants the silver reward for a like of the Facebook page. It adds the configured like reward to
 * the profile, sets the liked flag and saves the Main part. When the statistics manager exists, it
 * also logs a reward event. Any exception is logged and returned as error 666, and a request that
 * is not a ParamAction gets error 101. The request parameter itself is never read.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class FacebookLikeActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            ParamAction dispatchAction = action as ParamAction;
            ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.FacebookLike };
            if(dispatchAction != null)
            {
                try
                {
                    Profile profile = ProfileManager.Instance.Profile;
                    int reward = ResourceManager.Instance.FacebookSettings.likeReward;
                    ProfileHelper.AddMoney(reward, Currency.Silver, profile);
                    // The flag is set in the same step as the payout and is written by the same
                    // save below.
                    ProfileManager.Instance.Profile.SetFlag(FlagProperties.UserLikedFacebookPage, true);
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                    // The event is skipped when no StatisticManager exists, so analytics never
                    // blocks the reward.
                    if (StatisticManager.Exists)
                    {
                        StatisticManager.Instance.SendCustomEvent(
                            "likereward",
                            "Facebook",
                            "-",
                            "-",
                            reward.ToString(),
                            ProfileManager.Instance.Profile.Level.ToString(),
                            StatisticManager.GetProgressLevelDictionary());
                    }
                }
                catch(Exception e)
                {
                    // The full exception goes to the log, while only its message reaches the
                    // caller.
                    Debug.Log(e.ToString());
                    result.Error = new ServerError()
                    {
                        Id = 666,
                        Message = e.Message
                    };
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
