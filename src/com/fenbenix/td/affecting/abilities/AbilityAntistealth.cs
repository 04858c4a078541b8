/*
 * Tower ability that works on invisible enemies inside a radius. Start builds a trigger collider
 * of settings.radius around the affect. On entering, an enemy with invisibility gets that
 * invisibility pinged down, and every entering enemy gets the Antistealth flag. Leaving the
 * radius, or Deactivate, clears the flag and stops the enemy's invisibility ability. An upgrade of
 * the same tower rebuilds the collider with the upgraded tower's radius.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityAntistealth : Ability
    {
        private BaseEnemyEntity _infectedEnemy;
        private BaseTowerEntity _parentTower = null;

        public AbilityAntistealth(AbilitySettingsSL settings)
            : base(settings)
        {
            triggerStay = true;
        }

        /// <summary>
        /// The first value is durationSeconds. The second is the modifier's FireRate modValue when
        /// that field exists, otherwise the radius.
        /// </summary>
        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.durationSeconds;
        }

        public override float GetAbilitySecondValue(Modifier modifier)
        {
            if (modifier != null && modifier.HasModifierField(ModifierFieldTypes.FireRate))
            {
                return modifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
            }

            return settings.radius;
        }

        public override void Start()
        {
            base.Start();

            // The destination tower is kept so later upgrade events can be matched to it.
            _parentTower = parentComponent.parentAffect.Destination as BaseTowerEntity;
            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0.0f)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                }
            }
        }

        /// <summary>
        /// When tracked enemies exist and no newcomer count is pending, the count is set to the
        /// list size and the apply flag is raised before the base handler runs, so the base pass
        /// sees both.
        /// </summary>
        public override void LateUpdateHandler()
        {
            if (_enemiesToAffect.Count > 0 && _newcomersCount <= 0)
            {
                _haveToApplyOnTarget = true;
                _newcomersCount = _enemiesToAffect.Count;
            }

            base.LateUpdateHandler();
        }

        /// <summary>
        /// Enemies already carrying the Antistealth flag are skipped, so a flagged enemy is not
        /// pinged again on re-entry.
        /// </summary>
        protected override void OnTriggerEnterHandler(BaseEnemyEntity enemyInRange)
        {
            if (!FlagsHelper.IsSet(enemyInRange.enemyBitFlag, EnemyBitFlags.Antistealth))
            {
                ApplyOnTarget(enemyInRange);
            }
        }

        /// <summary>
        /// The flag is cleared first, then the enemy's invisibility ability is stopped if it has an
        /// Invisible affect.
        /// </summary>
        protected override void OnTriggerExitHandler(BaseEnemyEntity enemyOutRange)
        {
            enemyOutRange.UnsetBitType(EnemyBitFlags.Antistealth);
            Affect invisAffect = enemyOutRange.GetAffectWithAbilityType(AbilityTypes.Invisible);
            if (null != invisAffect)
            {
                invisAffect.abilityComponent.GetAbilityWithType(AbilityTypes.Invisible).Stop();
            }

            invisAffect = null;
        }

        /// <summary>
        /// Only enemies flagged Invisible that hold an Invisible affect are pinged down, and the
        /// owning component is notified. The Antistealth flag is set in every case, so visible
        /// enemies are marked too.
        /// </summary>
        private void ApplyOnTarget(BaseEnemyEntity enemyInRange)
        {
            if (FlagsHelper.IsSet(enemyInRange.enemyBitFlag, EnemyBitFlags.Invisible))
            {
                Affect invisAffect = enemyInRange.GetAffectWithAbilityType(AbilityTypes.Invisible);
                if (null != invisAffect)
                {
                    AbilityInvisible abilityInvisible = invisAffect.abilityComponent.GetAbilityWithType(AbilityTypes.Invisible) as AbilityInvisible;
                    if (abilityInvisible != null) 
                    {
                        abilityInvisible.PingDown(true);
                        abilityInvisible.parentComponent.OnAbilityPingDown(abilityInvisible);
                    }
                }

                invisAffect = null;
            }

            enemyInRange.SetBitType(EnemyBitFlags.Antistealth);
        }

        /// <summary>
        /// Reacts only to upgrades of this same tower. The local settings variable hides the
        /// inherited one and holds the upgraded tower's ability settings, whose radius sizes the
        /// new collider; this ability's own settings stay unchanged.
        /// </summary>
        public override void GamePlayStateHasChangedHandler(GamePlayStates playState, EventArgs e)
        {
            if (playState == GamePlayStates.UpgradeTower)
            {
                UpgradeTowerEventArgs upgradeArgs = e as UpgradeTowerEventArgs;
                if (upgradeArgs != null && null != upgradeArgs.UpgradedTower && _parentTower == upgradeArgs.UpgradedTower)
                {
                    AbilitySettingsSL settings = _parentTower.shooter.abilityComponent.GetAbilityWithType(AbilityType).settings;
                    if (null != parentComponent && null != parentComponent.parentAffect)
                    {
                        if (parentComponent.parentAffect.info.gameObject && settings.radius > 0.0f)
                        {
                            parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each tracked enemy still flagged is unflagged and its invisibility stopped. The list is
        /// emptied and the newcomer count reset to 0 before the base deactivation, so a later
        /// LateUpdateHandler starts from nothing.
        /// </summary>
        public override void Deactivate()
        {
            if (_enemiesToAffect != null)
            {
                foreach (BaseEnemyEntity enemy in _enemiesToAffect)
                {
                    if (FlagsHelper.IsSet(enemy.enemyBitFlag, EnemyBitFlags.Antistealth))
                    {
                        enemy.UnsetBitType(EnemyBitFlags.Antistealth);
                        Affect invisAffect = enemy.GetAffectWithAbilityType(AbilityTypes.Invisible);
                        if (null != invisAffect)
                        {
                            invisAffect.abilityComponent.GetAbilityWithType(AbilityTypes.Invisible).Stop();
                        }
                    }
                }

                _enemiesToAffect.Clear();
            }
            
            _newcomersCount = 0;
            base.Deactivate();
        }
    }
}
