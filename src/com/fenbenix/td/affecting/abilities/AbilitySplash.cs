/*
 * Splash damage around the primary target. ApplyToModifier rebuilds _splashModifier from each
 * accepted hit: a Health field worth healthPercent percent of the hit's default health value, plus
 * the hit's camera-shake field and the extra damage modifier. Start attaches a trigger collider of
 * settings.radius, and each enemy entering it gets a pooled affect carrying _splashModifier,
 * applied on behalf of the owner. The primary destination and enemies the firing shooter cannot
 * target are skipped. On Deactivate, unless the ability is waiting for a ping-down, every tracked
 * enemy is splashed again without camera shake. _splashModifier stays null until the first
 * qualifying application, and then no splash is applied.
 */
using System.Collections.Generic;

using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;

using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilitySplash : Ability
    {
        private bool _triggerStayDone = false;

        private Modifier _splashModifier;

        public override bool IsVirable
        {
            get { return true; }
        }

        public AbilitySplash()
            : base()
        {
        }
        
        public AbilitySplash(AbilitySettingsSL settings)
            : base(settings)
        {
        }

        /// <summary>
        /// A constant multiplier of 2.5 is returned, whatever the modifier.
        /// </summary>
        public override float GetAbilityMultiplierDPS(Modifier modifier)
        {
            return 2.5f;
        }

        /// <summary>
        /// Reports the splash percentage as the first stat and the radius as the second.
        /// </summary>
        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.healthPercent;
        }

        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.radius;
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void Start()
        {
            // Unlike the range buff, base.Start runs first here and there is no guard against a
            // repeated Start, so each call may attach another collider.
            base.Start();

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                }
            }
        }

        public override void Deactivate()
        {
            // While the ability is waiting for a ping-down, the final splash is skipped and only
            // base.Deactivate runs.
            if (!WaitForPingDown)
            {
                // The shooter is found in one of three ways: a direct BaseShooter source, a
                // BaseMagicShooter source, or a BaseMagicShooter that is the source of an Affect
                // source, one level deep. Either shooter, once found, filters out enemy types it
                // cannot shoot.
                BaseShooter baseShooter = parentComponent.parentAffect.Source as BaseShooter;
                BaseMagicShooter mageShooter = null;
                if (null == baseShooter)
                {
                    if (parentComponent.parentAffect.Source is Affect)
                    {
                        mageShooter = (parentComponent.parentAffect.Source as Affect).Source as BaseMagicShooter;
                    }
                    else
                    {
                        mageShooter = parentComponent.parentAffect.Source as BaseMagicShooter;
                    }
                }
                foreach (GameEntity ge in _enemiesToAffect)
                {
                    if ((ge as BaseEnemyEntity).isAlive && ge.isActive && parentComponent.parentAffect.Destination != ge)
                    {
                        BaseEnemyEntity enemy = ge as BaseEnemyEntity;
                        if (null != baseShooter && !baseShooter.AbleShootToEnemyType(enemy))
                            continue;

                        if (null != mageShooter && !mageShooter.AbleShootToEnemyType(enemy))
                            continue;

                        Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
                        if (null != affect && null != _splashModifier)
                        {
                            // The removal changes the shared _splashModifier itself. Any later
                            // ApplyOnTarget calls therefore also carry no camera shake until
                            // ApplyToModifier rebuilds the modifier.
                            _splashModifier.RemoveField(ModifierFieldTypes.ShakeCamera);
                            affect.InitializeAffect(_splashModifier, new List<IAbility>(), 1);
                            affect.Activate();
                            affect.ApplyToEntityBy(ge, parentComponent.Owner);
                        }
                        else
                        {
                            GameManager.Instance.AffectsPool.ReleaseObject(affect);
                        }
                    }
                }
            }
            
            base.Deactivate();
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (settings.healthPercent != 0 && settings.radius > 0)
                {
                    if (modifier.HasModifierField(ModifierFieldTypes.Health))
                    {
                        Modifier damageModif = new Modifier();

                        ModifierField healthField = new ModifierField();
                        healthField.isApplyToDefault = false;
                        healthField.valueType.type = ModifierValueTypes.isRealValue;
                        healthField.modType = ModifierFieldTypes.Health;
                        // Example: a hit whose default health value is -40 with healthPercent 25
                        // gives a splash Health change of -10.
                        healthField.modValue = (modifier.fields[ModifierFieldTypes.Health].defaultValue * settings.healthPercent) * 0.01f;
                        healthField.defaultValue = healthField.modValue;
                        healthField.applyType = ModifierApplyTypes.Additive;

                        damageModif.AddField(healthField);

                        if (modifier.HasModifierField(ModifierFieldTypes.ShakeCamera))
                        {
                            damageModif.AddField(modifier.GetFieldByType(ModifierFieldTypes.ShakeCamera));
                        }

                        // Each accepted hit replaces the splash modifier, so the most recent hit
                        // decides what nearby enemies receive.
                        _splashModifier = damageModif;

                        if (null != damageModifier)
                        {
                            // The extra damage modifier is merged in through Modifier's +
                            // operator.
                            _splashModifier += damageModifier;
                        }
                    }

                    // True is returned even when the hit has no Health field; in that case the
                    // previous _splashModifier is kept unchanged.
                    return true;
                }
            }

            return false;
        }

        protected override void OnTriggerEnterHandler(BaseEnemyEntity enemyInRange)
        {
            // The primary destination is excluded here and again inside ApplyOnTarget.
            if (enemyInRange != null && _enemiesToAffect != null && null != parentComponent && null != parentComponent.parentAffect && enemyInRange != parentComponent.parentAffect.Destination)
            {
                ApplyOnTarget(enemyInRange);
            }
        }

        private void ApplyOnTarget(BaseEnemyEntity ge)
        {
            if (ge.isAlive && ge.isActive && parentComponent.parentAffect.Destination != ge)
            {
                BaseShooter baseShooter = parentComponent.parentAffect.Source as BaseShooter;
                BaseMagicShooter mageShooter = null;
                if (null == baseShooter)
                {
                    if (parentComponent.parentAffect.Source is Affect) 
                    {
                        mageShooter = (parentComponent.parentAffect.Source as Affect).Source as BaseMagicShooter;
                    }
                    else
                    {
                        mageShooter = parentComponent.parentAffect.Source as BaseMagicShooter;
                    }
                }
                // This path checks the shooter's EnemyBitFlags against the enemy's flag directly,
                // while Deactivate asks AbleShootToEnemyType.
                if (null != baseShooter && !FlagsHelper.IsSet(baseShooter.EnemyBitFlags, ge.enemyBitFlag))
                    return;

                if (null != mageShooter && !FlagsHelper.IsSet(mageShooter.EnemyBitFlags, ge.enemyBitFlag))
                    return;

                Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
                if (null != affect && null != _splashModifier)
                {
                    affect.InitializeAffect(_splashModifier, new List<IAbility>(), 1);
                    affect.Activate();
                    affect.ApplyToEntityBy(ge, parentComponent.Owner);
                }
                else
                {
                    // Before any apply there is no splash modifier; the affect goes back unused.
                    GameManager.Instance.AffectsPool.ReleaseObject(affect);
                }
            }
        }
    }
}
