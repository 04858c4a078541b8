/*
 * Sends analytics events as category, action and optional label through static methods of a Java
 * proxy class. Every Java call is made on the main thread. A call from another thread queues the
 * same method with TaskManager and returns at once, so the event goes out later. The public Report
 * methods fix the category (gameplay, billing or social) and the action text, and some add a
 * label.
 */
using System;
using UnityEngine;
using System.Linq;


public static class GoogleAnaliticsBinding
{
	/// <summary>
	/// Category strings sent as the first argument of every event; each Report method uses exactly
	/// one of them.
	/// </summary>
	const string GameplayCategory = "GamePlay";
	const string BillingCategory = "Billing";
	const string SocialCategory = "Social";
	public static void EnableDebuging()
    {
		// Off the main thread the method re-queues itself and returns, and the queued run passes
		// this check and makes the Java call.
		if (!TaskManager.Instance.IsMainThread())
		{
			TaskManager.Instance.DoInMainThread (EnableDebuging);
			return;
		}
        AndroidJavaClass cls = new AndroidJavaClass("com.fenbenix.pwdefenders.GoogleAnaliticsProxy");
        cls.CallStatic("EnableDebuging");
    }

	/// <summary>
	/// Label form; category, action and label go unchanged to the proxy's static SendEvent.
	/// </summary>
	private static void SendEvent(string category, string action, string label)
	{
        if (!TaskManager.Instance.IsMainThread())
        {
            // The lambda captures the three arguments, so the queued call sends the same values
            // once it runs on the main thread.
            TaskManager.Instance.DoInMainThread(() =>
			{
				SendEvent(category, action, label);
			});
            return;
        }
        AndroidJavaClass cls = new AndroidJavaClass("com.fenbenix.pwdefenders.GoogleAnaliticsProxy");
		cls.CallStatic("SendEvent", category, action, label);
	}

	/// <summary>
	/// Two-argument form with no label, and the same main-thread rule as the label form.
	/// </summary>
	private static void SendEvent(string category, string action)
	{
        if (!TaskManager.Instance.IsMainThread())
        {
            TaskManager.Instance.DoInMainThread(() =>
            {
                SendEvent(category, action);
            });
            return;
        }
        AndroidJavaClass cls = new AndroidJavaClass("com.fenbenix.pwdefenders.GoogleAnaliticsProxy");
		cls.CallStatic("SendEvent", category, action);
	}

	public static void ReportTutorialComplete()
	{
		SendEvent(GameplayCategory, "Tuorial Complete");
	}

	public static void ReportFirstBossKilled()
	{
		SendEvent(GameplayCategory, "Killed 1st boss");
	}

	public static void ReportAttemptToKillBoss()
	{
		SendEvent(GameplayCategory, "Attempt To Kill Boss");
	}

	public static void ReportReachedLevel(int lvl)
	{
		var levels = new int []{3,5,10,15};
		if (levels.Contains(lvl)) return;
		// The label joins the text Level with the number, so lvl 7 is sent as Level 7.
		SendEvent(GameplayCategory, "Reached Level", "Level " + lvl.ToString());
	}

	public static void ReportShopWasOpened()
	{
		SendEvent(BillingCategory, "Shop Was Opened");
	}

	public static void ReportFirstBuy()
	{
		SendEvent(BillingCategory, "Bought first buy pack");
	}

	/// <summary>
	/// The item id is sent as the label under the Purchase action.
	/// </summary>
	public static void ReportPurchase(string itemId)
	{
		SendEvent(BillingCategory, "Purchase", itemId);
	}

	public static void ReportSharing(string shareCategoty)
	{
		SendEvent(SocialCategory, "Sharing", shareCategoty);
	}

	public static void ReportOpenedWithPush(bool localPush)
	{
		// The label records whether the app was opened from a local or a remote push.
		SendEvent(SocialCategory, "Opened with push", localPush ? "Local" : "Remote");
	}
}
