/*
 * Hits every live, active, hittable enemy in the shoot list at once without bullets; the target
 * argument is not used.
 */
using UnityEngine;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.firing;
using com.fenbenix.td.map;
using com.fenbenix.td.utils;
using com.fenbenix.td.affecting.modifiers;

/// <summary>
/// Shoots all enemies in area
/// </summary>
public class ZoneFireShooter : BaseShooter
{
    public override void ShootAlgorithm(IShootable bullet)
    {
    }

    public override bool Shoot(BaseEnemyEntity target)
    {
        bool shooted = false;
        for (int i = 0; i < _enemiesToShoot.Count; i++)
        {
            BaseEnemyEntity enemy = _enemiesToShoot[i];
            if (enemy != null && enemy.isAlive && enemy.isActive)
            {
                if (!AbleShootToEnemyType(enemy))
                    continue;
                shooted = true;
                OnHit(enemy);
            }
        }
        // The tower is notified once per volley, and only if at least one enemy was hit.
        if (shooted) {
            parentTower.OnShoot();
            return true;    
        }
        return false;
    }
}
