/*
 * Aims bullets at a predicted interception point instead of an enemy's current position, then
 * moves them there each frame. InitializeBullet asks GetInterceptionPoint for the first target
 * and, if none is found, tries the other enemies to shoot in order. For path-following enemies,
 * GetInterceptionPoint walks upcoming path nodes and picks the first in-range tile that the enemy
 * reaches after the bullet would, using reach times that CalculateBulletReachTargetTime stored in
 * the tiles dictionary. ShootAlgorithm drives MoveToObject and TranslateBullet, which lerp the
 * bullet and report a hit. Vector3.zero stands for "no point found" throughout.
 */
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.ai;
using com.fenbenix.td.firing;
using com.fenbenix.td.map;
using com.fenbenix.td.utils;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

public class InterceptorShooter : BulletShooter
{
    /// <summary>
    /// Last computed point, returned by GetInterceptionPoint and drawn as a gizmo.
    /// </summary>
    protected Vector3 _interceptionPoint = Vector3.zero;
    
    public bool drawInterceptionLine;
    /// <summary>
    /// Squared distance from bullet to target measured at launch.
    /// </summary>
    protected float _startMagnitudeToTarget;

    /// <summary>
    /// When set, aims at the enemy's current position instead of predicting, and flight steers
    /// toward the live enemy position.
    /// </summary>
    public bool noAdvance;

    protected override BaseBulletEntity InitializeBullet(List<GameEntity> targets)
    {
        BaseBulletEntity bullet = null;

        // An empty target list, or no current modifier, gives null.
        if (_modifierComponent != null && _modifierComponent.currentModifier != null && targets.Count > 0)
        {
            Vector3 interceptionPoint = Vector3.zero;
            interceptionPoint = GetInterceptionPoint(targets[0] as BaseEnemyEntity);
            bool isShootable = true;
            if (interceptionPoint == Vector3.zero)
            {
                // When the first target has no point, the loop scans the shoot list in order; the
                // first enemy with a non-zero point replaces targets[0] and becomes
                // currentEnemyToShoot.
                PushToEnd(targets[0] as BaseEnemyEntity);

                for (int i = 0; i < _enemiesToShoot.Count; i++)
                {
                    interceptionPoint = GetInterceptionPoint(_enemiesToShoot[i]);

                    if (Vector3.zero != interceptionPoint)
                    {
                        targets[0] = _enemiesToShoot[i];
                        currentEnemyToShoot = _enemiesToShoot[i];
                        // After a target switch the shot proceeds only if the tower already faces
                        // the new target; otherwise null is returned and no bullet is taken.
                        isShootable = parentTower.IsLookingAtTarget();
                        break;
                    }
                }
            }
            // Recorded even when zero, so a failed search also updates the last target point.
            _currentTargetPoint = interceptionPoint;
            _lastTargetPoint = _currentTargetPoint;
            if (interceptionPoint != Vector3.zero && isShootable)
            {
                bullet = BulletsPool.GetFreeObject(ab => ab.bulletType == bulletType, bulletType);
                Logger.LogInfo("Spawn " + bullet + " for " + parentTower);

                if (bullet != null)
                {
                    // Spawns at the shooter's own position, not one unit ahead as in the base
                    // class.
                    bullet.spawnPosition = info.transform.position;

                    bullet.parentShooter = this;
                    // The bullet gets a copy, so later changes to targets do not reach it.
                    bullet.InitializeWithTargetAndModifier(new List<GameEntity>(targets),
                        modifierComponent.currentModifier,
                        abilityComponent.Clone(entityType, false),
                        ShootAlgorithm, interceptionPoint);

                    _startMagnitudeToTarget = (bullet.currentTarget.info.transform.position - bullet.info.transform.position).sqrMagnitude;
                    bullet.info.transform.LookAt(bullet.targetPoint);
                }
                else
                    Logger.LogWarning("There is not enough bullets in the pool. Increase pool size or decrease fire rate.");
            }
            else
                return null;
        }

        return bullet;
    }

