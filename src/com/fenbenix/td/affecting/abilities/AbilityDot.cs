/*
 * Adds a fixed per-tick health change to a shot's modifier and reports totals over all ticks for
 * display and DPS.
 */
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.affecting.abilities
{
  public class AbilityDot: Ability
  {
    List<Color> defaultColors;
    List<Color> defaultEmission;

    public AbilityDot(AbilitySettingsSL settings) : base(settings)
    {
    }

    public override float GetAbilityFirstValue(Modifier modifier)
    {
      return settings.healthReal * Ability.VisualDamageCoef * settings.tickCount;
    }

    public override float GetAbilitySecondValue(Modifier modifier)
    {
      // Total duration of the effect: 4 ticks of 0.5 seconds shows 2.
      return settings.tickDuration * settings.tickCount;
    }

    public override float GetAbilityDPS(Modifier modifier)
    {
      // Per-tick change times tick count times fire rate: healthReal -5 with 4 ticks and a fire
      // rate of 2 gives -40.
      float fireRate = modifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
      return settings.healthReal * settings.tickCount * fireRate;
    }

    public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
    {
      if (base.ApplyToModifier(ref modifier, damageModifier))
      {
        if (settings.healthReal != 0)
        {
          if (modifier.HasModifierField(ModifierFieldTypes.Health))
          {
            // An existing health field just has healthReal added, and damageModifier is not merged
            // in this branch.
            modifier.fields[ModifierFieldTypes.Health].modValue += settings.healthReal;
          }
          else
          {
            // With no health field present, an additive real-value field holding healthReal is
            // created and kept out of defaults, then damageModifier is added on top.
            ModifierField field = new ModifierField();
            field.isApplyToDefault = false;
            field.valueType.type = ModifierValueTypes.isRealValue;
            field.modType = ModifierFieldTypes.Health;
            field.modValue = settings.healthReal;
            field.defaultValue = settings.healthReal;
            field.applyType = ModifierApplyTypes.Additive;
            modifier.fields.Add(field.modType, field);
            if (null != damageModifier)
            {
              modifier += damageModifier;
            }
          }
        }
        // Returns true once the base has applied, even when healthReal is 0 and nothing changed.
        return true;
      }
      return false;
    }

    public override bool UnapplyFromModifier(ref Modifier modifier)
    {
      if (base.UnapplyFromModifier(ref modifier))
      {
        return true;
      }
      return false;
    }
  }
}
