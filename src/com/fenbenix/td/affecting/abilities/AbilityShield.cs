/*
 * Absorbs health changes from a pool of points until the pool is spent. WarmUp fills the pool from
 * settings.healthReal, and Start pings the ability up at once. ApplyToModifier then runs each
 * incoming Health change through the pool and deactivates the shield when the pool reaches zero or
 * below.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityShield : Ability
    {
        /// <summary>
        /// Remaining absorb points; they are reset from settings.healthReal on every WarmUp.
        /// </summary>
        protected float _shieldPower;

        public AbilityShield()
            : base()
        {
        }
        
        public AbilityShield(AbilitySettingsSL settings)
            : base(settings)
        {
        }

        public override void WarmUp()
        {
            base.WarmUp();

            _shieldPower = settings.healthReal;
        }

        public override void Start()
        {
            base.Start();

            PingUp(true);
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (modifier.HasModifierField(ModifierFieldTypes.Health))
                {
                    if (_shieldPower > 0)
                    {
                        // Example with a pool of 50: a hit of -30 leaves 20 and the hit becomes 0.
                        // A hit of -80 leaves -30, and that -30 passes through as the hit. A
                        // positive change of +10 raises the pool to 60 and is itself zeroed.
                        _shieldPower += modifier.fields[ModifierFieldTypes.Health].modValue;
                        modifier.fields[ModifierFieldTypes.Health].modValue = _shieldPower > 0 ? 0 : _shieldPower;
                    }
                    else
                    {
                        modifier.fields[ModifierFieldTypes.Health].modValue += _shieldPower;
                    }

                    // Once the pool is used up the shield deactivates itself; the method reports
                    // true either way.
                    if (_shieldPower <= 0)
                    {
                        Deactivate();

                        return true;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
