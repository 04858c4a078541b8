/*
 * Declares the Facebook Unity callback delegates, enums for platform, HTTP verb, action type and
 * share mode, and the result interfaces. IResult carries the common error text, raw response,
 * parsed dictionary and cancel flag. Each specialised result interface extends it with the fields
 * of one kind of call, such as an access token, app link data, request id, group id or post id.
 * FacebookDelegate is constrained to IResult, so a callback can only be typed with one of these
 * results.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void InitDelegate();

	public enum FacebookUnityPlatform
	{
		/// <summary>
		/// Unknown is 0, the default value of the enum type, so a field of this type that is never
		/// assigned reads as Unknown.
		/// </summary>
		Unknown = 0,
		Android = 1,
		IOS = 2,
		WebGL = 3,
		WebPlayer = 4,
	}

	public enum HttpMethod
	{
		GET = 0,
		POST = 1,
		DELETE = 2,
	}

	public enum OGActionType
	{
		SEND = 0,
		ASKFOR = 1,
		TURN = 2,
	}

	public enum ShareDialogMode
	{
		AUTOMATIC = 0,
		NATIVE = 1,
		WEB = 2,
		FEED = 3,
	}

	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		string RawResult { get; }

		bool Cancelled { get; }
	}

	/// <summary>
	/// Internal, so CallbackId is visible only inside the assembly and not on the public IResult.
	/// </summary>
	internal interface IInternalResult : IResult
	{
		string CallbackId { get; }
	}

	public interface IAccessTokenRefreshResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppLinkResult : IResult
	{
		string Url { get; }

		string TargetUrl { get; }

		string Ref { get; }

		IDictionary<string, object> Extras { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }

		IEnumerable<string> To { get; }
	}

	public interface IGraphResult : IResult
	{
		IList<object> ResultList { get; }

		Texture2D Texture { get; }
	}

	public interface IGroupCreateResult : IResult
	{
		string GroupId { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}
}

namespace Facebook.Unity.Mobile
{
	/// <summary>
	/// Adds mobile-only completions to the general callback handler, and each receives its outcome
	/// as one message string.
	/// </summary>
	internal interface IMobileFacebookCallbackHandler : IFacebookCallbackHandler
	{
		void OnAppInviteComplete(string message);

		void OnFetchDeferredAppLinkComplete(string message);

		void OnRefreshCurrentAccessTokenComplete(string message);
	}
}

namespace Facebook.Unity.Mobile.Android
{
	internal interface IAndroidJavaClass
	{
		/// <summary>
		/// The generic overload returns a value from a static call with no arguments, and the other
		/// passes arguments and returns nothing.
		/// </summary>
		T CallStatic<T>(string methodName);

		void CallStatic(string methodName, params object[] args);
	}
}
