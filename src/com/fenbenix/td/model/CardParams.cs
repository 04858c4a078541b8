/*
 * Derives display and gameplay values for one card: its entity type, fuse and evolution state,
 * shop and sell prices, localized text, and combat stats per upgrade level. The constructor looks
 * up the card's resource by key, and nearly every value is then read through that resource. Most
 * values are computed on first request and kept in a private field, where a sentinel (-1, null or
 * an unset nullable) means not yet computed. Stat getters go through GetModifierValue and
 * GetAbilityValues, which pass base values through GetModifier, GetAffectedAbility and
 * CalculateAffectedValue so that the card's evolution level, evolution bonus and fuse level scale
 * the fields named in its forge settings. Nothing in the class clears a cached field, so a value
 * read once keeps reflecting the card's levels as they were at that first read.
 */
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using System;
using com.fenbenix.td.affecting.abilities;
using System.Collections.Generic;
using com.fenbenix.td.resource;
using System.Reflection;
using System.Linq;
using utils = com.fenbenix.td.utils;

namespace com.fenbenix.td.model
{
	/// <summary>
	/// Wraps one Card and its CardResource and exposes derived values, mostly cached per instance.
	/// </summary>
	public class CardParams{
		
		/// <summary>
		/// Numeric caches start at -1 (MinusOne for the wrapped types), and each getter recomputes
		/// only while the stored value is negative, so a result that is itself negative is computed
		/// again on every read.
		/// </summary>
		SecureInt32 _fuseLevelInt = SecureInt32.MinusOne;
		SecureFloat _fusePower = SecureFloat.MinusOne;
		float _fuseProgress = -1;
		SecureInt32 _sellPriceInShop = SecureInt32.MinusOne;
		SecureFloat _cooldown = SecureFloat.MinusOne;
		SecureFloat _prime = SecureFloat.MinusOne;
		SecureFloat _cost = SecureFloat.MinusOne;
		string _entityType;

		EvolSL _evolutionSetting;

		/// <summary>
		/// A null nullable bool means the flag has not been evaluated yet.
		/// </summary>
		bool? _canBeFused;
		string _fuseProgressString;
		string _fuseLevelString;
		bool? _canBeEvol;
		string _spriteKey;
		string _categorySpriteKey;
		string _title;
		string _baseDescription;
		/// <summary>
		/// The per-level arrays have three slots indexed by upLevel (0 to 2) and are created on
		/// first use, so any upLevel outside that range fails on the array index.
		/// </summary>
		string[] _descriptions;
		SecureFloat[] _damages;
		SecureFloat[] _fireRanges;
		SecureFloat[] _fireRates;
		SecureFloat[] _primeCosts;
		string _hpString;
		string _speedString;

		/// <summary>
		/// The resource is fetched once by the card's key, and every pass-through property below
		/// reads from it.
		/// </summary>
		public CardParams(Card targetCard) {
			this.TargetCard = targetCard;
			this.CardResource = ResourceManager.Instance.CardResources[targetCard.Key];
		}

		protected Card TargetCard { get; private set; }
		protected CardResource CardResource { get; private set; }
		/// <summary>
		/// These pass-through properties are not cached and return whatever the resource holds at
		/// each read.
		/// </summary>
		public GameEntitySL EntitySL { get { return CardResource.EntitySL; } }
		public CardSL CardSL { get { return CardResource.CardSL; } }
		public ShopCardSettingSL ShopSL { get { return CardResource.ShopSL; } }

		public GameEntitySL ShooterSL { get { return CardResource.ShooterSL; } }
		public RaritySL RaritySetting { get { return CardResource.RaritySetting; } }

		public Modifier CurrentEntityModifier { get { return CardResource.CurrentEntityModifier; } }
		public Modifier CurrentShooterModifier { get { return CardResource.CurrentShooterModifier; } }

		public ForgeParamsSL ForgeParams { get { return CardResource.ForgeParams; } }

		public CardCategories Category { get { return CardResource.CardSL.category; } }
		public CardRarity Rarity { get { return CardResource.CardSL.rarity; } }
		public float Param { get { return CardResource.CardSL.param; } }

		/// <summary>
		/// The type is chosen once and cached. With a shooter setting, Magic maps to Magic_Shooter
		/// and Tower to Shooter; without one, Creeps maps to Creep and Enchant to Enchant. Any
		/// other combination stays Unknown.
		/// </summary>
		public string EntityType
		{
			get
			{
				if (_entityType == null)
				{
					_entityType = GameEntityTypes.Unknown;
					if (ShooterSL != null)
					{
						if (Category == CardCategories.Magic)
						{
							_entityType = GameEntityTypes.Magic_Shooter;
						}
						else if (Category == CardCategories.Tower)
						{
							_entityType = GameEntityTypes.Shooter;
						}
					}
					else
					{
						if (Category == CardCategories.Creeps)
						{
							_entityType = GameEntityTypes.Creep;
						}
						else if (Category == CardCategories.Enchant)
						{
							_entityType = GameEntityTypes.Enchant;
						}
					}
				}
				return _entityType;
			}
		}

		/// <summary>
		/// Cached for the evolution level the card had at first read.
		/// </summary>
		public EvolSL EvolutionSetting { 
			get { 
				if (_evolutionSetting == null) { 
					_evolutionSetting = ForgeParams.GetSettingsByEvolLevel (TargetCard.EvolLevel); 
				}
				return _evolutionSetting;
			}
		}

		/// <summary>
		/// FuseLevel is fractional, so the integer part is the completed level: a FuseLevel of 3.75
		/// gives 3.
		/// </summary>
		public int FuseLevelInt { get { 
				int fuseInt = _fuseLevelInt.Value;
				if (fuseInt < 0){ 
					fuseInt = Mathf.FloorToInt (TargetCard.FuseLevel);
					_fuseLevelInt = new SecureInt32 (fuseInt);
				}
				return fuseInt;
			} 
		}

		/// <summary>
		/// The power is rarity power times the evolution power mod plus a bonus for each completed
		/// level above 1, times the forge fuse mod. For example, pwr 10, powerMod 1, fuseLevelBonus
		/// 0.5, FuseLevelInt 3 and fuseMod 1 give 10 * (1 + 0.5 * 2) * 1 = 20. A card with no
		/// rarity has power 0.
		/// </summary>
		public float FusePower { get { 
				float power = _fusePower.Value;
				if (power < 0) 
				{ 
					power = Rarity == CardRarity.None ? 0 
					 : CardResource.RaritySetting.pwr * (EvolutionSetting.powerMod + ForgeParams.fuseLevelBonus * (FuseLevelInt-1)) * GetFuseModPercent ();
					_fusePower = new SecureFloat (power);
				}
				return power;
			}
		}

		/// <summary>
		/// True only for tower or magic cards that have a rarity and whose fuse level is still
		/// below the rarity's level limit. The result is cached, so it is evaluated against the
		/// fuse level at first read.
		/// </summary>
		public bool CanBeFused {
			get { 
				if (_canBeFused == null) {
					_canBeFused = ((Category == CardCategories.Tower || Category == CardCategories.Magic) 
						&& Rarity != CardRarity.None && TargetCard.FuseLevel < CardResource.RaritySetting.levelLimit);
				}
				return _canBeFused.HasValue == true ? _canBeFused.Value : false;
			}
		}

		/// <summary>
		/// Same test as CanBeFused without the level limit, and it is evaluated on each read.
		/// </summary>
		public bool CanBeFusedIngnoreMaxFuse {
			get { 
				return ((Category == CardCategories.Tower || Category == CardCategories.Magic) 
								&& Rarity != CardRarity.None);
			}
		}

		/// <summary>
		/// Param selects what an enchant may feed: 0 works for both towers and magic, 1 only for
		/// towers and 2 only for magic.
		/// </summary>
		public bool IsEnchantForTower {
			get {
				return Category == CardCategories.Enchant && (Param == 0 || Param == 1);
			}
		}
		public bool IsEnchantForMagic {
			get {
				return Category == CardCategories.Enchant && (Param == 0 || Param == 2);
			}
		}

