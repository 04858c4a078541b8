/*
 * Event data carrying a changed modifier field and, optionally, the entity that applied the
 * change.
 */
using System;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.entities;

#region -=[ CLASSES ]=-

#region Class: ModifierFieldChangeEventArgs : EventArgs

namespace com.fenbenix.td.affecting.modifiers
{
	public class ModifierFieldChangeEventArgs : EventArgs
	{
		public ModifierField field;
		public GameEntity applierEntity;
		
		public ModifierFieldChangeEventArgs(ModifierField changedField)
		{
			field = changedField;
		}

		/// <summary>
		/// Use this overload when the applier is known; the one-argument constructor leaves
		/// applierEntity null.
		/// </summary>
		public ModifierFieldChangeEventArgs(ModifierField changedField, GameEntity initiatorEntity)
		{
			field = changedField;
			applierEntity = initiatorEntity;
		}
	}
}

#endregion Class: ModifierFieldChangeEventArgs : EventArgs

#endregion -=[ CLASSES ]=-
