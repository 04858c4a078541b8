#if UNITY_ANDROID
using System;
using System.Collections.Generic;
using System.Linq;

using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;

using UnityEngine;

public class GooglePlayBilling : Billing
{
  private Queue<string> _productsToConsume = new Queue<string>();
  private Queue<GooglePurchase> _productsToRestore = new Queue<GooglePurchase>();

  private bool _isReadyToMakePayments = false;
  private bool _canMakePayments = true;

  private bool _busyWithVerify = false;

  private bool _nonSilentRestore = false;

  private Dictionary<string, GoogleSkuInfo> _productDict = new Dictionary<string, GoogleSkuInfo>();

  #region Overridden Methods

  public override void Init()
  {
    var obj = new GameObject("AIBListener");
    UnityEngine.Object.DontDestroyOnLoad(obj);

    obj.AddComponent<GoogleIABManager>();

    GoogleIABManager.billingSupportedEvent += OnBillingSupportedEvent;
    GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupportedEvent;
    GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceededEvent;
    GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailedEvent;
    GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnPurchaseCompleteAwaitingVerificationEvent;
    GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceededEvent;
    GoogleIABManager.purchaseFailedEvent += OnPurchaseFailedEvent;
    GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceededEvent;
    GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailedEvent;

    GoogleIAB.enableLogging(false);
    GoogleIAB.setAutoVerifySignatures(false);

    GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY");
  }

  public override bool IsReadyToMakePayments => _isReadyToMakePayments && !_busyWithVerify;

  public override bool WaitingForProducts { get; set; }

  public override bool CanMakePayments => _canMakePayments;

  public override void RequestProducts()
  {
    RestorePurchases();
  }

  public override bool PurchaseProduct(string productId)
  {
    // Set the flag, to restore purchases if something goes wrong
    ProfileManager.Instance.Profile.SetFlag(FlagProperties.NeedPurcheseRestore, true);
    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);

    // Prepare for the completion for successful transactions
    _isReadyToMakePayments = false;

    GoogleIAB.purchaseProduct(productId);

