/*
 * Shooter whose bullets come from one pool that every instance shares through static fields.
 * Bullets are created from library prefabs by type under a "_BulletsMagicContainer" object
 * parented to the scene's "_Bullets" object. WarmUp counts the shooter as live, takes the bullet
 * type from its settings and adds two bullets to the pool. Shoot takes a free bullet of that type,
 * initializes it with the target and the shooter's current modifier and abilities, moves the
 * shooter over the target and activates the bullet. ShootAlgorithm, handed to the bullet as its
 * delegate, then pulls the bullet toward the target each frame until a hit is detected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = com.fenbenix.td.utils.Logger;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using com.fenbenix.td.utils.pool;
using System;

public class BaseMagicBulletShooter : BaseMagicShooter
{

	public string bulletType;
	private string _defaultBulletType;

	public static ReusableObjectPool<BaseBulletEntity> BulletsMagicPool;
	public static Transform BulletsMagicContainer;
	public static GameObject BulletsMagicPoolContainer;
	private static int _liveShooters;
	private bool _countedAsLive;
	

	#region Overrides of GameEntity
	/// <summary>
	/// Each warm-up adds two more bullets to the shared pool. It requires a scene object named
	/// "_Bullets". The shooter is marked not warmed up when the pool is still missing or empty.
	/// </summary>
	public override void WarmUp()
	{
		base.WarmUp();

		if (!_countedAsLive)
		{
			_countedAsLive = true;
			_liveShooters++;
		}

		BulletsMagicContainer = GameObject.Find("_Bullets").transform;
		if(!string.IsNullOrEmpty(_geEntitySL.setting.bulletType))
		{
			bulletType = _geEntitySL.setting.bulletType;
		}
		_defaultBulletType = bulletType;
		PoolBullets(2);

		if (BulletsMagicPool == null || (BulletsMagicPool != null && BulletsMagicPool.Size < 1))
			isWarmedUp = false;
	}

	public override void ResetEntity()
	{
		base.ResetEntity();

		bulletType = _defaultBulletType;

		// deactivate bullets
		if (GameManager.Instance.currentGameState != GameStates.Play && GameManager.Instance.currentGameState != GameStates.Pause && null != BulletsMagicPool)
		{
			foreach (BaseBulletEntity bullet in BulletsMagicPool.AllObjects)
			{
				if (bullet.bulletType == bulletType)
					bullet.Deactivate();
			}
		}
	}

	#endregion

	private void PoolBullets(int bulletsCount)
	{
		if (null == BulletsMagicPoolContainer)
			BulletsMagicPoolContainer = new GameObject("_BulletsMagicContainer");
		
		BulletsMagicPoolContainer.transform.parent = BulletsMagicContainer.transform;
		BulletsMagicPoolContainer.transform.position = Vector3.zero;
		
		LinkedList<BaseBulletEntity> bullets = new LinkedList<BaseBulletEntity>();
		
		for (int i = 0; i < bulletsCount; i++)
		{
			bullets.AddLast(CreateBullet(bulletType, i));
		}
		
		if (null == BulletsMagicPool)
		{
			// The creator builds extra bullets on demand, using the pool's argument as the bullet
			// type and the current pool size as the name index.
			BulletsMagicPool = new ReusableObjectPool<BaseBulletEntity>(
				new DefaultCreator<BaseBulletEntity>(
				   (arg) => CreateBullet(arg.ToString(), BulletsMagicPool.Size)), bullets);
		}
		else
			BulletsMagicPool.AddSource(bullets);
	}


	/// <summary>
	/// Returns null when instantiation does not yield a GameObject. The index only forms the object
	/// name. The new bullet is deactivated at once so it enters the pool inactive.
	/// </summary>
	private BaseBulletEntity CreateBullet(string strBulletType, int index)
	{
			GameObject prefab = GameObject.Instantiate(Library.Instance.GetBulletByName(strBulletType),
															 BulletsMagicPoolContainer.transform.position, Quaternion.identity) as GameObject;
			if (null != prefab)
			{
				prefab.transform.parent = BulletsMagicPoolContainer.transform;
				BaseBulletEntity newBullet = prefab.GetComponent<BaseBulletEntity>();
				newBullet.info.transform.name = "Bullet#" + index;
				newBullet.bulletType = strBulletType;
				newBullet.Deactivate();
				return newBullet;
			}
		return null;
	}
	
	/// <summary>
	/// Casts to OneHitBulletEntity, so this shooter's bullet prefabs must carry that type.
	/// </summary>
	public override void ShootAlgorithm(IShootable bullet)
	{
		MoveToObject((OneHitBulletEntity)bullet);
	}

	/// <summary>
	/// Requires currentTargetToShoot, but aims at the target passed in. A bullet for an enemy type
	/// the shooter cannot hit goes straight back to the pool. The bullet's spawn position was taken
	/// before the shooter moves over the target at its own height, so the bullet starts from the
	/// shooter's previous position.
	/// </summary>
	public override bool Shoot(GameEntity target)
	{
		if (null != currentTargetToShoot)
		{
			BaseBulletEntity bullet = InitializeBullet(new GameEntity[]{ target});
			if (null != bullet)
			{
				if (!AbleShootToEnemyType(target))
				{
					BulletsMagicPool.ReleaseObject(bullet);
					return false;
				}
				
				info.transform.position = new Vector3(target.info.transform.position.x, info.transform.position.y, target.info.transform.position.z);

				parentEntity.OnShoot();
				bullet.OnShooted();
				bullet.Activate();
				return true;
			}
		}
		return false;
	}

	protected virtual BaseBulletEntity InitializeBullet(GameEntity[] targets)
	{
		BaseBulletEntity bullet = null;

		// Needs a non-empty pool and a current modifier. The targets are copied into a new list
		// because the list overload of InitializeWithTargetAndModifier removes the first entry
		// from the list it receives.
		if (BulletsMagicPool.Size > 0 && _modifierComponent != null && _modifierComponent.currentModifier != null)
		{
			bullet = BulletsMagicPool.GetFreeObject(ab => ab.bulletType == bulletType, bulletType);

			if (null != bullet )
			{
				bullet.spawnPosition = info.transform.position;
				bullet.parentShooter = this;
				bullet.InitializeWithTargetAndModifier(new List<GameEntity>(targets), modifierComponent.currentModifier, abilityComponent.Abilities, ShootAlgorithm, Vector3.zero);
			}
			else
				Logger.LogWarning(
					"There is not enough bullets in the pool. Increase pool size or decrease fire rate.");
		}

		return bullet;
	}
	
	protected virtual void MoveToObject(OneHitBulletEntity bullet)
	{
		if (null != bullet && null != bullet.currentTarget)
		{
			var distanceVector = (bullet.currentTarget.info.transform.position - bullet.info.transform.position);
			
			float magnitudeToTarget = distanceVector.sqrMagnitude;

			bool hit = TranslateBullet(bullet, bullet.currentTarget.info.transform.position, magnitudeToTarget);
		
			bullet.lastMagnitudeToTarget = magnitudeToTarget;

			bullet.info.transform.LookAt(bullet.currentTarget.info.transform.position);
			if (hit)
			{
				bullet.OnHitted();
			}
		}
	}

	/// <summary>
	/// timeSpent is aliveTime times bulletSpeed, used as the lerp fraction from the bullet's
	/// current position. Since each frame starts from where the last one ended, the approach speeds
	/// up. Example: speed 2 after 0.25 s moves the bullet halfway to the target. A hit is reported
	/// when the squared distance is under (distanceToHit × speed)² × timeScale, when the distance
	/// grew since the last frame, or when the fraction reaches 1. Example: distanceToHit 3, speed 2
	/// and timeScale 1 give a threshold of 36, that is within 6 units.
	/// </summary>
	protected virtual bool TranslateBullet(OneHitBulletEntity bullet, Vector3 targetPosition, float magnitudeToTarget)
	{
		float timeSpent = bullet.aliveTime * bullet.bulletSpeed;
		
		if(timeSpent < 1)
		bullet.info.transform.position = Vector3.Lerp(bullet.info.transform.position, targetPosition, timeSpent);
		
		float distanceToHitSqr = bullet.distanceToHit * bullet.distanceToHit * bullet.bulletSpeed * bullet.bulletSpeed * Time.timeScale;

		return magnitudeToTarget < distanceToHitSqr || bullet.lastMagnitudeToTarget < magnitudeToTarget || timeSpent >= 1;
	}

	private void OnDestroy()
	{
		// The flag keeps one shooter from decrementing the live count twice.
		if (_countedAsLive)
		{
			_countedAsLive = false;
			_liveShooters--;
		}
		// The pool is shared by all magic shooters, so it is reset only when the last one is
		// destroyed; a later scene then builds a fresh pool instead of using destroyed objects.
		if (_liveShooters > 0)
			return;
		if (BulletsMagicPool!=null)
		{
			if (BulletsMagicPool.AllObjects.Count() > 0)
			{
				BulletsMagicPool.Clear();				
			}
			BulletsMagicPool = null;
		}
		if (null != BulletsMagicPoolContainer)
		{
			BulletsMagicPoolContainer = null;
		}
		if (null != BulletsMagicContainer)
		{
			BulletsMagicContainer = null;
		}
	}
}
