/*
 * Bullet that keeps flying after its first hit and can strike several enemies. Each frame it runs
 * the shooter's algorithm. After a hit it deactivates once farther than the shooter's
 * bulletFlyDistance from the shooter, or when its hit count reaches bulletHitsAmount. OnShooted
 * reads both limits from the parent, cast to LinearShooter.
 */
using com.fenbenix.td.core;
using UnityEngine;

public class MultiHitBulletEntity : BaseBulletEntity
{
	#region fields

	protected float _flyDistance;
	protected float _hitsAmount;
	protected int _hits;

	public Vector3 translateVector;
	public Vector3 startPosition;

	public Vector3 NormalizedTranslateVector
	{
		get
		{
			return translateVector.normalized;
		}
	}
	
	public float firstHitMagnitude;
	
	/*Debug*/
	public bool Hitted
	{
		get { return _isHitted; }
	}
	#endregion


	#region C-tors

	#endregion


	#region Eventhandlers

	public override void Update()
	{
		base.Update();

		if (!isActive)
			return;

		if (null != shootAlgorithmDelegate)
			shootAlgorithmDelegate(this);

		if (_isHitted)
		{
			var distanceVector = info.transform.position - parentShooter.info.transform.position;
			if (distanceVector.sqrMagnitude > _flyDistance * _flyDistance)
			{
				Deactivate();
			}
		}
	}


	#endregion


	#region Methods

	#region IShootable Members

	public override void OnShooted()
	{
		base.OnShooted();
		_isHitted = false;
		_hits = 0;
		lastMagnitudeToTarget = int.MaxValue;
		startPosition = this.parentShooter.transform.position;
		_flyDistance = (this.parentShooter as LinearShooter).bulletFlyDistance;
		_hitsAmount = (this.parentShooter as LinearShooter).bulletHitsAmount;
		
	}

	/// <summary>
	/// On the first hit only, the shooter-to-target vector is divided by the flight time on x and z
	/// with y zeroed, giving a horizontal velocity per second. Example: 12 units along x after 0.5
	/// s gives an x of 24. firstHitMagnitude keeps the undivided distance.
	/// </summary>
	public override void OnHitted()
	{
		if(!_isHitted)
		{
			translateVector = targetPoint - parentShooter.info.transform.position;	
			firstHitMagnitude = translateVector.magnitude;
			translateVector.x = translateVector.x/this.aliveTime;
			translateVector.z = translateVector.z/this.aliveTime;
			translateVector.y = 0;
		}
		
		_isHitted = true;
		_hits++;
	}

	protected override void ApplyHit()
	{
		base.ApplyHit();

		// A bulletHitsAmount of zero or less never ends the bullet by count; only OnHitted
		// increments _hits.
		if (_hitsAmount > 0 && _hits >= _hitsAmount)
		{
			Deactivate();
		}
	}
	
	/// <summary>
	/// Any alive enemy the shooter may target becomes currentTarget and is hit immediately,
	/// bypassing the hitDelay wait in Update.
	/// </summary>
	public override void OnTriggerEnter(Collider collider)
	{
		BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
		if (null != enemy && enemy.isAlive && (parentShooter as BaseShooter).AbleShootToEnemyType(enemy))
		{
			currentTarget = enemy;
			ApplyHit();
		}
	}

	#endregion

	#endregion
}
