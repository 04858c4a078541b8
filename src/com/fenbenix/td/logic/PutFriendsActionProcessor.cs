/*
 * Answers a SetExternalFriends request with an empty result of that type, whatever the action
 * holds; the task-based StartProcess path is not supported and throws.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic {
	public class PutFriendsActionProcessor : IActionProcessor{	
		public PutFriendsActionProcessor() {}

		public object Process(ServerAction action){
            ServerActionResult result = new ServerActionResult() { Type = ServerActionTypes.SetExternalFriends };
            return result;
		}

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
	}
}
