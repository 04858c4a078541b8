/*
 * Turns a magic attack into an area effect. Shoot moves the parent entity onto the target, and
 * OnHit applies a clone of the shooter's modifier there. A trigger capsule sized by the FireRange
 * field collects enemies that enter the zone: they are appended to _enemiesToShoot and counted as
 * newcomers, and LateUpdate gives each newcomer its own affect. Enemies that leave are queued, and
 * LateUpdate later removes what this shooter put on them, handling every ability type the shooter
 * carries. Update ends the effect through parentEntity.RemoveMagic once the FireRate time has
 * passed in Play state, and Deactivate removes the applied effects, handlers and the OnHit affect
 * before the base teardown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

public class ZoneContinuousMagicShooter : BaseMagicShooter
{
    /// <summary>
    /// Ability copy made in OnHit. UnapplyFromTarget matches affects by these ability types and
    /// does nothing while this is null, which is the case before the first OnHit and after
    /// Deactivate.
    /// </summary>
    private List<IAbility> _abilitiesClone;

    /// <summary>
    /// Enemies currently inside the trigger zone, in arrival order; the last _newcomersCount
    /// entries have not had an affect applied yet.
    /// </summary>
    protected List<BaseEnemyEntity> _enemiesToShoot;
    /// <summary>
    /// Enemies that left the zone, drained in LateUpdate or Deactivate so their effects are removed
    /// there rather than inside OnTriggerExit.
    /// </summary>
    protected Queue<BaseEnemyEntity> _enemiesToUnapply = new Queue<BaseEnemyEntity>();
    /// <summary>
    /// Seconds the zone lasts, read from the FireRate field; zero or less means Update never
    /// expires it.
    /// </summary>
    protected float _lifeTime;
    /// <summary>
    /// Seconds counted in Play state since activation or the last expiry.
    /// </summary>
    protected float _liveTimer;
    /// <summary>
    /// Affect created by OnHit on the shot target; Deactivate deactivates it and drops the
    /// reference.
    /// </summary>
    protected Affect _shooterAffect;
    /// <summary>
    /// Target whose hit was deferred because Shoot ran outside Play state;
    /// GameStateHasChangedDelegate replays it.
    /// </summary>
    protected GameEntity _hitTarget;

    /// <summary>
    /// Set by OnTriggerEnter so LateUpdate knows newcomers are waiting.
    /// </summary>
    private bool _haveToApplyOnTarget;
    /// <summary>
    /// Number of entries at the tail of _enemiesToShoot still waiting for ApplyOnTarget.
    /// </summary>
    private int _newcomersCount;

    #region Properties

    /// <summary>
    /// Returns the live list itself, so callers see and can change the same instance this shooter
    /// iterates.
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
    /// Resets the timer and newcomer bookkeeping for reuse, drops queued unapplies without
    /// processing them, fires at the current target if one is set, and starts the collider update
    /// coroutine.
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
    /// Empties the zone list, creating it when still null, so a reused shooter starts with no
    /// tracked enemies.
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
    /// Reads the current modifier after the base handler: FireRate sets _lifeTime, and FireRange
    /// sizes the trigger capsule, which is only built when info has no collider recorded.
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
                // Reuses an existing CapsuleCollider on the object or adds one, so repeated
                // modifier applications do not stack colliders.
                cc = info.gameObject.GetComponent<CapsuleCollider>();

                if (null == cc)
                    cc = info.gameObject.AddComponent<CapsuleCollider>();

                cc.isTrigger = true;
                cc.center = Vector3.zero;
                cc.radius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
                // A height of 1000 along the capsule axis makes the zone reach far to either side
                // of its centre, so the range acts mainly as a radius.
                cc.height = 1000f;
            }
        }
    }

    /// <summary>
    /// When the game returns to Play, replays a hit that Shoot deferred with the same repositioning
    /// as an immediate shot, then clears it so it runs once.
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
    /// Returns false only for a null target. Otherwise it plays the first sfx entry named "attack"
    /// at the target and either hits now in Play state or stores the target in _hitTarget,
    /// returning true in both cases.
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

            // Moves the parent entity to the target's position and resets this shooter's rotation
            // before the parent's OnShoot runs.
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
    /// Applies a clone of the whole modifier to the shot target through a pooled Affect, only when
    /// the modifier has a FireRange field; a null from the pool means nothing is applied. The
    /// affect gets no abilities; they are cloned into _abilitiesClone for later matching by type.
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
    /// Counts lifetime only while active and in Play state. For example, with _lifeTime 3 at a
    /// steady 60 frames per second, the timer reaches 3 after about 180 frames, resets to 0 and
    /// calls parentEntity.RemoveMagic.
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

    /// <summary>
    /// Applies affects to newcomers first, then drains the exit queue; base.LateUpdate runs even
    /// when inactive.
    /// </summary>
    public override void LateUpdate()
    {
        base.LateUpdate();

        if (!isActive)
            return;

        if (_haveToApplyOnTarget)
        {
            // Newcomers are the tail of the list, taken oldest first. With 5 entries and 2
            // newcomers, the count drops to 1 and index 5-1-1=3 is applied, then it drops to 0 and
            // index 4 is applied.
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
                // An exiting enemy has its abilities pinged down when this shooter has abilities;
                // otherwise the shooter's current modifier is unapplied from it.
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
    /// Tracks a live, shootable enemy only once. The affect handler lets the shooter reapply after
    /// another affect ends, and the deactivation handler drops both handlers. The affect itself
    /// waits for LateUpdate.
    /// </summary>
    public override void OnTriggerEnter(Collider collider)
    {
        base.OnTriggerEnter(collider);

        BaseEnemyEntity enemy = collider.GetComponent<BaseEnemyEntity>();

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
    /// Gives one enemy its own pooled Affect, skipping dead or inactive enemies and those whose
    /// enemyBitFlag is not set in EnemyBitFlags.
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
                // The modifier copy leaves out the ShakeCamera field, and the ability component is
                // cloned per enemy so each affect has its own abilities.
                af.InitializeAffect(modifierComponent.currentModifier.DeepCopyExcludeType(ModifierFieldTypes.ShakeCamera), abilityComponent.Clone());
                af.Activate();
                af.ApplyToEntityBy(target, this);
            }
        }
    }

    /// <summary>
    /// For each cloned ability type, finds the enemy's affect of that type and pings its ability
    /// down only when this shooter is the source, so affects from other sources stay untouched.
    /// </summary>
    private void UnapplyFromTarget(BaseEnemyEntity target)
    {
        // Prevent nulls
        if (target == null || null == _abilitiesClone)
            return;
        
        for (int i = 0; i < _abilitiesClone.Count; i++)
        {
            Affect otherAffect = target.GetAffectWithAbilityType(_abilitiesClone[i].AbilityType);
            if (null != otherAffect && otherAffect.Source == this)
            {
                IAbility otherAbility = otherAffect.abilityComponent.GetAbilityWithType(_abilitiesClone[i].AbilityType);
                otherAbility.PingDown(true);
                otherAbility.parentComponent.OnAbilityPingDown(otherAbility);
            }

        }
    }

    /// <summary>
    /// Yields one frame and then applies, so the reapply started by OnAffectDeactivated runs on the
    /// following frame.
    /// </summary>
    private System.Collections.IEnumerator ApplyOnTargetCoroutine(BaseEnemyEntity target)
    {
        yield return null;
        ApplyOnTarget(target);
    }

    /// <summary>
    /// Removes a live tracked enemy and queues it for unapply in LateUpdate. If it was still a
    /// pending newcomer, the count drops so the tail stays aligned: with 5 entries and 2 newcomers,
    /// index 3 counts because 3 &gt;= 5-2. The affect handler is removed for any exiting enemy.
    /// </summary>
    public override void OnTriggerExit(Collider collider)
    {
        base.OnTriggerExit(collider);

        BaseEnemyEntity enemy = collider.GetComponent<BaseEnemyEntity>();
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
    /// When an affect from another source ends on an enemy, reapplies this shooter's affect one
    /// frame later. If this shooter has abilities, the ended affect must carry each of their types,
    /// started and not replaced; otherwise nothing is reapplied.
    /// </summary>
    private void OnAffectDeactivated(object sender, System.EventArgs e)
    {
        // Prevent self-replacement
        if ((sender as Affect).Source == this)
            return;

        BaseEnemyEntity target = (sender as Affect).Destination as BaseEnemyEntity;

        if (abilityComponent.Abilities.Count > 0)
        {
            for (int i = 0; i < abilityComponent.Abilities.Count; i++)
            {
                IAbility ability = (sender as Affect).abilityComponent.GetAbilityWithType(abilityComponent.Abilities[i].AbilityType);
                if (ability == null || !ability.wasStarted || ability.wasReplaced)
                    return;
            }
        }

        if (null != target)
            StartCoroutine(ApplyOnTargetCoroutine(target));
    }

    /// <summary>
    /// Stops coroutines first so a pending reapply cannot run after cleanup, then undoes effects on
    /// tracked and queued enemies, drops the OnHit affect and releases the shoot effect before the
    /// base teardown.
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
            // Only alive, shootable enemies with a modifier component are cleaned here: every
            // ability type sourced by this shooter is pinged down, or the modifier is unapplied
            // when there are no abilities.
            if (null != enemy && enemy.isAlive && AbleShootToEnemyType(enemy)
                && null != enemy.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
            {
                // Unapply abilities and modifiers

                if (abilityComponent.HasAbilities())
                {
                    for (int i = 0; i < abilityComponent.Abilities.Count; i++)
                    {
                        Affect otherAffect = enemy.GetAffectWithAbilityType(abilityComponent.Abilities[i].AbilityType);
                        if (null != otherAffect && otherAffect.Source == this)
                        {
                            IAbility otherAbility = otherAffect.abilityComponent.GetAbilityWithType(abilityComponent.Abilities[i].AbilityType);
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
            // Queued exits go through UnapplyFromTarget, which needs _abilitiesClone, so this
            // drain runs before the clone is dropped below.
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

        // Releases the parent's shoot effect and clears the reference; base.Deactivate runs last.
        if (null != parentEntity.shootFX)
        {
            parentEntity.shootFX.Release();
            parentEntity.shootFX = null;
        }

        base.Deactivate();
    }

    /// <summary>
    /// Removes both handlers when the enemy deactivates, so it stops calling into this shooter even
    /// if it never left the zone.
    /// </summary>
    private void OnEnemyDeactivated(object sender, System.EventArgs e)
    {
        (sender as BaseEnemyEntity).onAffectDeactivated -= OnAffectDeactivated;
        (sender as BaseEnemyEntity).onDeactivated -= OnEnemyDeactivated;
    }
    #endregion
}
