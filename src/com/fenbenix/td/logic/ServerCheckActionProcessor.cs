/*
 * Answers a ServerCheck request with a result whose Return is the string "Ok", whatever action is
 * passed in; the task-based StartProcess path throws NotSupportedException.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic {
	public class ServerCheckActionProcessor : IActionProcessor{	
		public ServerCheckActionProcessor() {}

		public object Process(ServerAction action) {

            ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.ServerCheck, Return = "Ok" };
            return result;

        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
	}
}
