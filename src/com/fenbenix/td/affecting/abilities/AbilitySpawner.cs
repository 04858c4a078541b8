/*
 * When applied, spawns extra enemies at the position of the source enemy. The new enemies use the
 * source's checkpoint list, target checkpoint index, current node and wave state. Nothing spawns
 * unless the source is an enemy moving by path and a WavesManager exists. The method still returns
 * true whenever a spawn type is set and the count is positive.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.ai;
using com.fenbenix.td.map;

using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilitySpawner : Ability
    {
        public AbilitySpawner()
            : base()
        {
        }

        public AbilitySpawner(AbilitySettingsSL settings)
            : base(settings)
        {
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (settings.spawnEnemyType != null && settings.spawnEnemyCount > 0)
                {
                    BaseEnemyEntity enemy = parentComponent.parentAffect.Source as BaseEnemyEntity;

                    if (null != enemy)
                    {
                        MoveByPathComponent moveComponent = enemy.moveComponent as MoveByPathComponent;

                        if (WavesManager.Instance != null && null != moveComponent)
                        {
                            // Spawns are staggered by the loop index: with spawnEnemyDelay 0.5 and
                            // a count of 3, the delays are 0, 0.5 and 1.0, so the first enemy gets
                            // no delay.
                            for (int ii = 0; ii < settings.spawnEnemyCount; ++ii)
                                WavesManager.Instance.SpawnEnemyWithDelay(settings.spawnEnemyType, null, moveComponent.CheckpointNodes, moveComponent.TargetCheckpointIndex, moveComponent.CurrentNode, 0, enemy.waveState, ii * settings.spawnEnemyDelay);
                        }
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
