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
		Obj("TutorialPrefab", Keep<TutorialManager>("TutorialManager").gameObject).AddComponent<BoxCollider>();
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
}
