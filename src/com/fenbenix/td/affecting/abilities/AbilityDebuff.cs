/*
 * Makes the affected target take extra damage for the ability's duration. It keeps itself active
 * by pinging every frame and again whenever it is replaced.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.affecting.abilities
{
  public class AbilityDebuff : Ability
  {
    public AbilityDebuff(AbilitySettingsSL settings) : base(settings)
    {
    }

    public override float GetAbilityFirstValue(Modifier modifier)
    {
      return settings.healthPercent;
    }

    public override float GetAbilitySecondValue(Modifier modifier)
    {
      return settings.durationSeconds;
    }

    public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
    {
      if (base.ApplyToModifier(ref modifier, damageModifier))
      {
        if ((settings.healthPercent > 0) && (settings.durationSeconds != 0) && modifier.HasModifierField(ModifierFieldTypes.Health))
        {
          // Only damage is amplified: -100 with healthPercent 25 becomes -125. A non-negative
          // value is left as it is, but the call still counts as applied.
          if (modifier.fields[ModifierFieldTypes.Health].modValue < 0)
          {
            modifier.fields[ModifierFieldTypes.Health].modValue += modifier.fields[ModifierFieldTypes.Health].modValue * settings.healthPercent / 100;
          }

          return true;
        }
      }

      return false;
    }

    public override void Update()
    {
      base.Update();

      PingUp(true);
    }

    /// <summary>
    /// A replaced debuff is forced back to working and pinged at once, and this override always
    /// reports success.
    /// </summary>
    public override bool ReplaceAbility(IAbility replacedAbility)
    {
      base.ReplaceAbility(replacedAbility);

      _wasReplaced = false;
      _isWorking = true;
      PingUp(true);

      return true;
    }
  }
}
