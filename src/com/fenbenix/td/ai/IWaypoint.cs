/*
 * Contract for a mediatable path point that carries its tile type, its index along the path, and
 * whether and by which entity it is occupied.
 */
using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.utils.render;

namespace com.fenbenix.td.ai
{
    public interface IWaypoint : IMediatable
    {
        TileTypes tileType { get; set; }
        int pathIndex { get; set; }
        bool occupied { get; set; }
        IGameEntity occupiedBy { get; set; }
    }
}