		/// <summary>
		/// A tower accepts another tower card or a tower enchant, and a magic card accepts another
		/// magic card or a magic enchant. In both cases a card can never fuse into itself, matched
		/// by Id. Targets of any other category accept nothing.
		/// </summary>
		public bool CanFuseInto(Card target, Profile profile) {
			bool result = false;

			if (target.Params.Category == CardCategories.Tower) {
				result = (((Category == CardCategories.Tower) && TargetCard.Id != target.Id) || IsEnchantForTower);
			} else if (target.Params.Category == CardCategories.Magic) {
				result = (((Category == CardCategories.Magic) && TargetCard.Id != target.Id) || IsEnchantForMagic);
			}

			// When the card's settings mark it lastIsPermanent, it may be consumed only if the
			// profile holds another card with the same key, so one copy always remains.
			if (result == true && CardSL.lastIsPermanent == true) {
				result = profile.CurrentCollection.Values.Any (c => c.Id != TargetCard.Id && c.Key == TargetCard.Key);
			}

			return result;
		}
			
		/// <summary>
		/// Complements CanBeFused for tower and magic cards with a rarity: true once the fuse level
		/// reaches the rarity's level limit.
		/// </summary>
		public bool IsMaxFuse {
			get { 
				return ((Category == CardCategories.Tower || Category == CardCategories.Magic)
					&& Rarity != CardRarity.None && TargetCard.FuseLevel >= CardResource.RaritySetting.levelLimit);
			}
		}

		/// <summary>
		/// Progress is the fractional part of the fuse level, so 3.4 yields about 0.4. At the level
		/// limit it is shown as 1. Results outside 0 to 1 become 0, and categories other than tower
		/// and magic always give 0.
		/// </summary>
		public float FuseProgress { get { 
				if (_fuseProgress < 0) { 
					if (Category == CardCategories.Tower || Category == CardCategories.Magic) {
						_fuseProgress = TargetCard.FuseLevel - FuseLevelInt;
						if (FuseLevelInt == CardResource.RaritySetting.levelLimit) {
							_fuseProgress = 1f;
						} else {
							_fuseProgress = (_fuseProgress < 0 || _fuseProgress > 1) ? 0 : _fuseProgress;
						}
					} else {
						_fuseProgress = 0;
					}
				}
				return _fuseProgress; 
			}
		}

		/// <summary>
		/// The full form with the localized level prefix, cached on first read.
		/// </summary>
		public string FuseProgressString {
			get {
				if (_fuseProgressString == null) { 
					_fuseProgressString = GetFuseLevelString(true); 
				}
				return _fuseProgressString;
			}
		}

		/// <summary>
		/// The short form, just the level number for fusable cards, cached on first read.
		/// </summary>
		public string FuseLevelString {
			get { 
				if (_fuseLevelString == null) { 
					_fuseLevelString = GetFuseLevelString(false); 
				}
				return _fuseLevelString;
			}
		}

		/// <summary>
		/// Evolution level 3 is the highest one used here, and a rarity upgrade also needs a
		/// higher-rarity key in GetRarityUpgradeKey.
		/// </summary>
		public bool CanBeRarityUpgrade {
			get {
				return TargetCard.EvolLevel == 3 && IsMaxRarity == false;
			}
		}

		/// <summary>
		/// Accepts a mapping in either direction, so a card already at the higher rarity also
		/// qualifies.
		/// </summary>
		public bool CanBeRarityUpgradeIgnoreMax {
			get {
				return TargetCard.EvolLevel == 3 && GetAnotherRarityCardKey (TargetCard.Key) != Cards.None;
			}
		}

		public bool IsMaxRarity {
			get {
				return GetRarityUpgradeKey (TargetCard.Key) == Cards.None;
			}
		}

		/// <summary>
		/// Only towers at evolution level 1 or 2 can evolve further. Level 0 is excluded, and so is
		/// level 3, the maximum. The result is cached.
		/// </summary>
		public bool CanBeEvol {
			get {
				if (_canBeEvol == null) {
					_canBeEvol = (Category == CardCategories.Tower  && TargetCard.EvolLevel != 0 
						&& TargetCard.EvolLevel != 3);
				}
				return _canBeEvol.HasValue == true ? _canBeEvol.Value : false;
			}
		}

		/// <summary>
		/// Same as CanBeEvol but still true at the maximum level 3.
		/// </summary>
		public bool CanBeEvolIgnoreMaxEvol {
			get {
				return Category == CardCategories.Tower && TargetCard.EvolLevel != 0;
			}
		}

		public bool IsMaxEvol {
			get {
				return Category == CardCategories.Tower && TargetCard.EvolLevel == 3;
			}
		}

