/*
 * Fills a UI list with tower sprite names when a button is clicked. Awake subscribes to the
 * button's click and the list's item-update events. On the first click that finds a grid, the
 * grid's existing child objects are destroyed. Every click then passes ten names to the list, and
 * the item-update handler puts each name into the card's sprite.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UpdateListScript : MonoBehaviour {

    #region variables

    public UIButtonController button;
    public UIListHelper list;

    /// <summary>
    /// Cleared only once a grid exists, so the clearing step is retried on later clicks while the
    /// grid is null.
    /// </summary>
    private bool _first = true;

    #endregion

    #region private

    // Use this for initialization
	private void Awake () {
	    if (button != null) {
	        button.Click += HandleButtonClick;
	    }
	    if (list != null) {
	        list.UpdatingItem += HandleListUpdatingItem;
	    }
	}

    private void HandleListUpdatingItem(object sender, UIListHelper.UpdateItemArgs e) {
        var smallCardItem = e.Item.GetComponent<SmallInfoCardController>();
        // A non-string Content gives null here, and that null becomes the sprite name.
        var data = e.Content as string;
        if (smallCardItem != null) {
            smallCardItem.cardSprite.spriteName = data;
        }
    }

    void HandleButtonClick(object sender, EventArgs e) {
        if (list != null) {
            if (_first) {
                if (list.grid != null) {
                    var l = list.grid.transform;
                    // Children are collected first so nothing is destroyed while the transform's
                    // child list is being enumerated.
                    var lst = new List<Transform>();
                    foreach (Transform a in l) {
                        lst.Add(a);
                    }
                    foreach (var t in lst) {
                        Destroy(t.gameObject);
                    }
                    _first = false;
                }
                    
            }
            var affilertList = new string[10];
            for (int i = 0; i < affilertList.Length; i++) {
                // Indices cycle through five names: 0 gives Crit, 1 Poison, 2 Air, 3 Cone and 4
                // AOE, and 5 to 9 repeat the same order.
                switch (i%5) {
                    default:
                        affilertList[i] = "AOE_tower";
                        break;
                    case 0:
                            affilertList[i] = "Crit_tower";
                        break;
                    case 1:
                        affilertList[i] = "Poison_tower";
                        break;
                    case 2:
                        affilertList[i] = "Air_tower";
                        break;
                    case 3:
                        affilertList[i] = "Cone_tower";
                        break;
                }
            }
            list.UpdateItems(affilertList);
            
        }
    }
    #endregion
	
}
