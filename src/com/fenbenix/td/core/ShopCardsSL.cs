/*
 * Shop catalogue deserialised from XML: card offers grouped by shop section, per-card settings in
 * items, and buy-offer card lists per context key. The derived views are built lazily and cached.
 * specialShop joins the base list and the extension list. generalShop keeps only cards whose
 * settings exist and are not video rewards. PurchasedShopCards keeps real-currency settings that
 * have a product ID. generalShop reads settings through GetByKey, so items should be populated
 * before its first read. Price and minimum level are stored as SecureInt32 behind int properties,
 * so XML still sees plain attributes.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using com.fenbenix.td.core;

namespace com.fenbenix.td.core {
public class ShopCardsSL {
	[XmlArrayItem(typeof(BuyOfferSettingSL), ElementName="item")]
	[XmlArray("buyOfferSettings")]
	public BuyOfferSettingSL[] buyOfferSettings = new BuyOfferSettingSL[0];

	[XmlAttribute("name")]
	public string name;

	[XmlArrayItem("item")]
	[XmlArray("premiumShop")]
	public ShopCardSL[] premiumShop = new ShopCardSL[0];

	[XmlArray("redDiamondShop")]
	[XmlArrayItem("item")]
	public ShopCardSL[] redDiamondShop = new ShopCardSL[0];

	[XmlArray("specialShop")]
	[XmlArrayItem("item")]
	public ShopCardSL[] _specialShop = new ShopCardSL[0];

	[XmlAttribute("showSpecial")]
	public bool showSpecial = false;
	
	[XmlArray("specialShopExtension")]
	[XmlArrayItem("item")]
	public ShopCardSL[] _specialShopExtension = new ShopCardSL[0];

	[XmlArrayItem("item")]
	[XmlArray("generalShop")]
	public ShopCardSL[] _generalShop = new ShopCardSL[0];

	ShopCardSL[] _specialShopAggregation;

	public ShopCardSL[] specialShop{
		get{
			// An empty cached array counts as unset, so an empty join is rebuilt on every read. A
			// non-empty one is never refreshed if the source arrays change later.
			if (_specialShopAggregation == null || _specialShopAggregation.Length == 0) {
				_specialShopAggregation = _specialShop
				.Concat(_specialShopExtension)
				.ToArray();
			}
			return _specialShopAggregation;
		}
	}

	ShopCardSL[] _generalShopFiltered;
	public ShopCardSL[] generalShop{
		get{
			if (_generalShopFiltered == null || _generalShopFiltered.Length == 0) {
				_generalShopFiltered = _generalShop.Where(sl=>
					{
						// Cards with no settings entry are dropped. For example, a general item
						// whose key is absent from items never appears.
						var settings = GetByKey(sl.key);
						if (settings == null)
							return false;
						return !settings.isVideoReward;
					}).ToArray();
			}
			return _generalShopFiltered;
		}
	}

	[XmlArray("data")]
	[XmlArrayItem(typeof(ShopCardSettingSL), ElementName="item")]
	public ShopCardSettingSL[] items;
	public ShopCardSettingSL[] _purchasedShopCards;
	public ShopCardSettingSL[] PurchasedShopCards{
		get{
			// Unlike the other caches, only null triggers a build, so an empty filtered result
			// stays cached. items must be non-null at the first read.
			if (_purchasedShopCards == null) {
				_purchasedShopCards = items.Where(item =>
					{
						return item.currency == Currency.Real 
							&& !string.IsNullOrEmpty(item.productID);
					}).ToArray();
			}
			return _purchasedShopCards;
		}
	}

	/// <summary>
	/// Linear search for the first setting with this key. It returns null when items is null or
	/// nothing matches.
	/// </summary>
	public ShopCardSettingSL GetByKey(Cards key)
	{
		ShopCardSettingSL res = null;
		if (items != null)
		{
			res = items.FirstOrDefault(c => c.key == key);
		}
		return res;
	}

	/// <summary>
	/// Same first-match search on productID, using string equality. A null argument therefore
	/// matches settings that have no productID.
	/// </summary>
	public ShopCardSettingSL GetByProductID(string productID)
	{
		if (items == null)
			return null;
		return items.FirstOrDefault(c => c.productID == productID);
	}
}

public class ShopCardSettingSL {
	[XmlAttribute("key")]
	public Cards key;

	[XmlAttribute("currency")]
	public Currency currency;
	
	[XmlAttribute("parentCard")]
	public Cards parentCard = Cards.None;

	/// <summary>
	/// The value lives only in the SecureInt32. The property converts on get and set, so the
	/// serialiser handles a plain int.
	/// </summary>
	SecureInt32 _price = SecureInt32.Zero;
	[XmlAttribute("price")]
	public int price{ 
		get {
			return _price.Value;
		} 
		set {
			_price = new SecureInt32(value);
		}
	}

	[XmlAttribute("defaultPremiumLocalePrice")]
	public string defaultPremiumLocalePrice;
	
	[XmlAttribute("rebuy")]
	public bool canRebuy;

	[XmlAttribute("productID")]
	public string productID;

	[XmlAttribute("hotText")]
	public string hotText;

	[XmlAttribute("hotParam")]
	public string hotParam;

	[XmlAttribute("canExpire")]
	public bool canExpire;

	[XmlAttribute("expireDate")]
	public DateTime expireDate;

	[XmlAttribute("isVideoReward")]
	public bool isVideoReward;

	/// <summary>
	/// Used when the XML omits the attribute.
	/// </summary>
	[XmlAttribute("videoPlacement")]
	public string videoPlacement = "DefaultRewardedVideo";

	[XmlAttribute("videoRewardCD")]
	public int videoRewardCD;

	SecureInt32 _requiredMinLevel = SecureInt32.Zero;
	[XmlAttribute("requiredMinLevel")]
	public int requiredMinLevel
	{
		get { return _requiredMinLevel.Value; }
		set { _requiredMinLevel = new SecureInt32(value); }
	}
}

public class ShopCardSL {
	[XmlAttribute("key")]
	public Cards key;
	
	[XmlAttribute("level")]
	public int evolLevel;
	
	[XmlAttribute("power")]
	public float power;
	
	[XmlAttribute("forPaying")]
	public bool forPaying;
	
	[XmlAttribute("forNotPaying")]
	public bool forNotPaying;
}

/// <summary>
/// Ties one context key to a list of cards. The contextKey attribute takes the field's own name.
/// </summary>
public class BuyOfferSettingSL {

	[XmlAttribute]
	public string contextKey;

	[XmlArrayItem("key")]
	[XmlArray("cards")]
	public Cards[] cards;
}

}
