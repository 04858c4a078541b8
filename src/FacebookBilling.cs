/*
 * Billing backend for Facebook canvas payments. RequestProducts gets the user's currency and
 * exchange rate, then loads one product page per shop product, one after another through
 * LoadProduct, and reads price meta tags into formatted prices for GetLocalPrice. PurchaseProduct
 * opens the canvas pay dialog. An "initiated" or "completed" result raises a verification request
 * with the payment id; otherwise it raises a shop error when one is present and then raises
 * cancellation. Finishing, restoring and reporting do nothing, and payments are always reported as
 * possible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using Facebook.Unity;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.logic;
using System.Xml;

public class FacebookBilling: Billing
{
  private const string BaseUrl = "https://cdn.example/prods/";
  private const string UrlSufix = ".html";

  /// <summary>
  /// These defaults apply until the currency response is parsed, and again after a parse failure.
  /// </summary>
  private string _userCurrency = "USD";
  private float _usdExchangeInverse = 1f;
  /// <summary>
  /// Product ids still to load, taken from the end of the list.
  /// </summary>
  private List<string> _waitingProductsList;

  /// <summary>
  /// Maps each product id to its display price string.
  /// </summary>
  private Dictionary<string, string> _productDict = new Dictionary<string, string>();

  public override void Init()
  {
    WaitingForProducts = false;
  }

  public override bool IsReadyToMakePayments
  {
    get { return true; }
  }

  public override bool WaitingForProducts
  {
    get;
    set;
  }

  public override bool CanMakePayments
  {
    get { return true; }
  }

  public override void RequestProducts()
  {
    // A failed request is only logged, so no product prices are loaded.
    FB.API("/me/?fields=currency", HttpMethod.GET, result =>
    {
      if (!string.IsNullOrEmpty(result.Error))
      {
        UnityEngine.Debug.LogError("Cannot get FB currency:" + result.Error);
      }
      else
      {
        Logger.LogInfo("Request currency Result: " + result.RawResult);

        if (!string.IsNullOrEmpty(result.RawResult))
        {
          try
          {
            var responseObject = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
            if (responseObject != null && responseObject.ContainsKey("currency"))
            {
              var currencyObject = responseObject["currency"] as Dictionary<string, object>;
              // Each key is optional; a missing one keeps its previous value.
              if (currencyObject.ContainsKey("user_currency"))
              {
                _userCurrency = currencyObject["user_currency"].ToString();
              }
              if (currencyObject.ContainsKey("usd_exchange_inverse"))
              {
                _usdExchangeInverse = float.Parse(currencyObject["usd_exchange_inverse"].ToString());
              }
            }
          }
          catch (Exception e)
          {
            UnityEngine.Debug.LogError("RequestProducts: " + e);
            _userCurrency = "USD";
            _usdExchangeInverse = 1f;
          }

          // Setup a watting list of all products.
          _waitingProductsList = ResourceManager.Instance.ShopCards.PurchasedShopCards.Select(sc => sc.productID).Distinct().ToList();
          // Null arguments start the chain without recording a price.
          LoadProduct(null, null);
        }
      }
    });
  }

  /// <summary>
  /// The first call has no result and only starts a download. Each later call, as the download
  /// callback, stores the price of the finished product and starts the next download, so only one
  /// runs at a time.
  /// </summary>
  private void LoadProduct(object sender, WaiterWWWEventArgs e)
  {
    if (e != null)
    {
      string tdName = e.Name;
      Dictionary<string, float> prices = new Dictionary<string, float>();
      // USD fallback taken from the shop setting, so a price of 199 gives 1.99.
      prices["USD"] = ResourceManager.Instance.ShopCards.GetByProductID(tdName).price / 100f;
      if (e.Error == null && string.IsNullOrEmpty(e.Target.error))
      {
        XmlDocument doc = new XmlDocument();
        // With a null resolver, external DTDs and entities in the page are not fetched.
        doc.XmlResolver = null;
        try
        {
          doc.LoadXml(e.Target.text);
          XmlNode headNode = null;

          // Only a head element directly under a root html element is used. A page that is not
          // well-formed XML logs a parse error and keeps only the USD fallback.
          foreach (XmlNode node in doc.ChildNodes)
          {
            if (node.Name == "html")
            {
              foreach (XmlNode node1 in node.ChildNodes)
              {
                if (node1.Name == "head")
                {
                  headNode = node1;
                }
              }
            }
          }

          if (headNode != null)
          {
            // Pairs an amount tag with the currency tag that follows it. For amount 1.99 followed
            // by currency EUR, prices["EUR"] becomes 1.99. A tag without a property attribute
            // between them breaks the pair.
            float lastPrice = -1;
            foreach (XmlNode node in headNode.ChildNodes)
            {
              var propertyAtt = node.Attributes.GetNamedItem("property");
              if (propertyAtt == null)
              {
                lastPrice = -1;
              }
              else if (propertyAtt.Value == "product:price:amount")
              {
                var content = node.Attributes.GetNamedItem("content");
                if (content != null)
                {
                  lastPrice = float.Parse(content.Value);
                }
                else
                {
                  lastPrice = -1;
                }
              }
              else if (propertyAtt.Value == "product:price:currency")
              {
                var content = node.Attributes.GetNamedItem("content");
                if (content != null && lastPrice > 0)
                {
                  prices[content.Value] = lastPrice;
                }
                lastPrice = -1;
              }
            }
          }
        }
        catch (Exception exc)
        {
          Logger.LogError("LoadProduct parse error: " + exc);
        }
      }
      else
      {
        Logger.LogError("LoadProduct response error: " + (e.Error == null ? e.Target.error : e.Error));
      }

      float price;
      // When the user's currency has no listed price, USD is converted. For example, 1.99 times an
      // inverse of 0.9 gives "1.79 EUR".
      if (!prices.TryGetValue(_userCurrency, out price))
      {
        price = prices["USD"] * _usdExchangeInverse;
      }

      _productDict[tdName] = String.Format("{0:0.00} {1}", price, _userCurrency);
    }

    // Once the list is empty the chain stops.
    if (_waitingProductsList.Count > 0)
    {
      string productId = _waitingProductsList[_waitingProductsList.Count - 1];
      _waitingProductsList.RemoveAt(_waitingProductsList.Count - 1);

      WaiterWWW.Instance.Wait(productId, CreateProductUrl(productId), null, LoadProduct);
    }
  }

  public override bool PurchaseProduct(string productId)
  {
    // Requests a quantity of one and always returns true, so the controller always opens its wait
    // dialog.
    FB.Canvas.Pay(CreateProductUrl(productId), "purchaseitem", 1, null, null, null, null, null, result => PurchaseResult(productId, result));
    return true;
  }

  string CreateProductUrl(string productId)
  {
    return BaseUrl + productId + UrlSufix;
  }

  private void PurchaseResult(string productId, IPayResult result)
  {
    var responseObject = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
    if (responseObject.ContainsKey("status") && responseObject.ContainsKey("payment_id"))
    {
      var status = responseObject["status"].ToString();
      if (status == "initiated" || status == "completed")
      {
        // The payment id is passed on in place of a store receipt for server validation.
        OnVerificationRequest(productId, responseObject["payment_id"].ToString());
        return;
      }
    }

    if (!string.IsNullOrEmpty(result.Error) && responseObject.ContainsKey("error_code"))
    {
      var resultText =
        "Error code: " + responseObject["error_code"] + " \n " + responseObject["error_message"];
      OnShopError(resultText);
    }

    // Reached on every path that does not verify, after the shop error if there was one.
    OnTransactionCancelled();
  }

  public override void FinishTransaction(string productId, bool success)
  {}

  public override void RestorePurchases()
  {}

  public override string GetLocalPrice(string productId)
  {
    string priceText;
    if (_productDict.TryGetValue(productId, out priceText))
      return priceText;
    return string.Empty;
  }

  public override void ReportToFlyer(ShopCardSettingSL boughtCardSettings)
  {
    return;
  }
}
