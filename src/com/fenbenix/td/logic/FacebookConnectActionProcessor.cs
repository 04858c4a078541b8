/*
 * Stores the Facebook id from the request parameter on the profile and saves the Main part. When
 * synchronisation is allowed, it also starts a profile sync whose completion triggers a relogin.
 * The result carries no return value.
 */
using System;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class FacebookConnectActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            ParamAction dispatchAction = action as ParamAction;
            ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.FacebookConnect};
            if(dispatchAction != null)
            {
                ProfileManager.Instance.Profile.FacebookId = dispatchAction.Param;
                ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                if(SyncManager.Instance.CanSynchronize)
                {
                    // The sync completes later, so Process returns before Sync_Done runs.
                    ProfileManager.Instance.SyncProfile().Done += Sync_Done;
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

        private void Sync_Done(ITransaction sender)
        {
            // A relogin happens only after a sync that finished without error, so a failed sync
            // leaves the session as it was.
            if(sender.Error == null)
            {
                SyncManager.Instance.Relogin();
            }
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
    }
}
