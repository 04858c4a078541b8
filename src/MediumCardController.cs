/*
 * Shows one card as a medium tile with artwork, rarity border, evolution badge, title, price, and
 * lock, check and in-deck markers. Assigning Card redraws these unless the tile is Inverted, which
 * hides them and shows only the card back. Turning Inverted off reassigns Card so the redraw
 * happens then. Awake hides the optional overlays and wires both buttons. The buy button always
 * reaches OnClick, while the info button does so only during a tutorial and otherwise raises
 * InfoClick. Update polls the profile every frame to refresh shop expiry text and the video-reward
 * cooldown on the buy button.
 */
using UnityEngine;
using System;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

public class MediumCardController : MonoBehaviour {
	public AtlasArraySprite cardSprite;
	public UISprite borderSprite;
	public UISprite evolSprite;
	public UILabel titleLabel;
	public UILabel priceLabel;
	public UILabel premiumPriceLabel;
	public UILabel fuselevelLabel;

	public UISprite currencySprite;
	public UISprite lockSprite;
	public UISprite checkSprite;
	public UISprite tickSprite;
	public UISprite maxSprite;
	public UISprite videoSprite;
	public UIButtonController infoButton;
	public UIButtonController buyButton;
	public UILabel inDeckLabel;
	public UISprite inDeckSprite;
	public UISprite specialOfferHot;

	public Color cardFadeColor;

	public bool checkOnClick = false;
	public bool useTick = false;

	public UILabel expireLabel;
	public UISprite expireBackground;

	public event EventHandler Click;
	public event EventHandler InfoClick;
	
	private Card _card;

	public Card Card {
		get { return _card; }
		set {
			_card = value;
			// Nothing is drawn while inverted; the Inverted setter reassigns Card when turned off,
			// so the skipped redraw happens then.
			if (_card != null && !_invered) {
				string atlasKey = _card.Params.SpriteKeyWithEvol.ToLower();
				// The evolution-specific key is tried first in lowercase; if the atlas lacks it,
				// the base SpriteKey is used as given.
				if (cardSprite.isHaveSprite(atlasKey)) {
					cardSprite.spriteName = atlasKey;
				} else {
					cardSprite.spriteName = _card.Params.SpriteKey;
				}
				// Resets the artwork to the scale captured in Awake.
				cardSprite.transform.localScale = _scardSpriteScale;
				titleLabel.text = _card.Params.Title;
				SetRarity();
				SetEvol();
				// SetPrice(false) shows the in-game price; shop pricing needs a separate
				// SetPrice(true) call after assignment.
				SetPrice(false);
				SetInDeck();
			}
		}
	}

	private bool _expired = false;
	public bool IsShopCard = false;

	private bool _lockVisible;
	public bool LockVisible {
		get { return _lockVisible; }
		set {
			_lockVisible = value;
			lockSprite.enabled = _lockVisible;
			// Locked cards have their artwork tinted with cardFadeColor; unlocking returns it to
			// white.
			cardSprite.ownerSprite.color = _lockVisible ? cardFadeColor : Color.white;
		}
	}

	private bool _isChecked = false;
	public bool IsChecked {
		get { return _isChecked; }
		set {
			_isChecked = value;
			if (tickSprite != null) {
				// The tick follows the checked state only when useTick is set; otherwise it stays
				// hidden.
				tickSprite.enabled = useTick ? _isChecked : false;
			}
			checkSprite.enabled = _isChecked;
			if (_card != null) {
				// The max badge shows only if max badges are enabled, the card is unchecked, and
				// it is at maximum evolution or fuse. Checking a card therefore hides the badge.
				maxSprite.enabled = _isSetMaxSprite && !_isChecked && (_card.Params.IsMaxEvol || _card.Params.IsMaxFuse);
			}
			if (IsCheckedChanged != null)
				IsCheckedChanged(this, EventArgs.Empty);
		}
	}

	public event EventHandler IsCheckedChanged;

	/// <summary>
	/// Toggles the check sprite without changing IsChecked or raising IsCheckedChanged.
	/// </summary>
	public void SetBorder(bool value) {
		checkSprite.enabled = value;
	}

    private bool _isSetMaxSprite = false;
    public bool IsSetMaxSprite {
        get { return _isSetMaxSprite; }
        set {
            _isSetMaxSprite = value;
            if (maxSprite != null) {
                // Showing the badge here does not look at the card's max state; only the IsChecked
                // setter applies that condition.
                maxSprite.enabled = _isSetMaxSprite;
            }
        }
    }

