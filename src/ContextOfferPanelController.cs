/*
 * Runs a card-booster offer panel in one of three modes, picked at activation from profile flags:
 * a "tegra" offer that can only be collected, a Facebook offer that requires login and a like, or
 * the profile's current offer, which is bought through billing. Activation picks the booster and
 * decides whether the player only collects it. It then lays out buttons and gamepad hints and
 * shows the booster's generated cards in a centred grid. Buying or collecting ends in a profile
 * transaction, whose success starts ShowAnim; when the last card tween finishes, the panel goes
 * back. Deactivation unhooks the per-activation click handlers, restores the exit controls,
 * destroys the card views and calls PanelEnter.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using System.Linq;

public class ContextOfferPanelController : MonoBehaviour
{
	/// <summary>
	/// Key for the pad helper; ShowPadHelper during activation and HidePadHelper during
	/// deactivation must use the same key so the hint is removed.
	/// </summary>
	private const string _panelName = "ContextOfferPanelController";
	
	public UISprite fbArt;
	public UISprite contextArt;
	
	public UIButtonController buyButton;
	public UIButtonController connectButton;
	public UIButtonController collectButton;
	
	public UIButtonController fbLoginButton;
	public UISprite loginButtonDisabled;
	public UISprite likeButtonDisabled;
	public UISprite loginCheckSprite;
    public UISprite likeCheckSprite;
	public UIButtonController fbLikeButton;
	public UIGrid cardGrid;
	public Transform fbCardGridPosition;
	public GameObject fbLikeQuestContainer;
	public GameObject mediumCardPrefab;

	public UILabel title;
	public UILabel description;

	public InfoCardController infoCardController;

	public UISprite exitImage;
	public GameObject exitButton;

	public GameObject fxUsingCardPrefab;
	public Transform goldCardTarget;
	public Transform silverCardTarget;
	public Transform expaCardTarget;
	public Transform limitCardTarget;

	private UIPanelController _panel;
	/// <summary>
	/// Card views built by ShowCards for the current activation; ShowAnim walks them, and
	/// deactivation destroys them and sets the array to null.
	/// </summary>
	private MediumCardController[] _mediumCardControllers;
	
	/// <summary>
	/// Booster chosen during activation; read for the title, description, price, card count and
	/// purchase product ID, and cleared on deactivation.
	/// </summary>
	private Card _offerBooster;
	/// <summary>
	/// Number of card tweens still running; ShowAnim counts it up and OnTweenFinished counts it
	/// down, closing the panel at zero.
	/// </summary>
	private int _animCounter;

	private bool _facebookOffer;
	private bool _tegraOffer;
	/// <summary>
	/// True when the player receives the booster without paying; it hides the exit button and
	/// blocks panel changes until the card animation closes the panel.
	/// </summary>
	private bool _collect;
	/// <summary>
	/// Blocks a second purchase while one is pending; it is cleared when billing reports neither a
	/// card nor a postponement, or when a context-offer transaction completes.
	/// </summary>
	private bool _isBusy;

	/// <summary>
	/// Only the buy and collect handlers are attached once here; the connect, login and like
	/// handlers are attached per activation and removed in HandleEventStartDeactivating.
	/// </summary>
	private void Awake()
	{
		_panel = GetComponent<UIPanelController>();
		_panel.EventStartActivating += HandleEventStartActivating;
		_panel.EventStartDeactivating += HandleEventStartDeactivating;

		buyButton.Click += BuyButton_Click;
		collectButton.Click += CollectButton_Click;
	}

	/// <summary>
	/// Records a statistics event if the manager exists and opens the Facebook application page. It
	/// then unlocks the UI camera, re-allows panel changes and goes back, so the panel closes
	/// without collecting anything.
	/// </summary>
	private void LikeButton_Click(object sender, EventArgs e)
	{	
		if (StatisticManager.Exists)
		{
			StatisticManager.Instance.SendCustomEvent("applicationpage", "Facebook", "-", "-", "1", ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
		}
		FacebookManager.OpenFacebookApplicationPage();

		GUIUtils.LockUICamera(false);
		_panel.Manager.canChangePanel = true;
		_panel.Back();
	}

	/// <summary>
	/// Chooses the transaction by mode: the tegra and Facebook offers call Offer with their name,
	/// and the default offer calls ContextOffer("collected"). Each Done handler starts the card
	/// animation on success.
	/// </summary>
	private void CollectButton_Click(object sender, EventArgs e)
	{
		if (_tegraOffer)
		{
			ProfileManager.Instance.Offer("tegra").Done += Offer_Done;
			return;
		}

		if (_facebookOffer)
		{
			ProfileManager.Instance.Offer("facebook").Done += Offer_Done;
		}
		else
		{
			ProfileManager.Instance.ContextOffer("collected").Done += ContextOffer_Done;
		}
	}

	/// <summary>
	/// With no network it only shows an error box. Otherwise it removes itself from connectButton's
	/// click and starts the Facebook login, which continues in FBLogin_Callback.
	/// </summary>
	private void ConnectButton_Click(object sender, EventArgs e)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			MessageBoxManager.Instance.Show(Localization.instance.Get("#MSGBOX_FACEBOOK_TITLE"), Localization.instance.Get("#NET_ERROR"), null, Localization.instance.Get("#OK"), null);
		}
		else
		{
			connectButton.Click -= ConnectButton_Click;
            FacebookManager.Instance.FBLogin(FBLogin_Callback);
		}
	}

    /// <summary>
    /// Only a successful login links the Facebook user ID to the profile; a failed login leaves the
    /// buttons unchanged.
    /// </summary>
    private void FBLogin_Callback(bool login)
    {
        if (login)
        {
			ProfileManager.Instance.FacebookConnect(FacebookManager.Instance.UserId).Done += FacebookConnect_Done;
        }
    }

	/// <summary>
	/// On an error nothing changes. On success the login step is shown as done (disabled sprite
	/// plus check mark), and the like button is enabled with its handler.
	/// </summary>
	private void FacebookConnect_Done(ITransaction sender)
	{
		if (sender.Error != null)
		{
			return;
		}

		SetFbLoginButtonActive(false);

		fbLikeButton.IsEnabled = true;
		fbLikeButton.Click += LikeButton_Click;
	}

	private void Offer_Done(ITransaction sender)
	{
		// The camera is unlocked before the error check, so a failed offer does not leave the UI
		// locked; ShowAnim locks it again while the cards fly.
		GUIUtils.LockUICamera(false);

		if (sender.Error != null)
		{
			return;
		}
		ShowAnim();
	}

	private void HandleEventStartDeactivating(object sender, EventArgs e)
	{
		// Collect mode hooks the collect handler onto connectButton in the social-network branch;
		// it is unhooked here together with the login and like handlers.
		connectButton.Click -= ConnectButton_Click;
		connectButton.Click -= CollectButton_Click;
		fbLoginButton.Click -= ConnectButton_Click;
		fbLikeButton.Click -= LikeButton_Click;

		// In collect mode, activation hid the exit button; in the other modes it swapped the
		// sprite to "exit_button_exit". Each case is undone here.
		if (_collect)
		{
			exitButton.SetActive(true);
		}
		else
		{
			exitImage.spriteName = "exit_button_returne";
			exitImage.MakePixelPerfect();
		}

		// Dropping the billing subscription means a purchase result that arrives after the panel
		// closes no longer reaches MoneyBuy_ReturnResult.
		BillingController.Instance.OnBuyEvent -= MoneyBuy_ReturnResult;
		_offerBooster = null;

		if (_mediumCardControllers != null)
		{
			for (int i = 0; i < _mediumCardControllers.Length; i++)
			{
				Destroy(_mediumCardControllers[i].gameObject);
			}
			_mediumCardControllers = null;
		}
		// The Facebook offer reports its own panel name; the tegra and default offers both report
		// "ContextOfferPanel".
		if (_facebookOffer)
		{
			ProfileManager.Instance.PanelEnter("FacebookOfferPanel");
		}
		else
		{
			ProfileManager.Instance.PanelEnter("ContextOfferPanel");
		}

		MessageBoxManager.Instance.HidePadHelper(_panelName);
	}

	/// <summary>
	/// In the editor, billing is skipped and the booster is fed in as the purchased card, which
	/// takes the "collected" path. On a device, both network and SyncManager login are required;
	/// otherwise a message is shown and _isBusy stays false.
	/// </summary>
	private void BuyButton_Click(object sender, EventArgs e)
	{
		if (_isBusy)
		{
			return;
		}

		if (Application.isEditor)
		{
			_isBusy = true;
			MoneyBuy_ReturnResult(BillingController.Instance, new BillingController.CardEventArgs(_offerBooster));
		}
		else if (Application.internetReachability == NetworkReachability.NotReachable
			|| !SyncManager.Instance.IsLogin)
		{
			MessageBoxManager.Instance.Show(
				Localization.instance.Get("#CONNECTION_ERROR"),
				Localization.instance.Get("#APPSTORE_NO_PURCHASE_AVAILABLE"),
				null,
				Localization.instance.Get("#OK"),
				null);

			return;
		}
		else
		{
			_isBusy = true;
			// Unsubscribing before subscribing keeps exactly one registration, even if an earlier
			// purchase left the handler attached.
			BillingController.Instance.OnBuyEvent -= MoneyBuy_ReturnResult;
			BillingController.Instance.OnBuyEvent += MoneyBuy_ReturnResult;
			BillingController.Instance.PurchaseProductWithID(_offerBooster.Params.ProductID);
		}
	}

	/// <summary>
	/// The handler detaches itself first. A returned card means the purchase succeeded and goes to
	/// "collected". No card but Postponed goes to "postponed". Anything else just clears _isBusy so
	/// the player can try again. Both transaction paths clear _isBusy in ContextOffer_Done.
	/// </summary>
	private void MoneyBuy_ReturnResult(object sender, BillingController.CardEventArgs e)
	{
		BillingController.Instance.OnBuyEvent -= MoneyBuy_ReturnResult;

		if (e.Card != null)
		{
			ProfileManager.Instance.ContextOffer("collected").Done += ContextOffer_Done;
		}
		else
		{
			if (e.Postponed)
			{
				ProfileManager.Instance.ContextOffer("postponed").Done += ContextOffer_Done;
			}
			else
			{
				_isBusy = false;
			}
		}
	}


	/// <summary>
	/// For each non-null card view, it spawns an effect at the card's position converted into
	/// panel-local space. It picks a target by category: Gold, Silver and Exp have their own
	/// targets, and every other category uses the limit target. It then hides the card and tweens
	/// the effect there. The UI camera is locked when the first tween is created.
	/// </summary>
	private void ShowAnim()
	{
		_animCounter = 0;
		foreach (var controller in _mediumCardControllers)
		{
			if (controller != null)
			{
				_animCounter++;
				var fxUsingCard = Instantiate(fxUsingCardPrefab).GetComponent<TweenPosition>();
				fxUsingCard.transform.parent = transform;
				fxUsingCard.transform.localPosition = transform.InverseTransformPoint(controller.transform.position);

				Vector3 target;
				switch (controller.Card.Params.Category)
				{
					case CardCategories.Gold:
						target = transform.InverseTransformPoint(goldCardTarget.position);
						break;
					case CardCategories.Silver:
						target = transform.InverseTransformPoint(silverCardTarget.position);
						break;
					case CardCategories.Exp:
						target = transform.InverseTransformPoint(expaCardTarget.position);
						break;
					default:
						target = transform.InverseTransformPoint(limitCardTarget.position);
						break;
				}

				controller.gameObject.SetActive(false);
				if (_animCounter == 1)
				{
					GUIUtils.LockUICamera(true);
				}

				// Making the effect its own event receiver lets OnTweenFinished destroy it through
				// tweener.eventReceiver.
				fxUsingCard.eventReceiver = fxUsingCard.gameObject;
				fxUsingCard.from = fxUsingCard.transform.localPosition;
				fxUsingCard.to = target;
				fxUsingCard.onFinished = OnTweenFinished;
			}
		}
	}

	/// <summary>
	/// _isBusy is cleared before the error check, so a failed transaction re-enables the buy
	/// button.
	/// </summary>
	private void ContextOffer_Done(ITransaction sender)
	{
		_isBusy = false;
		if (sender.Error != null)
		{
			return;
		}
		ShowAnim(); 
	}

	/// <summary>
	/// Each finished tween destroys its effect and decrements the counter. Example: three cards
	/// start the counter at 3, and the third finish reaches 0, which unlocks the camera, re-allows
	/// panel changes and goes back.
	/// </summary>
	private void OnTweenFinished(UITweener tweener)
	{
		Destroy(tweener.eventReceiver);
		_animCounter--;

		if (_animCounter <= 0)
		{
			GUIUtils.LockUICamera(false);
			_panel.Manager.canChangePanel = true;
			_panel.Back();
		}
	}

	/// <summary>
	/// When true, it shows the active login button and attaches ConnectButton_Click to it. When
	/// false, it shows the disabled sprite with a check mark and disables the button.
	/// </summary>
	private void SetFbLoginButtonActive(bool enabled)
	{
		if (enabled)
		{
			loginButtonDisabled.gameObject.SetActive(false);
			loginCheckSprite.gameObject.SetActive(false);
			fbLoginButton.background.gameObject.SetActive(true);
			fbLoginButton.Click += ConnectButton_Click;
			fbLoginButton.IsEnabled = true;
		}
		else
		{
			loginButtonDisabled.gameObject.SetActive(true);
			loginCheckSprite.gameObject.SetActive(true);
			fbLoginButton.background.gameObject.SetActive(false);
			fbLoginButton.IsEnabled = false;
		}
	}

	private void HandleEventStartActivating(object sender, EventArgs e)
	{
		// The flags are reset each activation because the component persists between openings. The
		// tegra flag takes precedence over the Facebook flag.
		_collect = false;
		_facebookOffer = false;
		_tegraOffer = false;
		if (ProfileManager.Instance.Profile.CheckFlag(FlagProperties.TegraOffer))
		{
			_tegraOffer = true;
			_offerBooster = ProfileHelper.CreateCard(ResourceManager.Instance.ContextOffers.tegraTrigger.cardKey);
			_collect = true;
		}
		else if (ProfileManager.Instance.Profile.CheckFlag(FlagProperties.FacebookOffer))
		{
			_facebookOffer = true;
			_offerBooster = ProfileHelper.CreateCard(ResourceManager.Instance.ContextOffers.facebookTrigger.cardKey);
			if (FacebookManager.Instance.IsLiked())
			{
				_collect = true;
			}
		}
		else
		{
			// Profile.CurrentOffer must name a member of the Cards enum for Enum.Parse to succeed.
			_offerBooster = ProfileHelper.CreateCard((Cards)
				Enum.Parse(typeof(Cards), ProfileManager.Instance.Profile.CurrentOffer));
		}

		// If a card with the booster's key already sits in the buffer collection, the panel
		// switches to collect mode in any of the three offers.
		if (ProfileManager.Instance.Profile.BufferCollection.Values.FirstOrDefault(c => c.Key == _offerBooster.Key) != null)
		{
			_collect = true;
		}

		// In collect mode the exit button is hidden and panel changes are blocked, so the panel
		// closes only through the card animation or the like-button path.
		if (_collect)
		{
			exitButton.SetActive(false);
			_panel.Manager.canChangePanel = false;
		}
		else
		{
			exitImage.spriteName = "exit_button_exit";
			exitImage.MakePixelPerfect();
		}


		title.text = _offerBooster.Params.Title;
		description.text = _offerBooster.Params.Description;

		// The tegra offer shows only the collect button, with the A pad button mapped to it.
		if (_tegraOffer)
		{
			fbArt.enabled = true;
			contextArt.enabled = false;
			connectButton.gameObject.SetActive(false);
			collectButton.gameObject.SetActive(true);
			buyButton.gameObject.SetActive(false);
			fbLikeQuestContainer.SetActive(false);
			if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
			{
				if (collectButton != null && collectButton.gameObject.GetComponent<PadControllerClick>() == null)
				{
					PadControllerClick padCTRL = collectButton.gameObject.AddComponent<PadControllerClick>();
					padCTRL.Key = ControllerButtons.BUTA;
				}
				MessageBoxManager.Instance.ShowPadHelper(_panelName, GamePadHelpController.GetConfirm(), MessageBoxManager.PadHelpPriorities.Top, true);

			}
		}
		else if (_facebookOffer)
		{
			fbArt.enabled = true;
			contextArt.enabled = false;
			fbLikeQuestContainer.SetActive(true);
			buyButton.gameObject.SetActive(false);
			collectButton.gameObject.SetActive(false);
			connectButton.gameObject.SetActive(true);
			connectButton.IsEnabled = false;
			fbLikeButton.IsEnabled = false;

			// Being connected means the profile has a non-empty FacebookId; the login button is
			// active only while it is empty.
			bool isConnect = !string.IsNullOrEmpty(ProfileManager.Instance.Profile.FacebookId);

			SetFbLoginButtonActive(!isConnect);
			// For a Facebook offer that is ready to collect, the like step is shown as done and
			// connectButton collects via CollectButton_Click; deactivation unhooks this.
			if (_collect)
			{
				likeButtonDisabled.gameObject.SetActive(true);
				likeCheckSprite.gameObject.SetActive(true);
				fbLikeButton.background.gameObject.SetActive(false);
				connectButton.IsEnabled = true;
				connectButton.Click += CollectButton_Click;
			}
			else
			{
				likeButtonDisabled.gameObject.SetActive(false);
				likeCheckSprite.gameObject.SetActive(false);
				fbLikeButton.background.gameObject.SetActive(true);
				// Liking is possible only once connected; otherwise FacebookConnect_Done enables
				// the like button after login.
				if (isConnect)
				{
					fbLikeButton.IsEnabled = true;
					fbLikeButton.Click += LikeButton_Click;
				}
				else
				{
					fbLikeButton.IsEnabled = false;
				}
			}
			if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
			{
				if (_collect && connectButton != null && connectButton.gameObject.GetComponent<PadControllerClick>() == null)
				{
					PadControllerClick conConnect = connectButton.gameObject.AddComponent<PadControllerClick>();
					conConnect.Key = ControllerButtons.BUTA;
				}
				if (fbLikeButton != null)
				{
					PadControllerClick fbCTRL = fbLikeButton.gameObject.AddComponent<PadControllerClick>();
					fbCTRL.Key = ControllerButtons.BUTX;
				}

				if (fbLoginButton != null)
				{
					PadControllerClick fbLogin = fbLoginButton.gameObject.AddComponent<PadControllerClick>();
					fbLogin.Key = ControllerButtons.BUTX;
				}
				
				MessageBoxManager.Instance.ShowPadHelper(_panelName, GamePadHelpController.GetFBContextOffer(isConnect, fbLikeButton.gameObject.activeSelf), MessageBoxManager.PadHelpPriorities.Top, true);
			}
		}
		else
		{
			fbArt.enabled = false;
			contextArt.enabled = true;
			connectButton.gameObject.SetActive(false);
			collectButton.gameObject.SetActive(_collect);
			buyButton.gameObject.SetActive(!_collect);
			fbLikeQuestContainer.SetActive(false);

			
			if (!_collect)
			{
				// The buy label uses the localized global preference "offerBuyButtonText" when it
				// is non-empty, and otherwise the booster's local price.
				var cartButtonText = GlobalPreferences.ForceInstance.GetValue("offerBuyButtonText", string.Empty).ToString();
				buyButton.label.text =  !string.IsNullOrEmpty(cartButtonText) ? Localization.instance.Get(cartButtonText) : _offerBooster.Params.LocalPriceInPremiumShop;
				
			}
			if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
			{
				if (_collect)
				{
					if (collectButton != null && collectButton.gameObject.GetComponent<PadControllerClick>() == null)
					{
						var padCTRL = collectButton.gameObject.AddComponent<PadControllerClick>();
						padCTRL.Key = ControllerButtons.BUTA;
					}
					MessageBoxManager.Instance.ShowPadHelper(_panelName, GamePadHelpController.GetConfigMessageBox(), MessageBoxManager.PadHelpPriorities.Top, true);
				}
				else
				{
					if (buyButton != null && buyButton.gameObject.GetComponent<PadControllerClick>() == null)
					{
						PadControllerClick buyBuTT = buyButton.gameObject.AddComponent<PadControllerClick>();
						buyBuTT.Key = ControllerButtons.BUTA;
					}

					MessageBoxManager.Instance.ShowPadHelper(_panelName, GamePadHelpController.GetConfirm(), MessageBoxManager.PadHelpPriorities.Top, true);
				}
			}
		}

		// The booster's CardSL.param sets how many cards GenerateCards produces for display.
		ShowCards(ProfileHelper.GenerateCards((int)_offerBooster.Params.CardSL.param));
	}

	/// <summary>
	/// It creates one medium card view per card under the grid, with info clicks routed to
	/// HandleInfoClick. It then positions the grid so the row is centred on 0, or on
	/// fbCardGridPosition's x for the Facebook offer.
	/// </summary>
	private void ShowCards(Card[] cards)
	{
		_mediumCardControllers = new MediumCardController[cards.Length];

		for (int i = 0; i < cards.Length; i++)
		{
			_mediumCardControllers[i] = Instantiate(mediumCardPrefab).GetComponent<MediumCardController>();
			_mediumCardControllers[i].transform.parent = cardGrid.transform;
			_mediumCardControllers[i].transform.localPosition = Vector3.zero;
			_mediumCardControllers[i].transform.localScale = Vector3.one;
			_mediumCardControllers[i].InfoClick += HandleInfoClick;
			_mediumCardControllers[i].IsSetMaxSprite = false;
			_mediumCardControllers[i].Card = cards[i];
			_mediumCardControllers[i].LockVisible = false;
			_mediumCardControllers[i].checkOnClick = false;
			_mediumCardControllers[i].SetAsNew(false);

		}

		var panelPos = cardGrid.transform.localPosition;
		if (_facebookOffer)
		{
			panelPos.x = fbCardGridPosition.localPosition.x;
		}
		else
		{
			panelPos.x = 0;
		}

		// This shifts the grid left by half the distance between the first and last cell centres.
		// Example: 3 cards with cellWidth 100 move it 100 units left; 1 card moves it 0.
		panelPos.x -= (cards.Length - 1) * cardGrid.cellWidth / 2;
		cardGrid.transform.localPosition = panelPos;
		cardGrid.Reposition();
	}

	/// <summary>
	/// This opens the info card for the clicked view's card, anchored at that view's border sprite.
	/// </summary>
	private void HandleInfoClick(object sender, EventArgs e)
	{
		var mediumCardController = sender as MediumCardController;
		infoCardController.Show(mediumCardController.Card, InfoCardController.InfoCardModes.InfoMode, mediumCardController.borderSprite.transform);
	}
}
