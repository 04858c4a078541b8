/*
 * Computes a speed change as a percent of the target's default speed and writes it into a
 * Modifier's Speed field. ApplyToModifier reads the default from the destination's
 * ModifierComponent, stores the delta in _abilitySpeed, then adds it to an existing Speed field or
 * creates a new additive one. UnapplyFromModifier reuses that stored delta without recomputing it,
 * so it depends on an earlier successful apply on the same instance. The two display values report
 * the configured percent and duration.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.entities;

using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    /// <summary>
    /// Changes speed by a percent of the target's default speed.
    /// </summary>
    public class AbilitySlowdown : Ability
    {
        /// <summary>
        /// Stays 0 until an apply with a nonzero percent succeeds; later failed applies leave the
        /// previous value in place.
        /// </summary>
        private float _abilitySpeed;

        public AbilitySlowdown()
            : base()
        {
        }
        
        public AbilitySlowdown(AbilitySettingsSL settings)
            : base(settings)
        {
        }

        public float abilitySpeed
        {
            get { return _abilitySpeed; }
        }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            // The percent, shown as the first display value.
            return settings.speedPercent;
        }

        /// <summary>
        /// Comes straight from settings, whatever modifier is passed in.
        /// </summary>
        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.durationSeconds;
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            // A false from the base class skips every write and returns false.
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                // Only the default speed is read from the target; the edits go to the ref
                // parameter.
                ModifierComponent mc = parentComponent.parentAffect.Destination.LookupComponentByType<ModifierComponent>();

                // With no current modifier or no Speed field there is no default to scale, so the
                // method returns false.
                if (null != mc.currentModifier &&
                    mc.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
                {
                    // The base value is used, so repeated slows never compound. A default of 4 at
                    // -50 percent gives -2.
                    float defaultSpeed = mc.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).defaultValue;

                    // A zero percent returns false and leaves the modifier untouched.
                    if (settings.speedPercent != 0)
                    {
                        // The result is stored so unapply can write back the same amount.
                        _abilitySpeed = defaultSpeed * settings.speedPercent * 0.01f;

                        // An existing field is accumulated: a modValue of -1 plus a delta of -2
                        // gives -3.
                        if (modifier.HasModifierField(ModifierFieldTypes.Speed))
                        {
                            ModifierField speedMod = modifier.fields[ModifierFieldTypes.Speed];
                            speedMod.modValue += _abilitySpeed;
                        }
                        else
                        {
                            ModifierField speedMod = new ModifierField();
                            speedMod.isApplyToDefault = false;
                            speedMod.valueType.type = ModifierValueTypes.isRealValue;
                            speedMod.modType = ModifierFieldTypes.Speed;
                            speedMod.modValue = _abilitySpeed;
                            speedMod.applyType = ModifierApplyTypes.Additive;

                            // This Add is reached only after HasModifierField reported no Speed
                            // field.
                            modifier.fields.Add(speedMod.modType, speedMod);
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
                // A zero percent changes nothing here but still returns true, unlike apply.
                if (settings.speedPercent != 0)
                {
                    if (modifier.HasModifierField(ModifierFieldTypes.Speed))
                    {
                        // Unapply adds the stored amount to the existing value rather than subtracting it.
                        modifier.fields[ModifierFieldTypes.Speed].modValue += _abilitySpeed;
                    }
                    else
                    {
                        ModifierField speedMod = new ModifierField();
                        speedMod.isApplyToDefault = false;
                        speedMod.valueType.type = ModifierValueTypes.isRealValue;
                        speedMod.modType = ModifierFieldTypes.Speed;
                        speedMod.modValue = _abilitySpeed;
                        // Unlike the field created in apply, this one also sets defaultValue to
                        // the stored delta.
                        speedMod.defaultValue = _abilitySpeed;
                        speedMod.applyType = ModifierApplyTypes.Additive;

                        modifier.fields.Add(speedMod.modType, speedMod);
                    }
                }

                return true;
            }

            return false;
        }
    }
}