	private bool _invered = false;
	public bool Inverted {
		get { return _invered; }
		set {
			_invered = value;
			if (!_invered) {
				infoButton.isVisible = true;

				titleLabel.enabled = true;
				priceLabel.enabled = true;
				premiumPriceLabel.enabled = true;
				// Restores the lock from the stored LockVisible value, since inverting hid the
				// sprite without clearing that flag.
				lockSprite.enabled = LockVisible;
				cardSprite.ownerSprite.enabled = true;

				// Re-applying the stored special-offer flag restores the hot sprite and fuse label
				// state that inverting hid.
				SpecialOfferVisible = _specialOfferVisible;

				// Self-assignment reruns the Card setter, which now passes its inverted check and
				// redraws everything.
				Card = _card;
			}
			else {
				if (specialOfferHot != null)
					specialOfferHot.enabled = false;

				infoButton.isVisible = false;

				evolSprite.enabled = false;
				currencySprite.enabled = false;
				titleLabel.enabled = false;
				fuselevelLabel.enabled = false;
				priceLabel.enabled = false;
				premiumPriceLabel.enabled = false;
				lockSprite.enabled = false;
				cardSprite.ownerSprite.enabled = false;
				if (inDeckSprite != null)
					inDeckSprite.enabled = false;
				if (inDeckLabel != null)
					inDeckLabel.enabled = false;
				borderSprite.spriteName = "Card_rubashka";
				borderSprite.MakePixelPerfect();
			}
		}
	}

	private bool _specialOfferVisible = false;
	public bool SpecialOfferVisible {
		get { return _specialOfferVisible; }
		set {
			_specialOfferVisible = value;

			// While inverted, only the flag is stored; the Inverted setter applies it when the
			// card is turned face up.
			if (!_invered) {
				if (specialOfferHot != null) {			
					specialOfferHot.enabled = value;
				}
				// The fuse level label and the hot marker are never shown together.
				fuselevelLabel.enabled = !value;
			}
		}
	}

	private void UpdateCardExpire(TimeSpan ts)
	{
		if (ts.TotalMinutes > 0){
			// Hours include whole days, so 1 day 3 h 20 min shows as "27 h : 20 min".
			expireLabel.text = ((int)ts.Days * 24 + ts.Hours).ToString() + " h : " + ts.Minutes.ToString() + " min";
		}else{
			// A span of zero or less marks the card expired and disables buying. OnClick then
			// ignores clicks, and nothing here clears the flag again.
			expireLabel.text = "0 h : 0 min";
			buyButton.isEnabled = false;
			_expired = true;
		}

		expireLabel.gameObject.SetActive(true);
		expireBackground.gameObject.SetActive(true);
	}

	void Update()
	{
		if (expireLabel != null && expireBackground != null)
		{
			// Expiry comes from a context-shop offer when the card is in that shop, otherwise from
			// the shop entry's expire date against UTC now. Anything else hides the timer. For a
			// context offer that cannot expire or has already expired, visibility is left as it
			// was.
			if (_card != null && IsShopCard){
				if (ProfileManager.Instance.Profile.CardInContextShop(_card)){
					ContextOffer offer = ProfileManager.Instance.Profile.GetContextShopOfferByKey(_card.Key);
					if (offer != null && offer.CanExpire() && !offer.TimeExpired()) {
						UpdateCardExpire(offer.TimeToExpire());
					}
				}else if (_card.Params != null && _card.Params.ShopSL != null && _card.Params.ShopSL.canExpire){
					UpdateCardExpire(_card.Params.ShopSL.expireDate.Subtract(DateTime.UtcNow));
				}else{
					expireLabel.gameObject.SetActive(false);
					expireBackground.gameObject.SetActive(false);
				}
			}else{
				expireLabel.gameObject.SetActive(false);
				expireBackground.gameObject.SetActive(false);
			}
		}

		// For video-reward shop cards, the buy button becomes a cooldown timer while a cooldown
		// runs. Afterwards it returns to a green video button, enabled only when a rewarded video
		// is available.
		if (_card != null && IsShopCard && _card.Params != null && _card.Params.ShopSL != null && _card.Params.ShopSL.isVideoReward)
		{
			if (ProfileManager.Instance.Profile.HasVideoRewardCD(_card.Key))
			{
				// Active state is checked first, so SetActive is called only on a change.
				if (videoSprite.gameObject.activeSelf) {
					videoSprite.gameObject.SetActive(false);
				}
				buyButton.background.spriteName = "buttonNormalWithourDecor";
				buyButton.label.text = ProfileManager.Instance.Profile.GetVideoRewardCDSpan(_card.Key).Value.ToStringTimeSpan();
				buyButton.IsEnabled = false;
			}
			else
			{
				if (!videoSprite.gameObject.activeSelf) {
					videoSprite.gameObject.SetActive(true);
				}
				buyButton.background.spriteName = "but_buy_green";
				buyButton.label.text = string.Empty;
				buyButton.IsEnabled = MonetizationManager.Instance.SupersonicManager.RewardedVideoVisability;
			}
		}
	}

