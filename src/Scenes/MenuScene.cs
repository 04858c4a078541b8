/*
 * Builds the menu's UI tree under Root: GUICamera, the font, MenuInitPanel with its main and
 * secondary panel managers, and the info card the card screens share. The static fields are set
 * first because the helpers read them: Panel compares its manager with secondary, and LevelInfo
 * and TopPanel reach LevelSelect as main.panels[1]. The order of the two panel arrays is fixed,
 * since later lines and MenuModes take panels by index; MenuModes and MenuDaily then append more
 * panels to secondary.
 */
using System.Linq;
using UnityEngine;
using static SceneTable;
using static MenuWidgets;

// MenuScene: the UI root and camera, MenuInitPanel with its two panel managers, and each screen's view: its controller
// and the widgets it binds or finds by name.
public static class MenuScene
{
	static UIPanelManager main, secondary;
	static InfoCardController infoCard;

	public static void Build()
	{
		GameObject root = Obj("Root");
		root.AddComponent<UIRoot>();
		GameObject cam = Obj("GUICamera", root);
		cam.AddComponent<Camera>();
		cam.AddComponent<UICamera>();
		font = Add<UIFont>("Font", root);

		MenuInitPanel menu = Add<MenuInitPanel>("MenuInitPanel", cam);
		// The options dialog's credits button finds the main menu's manager at this path.
		main = menu.mainMenu = Add<UIPanelManager>("CreditsController", Obj("Credits", Obj("01_MainMenu_animation")));
		secondary = menu.secondaryMenu = Add<UIPanelManager>("SecondaryMenu", menu.gameObject);
		main.BackBtnImage = Sprite<UISprite>("BackButtonImage", main.gameObject);
		infoCard = MenuCards.InfoCard(cam);

		// Clears the cached card and slot prefabs, and with Reset the dot prefab, so this build
		// makes its own instead of reusing ones from an earlier build.
		MenuCards.mediumCard = MenuCards.deckSlot = null;
		MenuScreens.Reset();
		// Index matters: 1 is LevelSelect and 4 is Scores, read below and by MenuModes; this array
		// has to be assigned before LevelInfo in the next line looks up LevelSelect.
		main.panels = new[] { PlayMenu(), LevelSelect(), MenuScreens.Achieves(main), Credits(), MenuScreens.Scores(main), MenuScreens.Encyclopedia(main) };
		// Index 0 is LevelInfo and 1 is LevelUp, read just below; ContextOfferPanel is found later
		// by name rather than by index.
		secondary.panels = new[] { LevelInfo(), MenuScreens.LevelUp(secondary), MenuScreens.Collection(secondary, infoCard), MenuScreens.Shop(secondary, infoCard),
			MenuScreens.Forge(secondary, infoCard), MenuScreens.Talents(secondary), MenuScreens.Rate(secondary),
			MenuScreens.ContextOffer(secondary, infoCard) };
		main.panels[1].GetComponent<LevelSelectPanelController>().levelUpPanelController = secondary.panels[1].GetComponent<LevelUpPanelController>();
		main.panels[4].GetComponent<ScoreController>().levelInfoController = secondary.panels[0].GetComponent<LevelInfoPanelController>().levelInfo;
		MenuModes.Build(main, secondary, infoCard);
		MenuDaily.Build(secondary, infoCard);
		// First throws if no secondary panel has that name; Panel names each panel's object after
		// its first argument, so this finds ContextOffer's panel.
		Wire(Add<FirstBuyController>("FirstBuy", main.panels[1].gameObject)).contextPanel = secondary.panels.First(p => p.name == "ContextOfferPanel");
		TopPanel(cam);
		ServerParts.StatusButton(cam);
		BackButtons(cam);
		MenuSocial.Build(main, secondary, menu);
		HintManager hints = Add<HintManager>("HintManager", cam);
		hints.lockArray = new LockVisibleArray[0];
		Wire(hints);
		hints.tint.gameObject.AddComponent<BoxCollider>();
		hints.tint.gameObject.AddComponent<UITweenContainer>();
	}

