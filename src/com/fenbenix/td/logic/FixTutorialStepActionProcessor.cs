/*
 * Marks the tutorial step named by the request parameter as complete and saves only the
 * TutorialSteps profile part; a request of any other type gets error 101.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using System;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
	public class FixTutorialStepActionProcessor: IActionProcessor
	{
		public object Process(ServerAction action)
		{
			ParamAction dispatchAction = action as ParamAction;
			ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.FixTutorialStep };
			if(dispatchAction != null)
			{
				ProfileManager.Instance.Profile.SetComleteTutorial(dispatchAction.Param, true);
				// Only TutorialSteps is written, because that is the only part this processor
				// changes.
				ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.TutorialSteps);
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
