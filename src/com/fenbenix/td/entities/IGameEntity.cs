/*
 * Defines a game entity that carries modifier and ability components, lets modifiers and extra
 * components be added or removed, and can be reset.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.entities
{
	public interface IGameEntity : IMediatable
	{
		string entityType { get;}

		ModifierComponent modifierComponent { get;}
		AbilityComponent abilityComponent { get;}

		void ApplyGameEntityModifier(Modifier modifier, bool replace);
		void UnapplyGameEntityModifier(Modifier modifier);

		bool AddEntityComponent(IGameEntityComponent component);
		void RemoveEntityComponent(IGameEntityComponent component);

		/// <summary>
		/// The class constraint lets a failed lookup return null.
		/// </summary>
		T LookupComponentByType<T>() where T : class, IGameEntityComponent;

		void ResetEntity();

	}
}
