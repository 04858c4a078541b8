/*
 * Event data for a selection, holding a card type, a card or an entity, or a type or card paired
 * with an entity; a field that no constructor argument sets keeps its default value.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class EntitySelectedEventArgs : EventArgs
{
	public Cards selectedType;

	public Card selectedItem;

	public GameEntity selectedEntity;

	public EntitySelectedEventArgs(Cards type)
	{
		selectedType = type;
	}

	public EntitySelectedEventArgs(Card item)
	{
		selectedItem = item;
	}

	public EntitySelectedEventArgs(GameEntity entity)
	{
		selectedEntity = entity;
	}

	public EntitySelectedEventArgs(Cards type, GameEntity entity)
	{
		selectedType = type;
		selectedEntity = entity;
	}

	public EntitySelectedEventArgs(Card item, GameEntity entity)
	{
		selectedItem = item;
		selectedEntity = entity;
	}
}
