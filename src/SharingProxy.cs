/*
 * Forwards feed-post and Open Graph calls unchanged to FacebookManager's singleton.
 */
using System;
using com.fenbenix.td.model;

public static class SharingProxy
{
	public static void LoginAndFeedEvent(string link, string linkName, string linkCaption, string linkDescription, string picture, Action<bool> callback)
	{
		FacebookManager.Instance.LoginAndFeedEvent(link, linkName, linkCaption, linkDescription, picture, callback);
	}

	public static void SendOpenGraphEventForce(FacebookManager.OpenGraphEvents ogEvent, object actionObject, object optionalObject = null, Action<bool> loginCallback = null)
	{
		// Differs from SendOpenGraphEvent only in going through ForceInstance instead of Instance.
		FacebookManager.ForceInstance.SendOpenGraphEvent(ogEvent, actionObject, optionalObject, loginCallback);
	}

	public static void SendOpenGraphEvent(FacebookManager.OpenGraphEvents ogEvent, object actionObject, object optionalObject = null, Action<bool> loginCallback = null)
	{
		FacebookManager.Instance.SendOpenGraphEvent(ogEvent, actionObject, optionalObject, loginCallback);
	}
}
