/*
 * Answers a ResetProfile request by storing the current profile's sync hash, Facebook id and
 * profile id in profile storage. It then returns an empty result of that type and does not read
 * the action.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic {
	public class ResetProfileActionProcess : IActionProcessor {
		public ResetProfileActionProcess() {}

		public object Process(ServerAction action) {
            ProfileStorage.Instance.SetResetSyncHash(ProfileManager.Instance.Profile.SyncHash);
            ProfileStorage.Instance.SetFacebookId(ProfileManager.Instance.Profile.FacebookId);
            ProfileStorage.Instance.SetProfileId(ProfileManager.Instance.Profile.Id);

            ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.ResetProfile };
            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
	}
}
