/*
 * Abstract base for store back ends. It declares the operations shop code calls and the events
 * that code subscribes to. Subclasses report outcomes through the protected On... methods, and
 * each of these raises its matching event only when there is a subscriber. ConsumeProduct,
 * TryRestorePurchases and Update do nothing here, so a subclass overrides only the ones it needs.
 */
using com.fenbenix.td.appstore;
using com.fenbenix.td.core;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class Billing {

  /// <summary>
  /// Public field that AppStoreBilling sets to true once products have loaded and to false when a
  /// purchase starts.
  /// </summary>
  public bool WaitingForUnvalidatedPurchaseProductID;
  public abstract void Init();
  public abstract bool IsReadyToMakePayments { get; }
  public abstract bool WaitingForProducts { get; set; }

  public event Action AppStoreError;
  /// <summary>
  /// AppStoreBilling passes the product ID and then the receipt string.
  /// </summary>
  public event Action<string, string> VerificationRequest;
  public event Action<string, string> SilentVerificationRequest;
  public event Action TransactionCancelled;
  public event Action<string> ShopError;
  public event Action<string> PurchaseComplete;

  public abstract bool CanMakePayments { get; }
  public abstract void RequestProducts();
  public abstract bool PurchaseProduct(string productId);
  public abstract void FinishTransaction(string productId, bool success);
  public abstract void RestorePurchases();

  public virtual void ConsumeProduct(string productId)
  {
  }

  public abstract string GetLocalPrice(string productId);
  public abstract void ReportToFlyer(ShopCardSettingSL boughtCardSettings);

  public virtual void TryRestorePurchases()
  {
  }

  public virtual void Update()
  {
  }

  /// <summary>
  /// AppStoreBilling calls this when a pending purchase passes PURCHASE_CANCEL_TIMEOUT.
  /// </summary>
  protected virtual void OnAppStoreTimeout()
  {
    if(AppStoreError != null)
    {
      AppStoreError();
    }
  }

  /// <summary>
  /// The null check matters because invoking an event that has no subscribers throws
  /// NullReferenceException.
  /// </summary>
  protected virtual void OnVerificationRequest(string productId, string param)
  {
    if(VerificationRequest != null)
    {
      VerificationRequest(productId, param);
    }
  }

  protected virtual void OnSilentVerificationRequest(string productId, string param)
  {
    if(SilentVerificationRequest != null)
    {
      SilentVerificationRequest(productId, param);
    }
  }

  protected virtual void OnTransactionCancelled()
  {
    if(TransactionCancelled != null)
    {
      TransactionCancelled();
    }
  }

  protected virtual void OnShopError(String error)
  {
    if(ShopError != null)
    {
      ShopError(error);
    }
  }

  protected virtual void OnPurchaseComplete(String productId)
  {
    if(PurchaseComplete != null)
    {
      PurchaseComplete(productId);
    }
  }
}
