/*
 * Builds the battle scene in code. It creates the session managers, then a HUD root with its GUI
 * camera and a panel manager whose panels array fixes their indices. It then adds the tower
 * upgrade menu, the in-play widgets (controls, wallet, waves and the two card decks), the
 * notifications and the camera setup. Reward and end-game controllers are linked to each other
 * before the panels array is built and passed on to MenuModes.HUD.
 */
using UnityEngine;
using com.fenbenix.td.core;
using static SceneTable;
using static PrefabsHUD;

// HUDScene: the session's managers and the battle HUD (panels 0 start, 1 in play, 2 end game, 3 empty, 4 reward,
// 5 loot, 6 defeat), with the widgets the session controllers bind.
public static class HUDScene
{
	public static void Build()
	{
		Obj("_Enchants");
		Prefabs.Register();
		Add<GameManager>("GameManager");
		Add<WavesManager>("WavesManager");
		Add<MapManager>("MapManager").tilePrefab = Library.Instance.GetMapObjectByName("FieldTilePrefab");
		Obj("_Bullets");
		Obj("_Upgrades");

		GameObject root = Obj("HUDRoot");
		root.AddComponent<UIRoot>();
		GameObject cam = Obj("GUICamera", root);
		cam.AddComponent<Camera>();
		cam.AddComponent<UICamera>();

		GameObject hud = Obj("HUD", cam);
		UIPanelManager panels = hud.AddComponent<UIPanelManager>();
		// Index 3 is PANEL_Empty in the array built below, so nothing shows until a controller
		// switches panels.
		panels.initPanelIndex = 3;
		UIPanelController start = Panel("PANEL_Start", hud);
		Message("StartButton", start.gameObject, hud, "StartGameButtonHandler");
		UIPanelController play = Panel("PANEL_InPlay", hud);
		// The in-play panel stays active when it is dismissed, unlike the end-game panel set just
		// below.
		play.deactivateOnDismiss = false;
		EndGamePanelController end = Add<EndGamePanelController>("PANEL_EndGame", hud);
		end.gameObject.AddComponent<UIPanel>();
		end.deactivateOnDismiss = true;
		UIPanelController reward = Panel("PANEL_Reward", hud);
		// The panel slides out, so its continue action runs once the manager's change is over.
		Slide(reward);
		SessionRewardPanelController rewards = reward.gameObject.AddComponent<SessionRewardPanelController>();
		rewards.panel = reward;
		rewards.infoCard = Fill(Add<InfoCardController>("InfoCard", reward.gameObject));
		// The reward card stays visible rather than hiding when it starts.
		rewards.infoCard.hideOnStart = false;
		// The end panel holds the reward controller, so both exist before the panels array refers
		// to them.
		end.rewardPanel = rewards;
		end.replayButton = Message("ReplayButton", end.gameObject, end.gameObject, "OnReplayButton").gameObject;
		Message("NextButton", end.gameObject, end.gameObject, "OnNextButton");
		end.x2Button = Message("x2Button", end.gameObject, end.gameObject, "OnX2Button").gameObject;
		end.shareButton = Fill(Message("shareButton", end.gameObject, end.gameObject, "OnShareButton").gameObject.AddComponent<ShareButtonController>());
		end.star1FX = Add<UIFXComponent>("star1FX", end.gameObject);
		end.star2FX = Add<UIFXComponent>("star2FX", end.gameObject);
		end.star3FX = Add<UIFXComponent>("star3FX", end.gameObject);
		foreach (UIFXComponent fx in new[] { end.star1FX, end.star2FX, end.star3FX })
			fx.fxs = new UIFXS[0];
		Fill(end);
		UIPanelController defeat = Panel("PANEL_Defeat", hud);
		SessionDefeatPanelController defeats = defeat.gameObject.AddComponent<SessionDefeatPanelController>();
		Message("RestartButton", defeat.gameObject, defeat.gameObject, "OnReplayClick");
		Message("ContinueButton", defeat.gameObject, defeat.gameObject, "OnContinueClick");
		Fill(defeats);
		// The order here sets every panel index, initPanelIndex included; reordering the array
		// changes which panel each index opens.
		panels.panels = new[] { start, play, end, Panel("PANEL_Empty", hud), reward, Panel("PANEL_Loot", hud), defeat };
		MenuModes.HUD(panels, rewards);

		SessionTowerMenuUIPanelController menu = Add<SessionTowerMenuUIPanelController>("TowerUpgradePanel", hud);
		GameObject m = menu.gameObject;
		m.AddComponent<UIPanel>();
		m.AddComponent<UITweenContainer>();
		// The menu's buttons send their messages to the menu's own object.
		UIButtonMessage sell = Message("SellButton", m, m, "SellTowerButtonHandler");
		Label("SellLabel", sell.gameObject);
		Sprite<UISprite>("Icon", sell.gameObject);
		Sprite<UISprite>("LockSprite", m);
		UIButtonMessage upgrade = Message("UpgradeButton", m, m, "UpgradeButtonHandler");
		upgrade.gameObject.AddComponent<PadControllerClick>();
		Label("UpgradeLabel", upgrade.gameObject);
		Label("MaxLabel", upgrade.gameObject);
		Sprite<UISprite>("IconX2", upgrade.gameObject);
		Add<AutoTweener>("Splash", m);
		GameObject towerInfo = Obj("InfoPanel", m);
		towerInfo.AddComponent<UIPanel>();
		towerInfo.AddComponent<UITweenContainer>();
		for (int i = 1; i <= 3; i++)
			Label("Label", Obj("param" + i, towerInfo));
		Obj("BackgroundPanel", towerInfo);
		for (int i = 1; i <= 5; i++)
			TextField("abilityItem" + i, towerInfo);
		Checkbox("InfoButton", m, false);
		Fill(menu);
		hud.AddComponent<SessionHUDController>();

		GameObject p = play.gameObject;
		SessionControlsPanelController controls = Add<SessionControlsPanelController>("ControlsPanel", p);
		Checkbox("PauseButton", controls.gameObject, false);
		Checkbox("SpeedButton", controls.gameObject, false);
		Checkbox("SettingsButton", controls.gameObject, false);
		Checkbox("InfoButton", controls.gameObject, false);
		// One wave icon object serves both the level info and the timeline's icon prefab.
		GameObject waveIcon = WaveIcon();
		controls.SessionLevelInfoPrefab = LevelInfo(waveIcon);
		// The hints panel is only built when a TutorialManager exists and has none yet, so later
		// builds keep the first one.
		if (null != TutorialManager.Instance && null == TutorialManager.Instance.SessionHintsPanelPrefab)
			TutorialManager.Instance.SessionHintsPanelPrefab = SessionHints();

		SessionInfoPanelController wallet = Add<SessionInfoPanelController>("InfoPanel", p);
		Label("PrimesLabel", wallet.gameObject);
		Label("LivesLabel", wallet.gameObject);
		Sprite<UISprite>("PrimeFX", wallet.gameObject);
		Sprite<UISprite>("LiveFX", wallet.gameObject);

		SessionWavesInfoPanelController waves = Add<SessionWavesInfoPanelController>("WavesPanel", p);
		UIButtonWithImageController call = Button<UIButtonWithImageController>("CallWaveButton", waves.gameObject);
		call.image = Sprite<UISprite>("Image", call.gameObject, "waveIco");
		call.gameObject.AddComponent<UIImageButton>().target = call.image;
		TextField("CallWaveBonus", waves.gameObject).gameObject.AddComponent<UITweenContainer>();
		waves.wavesTimeLine = Add<WavesTimeLine>("WavesTimeLine", waves.gameObject);
		waves.wavesTimeLine.waveIconPrefab = waveIcon;
		waves.wavesTimeLine.hintLabel = Label("HintLabel", waves.gameObject);
		waves.stageTimeLabel = Label("StageTimeLabel", waves.gameObject);
		waves.wavesLabel = Label("WavesLabel", waves.gameObject);
		// The panel and its timeline share one hint label.
		waves.hintLabel = waves.wavesTimeLine.hintLabel;

		DeckPanelController deck = Add<DeckPanelController>("DeckPanel", p);
		GameObject card = DeckCard();
		deck.infoCardController = Fill(Add<InfoCardController>("InfoCard", deck.gameObject));
		foreach (CardCategories category in new[] { CardCategories.Magic, CardCategories.Tower })
		{
			// The names come from the enum, giving MagicDeck and TowerDeck, and both use the same
			// card prefab.
			SessionDeckUIPanelController slots = Add<SessionDeckUIPanelController>(category + "Deck", deck.gameObject);
			slots.cardsCategory = category;
			slots.deckCardPrefab = card;
			Add<UIGrid>("Cards", slots.gameObject);
			Obj("Background", slots.gameObject).AddComponent<BoxCollider>();
		}

		Notifications(cam);
		Add<NotificationManager>("NotificationManager");
		Obj("CamContainer");
		Camera main = Camera.main;
		// The camera's animation parts are added only when a main camera exists and lacks an
		// AnimatorComponent, so building again does not add them twice.
		if (main != null && main.GetComponent<AnimatorComponent>() == null)
		{
			main.gameObject.AddComponent<Animation>();
			main.gameObject.AddComponent<AnimatorComponent>();
		}
		Add<CameraManager>("CameraManager");
	}
}
