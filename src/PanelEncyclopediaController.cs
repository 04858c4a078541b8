/*
 * Builds the encyclopedia's three tabs from ResourceManager data: creeps, cards (towers, then
 * enchant, mirror and rarity-upgrade cards, then magic), and a story tab of heroes plus comics.
 * Start fills the grids, subscribes to tab changes and panel activation, and runs the unlock pass
 * once. Each activation enables or locks every item against the player's profile. SwitchTab then
 * selects each tab's default item (firstKey, secondKey, thirdKey), shows it in the shared info
 * card and sets up gamepad focus and help. Item taps reach the TapElement methods, which fill
 * either the info card or the comics card; activeComicsInfo records which one is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.gui;
using com.fenbenix.td.resource;
using UnityEngine;

public class PanelEncyclopediaController : MonoBehaviour
{
	/// <summary>
	/// Creep items go here, and card items go into cardGrid. The story grid's child 0 holds heroes
	/// and its child 1 holds the comics row.
	/// </summary>
	public		UIGrid						enemyGrid;
	public		UIGrid						cardGrid;
	public		UIGrid						storyGrid;

	private		PadPanelController			enemyPadController;
	private		PadPanelController			cardPadController;
	private		PadPanelController			storyPadController;

	/// <summary>
	/// Last unlocked item selected in each pad grid. When a locked item is selected, its handler
	/// makes this item the pad's firstElement again.
	/// </summary>
	private		PadControllerClick			prevItemEnemy;
	private		PadControllerClick			prevCardEnemy;
	private		PadControllerClick			prevStoryEnemy;

	/// <summary>
	/// Gamepad help mapping, rebuilt from GetConfignEncyclopedia on each tap or tab. The comics tap
	/// adds an A-button entry to it.
	/// </summary>
	private Dictionary<GamePadButtons, string> _helpConfig;

	public		DragPanelReset				enemyPanelResetter;
	public		DragPanelReset				cardPanelResetter;
	public		DragPanelReset				storyPanelResetter;

	/// <summary>
	/// True while the comics card is open. Start activates the card with this flag true, so the
	/// first tab or hero tap plays its close tween once.
	/// </summary>
	public		bool						activeComicsInfo = true;

	public		GameObject					infoCardPrefab;
	public		Transform					infoCardPos;

	/// <summary>
	/// Created in Awake so that it already exists when Start calls TapElement(firstKey).
	/// </summary>
	private		InfoCardController			_infoCardController;

	public		GameObject					ItemEncyclopedia;
	public		GameObject					ItemEncyclopediaHero;
	public		GameObject					ItemEncyclopediaComics;
	public		int							BASE_SIZE_PANELGRID;
	public		int							BASE_SIZE_CARDHEIGHT;
	public		int							BASE_SIZE_CARDWIDHT;

				public		UITabControl		tabControl;
	public		ComicsCardController		comicsCard;

								/// <summary>
								/// Assigned in Start before CreateStoryGrid reads its hero and
								/// comics lists.
								/// </summary>
								EncyclopediaStorySL		storySL;

								/// <summary>
								/// The hero grid under storyGrid child 0, cached by CreateStoryGrid
								/// for the Story tab's pad links.
								/// </summary>
								UIGrid					gridHero;
								/// <summary>
								/// Checkbox objects of the comics, passed to CreateNodeGrid.
								/// </summary>
								List<GameObject>		list;
								/// <summary>
								/// Pad node returned by CreateNodeGrid. The Story tab links hero
								/// items down to it.
								/// </summary>
								PadControllerClick		first;

								/// <summary>
								/// Set by TapElementStoryComics and read by StartComics. It stays
								/// null until a comic has been tapped.
								/// </summary>
								ComicsData				lastSelectedComicsData;

	/// <summary>
	/// Default item per tab: the first encyclopedia creep, the first encyclopedia tower, and the
	/// first hero.
	/// </summary>
	private		CardResource				firstKey;
	private		CardResource				secondKey;
	private		Hero						thirdKey;


	/// <summary>
	/// When true, every unlock check passes.
	/// </summary>
	public		bool						openAllItems = false;

	/// <summary>
	/// Keeps StartComics from launching more than once; nothing in this class sets it back to
	/// false.
	/// </summary>
	public		bool						_startingComics = false;

	void Awake ()
	{
		// The card is parented under infoCardPos with unit scale and zero offset, so it sits
		// exactly at that anchor.
		_infoCardController = ( Instantiate( infoCardPrefab ) as GameObject ).GetComponent<InfoCardController>();
		_infoCardController.transform.parent = infoCardPos;
		_infoCardController.transform.localScale = Vector3.one;
		_infoCardController.transform.localPosition = Vector3.zero;

		_infoCardController.hideOnStart = false;
	}

	void  Start ()
	{
		// Must run before CreateStoryGrid, which iterates storySL.
		storySL = ResourceManager.Instance.EncyclopediaStory;
		ArrangeGUI();

		comicsCard.gameObject.SetActive(true);

		if (tabControl != null)
		{
			tabControl.panelManager.CurrentPanelChanged += SwitchTab;
		}

		UIPanelController panelController = gameObject.GetComponent<UIPanelController>();
		if (panelController != null)
		{
			panelController.EventStartActivating += EventStartActivating;
			panelController.EventStartDeactivating += HandlePanEventStartDeactivating;
		}

		enemyGrid.sorted = false;
		// Only this call passes setFirst, so firstKey becomes the first encyclopedia creep; the
		// Enemy tab dereferences it.
		CreateGrid(enemyGrid, ResourceManager.Instance.CardResources.Values.Where(cr => cr.CardSL.category == CardCategories.Creeps && cr.CardSL.inEncyclopedia).ToArray(), true, false, false);


		cardGrid.sorted = false;
		// Only the tower call passes setSecond, so secondKey is the first encyclopedia tower; the
		// card tab dereferences secondKey and needs at least one tower.
		CreateGrid(cardGrid, ResourceManager.Instance.CardResources.Values.Where(cr => cr.CardSL.category == CardCategories.Tower && cr.CardSL.inEncyclopedia).ToArray(), false, true, true);
		CreateGrid(cardGrid, ResourceManager.Instance.CardResources.Values.Where(cr => (cr.CardSL.category == CardCategories.Enchant || cr.CardSL.category == CardCategories.Mirror || cr.CardSL.category == CardCategories.RarityUpgrade) && cr.CardSL.inEncyclopedia).ToArray(), false, false, true);
		CreateGrid(cardGrid, ResourceManager.Instance.CardResources.Values.Where(cr => cr.CardSL.category == CardCategories.Magic && cr.CardSL.inEncyclopedia).ToArray(), false, false, true);
		CreateStoryGrid();

		// Shows the first creep in the info card right away, before any tab event.
		if (firstKey != null) TapElement(firstKey);

 
		// StartComics stores "EncyclopediaPanel" before leaving for a comic scene. Coming back
		// opens panel index 2, the index the Story tab records, and the state is reset so this
		// happens once.
		if( LevelManager.Instance.SavePanelState == "EncyclopediaPanel"){
			tabControl.panelManager.initPanelIndex = 2;
			LevelManager.Instance.SavePanelState = "None";
		}

		enemyPadController = enemyGrid.gameObject.GetComponent<PadPanelController>();
		cardPadController = cardGrid.gameObject.GetComponent<PadPanelController>();
		// The story pad controller sits on the hero grid, child 0, not on storyGrid itself.
		storyPadController = storyGrid.transform.GetChild(0).GetComponent<PadPanelController>(); 

		_helpConfig = new Dictionary<GamePadButtons, string> ();

		if (enemyPadController != null)
		{
			enemyPadController.ItemSelectedEvent += enemyPadController_ItemSelectedEvent;
		}

		if (cardPadController != null)
		{
			cardPadController.ItemSelectedEvent += cardPadController_ItemSelectedEvent;
		}

		// A null sender runs the unlock pass without calling SwitchTab.
		EventStartActivating (null, null);
	}

	/// <summary>
	/// Undoes what activation and the tabs set up: the back-button key binding and this panel's pad
	/// helper.
	/// </summary>
	private void HandlePanEventStartDeactivating(object sender, EventArgs e)
	{
		BackButtonsController.Instance._backButton.KeysForClick = null;
		MessageBoxManager.Instance.HidePadHelper ("PanelEncyclopediaController");
	}

	/// <summary>
	/// An enabled checkbox means the item is unlocked, so it is remembered. Selecting a locked item
	/// points the pad's firstElement back at the last unlocked one.
	/// </summary>
	void enemyPadController_ItemSelectedEvent (object sender, AnimationOrTween.Trigger e)
	{

		if(sender != null){
			var itemData = (sender as GameObject).GetComponent<ItemEncyclopediaData>();
			if(itemData.check.enabled){
				prevItemEnemy = itemData.GetComponent<PadControllerClick>();
			}else{
				if(prevItemEnemy != null){
					enemyPadController.firstElement = prevItemEnemy;
				}
			}
		}
	}
	
	/// <summary>
	/// Same rule as the creep handler, applied to the card grid.
	/// </summary>
	void cardPadController_ItemSelectedEvent (object sender, AnimationOrTween.Trigger e)
	{

		if(sender != null){
			var itemData = (sender as GameObject).GetComponent<ItemEncyclopediaData>();
			if(itemData.check.enabled){
				prevCardEnemy = itemData.GetComponent<PadControllerClick>();
			}else{
				if(prevCardEnemy != null){
					cardPadController.firstElement = prevCardEnemy;
				}
			}
		}
	}


	private void ArrangeGUI()
	{

	}

	/// <summary>
	/// Appends one ItemEncyclopedia item per resource to the grid, so several calls can fill the
	/// same grid. Each item joins the grid's radio group and its parent draggable panel, sends its
	/// button messages to this object, and gets a name and an icon.
	/// </summary>
	void CreateGrid(UIGrid grid, CardResource[] cardResources, bool setFirst, bool setSecond, bool cardSort)
	{
		// Only the first item of a call that passes setFirst or setSecond can become a default
		// key.
		var markFirst = false;

		if (setFirst || setSecond)
			markFirst = true;

		foreach (var cardRes in cardResources)
		{
			var item = Instantiate(ItemEncyclopedia) as  GameObject;
			// The item is parented first, so childCount below already counts it.
			item.transform.parent = grid.transform;

			var ied				=	item.GetComponent<ItemEncyclopediaData>();
				ied.	cardResource = cardRes;
				if (ied.iconLock != null) ied.iconLock.enabled = false;

			ied.check.isChecked = false;

			// markFirst is true only for the first item of a call that passes setFirst or
			// setSecond, so only that item starts checked, and the first/second keys are taken from
			// the first such call only.
			if(markFirst)
			{
				ied.check.startsChecked = true;
				markFirst = false;

				if (firstKey == null)
				{
					if (setFirst)
						firstKey = cardRes;
				}

				if (secondKey == null)
				{
					if (setSecond)
						secondKey = cardRes;
				}
			}

			ied.check.radioButtonRoot = grid.transform;
			var dragging = item.GetComponent<UIDragPanelContents>();
			dragging.draggablePanel = grid.transform.parent.GetComponent<UIDraggablePanel>();

			var iconText = item.transform.FindChild("IconTextField").gameObject.GetComponent<IconTextFieldController>();

			var btnMessage = item.GetComponent<UIButtonMessage>();
			btnMessage.target = this.gameObject;

			if (cardSort)
			{
				// With cardSort the name prefix is the card's own CardSL.index.
				var index = cardRes.CardSL.index;
				item.name = String.Format("{0}/{1}", index, cardRes.CardSL.key);
			}
			else
			{
				// Without cardSort the prefix is the new child count. For an empty grid the first
				// item is named "2/key" and the next "3/key".
				item.name = String.Format("{0}/{1}", grid.transform.childCount + 1, cardRes.CardSL.key);
			}

			// The icon sprite name is the card key in lower case.
			iconText.transform.FindChild("IconCharacter").GetComponent<UISprite>().spriteName = cardRes.CardSL.key.ToString().ToLower();

			item.transform.localScale = new Vector3(1, 1, 1);

			item.transform.localPosition = new Vector3(0, 0, -6);

		}

		// Lays out all the added children at once, after the loop.
		grid.repositionNow = true;
	}

	/// <summary>
	/// Puts hero items under storyGrid child 0 and comic items under child 1. Every checkbox uses
	/// storyGrid as its radio root, so checking a comic unchecks a hero.
	/// </summary>
	void CreateStoryGrid()
	{
		foreach (var hero in storySL.hero)
		{
			var item = Instantiate(ItemEncyclopediaHero) as GameObject;
			item.transform.parent = storyGrid.transform.GetChild(0);
			
			var ied				=	item.GetComponent<ItemEncyclopediaData>();
				ied.hero = hero;

			ied.check.radioButtonRoot = storyGrid.transform;

			var btnMessage = item.GetComponent<UIButtonMessage>();
			btnMessage.target = this.gameObject;
			
			// As in CreateGrid, the item is already parented, so the first hero gets prefix 2.
			item.name = String.Format("{0}/{1}", storyGrid.transform.GetChild(0).childCount + 1, hero.name);

			// thirdKey is the first hero; the Story tab dereferences it, so it needs at least one
			// hero.
			if (thirdKey == null)
				thirdKey = hero;

			item.transform.FindChild("HeroIcon").GetComponent<UISprite>().spriteName = hero.name;
			item.transform.localScale = new Vector3(1, 1, 1);

			item.transform.localPosition = new Vector3(0, 0, -6);

		}

		gridHero = storyGrid.transform.GetChild(0).GetComponent<UIGrid>();
		// Assumes three heroes per row and sizes storyGrid's cell to all hero rows, so the comics
		// row sits below them. For example, 7 heroes give 2.33, rounded up to 3 rows, times the
		// hero cell height.
		float exactRows = (float)gridHero.transform.childCount / 3;
		storyGrid.cellHeight = Mathf.CeilToInt(exactRows) * gridHero.cellHeight;
		gridHero.repositionNow = true;
		storyGrid.repositionNow = true;

		list = new List<GameObject>();

		foreach (var comic in storySL.comics)
		{
			var item = Instantiate(ItemEncyclopediaComics) as GameObject;
			item.transform.parent = storyGrid.transform.GetChild(1);
			
			var ied				=	item.GetComponent<ItemEncyclopediaData>();
				ied.comData = comic;

			var check = item.GetComponent<UICheckbox>();
				check.radioButtonRoot = storyGrid.transform;

			list.Add(check.gameObject);

			var btnMessage = item.GetComponent<UIButtonMessage>();
			btnMessage.target = this.gameObject;
			
			item.name = comic.name;

			item.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = comic.name;
			// The label shows the localized comic title; the item's name is the raw comic name,
			// which TapElementStoryComics uses for lookup.
			item.transform.FindChild("Label").GetComponent<UILabel>().text = Localization.instance.Get(comic.title);
			item.transform.localScale = new Vector3(1, 1, 1);
			
			item.transform.localPosition = new Vector3(0, 0, -6);
			
		}

		first = PadPanelController.CreateNodeGrid(list, true, false);

		storyGrid.transform.GetChild(1).GetComponent<UIGrid>().repositionNow = true;



	}

	/// <summary>
	/// Runs on each panel activation. It binds the back button to BUTB, then locks or unlocks every
	/// creep, card, hero and comic item from the current profile.
	/// </summary>
	void EventStartActivating (object sender, EventArgs ar)
	{
		BackButtonsController.Instance._backButton.KeysForClick = new ControllerButtons[]{ControllerButtons.BUTB};

		for (int j = enemyGrid.transform.childCount, i = 0; i < j; i++)
		{
			var child = enemyGrid.transform.GetChild(i);

			var ied = child.GetComponent<ItemEncyclopediaData>();

			// A creep without an EntitySL counts as unlocked.
			if (ied.cardResource.EntitySL == null || ied.cardResource.EntitySL.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile) || openAllItems)
			{
				if (ied.bm != null) ied.bm.enabled = true;
				if (ied.check != null) ied.check.enabled = true;
				if (ied.iconCharacter != null) ied.iconCharacter.enabled = true;
				if (ied.iconLock != null) ied.iconLock.enabled = false;
			}
			else
			{
				// A locked item loses its button message, checkbox and icon, and shows the lock
				// icon instead.
				if (ied.bm != null) ied.bm.enabled = false;
				if (ied.check != null) ied.check.enabled = false;
				if (ied.iconCharacter != null) ied.iconCharacter.enabled = false;
				if (ied.iconLock != null) ied.iconLock.enabled = true;
			}
		}

		for (int j = cardGrid.transform.childCount, i = 0; i < j; i++)
		{
			var child = cardGrid.transform.GetChild(i);
			
			var ied = child.GetComponent<ItemEncyclopediaData>();

			// Cards unlock by profile key, not by a prerequisite.
			var isOpen = ProfileManager.Instance.Profile.IsOpenCard(ied.cardResource.CardSL.key);

			if (isOpen || openAllItems)
			{
				if (ied.bm != null) ied.bm.enabled = true;
				if (ied.check != null) ied.check.enabled = true;
				if (ied.iconCharacter != null) ied.iconCharacter.enabled = true;
				if (ied.iconLock != null) ied.iconLock.enabled = false;
			}
			else
			{
				if (ied.bm != null) ied.bm.enabled = false;
				if (ied.check != null) ied.check.enabled = false;
				if (ied.iconCharacter != null) ied.iconCharacter.enabled = false;
				if (ied.iconLock != null) ied.iconLock.enabled = true;
			}
		}

		var heroGridTransform = storyGrid.transform.GetChild(0);

		for (int j = heroGridTransform.childCount, i = 0; i < j; i++)
		{
			var child = heroGridTransform.GetChild(i);

			var ied = child.GetComponent<ItemEncyclopediaData>();
			
			// Heroes unlock by their unlock_prerequisite against the profile.
			if (ied.hero.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile) || openAllItems)
			{
				if (ied.bm != null) ied.bm.enabled = true;
				if (ied.check != null) ied.check.enabled = true;
				if (ied.iconCharacter != null) ied.iconCharacter.enabled = true;
				if (ied.iconLock != null) ied.iconLock.enabled = false;
			}
			else
			{
				if (ied.bm != null) ied.bm.enabled = false;
				if (ied.check != null) ied.check.enabled = false;
				if (ied.iconCharacter != null) ied.iconCharacter.enabled = false;
				if (ied.iconLock != null) ied.iconLock.enabled = true;
			}
		}

		var comicsGridTransform = storyGrid.transform.GetChild(1);
		var count = comicsGridTransform.childCount;
		var anyComicUnlocked = false;
		// Index 0 of the comics grid is the row's header, handled below: it is shown only while at
		// least one comic is unlocked, so with no unlocked comics the whole comics row is hidden.
		for (int i = 1; i < count; i++)
		{
			var child = comicsGridTransform.GetChild(i);

			var ied = child.GetComponent<ItemEncyclopediaData>();

			// Locked comics are deactivated rather than shown with a lock icon.
			if (ied.comData.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile) || openAllItems)
			{
				anyComicUnlocked = true;
				if (!child.gameObject.activeSelf) child.gameObject.SetActive(true);
			}
			else if (child.gameObject.activeSelf)
			{
				child.gameObject.SetActive(false);
			}
		}

		var comicsHeader = comicsGridTransform.GetChild(0);

		if (anyComicUnlocked)
		{
			if (!comicsHeader.gameObject.activeSelf) comicsHeader.gameObject.SetActive(true);
		}
		else if (comicsHeader.gameObject.activeSelf)
		{
			comicsHeader.gameObject.SetActive(false);
		}
		
		// Only a real activation event, with a non-null sender, refreshes the current tab. Start
		// passes null and refreshes nothing.
		if (sender != null) SwitchTab(null, null);
	}

	/// <summary>
	/// Picks the tab from the current panel's name and falls back to "Enemy" without a panel
	/// manager or panel. Each case closes the comics card if open, shows and checks the tab's
	/// default item, and sets up pad focus and help when a pad is connected.
	/// </summary>
	void SwitchTab (object sender, EventArgs ar)
	{
		if (tabControl != null)
		{
			var tabName = tabControl.panelManager != null && tabControl.panelManager.CurrentPanel != null
				? tabControl.panelManager.CurrentPanel.name
				: "Enemy";

			ItemEncyclopediaData ied;
			bool secondKeyOpen;
			ItemEncyclopediaData cardData;

			switch (tabName)
			{
				case "Enemy": //TAB Enemy

					if (tabControl.panelManager != null)
						tabControl.panelManager.initPanelIndex = 0;

					if (activeComicsInfo)
					{
						comicsCard.gameObject.SetActive(false);
						comicsCard.tweens.Play(false);
						activeComicsInfo = false;
					}

					// Dereferences firstKey, so the creep grid needs at least one item.
					TapElement(firstKey);
					foreach (Transform child in enemyGrid.transform)
					{
						ied			=	child.GetComponent<ItemEncyclopediaData>();
						// A first creep without an EntitySL counts as unlocked, as in the unlock
						// pass.
						if (firstKey == ied.cardResource && (firstKey.EntitySL == null || firstKey.EntitySL.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile)))
						{
							ied.check.isChecked = true;
						}
						else
						{
							ied.check.isChecked = false;
							// Unchecked items also get their check sprite's alpha set to 0.01.
							ied.check.checkSprite.alpha = 0.01f;
						}
					}

					// The empty branch keeps the info card shown. It is hidden when there are no
					// creeps or the first creep is locked.
					if (enemyGrid.transform.childCount > 0 && (firstKey.EntitySL == null || firstKey.EntitySL.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile)))
					{
						
					}
					else
					{
						_infoCardController.Hide();
					}

					comicsCard.gameObject.SetActive(false);
					enemyPanelResetter.ResetPosition();

					if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
					{
						if ( enemyPadController != null )
						{
							// Pad focus starts at the grid's first item, not at the default key.
							enemyPadController.firstElement = enemyPadController._grid.ItemList[0];
							enemyPadController.panel_EventActivated(null, null);
							MessageBoxManager.Instance.ShowPadHelper("PanelEncyclopediaController", GamePadHelpController.GetConfignEncyclopedia() , MessageBoxManager.PadHelpPriorities.Update);

						}
					}
					break;
				
				case "Card": // TAB Card
					if (tabControl.panelManager != null)
						tabControl.panelManager.initPanelIndex = 1;

					if (activeComicsInfo)
					{
						comicsCard.gameObject.SetActive(false);
						comicsCard.tweens.Play(false);
						activeComicsInfo = false;
					}

					TapElement(secondKey);
					// The default tower counts as selected only if the profile has that card open.
					secondKeyOpen = ProfileManager.Instance.Profile.IsOpenCard(secondKey.CardSL.key);
					foreach (Transform child in cardGrid.transform)
					{
						cardData			=	child.GetComponent<ItemEncyclopediaData>();
						if (secondKey == cardData.cardResource && secondKeyOpen)
						{
							cardData.check.isChecked = true;
						}
						else
						{
							cardData.check.isChecked = false;
							cardData.check.checkSprite.alpha = 0.01f;
						}
					}

					if (cardGrid.transform.childCount > 0 && secondKeyOpen)
					{

					}
					else
					{
						_infoCardController.Hide();
					}
					comicsCard.gameObject.SetActive(false);
					cardPanelResetter.ResetPosition();

					if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
					{
						if ( cardPadController != null )
						{
							cardPadController.firstElement = cardPadController._grid.ItemList[0];
							cardPadController.panel_EventActivated(null, null);
							_helpConfig.Clear();
							_helpConfig = GamePadHelpController.GetConfignEncyclopedia();
							MessageBoxManager.Instance.ShowPadHelper("PanelEncyclopediaController",
							                              _helpConfig , MessageBoxManager.PadHelpPriorities.Update);
						}
					}
					break;
				
				case "Story": // TAB Story

					if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0 && gridHero.ItemList.Count > 0)
					{
						// With more than three heroes, only items from index 3 on, past the first
						// row, link down to the comics node. first.top ends as the last hero, so
						// with 5 heroes items 3 and 4 point down and first.top is item 4.
						if( gridHero.ItemList.Count > 3 ) {
							for(int i=3; i< gridHero.ItemList.Count;i++ ) {
								gridHero.ItemList[i].down = first;
								first.top = gridHero.ItemList[i];
							}
						} else {
							for(int i=0; i< gridHero.ItemList.Count;i++ ) {
								gridHero.ItemList[i].down = first;
								first.top = gridHero.ItemList[i];
							}
						}

					
						if( storyPadController != null )
						{
							storyPanelResetter.ResetPosition();
							storyPadController.firstElement = storyPadController._grid.ItemList[0];
							storyPadController.panel_EventActivated(null, null);
							_helpConfig.Clear();
							_helpConfig = GamePadHelpController.GetConfignEncyclopedia();
							MessageBoxManager.Instance.ShowPadHelper("PanelEncyclopediaController",
							                              _helpConfig , MessageBoxManager.PadHelpPriorities.Update);
						}


					}

					if (tabControl.panelManager != null)
						tabControl.panelManager.initPanelIndex = 2;

					if (activeComicsInfo)
					{
						comicsCard.gameObject.SetActive(false);
						comicsCard.tweens.Play(false);
						activeComicsInfo = false;
					}

					// Needs a non-null thirdKey; CreateStoryGrid sets it from the first hero.
					TapElementStoryHero(thirdKey);

					var heroGridTransform = storyGrid.transform.GetChild(0);

					for (int j = heroGridTransform.childCount, i = 0; i < j; i++)
					{
						var child = heroGridTransform.GetChild(i);

						// Hero item names are "n/name". Everything up to and including the slash
						// is removed, so "2/name" becomes "name" before comparing with thirdKey.
						if (thirdKey.name == child.name.Remove(0, child.name.IndexOf("/") + 1) && thirdKey.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile))
						{
							child.GetComponent<UICheckbox>().isChecked = true;
						}
						else
						{
							var cb = child.GetComponent<UICheckbox>();
							cb.isChecked = false;
							cb.checkSprite.alpha = 0.01f;
						}
					}

					// When the test fails, the info card is hidden and the comic
					// "Encyclop_comiks_s_01" is shown instead, which leaves activeComicsInfo true.
					if (enemyGrid.transform.childCount > 0 && thirdKey.unlock_prerequisite.Confirm(ProfileManager.Instance.Profile))
					{
						
					}
					else
					{
						_infoCardController.Hide();
						TapElementStoryComics("Encyclop_comiks_s_01");
					}

					break;


			}
			// Cleared after a tab switch, except when the Story tab left a comic showing, so the
			// next comic tap replays the open tween.
			if (tabName != "Story") activeComicsInfo = false;
		}
	}

	/// <summary>
	/// Reached from an item's UIButtonMessage. It reads the clicked item's card resource.
	/// </summary>
	public void TapElement(GameObject go)
	{
		var ied = go.GetComponent<ItemEncyclopediaData>();

		TapElement(ied.cardResource);
	}

	public void TapElementStoryHero(GameObject go)
	{
		var ied = go.GetComponent<ItemEncyclopediaData>();
		TapElementStoryHero(ied.hero);
	}

	public void TapElementStoryHero(Hero hero)
	{
		TapElementStoryHero(hero.name);
	}

	/// <summary>
	/// Closes the comics card if it is open, then shows the hero found by name in storySL.
	/// </summary>
	public void TapElementStoryHero(string name)
	{
		if (activeComicsInfo)
		{
			comicsCard.gameObject.SetActive(false);
			comicsCard.tweens.Play(false);
			activeComicsInfo = false;
		}
		_infoCardController.ShowHero(storySL.GetHeroAtName(name));

		if( PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0){
			_helpConfig.Clear();
			_helpConfig = GamePadHelpController.GetConfignEncyclopedia();
			MessageBoxManager.Instance.ShowPadHelper("PanelEncyclopediaController",
			                                         _helpConfig , MessageBoxManager.PadHelpPriorities.Update);
		}
	
	}

	public void TapElementStoryComics(GameObject go)
	{
		TapElementStoryComics(go.name);
	}

	/// <summary>
	/// Hides the info card and adds an A "#LOOK" entry to the pad help. The comics card is opened
	/// and tweened only when closed, so repeated taps just swap its content.
	/// </summary>
	public void TapElementStoryComics(string comicsName)
	{
		_infoCardController.Hide();

		if( PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
		{
			_helpConfig.Clear();
			_helpConfig = GamePadHelpController.GetConfignEncyclopedia();
			_helpConfig.Add(GamePadButtons.A,Localization.instance.Get("#LOOK"));
			MessageBoxManager.Instance.ShowPadHelper("PanelEncyclopediaController",
			                                         _helpConfig , MessageBoxManager.PadHelpPriorities.Update);
		}

		if (!activeComicsInfo)
		{
			comicsCard.gameObject.SetActive(true);
			comicsCard.tweens.Play(true);

			activeComicsInfo = true;
		}
	
		comicsCard.comicsIcon.spriteName = storySL.GetComicsDataAtName(comicsName).infoIcon;
		comicsCard.comicsIcon.MakePixelPerfect();
		comicsCard.storyLabel.text = Localization.instance.Get(storySL.GetComicsDataAtName(comicsName).infoText);
		// Kept for StartComics, which loads this comic's sceneName.
		lastSelectedComicsData = storySL.GetComicsDataAtName(comicsName);
	}

	/// <summary>
	/// Creeps are shown by key string through ShowCreep; every other category goes through Show.
	/// </summary>
	public void TapElement(CardResource cr)
	{
		if (cr.CardSL.category != CardCategories.Creeps)
			_infoCardController.Show(cr.CardSL.key, InfoCardController.InfoCardModes.ShowUpdate);
		else
			_infoCardController.ShowCreep(cr.CardSL.key.ToString(), InfoCardController.InfoCardModes.ShowUpdate);
	}

	/// <summary>
	/// Records the panel state so Start reopens the Story tab on return, then loads the last tapped
	/// comic's scene. It needs a comic to have been tapped first.
	/// </summary>
	public void StartComics()
	{
		if(!_startingComics){
			_startingComics = true;
			LevelManager.Instance.SavePanelState = "EncyclopediaPanel";
			LevelManager.Instance.StartComics(lastSelectedComicsData.sceneName);
		}
	}
}
