/*
 * Fires projectiles along a quadratic Bezier arc from the tower to its target. Each frame, Update
 * aims at the current enemy, picks a new target when needed and counts up a delay. Once that delay
 * reaches the fire interval, the tower is ready and it has line of sight, Update calls Shoot.
 * Shoot and InitializeBullet both place the arc's peak a fixed height above the midpoint between
 * tower and enemy. TranslateBullet then rebuilds the curve on every step, using aliveTime times
 * bulletSpeed as the curve parameter, so a bullet lands once that product reaches 1.
 */
using UnityEngine;

using System.Collections.Generic;

using com.fenbenix.td.core;

// Как правило является дальним одноразовым, 
// Этот тип обстрела является самым логически корректным при дальних обстрелах. 
// Запускает снаряд в определённую точку (центр масс) с повышением по касательной к этой точки. 
public class BallisticShooter : InterceptorShooter
{
    /// <summary>
    /// Holds the curve last built in TranslateBullet; the shown code only reads it to draw gizmos.
    /// </summary>
    protected QuadBez _bezier;
    //контрольная точка кривой
    protected Vector3 _curveControlPoint;
    //контрольная точка в центре кривой
    protected Vector3 _centerControlPoint;
    //стартовая позиция
    protected Vector3 _shootPosition;

    //высота прицельной дуги
    public float curveHeight = 200f;

    public override BaseEnemyEntity currentEnemyToShoot { 
		get { return _currentEnemyToShoot; }
		set { 
            // The previous enemy is told it lost focus only when the target really changes to
            // something else, and the cached aim point is cleared on every assignment.
            if (value != _currentEnemyToShoot && null != _currentEnemyToShoot)
                _currentEnemyToShoot.OnLoseFocusBy(this);
			_currentEnemyToShoot = value;
            _lastTargetPoint = Vector3.zero;
		}
	}

    public Vector3 curveControlPoint 
	{
    	get { return _curveControlPoint; }
    	set { _curveControlPoint = value; }
  	}

    public Vector3 centerControlPoint 
	{
    	get { return _centerControlPoint; }
    	set { _centerControlPoint = value; }
  	}
      
    public override void Activate()
    {
        base.Activate();

        this._shootPosition = this.info.transform.position;
    }
      
    public override bool Shoot(BaseEnemyEntity target)
    {
        // The offset is purely vertical, using the height of the previous shoot position: a tower
        // at y = -10 with curveHeight 200 gives (0, 210, 0).
        _curveControlPoint = new Vector3(0, Mathf.Abs(this._shootPosition.y) + curveHeight, 0);
        // Midpoint plus offset, e.g. tower (0,0,0) and enemy (100,0,0) give (50,200,0).
        _centerControlPoint = ((this.info.transform.position + target.info.transform.position) * 0.5f) + _curveControlPoint;

        // Updated after the offset above is computed, so that offset still uses the earlier stored
        // position.
        this._shootPosition = this.info.transform.position;

        _lastTargetPoint = _centerControlPoint;

        return base.Shoot(target);
    }
    
    protected override bool TranslateBullet(OneHitBulletEntity bullet, Vector3 targetPosition, float magnitudeToTarget)
    {
        // The control point follows the current target position, so the arc bends toward a moving
        // target on each step.
        Vector3 centerPoint = (_shootPosition + targetPosition) * 0.5f;
        centerPoint = centerPoint + this._curveControlPoint;

        _bezier = new QuadBez(this._shootPosition, targetPosition, centerPoint);

        // Curve parameter t, e.g. speed 0.5 after 1.2 s alive gives t = 0.6; at t >= 1 the bullet
        // is left in place and arrival is reported.
        float time = bullet.aliveTime * bullet.bulletSpeed;
        if (time < 1)
        {
            // Turning before moving points the bullet from its old position toward its new point
            // on the curve.
            bullet.info.transform.LookAt(_bezier.Interp(time));
            bullet.info.transform.position = _bezier.Interp(time);
        }

        return (time >= 1);
    }

