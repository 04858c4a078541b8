/*
 * Sets the profile name from a parameter action and saves only the main profile part at once. Any
 * other action type gets error 101, and in every case the result carries an empty-string return.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
	public class SetNameActionProcessor : IActionProcessor
	{
		public object Process(ServerAction action)
		{
			var param = action as ParamAction;
			var result = new ReturnActionResult { Type = ServerActionTypes.SetName, Return = string.Empty };

			if(param != null)
			{
				ProfileManager.Instance.Profile.Name = param.Param;
				ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
			}
			else
			{
				result.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
			}

			return result;
		}

		public ITask StartProcess(ServerAction action)
		{
			throw new NotImplementedException();
		}
	}
}
