/*
 * Shows this panel with the shop price of the loot's last booster, and picks the icon and label
 * style by whether that price is in gold.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class BuyMoreBoostersController : MonoBehaviour
{
    [SerializeField] UILabel _priceLabel;
    [SerializeField] UILabel _premiumPriceLabel;
    [SerializeField] string _silverSprite;
    [SerializeField] string _starSprite;
    [SerializeField] UISprite _currencyIcon;
    
    
    public void Enable(Loot loot)
    {
        gameObject.SetActive(true);
        Currency currency = loot.LastBoster.Params.CurrencyInShop;
        int price = loot.LastBoster.Params.PriceInShop;
        
        // Gold gets the star sprite and the premium label, and any other currency gets the silver
        // sprite and the plain label. Both labels receive the price text; only their visibility
        // differs.
        _currencyIcon.spriteName = currency == Currency.Gold ? _starSprite : _silverSprite;
        _priceLabel.gameObject.SetActive(currency != Currency.Gold);
        _premiumPriceLabel.gameObject.SetActive(currency == Currency.Gold);
        _priceLabel.text = price.ToString();
        _premiumPriceLabel.text = price.ToString();
    }
}
