/*
 * Builds two grids of deck slot items, towers and magic, and keeps them in step with the profile:
 * one item per deck card, plus one free slot while a deck is below its cap. AddSlots and
 * RemoveSlots create or destroy items at the end of a category. Each keeps the category list, the
 * shared hashCardsLists and the slot counter in step, then relays out the grid, resizes its
 * background and raises changeItemsInDeck. UpdateDeck works out the slot count for normal or arena
 * mode, adjusts it, and sets every item's card and state. The other methods send input, hiding and
 * lighting to the pad panel chosen by _currentPanel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.objectmodel;

using System.Linq;

public class DeckPanelViewController : MonoBehaviour
{
    public GameObject ViewCardItemPref;
    public UIGrid towerDeckPanel;
    public UIGrid magicDeckPanel;

    /// <summary>
    /// Every slot item of both categories in creation order: towers first from Awake, then any
    /// added later. Index and state lookups scan this list.
    /// </summary>
    public List<ViewDeckItem> hashCardsLists;

    private List<ViewDeckItem> towerCardsList;
    private List<ViewDeckItem> magicCardsList;

    
    private DeckPanels _currentPanel = DeckPanels.NONE;
    /// <summary>
    /// Caps per category outside arena mode; a deck below its cap gets one extra empty slot.
    /// </summary>
    private int allTowerCount = 7;
    private int allMagicCount = 3;

    /// <summary>
    /// Items currently created per category; AddSlots numbers new items from here so indexes stay
    /// contiguous.
    /// </summary>
    private int _towerSlotCount;
    private int _magicSlotCount;

    public PadPanelController _towerPadPanel;
    public PadPanelController _magicPadPanel;


    private bool _isArenaMode;

    public bool isCardSelected;

    public enum DeckPanels
    {
        NONE,
        TOWER,
        MAGIC
    }



    private void Awake()
    {
        towerCardsList = new List<ViewDeckItem>();
        magicCardsList = new List<ViewDeckItem>();
        hashCardsLists = new List<ViewDeckItem>();
        _currentPanel = DeckPanels.NONE;


        // For example, a tower deck of 4 gives 5 slots, and a full deck of 7 stays at 7.
        int slotCount = ProfileManager.Instance.Profile.TowerDeck.Count;
        if (slotCount < allTowerCount)
        {
            slotCount += 1;
        }

        AddSlots(CardCategories.Tower, slotCount);

        slotCount = ProfileManager.Instance.Profile.MagicDeck.Count;
        if (slotCount < allMagicCount)
        {
            slotCount += 1;
        }

        AddSlots(CardCategories.Magic, slotCount);
    }

    private void RemoveSlots(CardCategories category, int count)
    {
        var list = category == CardCategories.Tower ? towerCardsList : magicCardsList;
        // Visits the last count items; for example, 6 items and count 2 visits indexes 4 and 5.
        // The category list shrinks only after the loop, so the bounds stay valid while
        // hashCardsLists is trimmed.
        for (int i = list.Count - count; i < list.Count; i++)
        {
            var card = list[i];
            var index = hashCardsLists.IndexOf(card);
            // Destroy takes effect at frame end, but unparenting first drops the item from the
            // grid at once, so the childCount below already excludes it.
            card.transform.parent = null;
            Destroy(card.gameObject);
            hashCardsLists.RemoveAt(index);
        }

        list.RemoveRange(list.Count - count,count);

        var panel = category == CardCategories.Tower ? towerDeckPanel : magicDeckPanel;
        panel.repositionNow = true;

        RubberDeckBackground rubberDeckBackground = panel.GetComponent<RubberDeckBackground>();
        if (rubberDeckBackground != null)
        {
            // Width is childCount divided by maxPerLine, rounded up, times cellWidth, with
            // maxPerLine 0 read as 1. For example, 5 children and 4 per line give 1.25, then 2,
            // then two cell widths.
            float backgroundScale = (float)panel.transform.childCount / (float)(panel.maxPerLine == 0 ? 1 : panel.maxPerLine);
            int backX = Mathf.CeilToInt(backgroundScale);
            float backXScale = panel.cellWidth * backX;
            rubberDeckBackground.ResetRubberSprite(new Vector2(backXScale, panel.cellHeight));
        }

        if (category == CardCategories.Tower)
        {
            _towerSlotCount -= count;
        }
        else
        {
            _magicSlotCount -= count;
        }


        // Needs an EqualizationStruct on this object, or GetComponent yields null and this call
        // throws.
        GetComponent<EqualizationStruct>().ResetupPosition();

        if (changeItemsInDeck != null)
            changeItemsInDeck(null, null);
    }

    private void AddSlots(CardCategories category, int count)
    {

        // New items continue the numbering. For example, with 3 tower slots and count 2 they
        // become DeckTower_3 and DeckTower_4 with index 3 and 4.
        var startIndex = category == CardCategories.Tower ? _towerSlotCount : _magicSlotCount;
        var prefix = category == CardCategories.Tower ? "DeckTower_" : "DeckMagic_";
        var panel = category == CardCategories.Tower ? towerDeckPanel : magicDeckPanel;
        var list = category == CardCategories.Tower ? towerCardsList : magicCardsList;
        for (int i = startIndex; i < startIndex+count; i++)
        {
            var cardGO = Instantiate(ViewCardItemPref) as GameObject;
            var card = cardGO.GetComponent<ViewDeckItem>();
            cardGO.name = prefix + i;
            card.index = i;
            // A slot asking for a deck update rebuilds in the mode currently shown.
            card.needUpdateDeck += CallEventUpdateDeck;
            card.cardCategory = category;
            // Left without a card; UpdateDeck assigns one from the profile.
            card.cardItem = null;

            hashCardsLists.Add(card);
            list.Add(card);

            // Parented to the grid with unit scale and zero position, so the grid's reposition
            // places it.
            card.transform.parent = panel.transform;
            card.transform.localScale = new Vector3(1f, 1f, 1f);
            card.transform.localPosition = new Vector3(0f, 0f, 0f);
        }

        panel.repositionNow = true;


        

        // Same sizing as in RemoveSlots, computed after the new children are attached.
        float backgroundScale = (float)panel.transform.childCount / (float)(panel.maxPerLine == 0 ? 1 : panel.maxPerLine);

        int backX = Mathf.CeilToInt(backgroundScale);

        float backXScale = panel.cellWidth * backX;

        RubberDeckBackground rubberDeckBackground = panel.GetComponent<RubberDeckBackground>();
        if (rubberDeckBackground != null)
        {
            rubberDeckBackground.ResetRubberSprite(new Vector2(backXScale, panel.cellHeight));
        }

        if (category == CardCategories.Tower)
        {
            _towerSlotCount += count;
        }
        else
        {
            _magicSlotCount += count;
        }
        
        GetComponent<EqualizationStruct>().ResetupPosition();

        if (changeItemsInDeck != null)
            changeItemsInDeck(null, null);
    }

    
    
    void Start()
    {
        // Fills the slots Awake created for the normal decks. The pad panels are fetched
        // afterwards and start with input off.
        UpdateDeck(false);

        if (towerDeckPanel != null)
        {
            _towerPadPanel = towerDeckPanel.GetComponent<PadPanelController>();
        }

        if (magicDeckPanel != null)
        {
            _magicPadPanel = magicDeckPanel.GetComponent<PadPanelController>();
        }


        SetMagicPanelEnable(false);
        SetTowerPadPanelEnable(false);
    }

    public void HideSelectedCard()
    {
        switch (_currentPanel)
        {
            case DeckPanels.TOWER:
                // Uses the pad panel found in Start; with NONE nothing happens.
                _towerPadPanel.HideLastHoveredItem();
                break;
            case DeckPanels.MAGIC:
                _magicPadPanel.HideLastHoveredItem();
                break;
        }

    }

    public void EnablePanelsInput()
    {
        switch (_currentPanel)
	    {
            case DeckPanels.TOWER:
                // Activates the chosen pad panel and gives it the input key. Only that panel is
                // left enabled, so at most one takes input.
                _towerPadPanel.panel_EventActivated(null,null);
                _towerPadPanel.KeyForInput = ControllerButtons.BUTA;
                SetTowerPadPanelEnable(true);
                SetMagicPanelEnable(false);

                break;
            case DeckPanels.MAGIC:
                _magicPadPanel.panel_EventActivated(null, null);
                _magicPadPanel.KeyForInput = ControllerButtons.BUTA;
                SetTowerPadPanelEnable(false);
                SetMagicPanelEnable(true);
		        break;
        }
    }

    public void DisablePanelInput()
    {
        SetTowerPadPanelEnable(false);
        SetMagicPanelEnable(false);
        HideSelectedCard();
    }

    
    public void SetTowerPadPanelEnable(bool enable)
    {
      if(_towerPadPanel!=null)
      {
          _towerPadPanel.enabled = enable;
          // Every enable or disable also resets the selection trigger to hover.
          _towerPadPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
      }
    }

    public void SetMagicPanelEnable(bool enable)
    {
        if (_magicPadPanel != null)
        {
            _magicPadPanel.enabled = enable;
            _magicPadPanel.actionForSelect = AnimationOrTween.Trigger.OnHover;
        }
    }


    public void LightOnInDeck(CardCategories[] cc, bool on)
    {
        foreach (ViewDeckItem vItem in hashCardsLists)
        {
            // Lights only normal or empty slots of the given categories; locked slots are skipped.
            if (vItem.GetState() == ViewDeckItem.ViewState.VS_Normal || vItem.GetState() == ViewDeckItem.ViewState.VS_Empty)
            {
				if (cc.Contains(vItem.cardCategory))
				{
					vItem.LightOn(on);
				}
            }
        }
    }

    public void UpdateDeck(bool isArenaMode = false)
    {
        // Remembered so a refresh asked for by a slot, through CallEventUpdateDeck, rebuilds the
        // same mode.
        _isArenaMode = isArenaMode;

		var profile = ProfileManager.Instance.Profile;

        Deck towerDeck, magicDeck;

	    int towerTutorial, magicTutorial;


	    // In arena mode the cap equals the deck's own count, so no extra slot appears. In normal
	    // mode the cap is the maximum, so a deck below it gets one.
	    if (_isArenaMode)
	    {
            towerDeck = profile.Arena.TowerDeck;
            magicDeck = profile.Arena.MagicDeck;

            towerTutorial = towerDeck.Count;
            magicTutorial = magicDeck.Count;
	    }
	    else
	    {
            towerDeck = profile.TowerDeck;
            magicDeck = profile.MagicDeck;

            towerTutorial = allTowerCount;
            magicTutorial = allMagicCount;
	    }


        // Normal mode example: tower deck 5 and cap 7 need 6 slots. With 4 present AddSlots adds
        // 2; with 8 present RemoveSlots removes 2.
        int count = towerDeck.Count;
        if (count < towerTutorial) count++;
        if (count > _towerSlotCount)
        {
            AddSlots(CardCategories.Tower, count - _towerSlotCount);
        }

        if (count < _towerSlotCount)
        {
            RemoveSlots(CardCategories.Tower, _towerSlotCount - count);
        }

        count = magicDeck.Count;
        if (count < magicTutorial) count++;

        if (count > _magicSlotCount)
        {
            AddSlots(CardCategories.Magic, count - _magicSlotCount);
        }

        if (count < _magicSlotCount)
        {
            RemoveSlots(CardCategories.Magic, _magicSlotCount - count);
        }




		foreach (var s in hashCardsLists)
		{
		    // Cleared first so a slot that moves out of arena mode does not keep the marker.
		    s.SetArenaEmptyState(false);

            // A null result means the profile has no slot at this category and index.
            var slot = _isArenaMode ? profile.GetArenaDeckSlot(s.cardCategory, s.index) : profile.GetDeckSlot(s.cardCategory, s.index);

			//----- Есть ли карта в этом слоте -----
			if (slot != null)
			{
                // Called even when the slot holds no card, so a previous card is replaced by null.
                s.SetCard(slot.Card);
                //----- Карта есть -----
                if (slot.Card != null)
				{
					s.SetState(ViewDeckItem.ViewState.VS_Normal);
				}
				//----- Слот есть, карты нет -----
				else
				{
					s.SetState(ViewDeckItem.ViewState.VS_Empty);
				    s.SetArenaEmptyState(_isArenaMode);
				}
			}
			//----- Проверим, надо ли нам поместить сюда карту или показать замок -----
			else if (!_isArenaMode)
            {
				// Runs only outside arena mode; an arena slot with no profile slot keeps its
				// previous state. A talent with Status above 0 marks the lock as purchasable.
				Talent t = profile.GetTalentForDeckSlot(s.cardCategory, s.index);
                if (t!=null && t.Status>0)
				{
					s.SetState(ViewDeckItem.ViewState.VS_LockCanBuy);
				}
				else
				{
					s.SetState(ViewDeckItem.ViewState.VS_Lock);
				}
			}
		}
	}

    /// <summary>
    /// Returns false at the first filled slot of that category. An empty list, or one with no
    /// filled slot of it, returns true.
    /// </summary>
    public bool IsTypeFree(CardCategories targetCategory)
    {
        foreach (ViewDeckItem vItem in hashCardsLists)
        {
            if (vItem.GetState() == ViewDeckItem.ViewState.VS_Normal)
            {
                if (vItem.cardCategory == targetCategory)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public void CallEventUpdateDeck(object sender, EventArgs ar)
    {
        UpdateDeck(_isArenaMode);
    }

    /// <summary>
    /// Returns the first match in list order. Tower and magic indexes both start at 0, so the
    /// result can be either category.
    /// </summary>
    public ViewDeckItem GetViewDeckByIndex(int i)
    {
        foreach (ViewDeckItem c in hashCardsLists)
        {
            if (c.index == i)
            {
                return c;
            }
        }
        return null;
    }

    /// <summary>
    /// Records the panel that later input, hiding and lighting calls act on.
    /// </summary>
    public void SetSelectedPanels(DeckPanels dp)
    {
        if (_currentPanel != dp)
        {
            _currentPanel = dp;

            switch (dp)
            {
                case DeckPanels.TOWER:
                    break;
                case DeckPanels.MAGIC:
                    break;
                default:
                    break;
            }

        }
    }

    public void LightOnCurrentDeckPanel(bool b)
    {
        switch (_currentPanel)
        {
            case DeckPanels.TOWER:
                // Expects a child named "Light" with a UISlicedSprite under the grid's parent.
                towerDeckPanel.transform.parent.FindChild("Light").GetComponent<UISlicedSprite>().enabled = b;
                break;
            case DeckPanels.MAGIC:
                magicDeckPanel.transform.parent.FindChild("Light").GetComponent<UISlicedSprite>().enabled = b;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Raised with null sender and args after each batch of slots is added or removed.
    /// </summary>
    public event EventHandler changeItemsInDeck;
}
