/*
 * Purchase flow for the Kongregate platform. PurchaseProduct stores the product id and hands a
 * callback to the manager. When that callback gets "true", the user's items are fetched and sent
 * for verification. FinishTransaction clears the id, and a later purchase callback then returns
 * early.
 */
using System.Collections.Generic;

using com.fenbenix.td.core;



public class KongregateBilling : Billing
{
  private string _productId;

  #region Overridden
  public override void Init() {}

  public override bool IsReadyToMakePayments
  {
    get { return true; }
  }

  public override bool WaitingForProducts { get; set; }

  /// <summary>
  /// Reading this property has a side effect. For a guest, each read opens the registration box and
  /// returns false.
  /// </summary>
  public override bool CanMakePayments
  {
    get
    {
      if (KongregateManager.Instance.IsGuest)
      {
        KongregateManager.Instance.ShowRegistrationBox();
        return false;
      }
      return true;
    }
  }

  public override void RequestProducts() {}

  public override bool PurchaseProduct(string productId)
  {
    _productId = productId;
    KongregateManager.Instance.PurchaseProduct(_productId, PurchaseCallback);
    return true;
  }

  private void UserItemsCallback(string result)
  {
    if (!string.IsNullOrEmpty(result))
    {
      // The payload is the game auth token and the item result joined by a comma.
      OnVerificationRequest(_productId, KongregateManager.Instance.GameAuthToken + "," + result);
    }
    else
    {
      OnShopError("No items");
    }
  }

  private void PurchaseCallback(string result)
  {
    if (string.IsNullOrEmpty(_productId)) return;

    if (result == "true")
    {
      KongregateManager.Instance.GetUserItems(UserItemsCallback);
    }
    else
    {
      OnTransactionCancelled();
    }
  }

  public override void FinishTransaction(string productId, bool success)
  {
    _productId = string.Empty;
  }

  public override void RestorePurchases()
  {
  }

  public override string GetLocalPrice(string productId)
  {
    Dictionary<string, int> prices = KongregateManager.Instance.Prices;
    int priceInCash;
    // A price of 50 gives "50 kreds". An unknown product returns "0", not an empty string.
    if (prices.TryGetValue(productId, out priceInCash))
      return priceInCash + " kreds";
    else return "0";
  }

  public override void ReportToFlyer(ShopCardSettingSL boughtCardSettings)
  {
  }
  #endregion
}
