// Stand-in for the Prime31 Google Play billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo): billing is supported, but every purchase fails as unpaid unless a test has approved it with GoogleIAB.ApprovePurchase.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string productId;
	public string orderId;
	public string purchaseToken;
	public string originalJson;
	public string signature;
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;
}

public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported()
	{
		if (billingSupportedEvent != null)
		{
			billingSupportedEvent();
		}
	}

	internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null)
		{
			queryInventorySucceededEvent(purchases, skus);
		}
	}

	internal static void PurchaseSucceeded(GooglePurchase purchase)
	{
		if (purchaseCompleteAwaitingVerificationEvent != null)
		{
			purchaseCompleteAwaitingVerificationEvent(purchase.originalJson, purchase.signature);
		}
		if (purchaseSucceededEvent != null)
		{
			purchaseSucceededEvent(purchase);
		}
	}

	internal static void PurchaseFailed(string error)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(error);
		}
	}

	internal static void ConsumeSucceeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null)
		{
			consumePurchaseSucceededEvent(purchase);
		}
	}

	internal static void ConsumeFailed(string error)
	{
		if (consumePurchaseFailedEvent != null)
		{
			consumePurchaseFailedEvent(error);
		}
	}
}

public static class GoogleIAB
{
	static readonly List<string> _approved = new List<string>();
	static readonly List<GooglePurchase> _owned = new List<GooglePurchase>();
	static int _orders;

	public static bool LoggingEnabled { get; private set; }

	public static bool AutoVerifySignatures { get; private set; }

	public static void ApprovePurchase(string productId)
	{
		_approved.Add(productId);
	}

	public static void enableLogging(bool shouldEnable)
	{
		LoggingEnabled = shouldEnable;
	}

	public static void setAutoVerifySignatures(bool shouldVerify)
	{
		AutoVerifySignatures = shouldVerify;
	}

	/// <summary>
	/// publicKey is ignored and billing is reported supported on the next frame; the plug-in uses
	/// the key to check purchase signatures, which are empty here.
	/// </summary>
	public static void init(string publicKey)
	{
		PluginCallbacks.Post(GoogleIABManager.BillingSupported);
	}

	public static void queryInventory(string[] skus)
	{
		List<GooglePurchase> owned = _owned.FindAll(p => Array.IndexOf(skus, p.productId) >= 0);
		// The sku details handed back are always an empty list, so no prices are known; the
		// plug-in returns details, with price, for each requested sku the store knows.
		PluginCallbacks.Post(delegate { GoogleIABManager.QueryInventorySucceeded(owned, new List<GoogleSkuInfo>()); });
	}

	public static void purchaseProduct(string sku)
	{
		if (!_approved.Remove(sku))
		{
			PluginCallbacks.Post(delegate { GoogleIABManager.PurchaseFailed("Purchase of " + sku + " failed: not paid"); });
			return;
		}
		_orders++;
		GooglePurchase purchase = new GooglePurchase
		{
			productId = sku,
			orderId = "test." + _orders,
			purchaseToken = "token." + _orders,
			signature = string.Empty
		};
		purchase.originalJson = Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object>
		{
			{ "orderId", purchase.orderId },
			{ "productId", sku },
			{ "purchaseState", 0 },
			{ "purchaseToken", purchase.purchaseToken }
		});
		_owned.Add(purchase);
		PluginCallbacks.Post(delegate { GoogleIABManager.PurchaseSucceeded(purchase); });
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = _owned.Find(p => p.productId == sku);
		if (purchase == null)
		{
			PluginCallbacks.Post(delegate { GoogleIABManager.ConsumeFailed("Item not owned: " + sku); });
			return;
		}
		_owned.Remove(purchase);
		PluginCallbacks.Post(delegate { GoogleIABManager.ConsumeSucceeded(purchase); });
	}
}
