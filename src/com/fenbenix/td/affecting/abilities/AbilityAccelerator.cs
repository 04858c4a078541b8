/*
 * Adds speed to a target as a percentage of that target's base speed. ApplyToModifier computes the
 * bonus from the destination's current modifier, stores it in _abilitySpeed and writes it into the
 * passed modifier's Speed field. UnapplyFromModifier writes that same stored amount, so its value
 * depends on a preceding successful ApplyToModifier.
 */
using System;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.fenbenix.td.affecting.abilities
{
	public class AbilityAccelerator : Ability
	{
		/// <summary>
		/// The last bonus computed by ApplyToModifier; it stays 0 until an apply succeeds.
		/// </summary>
		private float _abilitySpeed;

		public AbilityAccelerator(AbilitySettingsSL settings) : base(settings)
		{
		}

		public float abilitySpeed
		{
			get { return _abilitySpeed; }
		}

		/// <summary>
		/// Returns true only when the base apply succeeds, the destination's current modifier has a
		/// Speed field and speedPercent is non-zero; otherwise nothing is written and the result is
		/// false. Example: base speed 4 and speedPercent 50 give 4 * 50 * 0.01 = 2.
		/// </summary>
		public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
		{
			if(base.ApplyToModifier(ref modifier, damageModifier))
			{
                ModifierComponent mc = parentComponent.parentAffect.Destination.LookupComponentByType<ModifierComponent>();
                if (mc.currentModifier != null && mc.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
				{
                    // defaultValue is used rather than modValue, so the percentage is taken of the
                    // base speed and not of a speed other effects already changed.
                    float speedValue = mc.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).defaultValue;
					if(settings.speedPercent != 0)
					{
						_abilitySpeed = speedValue * settings.speedPercent * 0.01f;

						if(modifier.HasModifierField(ModifierFieldTypes.Speed))
						{
							modifier.fields[ModifierFieldTypes.Speed].modValue += _abilitySpeed;
						}
						else
						{
							// With no speed field yet, a new additive real-value field holding
							// just the bonus is added.
							ModifierField modifierField = new ModifierField();
							modifierField.isApplyToDefault = false;
							modifierField.valueType.type = ModifierValueTypes.isRealValue;
							modifierField.modType = ModifierFieldTypes.Speed;
							modifierField.modValue = _abilitySpeed;
							modifierField.applyType = ModifierApplyTypes.Additive;
							modifier.fields.Add (modifierField.modType, modifierField);
						}
						return true;
					}
				}
			}
            
			return false;
		}

		/// <summary>
		/// Any incoming ability may replace this one.
		/// </summary>
		public override bool ReplaceAbility(IAbility replacedAbility)
		{
			return true;
		}

        /// <summary>
        /// Returns true whenever the base unapply succeeds, even when speedPercent is zero and no
        /// field is touched.
        /// </summary>
        public override bool UnapplyFromModifier(ref Modifier modifier)
        {
			if(base.UnapplyFromModifier(ref modifier))
			{
				if(settings.speedPercent != 0)
				{
					if(modifier.HasModifierField(ModifierFieldTypes.Speed))
					{
						// Adds the stored bonus to the existing value, so other speed effects on
						// the same modifier are kept.
						modifier.fields[ModifierFieldTypes.Speed].modValue += _abilitySpeed;
					}
					else
					{
						// This new field also sets defaultValue to the stored bonus, which the
						// apply path does not do.
						ModifierField modifierField = new ModifierField();
						modifierField.isApplyToDefault = false;
						modifierField.valueType.type = ModifierValueTypes.isRealValue;
						modifierField.modType = ModifierFieldTypes.Speed;
						modifierField.modValue = _abilitySpeed;
						modifierField.defaultValue = _abilitySpeed; ;
						modifierField.applyType = ModifierApplyTypes.Additive;
						modifier.fields.Add (modifierField.modType, modifierField);
					}
				}
				return true;
			}
			return false;
        }
	}
}
