/*
 * Spawns extra enemies when the enemy carrying this ability dies. Start hooks SpawnTransporters to
 * the source enemy's onDie and adds spawnEnemyCount to its wave's totalCreepsCount in advance. On
 * death, the spawns follow the same checkpoint list from the dead enemy's current node. They are
 * skipped during a kill-all or when the current timer stage exists but is not a Battle stage.
 * Deactivate removes the onDie hook.
 */
using System;

using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.ai;
using com.fenbenix.td.map;

using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityTransporter : Ability
    {
        public AbilityTransporter()
            : base()
        {
        }

        public AbilityTransporter(AbilitySettingsSL settings)
            : base(settings)
        {
        }

        public override void Start()
        {
            base.Start();

            if (null != parentComponent && null != parentComponent.parentAffect && parentComponent.parentAffect.Source != null && parentComponent.parentAffect.Source is BaseEnemyEntity)
            {
                (parentComponent.parentAffect.Source as BaseEnemyEntity).onDie += SpawnTransporters;
            }
            // The wave total is raised at Start, before any spawn happens, and stays raised even
            // if the spawn conditions fail at death.
            BaseEnemyEntity baseEnemy = parentComponent.parentAffect.Source as BaseEnemyEntity;
            if (baseEnemy.waveState != null)
            {
                baseEnemy.waveState.totalCreepsCount += settings.spawnEnemyCount;
            }
        }

        public void SpawnTransporters(object sender, EventArgs e)
        {
            BaseEnemyEntity baseEnemy = sender as BaseEnemyEntity;
            if (baseEnemy != null)
            {
                // The handler unhooks itself on first call, so one death triggers at most one
                // round of spawns.
                baseEnemy.onDie -= SpawnTransporters;
            }
            // Spawning requires the affect's destination to be no longer alive, as well as a spawn
            // type and a positive count.
            if (null != parentComponent && null != parentComponent.parentAffect && parentComponent.parentAffect.Destination != null
                && settings.spawnEnemyType != null && settings.spawnEnemyCount > 0
                && !(parentComponent.parentAffect.Destination as BaseEnemyEntity).isAlive)
            {
                BaseEnemyEntity enemy = parentComponent.parentAffect.Source as BaseEnemyEntity;
                if (null != enemy)
                {
                    MoveByPathComponent moveComponent = enemy.moveComponent as MoveByPathComponent;

                    if (WavesManager.Instance != null && null != moveComponent && !WavesManager.Instance.KillAllInProgress)
                    {
                        // A missing timer stage counts the same as a Battle stage.
                        if (WavesManager.Instance.CurrentTimerStage == null || WavesManager.Instance.CurrentTimerStage.type == StageType.Battle)
                        {
                            // Unlike the spawner ability, every spawn is delayed and the target
                            // checkpoint index is fixed at 1. Example: with delay 1 and a count of
                            // 2, the delays are 1 and 2.
                            for (int i = 0; i < settings.spawnEnemyCount; i++)
                                WavesManager.Instance.SpawnEnemyWithDelay(settings.spawnEnemyType, null, moveComponent.CheckpointNodes, 1,
                                                                          moveComponent.CurrentNode, 0, enemy.waveState,
                                                                          settings.spawnEnemyDelay * (i + 1));

                        }

                    }

                }
            }
        }

        public override void Deactivate()
        {
            if (null != parentComponent && null != parentComponent.parentAffect && parentComponent.parentAffect.Source != null && parentComponent.parentAffect.Source is BaseEnemyEntity)
            {
                (parentComponent.parentAffect.Source as BaseEnemyEntity).onDie -= SpawnTransporters;
            }
            // Unhooking before base.Deactivate means a later death of the source spawns nothing
            // from this ability.
            base.Deactivate();
        }
    }
}
