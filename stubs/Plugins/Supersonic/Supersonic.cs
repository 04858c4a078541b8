// Stand-in for the Supersonic ads SDK (Supersonic.Agent, SupersonicConfig, SupersonicEvents, SupersonicError, SupersonicPlacement): initialises, but no video or offerwall is ever available.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Supersonic
{
	public static class Agent
	{
		public static void start()
		{
		}

		public static void initRewardedVideo(string appKey, string userId)
		{
			PluginCallbacks.Post(delegate
			{
				SupersonicEvents.Raise(SupersonicEvents.onRewardedVideoInitSuccessEvent);
				if (SupersonicEvents.onVideoAvailabilityChangedEvent != null)
				{
					SupersonicEvents.onVideoAvailabilityChangedEvent(false);
				}
			});
		}

		public static void initOfferwall(string appKey, string userId)
		{
			PluginCallbacks.Post(delegate { SupersonicEvents.Raise(SupersonicEvents.onOfferwallInitSuccessEvent); });
		}

		public static bool isRewardedVideoAvailable()
		{
			return false;
		}

		/// <summary>
		/// This does nothing, so no ad opens and no rewarded-video event fires, while the real SDK
		/// plays the video and raises the opened, rewarded and closed events.
		/// </summary>
		public static void showRewardedVideo(string placementName)
		{
		}

		public static bool isOfferwallAvailable()
		{
			return false;
		}

		public static void showOfferwall()
		{
			PluginCallbacks.Post(delegate
			{
				if (SupersonicEvents.onOfferwallShowFailEvent != null)
				{
					SupersonicEvents.onOfferwallShowFailEvent(new SupersonicError(509, "No offerwall available"));
				}
			});
		}

		public static void onPause()
		{
		}

		public static void onResume()
		{
		}
	}
}

public class SupersonicConfig
{
	public static readonly SupersonicConfig Instance = new SupersonicConfig();

	public bool ClientSideCallbacks { get; private set; }

	public void setClientSideCallbacks(bool status)
	{
		ClientSideCallbacks = status;
	}
}

public class SupersonicError
{
	readonly int _code;
	readonly string _description;

	public SupersonicError(int code, string description)
	{
		_code = code;
		_description = description;
	}

	public int getErrorCode()
	{
		return _code;
	}

	public string getDescription()
	{
		return _description;
	}
}

public class SupersonicPlacement
{
	readonly string _name;
	readonly int _amount;

	public SupersonicPlacement(string name, int amount)
	{
		_name = name;
		_amount = amount;
	}

	public string getPlacementName()
	{
		return _name;
	}

	public int getRewardAmount()
	{
		return _amount;
	}
}

public class SupersonicEvents : MonoBehaviour
{
	public static Action onRewardedVideoInitSuccessEvent;
	public static Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static Action onRewardedVideoAdOpenedEvent;
	public static Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static Action onRewardedVideoAdClosedEvent;
	public static Action<bool> onVideoAvailabilityChangedEvent;
	public static Action onVideoStartEvent;
	public static Action onVideoEndEvent;
	public static Action onOfferwallInitSuccessEvent;
	public static Action<SupersonicError> onOfferwallInitFailEvent;
	public static Action onOfferwallOpenedEvent;
	public static Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
	public static Action onOfferwallClosedEvent;
	public static Action<SupersonicError> onOfferwallShowFailEvent;
	public static Action<SupersonicError> onGetOfferwallCreditsFailEvent;

	internal static void Raise(Action handler)
	{
		if (handler != null)
		{
			handler();
		}
	}
}