	static void BackButtons(GameObject parent)
	{
		// _quitButton is read once Wire has returned, then gets the quit behaviour and the name
		// QuitButton.
		com.fenbenix.td.gui.BackButtonsController back = Wire(Add<com.fenbenix.td.gui.BackButtonsController>("BackButtons", parent));
		back._quitButton.gameObject.AddComponent<QuitGameButtonController>();
		back._quitButton.name = "QuitButton";
	}

	/// <summary>
	/// Every panel made here deactivates on dismiss, and only those under the secondary manager get
	/// a CloseButton sending Close to the panel's own object.
	/// </summary>
	internal static UIPanelController Panel(string name, UIPanelManager manager)
	{
		UIPanelController panel = Add<UIPanelController>(name, manager.gameObject);
		panel.gameObject.AddComponent<UIPanel>();
		panel.deactivateOnDismiss = true;
		// A secondary panel closes over the main one; a main panel is left by Back or another main panel.
		if (manager == secondary)
			MessageButton("CloseButton", panel.gameObject, panel.gameObject, "Close");
		return panel;
	}

	static UIPanelController PlayMenu()
	{
		UIPanelController panel = Panel("PlayMenuPanel", main);
		PlayMenuController play = Wire(panel.gameObject.AddComponent<PlayMenuController>());
		GameObject go = panel.gameObject;
		MessageButton("PlayButton", go, go, "PlayButtonClick");
		MessageButton("OptionsButton", go, go, "OptionsClickHandler");
		MessageButton("ExitButton", go, go, "ExitClickHandler");
		PanelButton("AchievesButton", go, main, "AchievesPanel", "PlayMenuPanel");
		play.scoreButtonChangePanel = PanelButton("ScoreButton", go, main, "ScorePanel", "PlayMenuPanel");
		PanelButton("encyclopediaButton", go, main, "EncyclopediaPanel", "PlayMenuPanel");
		MenuScreens.Friends(go);
		return panel;
	}

	static UIPanelController Credits()
	{
		UIPanelController panel = Panel("CreditsPanel", main);
		CreditsViewController credits = panel.gameObject.AddComponent<CreditsViewController>();
		credits.panelController = panel;
		credits.container = Obj("Container", panel.gameObject).transform;
		credits.backButton = PanelButton("BackButton", panel.gameObject, main, "PlayMenuPanel").gameObject;
		// The section prefab carries its own name-label prefab, and both label with the menu font.
		credits.SectionPrefab = Prefab("CreditSection", p =>
		{
			CreditSectionController section = p.AddComponent<CreditSectionController>();
			section.sectionLabel = Label("Title", p);
			section.sectionLabel.font = font;
			section.NameLabelPrefab = Prefab("CreditName", n => n.AddComponent<UILabel>().font = font);
		});
		return panel;
	}

	static UIPanelController LevelSelect()
	{
		UIPanelController panel = Panel("LevelSelectPanel", main);
		GameObject go = panel.gameObject;
		LevelSelectPanelController select = go.AddComponent<LevelSelectPanelController>();
		select.panel = panel;
		select.secondaryMenu = secondary;
		select.map = Map(go);
		Wire(select);
		PanelButton("talentButton", go, secondary, "TalentsPanel");
		PanelButton("shopButton", go, secondary, "ShopPanel");
		PanelButton("colletionButton", go, secondary, "CollectionPanel");
		PanelButton("fuseButton", go, secondary, "ForgePanel");
		// MenuModes later swaps the controller's gameMode for the first child UIButtonMessage
		// whose function is ModeSwitch, and destroys the old one; this button sends ModeSwitch.
		MessageButton("gameMode", go, go, "ModeSwitch");
		PanelButton("MenuButton", go, main, "PlayMenuPanel", "LevelSelectPanel");
		return panel;
	}

