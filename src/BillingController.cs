/*
 * Picks a store billing backend for the running platform, sends purchase requests to it and turns
 * its callbacks into shop cards added to the player profile. A purchase goes from
 * PurchaseProductWithID to the backend, which raises VerificationRequest. The receipt then goes to
 * the game server through ProfileManager.ValidatePurchase, and ValidatePurchase_Done either grants
 * the card and finishes and consumes the transaction, or retries after half a second. Restores
 * take the same path through a silent handler that shows no dialogs and raises no event. Failed,
 * cancelled and finished user purchases raise OnBuyEvent, with a null card when nothing was
 * granted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.appstore;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using UnityEngine;

public class BillingController : BaseMediator
{
  /// <summary>
  /// Carries the card a purchase granted, or null when none was granted. Postponed is true only
  /// when the server answered "ping_wait" and the item is delivered later.
  /// </summary>
  public class CardEventArgs : EventArgs
  {
    public CardEventArgs(Card card)
    {
      Card = card;
    }


    public CardEventArgs(Card card, bool postponed)
    {
      Card = card;
      Postponed = postponed;
    }


    public bool Postponed { get; private set; }
    public Card Card { get; private set; }
  }


  public static float PURCHASE_TIMEOUT = 1f;
  public static int PURCHASE_ATTEMPTS = 5;
  public static float UNVALIDATED_PURCHASE_TIMEOUT = 5f;
  public static float PURCHASE_CANCEL_TIMEOUT = 45f;

  public static BillingController Instance { get; private set; }

  private float _purchaseTimeout;
  private float _unvalidatedPurchaseTimeout;
  private Billing _billingPlatform;

  public event EventHandler<CardEventArgs> OnBuyEvent;

  public bool WaitingForProducts
  {
    set { _billingPlatform.WaitingForProducts = value; }
  }

  public bool IsAbleToMakePurchase
  {
    get { return AppStoreProxy.IsReadyToMakePayments; }
  }

  /// <summary>
  /// Instance is set here, so other code can reach the controller only after Awake has run.
  /// </summary>
  public override void Awake()
  {
    Instance = this;
    base.Awake();

    // Android gets Google Play billing and iPhone gets App Store billing; on any other platform
    // the backend stays null.
    if (Application.platform == RuntimePlatform.Android)
      _billingPlatform = new GooglePlayBilling();
    else if (Application.platform == RuntimePlatform.IPhonePlayer)
      _billingPlatform = new AppStoreBilling();

    // In the editor, or with no backend, the component disables itself and returns before Init, so
    // none of the handlers below are attached.
    if (Application.isEditor || _billingPlatform == null)
    {
      enabled = false;
      return;
    }

    _billingPlatform.Init();
    // Store errors go to the timeout handler, so any backend store error shows the purchase
    // timeout message.
    _billingPlatform.AppStoreError += PurchaseTimeOut;
    _billingPlatform.VerificationRequest += CheckIUnvalidated;
    _billingPlatform.SilentVerificationRequest += ValidateRecieptThroughGameServerSilently;
    _billingPlatform.ShopError += ShopError;
    _billingPlatform.TransactionCancelled += PurchaseCanceled;
    _billingPlatform.PurchaseComplete += PurchaseComplete;
  }

  public string GetLocalPrice(string productId)
  {
    // With no backend (editor or an unsupported platform) this returns an empty string.
    return _billingPlatform == null ? string.Empty : _billingPlatform.GetLocalPrice(productId);
  }


  public override void Update()
  {
    base.Update();
    if (_billingPlatform != null)
      _billingPlatform.Update();
  }


  /// <summary>
  /// When the backend accepts the request, a wait dialog with a connection check stays open and the
  /// result arrives later through backend events. Each rejection path raises OnBuyEvent with a null
  /// card at once, and in the editor or with no backend no error message is shown.
  /// </summary>
  public void PurchaseProductWithID(string productID)
  {
    if (!Application.isEditor && _billingPlatform != null)
    {
      if (!string.IsNullOrEmpty(productID) && _billingPlatform.CanMakePayments && _billingPlatform.IsReadyToMakePayments)
      {
        if (_billingPlatform.PurchaseProduct(productID))
          MessageBoxManager.Instance.ShowWaitWithConnectionCheck(MessageBoxManager.Instance.ShowConnectionError);
        else
        {
          AppStoreError(this, "#APPSTORE_NO_PRODUCT_WITH_ID", false);
          if (OnBuyEvent != null)
            OnBuyEvent(this, new CardEventArgs(null));
        }
      }
      else
      {
        AppStoreError(this, "#APPSTORE_NO_PURCHASE_AVAILABLE", false);
        if (OnBuyEvent != null)
          OnBuyEvent(this, new CardEventArgs(null));
      }
    }
    else
    {
      if (OnBuyEvent != null)
        OnBuyEvent(this, new CardEventArgs(null));
    }
  }

  /// <summary>
  /// Applies purchase records from the server. "completed" grants the card with restored set to
  /// true, so context offers also reach the buffer collection; "failed" marks a context offer as
  /// canceled. Both report the payment id as processed. Other statuses and unknown product ids are
  /// skipped and are not reported. Status matching ignores case.
  /// </summary>
  public void ProcessFinished(PurchaseStatus[] purchases)
  {
    foreach (PurchaseStatus purchase in purchases)
    {
      ShopCardSettingSL setting = ResourceManager.Instance.ShopCards.GetByProductID(purchase.productId);
      if (setting == null)
      {
        continue;
      }
      if (string.Compare(purchase.status, "completed", StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        Card card = ProfileHelper.CreateCard(setting.key);
        GiveCard(setting, ref card, "PremiumShop", true);
        ProfileManager.Instance.PurchaseProcessed(purchase.paymentId);
      }
      else if(string.Compare(purchase.status, "failed", StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        if (ContextOffersHelper.IsContextOffer(setting.key))
        {
          ProfileManager.Instance.Profile.CurrentOffer = setting.key.ToString();
          ProfileManager.Instance.ContextOffer("canceled");
        }
        ProfileManager.Instance.PurchaseProcessed(purchase.paymentId);
      }
    }
  }

  /// <summary>
  /// Returns true only when a restore was actually started; the results arrive through the silent
  /// verification handler.
  /// </summary>
  public bool RestorePurchases()
  {
    if (_billingPlatform != null && _billingPlatform.CanMakePayments && _billingPlatform.IsReadyToMakePayments)
    {
      _billingPlatform.RestorePurchases();
      return true;
    }
    return false;
  }


  /// <summary>
  /// Goes with the dialog-showing result handler used for purchases the player starts.
  /// </summary>
  void ValidateRecieptThroughGameServer(string productID, string reciept)
  {
    ProfileManager.Instance.ValidatePurchase(productID, reciept).Done += ValidatePurchase_Done;
  }


  /// <summary>
  /// Goes with the silent result handler, which changes no dialogs and raises no OnBuyEvent.
  /// </summary>
  void ValidateRecieptThroughGameServerSilently(string productID, string reciept)
  {
    ProfileManager.Instance.ValidatePurchase(productID, reciept).Done += ValidatePurchaseSilently_Done;
  }


  /// <summary>
  /// Handles the server's answer to a user purchase. On a retry answer it returns early and leaves
  /// the wait dialog open; every other path finishes the store transaction and ends by raising
  /// OnBuyEvent.
  /// </summary>
  private void ValidatePurchase_Done(ITransaction sender)
  {
    Card card = null;
    bool postponed = false;

    if (sender.Error != null)
    {
      // An aborted transaction shows no message but still goes through the finishing steps after
      // this chain.
      if (sender.Error is TransactionAbortException)
      {
      }
      else if (ErrorManager.GetServerActionExceptionId(sender) == 10)
        AppStoreError(this, "#APPSTORE_INVALID_RECIEPT", false);
      else if (ErrorManager.GetServerActionExceptionId(sender) == 11)
        AppStoreError(this, "#APPSTORE_EXPIRED_RECIEPT", false);
      else if (ErrorManager.GetServerActionExceptionId(sender) == 12 || ErrorManager.GetServerActionExceptionId(sender) == 100)
      {
        // Error ids 12 and 100 send the same product id and stored param again after a delay, with
        // no message and no event yet.
        StartCoroutine(ValidatePurchaseWithDelay((sender.Action as ValidatePurchase).productID, (sender.Action as ValidatePurchase).param));
        return;
      }
      else if (sender.Error is ConnectionException)
        AppStoreError(this, "#APPSTORE_PURCHASE_TIMEOUT", false);
      else
        AppStoreError(this, ErrorManager.Instance.GetMessage(sender.Error), false);

      // On any error that is not retried, the transaction is finished as unsuccessful and the
      // NeedPurcheseRestore flag is set and saved with the main profile part.
      _billingPlatform.FinishTransaction((sender.Action as ValidatePurchase).productID, false);
      MessageBoxManager.Instance.CloseWaitWithConnectionCheck();
      ProfileManager.Instance.Profile.SetFlag(FlagProperties.NeedPurcheseRestore, true);
      ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
    }
    else
    {
      ReturnActionResult result = sender.GetResult() as ReturnActionResult;
      if (result != null)
      {
        // "wait" retries the same way the error ids above do.
        if (result.Return == "wait")
        {
          StartCoroutine(ValidatePurchaseWithDelay((sender.Action as ValidatePurchase).productID, (sender.Action as ValidatePurchase).param));
          return;
        }
        else if (result.Return == "ping_wait")
        {
          // "ping_wait" tells the player the purchase is still processing, finishes the
          // transaction with no product id and marks the event as postponed.
          MessageBoxManager.Instance.Show(Localization.instance.Get("#SHOP"), Localization.instance.Get("#PURCHASE_PROCESSING"), null, Localization.instance.Get("#OK"), null, null, true);
          MessageBoxManager.Instance.CloseWaitWithConnectionCheck();
          postponed = true;
          _billingPlatform.FinishTransaction(null, false);
        }
        else
        {
          // Any other return value counts as success: the transaction is finished as successful,
          // the card is granted and the product is consumed.
          string productId = (sender.Action as ValidatePurchase).productID;
          _billingPlatform.FinishTransaction((sender.Action as ValidatePurchase).productID, true);
          PurchaseSuccessesful(productId, ref card, "PremiumShop");
          _billingPlatform.WaitingForUnvalidatedPurchaseProductID = true;
          _billingPlatform.ConsumeProduct(productId);
          MessageBoxManager.Instance.CloseWaitWithConnectionCheck();
        }
      }
      else
        _billingPlatform.FinishTransaction(null, false);
    }
    // The card is still null here unless the success branch found shop settings for the product.
    if (OnBuyEvent != null)
      OnBuyEvent(this, new CardEventArgs(card, postponed));
  }

  /// <summary>
  /// Validation result for restored purchases. An error finishes with no product id and sets the
  /// restore flag; "wait" and "ping_wait" only finish the transaction; success grants the card with
  /// source "Restored".
  /// </summary>
  private void ValidatePurchaseSilently_Done(ITransaction sender)
  {
    Card card = null;

    if (sender.Error != null)
    {
      _billingPlatform.FinishTransaction(null, true);
      ProfileManager.Instance.Profile.SetFlag(FlagProperties.NeedPurcheseRestore, true);
      ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);      
    }
    else
    {
      ReturnActionResult result = sender.GetResult() as ReturnActionResult;
      if (result != null)
      {
        if (result.Return == "wait")
          _billingPlatform.FinishTransaction(null, false);
        else if (result.Return == "ping_wait")
          _billingPlatform.FinishTransaction(null, false);
        else
        {
          string productId = (sender.Action as ValidatePurchase).productID;
          _billingPlatform.FinishTransaction((sender.Action as ValidatePurchase).productID, true);
          PurchaseSuccessesful(productId, ref card, "Restored", true);
          _billingPlatform.WaitingForUnvalidatedPurchaseProductID = true;
          _billingPlatform.ConsumeProduct(productId);
        }
      }
      else
        _billingPlatform.FinishTransaction(null, false);
    }
  }


  /// <summary>
  /// After 0.5 seconds it validates again and reattaches ValidatePurchase_Done, so the chain goes
  /// on until the server gives a non-retry answer.
  /// </summary>
  IEnumerator ValidatePurchaseWithDelay(string productID, string param)
  {
    yield return new WaitForSeconds(0.5f);
    ProfileManager.Instance.ValidatePurchase(productID, param).Done += ValidatePurchase_Done;
  }


  public void RequestProducts()
  {
    if (!Application.isEditor && _billingPlatform != null)
    {
      _billingPlatform.RequestProducts();
    }
  }


  /// <summary>
  /// sender and fatal are not used. error is a localization key, or a message from ErrorManager
  /// that is also passed through Localization.Get. An empty string shows no dialog.
  /// </summary>
  private void AppStoreError(object sender, string error, bool fatal)
  {
    if (!string.IsNullOrEmpty(error))
    {
	  MessageBoxManager.Instance.Show(Localization.instance.Get("#CONNECTION_ERROR"), Localization.instance.Get(error), null, Localization.instance.Get("#OK"), null, null, true);
    }
  }

  /// <summary>
  /// Handler for the backend's VerificationRequest: opens the wait dialog before sending the
  /// receipt to the server.
  /// </summary>
  private void CheckIUnvalidated(string unvalidatedProductID, string reciept)
  {
    MessageBoxManager.Instance.ShowWaitWithConnectionCheck(MessageBoxManager.Instance.ShowConnectionError);
    ValidateRecieptThroughGameServer(unvalidatedProductID, reciept);
  }

  private void PurchaseCanceled()
  {
    MessageBoxManager.Instance.CloseWaitWithConnectionCheck();
    if (OnBuyEvent != null)
      OnBuyEvent(this, new CardEventArgs(null));
  }

  /// <summary>
  /// Same as a cancellation, plus the timeout message.
  /// </summary>
  private void PurchaseTimeOut()
  {
    MessageBoxManager.Instance.CloseWaitWithConnectionCheck();
    AppStoreError(this, "#APPSTORE_PURCHASE_TIMEOUT", false);
    if (OnBuyEvent != null)
      OnBuyEvent(this, new CardEventArgs(null));
  }

  private void ShopError(string error)
  {
    // The error text from the backend is not shown; only the wait dialog closes and a null card is
    // reported.
    MessageBoxManager.Instance.CloseWaitWithConnectionCheck();
    if (OnBuyEvent != null)
      OnBuyEvent(this, new CardEventArgs(null));
  }
  /// <summary>
  /// Grants the card straight from the backend event, with no server validation step.
  /// </summary>
  private void PurchaseComplete(string productId)
  {
    Card card = null;
    PurchaseSuccessesful(productId, ref card, "PremiumShop");
    MessageBoxManager.Instance.CloseWaitWithConnectionCheck();
    if (OnBuyEvent != null)
      OnBuyEvent(this, new CardEventArgs(card));
  }

  /// <summary>
  /// An unknown product id leaves card null and grants nothing. Otherwise a card is built from the
  /// setting's key and handed back through the ref parameter.
  /// </summary>
  private void PurchaseSuccessesful(string poductId, ref Card card, string cardSource, bool restored = false)
  {
    ShopCardSettingSL boughtCardSettings = ResourceManager.Instance.ShopCards.GetByProductID(poductId);
    if (boughtCardSettings == null)
    {
      return;
    }
    card = ProfileHelper.CreateCard(boughtCardSettings.key);
    GiveCard(boughtCardSettings, ref card, cardSource, restored);
  }

  public void TryRestorePurchases()
  {
    if (_billingPlatform != null && _billingPlatform.CanMakePayments && _billingPlatform.IsReadyToMakePayments)
    {
      _billingPlatform.RestorePurchases();
    }
  }

  void GiveCard(ShopCardSettingSL boughtCardSettings, ref Card card, string cardSource, bool restored)
  {
    
    // Read before anything else, so only the very first purchase is labelled "first_buy" and
    // "First".
    bool alreadyBoughtSomething = ProfileManager.Instance.Profile.CheckFlag(FlagProperties.AlreadyBoughtSomething);
    _billingPlatform.ReportToFlyer(boughtCardSettings);

    GoogleAnaliticsBinding.ReportPurchase(boughtCardSettings.key.ToString());

    // Price is multiplied by 0.01, the same scaling FacebookBilling uses for USD, so 199 is
    // reported as 1.99.
    PlayhavenPlugin.TrackInAppPurchase(boughtCardSettings.productID, boughtCardSettings.price * 0.01f);
    
    if(StatisticManager.Exists)
    {
      var eventRGL = StatisticManager.GetProgressLevelDictionary();
      if (!ContextOffersHelper.IsContextOffer(boughtCardSettings.key))
      {
        // Category "Gold" is reported as "Stars". Boosters and buffs use the card key as
        // subcategory; other categories use category_param, so category X with param 50 gives
        // "X_50".
        string categoty = card.Params.CardSL.category.ToString() == "Gold"
          ? "Stars"
          : card.Params.CardSL.category.ToString();
        string subcategory;
        if (categoty == CardCategories.Booster.ToString() || categoty == CardCategories.Buff.ToString())
        {
          subcategory = card.Key.ToString();
        }
        else
        {
          subcategory = categoty + "_" + card.Params.CardSL.param;
        }

        StatisticManager.Instance.SendCustomEvent(!alreadyBoughtSomething ? "first_buy" : "purchase",
          "Monetization", !alreadyBoughtSomething ? "First" : categoty, subcategory,
          boughtCardSettings.price.ToString(), ProfileManager.Instance.Profile.Level.ToString(), eventRGL);
        // "item" is added after the custom event, so only the revenue call carries it.
        eventRGL["item"] = subcategory;
        StatisticManager.Instance.TrackRevenue(boughtCardSettings.price, subcategory, eventRGL);

      }
      else
      {
        StatisticManager.Instance.SendCustomEvent(!alreadyBoughtSomething ? "first_buy" : "purchase",
          "Monetization", !alreadyBoughtSomething ? "First" : "Offer",
          boughtCardSettings.key.ToString(), boughtCardSettings.price.ToString(),
          ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
        eventRGL["item"] = boughtCardSettings.key.ToString();
        StatisticManager.Instance.TrackRevenue(boughtCardSettings.price, boughtCardSettings.key.ToString(), eventRGL);
      }
    }


    // A context offer bought directly is not put into the buffer collection here; restored offers
    // and all other cards are. Bit 1 is set in the card's status before it is stored under its Id.
    if (restored || !ContextOffersHelper.IsContextOffer(boughtCardSettings.key))
    {
      card.Source = cardSource;
      card.Status = FlagsHelper.SetBit(card.Status, 1);
      ProfileManager.Instance.Profile.BufferCollection.Add(card.Id, card);
      ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.BufferCollection);
    }

    // The flag is set after the analytics calls, so the first purchase is still reported as first.
    if (!alreadyBoughtSomething)
    {
      ProfileManager.Instance.Profile.SetFlag(FlagProperties.AlreadyBoughtSomething, true);
      ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
    }
    
  }
}
