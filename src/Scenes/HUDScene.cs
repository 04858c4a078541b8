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
		GameObject tile = Obj("FieldTilePrefab");
		tile.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		tile.AddComponent<MeshRenderer>();
		tile.AddComponent<BoxCollider>();
		tile.AddComponent<ModifierComponent>();
		tile.AddComponent<FieldTileEntity>();
		EngineHost.RegisterResource("Prefabs/Entities/MapObjects/FieldTilePrefab", tile);
		Add<MapManager>("MapManager").tilePrefab = tile;
		Add<NotificationManager>("NotificationManager");
	}
}
