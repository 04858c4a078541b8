using UnityEngine;
using static SceneTable;

// HUDScene: the session's managers (the HUD and the battle come with their own issues).
public static class HUDScene
{
	public static void Build()
	{
		GameObject root = Obj("HUDRoot");
		root.AddComponent<UIRoot>();
		GameObject cam = Obj("Camera", root);
		cam.AddComponent<Camera>();
		cam.AddComponent<UICamera>();

		Add<GameManager>("GameManager").gameObject.AddComponent<ModifierComponent>();
		Add<WavesManager>("WavesManager");
		Add<MapManager>("MapManager");
		Add<NotificationManager>("NotificationManager");
	}
}
