using System.Collections.Generic;

using com.fenbenix.td.affecting.abilities;

namespace com.fenbenix.td.affecting
{
	/// <summary>
	/// An entity that can carry effects. Abilities report their start, stop and ping events back to
	/// it through the callbacks below.
	/// </summary>
	public interface IAffectable : core.IMediatable, entities.IGameEntity
	{
		/// <summary>
		/// This is typed as the concrete Affect class, while AddAffect takes an IAffect.
		/// </summary>
		List<Affect> Affects { get; }
		
		/// <summary>
		/// добавляет эффект
		/// </summary>
		void AddAffect(IAffect affectToAdd);
		
		/// <summary>
		/// удаляет ефекты из Affects, если на них больше не ссылаются способности
		/// </summary>
		void ClearUpAffects();
		
		/// <summary>
		/// возвращает ссылку на Affect с указанным типом абилитки
		/// </summary>
		Affect GetAffectWithAbilityType(core.AbilityTypes abilityType);
		
		/// <summary>
		/// сбрасывает эффект, выставленный source
		/// </summary>
		void OnLoseFocusBy(GameEntity source);
		
		// колбэки абилок
		void OnAbilityStart(affecting.abilities.IAbility startAbility);
		void OnAbilityStop(affecting.abilities.IAbility stopAbility);
		void OnAbilityPingUp(affecting.abilities.IAbility pingedUpAbility);
		void OnAbilityPingDown(affecting.abilities.IAbility pingedDownAbility);
	}
}