    /// <summary>
    /// Функция, задающая алгоритм выстрела для снаряда
    /// </summary>
    /// <param name="bullet">Снаряд</param>
    public override void ShootAlgorithm(IShootable bullet)
    {
        // Bullets stand still while paused; the cast requires a OneHitBulletEntity and throws for
        // any other bullet type.
        if (GameManager.Instance.currentGameState != GameStates.Pause)
            MoveToObject((OneHitBulletEntity)bullet);
    }

    /// <summary>
    /// Used to find the interception point that the player have to shoot the enemy
    /// </summary>
    /// <returns>The interception point.</returns>
    protected virtual Vector3 GetInterceptionPoint(BaseEnemyEntity target)
    {
        // Used when the enemy has no Speed field.
        float targetSpeed = 1f;

        Vector3 offset = Vector3.zero;
        if (target != null)
        {
            if (null != target.modifierComponent && null != target.modifierComponent.currentModifier && target.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
            {
                targetSpeed = target.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
            }
            if (null != target.moveComponent)
            {
                offset = target.moveComponent.meshOffsetVector;

                // Returns the current position without adding the mesh offset.
                if (noAdvance)
                {
                    _interceptionPoint = target.info.transform.position;
                    return _interceptionPoint;
                }
                //Для противников использующих компонент перемещения по пути.
                if (target.moveComponent is MoveByPathComponent)
                {
                    var moveByPathComponent = (MoveByPathComponent) target.moveComponent;

                    //Если противник не двигается или это статик объект
                    if (targetSpeed == 0f || moveByPathComponent.Immovable)
                    {
                        // A stopped enemy is aimed at its current node and an immovable one at its
                        // currentPosition, both plus the mesh offset.
                        if (!moveByPathComponent.Immovable)
                            _interceptionPoint = moveByPathComponent.CurrentNode.Value.info.transform.position;
                        else
                            _interceptionPoint = moveByPathComponent.currentPosition;

                        return _interceptionPoint + offset;
                    }

                    // Counts how many nodes ahead of the enemy are being checked.
                    int i = 0;
                    var nodeToAnticipate = ((MoveByPathComponent) target.moveComponent).GetTargetNode(i);

                    if (nodeToAnticipate != null && nodeToAnticipate.Value.tileType != TileTypes.Prime && _tilesInRange != null)
                    {
                        MapWaypointEntity interceptionTile = null;

                        // The walk ends at the first node outside the range dictionary; if no tile
                        // was picked by then, zero is returned.
                        while (nodeToAnticipate != null && (_tilesInRange.ContainsKey(nodeToAnticipate.Value)))
                        {
                            if (nodeToAnticipate != null && nodeToAnticipate.Value.tileType != TileTypes.Prime)
                            {
                                float waitTime;
                                var isValue = _tilesInRange.TryGetValue(nodeToAnticipate.Value, out waitTime);
                                if (isValue)
                                {
                                    // Estimated arrival at node i is now plus (tile width times i
                                    // plus distanceProximity) divided by speed; both sides add the
                                    // same clock, so the test is estimate over waitTime. Example:
                                    // width 2, i 3, proximity 0.5, speed 2 gives 3.25 s, chosen if
                                    // the bullet needs less.
                                    float nodeApproximateTime = Time.realtimeSinceStartup +
                                                                (nodeToAnticipate.Value.info.bounds.size.x*i +
                                                                 target.moveComponent.distanceProximity)/
                                                                (targetSpeed > 0 ? targetSpeed : 1);
                                    if (nodeApproximateTime > Time.realtimeSinceStartup + waitTime)
                                    {
                                        interceptionTile = nodeToAnticipate.Value;
                                        break;
                                    }
                                }
                                else
                                {
                                    interceptionTile = null;
                                    break;
                                }
                            }
                            i += 1;
                            nodeToAnticipate = ((MoveByPathComponent)target.moveComponent).GetTargetNode(i);
                        }

                        if (null != interceptionTile)
                        {
                            _interceptionPoint = interceptionTile.info.transform.position + offset;
                            // The tile point is adjusted for the enemy's swarm position.
                            _interceptionPoint = target.moveComponent.GetSwarmedTargetPoint(_interceptionPoint);
                            var crazyCode = ((MoveByPathComponent) target.moveComponent).GetTargetNode(i - 1);
                            // When GetTargetNode(i - 1) returns a node, the point moves back along
                            // the enemy's forward by half the tile depth.
                            if (crazyCode != null)
                            {
                                _interceptionPoint -= target.info.transform.forward*interceptionTile.info.bounds.extents.z;
                            }
                            return _interceptionPoint;
                        }
                        return Vector3.zero;
                    }
                }
            }
        }
        else
            return Vector3.zero;
        //точка перехвата = точка объекта + направление перемещения * скорость объекта * (Время предварительного выстрела*смещение).  
        return target.info.transform.position + offset + 
            target.info.transform.forward * targetSpeed * Time.timeScale*2;
    }
    /// <summary>
    /// Перемещение снаряда к объекту
    /// </summary>
    /// <param name="bullet"></param>
    protected virtual void MoveToObject(OneHitBulletEntity bullet)
    {
        // Squared distance to the predicted point, compared against squared values in
        // TranslateBullet.
        Vector3 distanceToTarget = bullet.targetPoint - bullet.info.transform.position;
        float magnitudeToTarget = distanceToTarget.sqrMagnitude;
        Vector3 lastPos = bullet.targetPoint;

        if (null != bullet.currentTarget)
        {
            lastPos = bullet.currentTarget.info.transform.position;
        }
        // Normally heads to the predicted point; with noAdvance it heads to the live enemy
        // position when a target exists.
        bool isTranslate = TranslateBullet(bullet, !noAdvance ? bullet.targetPoint : lastPos, magnitudeToTarget);

        // Stored after the test, so the next frame can detect whether the distance grew.
        bullet.lastMagnitudeToTarget = magnitudeToTarget;

        if (isTranslate)
        {
            bullet.OnHitted();
        }
    }

    protected virtual bool TranslateBullet(OneHitBulletEntity bullet, Vector3 targetPosition, float magnitudeToTarget)
    {
        // aliveTime times bulletSpeed is the lerp fraction; each frame lerps from the current
        // position, so steps shrink near the end, and at 1 or more the bullet stops moving.
        float aliveTime = bullet.aliveTime * bullet.bulletSpeed;
        if (aliveTime < 1f)
        {
            bullet.info.transform.LookAt(bullet.targetPoint);
            bullet.info.transform.position = Vector3.Lerp(bullet.info.transform.position, targetPosition, aliveTime);
        }
        
        // Squared hit radius scaled by speed. Example: distanceToHit 0.5 and speed 2 give 1, a hit
        // within 1 unit.
        float distToHit = bullet.distanceToHit*bullet.distanceToHit*(bullet.bulletSpeed*bullet.bulletSpeed) ;

        // A hit is reported when close enough, when the distance grew since last frame, or when
        // the fraction reaches 1.
        return (magnitudeToTarget < distToHit) || 
            (bullet.lastMagnitudeToTarget < magnitudeToTarget) || (aliveTime >= 1f);
    }

    protected override float CalculateBulletReachTargetTime(Transform targetBulletTransform)
    {
        float timeTarget = 0;
        // Borrows a free pool bullet only to read its speed under this shooter's modifier, then
        // releases it.
        BaseBulletEntity tempBullet = BulletsPool.GetFreeObject(ab => ab.bulletType == bulletType, bulletType);
        if (null != tempBullet)
        {
            if (null != tempBullet.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
            {
                tempBullet.modifierComponent.ApplyModifier(modifierComponent.currentModifier, true);
            }

            if (null != targetBulletTransform)
            {
                float dist = (info.transform.position - targetBulletTransform.position).magnitude;
                // Example: distance 20 and bulletSpeed 0.5 give 20 / 0.5 / 1000 = 0.04.
                timeTarget = dist / (tempBullet.bulletSpeed) / 1000;
            }

            BulletsPool.ReleaseObject(tempBullet);
        }

        return timeTarget;
    }

    public override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (Vector3.zero != _interceptionPoint)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(info.transform.position, _interceptionPoint);
        }
    }
}
