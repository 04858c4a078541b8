/*
 * Builds each screen as a panel from MenuScene.Panel holding its controller, adds the lists, tabs,
 * filters and card pickers the controller uses, then calls Wire on it. Tab pages come from Tab,
 * which makes them unparented; Tabs then moves them under a tab strip and gives each a checkbox.
 * Lists come from List and gain arrows and dot paging from Slide, or on the score boards from
 * Slide2; both reuse one dot prefab held in a static field that Reset clears. Shared card prefabs
 * come from MenuCards.
 */
using System.Linq;
using UnityEngine;
using com.fenbenix.td.core;
using static SceneTable;
using static MenuWidgets;

// The secondary menu's screens (level up, collection, shop, forge, talents) and the main menu's achievements: each
// controller with the widgets, lists, tabs and pickers it binds.
public static class MenuScreens
{
	/// <summary>
	/// A draggable panel clipped to 800 by 400 with a grid of 200-wide cells, two per line; the
	/// helper gets the prefab, the panel, the grid and its own name as namePrefix.
	/// </summary>
	public static UIListHelper List(string name, GameObject parent, GameObject itemPrefab)
	{
		UIDraggablePanel drag = Widget<UIDraggablePanel>(name, parent, 0);
		UIListHelper list = drag.gameObject.AddComponent<UIListHelper>();
		list.itemPrefab = itemPrefab;
		list.draggablePanel = drag;
		drag.GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 800f, 400f);
		list.grid = Add<UIGrid>("Grid", drag.gameObject);
		list.grid.cellWidth = 200f;
		list.grid.maxPerLine = 2;
		list.grid.gameObject.AddComponent<PadPanelController>();
		list.namePrefix = name;
		return list;
	}

	static UIListHelper Slide(UIListHelper list)
	{
		// The paging controls go on the list's own object, which is where Selector finds the
		// ListSlide with GetComponent.
		ListSlide slide = list.gameObject.AddComponent<ListSlide>();
		slide.listHelper = list;
		slide.leftButton = Widget<UIButtonController>("LeftButton", list.gameObject, 0).gameObject;
		slide.rightButton = Widget<UIButtonController>("RightButton", list.gameObject, 0).gameObject;
		slide.dotScroll = Add<DotScrollList>("Dots", list.gameObject);
		// The first Slide or Slide2 call after Reset makes the Dot prefab; every later call reuses
		// it, so all dot scrolls in one build share it.
		slide.dotScroll.prefab = dot != null ? dot : dot = Prefab("Dot", p => p.AddComponent<UICheckbox>());
		return list;
	}

	static GameObject dot;

	public static void Reset()
	{
		dot = null;
	}

	public static CardFilter Filter(string name, GameObject parent, UIListHelper list, params CardCategories[] sort)
	{
		CardFilter filter = Add<CardFilter>(name, parent);
		filter.list = list;
		filter.prefsName = name;
		// The categories are copied into a list; with none passed, as for the selector's filter,
		// the list is empty.
		filter.sort = sort.ToList();
		filter.filterPanel = new[] { CardFilter.TypeFilter.Rarity, CardFilter.TypeFilter.Power, CardFilter.TypeFilter.Chronology }.ToList();
		GameObject grid = Obj("Grid", filter.gameObject);
		// Three radio buttons named "1" to "3", grouped by the grid, each sending ClickFilter to
		// the filter's object.
		for (int i = 1; i <= 3; i++)
		{
			GameObject button = MessageButton(i.ToString(), grid, filter.gameObject, "ClickFilter");
			button.AddComponent<UIImageCheckbox>().radioButtonRoot = grid.transform;
			Obj("ButtonArrow", button);
		}
		return filter;
	}

	public static UITabControl Tabs(GameObject parent, params UIPanelController[] panels)
	{
		UITabControl tabs = Add<UITabControl>("Tabs", parent);
		UIPanelManager manager = tabs.panelManager = tabs.gameObject.AddComponent<UIPanelManager>();
		// Only a strip whose parent is named ShopPanel skips panel init; its pages then stay
		// active on dismiss while every other strip's pages deactivate. Collection overrides this
		// afterwards for its own pages.
		manager.dontInitPanels = parent.name == "ShopPanel";
		foreach (UIPanelController p in panels)
			p.deactivateOnDismiss = !manager.dontInitPanels;
		manager.panels = panels;
		// Tab made these pages at the root; here they move under the strip.
		foreach (UIPanelController p in panels)
			p.transform.parent = tabs.transform;
		tabs.tabs = panels.Select(p =>
		{
			// Each checkbox is named after its page plus Tab, e.g. TowerTab, joins one radio group
			// under the strip and starts unchecked; TabLink ties it to the page by name.
			UIImageCheckbox box = Widget<UIImageCheckbox>(p.name + "Tab", tabs.gameObject, 0);
			box.radioButtonRoot = tabs.transform;
			box.isChecked = false;
			return new UITabControl.TabLink { checkbox = box, panelName = p.name };
		}).ToArray();
		return tabs;
	}

	/// <summary>
	/// Made without a parent for Tabs to reparent; Tabs then resets deactivateOnDismiss from
	/// dontInitPanels.
	/// </summary>
	static UIPanelController Tab(string name)
	{
		UIPanelController panel = Add<UIPanelController>(name);
		panel.gameObject.AddComponent<UIPanel>();
		panel.deactivateOnDismiss = true;
		return panel;
	}

	public static CardSelector Selector(GameObject parent, InfoCardController info)
	{
		GameObject go = Obj("CardSelector", parent);
		go.AddComponent<UIPanel>();
		CardSelector selector = go.AddComponent<CardSelector>();
		selector.infoCardController = info;
		// Built like the medium card but as a prefab of its own, not the one MenuCards caches.
		GameObject item = Prefab("SelectorCard", p =>
		{
			p.AddComponent<BoxCollider>();
			Wire(p.AddComponent<MediumCardController>());
			p.AddComponent<DragDirect>();
		});
		selector.listSelector = List("listSelector", go, item);
		Slide(selector.listSelector);
		// Read back from the list's object, where Slide added it.
		selector.listSlide = selector.listSelector.GetComponent<ListSlide>();
		selector.cardFilter = Filter("SelectorFilter", go, selector.listSelector);
		selector.okButton = MessageButton("okButton", go, go, "PressOK");
		selector.buyButton = MessageButton("buyButton", go, go, "PressBuy");
		selector.cancelButton = MessageButton("cancelButton", go, go, "PressCancel");
		return Wire(selector);
	}

	public static UIPanelController LevelUp(UIPanelManager manager)
	{
		UIPanelController panel = MenuScene.Panel("LevelUpPanel", manager);
		LevelUpPanelController levelUp = panel.gameObject.AddComponent<LevelUpPanelController>();
		levelUp.shareButton = Wire(Add<ShareButtonController>("shareButton", panel.gameObject));
		levelUp.shareButton.gameObject.AddComponent<BoxCollider>();
		Wire(levelUp);
		return panel;
	}

	public static UIPanelController Collection(UIPanelManager manager, InfoCardController info)
	{
		UIPanelController panel = MenuScene.Panel("CollectionPanel", manager);
		GameObject go = panel.gameObject;
		PanelCollectionController collection = go.AddComponent<PanelCollectionController>();
		// One cached medium card prefab serves all three lists.
		GameObject card = MenuCards.MediumCard();
		UIPanelController tower = Tab("Tower"), enchant = Tab("Enchant"), magic = Tab("Magic");
		collection.tabControl = Tabs(go, tower, enchant, magic);
		// The tabs stay active: the controller reads the new tab's list as the tab changes, before the tab is activated.
		foreach (UIPanelController tab in new[] { tower, enchant, magic })
			tab.deactivateOnDismiss = false;
		// Slide returns the list it was given, so each field gets its list with paging already
		// attached.
		collection.listTower = Slide(List("listTower", tower.gameObject, card));
		collection.listEnchant = Slide(List("listEnchant", enchant.gameObject, card));
		collection.listMagic = Slide(List("listMagic", magic.gameObject, card));
		collection.towerFilter = Filter("towerFilter", go, collection.listTower, CardCategories.Tower);
		// The enchant filter sorts over three categories, enchant, mirror and rarity upgrade; the
		// other two filters take one each.
		collection.enchantFilter = Filter("enchantFilter", go, collection.listEnchant, CardCategories.Enchant, CardCategories.Mirror, CardCategories.RarityUpgrade);
		collection.magicFilter = Filter("magicFilter", go, collection.listMagic, CardCategories.Magic);
		collection.deckView = MenuCards.DeckView(go);
		collection.dragCard = Add<DragCardController>("dragCard", go);
		// The dragged card comes from the same slot prefab the deck view uses.
		collection.dragCard.viewDeckItemPrefab = MenuCards.DeckSlot();
		// GameObject.Find sees only active objects; called from MenuScene.Build, GUICamera already
		// exists, otherwise the camera is left null.
		collection.cam = GameObject.Find("GUICamera") != null ? GameObject.Find("GUICamera").GetComponent<Camera>() : null;
		collection.infoCardController = info;
		Wire(collection);
		return panel;
	}

	public static UIPanelController Shop(UIPanelManager manager, InfoCardController info)
	{
		UIPanelController panel = MenuScene.Panel("ShopPanel", manager);
		GameObject go = panel.gameObject;
		ShopPanelController shop = go.AddComponent<ShopPanelController>();
		GameObject card = MenuCards.MediumCard();
		UIPanelController special = Tab("Special"), boosters = Tab("Boosters"), money = Tab("Money");
		// Because this panel is named ShopPanel, Tabs sets dontInitPanels and leaves these three
		// pages active when dismissed.
		shop.shopTabControl = Tabs(go, special, boosters, money);
		shop.specialPanelController = special;
		shop.boostersPanelController = boosters;
		shop.moneyPanelController = money;
		shop.special = List("special", special.gameObject, card);
		shop.boosters = List("boosters", boosters.gameObject, card);
		shop.money = List("money", money.gameObject, card);
		foreach (UIListHelper list in new[] { shop.special, shop.boosters, shop.money })
			Slide(list);
		shop.specialRepositioner = NoPositions(special.gameObject.AddComponent<com.fenbenix.td.gui.UIRepositioner>());
		shop.infoCardController = info;
		Wire(shop);
		return panel;
	}

	public static UIPanelController Forge(UIPanelManager manager, InfoCardController info)
	{
		UIPanelController panel = MenuScene.Panel("ForgePanel", manager);
		GameObject go = panel.gameObject;
		ForgePanelController forge = go.AddComponent<ForgePanelController>();
		UIPanelController fuse = Tab("Fuse"), evol = Tab("Evolution"), rarity = Tab("RarityUpgrade");
		forge.tabControl = Tabs(go, fuse, evol, rarity);
		// One selector, info card prefab and stats bar prefab are shared by the fuse, evolution
		// and rarity upgrade controllers.
		CardSelector selector = Selector(go, info);
		GameObject card = MenuCards.MediumCard();
		// The forge's info card prefab holds an empty Card child and stays shown once created.
		GameObject infoPrefab = Prefab("InfoCard", p => { Obj("Card", p); Wire(p.AddComponent<InfoCardController>()).hideOnStart = false; });
		GameObject bar = Prefab("StatsInfoBar", p => Wire(p.AddComponent<StatsInfoBarController>()));

		forge.fuseController = fuse.gameObject.AddComponent<FuseController>();
		forge.fuseController.scController = selector;
		forge.fuseController.infoCardController = info;
		forge.fuseController.mediumCardPrefab = card;
		forge.fuseController.infoCardPrefab = infoPrefab;
		forge.fuseController.statsInfoBarPrefab = bar;
		// Six slot positions on the page, and six more inside the animation prefab for its cards.
		forge.fuseController.slotPosList = Slots(fuse.gameObject, 6);
		forge.fuseController.animPrefab = Prefab("FuseAnim", p =>
		{
			FuseAnimationController anim = p.AddComponent<FuseAnimationController>();
			anim.infoCardPrefab = infoPrefab;
			anim.mediumCardPrefab = card;
			anim.mediumCardPositions = Slots(p, 6);
			anim.levelFxComponent = Add<UIFXComponent>("LevelFx", p);
			anim.levelFxComponent.fxs = new UIFXS[0];
			Wire(anim);
		});
		Wire(forge.fuseController);

		forge.evolController = evol.gameObject.AddComponent<EvolutionController>();
		forge.evolController.scController = selector;
		forge.evolController.infoCardController = info;
		forge.evolController.infoCardPrefab = infoPrefab;
		forge.evolController.statsInfoBarPrefab = bar;
		forge.evolController.animPrefab = Prefab("EvolAnim", p =>
		{
			EvolvAnimController anim = p.AddComponent<EvolvAnimController>();
			anim.infoCardSlot1 = Wire(Add<InfoCardController>("infoCardSlot1", p));
			anim.infoCardSlot2 = Wire(Add<InfoCardController>("infoCardSlot2", p));
			AnimationClip clip = new AnimationClip { name = "Evolution" };
			// An AnimationEvent left at its default time fires at the clip's start, calling
			// OnEndAnimation on the prefab's components such as EvolvAnimController.
			clip.AddEvent(new AnimationEvent { functionName = "OnEndAnimation" });
			p.AddComponent<Animation>().clip = clip;
		});
		Wire(forge.evolController);

		forge.rarityUpgradeController = rarity.gameObject.AddComponent<RarityUpgradeController>();
		forge.rarityUpgradeController.scController = selector;
		forge.rarityUpgradeController.infoCardController = info;
		forge.rarityUpgradeController.mediumCardPrefab = card;
		forge.rarityUpgradeController.infoCardPrefab = infoPrefab;
		forge.rarityUpgradeController.statsInfoBarPrefab = bar;
		forge.rarityUpgradeController.slotPosList = Slots(rarity.gameObject, 6);
		forge.rarityUpgradeController.animPrefab = Prefab("RarityAnim", p =>
		{
			RarityUpgradeAnimationController anim = p.AddComponent<RarityUpgradeAnimationController>();
			anim.infoCardPrefab = infoPrefab;
			anim.mediumCardPrefab = card;
			anim.mediumCardPositions = Slots(p, 6);
			// Each of the six animation slots gets its own particle effect.
			foreach (Transform slot in anim.mediumCardPositions)
				Add<ParticleSystem>("Fx", slot.gameObject);
			Wire(anim);
		});
		Wire(forge.rarityUpgradeController);
		return panel;
	}

	static Transform[] Slots(GameObject parent, int count)
	{
		// Objects named Slot0 up to one less than count, each with a background and a frame
		// sprite; count 6 gives Slot0 to Slot5.
		return Enumerable.Range(0, count).Select(i =>
		{
			GameObject slot = Obj("Slot" + i, parent);
			Add<UISprite>("Background", slot);
			Add<UISprite>("Frame", slot);
			return slot.transform;
		}).ToArray();
	}

	public static UIPanelController Talents(UIPanelManager manager)
	{
		UIPanelController panel = MenuScene.Panel("TalentsPanel", manager);
		GameObject go = panel.gameObject;
		GameObject menuGo = Obj("TalentsMenu", go);
		TalentMenuController menu = menuGo.AddComponent<TalentMenuController>();
		// The panel slides in, so the talents' grid (TalentsMenu's Start) is built when it has opened: its activation shows them and
		// the tutorial finds the first one.
		SceneTable.Slide(panel);
		menu.talentGridStripPrefab = Prefab("TalentStrip", p => Label("Level", p).font = font);
		menu.talentGridStripPapa = Obj("Strips", menuGo).transform;
		menu.talentGridStripPapa.gameObject.AddComponent<UIGrid>();
		// One icon prefab serves both the talent grid and the deck.
		GameObject icon = Prefab("TalentIcon", p =>
		{
			UITweenContainer tweens = p.AddComponent<UITweenContainer>();
			tweens.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3(), new UITweenContainer.TargetTweenVector3() };
			GameObject item = Obj("Item", p);
			p.AddComponent<BoxCollider>();
			// The checkbox on the icon's root reports to the inner Item object, where
			// TalentItemController sits.
			p.AddComponent<UICheckbox>().eventReceiver = item;
			Add<UISprite>("BoughtLabelBg", item);
			TalentItemController talent = Wire(item.AddComponent<TalentItemController>());
			talent.blocked.gameObject.AddComponent<TweenScale>().enabled = false;
			talent.blocked.gameObject.AddComponent<TweenColorAlfa>().enabled = false;
		});
		menu.grid = Add<TalentsGridController>("Grid", menuGo);
		menu.grid.talentIconPrefab = icon;
		menu.grid.grid = menu.grid.gameObject.AddComponent<UIGrid>();
		menu.grid.gameObject.AddComponent<PadPanelController>();
		GameObject deckGo = Obj("TalentsDeck", Obj("DeckHolder", go));
		TalentDeckController deck = deckGo.AddComponent<TalentDeckController>();
		deck.talentIconPrefab = icon;
		// DeckHolder moves from the panel to TalentsMenu, taking the deck with it.
		deck.transform.parent.parent = menuGo.transform;
		foreach (string name in new[] { "requiredText", "talentName", "talentDescription", "BuyGold", "Buy" })
			Label(name, deckGo).font = font;
		Wire(deck);
		deck.plusButton.name = "PlusButton";
		return panel;
	}

	static ListSlide2 Slide2(string name, GameObject parent, UIGrid grid)
	{
		ListSlide2 slide = Add<ListSlide2>(name, parent);
		slide.target = grid.transform;
		// Forces one item per line on the grid it pages.
		grid.maxPerLine = 1;
		slide.dotScroll = Add<DotScrollList>("Dots", slide.gameObject);
		slide.dotScroll.prefab = dot != null ? dot : dot = Prefab("Dot", p => p.AddComponent<UICheckbox>());
		return slide;
	}

	// The scores screen: friends and world boards and the maps tab, each tab button sending its name to ScoreMenuController.
	public static UIPanelController Scores(UIPanelManager manager)
	{
		UIPanelController panel = MenuScene.Panel("ScorePanel", manager);
		SceneTable.Slide(panel);
		GameObject go = panel.gameObject;
		ScoreController score = go.AddComponent<ScoreController>();
		ScoreMenuController tabs = go.AddComponent<ScoreMenuController>();
		score.uiPanelController = panel;
		score.FriendsRowPrefab = Prefab("ScoreRow", p =>
		{
			foreach (string label in new[] { "PlaceLabel", "NameLabel", "ScoreLabel" })
				Label(label, p);
			Sprite<UISprite>("CrownSprite", p);
			foreach (string bg in new[] { "Bg1", "Bg2", "Bg3" })
				Sprite<UISlicedSprite>(bg, p);
			Wire(p.AddComponent<ScoreFriendsRowController>()).shareSocialButtonController = Wire(Add<ShareSocialController>("ShareButton", p));
		});
		UIPanelController friends = Tab("Friends"), world = Tab("World"), maps = Tab("Maps");
		UITabControl tabControl = Tabs(go, friends, world, maps);
		// Each tab page clips to 800 by 400, as List's panels do.
		foreach (UIPanelController tab in new[] { friends, world, maps })
			tab.GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 800f, 400f);
		foreach (UITabControl.TabLink link in tabControl.tabs)
		{
			// Tab checkboxes also send OnClickTabHandler to the panel object, where both
			// ScoreController and ScoreMenuController sit.
			UIButtonMessage message = link.checkbox.gameObject.AddComponent<UIButtonMessage>();
			message.target = go;
			message.functionName = "OnClickTabHandler";
		}
		score.friendsTab = tabControl.tabs[0].checkbox;
		score.worldTab = tabControl.tabs[1].checkbox;
		score.mapsTab = tabControl.tabs[2].checkbox;
		// The map paging buttons sit on the panel but send to the maps page, where
		// MapScoreController is added below.
		score.prevMap = MessageButton("prevMap", go, maps.gameObject, "ShowPrevPage");
		score.nextMap = MessageButton("nextMap", go, maps.gameObject, "ShowNextPage");
		Wire(score);
		// The two grids read from the controller after Wire move into their tabs before Slide2
		// attaches paging to them.
		score.FriendsGridPanel.transform.parent = friends.transform;
		score.WorldGridPanel.transform.parent = world.transform;
		score.listSlideFriends = Slide2("FriendsSlide", friends.gameObject, score.FriendsGridPanel);
		score.listSlideWorld = Slide2("WorldSlide", world.gameObject, score.WorldGridPanel);
		score.mapScoreController = maps.gameObject.AddComponent<MapScoreController>();
		score.mapScoreController.scoreController = score;
		score.mapScoreController.modeButton = MessageButton("modeButton", maps.gameObject, maps.gameObject, "ModeSwitch");
		score.mapScoreController.MapScorePrefab = Prefab("MapScoreRow", p =>
		{
			p.AddComponent<UIPanel>();
			foreach (string label in new[] { "PlaceLabel", "NameLabel", "ScoreLabel" })
				Label(label, p);
			Sprite<UISprite>("CrownSprite", p);
		});
		Wire(score.mapScoreController);
		// Pages the grid read from MapScoreController, so it follows that controller's own Wire
		// call.
		score.mapScoreController.listSlideMaps = Slide2("MapsSlide", maps.gameObject, score.mapScoreController.NormalGridPanel);
		Wire(tabs);
		PanelButton("BackButton", go, manager, "PlayMenuPanel");
		return panel;
	}

	public static UIPanelController Achieves(UIPanelManager manager)
	{
		UIPanelController panel = MenuScene.Panel("AchievesPanel", manager);
		GameObject go = panel.gameObject;
		AchievesPanelController achieves = go.AddComponent<AchievesPanelController>();
		achieves.uiPanelController = panel;
		achieves.AchieveItemPrefab = Prefab("AchieveItem", p => Wire(p.AddComponent<AchieveItemController>()));
		achieves.AchieveCirclePagePrefab = Prefab("AchievePage", p => Wire(p.AddComponent<AchieveCirclePageController>()));
		achieves.AchieveLevelTitlePrefab = Prefab("AchieveLevelTitle", p => Add<UILabel>("Label", p));
		Wire(achieves);
		achieves.rightBtn.name = "RightButton";
		achieves.leftBtn.name = "LeftButton";
		foreach (UIGrid grid in new[] { achieves.allGridPanel, achieves.levelsGridPanel })
		{
			grid.gameObject.AddComponent<TweenPosition>().enabled = false;
			grid.gameObject.AddComponent<UITweenContainer>().vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = grid.gameObject } };
		}
		// Each switch gets an Image sprite that is both its own target and its settings
		// component's target.
		foreach (UIImageCheckbox box in new[] { achieves.switchAll, achieves.switchLevels })
			box.gameObject.AddComponent<UIImageCheckboxSettings>().target = box.target = Add<UISprite>("Image", box.gameObject);
		// Only the levels switch is cleared; the all switch keeps its state.
		achieves.switchLevels.isChecked = false;
		achieves.listSlideAll = Add<ListSlide2>("listSlideAll", go);
		achieves.listSlideAll.target = achieves.allGridPanel.transform;
		achieves.listSlideLevels = Add<ListSlide2>("listSlideLevels", go);
		achieves.listSlideLevels.target = achieves.levelsGridPanel.transform;
		Wire(Add<SliderPercentageController>("Progress", go));
		return panel;
	}

	// The rate-the-app panel the level map's entry chain opens when the profile's Rate flag is set.
	public static UIPanelController Rate(UIPanelManager manager)
	{
		UIPanelController panel = MenuScene.Panel("RatePanel", manager);
		RatePanelController rate = panel.gameObject.AddComponent<RatePanelController>();
		rate._panel = panel;
		Wire(rate);
		// The rate, don't-remind and later buttons' labels, read from the controller after Wire,
		// get localization keys 1, 2 and 3 in that order.
		rate.rateBtn.label.gameObject.AddComponent<UILocalize>().key = "#RATE_BUTTON1";
		rate.dontRemindBtn.label.gameObject.AddComponent<UILocalize>().key = "#RATE_BUTTON2";
		rate.laterBtn.label.gameObject.AddComponent<UILocalize>().key = "#RATE_BUTTON3";
		return panel;
	}

	// The encyclopedia: enemies, cards and story (heroes and comics) tabs, each item sending its tap to the controller.
	// The comics row's first child is its header, which the controller shows while a comic is unlocked.
	public static UIPanelController Encyclopedia(UIPanelManager manager)
	{
		UIPanelController panel = MenuScene.Panel("EncyclopediaPanel", manager);
		GameObject go = panel.gameObject;
		PanelEncyclopediaController encyclopedia = go.AddComponent<PanelEncyclopediaController>();
		UIPanelController enemy = Tab("Enemy"), card = Tab("Card"), story = Tab("Story");
		encyclopedia.tabControl = Tabs(go, enemy, card, story);
		// Each grid sits in its own draggable panel, whose reset component comes back through the
		// out parameter into the controller.
		encyclopedia.enemyGrid = Grid("enemyGrid", enemy.gameObject, out encyclopedia.enemyPanelResetter);
		encyclopedia.cardGrid = Grid("cardGrid", card.gameObject, out encyclopedia.cardPanelResetter);
		encyclopedia.storyGrid = Grid("storyGrid", story.gameObject, out encyclopedia.storyPanelResetter);
		Add<UIGrid>("Heroes", encyclopedia.storyGrid.gameObject);
		// Heroes and Comics live inside the story grid; ComicsHeader is Comics' first child
		// because nothing is added under Comics before it.
		Add<UISprite>("ComicsHeader", Add<UIGrid>("Comics", encyclopedia.storyGrid.gameObject).gameObject);
		encyclopedia.infoCardPos = Obj("infoCardPos", go).transform;
		encyclopedia.infoCardPrefab = Prefab("EncyclopediaInfoCard", p => { Obj("Card", p); Wire(p.AddComponent<InfoCardController>()).hideOnStart = false; });
		// The item prefabs differ in tap message and parts: plain items hold an IconTextField,
		// heroes a HeroIcon sprite, comics an Icon sprite and a Label.
		encyclopedia.ItemEncyclopedia = Item("ItemEncyclopedia", "TapElement", "IconTextField");
		encyclopedia.ItemEncyclopediaHero = Item("ItemEncyclopediaHero", "TapElementStoryHero", "HeroIcon");
		encyclopedia.ItemEncyclopediaComics = Item("ItemEncyclopediaComics", "TapElementStoryComics", "Icon", "Label");
		encyclopedia.comicsCard = Wire(Add<ComicsCardController>("comicsCard", go));
		// The button sits on the comics card but sends StartComics to the panel object.
		MessageButton("StartComics", encyclopedia.comicsCard.gameObject, go, "StartComics");
		PanelButton("BackButton", go, manager, "PlayMenuPanel");
		return panel;
	}

	static UIGrid Grid(string name, GameObject parent, out DragPanelReset resetter)
	{
		// A grid named by the argument inside a draggable panel of that name plus Panel, e.g.
		// enemyGrid in enemyGridPanel.
		UIDraggablePanel drag = Widget<UIDraggablePanel>(name + "Panel", parent, 0);
		resetter = drag.gameObject.AddComponent<DragPanelReset>();
		return Add<UIGrid>(name, drag.gameObject);
	}

	static GameObject Item(string name, string tap, params string[] parts)
	{
		// Every item takes taps through its collider, drags its panel and has a check and a lock
		// sprite; its UIButtonMessage sends the given tap name.
		return Prefab(name, p =>
		{
			p.AddComponent<BoxCollider>();
			p.AddComponent<UIDragPanelContents>();
			ItemEncyclopediaData data = p.AddComponent<ItemEncyclopediaData>();
			data.check = p.AddComponent<UICheckbox>();
			data.check.checkSprite = Add<UISprite>("Check", p);
			data.bm = p.AddComponent<UIButtonMessage>();
			data.bm.functionName = tap;
			data.iconLock = Add<UISprite>("Lock", p);
			// Parts are handled in order: Label adds a label only, IconTextField adds an
			// IconTextFieldController with the IconCharacter sprite inside, and any other part
			// becomes a sprite of that name. Each non-Label part sets iconCharacter, so the last
			// one wins, e.g. Icon for comics.
			foreach (string part in parts)
			{
				if (part == "Label")
					Label(part, p);
				else if (part == "IconTextField")
					data.iconCharacter = Add<UISprite>("IconCharacter", Wire(Add<IconTextFieldController>(part, p)).gameObject);
				else
					data.iconCharacter = Add<UISprite>(part, p);
			}
		});
	}

	// The context offer the entry chain opens for the profile's current offer: its bundle's cards, buy (billing) or collect.
	public static UIPanelController ContextOffer(UIPanelManager manager, InfoCardController info)
	{
		UIPanelController panel = MenuScene.Panel("ContextOfferPanel", manager);
		ContextOfferPanelController offer = panel.gameObject.AddComponent<ContextOfferPanelController>();
		// The offer's cards use the cached medium card prefab.
		offer.mediumCardPrefab = MenuCards.MediumCard();
		offer.infoCardController = info;
		offer.fxUsingCardPrefab = Prefab("FxUsingCard", p => p.AddComponent<TweenPosition>().enabled = false);
		Wire(offer);
		return panel;
	}

	// The friends strip on the play menu: the deck of friend cards (the player's own among them), its arrows and tweens,
	// which FriendsPanelController finds by name.
	public static void Friends(GameObject playMenu)
	{
		GameObject go = Obj("FriendsPanel", playMenu);
		go.AddComponent<UIPanel>();
		UITweenContainer opened = go.AddComponent<UITweenContainer>();
		// Nine position and three alpha tween entries, all left blank here.
		opened.vector3Tweens = Enumerable.Range(0, 9).Select(i => new UITweenContainer.TargetTweenVector3()).ToArray();
		opened.alfaTweens = Enumerable.Range(0, 3).Select(i => new UITweenContainer.TargetTweenColorAlfa()).ToArray();
		UICheckbox upDown = Add<UICheckbox>("UpDownButton", go);
		upDown.gameObject.AddComponent<BoxCollider>();
		Add<UISprite>("upArrowCheckbox", upDown.gameObject);
		Add<UISprite>("downArrowCheckbox", upDown.gameObject);
		Label("labelInTitle", go);
		Widget<UIButtonController>("SlideRight", go, 0);
		Widget<UIButtonController>("SlideLeft", go, 0);
		UITweenContainer mini = Add<UITweenContainer>("MiniTweenCont", go);
		// The mini container's one tween targets the friends panel object itself.
		mini.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = go } };
		FriendsPanelController friends = go.AddComponent<FriendsPanelController>();
		// The deck prefab nests the friend card prefab; each deck starts with an empty card list
		// and a grid of 76-wide cells.
		friends.friendsPanelPrefab = Prefab("FriendsDeck", p =>
		{
			FriendsDeckPanelController deck = Add<FriendsDeckPanelController>("FriendsDeckPanel", p);
			Add<UIGrid>("Grid", deck.gameObject).cellWidth = 76f;
			deck._deckCards = new System.Collections.Generic.List<FriendsDeckCard>();
			deck.deckCardPrefab = Prefab("FriendCard", c =>
			{
				c.AddComponent<BoxCollider>();
				c.AddComponent<UICheckbox>();
				Label("Label", c);
				// Each friend card gets a prize field, an avatar texture and a label before its
				// own controller is wired.
				Wire(Add<IconTextFieldController>("Prize", c));
				Add<UITexture>("Avatar", c);
				Wire(c.AddComponent<FriendsDeckCard>());
			});
			Wire(deck);
		});
	}
}
