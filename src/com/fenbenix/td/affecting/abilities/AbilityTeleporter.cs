/*
 * Teleports the destination enemy forward along its path. ApplyToModifier rolls settings.chance,
 * plays the ability fx and, if the base accepts the application, hooks the enemy's onDie and
 * starts TeleportCoroutine on the parent affect. After the end of the frame, the coroutine
 * deactivates and hides the enemy, picks a node settings.stepCount ahead (or one before the
 * finish) and arms a timer of settings.tickSize. UnTeleport brings the enemy back at that node. It
 * is triggered by that timer in Update (only when chance is zero), by unapply, or by death while
 * hidden. Deactivate makes the enemy visible again if it is still hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;
using com.fenbenix.td.map;
using com.fenbenix.td.ai;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityTeleporter : Ability
    {
        /// <summary>
        /// Destination node chosen by the coroutine; cleared once UnTeleport has moved the enemy
        /// there.
        /// </summary>
        protected Node<MapWaypointEntity> _teleportNode;
        /// <summary>
        /// Enemy captured in WarmUp from the affect's destination; null if the destination is not
        /// an enemy.
        /// </summary>
        protected BaseEnemyEntity _abilityOwnerEntity;

        protected float _unApplyTime;
        protected float _unApplyTimer;

        public AbilityTeleporter()
            : base()
        {
        }
        
        public AbilityTeleporter(AbilitySettingsSL settings)
            : base(settings)
        {
        }

        protected override void AddAbilityFX()
        {
            base.AddAbilityFX();

            // An fx with a positive duration is handed to an AutoDestroyer and dropped from
            // _abilityFX and _abilityFXs, which leaves its lifetime to that destroyer.
            if (null != _abilityFX && settings.fx.duration > 0)
            {
                AutoDestroyer ad = _abilityFX.AddAutoDestroyer();
                ad.InitWithGameManager();
                ad.SetDelay = settings.fx.duration;
                ad.Run();
                _abilityFXs.Remove(_abilityFX);
                _abilityFX = null;
            }
        }
        
        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            // The flag is reset on every call before the roll. Example with chance 0.3: a roll of
            // 0.5 exceeds it and the teleport is refused. A chance of 0 skips the roll, so the
            // teleport is always allowed.
            CouldBeApplied = true;
            if (settings.chance != 0)
            {
                System.Random rand = new System.Random();
                float chance = (float)rand.NextDouble();

                if (chance > settings.chance)
                {
                    CouldBeApplied = false;
                }
            }

            // The fx plays before the base check, so it shows even when the roll fails.
            AddAbilityFX();

            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (null != _abilityOwnerEntity)
                {
                    // Unsubscribing first keeps repeated applications from registering the death
                    // handler more than once.
                    _abilityOwnerEntity.onDie -= OnDieHandler;
                    _abilityOwnerEntity.onDie += OnDieHandler;
                }

                parentComponent.parentAffect.StartCoroutine(TeleportCoroutine());
            }

            // The method always returns false, even when a teleport was started.
            return false;
        }

        public override void WarmUp()
        {
            base.WarmUp();

            _abilityOwnerEntity = parentComponent.parentAffect.Destination as BaseEnemyEntity;
        }

        private IEnumerator TeleportCoroutine()
        {
            // The coroutine waits until the end of the current frame before touching the enemy.
            yield return new WaitForEndOfFrame();

            // An enemy that cannot move at this moment is not teleported.
            if (null != _abilityOwnerEntity && null != _abilityOwnerEntity.moveComponent && !_abilityOwnerEntity.moveComponent.isAbleToMove)
            {
                yield break;
            }

            if (null != _abilityOwnerEntity && _abilityOwnerEntity.isActive && _abilityOwnerEntity.isAlive)
            {
                MoveByPathComponent moveComponent = _abilityOwnerEntity.moveComponent as MoveByPathComponent;

                if (null != moveComponent)
                {
                    // The enemy is deactivated and hidden while in transit; UnTeleport and
                    // Deactivate later reverse both calls with true.
                    _abilityOwnerEntity.SetActive(false);
                    _abilityOwnerEntity.HideAll(false);

                    _teleportNode = moveComponent.GetTargetNodeOrBeforeFinish(settings.stepCount);

                    // Arms the return timer for Update; the node search and timer run only for
                    // enemies moving by path.
                    _unApplyTime = settings.tickSize;
                    _unApplyTimer = 0;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // With a nonzero chance the timer is never advanced, so the return depends on unapply,
            // death or Deactivate.
            if (settings.chance != 0)
                return;

            if (IsWorking && _unApplyTime > 0) 
            {
                _unApplyTimer += Time.deltaTime;

                if (_unApplyTimer >= _unApplyTime)
                {
                    UnTeleport();
                    // Zeroing the duration disarms the timer so UnTeleport fires only once.
                    _unApplyTime = 0;
                }
            }
        }

        public override bool UnapplyFromModifier(ref Modifier modifier)
        {
            if (base.UnapplyFromModifier(ref modifier))
            {
                UnTeleport();
                return true;
            }

            return false;
        }

        private void UnTeleport()
        {
            if (null != _abilityOwnerEntity)
            {
                _abilityOwnerEntity.SetActive(true);
                _abilityOwnerEntity.HideAll(true);

                if (null != _abilityOwnerEntity && _teleportNode != null)
                {
                    MoveByPathComponent moveComponent = _abilityOwnerEntity.moveComponent as MoveByPathComponent;
                    if (null != moveComponent)
                    {
                        moveComponent.isAbleToMove = false; // temp condition for update custom target node
                        // The path is rebuilt with the same checkpoints and checkpoint index but
                        // starting from the teleport node, and Reset is called before movement is
                        // switched back on.
                        moveComponent.InitPath(moveComponent.CheckpointNodes, moveComponent.TargetCheckpointIndex, _teleportNode);
                        moveComponent.Reset();
                        moveComponent.isAbleToMove = true;

                        GameObjectInfo goInfo = _abilityOwnerEntity.info;
                        // The enemy's transform jumps to the node's position.
                        goInfo.transform.position = _teleportNode.Value.info.transform.position;

                        // Clearing the node means a second UnTeleport call only reactivates and
                        // unhides the enemy without moving it or replaying the fx.
                        _teleportNode = null;
                    }
                    
                    AddAbilityFX();
                }
            }
        }

        public void OnDieHandler(object sender, EventArgs e)
        {
            // All coroutines on the parent affect stop, which includes a pending teleport.
            parentComponent.parentAffect.StopAllCoroutines();

            if (null != _abilityOwnerEntity)
            {
                _abilityOwnerEntity.onDie -= OnDieHandler;

                // Restoration happens only when the enemy is still inactive, that is, hidden
                // mid-teleport.
                if (!_abilityOwnerEntity.isActive)
                {
                    UnTeleport();
                }
            }
        }

        public override void Deactivate()
        {
            // The enemy is made visible only if it is inactive and has a pending teleport node; it
            // is not moved to that node here.
            if (null != _abilityOwnerEntity && !_abilityOwnerEntity.isActive && _teleportNode != null)
            {
                if (null != parentComponent && null != parentComponent.parentAffect)
                {
                    parentComponent.parentAffect.StopAllCoroutines();
                }

                _abilityOwnerEntity.onDie -= OnDieHandler;
                _abilityOwnerEntity.SetActive(true);
                _abilityOwnerEntity.HideAll(true);
            }

            base.Deactivate();
        }
    }
}
