/*
 * Fires bullet objects taken from one static pool that all BulletShooter instances share. WarmUp
 * counts the instance as live, picks bulletType from settings and adds bullets for that type and
 * for each upgrade's type to the pool. Shoot asks InitializeBullet for a free bullet of the
 * current type, hands it the targets, the current modifier and a cloned ability, then activates
 * it. OnTriggerEnter records path tiles in range, each with a reach time that subclasses compute.
 * The static pool and containers are dropped only when the last counted shooter is destroyed.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.ai;
using com.fenbenix.td.firing;
using com.fenbenix.td.map;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;

public class BulletShooter : BaseShooter
{
    /// <summary>
    /// Current bullet type name; an empty value makes Shoot return false and PoolBullets add
    /// nothing, and ResetEntity restores it to _defaultBulletType.
    /// </summary>
    public string bulletType;
    private string _defaultBulletType;
    
    /// <summary>
    /// Holds bullets of every type for every shooter, so each lookup filters by bulletType.
    /// </summary>
    public static ReusableObjectPool<BaseBulletEntity> BulletsPool;

    private static Transform BulletsContainer;

    public static GameObject BulletsPoolContainer;

    /// <summary>
    /// Counts warmed-up instances; _countedAsLive stops one instance from being counted twice
    /// across repeated WarmUp calls or decremented twice in OnDestroy.
    /// </summary>
    private static int _liveShooters;
    private bool _countedAsLive;

    /// <summary>
    /// Keyed by in-range waypoint tile, valued by the estimated bullet travel time to it; only the
    /// first trigger entry for a tile stores a value.
    /// </summary>
    protected Dictionary<MapWaypointEntity, float> _tilesInRange;
    /// <summary>
    /// Используем для рейнджовых выстрелов
    /// </summary>
    public Dictionary<MapWaypointEntity, float> TilesInRange { get { return _tilesInRange; } }

    protected Vector3 _targetPoint;
    /// <summary>
    /// Точка(позиция) голевой цели - по которой нацелен шутер.  
    /// </summary>
    public Vector3 targetPoint { get { return _targetPoint; } }

    /// <summary>
    /// На пуле выделен минимум 2 поинта, т.к. для первого в цикле объекты не тригерило 
    /// </summary>
    public override void WarmUp()
    {
        base.WarmUp();

        if (!_countedAsLive)
        {
            _countedAsLive = true;
            _liveShooters++;
        }

        // A fresh dictionary on each warm-up discards tiles recorded before.
        _tilesInRange = new Dictionary<MapWaypointEntity, float>();

        // Cached in a static field, so the scene search runs only while the field is null.
        if (null == BulletsContainer)
            BulletsContainer = GameObject.Find("_Bullets").transform;

        // The setting overrides the serialized value only when non-empty, and whichever wins
        // becomes the default that ResetEntity restores.
        if (_geEntitySL != null && _geEntitySL.setting != null && !string.IsNullOrEmpty(_geEntitySL.setting.bulletType))
            bulletType = _geEntitySL.setting.bulletType;
        _defaultBulletType = bulletType;
        PoolBullets(2);

        // If PoolBullets added nothing and no other shooter filled the pool, the shooter stays not
        // warmed up.
        if (BulletsPool == null || (BulletsPool != null && BulletsPool.Size < 1))
            isWarmedUp = false;
    }

    public override void ResetEntity()
    {
        base.ResetEntity();

        // Outside Play and Pause, every pooled bullet of this type is deactivated, including
        // bullets fired by other shooters using the same type, since the pool is shared.
        if (GameManager.Instance.currentGameState != GameStates.Play && 
            GameManager.Instance.currentGameState != GameStates.Pause && BulletsPool != null)
        {
            foreach (BaseBulletEntity ob in BulletsPool.AllObjects)
            {
                if (ob.bulletType == bulletType)
                    ob.Deactivate();
            }
        }
        // Restored after the loop, so the loop matched the type in use at reset time.
        bulletType = _defaultBulletType;
    }

    private void PoolBullets(int bulletsCount)
    {
        if (string.IsNullOrEmpty(bulletType))
            return;

        if (null == BulletsPoolContainer)
            BulletsPoolContainer = new GameObject("_BulletsContainer");
        
        // The container is re-parented under the cached "_Bullets" object and moved to the origin
        // on every call.
        BulletsPoolContainer.transform.parent = BulletsContainer.transform;
        BulletsPoolContainer.transform.position = Vector3.zero;

        // Example: with bulletsCount 2 and two upgrades that name bullet types, source gets 6
        // bullets, two per type; the index restarts at 0 for each type, so names end in "#0" and
        // "#1".
        LinkedList<BaseBulletEntity> source = new LinkedList<BaseBulletEntity>();
        for (int i = 0; i < bulletsCount; i++)
            source.AddLast(CreateBullet(bulletType, i));

        #region Загрузка пуль из апгрейдов
        if (entitySL.upgrades != null && entitySL.upgrades.Length > 0)
        {
            for (int i = 0; i < entitySL.upgrades.Length; i++)
            {
                if(!string.IsNullOrEmpty(entitySL.upgrades[i].bulletType))
                {
                    for (int iBullet = 0; iBullet < bulletsCount; iBullet++)
                        source.AddLast(CreateBullet(entitySL.upgrades[i].bulletType, iBullet));
                }
            }
        }
        #endregion

        // The first shooter creates the pool, with a creator that builds a bullet of the requested
        // type and indexes it by the current pool size; later shooters only add their bullets.
        if (BulletsPool == null)
            BulletsPool = 
                new ReusableObjectPool<BaseBulletEntity>(new DefaultCreator<BaseBulletEntity>(arg => CreateBullet(arg.ToString(), BulletsPool.Size)), source);
        else
            BulletsPool.AddSource(source);
    }

    /// <summary>
    /// Instantiates the Library prefab for the type at the container, parents and names it, tags
    /// its type and deactivates it so it waits idle in the pool; returns null if instantiation
    /// yields null.
    /// </summary>
    private BaseBulletEntity CreateBullet(string strBulletType, int index)
    {
        var bulletGO = (GameObject)Instantiate(Library.Instance.GetBulletByName(strBulletType),
            BulletsPoolContainer.transform.position, Quaternion.identity);
        if (null != bulletGO)
        {
            bulletGO.transform.parent = BulletsPoolContainer.transform;
            BaseBulletEntity bulletEntity = bulletGO.GetComponent<BaseBulletEntity>();
            bulletEntity.info.transform.name = strBulletType + " #" + index;
            bulletEntity.bulletType = strBulletType;
            bulletEntity.Deactivate();
            return bulletEntity;
        }
        return null;
    }

    /// <summary>
    /// The default algorithm reports a hit immediately; subclasses override it to move the bullet
    /// first.
    /// </summary>
    public override void ShootAlgorithm(IShootable bullet)
    {
        bullet.OnHitted();
    }

    /// <summary>
    /// Returns false when the target is null, bulletType is empty, the enemy type cannot be hit or
    /// no bullet is obtained; otherwise the tower, then the bullet, are notified before activation.
    /// </summary>
    public override bool Shoot(BaseEnemyEntity target)
    {
        if (target != null && !string.IsNullOrEmpty(bulletType))
        {
            if (!AbleShootToEnemyType(target))
                return false;
            var bullet = InitializeBullet(new List<GameEntity>{target});
            
            if (null != bullet)
            {
                parentTower.OnShoot();
                bullet.OnShooted();
                bullet.Activate();
                return true;
            }
        }
        return false;
    }

    public override bool Shoot(BaseBulletEntity bullet)
    {
        if (null != bullet)
        {
            // A prepared bullet whose target type cannot be hit goes straight back to the pool
            // instead of flying.
            if (!AbleShootToEnemyType(bullet.currentTarget as BaseEnemyEntity))
            {
                Logger.LogInfo("RELEASE " + bullet + " for " + parentTower);
                BulletsPool.ReleaseObject(bullet);
                return false;   
            }
            parentTower.OnShoot();
            bullet.OnShooted();
            bullet.Activate();
            return true;
        }
        return false;
    }

    protected virtual BaseBulletEntity InitializeBullet(List<GameEntity> targets)
    {
        BaseBulletEntity bullet = null;

        // Needs a non-empty pool and a current modifier; otherwise null is returned and nothing is
        // logged.
        if (BulletsPool.Size > 0 && _modifierComponent != null && _modifierComponent.currentModifier != null)
        {
            bullet = BulletsPool.GetFreeObject(ab => ab.bulletType == bulletType, bulletType);
            Logger.LogInfo("Spawn " + bullet + " for " + parentTower);

            if (bullet != null)
            {
                // Spawns one local unit ahead of the shooter, converted to world space.
                bullet.spawnPosition = info.transform.TransformPoint(Vector3.forward);

                bullet.parentShooter = this;
                // Each bullet gets its own ability clone, and a zero target point, so the bullet
                // is aimed by its targets.
                bullet.InitializeWithTargetAndModifier(targets,
                    modifierComponent.currentModifier,
                    abilityComponent.Clone(entityType, false),
                    ShootAlgorithm, Vector3.zero);

                if (null != bullet.currentTarget)
                    _lastTargetPoint = bullet.currentTarget.info.transform.position;
            }
            else
                Logger.LogWarning("There is not enough bullets in the pool. Increase pool size or decrease fire rate.");
        }

        return bullet;
    }

    public override void OnTriggerEnter(Collider collider)
    {
        base.OnTriggerEnter(collider);
        
        MapWaypointEntity mwpEntity = (MapWaypointEntity)collider.transform.GetComponent(typeof(MapWaypointEntity));

        // Only walkable path tile types count; other tiles entering the trigger are ignored.
        if (mwpEntity != null && 
            (mwpEntity.tileType == TileTypes.Start || mwpEntity.tileType == TileTypes.Finish ||
             mwpEntity.tileType == TileTypes.Prime || mwpEntity.tileType == TileTypes.Random_Totem ||
             mwpEntity.tileType == TileTypes.Random_Rune_Pathable || mwpEntity.tileType == TileTypes.Build_Pathable ||
             mwpEntity.tileType == TileTypes.Path || mwpEntity.tileType == TileTypes.Build_Pathable_Static))
        {
            if (!_tilesInRange.ContainsKey(mwpEntity))
            {
                float timeTarget = CalculateBulletReachTargetTime(mwpEntity.info.transform);
                _tilesInRange.Add(mwpEntity, timeTarget);
            }
        }
    }

    /// <summary>
    /// The base shooter treats bullets as arriving instantly; InterceptorShooter overrides this
    /// with a distance-based estimate.
    /// </summary>
    protected virtual float CalculateBulletReachTargetTime(Transform targetBulletTransform)
    {
        return 0;
    }

    //При разрушении объекта очищаем пул, чтобы не оставалось мертвых ссылок
    private void OnDestroy()
    {
        // Decrement first, so the last live shooter sees zero and clears the shared statics.
        if (_countedAsLive)
        {
            _countedAsLive = false;
            _liveShooters--;
        }
        if (_liveShooters > 0)
            return;
        if (BulletsPool != null)
        {
            // The pool and containers are static, so they are cleared only when the last
            // shooter is destroyed.
            if (BulletsPool.AllObjects.Count() > 0)
                BulletsPool.Clear();
            BulletsPool = null;
        }
        if (null != BulletsPoolContainer)
            BulletsPoolContainer = null;
        if (null != BulletsContainer)
            BulletsContainer = null;
    }
}