    return true;
  }

  public override void FinishTransaction(string productId, bool success)
  {
    _isReadyToMakePayments = true;

    _busyWithVerify = false;

    if (!success) TryStartRestore();
  }

  public override void RestorePurchases()
  {
    var products = ResourceManager.Instance.ShopCards.PurchasedShopCards;

    var productIds = products.Select(sc => sc.productID).Distinct().ToArray();

    GoogleIAB.queryInventory(productIds);

    // Block makepayments until complete
    _isReadyToMakePayments = false;
  }

  public override string GetLocalPrice(string productId)
  {
    GoogleSkuInfo info;
    if (_productDict.TryGetValue(productId, out info))
    {
      return GenerateLocalPrice(info);
    }
    else
    {
      if (PlayerPrefs.HasKey(productId))
      {
        return PlayerPrefs.GetString(productId);
      }
      else
      {
        return string.Empty;
      }
    }
  }

  public override void ReportToFlyer(ShopCardSettingSL boughtCardSettings)
  {
    if (AppsFlyerBinding.Instance != null)
    {
      AppsFlyerBinding.Instance.SetCurrencyCode("USD");

      var price = boughtCardSettings.price*0.01f;
      AppsFlyerBinding.Instance.Purchase(string.Format("purchase_{0}", boughtCardSettings.key), price.ToString("0.00"));
    }
    else
    {
      Logger.LogWarning(string.Format("Cannot retrieve Product Sku for card {0}", boughtCardSettings.key));
    }
  }
  #endregion

  #region Event Handlers

  private void OnBillingSupportedEvent()
  {
    _isReadyToMakePayments = true;
    _canMakePayments = true;
    WaitingForProducts = true;
  }

  // If billing is not available, disable payments
  private void OnBillingNotSupportedEvent(string error)
  {
    _isReadyToMakePayments = false;
    _canMakePayments = false;
  }

  // Deal with restore and query events
  private void OnQueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
  {
    var products = ResourceManager.Instance.ShopCards.PurchasedShopCards;

    var productIds = products.Select(sc => sc.productID).Distinct().ToArray();

    foreach (var id in productIds)
    {
      foreach (var sku in skus)
      {
        if (sku.productId == id)
        {
          if (!_productDict.ContainsKey(id))
          {
            _productDict.Add(id, sku);
            PlayerPrefs.SetString(id, GenerateLocalPrice(sku));
          }
          break;
        }
      }
    }

    foreach (var p in purchases)
    {
      var dublicateFound = false;
      foreach (var rp in _productsToRestore)
        if (rp.productId == p.productId)
        {
          dublicateFound = true;
          break;
        }

      if (!dublicateFound)
      {
        _productsToRestore.Enqueue(p);
      }
    }

    _isReadyToMakePayments = true;

    if (_productsToRestore.Count == 0)
    {
      _nonSilentRestore = false;
      OnShopError("Inventory is empty");
    }
    TryStartRestore();
  }

  private string GenerateLocalPrice(GoogleSkuInfo sku)
  {
    return sku.price;
  }

  private void OnQueryInventoryFailedEvent(string error)
  {
    Logger.LogWarning("Error loading inventory:" + error);

    // Ready, but with errors.
    _isReadyToMakePayments = true;
  }

  // Deal with purchase events
  private void OnPurchaseCompleteAwaitingVerificationEvent(string json, string key)
  {
    Logger.LogInfo("Unity::" + json + " :: " + key);

    var extractedDictionary = Facebook.MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
    if (extractedDictionary != null && extractedDictionary.ContainsKey("productId"))
    {
      ProfileManager.Instance.Profile.SetFlag(FlagProperties.NeedPurcheseRestore, false);
      ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);

      _busyWithVerify = true;

      OnVerificationRequest(extractedDictionary["productId"].ToString(), json + "::" + key);
    }
    else
    {
      // Set the flag, to restore purchases if something goes wrong
      ProfileManager.Instance.Profile.SetFlag(FlagProperties.NeedPurcheseRestore, true);
      ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);

      OnShopError("No product ID");
      TryRestorePurchases();
      _isReadyToMakePayments = true;
    }
  }

  private void OnPurchaseSucceededEvent(GooglePurchase p)
  {
    _isReadyToMakePayments = true;
  }

  private void OnPurchaseFailedEvent(string error)
  {
    Debug.Log(error);
    ProfileManager.Instance.Profile.SetFlag(FlagProperties.NeedPurcheseRestore, true);

    _isReadyToMakePayments = true;

    if (!string.IsNullOrEmpty(error) && error.Contains("response: 7:Item Already Owned"))
    {
      _nonSilentRestore = true;
    }
    else
    {
      OnShopError(error);
    }

    TryRestorePurchases();
  }

  private void OnConsumePurchaseSucceededEvent(GooglePurchase p)
  {
    Debug.Log(p.productId + " - was consumed");

    _isReadyToMakePayments = true;

    if (_productsToConsume.Count > 0)
    {
      TryConsumeProduct();
    }
    else
    {
      TryStartRestore();
    }
  }

  private void OnConsumePurchaseFailedEvent(string error)
  {
    Debug.Log(error + " - consume error");

    _isReadyToMakePayments = true;
  }

  public override void ConsumeProduct(string productId)
  {
    if (_productsToConsume.Contains(productId))
    {
      return;
    }

    _isReadyToMakePayments = false;

    _productsToConsume.Enqueue(productId);

    TryConsumeProduct();
  }

  void TryConsumeProduct()
  {
    if (_productsToConsume.Count > 0)
    {
      GoogleIAB.consumeProduct(_productsToConsume.Dequeue());
      _isReadyToMakePayments = false;
    }
  }

  void TryStartRestore()
  {
    if (_productsToRestore.Count > 0 && !_busyWithVerify)
    {
      var p = _productsToRestore.Dequeue();

      _busyWithVerify = true;

      _isReadyToMakePayments = false;
      if (!_nonSilentRestore)
      {
        OnSilentVerificationRequest(p.productId, p.originalJson + "::" + p.signature);
      }
      else
      {
        OnVerificationRequest(p.productId, p.originalJson + "::" + p.signature);
      }

      _nonSilentRestore = false;
    }
  }

  public override void TryRestorePurchases()
  {
    if (_busyWithVerify)
    {
      return;
    }

    var products = ResourceManager.Instance.ShopCards.PurchasedShopCards;
    var productIds = products.Select(sc => sc.productID).Distinct().ToArray();
    _isReadyToMakePayments = false;

    GoogleIAB.queryInventory(productIds);
  }
  #endregion
}

#endif
