/*
 * Reduces incoming damage on the affect's target. When the health change in a modifier is
 * negative, it is pulled toward zero by healthPercent percent, and after starting the ability
 * waits for a ping.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.affecting.abilities
{
  public class AbilityBuff : Ability
  {
    public AbilityBuff(AbilitySettingsSL settings) : base(settings)
    {
    }

    public override float GetAbilityFirstValue(Modifier modifier)
    {
      return settings.healthPercent;
    }

    public override void Start()
    {
      base.Start();

      WaitForPingUp = true;
    }

    public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
    {
      if (base.ApplyToModifier(ref modifier, damageModifier) && modifier.HasModifierField(ModifierFieldTypes.Health))
      {
        // Only negative health changes are softened. For -100 with healthPercent 30, value is -30
        // and the field becomes -70.
        if ((modifier.fields[ModifierFieldTypes.Health].modValue < 0.0f) && (settings.healthPercent != 0.0f))
        {
          float value = modifier.fields[ModifierFieldTypes.Health].modValue * settings.healthPercent * 0.01f;
          modifier.fields[ModifierFieldTypes.Health].modValue += UnityEngine.Mathf.Abs(value);

          return true;
        }
      }

      return false;
    }

    public override bool ReplaceAbility(IAbility replacedAbility)
    {
      bool result = base.ReplaceAbility(replacedAbility);
      // This flag is cleared after the base call, so the buff does not end up marked as replaced.
      _wasReplaced = false;

      return result;
    }
  }
}
