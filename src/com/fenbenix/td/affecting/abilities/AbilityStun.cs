/*
 * Stuns the destination by forcing its speed to zero, then restores the speed later. The
 * constructor adds Accelerator, Slowdown and Teleporter to the abilities blocked on apply.
 * ApplyToModifier stores the destination's effective speed in _abilitySpeed and sets the incoming
 * Speed field to a replacive zero. This happens only when settings.chance is nonzero, the duration
 * is positive and the destination's current modifier has a Speed field. UnapplyFromModifier writes
 * _abilitySpeed back as a replacive Speed value, so apply must come before unapply for the stored
 * speed to be meaningful.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.entities;

using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityStun : Ability
    {
        private float _abilitySpeed;

        public AbilityStun()
            : base()
        {
        }
        
        public AbilityStun(AbilitySettingsSL settings)
            : base(settings)
        {
            // Clears the Unknown flag before adding the three blocked ability types.
            _blockAbilitiesOnApply = FlagsHelper.Unset(_blockAbilitiesOnApply, AbilityTypes.Unknown);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Accelerator);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Slowdown);
            _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Teleporter);
        }
        public float abilitySpeed
        {
            get { return _abilitySpeed; }
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier) && settings.chance != 0)
            {
                ModifierComponent mc = parentComponent.parentAffect.Destination.LookupComponentByType<ModifierComponent>();

                if (null != mc.currentModifier &&
                    mc.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
                {
                    // The saved speed is the current speed plus any speed change in the incoming
                    // modifier. Example: current 3 plus incoming +1 gives 4, which unapply later
                    // restores.
                    float defaultSpeed = mc.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;

                    if (modifier.HasModifierField(ModifierFieldTypes.Speed))
                    {
                        defaultSpeed += modifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
                    }

                    // A duration of zero or less means no stun: nothing is stored or changed and
                    // the method returns false.
                    if (settings.durationSeconds > 0)
                    {
                        _abilitySpeed = defaultSpeed;

                        if (modifier.HasModifierField(ModifierFieldTypes.Speed))
                        {
                            // Replacive application makes the zero override the entity's speed
                            // rather than being added to it.
                            modifier.fields[ModifierFieldTypes.Speed].applyType = ModifierApplyTypes.Replacive;
                            modifier.fields[ModifierFieldTypes.Speed].modValue = 0;
                        }
                        else
                        {
                            ModifierField speedMod = new ModifierField();
                            speedMod.isApplyToDefault = false;
                            speedMod.valueType.type = ModifierValueTypes.isRealValue;
                            speedMod.modType = ModifierFieldTypes.Speed;
                            speedMod.modValue = 0;
                            speedMod.applyType = ModifierApplyTypes.Replacive;

                            // The HasModifierField check above guarantees the Speed key is absent,
                            // so the Add call cannot hit a duplicate key.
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
                // Only the chance being nonzero is checked here, not the duration or speed
                // conditions used when applying.
                if (settings.chance != 0)
                {
                    if (modifier.HasModifierField(ModifierFieldTypes.Speed))
                    {
                        modifier.fields[ModifierFieldTypes.Speed].applyType = ModifierApplyTypes.Replacive;
                        modifier.fields[ModifierFieldTypes.Speed].modValue = _abilitySpeed;
                    }
                    else
                    {
                        ModifierField speedMod = new ModifierField();
                        speedMod.isApplyToDefault = false;
                        speedMod.valueType.type = ModifierValueTypes.isRealValue;
                        speedMod.modType = ModifierFieldTypes.Speed;
                        speedMod.modValue = _abilitySpeed;
                        speedMod.defaultValue = _abilitySpeed;
                        speedMod.applyType = ModifierApplyTypes.Replacive;

                        modifier.fields.Add(speedMod.modType, speedMod);
                    }
                }
                return true;
            }

            return false;
        }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            // Converts the chance from a fraction to a percent for display: 0.25 becomes 25.
            return settings.chance * 100;
        }

        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.durationSeconds;
        }
    }
}
