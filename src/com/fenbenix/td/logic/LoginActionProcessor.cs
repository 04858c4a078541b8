/*
 * Handles login. It prepares profile storage keyed by the social network id for Facebook logins,
 * or by the device's unique identifier otherwise, and answers with a newly generated GUID string;
 * any request that is not a LoginAction gets error 101.
 */
using System;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;
namespace com.fenbenix.td.logic
{
    public class LoginActionProcessor : IActionProcessor
    {
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            Logger.LogInfo("Device id = " + KeychainUUID.GetUUID());
            LoginAction loginAction = action as LoginAction;
            ReturnActionResult result = new ReturnActionResult()
            {
                Type = ServerActionTypes.Login,
            };

            if (loginAction != null)
            {
                if (loginAction.LoginType == LoginTypes.Facebook)
                {
                    // The last argument is false only when running as a web player.
                    ProfileStorage.Init(loginAction.SNId, false, false, !UnityEngine.Application.isWebPlayer);
                }
                else
                {
                    ProfileStorage.Init(UnityEngine.SystemInfo.deviceUniqueIdentifier, true, true, !UnityEngine.Application.isWebPlayer);
                }

                // A fresh GUID is returned on every successful call; nothing here stores it.
                result.Return = Guid.NewGuid().ToString();
            }
            else
            {
                result.Error = new ServerError() { Id = 101, Message = "Incorrect type of request" };
            }

            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            // MockServer.Update calls StartProcess only for transactions marked async, so login
            // runs through Process.
            throw new NotSupportedException();
        }
        #endregion
    }
}
