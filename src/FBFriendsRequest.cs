/*
 * Sends a localized Facebook app request that invites friends. When the reply lists recipients, it
 * passes one id string per invited friend to the profile. Request checks the network and logs in
 * if needed, SendRequest issues the request, and RequestCallback parses the JSON reply. Replies
 * are ignored once the daily invite reward flag is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class FBFriendsRequest
{
    /// <summary>
    /// With no network this only shows an error box. If login fails or is cancelled, nothing is
    /// sent.
    /// </summary>
    public void Request()
    {
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            MessageBoxManager.Instance.Show(Localization.instance.Get("#MSGBOX_FACEBOOK_TITLE"),
                                            Localization.instance.Get("#NET_ERROR"),
                                            null,
                                            Localization.instance.Get("#OK"),
                                            null,
                                            null,
                                            true);
            return;
        }

        if (!FacebookManager.Instance.IsFBLoggedIn)
        {
            FacebookManager.Instance.FBLogin(delegate(bool loggedIn)
            {
                if(loggedIn)
                    SendRequest();
            });
        }else
        {
            SendRequest();
        }
    }

    void SendRequest()
    {
        string title = Localization.instance.Get("#FB_REQUEST_TITLE");
        // The title is cut to 50 characters and the message to 60, so a 70-character title keeps
        // its first 50.
        if(title.Length >= 50)
        {
            title = title.Substring(0, 50);
        }
        string message = Localization.instance.Get("#FB_REQUEST_MESSAGE");
        if (message.Length >= 60)
        {
            message = message.Substring(0, 60);
        }

        // Only the message, title and callback carry values; the other arguments are left null or
        // empty.
        Facebook.Unity.FB.AppRequest(message,      
            null,
            null,
            null,
            null,
            string.Empty,
            title,
            RequestCallback);

        // On web player builds, a wait box with a connection check stays open until
        // RequestCallback closes it.
        if(Application.platform == RuntimePlatform.OSXWebPlayer ||
            Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            MessageBoxManager.Instance.ShowWaitWithConnectionCheck(MessageBoxManager.Instance.ShowFBNetError);
        }
    }

    void RequestCallback(Facebook.Unity.IAppRequestResult responce)
    {
		if(Application.platform == RuntimePlatform.OSXWebPlayer ||
            Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            MessageBoxManager.Instance.CloseWaitWithConnectionCheck();
        }
        AndroidUtils.HideNavigationPanel();

        // The daily flag is checked before the error checks, so once the reward is claimed every
        // reply is dropped, even a valid one.
        if (ProfileManager.Instance.Profile.CheckFlag(com.fenbenix.td.model.FlagProperties.DailyInviteRewarded))
        {
            Debug.Log("Invite reward has already been claimed today!");
            return;
        }

        if (!string.IsNullOrEmpty(responce.Error))
        {
            Debug.Log("Responce error: " + responce.Error);
            return;
        }
        if (responce.RawResult == null)
        {
            Debug.Log("Responce text is NULL");
            return;
        }
        // The raw reply is parsed as a JSON object: the request id is read from "request" and the
        // recipient list from "to".
        var result = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(responce.RawResult);
        if (result == null || result.Count == 0)
        {
            Debug.Log("Responce data is NULL of empty");
            return;
        }
        object requstId;
        result.TryGetValue("request", out requstId);
        object recipientObj;
        if (!result.TryGetValue("to", out recipientObj))
        {
            Debug.Log("Responce dont have 'to' key");
            return;
        }
        var recipientIds = (List<object>)recipientObj;
        int size = recipientIds.Count;
        string[] inviteFriendDetailsList = new string[size];
        for (int i = 0; i < size; i++)
        {
            // Each entry joins the request id and a recipient id with an underscore; for example,
            // request 123 and recipient 456 give "123_456".
            inviteFriendDetailsList[i] = requstId.ToString() + "_" + recipientIds[i].ToString();
        }

        ProfileManager.Instance.InviteFriends(inviteFriendDetailsList);
    }
}
