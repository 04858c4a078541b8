/*
 * Fires one bullet that carries the chosen target plus every other hittable enemy inside a cone
 * around the direction to it. The cone's full angle comes from the ConeRadius modifier field and
 * is re-read whenever modifiers are applied, removed or all removed; half of it is also passed to
 * the tower as waitForRotationAngle. Shoot measures angles from the tower's Bone_Y, builds the
 * target list and passes it to BulletShooter.InitializeBullet. When the tower draws gizmos, the
 * last shot's aim and cone edges are stored for OnDrawGizmos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.firing;
using com.fenbenix.td.map;
using com.fenbenix.td.utils;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;


public class ConeShooter : BulletShooter
{
    /// <summary>
    /// Full cone angle in degrees; half of it applies on each side of the aim, so 60 lets enemies
    /// within 30 degrees through.
    /// </summary>
    protected float _coneRadius;
    public override float MainAbilityMultiplierDPS { get { return 2.5f; } }

    //Gizmos
    private Vector3 _gizmoInterceptionPoint;
    private Vector3 _gizmoLeftVector;
    private Vector3 _gizmoRightVector;
    #region modifier events

    protected override void onModifierApplied(Modifier modifierToApply)
    {
        base.onModifierApplied(modifierToApply);

        if (modifierToApply.HasModifierField(ModifierFieldTypes.ConeRadius))
        {
            _coneRadius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.ConeRadius).modValue;
            // The tower waits only until it faces within half the cone, since enemies up to that
            // angle are still covered.
            parentTower.waitForRotationAngle = _coneRadius * 0.5f;
        }
    }

    protected override void onModifierUnapplied(Modifier modifierToUnapply)
    {
        base.onModifierUnapplied(modifierToUnapply);

        if (modifierToUnapply.HasModifierField(ModifierFieldTypes.ConeRadius))
        {
            // Read from the current modifier after removal, so the value reflects what remains
            // applied.
            _coneRadius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.ConeRadius).modValue;
            parentTower.waitForRotationAngle = _coneRadius * 0.5f;
        }
    }

    protected override void onAllModifiersUnapplied()
    {
        base.onAllModifiersUnapplied();
        // Reset first, so the radius read below returns to its default value.
        modifierComponent.currentModifier.ResetToDefault();

        if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.ConeRadius))
        {
            _coneRadius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.ConeRadius).modValue;
            parentTower.waitForRotationAngle = _coneRadius * 0.5f;
        }
    }
    #endregion

    public override bool Shoot(BaseEnemyEntity target)
    {
        // The main target must already be in the shoot list, which also excludes null.
        if (!_enemiesToShoot.Contains(target))
            return false;
        if (!AbleShootToEnemyType(target))
            return false;
        if (target != null)
        {
            Vector3 vectorToTarget = target.info.transform.position - parentTower.Bone_Y.position;
            List<GameEntity> targets = new List<GameEntity>();
            targets.Add(target);

            // The main target is in this list too and its angle to itself is 0, so it is added to
            // targets a second time.
            foreach (BaseEnemyEntity be in _enemiesToShoot)
            {
                Vector3 vector = be.info.transform.position - parentTower.Bone_Y.position;

                // Example: with _coneRadius 90, an enemy 40 degrees off the aim is included and
                // one 50 degrees off is not.
                if (Vector3.Angle(vectorToTarget, vector) <= _coneRadius*0.5f)
                {
                    if (AbleShootToEnemyType(be))
                        targets.Add(be);
                }
            }

            BaseBulletEntity bullet = InitializeBullet(targets);

            if (null != bullet)
            {
                if (!AbleShootToEnemyType(target)) {
                    BulletsPool.ReleaseObject(bullet);
                    return false;
                }
                
                parentTower.OnShoot();
                bullet.OnShooted();
                bullet.Activate();

                if (parentTower.drawGizmo)
                {
                    Vector3 localPosition = target.info.transform.position;
                    Vector3 enemyPosition = new Vector3(localPosition.x, parentTower.info.transform.position.y, target.info.transform.position.z);
                    _gizmoInterceptionPoint = enemyPosition;
                    // The enemy position is rotated by plus and minus half the cone about Bone_Y's
                    // up axis, then flattened to tower height for drawing.
                    Vector3 leftVector = Quaternion.AngleAxis(_coneRadius*0.5f, parentTower.Bone_Y.up)*enemyPosition;
                    Vector3 rightVector = Quaternion.AngleAxis(-_coneRadius*0.5f, parentTower.Bone_Y.up)*enemyPosition;

                    leftVector.y = parentTower.info.transform.position.y;
                    rightVector.y = parentTower.info.transform.position.y;
                    _gizmoLeftVector = leftVector;
                    _gizmoRightVector = rightVector;
                }
                return true;
            }

            // Reached only when no bullet was obtained.
            targets.Clear();
            targets.TrimExcess();
        }
        return false;
    }

    public override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // Nothing is drawn until a shot with gizmos enabled has stored a point.
        if (Vector3.zero != _gizmoInterceptionPoint)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(parentTower.info.transform.position, _gizmoInterceptionPoint);
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(parentTower.info.transform.position, _gizmoLeftVector);
            Gizmos.DrawLine(parentTower.info.transform.position, _gizmoRightVector);
        }
    }
}
