/*
 * Runs one ability whose behaviour comes from an AbilitySettingsSL: a lifecycle (Once, Timer,
 * Ticker or Passive), timers, a chance roll, a cooldown, FX objects, enemies met by a trigger, and
 * listener callbacks. CreateAbility picks a subclass from settings.abilityType. WarmUp rolls the
 * chance and picks the lifecycle. ApplyToModifier checks the cooldown and calls Start, which
 * schedules the unapply and tick times. Update then advances _applyTimer each frame and calls
 * PingDown when the unapply time is reached, or PingUp on each tick. Trigger enter and exit calls
 * are queued and passed to virtual handlers in LateUpdateHandler, and Release resets the instance
 * for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;

namespace com.fenbenix.td.affecting.abilities {
    /// <summary>
    /// Subclasses override the PingUp, PingDown, trigger-handler and modifier hooks. CompareTo
    /// ranks abilities by their health, speed or deminish settings, and Release puts the instance
    /// back in the state Reset leaves.
    /// </summary>
    public class Ability : System.IComparable, IAbility, ITriggerDelegate, IReusable {
        public bool triggerStay { get; set; }
        /// <summary>
        /// Supplies parentAffect (Source, Destination, chainStart, fxContainer) and PlayTime.
        /// WarmUp (for Attack triggers), Start, Stop, ApplyToModifier and PlayAbilitySound
        /// dereference it without a null check, so it must be set before they run.
        /// </summary>
        protected AbilityComponent _parentComponent;
        protected bool _isWorking;
        protected bool _deactivated;
        protected bool _blocked;
        [NonSerialized]
        protected AbilityTypes _blockAbilitiesOnApply;
        [NonSerialized]
        protected AbilityTypes _abilityType;
        /// <summary>
        /// Value of _applyTimer at which the next tick fires. Reset sets it to -1.
        /// </summary>
        protected float _nextApplyTime;
        /// <summary>
        /// Value of _applyTimer at which Update pings down. Update skips all its work while this is
        /// 0 and never pings down while it is negative, which is how Stop and Reset switch it off
        /// with -1.
        /// </summary>
        protected float _nextUnapplyTime;
        protected bool _reactOnLoseFocus;
        protected List<GameEntity> _abilityFXs;
        protected GameEntity _abilityFX;
        /// <summary>
        /// Number of ticks fired since the last Reset or ReplaceAbility. It is compared with
        /// settings.tickCount.
        /// </summary>
        protected int _tickCounter;
        protected Modifier _defaultModifier;
        /// <summary>
        /// Seconds added up by Update from Time.deltaTime while the ability is working. Every
        /// scheduled time in this class is measured on this clock.
        /// </summary>
        protected float _applyTimer;
        /// <summary>
        /// Set only by ReplaceAbility. While it is set, WarmUp keeps the current lifecycle, and
        /// Start keeps the timer, skips adding FX and skips the notification.
        /// </summary>
        protected bool _wasReplaced;
        protected bool _wasApplied;
        protected bool _wasUnapplied;
        protected AbilityTypes _blockerType;
        /// <summary>
        /// PlayTime at which ApplyToModifier last passed the cooldown check. It starts at 0.
        /// </summary>
        protected float _cooldownTimer;
        protected bool _wasStarted;
        /// <summary>
        /// Set by OnTriggerEnter so that the enter handlers run later, in LateUpdateHandler, and
        /// not inside the physics callback.
        /// </summary>
        protected bool _haveToApplyOnTarget;
        /// <summary>
        /// Starts as true, and the settings constructor overwrites it with settings.notReplaceable.
        /// </summary>
        protected bool _notReplaceable=true;
        /// <summary>
        /// Count of entries at the end of _enemiesToAffect that have not yet been passed to
        /// OnTriggerEnterHandler.
        /// </summary>
        protected int _newcomersCount;
        /// <summary>
        /// Enemies now inside the trigger, in the order they arrived. OnTriggerEnter keeps out
        /// duplicates, and Deactivate and Reset clear it.
        /// </summary>
        protected List<BaseEnemyEntity> _enemiesToAffect=new List<BaseEnemyEntity>();
        /// <summary>
        /// Enemies that left the trigger. LateUpdateHandler drains it into OnTriggerExitHandler.
        /// </summary>
        protected Queue<BaseEnemyEntity> _enemiesToUnapply=new Queue<BaseEnemyEntity>();
        /// <summary>
        /// Created on the first AddListener. Release sets it to null, so released instances lose
        /// all their listeners.
        /// </summary>
        protected HashSet<IAbilityListener> listeners;

        public AbilityComponent parentComponent
        {
            get
            {
                return _parentComponent;
            }
            set
            {
                _parentComponent = value;
            }
        }

        private AbilitySettingsSL _settings;
        public AbilitySettingsSL settings {
            get {
                return _settings;
            }
            set {
                _settings = value;
            }
        }

        private AbilityLifecycle _lifeCycle;
        public AbilityLifecycle Lifecycle {
            get {
                return _lifeCycle;
            }
        }

        public bool IsWorking {
            get {
                return _isWorking;
            }
        }

        public bool Deactivated
        {
            get
            {
                return _deactivated;
            }
            set
            {
                _deactivated = value;
            }
        }

        public bool IsEnchanting { get; set; }
        public bool IsPersistent { get; set; }

        public AbilityTypes AbilityType {
            get {
                return _abilityType;
            }
        }

        /// <summary>
        /// Set by PingUp. The base class only records it and acts on it nowhere else.
        /// </summary>
        public bool WaitForPingUp { get; set; }
        public bool WaitForPingDown { get; set; }
        /// <summary>
        /// Set to true by WarmUp and to false by a failed chance roll or a failed cooldown check.
        /// Start is reached through ApplyToModifier or ReplaceAbility only while it is true. Within
        /// this class only WarmUp sets it back to true.
        /// </summary>
        public bool CouldBeApplied { get; set; }

        public bool blocked {
            get {
                return _blocked;
            }
            set {
                _blocked = value;
            }
        }
        public AbilityTypes blockAbilitiesOnApply {
            get {
                return _blockAbilitiesOnApply;
            }
        }
        public float nextApplyTime {
            get {
                return _nextApplyTime;
            }
        }

        public float nextUnapplyTime
        {
            get
            {
                return _nextUnapplyTime;
            }
            set
            {
                _nextUnapplyTime = value;
            }
        }
        public bool reactOnLoseFocus {
            get {
                return _reactOnLoseFocus;
            }
        }

        public List<GameEntity> AbilityFXs
        {
            get
            {
                return _abilityFXs;
            }
            set
            {
                _abilityFXs = value;
            }
        }

        public GameEntity AbilityFX
        {
            get
            {
                return _abilityFX;
            }
            set
            {
                _abilityFX = value;
            }
        }

        public float applyTimer {
            get {
                return _applyTimer;
            }
        }

        public bool wasReplaced {
            get {
                return _wasReplaced;
            }
        }

        public bool notReplaceable {
            get {
                return _notReplaceable;
            }
        }
        public bool wasApplied {
            get {
                return _wasApplied;
            }
            set {
                _wasApplied = value;
            }
        }

        public bool wasUnapplied {
            get {
                return _wasUnapplied;
            }
            set {
                _wasUnapplied = value;
            }
        }
        public AbilityTypes blockerType {
            get {
                return _blockerType;
            }
            set {
                _blockerType = value;
            }
        }

        public bool wasStarted {
            get {
                return _wasStarted;
            }
        }

        public virtual bool IsVirable {
            get { return false; }
        }

        /// <summary>
        /// Static cache, so the preference is read and parsed once and then shared by every
        /// ability.
        /// </summary>
        private static float? _visualDamageCoef;
        public static float VisualDamageCoef
        {
            get {
                if (!_visualDamageCoef.HasValue)
                {
                    _visualDamageCoef = GlobalPreferences.Instance.GetValue("visualDamageCoef", "10").ToFloat();
                }
                // Falls back to 10 when the cache holds no value. The same number is the
                // preference default above.
                return (!_visualDamageCoef.HasValue) ? 10.0f : _visualDamageCoef.Value;
            }
        }

        /// <summary>
        /// Leaves settings null. Nearly every member reads settings, so the property must be
        /// assigned before WarmUp, Start or Update is used.
        /// </summary>
        public Ability() {
        }

        public Ability(AbilitySettingsSL settings) {
            _settings = settings;
            _abilityType = _abilityType.Set(settings.abilityType);
            _blockAbilitiesOnApply = _blockAbilitiesOnApply.Set(AbilityTypes.Unknown);
            _notReplaceable = settings.notReplaceable;
            _cooldownTimer = 0.0f;
            // The field initializer has already created the list before this body runs, so in
            // practice only the else branch runs and clears it.
            if (this._enemiesToAffect == null)
                this._enemiesToAffect = new List<BaseEnemyEntity>();
            else {
                this._enemiesToAffect.Clear();
                this._enemiesToAffect.TrimExcess();
            }
        }

        /// <summary>
        /// Listeners are kept in a HashSet, so adding the same listener twice has no effect and it
        /// is called once per event.
        /// </summary>
        public void AddListener(IAbilityListener listener) {
            if (listeners == null)
                listeners = new HashSet<IAbilityListener>();
            listeners.Add(listener);
        }

        public void RemoveListener(IAbilityListener listener) {
            if (listeners!=null)
                listeners.Remove(listener);
        }

        public virtual void GamePlayStateHasChangedHandler(GamePlayStates playState, EventArgs e) {
        }

        /// <summary>
        /// Called once per frame. Pending enter handlers run before the queued exit handlers. If an
        /// enemy enters and leaves within the same frame, OnTriggerExit removes it from the
        /// newcomers, so only OnTriggerExitHandler is called for it.
        /// </summary>
        public virtual void LateUpdateHandler() {
            if (_haveToApplyOnTarget) {
                // Each trigger enter adds one enemy to the end of _enemiesToAffect and bumps
                // _newcomersCount, so the newcomers are always the last _newcomersCount entries.
                // With 5 enemies and 2 newcomers, the loop handles index 3 and then index 4, in
                // arrival order. OnTriggerExit lowers the count when a pending newcomer leaves, so
                // it never exceeds the list size.
                while(_newcomersCount > 0 && _newcomersCount <= _enemiesToAffect.Count) {
                    _newcomersCount--;
                    OnTriggerEnterHandler(_enemiesToAffect[_enemiesToAffect.Count-_newcomersCount - 1]);
                }
                // Cleared even if the loop stopped early because _newcomersCount was larger than
                // the list.
                _haveToApplyOnTarget = false;
            }
            if(_enemiesToUnapply!=null && _enemiesToUnapply.Count > 0) {
                // Dequeues in the order the enemies left, calling OnTriggerExitHandler once for
                // each exit.
                while (_enemiesToUnapply.Count > 0) {
                    var extraEnemy = _enemiesToUnapply.Dequeue();
                    OnTriggerExitHandler(extraEnemy);
                }
            }
        }

        /// <summary>
        /// Colliders without a BaseEnemyEntity are ignored, and so is an enemy already in the list.
        /// The handler call is put off until LateUpdateHandler.
        /// </summary>
        public virtual void OnTriggerEnter(Collider collider) {
            BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
            if (enemy != null && !_enemiesToAffect.Contains(enemy)) {
                _enemiesToAffect.Add(enemy);
                _newcomersCount++;
                _haveToApplyOnTarget = true;
            }
        }

        /// <summary>
        /// An enemy found at an index at or past Count - _newcomersCount was never handled. For
        /// example, with 5 entries and 2 newcomers, removing the enemy at index 3 (3 &gt;= 5 - 2)
        /// drops the count to 1. The other newcomer then moves to index 3 of 4 and is still last.
        /// </summary>
        public virtual void OnTriggerExit(Collider collider) {
            BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
            if (null != enemy && _enemiesToAffect.Contains(enemy)) {
                if (_enemiesToAffect.IndexOf(enemy) >= _enemiesToAffect.Count - _newcomersCount)
                    _newcomersCount--;
                _enemiesToAffect.Remove(enemy);
                // Queued for the exit handler even if the enter handler never ran for it.
                _enemiesToUnapply.Enqueue(enemy);
            }
        }
        /// <summary>
        /// Empty hook. Subclasses override it to act on an enemy that entered the range.
        /// </summary>
        protected virtual void OnTriggerEnterHandler(BaseEnemyEntity enemyInRange) {
        }

        /// <summary>
        /// Empty hook. Subclasses override it to undo their effect on an enemy that left the range.
        /// </summary>
        protected virtual void OnTriggerExitHandler(BaseEnemyEntity enemyOutRange) {
        }

        /// <summary>
        /// Magic, Volley, Spell and any type not listed fall through to a plain Ability, whose
        /// hooks do nothing.
        /// </summary>
        public static Ability CreateAbility(AbilitySettingsSL settings) {
            switch (settings.abilityType) {
                case AbilityTypes.Magic:
                    break;
                case AbilityTypes.Volley:
                    break;
                case AbilityTypes.Spell:
                    break;
                case AbilityTypes.CriticalDamage:
                    return new AbilityCriticalDamage(settings);
                case AbilityTypes.Deminishing:
                    return new AbilityDeminishing(settings);
                case AbilityTypes.Splash:
                    return new AbilitySplash(settings);
                case AbilityTypes.MagicSplash:
                    return new AbilityMagicSplash(settings);
                case AbilityTypes.Stun:
                    return new AbilityStun(settings);
                case AbilityTypes.Debuff:
                    return new AbilityDebuff(settings);
                case AbilityTypes.Slowdown:
                    return new AbilitySlowdown(settings);
                case AbilityTypes.Dot:
                    return new AbilityDot(settings);
                case AbilityTypes.Knockback:
                    return new AbilityKnockback(settings);
                case AbilityTypes.Beam:
                    return new AbilityBeam(settings);
                case AbilityTypes.Chain:
                    return new AbilityChain(settings);
                case AbilityTypes.Buff:
                    return new AbilityBuff(settings);
                case AbilityTypes.RangeBuff:
                    return new AbilityRangeBuff(settings);
                case AbilityTypes.Booster:
                    return new AbilityBooster(settings);
                case AbilityTypes.RangeAccelerator:
                    return new AbilityRangeAccelerator(settings);
                case AbilityTypes.Antistealth:
                    return new AbilityAntistealth(settings);
                case AbilityTypes.Shield:
                    return new AbilityShield(settings);
                case AbilityTypes.Invisible:
                    return new AbilityInvisible(settings);
                case AbilityTypes.Healer:
                    return new AbilityHealer(settings);
                case AbilityTypes.Transporter:
                    return new AbilityTransporter(settings);
                case AbilityTypes.Accelerator:
                    return new AbilityAccelerator(settings);
                case AbilityTypes.Spawner:
                    return new AbilitySpawner(settings);
                case AbilityTypes.Regenerator:
                    return new AbilityRegenerator(settings);
                case AbilityTypes.Antislower:
                    return new AbilityAntislower(settings);
                case AbilityTypes.Teleporter:
                    return new AbilityTeleporter(settings);
                case AbilityTypes.Mine:
                    return new AbilityMine(settings);
                default:
                    break;
            }
            return new Ability(settings);
        }

        /// <summary>
        /// Does nothing once the ability is deactivated. A nonzero settings.chance is compared with
        /// NextDouble in [0, 1): with chance 0.25, a roll of 0.6 fails. A chance of 0 skips the
        /// roll, so the ability always passes.
        /// </summary>
        public virtual void WarmUp() {
            if (!_deactivated) {
                _deactivated = false;
                CouldBeApplied = true;
                if (settings.chance != 0) {
                    System.Random rnd = new System.Random();
                    if (rnd.NextDouble() > settings.chance) {
                        CouldBeApplied = false;
                        // A failed roll deactivates the ability unless it was replaced or is
                        // triggered by Attack. Attack-triggered abilities stay active with
                        // CouldBeApplied set to false.
                        if (!_wasReplaced && settings.trigger != AbilityTriggers.Attack)
                            Deactivate();
                    }
                }
                // Lifecycle choice: a positive tickDuration gives Ticker whatever the duration is.
                // Otherwise a positive durationSeconds gives Timer, a negative one gives Passive,
                // and 0 gives Once.
                if (!_wasReplaced) {
                    _applyTimer = 0.0f;
                    if (settings.tickDuration > 0) {
                        _lifeCycle = AbilityLifecycle.Ticker;
                    } else {
                        _nextApplyTime = 0.0f;
                        _lifeCycle = AbilityLifecycle.Once;
                        if (settings.durationSeconds > 0.0f) {
                            _lifeCycle = AbilityLifecycle.Timer;
                        } else if (settings.durationSeconds < 0.0f) {
                            _lifeCycle = AbilityLifecycle.Passive;
                        }
                    }
                    // Passive and Death triggers fire their first ping at once, without waiting
                    // for ApplyToModifier or Update.
                    if (settings.trigger == AbilityTriggers.Passive || settings.trigger == AbilityTriggers.Death) {
                        if (CouldBeApplied) {
                            PingUp(true);
                        }
                    }
                    if (settings.trigger == AbilityTriggers.Attack) {
                        parentComponent.parentAffect.priority = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The early return stops a second Start from resetting timers, adding FX again or calling
        /// the listeners again.
        /// </summary>
        public virtual void Start() {
            if (IsWorking) return;
            if (!_wasReplaced)
                _applyTimer = 0.0f;

            // For a Ticker with tickDuration 0.5 and tickCount 4, the unapply time is 2.0 and the
            // first tick is due at 0.5. A negative durationSeconds leaves nextUnapplyTime as it
            // was.
            if (Lifecycle == AbilityLifecycle.Ticker) {
                if (settings.durationSeconds >= 0.0f) {
                    nextUnapplyTime = settings.tickDuration*settings.tickCount;
                }
                _nextApplyTime = _applyTimer + settings.tickDuration;
            }
            // A Timer unapplies once _applyTimer reaches durationSeconds. Once and Passive set
            // neither time here.
            if (Lifecycle == AbilityLifecycle.Timer) {
                nextUnapplyTime = settings.durationSeconds;
            }
            // Profiling only. It walks the Source links through nested Affect objects to the root
            // shooter, starting from chainStart when there is one, and logs the apply against the
            // tower or the magic entity's name.
            if (ProfilerInstance.Exists) {
                IGameEntity source = parentComponent.parentAffect.chainStart!=null ? parentComponent.parentAffect.chainStart : parentComponent.parentAffect.Source;
                while(source is Affect) {
                    source = ((Affect)source).Source;
                }
                if(source is BaseShooter) {
                    var shooter = (BaseShooter)source;
                    if (null != shooter 
                        && null != parentComponent 
                        && null != parentComponent.parentAffect 
                        && parentComponent.parentAffect.Destination != null     
                        && parentComponent.parentAffect.Destination is BaseEnemyEntity ) {
                        BaseEnemyEntity effectedEnemy = (BaseEnemyEntity)parentComponent.parentAffect.Destination;
                        if (ProfilerInstance.Exists && null != effectedEnemy && null != shooter.parentTower)
                            ProfilerInstance.Instance.AddAbilityApplyLogRecord(shooter.parentTower, settings, nextUnapplyTime, effectedEnemy.name);
                    }
                }
                if (source is BaseMagicShooter) {
                    var shooter = (BaseMagicShooter)source;
                    if (null != shooter
                        && null != parentComponent
                        && null != parentComponent.parentAffect
                        && parentComponent.parentAffect.Destination != null
                        && parentComponent.parentAffect.Destination is BaseEnemyEntity) {
                        BaseEnemyEntity effectedEnemy = (BaseEnemyEntity)parentComponent.parentAffect.Destination;
                        if (ProfilerInstance.Exists && null != effectedEnemy && null != shooter.parentEntity)
                            ProfilerInstance.Instance.AddAbilityApplyLogRecord(shooter.parentEntity.entitySL.name, settings, nextUnapplyTime, effectedEnemy.name);
                    }
                }
            }
            // From here on, Update advances _applyTimer and can ping up or down.
            _isWorking = true;

            // A replaced ability already had its FX rebuilt in ReplaceAbility, so it is not added
            // a second time here.
            if (!wasReplaced)
                AddAbilityFX();

            // No notification is sent when the affect targets a field tile.
            if (!wasReplaced && settings.notification != null && null != Library.Instance && !(parentComponent.parentAffect.Destination is FieldTileEntity))
                NotificationManager.Instance.NotifyWithSettingAndEntity(settings.notification, (GameEntity)parentComponent.Owner);

            // Update's ping-down branch and the FX clean-up in Stop and Deactivate depend on this
            // flag.
            _wasStarted = true;

            // With more than one listener, the loop runs over a ToArray copy, so a listener may
            // add or remove listeners during its callback without breaking the loop. A single
            // listener is called directly, with no copy.
            if (listeners != null && listeners.Count > 0) {
                if (listeners.Count == 1) {
                    listeners.First().OnAbilityStart(this);
                } else {
                    foreach (var listener in listeners.ToArray()) {
                        listener.OnAbilityStart(this);
                    }
                }
            }
        }

        /// <summary>
        /// The profiler record is written before the IsWorking check, so it is written even when
        /// the ability was not working. Listeners and FX are only handled for a working ability.
        /// </summary>
        public virtual void Stop() {
            if (ProfilerInstance.Exists) {
                IGameEntity source = parentComponent.parentAffect.chainStart != null ? parentComponent.parentAffect.chainStart : parentComponent.parentAffect.Source;
                while (source is Affect) {
                    source = ((Affect)source).Source;
                }
                if (source is BaseShooter) {
                    var shooter = (BaseShooter)source;
                    if (parentComponent.parentAffect.Destination is BaseEnemyEntity) {
                        BaseEnemyEntity effectedEnemy = (BaseEnemyEntity)parentComponent.parentAffect.Destination;
                        if (ProfilerInstance.Exists && null != shooter && null != shooter.parentTower)
                            ProfilerInstance.Instance.AddAbilityRemoveLogRecord(shooter.parentTower, settings, effectedEnemy.name, _nextApplyTime);
                    }
                }
                if (source is BaseMagicShooter) {
                    var shooter = (BaseMagicShooter)source;
                    if (parentComponent.parentAffect.Destination is BaseEnemyEntity) {
                        BaseEnemyEntity effectedEnemy = (BaseEnemyEntity)parentComponent.parentAffect.Destination;
                        if (ProfilerInstance.Exists && null != shooter && null != shooter.parentEntity
                            && null != effectedEnemy)
                            ProfilerInstance.Instance.AddAbilityRemoveLogRecord(shooter.parentEntity.entitySL.name, settings, effectedEnemy.name, _nextApplyTime);
                    }
                }
            }

            if (!IsWorking)
                return;
            _isWorking = false;

            if (_wasStarted)
                DestroyAbilityFX();

            // A negative unapply time keeps Update from pinging down again until Start sets a new
            // time.
            nextUnapplyTime = -1.0f;

            if (listeners != null && listeners.Count > 0)
            {
                if (listeners.Count == 1)
                {
                    listeners.First().OnAbilityStop(this);
                }
                else
                {
                    foreach (var listener in listeners.ToArray())
                    {
                        listener.OnAbilityStop(this);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first branch whose conditions hold runs each frame: ping-down has priority over
        /// a tick.
        /// </summary>
        public virtual void Update() {
            if (!IsWorking)
                return;
            _applyTimer = _applyTimer + Time.deltaTime;
            if (nextUnapplyTime != 0)
            {
                // In the base class PingDown(true) only sets WaitForPingDown, so the actual stop
                // is left to an override or to whatever reads that flag. While the conditions keep
                // holding, this branch runs again on each frame that reaches it.
                if (_applyTimer >= nextUnapplyTime && !blocked && nextUnapplyTime > 0.0f && !_deactivated && wasStarted)
                {
                    PingDown(true);
                    if (listeners != null && listeners.Count > 0)
                    {
                        if (listeners.Count == 1)
                        {
                            listeners.First().OnAbilityPingDown(this);
                        }
                        else
                        {
                            foreach (var listener in listeners.ToArray())
                            {
                                listener.OnAbilityPingDown(this);
                            }
                        }
                    }
                }
                else
                if (settings.tickDuration > 0 && settings.tickCount != 0 && _applyTimer >= _nextApplyTime)
                {
                    // A negative tickCount or a negative durationSeconds means unlimited ticks.
                    // Example with tickDuration 0.5 and tickCount 4, assuming frames land exactly
                    // on the tick times: ticks fire at 0.5, 1.0 and 1.5, and at 2.0 the ping-down
                    // branch wins.
                    if (_tickCounter < settings.tickCount || settings.tickCount < 0 || settings.durationSeconds < 0)
                    {
                        _tickCounter += 1;
                        // The next tick is measured from the current timer, not from the scheduled
                        // time, so a frame's overshoot carries into every later tick.
                        _nextApplyTime = _applyTimer + settings.tickDuration;
                        // A blocked ability still uses up the tick and bumps the counter, but it
                        // does not ping up or call the listeners.
                        if (!blocked)
                        {
                            PingUp(true);
                            if (listeners != null && listeners.Count > 0)
                            {
                                if (listeners.Count == 1)
                                {
                                    listeners.First().OnAbilityPingUp(this);
                                }
                                else
                                {
                                    foreach (var listener in listeners.ToArray())
                                    {
                                        listener.OnAbilityPingUp(this);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base class only stores the flag. Subclasses override this to apply their effect.
        /// </summary>
        public virtual void PingUp(bool up) {
            WaitForPingUp = up;
        }

        /// <summary>
        /// PingDown(false) stops the ability at once. PingDown(true) only records the flag.
        /// </summary>
        public virtual void PingDown(bool down) {
            WaitForPingDown = down;
            if (!down)
                Stop();
        }

        /// <summary>
        /// Unlike Stop, it calls no listeners and leaves nextUnapplyTime alone. The _deactivated
        /// flag it sets makes WarmUp, Update's ping-down and ApplyToModifier skip the ability until
        /// Reset.
        /// </summary>
        public virtual void Deactivate() {
            _isWorking = false;
            _wasApplied = false;
            _wasUnapplied = false;
            _applyTimer = 0.0f;
            _deactivated = true;
            if (_wasStarted)
                DestroyAbilityFX();
            this._enemiesToAffect.Clear();
        }

        /// <summary>
        /// Returns the per-use state to how it was before WarmUp. It keeps listeners, blocked,
        /// CouldBeApplied, the cooldown time and the lifecycle.
        /// </summary>
        public virtual void Reset() {
            _tickCounter = 0;
            _nextApplyTime = -1.0f;
            nextUnapplyTime = -1.0f;
            _wasApplied = false;
            _wasUnapplied = false;
            _applyTimer = 0.0f;
            _wasStarted = false;
            _deactivated = false;
            _wasReplaced = false;
            _isWorking = false;
            if (this._enemiesToAffect == null)
                this._enemiesToAffect = new List<BaseEnemyEntity>();
            else {
                this._enemiesToAffect.Clear();
                this._enemiesToAffect.TrimExcess();
            }
        }

        /// <summary>
        /// Only writes a log line. It releases nothing.
        /// </summary>
        public void Delete() {
            com.fenbenix.td.utils.Logger.LogInfo("Delete Ability");
        }
        /// <summary>
        /// Restarts the counters and rebuilds the FX, then calls Start if the chance allows. If the
        /// ability is still working, Start returns early, so only the timer, counter and FX
        /// restart. Returns false for a null argument, with nothing changed.
        /// </summary>
        public virtual bool ReplaceAbility(IAbility replacedAbility) {
            if (replacedAbility != null) {
                _wasReplaced = true;
                _applyTimer = 0.0f;
                _tickCounter = 0;
                DestroyAbilityFX();
                AddAbilityFX();
                if (CouldBeApplied) {
                    Start();
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Cooldown example: with cooldown 2 and the last pass at PlayTime 10, a call at 11.5
        /// (difference 1.5) sets CouldBeApplied to false, and a call at 12.1 passes and stores
        /// 12.1. The first call passes once PlayTime is past the cooldown, since the stored time
        /// starts at 0.
        /// </summary>
        public virtual bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier) {
            if (settings.cooldown != 0) {
                if (parentComponent.PlayTime - _cooldownTimer > settings.cooldown) {
                    _cooldownTimer = parentComponent.PlayTime;
                } else {
                    CouldBeApplied = false;
                }
            }
            // A successful apply marks the ability applied, plays its sound and starts it only if
            // it is not already working. It returns true even when it was already working.
            if (CouldBeApplied && !Deactivated) {
                PlayAbilitySound();
                _wasApplied = true;
                _wasUnapplied = false;
                if (!IsWorking) {
                    Start();
                }
                return true;
            }
            return false;

        }
        /// <summary>
        /// Plays only the first sfx entry named "Activate". It writes relativeVolume 0.8 into that
        /// settings entry, which is shared with everything else that reads the settings. The sound
        /// comes from the source shooter's transform, or null when the source is not a BaseShooter.
        /// </summary>
        public virtual void PlayAbilitySound()
        {
            if (settings.sfx != null)
            {
                for (var i = 0; i < settings.sfx.Length; i++)
                {
                    if (settings.sfx[i].eventName.Equals("Activate"))
                    {
                        settings.sfx[i].relativeVolume = 0.8f;
                        Transform emitterTransform = null;
                        var ownerEnity = parentComponent.parentAffect.Source as BaseShooter;
                        if (null != ownerEnity)
                        {
                            emitterTransform = ownerEnity.gameObject.transform;
                        }
                        AudioManager.Instance.PlayEvent(settings.sfx[i], emitterTransform);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Removes the Health field whether or not this ability's settings have any health values.
        /// </summary>
        public virtual bool UnapplyFromModifier(ref Modifier modifier) {
            if (modifier.HasModifierField(ModifierFieldTypes.Health)) {
                modifier.RemoveField(ModifierFieldTypes.Health);
            }
            return true;
        }

        /// <summary>
        /// Removes the Health field only when this ability has a real or percent health value.
        /// </summary>
        public virtual void RemoveAbilityFromModifier(ref Modifier modifier) {
            if (settings.healthReal != 0.0f || settings.healthPercent != 0.0f) {
                if (modifier.HasModifierField(ModifierFieldTypes.Health)) {
                    modifier.RemoveField(ModifierFieldTypes.Health);
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void LoseFocus() {
        }
        /// <summary>
        /// The sum is worked out as a float, so for large settings hash codes the low bits are
        /// rounded away before the cast back to int.
        /// </summary>
        public override int GetHashCode() {
            System.Single xHashCode = (float)this.AbilityType + (float)settings.GetHashCode();
            return (int)xHashCode;
        }

        /// <summary>
        /// A non-following FX gets a new instance on every call, placed once at the affect's
        /// fxContainer position. A following FX is fetched only while the list is empty, and after
        /// that the same instance is attached to the affect again.
        /// </summary>
        protected virtual void AddAbilityFX() {
            if (this._abilityFXs == null)
                this._abilityFXs = new List<GameEntity>();
            if (settings!=null
                && settings.fx!=null 
                && !String.IsNullOrEmpty(settings.fx.Name) 
                && null != parentComponent 
                && null != parentComponent.parentAffect) {
                if(this._abilityFXs.Count==0 || !settings.fx.follow)
                {
                _abilityFX = Library.Instance.GetSessionFXObjectByName((settings.fx.Name).ToLower());
                if (null != _abilityFX) {
                        _abilityFXs.Add(_abilityFX);
                    }
                }
                if (null != _abilityFX) {
                    if (!settings.fx.follow) {
                        _abilityFX.info.transform.position = parentComponent.parentAffect.fxContainer.transform.position;
                    } else {
                        parentComponent.parentAffect.AddFXToAffect(_abilityFX);
                    }
                    // A nonzero duration makes the FX destroy itself after that delay. A following
                    // FX is also tied to the affect's onDeactivated event so that it goes away
                    // with its owner.
                    if (settings.fx.duration != 0.0f)
                    {
                        AutoDestroyer autoDestroyer = _abilityFX.AddAutoDestroyer();
                        autoDestroyer.InitWithGameManager();
                        if(settings.fx.follow)
                            parentComponent.parentAffect.onDeactivated += autoDestroyer.OnOwnerDeactivated;
                        autoDestroyer.SetDelay = settings.fx.duration;
                        autoDestroyer.Run();
                    }
                }
            }
        }

        /// <summary>
        /// Entries only exist when AddAbilityFX saw a non-null settings.fx, so settings.fx is read
        /// here without a check. An FX with duration 0 is released at once. Any other FX gets an
        /// auto-destroyer and stays visible for settings.fx.duration seconds.
        /// </summary>
        protected virtual void DestroyAbilityFX() {
            if (this._abilityFXs!=null && this._abilityFXs.Count>0) {
                for (var i = 0; i < _abilityFXs.Count; i++)
                {
                    if (null != _abilityFXs[i] && !String.IsNullOrEmpty(settings.fx.Name))
                    {
                        if (settings.fx.duration == 0.0f)
                        {
                            _abilityFXs[i].Release();

                        }
                        else
                        {
                            AutoDestroyer autoDestroyer = _abilityFXs[i].AddAutoDestroyer();
                            if (autoDestroyer != null)
                            {
                                autoDestroyer.InitWithGameManager();
                                autoDestroyer.SetDelay = settings.fx.duration;
                                autoDestroyer.Run();
                            }
                        }
                    }
                }
                _abilityFXs.Clear();
                _abilityFXs.TrimExcess();
                _abilityFX = null;
            } else {
                if (null != _abilityFX) {
                    _abilityFX.Release();
                    _abilityFX = null;

                }
            }
        }

        #region IComparable
        /// <summary>
        /// Ranks abilities of the same kind; null or non-Ability arguments compare as greater. For
        /// health, two heals of 5 and 3 give 1, and two damages of -5 and -3 also give 1, so the
        /// larger magnitude ranks higher whatever the sign. Mixed signs fall through to 0.
        /// </summary>
        public int CompareTo(object compared) {
            if(compared == null) return 1;
            var ability = compared as Ability;
            if (ability == null) return 1;
            // && binds tighter than ||, so the health group applies when both have percent values
            // or both have real values.
            if (settings.healthPercent!=0 && ability.settings.healthPercent!=0 || settings.healthReal!=0 && ability.settings.healthReal!=0) {
                if (settings.healthReal<0 && ability.settings.healthReal<0) {
                    if (settings.healthReal < ability.settings.healthReal)
                        return 1;
                    if (settings.healthReal > ability.settings.healthReal)
                        return -1;
                    return 0;
                }
                if (settings.healthReal>0 && ability.settings.healthReal>0) {
                    if (settings.healthReal>ability.settings.healthReal)
                        return 1;
                    if (settings.healthReal<ability.settings.healthReal)
                        return -1;
                    return 0;
                }
                if (settings.healthPercent>0 && ability.settings.healthPercent>0) {
                    if(settings.healthPercent>ability.settings.healthPercent)
                        return 1;
                    if (settings.healthPercent < ability.settings.healthPercent)
                        return -1;
                    return 0;
                }
                if (settings.healthPercent<0 && ability.settings.healthPercent<0) {
                    if (settings.healthPercent < ability.settings.healthPercent)
                        return 1;
                    if (settings.healthPercent > ability.settings.healthPercent)
                        return -1;
                    return 0;
                }
            }
            else if (settings.speedReal != 0 && ability.settings.speedReal != 0 || settings.speedPercent != 0 && ability.settings.speedPercent != 0) {
                if (settings.speedReal < 0 && ability.settings.speedReal < 0) {
                    if (settings.speedReal < ability.settings.speedReal)
                        return 1;
                    if (settings.speedReal > ability.settings.speedReal)
                        return -1;
                    return 0;
                }
                if (settings.speedReal > 0 && ability.settings.speedReal > 0) {
                    if (settings.speedReal > ability.settings.speedReal)
                        return 1;
                    if (settings.speedReal < ability.settings.speedReal)
                        return -1;
                    return 0;
                }
                if (settings.speedPercent > 0 && ability.settings.speedPercent > 0) {
                    if (settings.speedPercent > ability.settings.speedPercent)
                        return 1;
                    if (settings.speedPercent < ability.settings.speedPercent)
                        return -1;
                    return 0;
                }
                if (settings.speedPercent < 0 && ability.settings.speedPercent < 0) {
                    if (settings.speedPercent < ability.settings.speedPercent)
                        return 1;
                    if (settings.speedPercent > ability.settings.speedPercent)
                        return -1;
                    return 0;
                }
            } else {
                // Abilities with neither health nor speed values are ranked by deminishAbility,
                // then by the length of abilitiesList. A null list ranks below a non-null one only
                // when this side has the list.
                if (settings.deminishAbility > ability.settings.deminishAbility)
                    return 1;
                if (settings.deminishAbility < ability.settings.deminishAbility)
                    return -1;
                if (settings.abilitiesList != null) {
                    if (ability.settings.abilitiesList != null) {
                        if (settings.abilitiesList.Length > ability.settings.abilitiesList.Length)
                            return 1;
                        if (settings.abilitiesList.Length < ability.settings.abilitiesList.Length)
                            return -1;
                    } else
                        return 1;
                }
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// The base ability has no numeric values. Subclasses override these getters for display
        /// and DPS figures.
        /// </summary>
        public virtual float GetAbilityFirstValue(Modifier modifier) {
            return 0;
        }

        public virtual float GetAbilitySecondValue(Modifier modifier) {
            return 0;
        }

        public virtual float GetAbilityDPS(Modifier modifier) {
            return 0;
        }

        /// <summary>
        /// Returns 1 so that the base ability leaves a DPS figure unchanged when it is multiplied
        /// in.
        /// </summary>
        public virtual float GetAbilityMultiplierDPS(Modifier modifier) {
            return 1f;
        }
        #region Implementation of IReusable
        /// <summary>
        /// IsReleasable is true once any handler is attached here.
        /// </summary>
        public EventHandler BecameUnused { get; set; }

        /// <summary>
        /// Mirrors isNotPoolable.
        /// </summary>
        public bool DeleteOnRelease
        {
            get { return isNotPoolable; }
        }

        public bool isNotPoolable;

        /// <summary>
        /// The force argument is not read. It resets the per-use state and drops every listener, so
        /// a reused instance starts with none.
        /// </summary>
        public void Release(bool force = false)
        {
            Reset();
            listeners = null; 
        }

        public bool IsReleasable
        {
            get { return BecameUnused!=null; }
        }
        #endregion
    }
}
