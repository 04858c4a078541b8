/*
 * Implements Billing on top of the static AppStoreProxy calls, learning about results by polling
 * in Update rather than through callbacks, so Update has to be called every frame for anything to
 * progress. RequestProducts sets WaitingForProducts. Once the proxy reports it is ready, Update
 * loads details for the distinct product IDs of the purchased shop cards, caches them in
 * _productDict, stores each price string in PlayerPrefs, and switches on the unvalidated-purchase
 * poll, which only acts in the editor. PurchaseProduct starts a second poll that looks for a
 * receipt or a cancellation every PURCHASE_TIMEOUT seconds and gives up after
 * PURCHASE_CANCEL_TIMEOUT seconds. Every outcome leaves through the base class's protected On...
 * methods, which raise Billing's events.
 */
using com.fenbenix.td.appstore;

using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using System.Linq;

public class AppStoreBilling : Billing
{
  /// <summary>
  /// Seconds between receipt and cancellation checks while a purchase is pending.
  /// </summary>
  public static float PURCHASE_TIMEOUT = 1f;
  public static int PURCHASE_ATTEMPTS = 5;
  /// <summary>
  /// Seconds between polls for an unvalidated purchase; the poll only runs in the editor.
  /// </summary>
  public static float UNVALIDATED_PURCHASE_TIMEOUT = 5f;
  /// <summary>
  /// Seconds after PurchaseProduct before a purchase that is still pending is dropped with
  /// OnAppStoreTimeout.
  /// </summary>
  public static float PURCHASE_CANCEL_TIMEOUT = 45f;

  bool _waitingForPurchase;
  string _waitingForPurchaseProductID;
  /// <summary>
  /// Time since the last receipt check; a value of 0 makes the next Update check at once.
  /// </summary>
  float _purchaseTimeout;
  float _unvalidatedPurchaseTimeout;
  /// <summary>
  /// Reset to 0 only by a successful PurchaseProduct, so it measures the age of the current
  /// purchase.
  /// </summary>
  float _purchaseCancelTimeout;

  /// <summary>
  /// Keyed by product ID, cleared and refilled on each product refresh, and holds only the products
  /// the proxy could retrieve.
  /// </summary>
  private Dictionary<string, AppStoreProduct> _productDict = new Dictionary<string, AppStoreProduct>();

  public AppStoreBilling() : base()
  {

  }

  public override void Init()
  {
  }

  public override bool IsReadyToMakePayments
  {
    get { return AppStoreProxy.IsReadyToMakePayments; }
  }

  public override bool WaitingForProducts
  {
    get;
    set;
  }

  /// <summary>
  /// Prefers the product loaded in this session, then the price string saved in PlayerPrefs under
  /// the product ID by an earlier refresh, so a price can be shown before products load; otherwise
  /// returns an empty string.
  /// </summary>
  public override string GetLocalPrice(string productId)
  {
    AppStoreProduct product;
    if(_productDict.TryGetValue(productId, out product))
    {
      return product.priceLocale;
    }
    else
    {
      if(UnityEngine.PlayerPrefs.HasKey(productId))
      {
        return UnityEngine.PlayerPrefs.GetString(productId);
      }
    }
    return String.Empty;
  }

