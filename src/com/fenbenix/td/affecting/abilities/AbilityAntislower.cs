/*
 * Removes Unknown from the inherited _blockAbilitiesOnApply set and adds Slowdown, Stun and
 * Knockback to it. Once the base effects are added, an enemy holder's material is recoloured.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityAntislower : Ability
    {
        public AbilityAntislower(AbilitySettingsSL settings)
            : base(settings)
        {
            // Set and Unset return a new value instead of changing the field, so each result is
            // assigned back.
            _blockAbilitiesOnApply = _blockAbilitiesOnApply.Unset(AbilityTypes.Unknown);
            _blockAbilitiesOnApply = _blockAbilitiesOnApply.Set(AbilityTypes.Slowdown);
            _blockAbilitiesOnApply = _blockAbilitiesOnApply.Set(AbilityTypes.Stun);
            _blockAbilitiesOnApply = _blockAbilitiesOnApply.Set(AbilityTypes.Knockback);
        }

        protected override void AddAbilityFX()
        {
            base.AddAbilityFX();

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                BaseEnemyEntity enemy = parentComponent.parentAffect.Destination as BaseEnemyEntity;

                if (null != enemy)
                {
                    // Renderer.material gives this renderer its own material instance, so the
                    // colour change affects only this enemy.
                    Material mtrl;
                    mtrl = enemy.info.renderer.material;
                    mtrl.SetColor("_Emission", Color.black);
                    mtrl = enemy.info.renderer.material;
                    mtrl.SetColor("_Color", Color.white);
                }
            }
        }
    }
}
