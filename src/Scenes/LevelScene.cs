using UnityEngine;
using static SceneTable;

// Level01, loaded additively over HUDScene: the holders LevelManager switches on (the map comes from the level's data).
public static class LevelScene
{
	public static void Build()
	{
		Obj("Static");
		Obj("_Lights");
		Obj("_Cameras");
	}
}
