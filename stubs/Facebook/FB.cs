// Stand-in for the Facebook SDK 7 (Facebook.Unity.FB, AccessToken, FacebookSettings, IPayResult): initialises, stays logged out, login is declined, every call fails with an error result.
// Compiled into the game beside src/Facebook/Unity/FacebookContracts.cs, whose contract types its signatures use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		const string NotLoggedIn = "Not logged in to Facebook";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>
		/// onHideUnity is never called here, because no Facebook dialog ever opens; the SDK calls
		/// it when its own UI shows or hides over the game.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			PluginCallbacks.Post(delegate
			{
				IsInitialized = true;
				if (onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			Fail(callback, new FailedResult("Login declined", "{\"cancelled\":true,\"is_logged_in\":false}"));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Fail(callback, new FailedResult(NotLoggedIn, null));
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			Fail(callback, new FailedResult("No app link", null));
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			Fail(callback, new FailedResult(NotLoggedIn, null));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Fail(callback, new FailedResult(NotLoggedIn, null));
		}

		static void Fail<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if (callback != null)
			{
				PluginCallbacks.Post(delegate { callback(result); });
			}
		}

		public static class Canvas
		{
			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				Fail(callback, new FailedResult(NotLoggedIn, "{\"error_code\":1383010,\"error_message\":\"" + NotLoggedIn + "\"}"));
			}
		}
	}

	public interface IPayResult : IResult
	{
	}

	internal interface IFacebookCallbackHandler
	{
	}

	internal class FailedResult : IAppLinkResult, IAppRequestResult, IGraphResult, ILoginResult, IShareResult, IPayResult
	{
		public FailedResult(string error, string rawResult)
		{
			Error = error;
			RawResult = rawResult;
		}

		public string Error { get; private set; }

		public string RawResult { get; private set; }

		/// <summary>
		/// ResultDictionary stays null even when RawResult holds JSON, whereas the SDK's results
		/// parse RawResult into it.
		/// </summary>
		public IDictionary<string, object> ResultDictionary { get { return null; } }

		/// <summary>
		/// Cancelled stays false even for the declined login, whose RawResult says cancelled, so
		/// callers see that login as an Error; the SDK sets Cancelled from that raw result.
		/// </summary>
		public bool Cancelled { get { return false; } }

		public AccessToken AccessToken { get { return null; } }

		public string Url { get { return null; } }

		public string TargetUrl { get { return null; } }

		public string Ref { get { return null; } }

		public IDictionary<string, object> Extras { get { return null; } }

		public string RequestID { get { return null; } }

		public IEnumerable<string> To { get { return null; } }

		public IList<object> ResultList { get { return null; } }

		public Texture2D Texture { get { return null; } }

		public string PostId { get { return null; } }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }
	}

	public static class FacebookSettings
	{
		public static int SelectedAppIndex { get; set; }

		public static List<string> AppLabels = new List<string> { "defenders_ww" };
	}
}
