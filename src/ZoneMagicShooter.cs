/*
 * Applies a magic attack as a zone around the shot target. Shoot repositions the parent entity
 * onto the target and OnHit gives it a cloned modifier, while a FireRange-sized trigger capsule
 * tracks enemies that enter or leave. Entering enemies become newcomers that LateUpdate gives
 * their own affect; leaving enemies are queued and LateUpdate strips what this shooter applied.
 * Ability handling looks only at the first ability type, and ability cleanup pings down only
 * abilities with a negative duration. Update expires the zone after the FireRate time in Play
 * state, and Deactivate tears down effects, handlers and pooled objects.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

public class ZoneMagicShooter : BaseMagicShooter
{
    /// <summary>
    /// Ability copy made in OnHit; only its first entry is used, and UnapplyFromTarget returns
    /// early when it is null or empty.
    /// </summary>
    private List<IAbility> _abilitiesClone;

    /// <summary>
    /// Enemies inside the zone in arrival order; the last _newcomersCount entries still lack an
    /// affect.
    /// </summary>
    protected List<BaseEnemyEntity> _enemiesToShoot;
    /// <summary>
    /// Exited enemies waiting for LateUpdate or Deactivate to remove this shooter's effects.
    /// </summary>
    protected Queue<BaseEnemyEntity> _enemiesToUnapply = new Queue<BaseEnemyEntity>();
    /// <summary>
    /// Zone lifetime in seconds from the FireRate field; zero or less disables expiry in Update.
    /// </summary>
    protected float _lifeTime;
    /// <summary>
    /// Seconds counted in Play state since activation or the last expiry.
    /// </summary>
    protected float _liveTimer;
    /// <summary>
    /// Affect put on the shot target by OnHit; released in Deactivate.
    /// </summary>
    protected Affect _shooterAffect;
    /// <summary>
    /// Target of a hit deferred because Shoot ran outside Play state.
    /// </summary>
    protected GameEntity _hitTarget;

    /// <summary>
    /// Tells LateUpdate that OnTriggerEnter added newcomers.
    /// </summary>
    private bool _haveToApplyOnTarget;
    /// <summary>
    /// How many tail entries of _enemiesToShoot still wait for ApplyOnTarget.
    /// </summary>
    private int _newcomersCount;

    #region Properties

    /// <summary>
    /// Exposes the live list, not a copy.
    /// </summary>
    public List<BaseEnemyEntity> enemiesToShoot
    {
        get { return _enemiesToShoot; }
    }

    #endregion

    #region Protected methods
    public override void Awake()
    {
        base.Awake();

        _enemiesToShoot = new List<BaseEnemyEntity>();
    }

    /// <summary>
    /// Clears timer and newcomer state for reuse, discards queued unapplies unprocessed, shoots the
    /// current target if any and starts the collider update coroutine.
    /// </summary>
    public override void Activate()
    {
        base.Activate();

        _liveTimer = 0f;
        _newcomersCount = 0;
        _haveToApplyOnTarget = false;

        if (_enemiesToUnapply.Count > 0)
            _enemiesToUnapply.Clear();

        if (null != _currentTargetToShoot)
        {
            Shoot(_currentTargetToShoot);
        }

        StartCoroutine(ColliderUpdateCoroutine());
    }


    /// <summary>
    /// Leaves an empty, non-null zone list for reuse.
    /// </summary>
    public override void ResetEntity()
    {
        base.ResetEntity();

        // Prevent nulls
        if (null == _enemiesToShoot)
        {
            _enemiesToShoot = new List<BaseEnemyEntity>();
        }
        else
        {
            _enemiesToShoot.Clear();
        }
    }

    /// <summary>
    /// After the base handler, FireRate sets the lifetime and FireRange sizes a trigger capsule,
    /// built only when info records no collider.
    /// </summary>
    protected override void onModifierApplied(Modifier modifierToApply)
    {
        base.onModifierApplied(modifierToApply);

        if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate))
        {
            _lifeTime = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
        }

        if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
        {
            CapsuleCollider cc;
            if (info.collider == null)
            {
                // An existing CapsuleCollider is reused before a new one is added, so colliders do
                // not pile up.
                cc = info.gameObject.GetComponent<CapsuleCollider>();

                if (null == cc)
                    cc = info.gameObject.AddComponent<CapsuleCollider>();

                cc.isTrigger = true;
                cc.center = Vector3.zero;
                cc.radius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
                // The long axis makes the zone's reach along it far larger than the radius.
                cc.height = 1000f;
            }
        }
    }

    /// <summary>
    /// On returning to Play, performs the deferred hit once and clears _hitTarget.
    /// </summary>
    protected override void GameStateHasChangedDelegate(object state, System.EventArgs e)
    {
        if ((GameStates)state == GameStates.Play)
        {
            if (null != _hitTarget)
            {
                OnHit(_hitTarget);

                parentEntity.info.transform.position = _hitTarget.info.transform.position;
                info.transform.rotation = Quaternion.identity;
                parentEntity.OnShoot();

                _hitTarget = null;
            }
        }
    }

    #endregion

    #region Public methods
    public override void ShootAlgorithm(com.fenbenix.td.firing.IShootable bullet)
    {

    }

    /// <summary>
    /// A null target returns false. Any other target plays the first "attack" sfx entry and is
    /// either hit at once in Play state or deferred through _hitTarget; both paths return true.
    /// </summary>
    public override bool Shoot(GameEntity target)
    {
        if (null == target)
        {
            return false;
        }

        if (null != _geEntitySL.sfx)
        {
            foreach (GameEntitySFXSL sfx in _geEntitySL.sfx)
            {
                if (sfx.eventName.Equals("attack"))
                {
                    sfx.relativeVolume = 0.6f;        // Make it a bit softer
                    AudioManager.Instance.PlayEvent(sfx, target.info.gameObject.transform);
                    break;
                }
            }
        }

        if (GameManager.Instance.currentGameState == GameStates.Play)
        {
            OnHit(target);

            // Moves the parent entity onto the target and resets this shooter's rotation before
            // OnShoot.
            parentEntity.info.transform.position = target.info.transform.position;
            info.transform.rotation = Quaternion.identity;
            parentEntity.OnShoot();
        }
        else
        {
            _hitTarget = target;
        }
        return true;
    }

    /// <summary>
    /// With a FireRange field present, takes a pooled Affect, gives it a cloned modifier and no
    /// abilities, and applies it to the target; abilities are cloned separately into
    /// _abilitiesClone. A null from the pool skips everything.
    /// </summary>
    public override void OnHit(GameEntity target)
    {
        if (null != target && modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
        {
            _shooterAffect = GameManager.Instance.AffectsPool.GetFreeObject();
            if (null != _shooterAffect)
            {
                _abilitiesClone = abilityComponent.Clone();
                _shooterAffect.InitializeAffect(modifierComponent.Clone(), null);
                _shooterAffect.Activate();
                _shooterAffect.ApplyToEntityBy(target, this);
            }
        }
    }

    /// <summary>
    /// Example: _lifeTime 2 at 50 frames per second adds about 0.02 per frame, so after about 100
    /// frames the timer resets and RemoveMagic is called; time spent outside Play state is not
    /// counted.
    /// </summary>
    public override void Update()
    {
        if (!isActive)
            return;

        base.Update();

        if (GameManager.Instance.currentGameState != GameStates.Play)
            return;

        if (_lifeTime <= 0f)
            return;

        _liveTimer += Time.deltaTime;

        if (_liveTimer >= _lifeTime)
        {
            _liveTimer = 0f;
            parentEntity.RemoveMagic();
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (!isActive)
            return;

        if (_haveToApplyOnTarget)
        {
            // Applies newcomers oldest first: with 4 entries and 3 newcomers, indexes 4-2-1=1,
            // then 2, then 3 are applied.
            while (_newcomersCount > 0)
            {
                _newcomersCount--;
                ApplyOnTarget(_enemiesToShoot[_enemiesToShoot.Count - _newcomersCount - 1]);
            }
            _haveToApplyOnTarget = false;
        }

        if (null != _enemiesToUnapply && _enemiesToUnapply.Count > 0)
        {
            while(_enemiesToUnapply.Count > 0)
            {
                BaseEnemyEntity t = _enemiesToUnapply.Dequeue();
                // Exited enemies lose this shooter's abilities when it has any, otherwise its
                // current modifier.
                if (null != t.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
                {
                    if (abilityComponent.HasAbilities())
                        UnapplyFromTarget(t);
                    else
                        t.modifierComponent.UnapplyModifier(modifierComponent.currentModifier);
                }
            }
        }
    }

    /// <summary>
    /// Adds a live, shootable enemy once, hooks its affect and deactivation events, and leaves the
    /// actual apply to LateUpdate.
    /// </summary>
    public override void OnTriggerEnter(Collider collider)
    {
        base.OnTriggerEnter(collider);

        BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();

        if (null != enemy && enemy.isAlive && AbleShootToEnemyType(enemy) && !_enemiesToShoot.Contains(enemy))
        {
            _enemiesToShoot.Add(enemy);

            enemy.onAffectDeactivated += OnAffectDeactivated;
            enemy.onDeactivated += OnEnemyDeactivated;

			_haveToApplyOnTarget = true;
            _newcomersCount++;
        }
    }

    /// <summary>
    /// Skips dead or inactive enemies and those whose enemyBitFlag is not set in EnemyBitFlags; a
    /// null from the pool also skips.
    /// </summary>
    private void ApplyOnTarget(BaseEnemyEntity target)
    {
        if (target == null)
            return;

        // Check enemy is still alive
        if (target.isAlive && target.isActive)
        {
            if (!FlagsHelper.IsSet(EnemyBitFlags, target.enemyBitFlag))
                return;

            Affect af = GameManager.Instance.AffectsPool.GetFreeObject();
            if (null != af)
            {
                // Each enemy gets its own modifier copy without the ShakeCamera field and its own
                // ability clone.
                af.InitializeAffect(modifierComponent.currentModifier.DeepCopyExcludeType(ModifierFieldTypes.ShakeCamera), abilityComponent.Clone());
                af.Activate();
                af.ApplyToEntityBy(target, this);
            }
        }
    }

    /// <summary>
    /// Looks only at the first cloned ability type. When the enemy's affect of that type comes from
    /// this shooter, the ability is pinged down only if its durationSeconds is negative; abilities
    /// with zero or positive duration are left in place.
    /// </summary>
    private void UnapplyFromTarget(BaseEnemyEntity target)
    {
        // Prevent nulls
        if (target == null || null == _abilitiesClone || _abilitiesClone.Count == 0)
            return;

        Affect otherAffect = target.GetAffectWithAbilityType(_abilitiesClone[0].AbilityType);
        if (null != otherAffect && otherAffect.Source == this)
        {
            IAbility otherAbility = otherAffect.abilityComponent.GetAbilityWithType(_abilitiesClone[0].AbilityType);
            if (otherAbility.settings.durationSeconds < 0)
            {
                otherAbility.PingDown(true);
                otherAbility.parentComponent.OnAbilityPingDown(otherAbility);
            }
        }
    }

    /// <summary>
    /// Delays ApplyOnTarget by one frame.
    /// </summary>
    private System.Collections.IEnumerator ApplyOnTargetCoroutine(BaseEnemyEntity target)
    {
        yield return null;
        ApplyOnTarget(target);
    }

    /// <summary>
    /// Drops a live tracked enemy and queues it for unapply. If its index falls within the newcomer
    /// tail, for example index 4 of 5 entries with 1 newcomer, the count is reduced first. The
    /// affect handler is removed for any exiting enemy.
    /// </summary>
    public override void OnTriggerExit(Collider collider)
    {
        base.OnTriggerExit(collider);

        BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
        if (null != enemy && enemy.isAlive && _enemiesToShoot.Contains(enemy))
        {
            if (_enemiesToShoot.IndexOf(enemy) >= _enemiesToShoot.Count - _newcomersCount)
                _newcomersCount--;
            _enemiesToShoot.Remove(enemy);
            _enemiesToUnapply.Enqueue(enemy);
        }

        if (null != enemy)
            enemy.onAffectDeactivated -= OnAffectDeactivated;
    }

    /// <summary>
    /// Reapplies one frame later when another source's affect ends on an enemy. With abilities,
    /// only the first type is checked: the ended affect must have it, started and not replaced.
    /// </summary>
    private void OnAffectDeactivated(object sender, System.EventArgs e)
    {
        // Prevent self-replacement
        if ((sender as Affect).Source == this)
            return;

        BaseEnemyEntity target = (sender as Affect).Destination as BaseEnemyEntity;

        if (abilityComponent.Abilities.Count > 0)
        {
            IAbility ability = (sender as Affect).abilityComponent.GetAbilityWithType(abilityComponent.Abilities[0].AbilityType);
            if (ability == null || !ability.wasStarted || ability.wasReplaced)
                return;
        }

        if (null != target)
            StartCoroutine(ApplyOnTargetCoroutine(target));
    }

    /// <summary>
    /// Stops coroutines before cleanup so no delayed reapply runs afterwards. The later steps drop
    /// the clone, the OnHit affect and the shoot effect, and base.Deactivate runs last.
    /// </summary>
    public override void Deactivate()
    {
        _liveTimer = 0f;
        _newcomersCount = 0;
        _haveToApplyOnTarget = false;
        StopAllCoroutines();

        // Cease all affects and destabilizers
        foreach (BaseEnemyEntity enemy in _enemiesToShoot)
        {
            // Tracked enemies that are alive, shootable and have a modifier component are cleaned
            // up; the others keep their handlers.
            if (null != enemy && enemy.isAlive && AbleShootToEnemyType(enemy)
                && null != enemy.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
            {
                // Unapply abilities and modifiers

                if (abilityComponent.HasAbilities())
                {
                    Affect otherAffect = enemy.GetAffectWithAbilityType(abilityComponent.Abilities[0].AbilityType);
                    if (null != otherAffect && otherAffect.Source == this)
                    {
                        IAbility otherAbility = otherAffect.abilityComponent.GetAbilityWithType(abilityComponent.Abilities[0].AbilityType);
                        // Same negative-duration rule as UnapplyFromTarget, but using the live
                        // first ability type instead of the clone.
                        if (otherAbility.settings.durationSeconds < 0)
                        {
                            otherAbility.PingDown(true);
                            otherAbility.parentComponent.OnAbilityPingDown(otherAbility);
                        }
                    }
                }
                else
                {
                    enemy.modifierComponent.UnapplyModifier(modifierComponent.currentModifier);
                }

                // HACK The below is to remove listener if the trigger exit never happened
                enemy.onAffectDeactivated -= OnAffectDeactivated;
                enemy.onDeactivated -= OnEnemyDeactivated;
            }
        }
        // Prevent nulls
        if (null == _enemiesToShoot)
        {
            _enemiesToShoot = new List<BaseEnemyEntity>();
        }
        else
        {
            _enemiesToShoot.Clear();
        }

        // Cease lazy queue
        while(_enemiesToUnapply.Count > 0)
        {
            // The queue drain relies on _abilitiesClone, so it runs before the clone is set to
            // null.
            BaseEnemyEntity enemy = _enemiesToUnapply.Dequeue();

            if (null != enemy.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
            {
                // Unapply abilities and modifiers

                if (abilityComponent.HasAbilities())
                {
                    UnapplyFromTarget(enemy);
                }
                else
                {
                    enemy.modifierComponent.UnapplyModifier(modifierComponent.currentModifier);
                }

                // HACK The below is to remove listener if the trigger exit never happened
                enemy.onAffectDeactivated -= OnAffectDeactivated;
                enemy.onDeactivated -= OnEnemyDeactivated;
            }

        }
        _enemiesToUnapply.Clear();

        if (null != _abilitiesClone)
            _abilitiesClone = null;

        if (null != _shooterAffect)
        {
            _shooterAffect.Deactivate();
            _shooterAffect = null;
        }

        _hitTarget = null;

        // Frees the parent's shoot effect and clears its reference.
        if (null != parentEntity.shootFX)
        {
            parentEntity.shootFX.Release();
            parentEntity.shootFX = null;
        }

        base.Deactivate();
    }

    /// <summary>
    /// Unhooks both handlers once the enemy deactivates, covering enemies that never triggered an
    /// exit.
    /// </summary>
    private void OnEnemyDeactivated(object sender, System.EventArgs e)
    {
        (sender as BaseEnemyEntity).onAffectDeactivated -= OnAffectDeactivated;
        (sender as BaseEnemyEntity).onDeactivated -= OnEnemyDeactivated;
    }
    #endregion
}
