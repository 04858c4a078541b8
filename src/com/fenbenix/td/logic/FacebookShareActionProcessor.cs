/*
 * Records a Facebook share on the profile. It parses the request parameter as a ShareKeys name
 * and, when the profile reports that share as paid, appends the key to the comma-separated
 * DailySharing text and saves the Main part. No reward is paid here.
 */
using com.fenbenix.td.social;
using com.fenbenix.td.transaction;
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
	public class FacebookShareActionProcessor: IActionProcessor
	{
		public object Process(ServerAction action)
		{
			ParamAction dispatchAction = action as ParamAction;
			ReturnActionResult result = new ReturnActionResult(){ Type = ServerActionTypes.FacebookShare };
			if(dispatchAction != null)
			{
				try
				{
					var profile = ProfileManager.Instance.Profile;
					// Enum.Parse throws for a name that is not a ShareKeys member, and the catch
					// below reports that as error 666.
					ShareKeys shareKey = (ShareKeys)Enum.Parse(typeof(ShareKeys), dispatchAction.Param);
					if(ProfileManager.Instance.Profile.IsSharePaid(shareKey))
					{
						var dailySharing = profile.DailySharing;
						// Null or empty text starts a new list; otherwise "A,B" plus key C becomes
						// "A,B,C". Keys already present are not filtered out.
						var dailySharingList = string.IsNullOrEmpty(dailySharing) ? new List<string>() : profile.DailySharing.Split(new char[1] { ',' }).ToList();
						dailySharingList.Add(shareKey.ToString());
						profile.DailySharing = string.Join(",", dailySharingList.ToArray());
						ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
					}
				}
				catch (Exception ex)
				{
					Logger.LogWarning(ex.ToString());
					result.Error = new ServerError()
					{
						Id = 666,
						Message = ex.Message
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
