/*
 * Pays the configured sharing reward to the profile in silver, saves the Main part and then sends
 * a sharing-reward analytics event. Exceptions are logged and returned as error 666, and a wrong
 * request type gets error 101.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class FacebookSharingClickActionProcessor : IActionProcessor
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
                    // The reward amount comes from the shared Facebook settings, not from the
                    // request.
                    int reward = ResourceManager.Instance.FacebookSettings.sharingReward;
                    ProfileHelper.AddMoney(reward, Currency.Silver, profile);
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                    // This event runs after the save, so if it throws, the reward stays added and
                    // saved while the result still reports error 666.
                    StatisticManager.Instance.SendCustomEvent(
                        "sharingreward",
                        "Facebook",
                        "-",
                        "-",
                        reward.ToString(),
                        ProfileManager.Instance.Profile.Level.ToString(),
                        StatisticManager.GetProgressLevelDictionary());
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
