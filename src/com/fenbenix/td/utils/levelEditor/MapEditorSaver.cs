/*
 * Static level-editor save entry points for a tile map and its groups.
 */
using UnityEngine;

namespace com.fenbenix.td.utils.levelEditor
{
	public class MapEditorSaver
	{
		public MapEditorSaver()
		{}
		
		public static void SaveTileMap(TiledMap3d map)
		{
			
		
		}
		
		public static void SaveGroupFromTileMap()
		{
		
		}
	}
}
