/*
 * Fires multi-hit bullets that home on the predicted point until their first hit and then fly
 * straight on. WarmUp reads fly distance and hits amount from the current modifier. Shoot stores
 * the target's mesh offset, which the homing methods add to the bullet's target point.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;

public class LinearShooter : InterceptorShooter
{
    private float _bulletFlyDistance;
    private float _bulletHitsAmount;
    private Vector3 _offset;

    public override float MainAbilityMultiplierDPS { get { return 3f; } }

    public float bulletFlyDistance { get { return _bulletFlyDistance; } }

    public float bulletHitsAmount { get { return _bulletHitsAmount; } }

    public override void WarmUp()
    {
        base.WarmUp();
        // Both fields must exist on the current modifier, since their results are used without
        // null checks.
        _bulletFlyDistance = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.BulletFlyDistance).modValue;
        _bulletHitsAmount = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.BulletHitsAmount).modValue;
    }

    public override void ShootAlgorithm(IShootable bullet)
    {
        if (GameManager.Instance.currentGameState != GameStates.Pause)
        {
            var bl = (MultiHitBulletEntity) bullet;
            // Homing lasts until the first hit; afterwards the bullet keeps its direction.
            if (!bl.Hitted)
                MoveToObject(bl);
            else
                MoveStraight(bl);
        }
    }

    public override bool Shoot(BaseEnemyEntity target)
    {
        // One offset per shooter, so each new shot changes it for every bullet still homing.
        if (null != target)
            _offset = target.moveComponent.meshOffsetVector;
        return base.Shoot(target);
    }

    protected virtual void MoveStraight(MultiHitBulletEntity bullet)
    {
        // Moves bulletSpeed times 150 units per second along the stored direction; example: speed
        // 0.1 gives 15 units per second.
        bullet.info.transform.Translate(new Vector3(
                bullet.NormalizedTranslateVector.x*bullet.bulletSpeed*150f*Time.deltaTime,
                bullet.NormalizedTranslateVector.y*bullet.bulletSpeed*150f*Time.deltaTime,
                bullet.NormalizedTranslateVector.z*bullet.bulletSpeed*150f*Time.deltaTime), Space.World);
    }

    protected virtual void MoveToObject(MultiHitBulletEntity bullet)
    {
        Vector3 distanceToTarget = bullet.targetPoint + _offset - bullet.info.transform.position;
        float magnitudeToTarget = distanceToTarget.sqrMagnitude;
        bool isTranslate = TranslateBullet(bullet, magnitudeToTarget);

        bullet.lastMagnitudeToTarget = magnitudeToTarget;

        bullet.info.transform.LookAt(bullet.targetPoint + _offset);
        if (isTranslate)
        {
            bullet.OnHitted();
        }
    }

    protected virtual bool TranslateBullet(MultiHitBulletEntity bullet, float magnitudeToTarget)
    {
        // Unlike the base class, this always lerps from startPosition, so the path does not
        // depend on the frame rate.
        float aliveTime = bullet.aliveTime * bullet.bulletSpeed;
        
        bullet.info.transform.LookAt(bullet.targetPoint + _offset);
        if (aliveTime < 1f)
        {
            bullet.info.transform.position = Vector3.Lerp(bullet.startPosition, (bullet.targetPoint + _offset), aliveTime);
        }
        
        // Unlike the base version, the hit radius also scales with timeScale.
        float distToHit = bullet.distanceToHit*bullet.distanceToHit*(bullet.bulletSpeed*bullet.bulletSpeed*Time.timeScale);

        return (magnitudeToTarget < distToHit) || 
            (bullet.lastMagnitudeToTarget < magnitudeToTarget) || (aliveTime >= 1f);
    }
}
