using UnityEngine;
using static SceneTable;

// Level01, loaded additively over HUDScene: the holders LevelManager switches on and the ground the battle camera looks at (the map comes from the level's data).
public static class LevelScene
{
	public static void Build()
	{
		GameObject ground = Obj("Ground", Obj("Static"));
		ground.layer = LayerMask.NameToLayer("CameraController");
		ground.AddComponent<BoxCollider>().size = new Vector3(2000f, 1f, 2000f);
		Obj("_Lights");
		Obj("_Cameras");
	}
}