    protected override float CalculateBulletReachTargetTime(Transform targetBulletTransform)
    {
         float timeToTarget = 0;

        // A pooled bullet of this type is borrowed only to read its speed after the current
        // modifier is applied, then released; with no free bullet the estimate stays 0.
        BaseBulletEntity bullet = BulletsPool.GetFreeObject(
       delegate( BaseBulletEntity ab) 
       {
           return (ab.bulletType == bulletType);
       }, 
       bulletType);

       if (null != bullet)
       {
           if (null != bullet.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
           {
               bullet.modifierComponent.ApplyModifier(modifierComponent.currentModifier, true);
           }
           
           // Since t reaches 1 after 1 / bulletSpeed seconds, a speed of 0.5 means 2 seconds of
           // flight.
           timeToTarget = 1 / (bullet.bulletSpeed);

           BulletsPool.ReleaseObject(bullet);
       }

       return timeToTarget;
    }

    public override void Update()
    {
        if (!isActive)
            return;

        CheckForDeadAffects();

        if (GameManager.Instance.currentGameState != GameStates.Play)
            return;

        if (_enemiesToShoot.Count == 0)
        {
            // While idle the delay grows until it reaches the fire interval, so the first enemy
            // that shows up can be fired at without waiting.
            if (_shootingDelay < _nextFireTime)
                _shootingDelay += Time.deltaTime;

            return;
        }

        // A new target is sought when there is none, on every frame in ByAbility mode, or when the
        // head of the list is another shootable enemy with a different attack priority.
        if (null == currentEnemyToShoot ||
            (entitySL.shootType == ShootTypes.ByAbility && _enemiesToShoot.Count > 0) ||
            (AbleShootToEnemyType(_enemiesToShoot[0]) && 
            (_enemiesToShoot[0] != currentEnemyToShoot) &&
            (_enemiesToShoot[0].attackPriority != currentEnemyToShoot.attackPriority)))
        {
            // ищем новую цель если есть
            GetTarget(null, null);
        }
        
        if (null != _currentEnemyToShoot)
        {
            if (currentEnemyToShoot.isAlive && currentEnemyToShoot.isActive)
            {
                // Aims at the enemy's center offset rather than its pivot.
                Vector3 targetPosition = currentEnemyToShoot.info.transform.position +
                    currentEnemyToShoot.centerPoint;

                Vector3 targetDirection = targetPosition - info.transform.position;

                Quaternion rotTo = Quaternion.LookRotation(targetDirection);

                info.transform.rotation = rotTo;
            }
            else
            {
                // Враг умер - переключаемся на слежение за другим
                // Пока - нету переключения
                currentEnemyToShoot = null;
            }
        }

        _shootingDelay += Time.deltaTime;

        if (_shootingDelay >= _nextFireTime && null != currentEnemyToShoot && parentTower.IsReadyToShoot)
        {
            if (_isOnLOS)
            {
                if (this.Shoot(currentEnemyToShoot))
                {
                      if (null != _geEntitySL.sfx)
                      {
                          GameEntitySFXSL sfx;

                          for (int i = 0; i < _geEntitySL.sfx.Length; i++)
                          {
                              sfx = _geEntitySL.sfx[i];

                              // Only the first "attack" sound is played, at 0.6 relative volume.
                              if (sfx.eventName.Equals("attack"))
                              {
                                  sfx.relativeVolume = 0.6f;
                                  AudioManager.Instance.PlayEvent(sfx, this.gameObject.transform);
                                  break;
                              }
                          }
                    }
                    
                    if (null != modifierComponent && null != modifierComponent.currentModifier && 
                        modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate) &&
                        modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue != 0)
                    {
                        // The interval is the reciprocal of the FireRate value, so a rate of 4
                        // fires every 0.25 seconds.
                        _nextFireTime = 1.0f / (_modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue);
                    }
                    
                    _shootingDelay = 0;
                
                    if (entitySL.shootType == ShootTypes.ByAbility)
                        currentEnemyToShoot = null;
                }
                else
                {                   
                    // Dropping the target and zeroing the interval lets the next target be fired
                    // at as soon as it is found.
                    currentEnemyToShoot = null;
                    _nextFireTime = 0;
                }
            }
            else
            {   
                currentEnemyToShoot = null;
                this._nextFireTime = 0;
            }
        }
    }

    protected override BaseBulletEntity InitializeBullet(List<GameEntity> targets = null)
    {
        BaseBulletEntity bulletEntity = base.InitializeBullet(targets);

        if (null != currentEnemyToShoot)
        {
            // Uses the tower's current position instead of the stored shoot position.
            _curveControlPoint = new Vector3(0, Mathf.Abs(this.info.transform.position.y) + curveHeight, 0);

            this._centerControlPoint = ((this.info.transform.position + currentEnemyToShoot.info.transform.position) * 0.5f) + _curveControlPoint;

            _currentTargetPoint = _centerControlPoint;

            LastTargetPoint = _currentTargetPoint;
        }

        return bulletEntity;
    }

    public override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // Only the most recently built curve is drawn.
        if (_bezier != null)
            _bezier.GizmoDraw();
    }

}
