/*
 * Shows a Card through a ViewDeckItem that Awake spawns from a prefab as a child; assigning Card,
 * or reaching Start, refreshes that item.
 */
using com.fenbenix.td.model;
using UnityEngine;

public class DragCardController : MonoBehaviour
{
    public GameObject viewDeckItemPrefab;

    private Card _card;
    private ViewDeckItem _viewDeckItem;

    public Card Card
    {
        set
        {
            _card = value;
            UpdateView();
        }
        get
        {
            return _card;
        }
    }

    #region unity methods

    private void Awake()
    {
        if (viewDeckItemPrefab != null)
        {
            // Local position and scale are reset after parenting so the item sits on this object's
            // origin at its own size.
            _viewDeckItem = (Instantiate(viewDeckItemPrefab) as GameObject).GetComponent<ViewDeckItem>();
            _viewDeckItem.transform.parent = transform;
            _viewDeckItem.transform.localPosition = Vector3.zero;
            _viewDeckItem.transform.localScale = Vector3.one;
        }
    }

    private void Start()
    {
        UpdateView();
    }

    #endregion

    #region private methods

    /// <summary>
    /// Does nothing until both the item and a card exist, so it can be called from the setter and
    /// from Start in either order; it also turns off the item's bCollider.
    /// </summary>
    private void UpdateView()
    {
        if (_viewDeckItem != null && _card != null)
        {
            _viewDeckItem.SetCard(_card);
            _viewDeckItem.SetState(ViewDeckItem.ViewState.VS_Normal);
            _viewDeckItem.bCollider.enabled = false;
        }
    }

    #endregion
}
