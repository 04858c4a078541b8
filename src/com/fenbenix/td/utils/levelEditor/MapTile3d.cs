/*
 * Component marking a GameObject as a map tile with a numeric ID and a tile type, Terrain by
 * default.
 */
using UnityEngine;
using com.fenbenix.td.core;

namespace com.fenbenix.td.utils.levelEditor
{
	public class MapTile3d : MonoBehaviour
	{
		public int ID;
		public TileTypes TileType = TileTypes.Terrain;

		public MapTile3d()
		{
		}
	}
}
