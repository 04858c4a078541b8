/*
 * Holds the target by replacing its speed field with a Replacive value of -1 for the ability's
 * duration, then writes the old speed back on unapply. ApplyToModifier takes the target's current
 * speed from its ModifierComponent, adds any speed in the incoming modifier, and keeps the sum in
 * _abilitySpeed. UnapplyFromModifier then restores that sum as a Replacive value. Building with
 * settings also blocks Accelerator, Slowdown, Stun and Teleporter abilities while this one
 * applies.
 */
namespace com.fenbenix.td.affecting.abilities
{
	using com.fenbenix.td.affecting.modifiers;
	using com.fenbenix.td.core;
	using UnityEngine;

	/// <summary>
	/// Ability class that provides KnockBack mechanic.
	/// Warning! The ability can't be used if the target has no 
	/// ModifierComponent and component's modifier doesn't 
	/// have speed field.
	/// </summary>
	public class AbilityKnockback : Ability
	{
		private float _abilitySpeed;
		/// <summary>
		/// Speed captured at apply time, made of the target's current speed modValue plus the
		/// incoming speed modValue; for example, 3 plus 0.5 gives 3.5 to restore.
		/// </summary>
		public float abilitySpeed { get { return _abilitySpeed; } }

		public AbilityKnockback()
			: base()
		{
		}

		public AbilityKnockback(AbilitySettingsSL settings)
			: base(settings)
		{
			// The Unknown bit is cleared first, so the mask ends up holding just the four types
			// set below along with any other bits the base already set.
			_blockAbilitiesOnApply = FlagsHelper.Unset<AbilityTypes>(_blockAbilitiesOnApply, AbilityTypes.Unknown);
			_blockAbilitiesOnApply = FlagsHelper.Set<AbilityTypes>(_blockAbilitiesOnApply, AbilityTypes.Accelerator);
			_blockAbilitiesOnApply = FlagsHelper.Set<AbilityTypes>(_blockAbilitiesOnApply, AbilityTypes.Slowdown);
			_blockAbilitiesOnApply = FlagsHelper.Set<AbilityTypes>(_blockAbilitiesOnApply, AbilityTypes.Stun);
			_blockAbilitiesOnApply = FlagsHelper.Set<AbilityTypes>(_blockAbilitiesOnApply, AbilityTypes.Teleporter);
		}

		public override float GetAbilityFirstValue(Modifier modifier)
		{
			// The chance is shown as a percentage, so 0.25 is reported as 25.
			return settings.chance * 100;
		}

		public override float GetAbilitySecondValue(Modifier modifier)
		{
			return settings.durationSeconds;
		}

		public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
		{
			// A chance of exactly zero turns the ability off: the modifier is left unchanged and
			// the result is false.
			if (base.ApplyToModifier(ref modifier, damageModifier) && settings.chance != 0f)
			{
				ModifierComponent components = parentComponent.parentAffect.Destination.LookupComponentByType<ModifierComponent>();
				if (null != components.currentModifier && components.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
				{
					float speedModValue = components.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;

					if (modifier.HasModifierField(ModifierFieldTypes.Speed))
					{
						speedModValue += modifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
					}

					// Only a positive duration changes the modifier. With zero or a negative
					// duration the result is false, but _abilitySpeed has still been updated
					// above.
					if (settings.durationSeconds > 0f)
					{
						_abilitySpeed = speedModValue;

						if (modifier.HasModifierField(ModifierFieldTypes.Speed))
						{
							// The incoming speed field is reused; its value is already counted in
							// _abilitySpeed above, so it can safely be overwritten with -1.
							modifier.fields[ModifierFieldTypes.Speed].applyType = ModifierApplyTypes.Replacive;
							modifier.fields[ModifierFieldTypes.Speed].modValue = -1;
						}
						else
						{
							ModifierField field = new ModifierField();
							field.isApplyToDefault = false;
							field.valueType.type = ModifierValueTypes.isRealValue;
							field.modType = ModifierFieldTypes.Speed;
							field.modValue = -1f;
							field.applyType = ModifierApplyTypes.Replacive;

							modifier.fields.Add(field.modType, field);
						}

						return true;
					}
				}
			}
			return false;
		}

		public override bool UnapplyFromModifier(ref Modifier modifier)
		{
			if (base.UnapplyFromModifier(ref modifier))
			{
				// The same zero-chance rule as in apply. If unapply runs with no earlier
				// successful apply, _abilitySpeed is still the float default of 0.
				if (settings.chance != 0f)
				{
					if (modifier.HasModifierField(ModifierFieldTypes.Speed))
					{
						modifier.fields[ModifierFieldTypes.Speed].applyType = ModifierApplyTypes.Replacive;
						modifier.fields[ModifierFieldTypes.Speed].modValue = _abilitySpeed;
					}
					else
					{
						ModifierField field = new ModifierField();
						field.isApplyToDefault = false;
						field.valueType.type = ModifierValueTypes.isRealValue;
						field.modType = ModifierFieldTypes.Speed;
						field.modValue = _abilitySpeed;
						// The new field also gets defaultValue set to the restored speed, which
						// the apply path does not set.
						field.defaultValue = _abilitySpeed;
						field.applyType = ModifierApplyTypes.Replacive;

						modifier.fields.Add(field.modType, field);
					}
				}

				return true;
			}
			return false;
		}
	}
}