		/// <summary>
		/// Used for a RarityUpgrade item. The target must be at evolution level 3, its rarity enum
		/// value must be exactly one below this item's, and it must have a higher-rarity key. An
		/// item whose rarity value is 3 therefore only fits targets whose rarity value is 2.
		/// </summary>
		public bool CanUpgradeTarget(Card target) {
			return Category == CardCategories.RarityUpgrade 
				&& target.EvolLevel == 3 
				&& (int)Rarity - 1 == (int)target.Params.Rarity 
				&& GetRarityUpgradeKey (target.Key) != Cards.None;
		}
		/// <summary>
		/// The checks run in this order. Self-evolution is refused, and so is any target that
		/// cannot evolve. A Mirror card then succeeds whenever its rarity value is at least the
		/// target's, whatever the key. Otherwise only a card with the same key counts, and
		/// ignoreMaxEvol decides whether a target already at level 3 is accepted.
		/// </summary>
		public bool CanEvolInto(Card target, bool ignoreMaxEvol) {
			if (TargetCard.Id == target.Id) {
				return false;
			}

			if (!target.Params.CanBeEvol) {
				return false;
			}

			if ((Category == CardCategories.Mirror) && ((int)Rarity >= (int)target.Params.Rarity)) {
				return true;
			}

			if (target.Key == TargetCard.Key) {
				if (ignoreMaxEvol) {
					return CanBeEvolIgnoreMaxEvol;
				} else {
					return CanBeEvol;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a localization key from the upper-cased rarity enum name, prefixed with
		/// "#RARITY_".
		/// </summary>
		public string RarityLocalKey { get { return "#RARITY_" + Rarity.ToString ().ToUpper (); } }

		public string SpriteKey { get { 
			if (_spriteKey == null) { 
				_spriteKey = GetSpriteKey(CardSL); 
			}
			return _spriteKey;
			}
		}
		/// <summary>
		/// Appends the evolution level to the base sprite key, so a card whose sprite key is its
		/// enum name Fire_tower at evolution 2 gives "Fire_tower_evo2". Level 0 keeps the plain
		/// key.
		/// </summary>
		public string SpriteKeyWithEvol{ get {
			if (TargetCard.EvolLevel > 0) {
				return SpriteKey + "_evo" + TargetCard.EvolLevel;
			}
			return SpriteKey;
			}
		}

		/// <summary>
		/// Uses the configured sprite key, or the card key's enum name when that is empty.
		/// </summary>
		static public string GetSpriteKey(CardSL cardSL) {
			return string.IsNullOrEmpty (cardSL.spriteKey) == false ? cardSL.spriteKey : cardSL.key.ToString ();
		}

		/// <summary>
		/// Creeps take their entity's default icon, and any category not listed falls back to
		/// "ico_upgrade". The result is cached after the first read.
		/// </summary>
		public string CategorySpriteKey { get { 
			if (_categorySpriteKey == null) {
				switch (Category) {
				case CardCategories.Chest:
				case CardCategories.Booster:
					_categorySpriteKey = "icon_booster";
					break;
				case CardCategories.Gold:
				case CardCategories.Silver:
                case CardCategories.Exp:
				case CardCategories.Buff:
					_categorySpriteKey = "icon_booster";
					break;
				case CardCategories.Tower:
					_categorySpriteKey = "icon_tower";
					break;
				case CardCategories.Enchant:
				case CardCategories.Mirror:
				case CardCategories.RarityUpgrade:
					_categorySpriteKey = "icon_enchant";
					break;
				case CardCategories.Magic:
					_categorySpriteKey = "icon_magic";
					break;
				case CardCategories.Creeps:
					_categorySpriteKey = EntitySL.defaultIcon;
					break;
				default:
					_categorySpriteKey = "ico_upgrade";
					break;
				}
			}
			return _categorySpriteKey; 
		}}

		/// <summary>
		/// With no shop setting, the price is 0, the currency None and the product ID empty.
		/// </summary>
		public int PriceInShop { get { return ShopSL == null ? 0 : ShopSL.price; } }

		/// <summary>
		/// The local price from the billing controller is preferred. The configured default price
		/// is used when there is no product ID, no billing controller instance, or an empty answer.
		/// With no shop setting at all the result is empty.
		/// </summary>
		public string LocalPriceInPremiumShop { get { 
				string result = string.Empty;  
				if (ShopSL != null) {
					if (!string.IsNullOrEmpty(ShopSL.productID) && BillingController.Instance != null) {
						result = BillingController.Instance.GetLocalPrice(ShopSL.productID);
					}

					if (string.IsNullOrEmpty(result)) {
						result = ShopSL.defaultPremiumLocalePrice;
					}
				}
				return result;
			} 
		}

		public Currency CurrencyInShop { get { return ShopSL == null ? Currency.None : ShopSL.currency; } }

		public string ProductID { get { return ShopSL == null ? string.Empty : ShopSL.productID; } }

		/// <summary>
		/// Starts from the rarity's base price, adds the evolution price of levels 2 and 3 if the
		/// card has reached them, and adds the fuse price once per completed fuse level above 1.
		/// The "salePercent" preference, divided by 100, is then taken off as a penalty after two
		/// talents adjust it. For example, a total of 200 with salePercent 40 and unchanged talents
		/// gives 200 * (1 - 0.4) = 120. Cards without a rarity and Buff cards sell for 0.
		/// </summary>
		public int SellPriceInShop{ get{
				int sellPrice = _sellPriceInShop.Value;
				if (sellPrice < 0) {
					if (Rarity != CardRarity.None && Category != CardCategories.Buff) {
						float result = CardResource.RaritySetting.basePrice;
						if (TargetCard.EvolLevel > 1) {
							result += CardResource.ForgeParams.GetSettingsByEvolLevel (2).baseEvolPrice * CardResource.RaritySetting.priceEvolMod;
						}
						if (TargetCard.EvolLevel > 2) {
							result += CardResource.ForgeParams.GetSettingsByEvolLevel (3).baseEvolPrice * CardResource.RaritySetting.priceEvolMod;
						}
						result += CardResource.ForgeParams.baseFusePrice * CardResource.RaritySetting.priceFuseMod * (FuseLevelInt - 1);
						var tFloat = GlobalPreferences.ForceInstance.GetValue("salePercent").ToFloat() / 100;

						tFloat = BaseTalent.Instance.ModFloatType(tFloat, TalentsNameTypes.DecreaseCardSellPenalty);
						tFloat = BaseTalent.Instance.ModFloatType(tFloat, TalentsNameTypes.DecreaseCardAndTowerSellPenalty);
						// The int cast drops the fraction, so 119.9 becomes 119.
						sellPrice = (int)(result * (1 - tFloat));
					} else {
						sellPrice = 0;
					}
					_sellPriceInShop = new SecureInt32(sellPrice);
				}
				return sellPrice;
			}
		}

		/// <summary>
		/// Towers are paid for with prime and magic with cooldown time. Other categories have no
		/// in-game price.
		/// </summary>
		public Currency CurrencyInGame { get {
				if (Category == CardCategories.Tower) {
					return Currency.Prime;
				} else if (Category == CardCategories.Magic) {
					return Currency.TimeCooldown;
				}
				return Currency.None;
			} }

		/// <summary>
		/// For towers this is the level-0 build price and for magic the cooldown, matching
		/// CurrencyInGame.
		/// </summary>
		public float PriceInGame { get{
				if (Category == CardCategories.Tower) {
					return PrimeCosts(0);
				} else if (Category == CardCategories.Magic) {
					return Cooldown;
				}
				return 0;
			} }

		public string PriceInGameString { get {
				if (Category == CardCategories.Tower) {
					return PrimeCostsString(0);
				} else if (Category == CardCategories.Magic) {
					return CooldownString;
				}
				return string.Empty;
		} }
				
		/// <summary>
		/// The card's own title key is tried first, then the entity's title key, and otherwise the
		/// title is empty. The untrimmed text is cached and trimmed on each read.
		/// </summary>
		public string Title{ get {
				if (_title == null) {
					if (string.IsNullOrEmpty (CardResource.CardSL.titleLocalKey) == false) {
						_title = LocalizationExt.ForceInstance.Get (CardResource.CardSL.titleLocalKey);
					} else if (CardResource.EntitySL != null) {
						_title = LocalizationExt.ForceInstance.Get (CardResource.EntitySL.titleLocKey);
					} else {
						_title = string.Empty;
					}
				}
				return _title.Trim ();
			} 
		}

		/// <summary>
		/// Same lookup order as Title, but the text is returned untrimmed.
		/// </summary>
		public string BaseDescription{ get{
				if (_baseDescription == null) {
					if (string.IsNullOrEmpty (CardResource.CardSL.descritionLocalKey) == false) {
						_baseDescription = LocalizationExt.ForceInstance.Get (CardResource.CardSL.descritionLocalKey);
					} else if (CardResource.EntitySL != null) {
						_baseDescription = LocalizationExt.ForceInstance.Get (CardResource.EntitySL.descriptionLocKey);
					} else {
						_baseDescription = string.Empty;
					}
				}
				return _baseDescription;
			}
		}

		/// <summary>
		/// The description at upgrade level 0.
		/// </summary>
		public string Description{ get {  
			return Descriptions (0);
			}
		}

		public string DamageString{ get {  return DamageStrings (0); } }

		public string FireRangeString{ get { return FireRangeStrings(0); } }

		/// <summary>
		/// Rounds up, so a cooldown of 7.2 is shown as "8".
		/// </summary>
		public string CooldownString { get { 
			return Mathf.CeilToInt(Cooldown).ToString();
			} 
		}

		/// <summary>
		/// The cached value is copied to a local first, so the getter returns the freshly wrapped
		/// value on a cache miss.
		/// </summary>
		public float Cooldown{ get { 
				SecureFloat cooldown = _cooldown;
				if (cooldown.Value < 0) {
					cooldown = new SecureFloat(GetCooldown ());
					_cooldown = cooldown;
				}
				return cooldown.Value; }
		}

		/// <summary>
		/// Each of the three levels is formatted once and then served from the cache.
		/// </summary>
		public string Descriptions(int upLevel){
			if (_descriptions == null) {
				_descriptions = new string[3];
			}
			if (_descriptions [upLevel] == null) {
				_descriptions [upLevel] = GetDescription (upLevel);
			}
			return _descriptions [upLevel];
		}

		/// <summary>
		/// Damage per upgrade level, computed through GetDamage on first request.
		/// </summary>
		public float Damage (int upLevel = 0) {
			if (_damages == null) {
				_damages = new SecureFloat[3]{ SecureFloat.MinusOne, SecureFloat.MinusOne, SecureFloat.MinusOne};
			}
			SecureFloat damage = _damages [upLevel];
			if (damage.Value < 0) {
				damage = new SecureFloat ( GetDamage (upLevel) );
				_damages [upLevel] = damage;
			}
			return damage.Value;
		}
		/// <summary>
		/// For the Magma and Poison magic cards the first ability value is shown as it is.
		/// Everything else shows ten times Damage, rounded, so 1.27 becomes "13".
		/// </summary>
		public string DamageStrings (int upLevel) {
			if (CardResource.CardSL.key == Cards.Magma_magic || CardResource.CardSL.key == Cards.Poison_magic) {
				return Mathf.RoundToInt(GetAbilityValues(upLevel)[0]).ToString();
			}
			return Mathf.RoundToInt(Damage(upLevel) * 10f).ToString();
		}

		public float FireRange(int upLevel = 0)  {
			if (_fireRanges == null) {
				_fireRanges = new SecureFloat[3]{ SecureFloat.MinusOne, SecureFloat.MinusOne, SecureFloat.MinusOne};
			}
			SecureFloat range = _fireRanges[upLevel];
			if (range.Value < 0) {
				range = new SecureFloat ( GetFireRange (upLevel) );
				_fireRanges[upLevel] = range;
			}
			return range.Value;
		}

		/// <summary>
		/// Rounded to the nearest whole number for display.
		/// </summary>
		public string FireRangeStrings (int upLevel) {
			return Mathf.RoundToInt ( FireRange (upLevel) ).ToString ();
		}

		public float FireRate (int upLevel = 0) {
			if (_fireRates == null) {
				_fireRates = new SecureFloat[3]{ SecureFloat.MinusOne, SecureFloat.MinusOne, SecureFloat.MinusOne};
			}
			SecureFloat rate = _fireRates[upLevel];
			if (rate.Value < 0) {
				rate = new SecureFloat ( GetFireRate (upLevel) );
				_fireRates[upLevel] = rate;
			}
			return rate.Value;
		}
		/// <summary>
		/// Shows at most two decimals and drops trailing zeros: 1.5 gives "1.5", 2 gives "2" and
		/// 0.333 gives "0.33".
		/// </summary>
		public string FireRateStrings (int upLevel) {
			return FireRate (upLevel).ToString ("0.##");
		}
		/// <summary>
		/// Стоимость прокачки
		/// </summary>
		/// <param name="upLevel">дополнительный уровень прокачки</param>
		public float PrimeCosts(int upLevel) {
			// The same lazy three-slot cache as Damage. Level 0 holds the build price and higher
			// levels the gold of the matching shooter upgrade, both from GetUpgradePrice.
			if (_primeCosts == null) { 
				_primeCosts = new SecureFloat [3]{ SecureFloat.MinusOne, SecureFloat.MinusOne, SecureFloat.MinusOne}; 
			}
			SecureFloat primeCosts = _primeCosts [upLevel];
			if (primeCosts.Value < 0) {
				primeCosts = new SecureFloat (GetUpgradePrice (upLevel));
				_primeCosts [upLevel] = primeCosts;
			}
			return primeCosts.Value;
		}

		/// <summary>
		/// Rounded up, so a cost of 12.1 is shown as "13".
		/// </summary>
		public string PrimeCostsString(int upLevel) {
			return Mathf.CeilToInt (PrimeCosts (upLevel)).ToString ();
		}

		/// <summary>
		/// The localized health text from the entity properties takes precedence. Otherwise the
		/// absolute Health value of the entity modifier is used. Without either the result is
		/// empty.
		/// </summary>
		public string HPString{ get {
				if (_hpString == null) {
					_hpString = string.Empty;
					if (CardResource.EntitySL.properties != null && string.IsNullOrEmpty(CardResource.EntitySL.properties.health) == false) {
						_hpString = LocalizationExt.ForceInstance.Get(CardResource.EntitySL.properties.health);
					} 
					else if (CardResource.CurrentEntityModifier != null && CardResource.CurrentEntityModifier.HasModifierField(ModifierFieldTypes.Health)) { 
						_hpString = Mathf.Abs (CardResource.CurrentEntityModifier.GetFieldByType (ModifierFieldTypes.Health).modValue).ToString ();
					}
				}
				return _hpString;
			}
		}
		/// <summary>
		/// Uses the same precedence as HPString, reading the Speed property text and then the Speed
		/// modifier field.
		/// </summary>
		public string SpeedString{ get {
				if (_speedString == null) {
					_speedString = string.Empty;
					if (CardResource.EntitySL.properties != null && string.IsNullOrEmpty(CardResource.EntitySL.properties.speed) == false) {
						return LocalizationExt.ForceInstance.Get(CardResource.EntitySL.properties.speed);
					} 
					else if (CardResource.CurrentEntityModifier != null && CardResource.CurrentEntityModifier.HasModifierField(ModifierFieldTypes.Speed)) { 
						return Mathf.Abs (CardResource.CurrentEntityModifier.GetFieldByType (ModifierFieldTypes.Speed).modValue).ToString ();
					}
				}
				return _speedString;
			}
		}
		/// <summary>
		/// The absolute Prime field of the entity modifier, or 0 when the modifier or the field is
		/// missing. The result is cached.
		/// </summary>
		public float Prime{ get { 
			float prime = _prime.Value;
				if (prime < 0) {
					if (CardResource.CurrentEntityModifier != null && CardResource.CurrentEntityModifier.HasModifierField (ModifierFieldTypes.Prime)) {
						prime = Mathf.Abs (CardResource.CurrentEntityModifier.GetFieldByType (ModifierFieldTypes.Prime).modValue);
					} else {
						prime = 0;
					}
					_prime = new SecureFloat (prime);
				}
				return prime; }
		}
		/// <summary>
		/// Read the same way as Prime but from the Gold field.
		/// </summary>
		public float Cost{ get { 
			float gold = _cost.Value;
				if (gold < 0) {
					if (CardResource.CurrentEntityModifier != null && CardResource.CurrentEntityModifier.HasModifierField (ModifierFieldTypes.Gold)) {
						gold = Mathf.Abs (CardResource.CurrentEntityModifier.GetFieldByType (ModifierFieldTypes.Gold).modValue);
					} else {
						gold = 0;
					}
					_cost = new SecureFloat (gold);
				}
			return gold; }
		}
		/// <summary>
		/// A zero cost is shown as empty. Otherwise the cost is formatted with no decimals, so 12.6
		/// gives "13".
		/// </summary>
		public string CostString{ get { 
				return Cost == 0 ? string.Empty : Cost.ToString("0");} }
		
		/// <summary>
		/// Magic descriptions are always formatted with ability values. Tower descriptions are
		/// formatted only when the base text holds a "{" placeholder. Every other category returns
		/// the base text unchanged.
		/// </summary>
		protected string GetDescription(int upLevel){
			string message = BaseDescription;
			if (Category == CardCategories.Magic || (Category == CardCategories.Tower && message.Contains("{"))) {
				float[] values = GetAbilityValues (upLevel);
				if (values.Length == 0) {
					return GetMessage (message);
				}
				return GetMessage (message, values);
			}
			return message;
		}

		/// <summary>
		/// Always passes five arguments and fills missing values with 0. Placeholders up to {4} are
		/// filled, and a higher index makes string.Format throw a FormatException.
		/// </summary>
		string GetMessage(string Message, params float[] otherValues)
		{
			return string.Format(Message, GetOrDefault(otherValues, 0), GetOrDefault(otherValues, 1), GetOrDefault(otherValues, 2), GetOrDefault(otherValues, 3), GetOrDefault(otherValues, 4));
		}

		/// <summary>
		/// Returns 0 for a null or empty array and for any index past the end.
		/// </summary>
		private float GetOrDefault(float[] otherValues, int index)
		{
			if (otherValues == null)
				return 0;
			if (otherValues.Length == 0)
				return 0;
			if (index < otherValues.Length)
				return otherValues[index];
			return 0;
		}

		/// <summary>
		/// Collects non-zero ability values, entity abilities first and then shooter abilities, in
		/// the order the settings list them. Each ability contributes its first and second value,
		/// and zeros are skipped, so positions shift. For example, an ability giving 5 and 0 adds
		/// only 5, and the next ability's first value lands at index 1. Categories other than tower
		/// always use level 0.
		/// </summary>
		public float[] GetAbilityValues (int upLevel) {
			if (Category != CardCategories.Tower) {
				upLevel = 0;
			}

			AbilitySL abilitySL = null;
			Modifier entityUpgradeModifier = null;
			List<float> result = new List<float>();
			if (CardResource.EntitySL != null && CardResource.EntitySL.setting != null 
				&& CardResource.EntitySL.setting.abilities != null && CardResource.EntitySL.setting.abilities.Length > 0) { 
				// The entity abilities are read against a forge-scaled copy of the current entity
				// modifier.
				entityUpgradeModifier = GetModifier (CardResource.CurrentEntityModifier);

				for (int i = 0; i < CardResource.EntitySL.setting.abilities.Length; i++) {
					abilitySL = CardResource.EntitySL.setting.abilities [i];
					if (abilitySL == null) {
						continue;
					}
					// GetAffectedAbility writes scaled values into the ability's settings, so it
					// is given an ability built from the CloneSettings result rather than from
					// abilitySL.settings itself.
					var ab = GetAffectedAbility (Ability.CreateAbility (abilitySL.settings.CloneSettings ()));
					float firstResult = Mathf.Abs ((ab == null) ? 0 : ab.GetAbilityFirstValue (entityUpgradeModifier != null ? entityUpgradeModifier : null));
					float secondResult = Mathf.Abs ((ab == null) ? 0 : ab.GetAbilitySecondValue (entityUpgradeModifier != null ? entityUpgradeModifier : null));
					if (firstResult != 0) {
						result.Add (firstResult);
					}

					if (secondResult != 0) {
						result.Add (secondResult);
					}
				}
			}

			if (CardResource.ShooterSL != null && CardResource.ShooterSL.setting != null 
				&& CardResource.ShooterSL.setting.abilities != null && CardResource.ShooterSL.setting.abilities.Length > 0) {
				SettingSL settings;
				// Upgrade level n reads upgrades[n - 1], so level 1 uses the first upgrade entry
				// and level 0 the base shooter setting.
				if (upLevel > 0 && CardResource.ShooterSL.upgrades != null) {
					settings = CardResource.ShooterSL.upgrades [upLevel - 1];
				} else {
					settings = CardResource.ShooterSL.setting;
				}
				if (settings != null && settings.modifier != null) {
					entityUpgradeModifier = settings.modifier.GetModifier ();
				}
                // The shooter modifier, replaced by the level's own modifier when that level has
                // one, is forge-scaled before talents are added.
                entityUpgradeModifier = GetModifier(entityUpgradeModifier.DeepCopy());
				// Each talent modifier registered for this entity type is merged in twice, first
				// through EnlargeBy and then through the + operator, before any ability reads the
				// modifier.
				ModifierSL[] Talents = BaseTalent.Instance.GetAllModificationTalentByEntityByName(this.EntityType);
				if (Talents != null)
					if (Talents.Length > 0)
					{
						foreach (ModifierSL tModifier in Talents)
						{
							var tm = tModifier.GetModifier();
							entityUpgradeModifier.EnlargeBy(tm);
							entityUpgradeModifier = entityUpgradeModifier + tm;
						}
					}
				// Loops over the abilities of the chosen level's settings, while the guard above
				// checked the base setting's abilities.
				for (int i = 0; i < settings.abilities.Length; i++) {
					abilitySL = settings.abilities [i];
					if (abilitySL == null) {
						continue;
					}
					var ab = GetAffectedAbility (Ability.CreateAbility (abilitySL.settings.CloneSettings ()));
					float firstResult = Mathf.Abs ((ab == null) ? 0 : ab.GetAbilityFirstValue (entityUpgradeModifier != null ? entityUpgradeModifier : null));
					float secondResult = Mathf.Abs ((ab == null) ? 0 : ab.GetAbilitySecondValue (entityUpgradeModifier != null ? entityUpgradeModifier : null));
					if (firstResult != 0) {
						result.Add (firstResult);
					}

					if (secondResult != 0) {
						result.Add (secondResult);
					}
				}			
			}

			return result.ToArray ();
		}

        /// <summary>
        /// Follows GetAbilityValues step for step, but keys each ability's non-zero values by the
        /// localization key that the forge settings give its ability type. Abilities without such a
        /// key are left out. The result is empty when the card has no forge abilities. Two
        /// abilities mapping to the same key make Dictionary.Add throw an ArgumentException.
        /// </summary>
        public Dictionary<string, List<float>> GetForgeAbilities(int upLevel = 0)
        {
            if (Category != CardCategories.Tower)
            {
                upLevel = 0;
            }
            AbilitySL abilitySL = null;
            Modifier entityUpgradeModifier = null;
            List<float> result;
            Dictionary<string, List<float>> resultDictionary = new Dictionary<string, List<float>>();

            if(CardSL.forgeSettings == null || CardSL.forgeSettings.abilities == null || CardSL.forgeSettings.abilities.Length == 0)
            {
                return resultDictionary;
            }
            if (CardResource.EntitySL != null && CardResource.EntitySL.setting != null
                && CardResource.EntitySL.setting.abilities != null && CardResource.EntitySL.setting.abilities.Length > 0)
            {
                entityUpgradeModifier = GetModifier(CardResource.CurrentEntityModifier);
                for (int i = 0; i < CardResource.EntitySL.setting.abilities.Length; i++)
                {
                    abilitySL = CardResource.EntitySL.setting.abilities[i];
                    string key;
                    if (abilitySL == null)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(key = CardSL.forgeSettings.GetAbilityDiffLocKey(abilitySL.settings.abilityType)))
                    {
                        result = new List<float>();
                        var ab = GetAffectedAbility(Ability.CreateAbility(abilitySL.settings.CloneSettings()));
                        float firstResult = Mathf.Abs((ab == null) ? 0 : ab.GetAbilityFirstValue(entityUpgradeModifier != null ? entityUpgradeModifier : null));
                        float secondResult = Mathf.Abs((ab == null) ? 0 : ab.GetAbilitySecondValue(entityUpgradeModifier != null ? entityUpgradeModifier : null));
                        if (firstResult != 0)
                        {
                            result.Add(firstResult);
                        }

                        if (secondResult != 0)
                        {
                            result.Add(secondResult);
                        }
                        resultDictionary.Add(key, result);
                    }
                }
            }

            if (CardResource.ShooterSL != null && CardResource.ShooterSL.setting != null
                && CardResource.ShooterSL.setting.abilities != null && CardResource.ShooterSL.setting.abilities.Length > 0)
            {
                SettingSL settings;
                if (upLevel > 0 && CardResource.ShooterSL.upgrades != null)
                {
                    settings = CardResource.ShooterSL.upgrades[upLevel - 1];
                }
                else
                {
                    settings = CardResource.ShooterSL.setting;
                }
                if (settings != null && settings.modifier != null)
                {
                    entityUpgradeModifier = settings.modifier.GetModifier();
                }
                // Same modifier preparation as in GetAbilityValues: forge scaling first, then the
                // talent modifiers for this entity type.
                entityUpgradeModifier = GetModifier(entityUpgradeModifier.DeepCopy());
                ModifierSL[] Talents = BaseTalent.Instance.GetAllModificationTalentByEntityByName(this.EntityType);
                if (Talents != null)
                    if (Talents.Length > 0)
                    {
                        foreach (ModifierSL tModifier in Talents)
                        {
                            var tm = tModifier.GetModifier();
                            entityUpgradeModifier.EnlargeBy(tm);
                            entityUpgradeModifier = entityUpgradeModifier + tm;
                        }
                    }
                for (int i = 0; i < settings.abilities.Length; i++)
                {
                    abilitySL = settings.abilities[i];
                    string key;
                    if (abilitySL == null)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(key = CardSL.forgeSettings.GetAbilityDiffLocKey(abilitySL.settings.abilityType)))
                    {
                        result = new List<float>();
                        var ab = GetAffectedAbility(Ability.CreateAbility(abilitySL.settings.CloneSettings()));
                        float firstResult = Mathf.Abs((ab == null) ? 0 : ab.GetAbilityFirstValue(entityUpgradeModifier != null ? entityUpgradeModifier : null));
                        float secondResult = Mathf.Abs((ab == null) ? 0 : ab.GetAbilitySecondValue(entityUpgradeModifier != null ? entityUpgradeModifier : null));
                        if (firstResult != 0)
                        {
                            result.Add(firstResult);
                        }

                        if (secondResult != 0)
                        {
                            result.Add(secondResult);
                        }

                        resultDictionary.Add(key, result);
                    }
                }
            }

            return resultDictionary;
        }

		/// <summary>
		/// Scales a value by the share (distributionPercent, in percent) of the combined evolution
		/// and fuse growth. For example, percent 50, increasePercent 20, EvolBonus 0, FuseLevelInt
		/// 3 and fuseIncreasePercent 10 give evolution factor 1.2 and fuse factor 1 + 2 * 0.1 =
		/// 1.2, so the product is 1.44. The value then becomes v + v * 0.5 * 0.44 = 1.22v, and -10
		/// becomes -12.2. A percent of 0 returns the input untouched.
		/// </summary>
		private float CalculateAffectedValue(float inValue, float distributionPercent)
		{
			if (distributionPercent == 0)
				return inValue;
			// The magnitude is scaled and the sign restored afterwards, so negative values grow in
			// the negative direction.
			var sign = ((-1f * inValue) > 0) ? -1 : 1;
			inValue = Mathf.Abs(inValue);
			float evolPercent = 0;
			
			var percent = distributionPercent * 0.01f;
			evolPercent = EvolutionSetting.increasePercent * 0.01f;
			// The card's own evolution bonus is added to the increase percent before it becomes a
			// factor, so with no increase percent a bonus of 10 yields 1.1 here.
			var evolBonus = TargetCard.EvolBonus * 0.01f;
			evolPercent += evolBonus;
			// A zero total stays zero so it is treated as a neutral factor of 1 below,
			// not as a multiplier of 0.
			if (evolPercent != 0) {
				evolPercent = evolPercent + 1;
			}

			// The fuse factor grows once per completed level above 1. At fuse level 1 it is 0 and
			// is treated as neutral.
			float fusePercent = (FuseLevelInt -1) * CardResource.ForgeParams.fuseIncreasePercent * 0.01f;
			if (fusePercent != 0) {
				fusePercent = fusePercent + 1;
            }

            float result = (evolPercent == 0 ? 1 : evolPercent) * (fusePercent == 0 ? 1 : fusePercent);
			// Growth applies only if at least one factor is positive. Otherwise just the
			// sign-restored input is returned.
			if (evolPercent > 0 || fusePercent > 0) {

				var forgedValue = inValue + inValue * percent * (result - 1);
				return sign * forgedValue;
			}

			return sign * inValue;
		}

		/// <summary>
		/// Returns null when the card has no forge settings.
		/// </summary>
		public ForgeAbilityPatternSL[] GetForgeAbilitiesDistribution() {
			if (CardResource.CardSL.forgeSettings != null) {
				return CardResource.CardSL.forgeSettings.abilities;
			}
			return null;
		}
		/// <summary>
		/// For every forge pattern whose ability type matches, each field with a non-zero percent
		/// names a member of the ability's settings type. That member, field or property, is read
		/// as a float, scaled by CalculateAffectedValue and written back into the same settings
		/// object. The unboxing cast means the member must actually hold a float.
		/// </summary>
		public IAbility GetAffectedAbility(IAbility abilityToAffect)
		{
			var distributionPatterns = GetForgeAbilitiesDistribution();
			if (distributionPatterns != null && distributionPatterns.Length > 0)
			{
				foreach (var pattern in distributionPatterns)
				{
					if (abilityToAffect.AbilityType == pattern.abilityType)
					{
						foreach (var fieldDistributionPattern in pattern.fieldsDistribution)
						{
							if (fieldDistributionPattern.percent == 0)
								continue;
							var i = utils.ReflectionCache.GetMemberInfo (abilityToAffect.settings.GetType (), fieldDistributionPattern.mod);

							if(i != null)
							{
								if (i.MemberType == MemberTypes.Field)
								{
									float baseFieldValue = (float)(i as FieldInfo).GetValue(abilityToAffect.settings);

									(i as FieldInfo).SetValue(
										abilityToAffect.settings,
										CalculateAffectedValue(baseFieldValue, fieldDistributionPattern.percent)
									);
								}
								else
								{
									float basePropertyValue = (float)(i as PropertyInfo).GetValue(abilityToAffect.settings, null);

									(i as PropertyInfo).SetValue(
										abilityToAffect.settings,
										CalculateAffectedValue(basePropertyValue, fieldDistributionPattern.percent),
										null
									);
								}
							}

							// Booster modifier fields of the matching type are recomputed from
							// their defaultValue, not their current modValue, so applying the
							// pattern again does not compound. Enum.Parse throws if the pattern's
							// mod name is not a ModifierFieldTypes name.
							if (abilityToAffect.settings.boosterModifier != null)
							{
								Modifier boostModifier = abilityToAffect.settings.boosterModifier.GetModifier();
								var fType = (ModifierFieldTypes)Enum.Parse(typeof(ModifierFieldTypes), fieldDistributionPattern.mod);
								
								if (boostModifier.HasModifierField(fType))
								{
									for (var j = 0; j < abilityToAffect.settings.boosterModifier.fields.Length; j++) {
										if (abilityToAffect.settings.boosterModifier.fields [j].modType == fType) {
											abilityToAffect.settings.boosterModifier.fields [j].modValue = CalculateAffectedValue (abilityToAffect.settings.boosterModifier.fields [j].defaultValue, fieldDistributionPattern.percent);
										}											
									}
								}
							}
						}
					}
				}
			}
			return abilityToAffect;
		}

		/// <summary>
		/// Returns 0 when the card has no forge settings, which leaves values unscaled downstream.
		/// </summary>
		public int GetForgeDistribPercentByType(string mod, ModifierFieldTypes type)
		{
			if (CardResource.CardSL.forgeSettings != null) {
				return CardResource.CardSL.forgeSettings.GetPercentByType (mod, type);
			}
			return 0;
		}
		/// <summary>
		/// Modifier fields are scaled by the "base" distribution entry for their type.
		/// </summary>
		private float GetModifierFieldValue(ModifierField modField)
		{
			return CalculateAffectedValue(modField.modValue, GetForgeDistribPercentByType("base", modField.modType));
		}
		
		/// <summary>
		/// Scales each field of the deep copy. A field whose scaled value is 0 keeps its original
		/// value.
		/// </summary>
		public Modifier GetModifier(Modifier modifier)
		{
			var result = modifier.DeepCopy();
			foreach (var field in result.fields.Values)
			{
				var newValue = GetModifierFieldValue(field);
				if (newValue != 0) {
					field.modValue = newValue;
				}
			}
			return result;
		}

		/// <summary>
		/// Reads a field from the shooter modifier, either the current one or the one for upgrade
		/// level n at upgrades[n - 1]. The value is forge-scaled and returned only when the card
		/// has forge settings and the modifier has that field. Cards without a shooter get 0.
		/// </summary>
		public float GetModifierValue(ModifierFieldTypes type, int upLevel)
		{
			float result = 0;
			if (Category != CardCategories.Tower) {
				upLevel = 0;
			}
			if (CardResource.ShooterSL != null) {
				Modifier shooterModifier = null;
				if (CardResource.ShooterSL.upgrades != null && upLevel > 0) {
					shooterModifier = CardResource.ShooterSL.upgrades [upLevel - 1].modifier.GetModifier ();
				} else {
					shooterModifier = CardResource.CurrentShooterModifier;
				}
				if (CardResource.CardSL.forgeSettings != null && shooterModifier.HasModifierField (type)) {
					result = CalculateAffectedValue (shooterModifier.GetFieldByType (type).modValue, GetForgeDistribPercentByType ("base", type));
				}
			}
			return result;
		}

		/// <summary>
		/// Price = baseFusePrice * priceFuseMod * ((FuseLevelInt - 1) * priceFuseLevelMod + 1),
		/// plus addFusePrice for each card beyond the first. For example, 100 * 1 * (2 * 0.5 + 1) =
		/// 200, and fusing 3 cards with addFusePrice 20 adds 40 for 240. Two cost talents then
		/// apply, and the result is rounded up.
		/// </summary>
		public int GetFusePrice(int cardCount) {
			float price = ForgeParams.baseFusePrice * RaritySetting.priceFuseMod * ((FuseLevelInt - 1f) * RaritySetting.priceFuseLevelMod + 1);
			if (cardCount > 1) {
				price += (cardCount - 1) * RaritySetting.addFusePrice;
			}

			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseFuseCost);
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseFuseAndEvolveCost);

