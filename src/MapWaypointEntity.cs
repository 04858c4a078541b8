/*
 * A map tile that implements IWaypoint: it carries a grid row, column and layer, a tile type and a
 * path index, and tracks whether an entity holds it. Listeners on onOccupyOrRelease hear only real
 * changes of the occupied flag.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.ai;
using com.fenbenix.td.entities;

public class MapWaypointEntity : GameEntity, IWaypoint
{
	public int row;
	public int col;
	public int layerNumber;

	protected TileTypes _tileType;
	protected int _pathIndex;
	protected bool _occupied = false;
	protected IGameEntity _occupiedBy = null;

	public event EventHandler onOccupyOrRelease = null;

	public TileTypes tileType { get { return _tileType; } set { _tileType = value; } }
	public int pathIndex { get { return _pathIndex; } set { _pathIndex = value; } }
	public IGameEntity occupiedBy { get { return _occupiedBy; } set { _occupiedBy = value; } }

	public virtual bool occupied
	{
		get { return _occupied; }
		set
		{
			// The old value is compared first, so setting the same value twice raises no event.
			// Releasing also drops occupiedBy, but setting occupiedBy alone never marks the tile
			// occupied.
			bool changed = _occupied != value;
			_occupied = value;
			if (!value)
				_occupiedBy = null;
			if (changed && onOccupyOrRelease != null)
				onOccupyOrRelease(this, EventArgs.Empty);
		}
	}

	public override void ResetEntity()
	{
		occupied = false;
		base.ResetEntity();
	}
}