	private void Awake() {
		SetActiveVideoSprite(false);
		// Captures the prefab's artwork scale before any Card assignment resets to it.
		_scardSpriteScale = cardSprite.transform.localScale;
		infoButton.Click += HandleInfoButtonClick;
		if (buyButton != null) {
			buyButton.Click += HandleBuyButtonClick;
			buyButton.isVisible = false;
		}
		if (tickSprite != null) {
			tickSprite.enabled = false;
		}			
		checkSprite.enabled = false;
		lockSprite.enabled = false;
		if (inDeckLabel != null)
			inDeckLabel.enabled = false;
		if (inDeckSprite != null)
			inDeckSprite.enabled = false;

		if (specialOfferHot != null) {
			// Russian and Ukrainian get a different hot sprite; the marker starts hidden either
			// way.
			if (Localization.instance.currentLanguage == "Russian" || Localization.instance.currentLanguage == "Ukrainian") {
				specialOfferHot.spriteName = "hot_ru";
			}
			specialOfferHot.enabled = false;
		}

        IsSetMaxSprite = false;

		if (expireLabel != null)
			expireLabel.gameObject.SetActive(false);
		if (expireBackground != null)
			expireBackground.gameObject.SetActive(false);
	}

	private void HandleInfoButtonClick(object sender, EventArgs e) {
		// While a tutorial is shown, the info button acts as a normal click instead of raising
		// InfoClick.
		if (TutorialManager.Instance.isShown) {
			OnClick();
			return;
		}

		if (InfoClick != null) 
			InfoClick(this, EventArgs.Empty);
	}

	private void HandleBuyButtonClick(object sender, EventArgs e) {	
		OnClick();
	}

	private void SetRarity() {
		if (_card != null) {
			// Rarities not listed fall back to the gray border.
			switch (_card.Params.Rarity) {
			case CardRarity.Rarity:
				borderSprite.spriteName = "base_blue_m";
				break;
			case CardRarity.Unique:
				borderSprite.spriteName = "base_purple_m";
				break;
			case CardRarity.Legendary:
				borderSprite.spriteName = "base_orange_m";
				break;
			default:
				borderSprite.spriteName = "base_gray_m";
				break;
			}
		}
	}

	private void SetEvol() {
		if (_card != null) {
			// Levels outside 0 to 3 leave the evolution sprite as it was. Level 3 uses the
			// rarity-upgrade icon for cards that upgrade rarity.
			switch (_card.EvolLevel) {
			case 0:
				evolSprite.enabled = false;
				break;
			case 1:	
				evolSprite.enabled = true;
				evolSprite.spriteName = "icon_evo_green_m";
				break;
			case 2:			
				evolSprite.enabled = true;
				evolSprite.spriteName = "icon_evo_yellow_m";
				break;
			case 3:
				if (CardParams.IsCardWithUpRarity(_card.Key)) {	
					evolSprite.enabled = true;
					evolSprite.spriteName = "icon_rarity_upgrade_m";
				} else {
					evolSprite.enabled = true;
					evolSprite.spriteName = "icon_evo_red_m";
				}
				break;
			}
			fuselevelLabel.text = _card.Params.FuseLevelString;
		}
	}

	private void SetActiveVideoSprite(bool active) {
		if (videoSprite != null) {
			videoSprite.gameObject.SetActive(active);
		}
	}

