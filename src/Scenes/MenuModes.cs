using System.Linq;
using UnityEngine;
using static SceneTable;
using static MenuWidgets;

// The other game modes' views: the loot mini-game (menu and HUD), and the map's mode button.
public static class MenuModes
{
	public static void Build(UIPanelManager main, UIPanelManager secondary, InfoCardController info)
	{
		LevelSelectPanelController select = main.panels[1].GetComponent<LevelSelectPanelController>();
		GameObject pad = select.gameMode.gameObject;
		select.gameMode = select.transform.GetComponentsInChildren<UIButtonMessage>(true).First(m => m.functionName == "ModeSwitch").transform;
		Object.DestroyImmediate(pad);
		// The survival, event and arena points: a survival place reads the survival statistics of its key, an event place
		// (named by its event) the event or, for an arena key, the arena ones.
		LevelPointPlace level01 = select.map.GetComponentInChildren<LevelPointPlace>();
		foreach (string[] point in new[] { new[] { "Survival01", null }, new[] { "Event01", "paidLevel1" }, new[] { "Arena01", "arenaLevel1" } })
		{
			LevelPointPlace place = Add<LevelPointPlace>(point[0] + "Place", select.map.gameObject);
			place.levelKey = point[0];
			place.survival = point[1] == null;
			place.eventName = point[1];
			place.levelPointPrefab = level01.levelPointPrefab;
			place.dotPrefab = level01.dotPrefab;
			place.map = select.map;
			place.useNewLevelAnim = false;
		}
		// The event button: shown with its countdown while a paid or arena event runs, it opens that event's level.
		EventButtonController events = Add<EventButtonController>("EventButton", select.gameObject);
		events.gameObject.AddComponent<BoxCollider>();
		events.timer = Label("timer", events.gameObject);
		events.background = Sprite<UISprite>("background", events.gameObject);
		events.icon = Sprite<UISprite>("icon", events.gameObject);
		events.glow = Sprite<UISprite>("glow", events.gameObject);
		events.fxGold = Add<ParticleSystem>("fxGold", events.gameObject);
		Private(select, "_eventButton", events);
		// A satellite hangs from the level point whose place holds its slot.
		foreach (LevelSelectMap.RandomLevelPos slot in select.map.randomLevelPositions)
			slot.transform.parent = select.map.transform.Find(slot.key.Substring(0, slot.key.LastIndexOf('_')) + "Place");
		// A patch's hover reset fades its block's panel.
		ArenaMiniGameManager arena = secondary.panels[0].GetComponent<LevelInfoPanelController>().levelInfo.arenaMiniGame;
		arena.SecretCardPatchPrefab.GetComponent<SecretCardPatchPrefabController>().block.gameObject.AddComponent<UIPanelAlpha>();
		// The map's entry chain hands a level's reward cards left in the buffer to the reward panel.
		UIPanelController reward = MenuScene.Panel("PANEL_Reward", secondary);
		SessionRewardPanelController rewards = reward.gameObject.AddComponent<SessionRewardPanelController>();
		rewards.panel = reward;
		rewards.infoCard = PrefabsHUD.Fill(Add<InfoCardController>("InfoCard", reward.gameObject));
		rewards.infoCard.hideOnStart = false;
		secondary.panels = secondary.panels.Append(reward).ToArray();
		// The loot a bought booster or chest opens; its won cards go on to the reward panel.
		UIPanelController loot = MenuScene.Panel("LootMiniGame", secondary);
		LootGame(loot, info).rewardPanel = rewards;
		secondary.panels = secondary.panels.Append(loot).ToArray();
	}

	// The HUD's loot panel: random levels and survival stages end there.
	public static void HUD(UIPanelManager panels, SessionRewardPanelController rewards)
	{
		// The opened card shows on the loot panel's own card view (the reward panel's is inactive while the loot is up).
		LootGame(panels.panels[5], PrefabsHUD.Fill(Add<InfoCardController>("InfoCard", panels.panels[5].gameObject))).rewardPanel = rewards;
		// Event and arena levels count their stages' waves in the play panel.
		SessionEventLevelController stages = Add<SessionEventLevelController>("EventLevelPanel", panels.panels[1].gameObject);
		stages.panel = stages.gameObject.AddComponent<UIPanel>();
		stages.collectedLabel = Label("collectedLabel", stages.gameObject);
		stages.wavesLabel = Label("wavesLabel", stages.gameObject);
		stages.fxNewReward = Add<ParticleSystem>("fxNewReward", stages.gameObject);
	}

	// The loot mini-game on a panel: its cards folder, card, patch and placeholder templates, and the reward rows it fills.
	public static LootMiniGameManager LootGame(UIPanelController panel, InfoCardController info)
	{
		GameObject go = panel.gameObject;
		panel.deactivateOnDismiss = true;
		LootMiniGameManager loot = go.AddComponent<LootMiniGameManager>();
		loot.pan = panel;
		loot.infoCardController = info;
		// The panel slides in and out, so it is still up when an answer comes back as it leaves.
		Slide(panel);
		loot.SmallInfoCardItemPrefab = MenuCards.MediumCard();
		loot.SecretCardPatchPrefab = Prefab("LootPatch", p =>
		{
			p.AddComponent<BoxCollider>();
			SecretCardPatchPrefabController patch = Wire(p.AddComponent<SecretCardPatchPrefabController>());
			patch.block.gameObject.AddComponent<UIPanelAlpha>();
		});
		loot.FxUsingCard = Prefab("LootFx", p => p.AddComponent<TweenPosition>().enabled = false);
		loot.CardsFolderPrefab = Prefab("LootCards", p =>
		{
			GameObject folder = Obj("Panel", p);
			folder.AddComponent<UIPanel>();
			UIGrid grid = Add<UIGrid>("Grid", folder);
			grid.cellWidth = 160f;
			grid.gameObject.AddComponent<UITweenContainer>().vector3Tweens = Enumerable.Range(0, 12).Select(i => new UITweenContainer.TargetTweenVector3()).ToArray();
		});
		loot.PlaceHolderPrefab = Prefab("LootPlace", p => Add<UISlicedSprite>("Frame", p));
		Wire(loot);
		Label("Label", loot._button.gameObject);
		foreach (Transform row in new[] { loot.levelRewardPanel, loot.bonusRewardPanel, loot.levelResultPanel, loot.playerSilverRewardPanel })
		{
			foreach (string name in new[] { "silver_Label", "exp_Label" })
				Label(name, row.gameObject).gameObject.AddComponent<LabelGainingValue>();
			Add<UISprite>("exp", row.gameObject);
			Add<UISlicedSprite>("bg", row.gameObject);
		}
		loot.bgFonSprite.AddComponent<UIPanel>();
		// One more booster: the offer shows and hides with its own button.
		GameObject button = ((Component)typeof(LootMiniGameManager).GetField("_byMoreButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(loot)).gameObject;
		Private(loot, "_byMoreController", Wire(button.AddComponent<BuyMoreBoostersController>()));
		return loot;
	}
}
