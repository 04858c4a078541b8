/*
 * Sorts a card list by rarity, power or date, chosen with numbered filter buttons, and saves the
 * last button and sort direction in PlayerPrefs under keys suffixed with prefsName. A button's key
 * is its one-based number: it indexes filterPanel and also names the grid child whose arrow shows
 * the direction. Tapping the same button again flips the direction, while a different button keeps
 * the current one. Awake restores the saved state, and the parameterless UpdateList replays it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

public class CardFilter : MonoBehaviour 
{
    public UIListHelper list;
	/// <summary>
	/// When set, this supplies the cards to sort; otherwise the current collection is used, limited
	/// to the categories listed in sort.
	/// </summary>
	public Func<Card[]> getCards;
    
    public List<TypeFilter> filterPanel = new List<TypeFilter>();

    public List<CardCategories> sort = new List<CardCategories>();
    
    public string prefsName;
    
    private bool _invert = false;
    private string _lastTap;
    private Transform _grid;
     
    public void ClickFilter(GameObject go)
    {
        // Button objects must be named with their number, because the name is passed on as the
        // key.
        ClickFilter(go.name);
    }
    
    public void ClickFilter(string key)
    {
        // Only a repeat tap of the last key toggles direction. For example, starting from
        // ascending, the taps "2", "2", "3" end with "3" sorted inverted.
        if(_lastTap == key)
        {
            _invert = !_invert;
        }
        UpdateList(key);
    }
    
    public void UpdateList(string key)
    {
        if (list != null)
        {
            // A non-numeric key throws here, and a key of "0" or one past filterPanel's count
            // fails the index.
            int buttonNumber = int.Parse(key);
            TypeFilter type = filterPanel[buttonNumber - 1];

            Card[] cards =
				getCards != null ?
					getCards() :
					ProfileManager.Instance.Profile.CurrentCollection.Values
						.Where (ci => sort.Contains (ci.Params.Category))
						.ToArray ();

			switch (type)
            {
                case TypeFilter.Rarity:
                    if (_invert)
                    {
                        // LINQ's OrderBy is stable, so a later OrderBy becomes the primary key and
                        // the earlier title order only breaks ties. Here cards sort by rarity,
                        // then by title.
                        var sortCards = cards.OrderBy(ci => ci.Params.Title).OrderByDescending(ci => ci.Params.CardSL.rarity);
                        list.UpdateItems<Card>(sortCards.ToArray());
                    }
                    else
                    {
                        var sortCards = cards.OrderBy(ci => ci.Params.Title).OrderBy(ci => ci.Params.CardSL.rarity);
                        list.UpdateItems<Card>(sortCards.ToArray());
                    }
                    break;
                case TypeFilter.Power:
                    if (_invert)
                    {
                        // The primary key is EffectiveCoef, with ties broken by rarity and then by
                        // title.
                        var sortCards = cards.OrderBy(ci => ci.Params.Title).OrderByDescending(ci => ci.Params.Rarity).OrderByDescending(ci => (ci.EffectiveCoef));
                        list.UpdateItems<Card>(sortCards.ToArray());
                    }
                    else
                    {
                        var sortCards = cards.OrderBy(ci => ci.Params.Title).OrderBy(ci => ci.Params.Rarity).OrderBy(ci => (ci.EffectiveCoef));
                        list.UpdateItems<Card>(sortCards.ToArray());
                    }
                    break;
                case TypeFilter.Chronology:
                    if (_invert)
                    {
                        var sortCards = cards.OrderBy(ci => ci.Params.Title).OrderByDescending(ci => ci.Date);
                        list.UpdateItems<Card>(sortCards.ToArray());
                    }
                    else
                    {
                        var sortCards = cards.OrderBy(ci => ci.Params.Title).OrderBy(ci => ci.Date);
                        list.UpdateItems<Card>(sortCards.ToArray());
                    }
                    break;
                // An unknown filter leaves the list untouched but still records the key, moves the
                // arrow and saves.
                default:
                    break;
            }
            _lastTap = key;
            ChangeArrow(key, _invert);
            PlayerPrefs.SetString("CardFilter_LastTap_" + prefsName, this._lastTap);
            PlayerPrefs.SetInt("CardFilter_Invert_" + prefsName, _invert == false ? 0 : 1);
        }
    }
    
    void Awake()
    {
        _grid = transform.FindChild("Grid");
        this._lastTap = PlayerPrefs.GetString("CardFilter_LastTap_" + prefsName, "1");
        this._invert = PlayerPrefs.GetInt("CardFilter_Invert_" + prefsName, 0) == 0 ? false : true;
    }

    public void UpdateList()
    {
        // A restored selection other than "1" gets its checkbox ticked; button "1" is left as it
        // is.
        if(! (_lastTap).Equals("1"))
        {
            _grid.FindChild(_lastTap).GetComponent<UIImageCheckbox>().SetState(true);
        }
		this.UpdateList(!string.IsNullOrEmpty(this._lastTap) ? _lastTap : "1");
    }
    
    public void ChangeArrow(string name, bool invertParam)
    {
        Transform arrow = _grid.FindChild(name).FindChild("ButtonArrow");
        Vector3 old = arrow.localScale;
        if(invertParam)
        {
            // A positive x scale marks inverted order and a negative one the normal order. The
            // magnitude stays at 11, and y and z are kept.
            arrow.localScale = new Vector3(11,old.y,old.z);
        }
        else
        {
            arrow.localScale = new Vector3(-11,old.y,old.z);
        }
    }
    
    [System.Serializable]
    public enum TypeFilter
    {
        Rarity,
        Power,
        Chronology
    }
}
