using UnityEngine;
using static SceneTable;

// MenuScene: the UI root and camera, and MenuInitPanel with its two panel managers (the screens come with their own issues).
public static class MenuScene
{
	public static void Build()
	{
		GameObject root = Obj("Root");
		root.AddComponent<UIRoot>();
		GameObject cam = Obj("GUICamera", root);
		cam.AddComponent<Camera>();
		cam.AddComponent<UICamera>();

		MenuInitPanel menu = Add<MenuInitPanel>("MenuInitPanel", cam);
		menu.mainMenu = Add<UIPanelManager>("MainMenu", menu.gameObject);
		menu.mainMenu.panels = new[] { Panel("LevelSelectPanel", menu.mainMenu.gameObject) };
		menu.secondaryMenu = Add<UIPanelManager>("SecondaryMenu", menu.gameObject);
		menu.secondaryMenu.panels = new UIPanelController[0];
	}

	static UIPanelController Panel(string name, GameObject parent)
	{
		UIPanelController panel = Add<UIPanelController>(name, parent);
		panel.gameObject.AddComponent<UIPanel>();
		return panel;
	}
}
