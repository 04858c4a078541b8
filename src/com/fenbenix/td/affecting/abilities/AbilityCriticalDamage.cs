/*
 * Multiplies a shot's health change by healthPercent percent and then switches itself off, so each
 * activation boosts one hit.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.affecting.abilities
{
  public class AbilityCriticalDamage : Ability
  {
    public AbilityCriticalDamage(AbilitySettingsSL settings) : base(settings)
    {
    }

    public override float GetAbilityFirstValue(Modifier modifier)
    {
      return settings.healthReal * Ability.VisualDamageCoef;
    }

    public override float GetAbilitySecondValue(Modifier modifier)
    {
      // Chance is stored as a fraction, so 0.25 is shown as 25.
      return settings.chance * 100.0f;
    }

    public override float GetAbilityMultiplierDPS(Modifier modifier)
    {
      // The expected extra damage per shot is the excess multiplier times the chance. For example,
      // 200 with a 0.25 chance gives 0.25.
      return (settings.healthPercent * 0.01f - 1.0f) * settings.chance;
    }

    public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
    {
      if (base.ApplyToModifier(ref modifier, damageModifier))
      {
        if ((settings.healthPercent != 0.0f) && (settings.chance != 0.0f))
        {
          if (modifier.HasModifierField(ModifierFieldTypes.Health))
          {
            // healthPercent is the whole multiplier in percent: -50 with 200 becomes -100.
            modifier.fields[ModifierFieldTypes.Health].modValue *= settings.healthPercent * 0.01f;
          }
          // Deactivating right after the boost stops the multiplier from applying to further
          // modifiers until the ability is active again.
          Deactivate();
          return true;
        }
      }

      return false;
    }
  }
}
