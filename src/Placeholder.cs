/*
 * Holds the state of one build placeholder and records whether its last entity assignment changed
 * the entity.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public struct Placeholder
{
	private GameEntity _entity;

	public BuildPlaceholderMediator mediator;

	public ModifierComponent modifierComponent;

	public GameObject area;

	public Card cardItem;

	public CardCategories cardCategory;

	public FieldTileEntity tileMediator;

	public bool IsChangedTile;

	public GameEntity entity
	{
		get
		{
			return _entity;
		}
		set
		{
			// Recomputed on every set, so assigning the same entity again clears the flag.
			IsChangedTile = _entity != value;
			_entity = value;
		}
	}
}
