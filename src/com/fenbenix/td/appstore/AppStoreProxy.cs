/*
 * Static layer between the billing code and the _TD functions; its public methods add editor,
 * platform and connectivity checks before calling them. As written here, every _TD function has a
 * C# body that returns a constant: true for can-pay, ready and purchase; false for cancellation,
 * product retrieval and restore; and an empty string for the receipt and the unvalidated product
 * ID. The one instance member, RestorePurchases, is reached through a lazily created singleton.
 */
using System;
using System.Linq;
using com.fenbenix.td.core;
using UnityEngine;
using System.Runtime.InteropServices;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.appstore
{
  public class AppStoreProxy
  {
    static AppStoreProxy _instance = null;
    static readonly object _sync = new object ();

    AppStoreProxy() {}

    static bool _TDCanMakePayments()
    {
      return true;
    }

    static bool _TDReadyToMakePayments()
    {
      return true;
    }

    /// <summary>
    /// Takes the ID array together with its length.
    /// </summary>
    static void _TDRequestProducts([In, Out] string[] productIdentifiers, uint arrayCount)
    {
    }

    static bool _TDPurchaseProduct(string productID)
    {
      return true;
    }

    static string _TDGetRecieptForProductID(string productID)
    {
      return String.Empty;
    }

    static void _TDFinishTransactionByProductID(string reciept, bool success)
    {
    }

    static string _TDGetUnvalidatedPurchaseProductID()
    {
      return String.Empty;
    }

    static bool _TDHasCancelledPurchaseWithProductID(string productID)
    {
      return false;
    }

    static bool _TDRetrieveSKProduct(ref AppStoreProduct skProduct)
    {
      return false;
    }

    static bool _TDRestorePurchases()
    {
      return false;
    }

    public delegate void DictionaryVisitorHandler(string key, string value);

    /// <summary>
    /// Creating the instance inside the lock makes concurrent first accesses get the same object.
    /// </summary>
    public static AppStoreProxy Instance
    {
      get
      {
        lock (_sync)
        {
          if (_instance == null)
          {
            _instance = new AppStoreProxy();
          }
          return _instance;
        }
      }
    }

    /// <summary>
    /// Always true in the editor; elsewhere it needs network reachability and a ready store.
    /// </summary>
    public static bool IsReadyToMakePayments
    {
      get
      {
        if (Application.isEditor)
        {
          return true;
        }
        return (Application.internetReachability != NetworkReachability.NotReachable) && _TDReadyToMakePayments();
      }
    }

    /// <summary>
    /// Only iPhone and Android check reachability; every other platform is assumed to be connected.
    /// </summary>
    public static bool CheckInternetConnection()
    {
      if (Application.platform == RuntimePlatform.IPhonePlayer ||
        Application.platform == RuntimePlatform.Android)
      {
        return (Application.internetReachability != NetworkReachability.NotReachable);
      }
      return true;
    }

    public static bool CanMakePayments
    {
      get
      {
        if (Application.isEditor)
        {
          return true;
        }
        return _TDCanMakePayments();
      }
    }

    public static void RequestProducts()
    {
      ShopCardSettingSL[] purchasedShopCards = ResourceManager.Instance.ShopCards.PurchasedShopCards;
      string[] ids = purchasedShopCards.Select(sc => sc.productID).Distinct().ToArray();
      // Only an iPhone player build sends the request; the editor and other platforms return
      // without requesting anything.
      if (Application.isEditor || Application.platform != RuntimePlatform.IPhonePlayer)
      {
        return;
      }
      if (CheckInternetConnection() && CanMakePayments)
      {
        _TDRequestProducts(ids, (uint)ids.Length);
      }
    }
    
    /// <summary>
    /// Returns false without reaching the store when offline or when payments are not allowed, and
    /// AppStoreBilling then does not start polling.
    /// </summary>
    public static bool PurchaseProduct(string productID)
    {
      if (CheckInternetConnection() && CanMakePayments)
      {
        return _TDPurchaseProduct(productID);
      }
      return false;
    }

    public static string CheckPurchaseComplete(string productID)
    {
      return _TDGetRecieptForProductID(productID);
    }

    public static bool CheckCancelledTransaction(string productID)
    {
      return _TDHasCancelledPurchaseWithProductID(productID);
    }

    /// <summary>
    /// The product ID is passed as the first argument of the _TD call.
    /// </summary>
    public static void FinishTransaction(string productID, bool success)
    {
      _TDFinishTransactionByProductID(productID, success);
    }

    public static string GetUnvalidatedPurchaseProductID()
    {
      return _TDGetUnvalidatedPurchaseProductID();
    }

    public static bool GetAppStoreProduct(ref AppStoreProduct product)
    {
      return _TDRetrieveSKProduct(ref product);
    }

    public void RestorePurchases()
    {
      _TDRestorePurchases();
    }

  }

}
