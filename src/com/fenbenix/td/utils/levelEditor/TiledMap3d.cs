/*
 * Collects the GroupTile3d or MapTile3d components on this object and all its descendants into a
 * new list on each call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.fenbenix.td.utils.levelEditor
{
	public class TiledMap3d : MonoBehaviour
	{
		public TiledMap3d()
		{}

		public List<GroupTile3d> GetTileGroupInTileMap()
		{
			List<GroupTile3d> tileGroups = new List<GroupTile3d>();
			// GetComponentsInChildren includes this GameObject itself and by default skips
			// inactive children.
			foreach ( GroupTile3d tileGroup in transform.GetComponentsInChildren<GroupTile3d>())
			{
				tileGroups.Add( tileGroup );
			}
			return tileGroups;
		}

		public List<MapTile3d> GetTileInTileMap()
		{
			List<MapTile3d> tiles = new List<MapTile3d>();
			foreach ( MapTile3d tile in transform.GetComponentsInChildren<MapTile3d>())
			{
				tiles.Add( tile );
			}
			return tiles;
		}
	}
}