    private Vector3 _scardSpriteScale;
	/// <summary>
	/// With inShop false, the in-game currency and price are shown. With inShop true, regular shop
	/// cards show the shop price and a buy label, and video-reward cards switch to a green button
	/// with cooldown text. Premium, special or context shop cards get a green button showing the
	/// local price, or blank for video rewards. That button is enabled only when billing or a
	/// rewarded video is available. Cards in none of these shops keep their old labels, but the buy
	/// button is still made visible.
	/// </summary>
	public void SetPrice(bool inShop) {
		if (_card != null) {
			if (inShop) {
				if (ProfileManager.Instance.Profile.CardInShop(_card)) {
					SetCurrency(_card.Params.CurrencyInShop);
					priceLabel.text = _card.Params.PriceInShop.ToString();
					premiumPriceLabel.text = string.Empty;
					buyButton.label.text = Localization.instance.Get("#BUY");
					buyButton.background.spriteName = "but_buy";
					if (_card.Params.ShopSL.isVideoReward) {
						if (MonetizationManager.Instance.SupersonicManager.RewardedVideoVisability) {
							buyButton.isEnabled = true;
							SetCurrency(Currency.None);
							premiumPriceLabel.text = string.Empty;
							priceLabel.text = string.Empty;
						} else {
							buyButton.isEnabled = false;
						}
						buyButton.background.spriteName = "but_buy_green";
						buyButton.label.text = string.Empty;
						if (ProfileManager.Instance.Profile.HasVideoRewardCD(_card.Key)) {
							SetActiveVideoSprite(false);
							// The cooldown span replaces the label here; Update keeps refreshing
							// it every frame.
							buyButton.label.text = ProfileManager.Instance.Profile.GetVideoRewardCDSpan(_card.Key).Value.ToString();
						} else {
							SetActiveVideoSprite(true);
						}
					}
				} else if (ProfileManager.Instance.Profile.CardInPremiumShop(_card) || ProfileManager.Instance.Profile.CardInSpecialShop(_card) || ProfileManager.Instance.Profile.CardInContextShop(_card)) {
					if (_card.Params.ShopSL.isVideoReward) {
						if (MonetizationManager.Instance.SupersonicManager.RewardedVideoVisability) {
							buyButton.isEnabled = true;
							SetCurrency(Currency.None);
							premiumPriceLabel.text = string.Empty;
							priceLabel.text = string.Empty;
						} else {
							buyButton.isEnabled = false;
						}
						buyButton.background.spriteName = "but_buy_green";
						buyButton.label.text = string.Empty;
					} else {
						if (BillingController.Instance.IsAbleToMakePurchase) {
							buyButton.isEnabled = true;
							SetCurrency(Currency.None);
							premiumPriceLabel.text = string.Empty;
							priceLabel.text = string.Empty;
						} else {
							buyButton.isEnabled = false;
						}
						buyButton.background.spriteName = "but_buy_green";
						buyButton.label.text = _card.Params.LocalPriceInPremiumShop;
					}
				}
				buyButton.isVisible = true;
			} else {
				SetCurrency(_card.Params.CurrencyInGame);
				priceLabel.text = _card.Params.PriceInGameString;
			}
		}
	}

	private void SetCurrency(Currency cur) {
		switch (cur) {
			case Currency.Gold:
				currencySprite.enabled = true;
				currencySprite.spriteName = "gold_ico_small";
				break;
			
			case Currency.Silver:
				currencySprite.enabled = true;
				currencySprite.spriteName = "silver_ico_small";
				break;

			case Currency.Real:
				currencySprite.enabled = true;
				currencySprite.spriteName = "PW_Gold_s";
				break;

			case Currency.Prime:
				currencySprite.enabled = true;
				currencySprite.spriteName = "primeVerySmall";
				break;

			case Currency.TimeCooldown:
				currencySprite.enabled = true;
				currencySprite.spriteName = "hourglassVerySmall";
				break;

			default:
				currencySprite.enabled = false;
				break;
		}		
		// The sprite is resized to its native size even when it is hidden.
		currencySprite.MakePixelPerfect();
	}

	private void OnClick() {
		// Expired tiles swallow clicks entirely, without raising Click.
		if (_expired)
			return;

		// Click is raised before the toggle, so handlers see the old IsChecked value.
		if (Click != null) 
			Click(this, EventArgs.Empty);
		if (checkOnClick) {
			AudioManager.Instance.PlayGUISound("MarkedObject");
			// Premium-shop cards cannot be toggled while offline, though the sound has already
			// played and Click was raised.
			if (ProfileManager.Instance.Profile.CardInPremiumShop(_card) && Application.internetReachability == NetworkReachability.NotReachable) {
				return;
			}
			IsChecked = !IsChecked;
		}
	}

	public void SetInDeck() {
		// The in-deck markers show only when the profile has this card in its deck; a null card
		// hides them.
		if (_card != null && ProfileManager.Instance.Profile.CardInDeck(_card)) {
			if (inDeckLabel != null)
				inDeckLabel.enabled = true;
			if (inDeckSprite != null)
				inDeckSprite.enabled = true;
		} else {
			if (inDeckLabel != null)
				inDeckLabel.enabled = false;
			if (inDeckSprite != null)
				inDeckSprite.enabled = false;
		}
	}

	public void SetAsNew(bool isNew) {
		if (infoButton != null) {
			infoButton.background.spriteName = isNew ? "new_button" : "info_button";
		}
	}
}
