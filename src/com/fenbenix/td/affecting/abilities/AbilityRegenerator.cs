/*
 * Adds a flat health amount (settings.healthReal) each time the base ability accepts an
 * application. If the incoming modifier has no Health field, it builds a separate additive,
 * real-valued Health modifier and applies it straight to the destination's modifier component.
 * Otherwise it raises the existing Health field in place. It returns true only when a health
 * change was made.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityRegenerator : Ability
    {
        public AbilityRegenerator()
            : base()
        {
        }

        public AbilityRegenerator(AbilitySettingsSL settings)
            :base(settings)
        {
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                // With healthReal at zero, the method returns false even though the base
                // application succeeded.
                if (settings.healthReal != 0)
                {
                    if (!modifier.HasModifierField(ModifierFieldTypes.Health))
                    {
                        Modifier appendModifier = new Modifier();

                        ModifierField healthField = new ModifierField();
                        healthField.isApplyToDefault = false;
                        healthField.valueType.type = ModifierValueTypes.isRealValue;
                        healthField.modType = ModifierFieldTypes.Health;
                        healthField.modValue = settings.healthReal;
                        healthField.defaultValue = healthField.modValue;
                        healthField.applyType = ModifierApplyTypes.Additive;

                        appendModifier.AddField(healthField);

                        // The heal goes straight to the destination's modifier component and is
                        // not merged into the incoming modifier, which stays without a Health
                        // field.
                        parentComponent.parentAffect.Destination.modifierComponent.ApplyModifier(appendModifier, false);
                    }
                    else
                    {
                        // Example: an incoming Health change of -10 with healthReal 3 becomes -7.
                        ModifierField healthMod = modifier.fields[ModifierFieldTypes.Health];
                        healthMod.modValue += settings.healthReal;
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