	static LevelSelectMap Map(GameObject parent)
	{
		UIDraggablePanel drag = Widget<UIDraggablePanel>("MapPanel", parent, 0);
		LevelSelectMap map = Add<LevelSelectMap>("Map", drag.gameObject);
		map.draggablePanel = drag;
		GameObject pointPrefab = Prefab("LevelPoint", go =>
		{
			go.AddComponent<BoxCollider>();
			LevelPointControl point = go.AddComponent<LevelPointControl>();
			point.button = go.AddComponent<UIButtonWithImageController>();
			Wire(point.button, 0);
			Wire(point);
		});
		GameObject dot = Prefab("WayDot", go => go.AddComponent<UISprite>());
		// Six fixed places, Level01 to Level06, share one point prefab and one dot prefab;
		// MenuModes adds the survival, event and arena places with the same prefabs.
		foreach (string key in new[] { "Level01", "Level02", "Level03", "Level04", "Level05", "Level06" })
		{
			LevelPointPlace place = Add<LevelPointPlace>(key + "Place", map.gameObject);
			place.levelKey = key;
			place.levelPointPrefab = pointPrefab;
			place.dotPrefab = dot;
			place.map = map;
			place.useNewLevelAnim = false;
		}
		// Eight slot objects, four per key, named key_01 to key_04; MenuModes reparents each under
		// the place named by the text before its last underscore plus Place, so Level02_03 goes
		// under Level02Place.
		map.randomLevelPositions = new[] { "Level01", "Level02" }.SelectMany(key => Enumerable.Range(1, 4).Select(i =>
			new LevelSelectMap.RandomLevelPos(key + "_" + i.ToString("00"), Obj(key + "_" + i.ToString("00"), map.gameObject).transform))).ToArray();
		foreach (string name in new[] { "normalRandom", "mediumRandom", "hardRandom", "survivalRandom" })
		{
			RandomLevelController random = Add<RandomLevelController>(name, map.gameObject);
			random.wayDotPrefab = dot;
			random.gameObject.AddComponent<BoxCollider>();
			random.button = random.gameObject.AddComponent<UIButtonWithImageController>();
			Wire(random.button, 0);
			Wire(random);
			// Reflection sets the LevelSelectMap field named like the object, so each name in the
			// loop must match a public instance field; otherwise GetField returns null and
			// SetValue throws.
			typeof(LevelSelectMap).GetField(name).SetValue(map, random);
		}
		return Wire(map);
	}

	static UIPanelController LevelInfo()
	{
		UIPanelController panel = Panel("LevelInfoPanel", secondary);
		GameObject go = panel.gameObject;
		LevelInfoPanelController info = go.AddComponent<LevelInfoPanelController>();
		info.panel = panel;
		Slide(panel);
		// Reads main.panels[1], so this runs only after the main array is assigned, as Build's
		// order keeps.
		info.parentPanel = main.panels[1];
		info.map = main.panels[1].GetComponent<LevelSelectPanelController>().map;
		info.infoCardController = infoCard;
		info.levelInfo = Add<LevelInfoController>("LevelInfo", go);
		info.levelInfo.gameObject.AddComponent<PositionMover>();
		info.levelInfo.enemies = Wire(Add<IconEnemiesController>("enemies", info.levelInfo.gameObject));
		info.levelInfo.enemies.waveIconPrefab = Prefab("WaveIcon", p => Wire(p.AddComponent<WaveIconController>()));
		info.levelInfo.arenaMiniGame = Wire(Add<ArenaMiniGameManager>("ArenaMiniGame", go));
		info.levelInfo.arenaMiniGame.cardsFolderAnim.vector3Tweens = Enumerable.Range(0, 5).Select(i => new UITweenContainer.TargetTweenVector3()).ToArray();
		info.levelInfo.arenaMiniGame.MediumCardPrefab = MenuCards.MediumCard();
		info.levelInfo.arenaMiniGame.SecretCardPatchPrefab = Prefab("SecretCardPatch", p => Wire(p.AddComponent<SecretCardPatchPrefabController>()));
		info.levelInfo.arenaMiniGame.infoCardController = infoCard;
		Wire(info.levelInfo);
		// The first achievement's button moves aside for a second one (Move, MoveBack).
		info.levelInfo.achieve1.gameObject.AddComponent<PositionMover>();
		// The level info panel gets its own deck view, which makes the shared slot prefab first if
		// it is not cached.
		info.deckPanel = MenuCards.DeckView(go);
		return panel;
	}

	static void TopPanel(GameObject parent)
	{
		GameObject go = Obj("TopPanel", parent);
		go.AddComponent<UIPanel>();
		TopPanelController top = go.AddComponent<TopPanelController>();
		top.secondaryMenu = secondary;
		// Tied to LevelSelect through its index 1 in the main array.
		top.panelController = main.panels[1];
		Wire(top);
	}
}
