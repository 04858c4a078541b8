/*
 * Event data carrying one flag that says whether an entity can act.
 */
using System;

public class EntityAbleToActionEventArgs : EventArgs
{
	public bool isAble;

	public EntityAbleToActionEventArgs(bool able)
	{
		isAble = able;
	}
}