			return Mathf.CeilToInt(price);
		}

		/// <summary>
		/// The evolution price for the current evolution setting, scaled by rarity, reduced by
		/// talents and rounded up.
		/// </summary>
		public int GetEvolPrice() {	
			float price = EvolutionSetting.baseEvolPrice * RaritySetting.priceEvolMod;
			
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseEvolveCost);
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseFuseAndEvolveCost,1);
			
			return Mathf.CeilToInt(price);
		}

		/// <summary>
		/// The rarity's upgrade price goes through the same two talent reductions as the evolution
		/// price.
		/// </summary>
		public int GetRarityUpgradePrice() {	
			float price = RaritySetting.upPrice;
			
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseEvolveCost);
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseFuseAndEvolveCost,1);
			
			return Mathf.CeilToInt(price);
		}

		/// <summary>
		/// Defaults to a neutral 1 when the card has no forge settings.
		/// </summary>
		public float GetFuseModPercent() {
			if (CardSL != null && CardSL.forgeSettings != null) {
				return CardSL.forgeSettings.fuseMod;
			}
			return 1f;
		}

		/// <summary>
		/// For fusable cards the full form reads like the localized "#LEVEL" followed by " 3/10",
		/// and drops "/limit" once the limit is reached. The short form is just the number.
		/// Enchants show their power relative to Normal rarity: pwr 30, fuseMod 1 and Normal pwr 10
		/// give "x3".
		/// </summary>
		public string GetFuseLevelString(bool full) { 
			if (Rarity != CardRarity.None && (Category == CardCategories.Tower || Category == CardCategories.Magic)) { 
				if (FuseLevelInt >= CardResource.RaritySetting.levelLimit ) { 
					return full == false ? FuseLevelInt.ToString() : LocalizationExt.ForceInstance.Get("#LEVEL") + " " + FuseLevelInt;
				} else { 
					return full == false ? FuseLevelInt.ToString() : LocalizationExt.ForceInstance.Get("#LEVEL") + " " + FuseLevelInt + "/" + CardResource.RaritySetting.levelLimit;
				}
			} else if (Category == CardCategories.Enchant) {
				return string.Format ("x{0}", CardResource.RaritySetting.pwr * GetFuseModPercent () / CardResource.ForgeParams.GetSettingsByRarity (CardRarity.Normal).pwr);
			} else if (Category == CardCategories.Mirror || Category == CardCategories.RarityUpgrade) {
				return string.Empty;
			}
			return string.Empty;
		}

		/// <summary>
		/// Clamps the projected fuse level to the rarity's level limit.
		/// </summary>
		public float GetForecastFuseLevel(float power) {
			var fLevel = GetLevelByAddFusePower (power);
			return fLevel <= CardResource.RaritySetting.levelLimit ? fLevel : CardResource.RaritySetting.levelLimit;
		}

		/// <summary>
		/// Spends power one level at a time, starting from the current fuse level. For example,
		/// FuseLevel 2.5 with capacity 10 at level 2 and power 12 first moves to 3.5 with 2 power
		/// left. With capacity 15 at level 3 it then adds 2 / 15, giving 3.633, rounded to 3.63.
		/// </summary>
		public float GetLevelByAddFusePower (float power) {
			float targFuse = TargetCard.FuseLevel;
			bool powerNotLeft = false;
			while (powerNotLeft == false) {
				float tvCapacity = GetCapacityByFuseLevel (Mathf.FloorToInt (targFuse));
				if (power >= tvCapacity) {
					targFuse ++;
					power -= tvCapacity;
				} else {
					targFuse += power / tvCapacity;
					powerNotLeft = true;
				}
			}
			return (float)Math.Round(targFuse, 2);
		}

		/// <summary>
		/// Capacity = rarity capacity * evolution capacityMod * ((fLevel - 1) *
		/// capacityFuseLevelMod + 1). For example, 10 * 1 * (2 * 0.5 + 1) = 20 at level 3. Cards
		/// without a rarity have capacity 1.
		/// </summary>
		public float GetCapacityByFuseLevel(int fLevel) {
			return Rarity == CardRarity.None ? 1 
				: CardResource.RaritySetting.capacity * EvolutionSetting.capacityMod * ((fLevel-1) * CardResource.RaritySetting.capacityFuseLevelMod + 1);
		}

		/// <summary>
		/// Damage comes from the shooter modifier's Health field, taken as an absolute value and
		/// raised by the category's all-stats talent.
		/// </summary>
		float GetDamage(int upLevel)
		{
			float result = Mathf.Abs (GetModifierValue (ModifierFieldTypes.Health, upLevel));

            if (Category == CardCategories.Tower)
            {
	            result = BaseTalent.Instance.ModFloatType(result, TalentsNameTypes.IncreaseAllTowerStat, ModifierFieldTypes.Health );
            }
            else if (Category == CardCategories.Magic)
            {
	            result = BaseTalent.Instance.ModFloatType(result, TalentsNameTypes.IncreaseAllMagicStat, ModifierFieldTypes.Health );
            }
            return result;
		}

		/// <summary>
		/// Only towers get the all-stats talent on fire rate.
		/// </summary>
		float GetFireRate(int upLevel) {
			float result = Mathf.Abs (GetModifierValue (ModifierFieldTypes.FireRate, upLevel));

			if (Category == CardCategories.Tower)
			{
				result = BaseTalent.Instance.ModFloatType(result, TalentsNameTypes.IncreaseAllTowerStat,  ModifierFieldTypes.FireRate );
			}

			return result;
		}

		/// <summary>
		/// When the modifier has no fire range, a shooter's MagicSplash radius is used instead.
		/// </summary>
		float GetFireRange(int upLevel) {
			float result = Mathf.Abs (GetModifierValue (ModifierFieldTypes.FireRange, upLevel));
			if (result == 0 && CardResource.ShooterSL != null) {
				var splashAbility = CardResource.ShooterSL.setting.GetAbilityByType (AbilityTypes.MagicSplash);
				if (splashAbility != null)
					result = splashAbility.settings.radius;
			}
			return result;
		}

		/// <summary>
		/// Only magic cards have a cooldown, taken from the entity modifier and reduced by the
		/// cooldown talent. All other cards get 0.
		/// </summary>
		float GetCooldown() {
			if (Category == CardCategories.Magic && CardResource.CurrentEntityModifier != null) { 
				if (CardResource.CurrentEntityModifier.HasModifierField (ModifierFieldTypes.Cooldown)) {
					var result = Mathf.Abs (CardResource.CurrentEntityModifier.GetFieldByType (ModifierFieldTypes.Cooldown).modValue);
					var result2 = BaseTalent.Instance.ModFloatType(result,TalentsNameTypes.DecreaseMagicCooldown);
                    return result2;
                }
			}
			return 0;
		}

		/// <summary>
		/// A tower's build price is the absolute Gold field of the entity modifier, reduced by the
		/// tower price talent.
		/// </summary>
		float GetPrimePrice() {
			if (Category == CardCategories.Tower && CardResource.CurrentEntityModifier != null) {
				if (CardResource.CurrentEntityModifier.HasModifierField (ModifierFieldTypes.Gold)) {
					var result = Mathf.Abs (CardResource.CurrentEntityModifier.GetFieldByType (ModifierFieldTypes.Gold).modValue);
					result = BaseTalent.Instance.ModFloatType(result,TalentsNameTypes.DecreaseTowerPrice);
					return result;
                }
			}
			return 0;
		}

		/// <summary>
		/// Level 0 is the build price. Higher levels return the gold of the matching shooter
		/// upgrade for towers, and 0 otherwise.
		/// </summary>
		float GetUpgradePrice (int upLevel) {
			if (upLevel == 0) {
				return GetPrimePrice ();
            }
            else if (Category == CardCategories.Tower)
            {
				if (CardResource.ShooterSL != null && CardResource.ShooterSL.upgrades != null) {
					return Mathf.Abs (CardResource.ShooterSL.upgrades [upLevel-1].modifier.GetValueByType (ModifierFieldTypes.Gold));
                }
			} 
			return 0;
		}

		/// <summary>
		/// Starts from the base loot priority for the card's category and rarity, and a zero base
		/// is returned at once. For a tower with a rarity, no owned copies keep the base. Two or
		/// more copies, or a summed evolution level of 3 or more, switch to the Magic priority of
		/// that rarity. Otherwise evolution steps and summed fuse levels relative to the level
		/// limit raise the base by a factor of 1 + increase.
		/// </summary>
		public float CalcPriority ()
		{
			var tSetting = ResourceManager.Instance.RandomGroups.lootGameSetting;
			float officialResult = tSetting.GetBasePriority(CardSL.category, CardSL.rarity);
			if (officialResult == 0)
				return officialResult;
			if (CardSL.category == CardCategories.Tower && CardSL.rarity != CardRarity.None)
			{
				Card[] fuses = ProfileManager.Instance.Profile.CurrentCollection.Values.Where(c => c.Key == CardSL.key).ToArray();
				if (fuses.Length == 0)
					return officialResult;
				if (fuses.Length >= 2)
					return tSetting.GetBasePriority(CardCategories.Magic, CardSL.rarity);
				int evolSum = 0;
			float fuseSum = 0;
				for (int i = 0; i < fuses.Length; i ++) {
					evolSum += fuses[i].EvolLevel;
					fuseSum += fuses[i].FuseLevel;
				}
				if (evolSum >= 3)
				return tSetting.GetBasePriority(CardCategories.Magic, CardSL.rarity);
				float increasePriority = 0;
				if (evolSum >= 1)
					increasePriority += tSetting.evolv1IncreasePriority;
				if (evolSum >= 2)
					increasePriority += tSetting.evolv2IncreasePriority;
				// For example, fuseIncreasePriority 0.5, a summed fuse level of 2 and a limit of
				// 10 add 0.1.
				increasePriority += tSetting.fuseIncreasePriority * fuseSum / RaritySetting.levelLimit; 
				officialResult *= 1 + increasePriority;
			}
			return officialResult;
		}

		/// <summary>
		/// Maps each loot kind to its small chest sprite. Unknown kinds give an empty string.
		/// </summary>
		public static string GetLootKindSmallSprite (LootKinds kind) {
			switch (kind) {
			case LootKinds.Light:
				return "chest_small_01";
			case LootKinds.Medium:
				return "chest_small_02";
			case LootKinds.MediumIron:
				return "chest_small_03";
			case LootKinds.Large:
				return "chest_small_04";
			case LootKinds.XLarge:
				return "chest_small_05";
			case LootKinds.XVLarge:
				return "chest_small_06";
			case LootKinds.XXLarge:
				return "chest_small_07";
			}
			return string.Empty;
		}

		/// <summary>
		/// Same mapping for the larger chest sprite.
		/// </summary>
		public static string GetLootKindSprite (LootKinds kind) {
			switch (kind) {
			case LootKinds.Light:
				return "chest_01_s";
			case LootKinds.Medium:
				return "chest_02_s";
			case LootKinds.MediumIron:
				return "chest_03_s";
			case LootKinds.Large:
				return "chest_04_s";
			case LootKinds.XLarge:
				return "chest_05_s";
			case LootKinds.XVLarge:
				return "chest_06_s";
			case LootKinds.XXLarge:
				return "chest_07_s";
			}
			return string.Empty;
		}

		/// <summary>
		/// Maps each base tower key to its higher-rarity key. Keys without a mapping return None,
		/// which IsMaxRarity reads as the maximum.
		/// </summary>
		public static Cards GetRarityUpgradeKey(Cards key) {
			switch (key) {
			case Cards.Air_poison_tower:
				return Cards.Air_poison_tower2;
			case Cards.Air_tower:
				return Cards.Air_tower2;
			case Cards.AOE_tower:
				return Cards.AOE_tower2;
			case Cards.Buff_tower:
			return Cards.Buff_tower2;
			case Cards.Chain_tower:
				return Cards.Chain_tower2;
			case Cards.Crit_tower:
				return Cards.Crit_tower2;
			case Cards.Curse_tower:
				return Cards.Curse_tower2;
			case Cards.Fire_tower:
				return Cards.Fire_tower2;
			case Cards.Frost_tower:
				return Cards.Frost_tower2;
			case Cards.KNB_tower:
				return Cards.KNB_tower2;
			case Cards.Machinegun_tower:
				return Cards.Machinegun_tower2;
			case Cards.Poison_tower:
				return Cards.Poison_tower2;
			case Cards.Ray_tower:
				return Cards.Ray_tower2;
			case Cards.Shoot_tower:
				return Cards.Shoot_tower2;
			case Cards.Sniper_tower:
				return Cards.Sniper_tower2;
			case Cards.Stun_tower:
				return Cards.Stun_tower2;
			case Cards.Zone_shoot_tower:
				return Cards.Zone_shoot_tower2;
			}
			return Cards.None;
		}
		/// <summary>
		/// The inverse of GetRarityUpgradeKey.
		/// </summary>
		public static Cards GetRarityDowngradeKey(Cards key) {
			switch (key) {
			case Cards.Air_poison_tower2:
				return Cards.Air_poison_tower;
			case Cards.Air_tower2:
				return Cards.Air_tower;
			case Cards.AOE_tower2:
				return Cards.AOE_tower;
			case Cards.Buff_tower2:
				return Cards.Buff_tower;
			case Cards.Chain_tower2:
				return Cards.Chain_tower;
			case Cards.Crit_tower2:
				return Cards.Crit_tower;
			case Cards.Curse_tower2:
				return Cards.Curse_tower;
			case Cards.Fire_tower2:
				return Cards.Fire_tower;
			case Cards.Frost_tower2:
				return Cards.Frost_tower;
			case Cards.KNB_tower2:
				return Cards.KNB_tower;
			case Cards.Machinegun_tower2:
				return Cards.Machinegun_tower;
			case Cards.Poison_tower2:
				return Cards.Poison_tower;
			case Cards.Ray_tower2:
				return Cards.Ray_tower;
			case Cards.Shoot_tower2:
				return Cards.Shoot_tower;
			case Cards.Sniper_tower2:
				return Cards.Sniper_tower;
			case Cards.Stun_tower2:
				return Cards.Stun_tower;
			case Cards.Zone_shoot_tower2:
				return Cards.Zone_shoot_tower;
			}
			return Cards.None;
		}

		/// <summary>
		/// Tries the upgrade direction first and then the downgrade direction. None means the card
		/// has no other rarity.
		/// </summary>
		public static Cards GetAnotherRarityCardKey(Cards key) {
			Cards result = GetRarityUpgradeKey (key);
			if (result == Cards.None) {
				result = GetRarityDowngradeKey(key);
			}
			return result;
		}

		/// <summary>
		/// True for the same seventeen higher-rarity keys that GetRarityDowngradeKey maps.
		/// </summary>
		public static bool IsCardWithUpRarity(Cards key) {
			switch (key) {
			case Cards.AOE_tower2:
			case Cards.Poison_tower2:
			case Cards.Stun_tower2:
			case Cards.Shoot_tower2:
			case Cards.Buff_tower2:
			case Cards.Ray_tower2:
			case Cards.Crit_tower2:
			case Cards.Air_tower2:
			case Cards.Chain_tower2:
			case Cards.Curse_tower2:
			case Cards.KNB_tower2:
			case Cards.Fire_tower2:
			case Cards.Frost_tower2:
			case Cards.Machinegun_tower2:
			case Cards.Sniper_tower2:
			case Cards.Air_poison_tower2:
			case Cards.Zone_shoot_tower2:
				return true;
			}
			return false;
		}
	}
}
