/*
 * Gives enemies inside a radius around the parent affect an open-ended buff while they stay there.
 * Start attaches a trigger collider of settings.radius to the parent affect, with this ability as
 * its delegate. OnTriggerEnter records qualifying enemies in _enemiesToAffect and raises the
 * _newcomersCount and _haveToApplyOnTarget flags. OnTriggerEnterHandler builds a fresh pooled
 * affect holding an AbilityBuff with negative duration and applies it on behalf of the owner. When
 * an enemy leaves, or this ability is deactivated, the negative-duration buff that came from this
 * owner is pinged down.
 */
using System;
using System.Collections.Generic;

using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;
using com.fenbenix.td.map;
using com.fenbenix.td.entities;

using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityRangeBuff : Ability
    {
        public AbilityRangeBuff()
            : base()
        {
        }
        
        public AbilityRangeBuff(AbilitySettingsSL settings)
            : base(settings)
        {
        }

        public override void Start()
        {
            // Returning early while already working keeps a repeated Start from attaching a second
            // collider.
            if (IsWorking) return;

            if (null != (parentComponent) && null != (parentComponent.parentAffect))
            {
                // No collider is created when the affect has no game object or the radius is zero
                // or negative, so no enemies are ever buffed.
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                }
            }

            base.Start();
        }

        protected override void AddAbilityFX()
        {
            if (parentComponent.parentAffect.Destination == parentComponent.parentAffect.Source) // Do not show fx over self
                return;
            
            base.AddAbilityFX();
        }

        public override void OnTriggerEnter(Collider collider)
        {
            BaseEnemyEntity beEnemy = collider.transform.GetComponent<BaseEnemyEntity>();
            // An enemy already in the list is ignored entirely. Enemies that fail the
            // path-movement or totem test are never stored, so they still count as newcomers and
            // raise the apply flag on every entry.
            if (beEnemy != null && !_enemiesToAffect.Contains(beEnemy))
            {
               if (beEnemy.moveComponent is MoveByPathComponent && !beEnemy.isTotem)
               {
                    _enemiesToAffect.Add(beEnemy);
               }

                _newcomersCount++;
                _haveToApplyOnTarget = true;
            }
        }

        protected override void OnTriggerEnterHandler(BaseEnemyEntity enemyInRange)
        {
            // The entity that is the source of the owning affect is never buffed by its own aura.
            if (parentComponent.Owner is Affect && enemyInRange == ((Affect)parentComponent.Owner).Source) return;

            if (enemyInRange != null)
            {
                if (enemyInRange.isAlive && enemyInRange.isActive)
                {
                    // If the pool returns null, the enemy simply gets no buff.
                    Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
                    if (null != affect)
                    {
                        AbilitySL grSettings = new AbilitySL();
                        grSettings.settings = new AbilitySettingsSL();
                        grSettings.settings.abilityType = AbilityTypes.Buff;
                        // A negative duration marks the buff as open-ended. The exit and
                        // deactivate paths only remove buffs with durationSeconds below zero, and
                        // that is how they find this one.
                        grSettings.settings.durationSeconds = -1;
                        grSettings.settings.trigger = AbilityTriggers.Constant;
                        grSettings.settings.healthPercent = settings.healthPercent;
                        grSettings.settings.fx = settings.fx;
                        // The `as` cast yields null if the factory returns anything other than an
                        // AbilityBuff.
                        AbilityBuff grAbility = Ability.CreateAbility(grSettings.settings.CloneSettings()) as AbilityBuff;
                        grAbility.WaitForPingUp = true;
                        List<IAbility> abilities = new List<IAbility>();
                        abilities.Add(grAbility);
                        affect.InitializeAffect(new Modifier(), abilities, 1);
                        affect.Activate();
                        // The owner passed here becomes the buff affect's Source, which the
                        // removal paths compare against.
                        affect.ApplyToEntityBy(enemyInRange, parentComponent.Owner);
                    }
                }
            }
        }

        protected override void OnTriggerExitHandler(BaseEnemyEntity enemyOutRange)
        {
            if (enemyOutRange == null) return;

            Affect aBuff = enemyOutRange.GetAffectWithAbilityType(AbilityTypes.Buff);
            if (null != aBuff && aBuff.Source == parentComponent.Owner)
            {
                IAbility iBuff = aBuff.abilityComponent.GetAbilityWithType(AbilityTypes.Buff);
                // Only open-ended buffs are pinged down; timed buffs from the same owner are left
                // to expire on their own.
                if (iBuff.settings.durationSeconds < 0)
                {
                    iBuff.PingDown(true);
                    // After the buff pings itself down, its parent component is told so it can
                    // react to the change.
                    iBuff.parentComponent.OnAbilityPingDown(iBuff);
                }
            }
        }

        public override void Deactivate()
        {
            if (_enemiesToAffect != null)
            {
                // This loop repeats the exit logic for every tracked enemy before base.Deactivate,
                // so enemies still in range lose this owner's open-ended buff.
                foreach (BaseEnemyEntity ge in _enemiesToAffect)
                {
                    if (ge != null)
                    {
                        Affect aBuff = ge.GetAffectWithAbilityType(AbilityTypes.Buff);
                        if (null != aBuff && aBuff.Source == parentComponent.Owner)
                        {
                            IAbility iBuff = aBuff.abilityComponent.GetAbilityWithType(AbilityTypes.Buff);
                            if (iBuff.settings.durationSeconds < 0)
                            {
                                iBuff.PingDown(true);
                                iBuff.parentComponent.OnAbilityPingDown(iBuff);
                            }
                        }
                    }
                }
            }

            base.Deactivate();
        }
    }
}