  public override void Update()
  {
    if(UnityEngine.Application.isEditor)
    {
      if(WaitingForUnvalidatedPurchaseProductID)
      {
        // The first check runs while the accumulator is still about zero, and later ones each time
        // it reaches UNVALIDATED_PURCHASE_TIMEOUT; at 60 fps with 5 s that is roughly every 300
        // frames.
        if(Math.Abs(_unvalidatedPurchaseTimeout) < UnityEngine.Mathf.Epsilon || _unvalidatedPurchaseTimeout >= UNVALIDATED_PURCHASE_TIMEOUT)
        {

          string productID = AppStoreProxy.GetUnvalidatedPurchaseProductID();
          string recept = AppStoreProxy.CheckPurchaseComplete(productID);

          if(!String.IsNullOrEmpty(productID))
          {
            // The flag stays set, so while an unvalidated product ID keeps coming back,
            // verification is requested again every interval until PurchaseProduct clears the
            // flag.
            MessageBoxManager.Instance.ShowWaitWithConnectionCheck(
              MessageBoxManager.Instance.ShowConnectionError);
            OnVerificationRequest(productID, recept);
          }
          _unvalidatedPurchaseTimeout = 0;
        }
        _unvalidatedPurchaseTimeout += UnityEngine.Time.deltaTime;
      }
    }

    // Runs once per RequestProducts, because the flag is cleared on the first ready frame.
    if(WaitingForProducts && AppStoreProxy.IsReadyToMakePayments)
    {
      _productDict.Clear();
      WaitingForProducts = false;

      ShopCardSettingSL[] purchasedShopCards = ResourceManager.Instance.ShopCards.PurchasedShopCards;
      // Distinct is required because several cards can share a product ID, and Dictionary.Add
      // throws on a duplicate key.
      string[] ids = purchasedShopCards.Select(sc => sc.productID).Distinct().ToArray();

      foreach (string id in ids)
      {
        var product = new AppStoreProduct();
        product.productID = id;
        // The product goes in by ref with only productID set; on success it is expected to come
        // back with the price fields filled, and only then is it cached.
        if (AppStoreProxy.GetAppStoreProduct(ref product))
        {
          _productDict.Add(product.productID, product);
          UnityEngine.PlayerPrefs.SetString(product.productID, product.priceLocale);
        }
      }
      // Unvalidated purchases are polled only after the products have loaded.
      WaitingForUnvalidatedPurchaseProductID = true;
    }

    if(_waitingForPurchase)
    {
      // The exact comparison with 0 holds because the timer is reset to the literal 0 after each
      // check; with PURCHASE_TIMEOUT = 1 the first check runs on the first frame and later ones
      // once at least 1 s has built up.
      if(_purchaseTimeout == 0 || _purchaseTimeout >= PURCHASE_TIMEOUT)
      {
        string recept = AppStoreProxy.CheckPurchaseComplete(_waitingForPurchaseProductID);
        bool isTransactionCancelled = AppStoreProxy.CheckCancelledTransaction(_waitingForPurchaseProductID);
        
        // A cancellation is handled before a receipt, so if both are reported the purchase counts
        // as cancelled.
        if(isTransactionCancelled)
        {
          _waitingForPurchase = false;
          OnTransactionCancelled();
        }
        else if(!String.IsNullOrEmpty(recept))
        {
          _waitingForPurchase = false;
          OnVerificationRequest(_waitingForPurchaseProductID, recept);
        }
        // Reset even when nothing was found, so the next check comes a full interval later.
        _purchaseTimeout = 0;
      }

      // The cancel timer is checked on its own, separately from the receipt interval.
      if(_purchaseCancelTimeout >= PURCHASE_CANCEL_TIMEOUT)
      {
        _waitingForPurchase = false;
        OnAppStoreTimeout();
      }

      _purchaseTimeout += UnityEngine.Time.deltaTime;
      _purchaseCancelTimeout += UnityEngine.Time.deltaTime;
    }
  }

  public override bool CanMakePayments
  {
    get { return AppStoreProxy.CanMakePayments; }
  }

  /// <summary>
  /// Reports only products loaded in this session, not the PlayerPrefs prices, using the store's
  /// currency code and price under the event name "purchase_" plus the card key.
  /// </summary>
  public override void ReportToFlyer(ShopCardSettingSL boughtCardSettings)
  {
    AppStoreProduct product;
    if(AppsFlyerBinding.Instance != null && _productDict.TryGetValue(boughtCardSettings.productID, out product))
    {
      AppsFlyerBinding.Instance.SetCurrencyCode(product.currencyCode);
      AppsFlyerBinding.Instance.Purchase("purchase_" + boughtCardSettings.key, product.price);
    }
    else
    {
      Logger.LogWarning(String.Format("Cannot retrieve AppStoreProduct for card {0}", boughtCardSettings.key));
    }
  }

  /// <summary>
  /// Returns straight away; the answer is picked up later by Update.
  /// </summary>
  public override void RequestProducts()
  {
    WaitingForProducts = true;
    AppStoreProxy.RequestProducts();
  }

  /// <summary>
  /// On success it records the pending product, stops the unvalidated poll and restarts the cancel
  /// timer; when the proxy refuses, the state is left as it was.
  /// </summary>
  public override bool PurchaseProduct(string productId)
  {
    if(AppStoreProxy.PurchaseProduct(productId))
    {
      _waitingForPurchase = true;
      _waitingForPurchaseProductID = productId;
      WaitingForUnvalidatedPurchaseProductID = false;
      _purchaseCancelTimeout = 0;
      return true;
    }
    return false;
  }

  public override void FinishTransaction(string productId, bool success)
  {
    AppStoreProxy.FinishTransaction(productId, success);
  }

  public override void RestorePurchases()
  {
    AppStoreProxy.Instance.RestorePurchases();
  }
}
