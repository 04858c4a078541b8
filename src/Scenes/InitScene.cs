using UnityEngine;
using com.fenbenix.td.social;
using static SceneTable;

// InitScene: the managers the menu and the levels use; LevelManager carries the main camera through the later loads.
public static class InitScene
{
	public static void Build()
	{
		LevelManager levelManager = Keep<LevelManager>("LevelManager");
		GameObject cam = Obj("Main Camera", levelManager.gameObject);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();

		Keep<AudioManager>("AudioManager").gameThemeList = new[] { new GameMusicLib { levelKey = "Main_menu" }, new GameMusicLib { levelKey = "Level01" } };
		AtlasSwitcher atlases = Add<AtlasSwitcher>("AtlasSwitcher", levelManager.gameObject);
		atlases.atlasReferences = new UIAtlas[0];
		atlases.fontsReferences = new UIFont[0];
		ComicsScene.Atlases(atlases);
		Keep<SyncManager>("SyncManager");
		TutorialOverlay(Obj("TutorialPrefab", Keep<TutorialManager>("TutorialManager").gameObject));
		Keep<PadControllerManager>("PadControllerManager");
		PlatformParts.Init();
		Keep<MonetizationManager>("MonetizationManager");
		Keep<FacebookManager>("FacebookManager");

		AchieveHintsManager hints = Keep<AchieveHintsManager>("AchieveHintsManager");
		// The earned achievement pops up on the manager's own panel.
		hints.gameObject.AddComponent<UIPanel>();
		hints._animation = hints.gameObject.AddComponent<UITweenContainer>();
		hints._animation.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3(), new UITweenContainer.TargetTweenVector3() };
		hints._animation.alfaTweens = new[] { new UITweenContainer.TargetTweenColorAlfa(), new UITweenContainer.TargetTweenColorAlfa() };
		GameObject item = Obj("AchieveItem");
		hints.achieveController = MenuWidgets.Wire(item.AddComponent<AchieveItemController>());
		EngineHost.RegisterResource("Prefabs/AchieveItem", item);
	}

	// TutorialPrefab, the tutorial's overlay: its blocking collider, and what TutorialPanelController finds by name: the two tint
	// sprites (drawn through their meshes), the screen anchors, the hint dialog with its button, the skip button, the arrow and
	// the click-here label. The buttons send their messages to the controller.
	static void TutorialOverlay(GameObject prefab)
	{
		prefab.AddComponent<BoxCollider>();
		prefab.AddComponent<UIPanel>();
		TutorialPanelController overlay = prefab.AddComponent<TutorialPanelController>();
		overlay.tintMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
		// The sliced tint reads its frame's rects and texture from the atlas: a blank one holds that sprite.
		UIAtlas atlas = Add<UIAtlas>("TutorialAtlas", prefab);
		atlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored")) { mainTexture = new Texture2D(1, 1) };
		atlas.spriteList.Add(new UIAtlas.Sprite { name = "tutorial_frame" });
		foreach (UISprite tint in new[] { Sprite<UISprite>("TutorialMid", prefab), Sprite<UISlicedSprite>("TutorialMidRect", prefab, "tutorial_frame") })
		{
			tint.atlas = atlas;
			tint.enabled = false;
		}
		Label("TutorialTopAnchor", prefab).enabled = false;
		Label("TutorialRightAnchor", prefab).enabled = false;
		GameObject hint = Obj("TutorialHint", prefab);
		Sprite<UISlicedSprite>("TutorialHintBG", hint);
		Label("TutorialHintLabel", hint).font = MenuWidgets.font;
		Sprite<UISprite>("TutorialHintIcon", hint);
		Sprite<UISprite>("TutorialImage", hint);
		GameObject hintButton = MenuWidgets.MessageButton("TutorialHintButton", hint, prefab, "OnHintButton");
		Label("Label", hintButton, "#OK").font = MenuWidgets.font;
		Sprite<UISlicedSprite>("Background", hintButton);
		GameObject skip = MenuWidgets.MessageButton("TutorialSkipButton", prefab, prefab, "OnSkip");
		Label("Label", skip).font = MenuWidgets.font;
		Sprite<UISlicedSprite>("Background", skip);
		Add<UIPanel>("ArrowPanel", prefab);
		Label("TutorialClickHere", prefab).font = MenuWidgets.font;
	}
}
