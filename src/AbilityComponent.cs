/*
 * Keeps an owner's list of abilities and wires each one to this component as listener and parent,
 * so ability start, stop and ping signals come back out as this component's events. Abilities
 * enter through AddAbility or AddAbilities, either as given instances or as new instances built
 * from serialized settings. They leave through RemoveAbility, which the Update loop also calls for
 * any ability reporting Deactivated. During play, Update and LateUpdate drive the abilities, while
 * GetAppliedModifier and GetUnappliedModifier fold them into modifiers for the caller. The
 * blocking, cloning and Dot health scaling helpers all read or rewrite the same shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.core;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.affecting.modifiers;
using UnityEngine;


/// <summary>
/// Ability component.
/// </summary>
public class AbilityComponent : GameEntityComponent, IAbilityListener
{
    //========================================
    // Variables
    //========================================
    protected ModifierComponent _modifierComponent;
    /// <summary>
    /// The shared list every method walks; list order matters because the type lookups return the
    /// first match.
    /// </summary>
    protected List<IAbility>    _abilities = new List<IAbility>();
    /// <summary>
    /// Reused across Awake calls instead of being allocated again.
    /// </summary>
    protected Modifier          _defaultModifier;

    //========================================
    // Methods :: Unity
    //========================================
    #region UnityMethods
    #endregion

    //========================================
    // Methods :: Public
    //========================================
    #region PublicMethods
    /// Создает и инициализирет новый объект типа Modifier. CAUTION!!! Сделано, чтобы экономить время на создании новых Modifier.
    public override void Awake()
    {
        base.Awake();
        
        // A repeated Awake finds the instance already set and only empties it.
        if (_defaultModifier == null)
            _defaultModifier = new Modifier();
        else
            _defaultModifier.Clear();
    }

    protected override void onAdd()
    {
        base.onAdd();

        // Subscribes only if a GameManager exists when the component is added; a manager created
        // later is never subscribed to here.
        if (GameManager.Exists)
            GameManager.Instance.onPlayStateChanged += HandlePlayStateChanged;
    }

    private void OnDestroy()
    {
        // Unsubscribes on destruction so the manager's event stops calling into a destroyed
        // component.
        if (GameManager.Exists)
            GameManager.Instance.onPlayStateChanged -= HandlePlayStateChanged;
    }

    /// <summary>
    /// Forwards each play state change to the abilities in list order with the same arguments.
    /// </summary>
    private void HandlePlayStateChanged(GamePlayStates playState, EventArgs e)
    {
        for (var i = 0; i < _abilities.Count; i++)
            _abilities[i].GamePlayStateHasChangedHandler(playState, e);
    }

    /// <summary>
    /// withReplace empties the list directly instead of going through RemoveAbility, so dropped
    /// abilities keep their listener and parent and are not released. Each new entry then goes
    /// through AddAbility, which skips instances already present.
    /// </summary>
    public void AddAbilities(List<IAbility> abilities, bool withReplace)
    {
        if (withReplace)
        {
            _abilities.Clear();
            // Shrinks the emptied list's capacity so a large earlier set does not keep its backing
            // array alive.
            _abilities.TrimExcess();
        }

        for (var abilityIndex = 0; abilityIndex < abilities.Count; abilityIndex++)
            AddAbility(abilities[abilityIndex]);
    }

    /// <summary>
    /// Same replace rule as the list overload, but each serialized entry becomes a new instance, so
    /// repeated entries in the array add separate abilities.
    /// </summary>
    public void AddAbilities(AbilitySL[] abilities, bool withReplace)
    {
        if (withReplace)
        {
            _abilities.Clear();
            _abilities.TrimExcess();
        }

        for (var abilityIndex = 0; abilityIndex < abilities.Length; abilityIndex++)
            AddAbility(abilities[abilityIndex]);
    }

    public void AddAbility(IAbility ability)
    {
        // Reference check: the same instance is added once, and a second call does nothing.
        if (_abilities.IndexOf(ability) < 0)
        {
            ability.AddListener(this);
            ability.parentComponent = this;
            _abilities.Add(ability);
        }
    }

    /// <summary>
    /// An instance already in the list is skipped entirely, so it keeps its old IsEnchanting value.
    /// </summary>
    public void AddAbility(IAbility ability, bool isEnchanting)
    {
        if (_abilities.IndexOf(ability) < 0)
        {
            ability.AddListener(this);
            ability.parentComponent = this;
            ability.IsEnchanting = isEnchanting;
            _abilities.Add(ability);
        }
    }

    public void AddAbility(AbilitySL ability)
    {
        // Creates a new instance on each call, so there is no duplicate check.
        var cloned = Ability.CreateAbility(ability.settings.CloneSettings());

        // Deactivated is cleared so the Update loop does not remove the new ability on its next
        // pass.
        cloned.Deactivated = false;
        cloned.parentComponent = this;
        cloned.AddListener(this);
        _abilities.Add(cloned);
    }
    
    public void AddAbility(AbilitySL ability, bool isEnchanting)
    {
        // Same as the single-argument overload, plus the IsEnchanting flag set before the listener
        // is attached.
        var cloned = Ability.CreateAbility(ability.settings.CloneSettings());

        cloned.Deactivated = false;
        cloned.parentComponent = this;
        cloned.IsEnchanting = isEnchanting;
        cloned.AddListener(this);
        _abilities.Add(cloned);
    }

    public bool RemoveAbility(IAbility ability)
    {
        // Returns false with no side effects when the instance is not listed; only a listed
        // ability is detached and released.
        if (_abilities.Remove(ability))
        {
            ability.RemoveListener(this);
            ability.Release(false);
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// Matches the type with ==, not IsSet, so only abilities of exactly that value are affected.
    /// Matches are collected first and removed in a second pass, because removing them inside the
    /// first loop would shift indices under it. Always returns true, even when nothing matched.
    /// </summary>
    public bool DiscardAbility(AbilityTypes abilityType)
    {
        var abilitiesToBeRemoved = new List<IAbility>();

        for(int i = 0; i < _abilities.Count; i++)
            if (_abilities[i].AbilityType == abilityType)
            {
                // Abilities already deactivated are not deactivated again.
                if(!_abilities[i].Deactivated)
                    _abilities[i].Deactivate();

                abilitiesToBeRemoved.Add(_abilities[i]);
            }

        for (int i = 0; i < abilitiesToBeRemoved.Count; i++)
            RemoveAbility(abilitiesToBeRemoved[i]);

        abilitiesToBeRemoved.Clear();
        abilitiesToBeRemoved.TrimExcess();

        return true;
    }

    /// <summary>
    /// Only deactivates abilities for which AbilityType.IsSet(type) holds; they stay listed until
    /// Update sees Deactivated and removes them.
    /// </summary>
    public void RemoveAbilityWithTypes(AbilityTypes type)
    {
        if (HasAbilities())
        {
            var tmpAbilities = new Ability[_abilities.Count];

            // The loop walks a snapshot, so changes to the list during Deactivate do not shift it.
            // CopyTo into an Ability[] requires every listed IAbility to be an Ability.
            _abilities.CopyTo(tmpAbilities);

            for (var i = 0; i < tmpAbilities.Length; i++)
            {
                if (tmpAbilities[i].AbilityType.IsSet(type))
                    tmpAbilities[i].Deactivate();
            }
        }
    }

    public void RemoveAllAbilities()
    {
        if (HasAbilities())
        {
            // Same two-pass deactivate-then-remove pattern as DiscardAbility, applied to every
            // listed ability.
            var abilitiesToBeRemoved = new List<IAbility>();

            for (var i = 0; i < _abilities.Count; i++)
            {
                if(!_abilities[i].Deactivated)
                    _abilities[i].Deactivate();

                abilitiesToBeRemoved.Add(_abilities[i]);
            }

            for (var i = 0; i < abilitiesToBeRemoved.Count; i++)
                RemoveAbility(abilitiesToBeRemoved[i]);

            abilitiesToBeRemoved.Clear();
            abilitiesToBeRemoved.TrimExcess();
        }
    }

    public override void WarmUp()
    {
        base.WarmUp();

        // The base component warms up first, then each ability in list order.
        if (HasAbilities())
            for (var i = 0; i < _abilities.Count; i++)
                _abilities[i].WarmUp();
    }

    public void DeactivateAllAbilities()
    {
        // Abilities whose wasUnapplied is set are skipped; deactivated entries stay in the list
        // here.
        if (HasAbilities())
            for (var i = 0; i < _abilities.Count; i++)
                if(!_abilities[i].wasUnapplied)
                    _abilities[i].Deactivate();
    }

    public override void Deactivate()
    {
        // Only ping up and ping down subscribers are cleared; start and stop handlers stay
        // attached.
        onAbilityComponentPingUp = null;
        onAbilityComponentPingDown = null;
        
        base.Deactivate();
    }

    public override void Update()
    {
        base.Update();

        // Abilities tick only in the Play state, or in any state (even with no GameManager) when
        // updateOnPauseState is set.
        if ((GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Play) || updateOnPauseState)
        {
            if (_abilities != null)
                for (var i = 0; i < _abilities.Count; i++)
                {
                    // An ability reporting Deactivated is removed instead of updated; this is how
                    // abilities deactivated by other methods leave the list.
                    if (!_abilities[i].Deactivated)
                        _abilities[i].Update();
                    else
                        RemoveAbility(_abilities[i]);
                }
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        // Unlike Update, this runs in every game state and calls LateUpdateHandler on deactivated
        // abilities too.
        for (var i = 0; i < _abilities.Count; i++)
            _abilities[i].LateUpdateHandler();
    }

    /// <summary>
    /// Runs each live ability against an outgoing modifier. Abilities waiting for ping down, or
    /// deactivated, are skipped. Attack and untriggered abilities react only to a negative Health
    /// field: a Health modValue of -10 qualifies, +5 does not. A not-yet-working ability settles
    /// same-type conflicts and then pings up, while a working one is started again. Afterwards, any
    /// ability with a pending ping up that is not blocked writes into modifierToApply.
    /// </summary>
    public Modifier GetAppliedModifier(Modifier modifierToApply, Modifier damageModifier)
    {
        for (var i = 0; i < _abilities.Count; i++)
        {
            if (_abilities[i].WaitForPingDown || _abilities[i].Deactivated) continue;

            // A trigger value of 0 is handled the same as Attack for the Health check.
            if (_abilities[i].settings.trigger == AbilityTriggers.Attack || _abilities[i].settings.trigger == 0)
            {
                if (modifierToApply.HasModifierField(ModifierFieldTypes.Health) && modifierToApply.fields[ModifierFieldTypes.Health].modValue < 0)
                {
                    if (!_abilities[i].IsWorking)
                    {
                        // Only Attack abilities on an Affect owner compete with same-type
                        // abilities on the destination's other active affects. When CompareTo is
                        // above 0, the other ability is pinged down and its component raises its
                        // ping-down event. On a tie or a lower result, this ability is deactivated
                        // instead.
                        if (_abilities[i].settings.trigger == AbilityTriggers.Attack && Owner is Affect)
                        {
                            foreach (var destinationAffect in ((Affect)Owner).Destination.Affects)
                            {
                                if(!destinationAffect.isActive) continue;

                                // GetAbilityWithType skips notReplaceable abilities, so those
                                // never enter the contest.
                                var tmpAbility = destinationAffect.abilityComponent.GetAbilityWithType(_abilities[i].AbilityType);

                                if (tmpAbility != null && !tmpAbility.Deactivated && tmpAbility != _abilities[i])
                                {
                                    if(_abilities[i].CompareTo(tmpAbility) > 0)
                                    {
                                        tmpAbility.PingDown(true);
                                        tmpAbility.parentComponent.OnAbilityPingDown(tmpAbility);
                                    }
                                    else if(_abilities[i].CompareTo(tmpAbility) <= 0)
                                        _abilities[i].Deactivate();
                                }
                            }
                        }

                        _abilities[i].PingUp(true);
                    }
                    else
                        _abilities[i].Start();
                }
            }

            // A replaced ability applies only if its lifecycle is Ticker; any other pending,
            // unblocked ability applies unconditionally.
            if (_abilities[i].WaitForPingUp && !_abilities[i].blocked)
            {
                if (_abilities[i].wasReplaced)
                {
                    if(_abilities[i].Lifecycle == AbilityLifecycle.Ticker)
                        _abilities[i].ApplyToModifier(ref modifierToApply, damageModifier);
                }
                else
                    _abilities[i].ApplyToModifier(ref modifierToApply, damageModifier);

                // Logs the modifier together with the applied ability only when a profiler
                // instance exists.
                if(ProfilerInstance.Exists)
                    ProfilerInstance.Instance.AddAbilityAppliedLogRecord(modifierToApply, _abilities[i]);

                // Attack abilities, Timer abilities and untriggered Passive abilities get
                // PingUp(false) after applying; other combinations are not pinged here.
                if (_abilities[i].settings.trigger == AbilityTriggers.Attack ||
                    _abilities[i].Lifecycle == AbilityLifecycle.Timer ||
                    (_abilities[i].settings.trigger == 0 && _abilities[i].Lifecycle == AbilityLifecycle.Passive))
                    _abilities[i].PingUp(false);
            }                    
        }

        // Returns modifierToApply as the ref calls left it, which may be a different instance than
        // the one passed in.
        return modifierToApply;
    }

    /// <summary>
    /// Получить модификатор, который необходимо убрать после окончания действия аффекта
    /// </summary>
    /// <returns>The unapplied modifier.</returns>
    public Modifier GetUnappliedModifier()
    {
        // A fresh modifier on each call; abilities not waiting for ping down leave it untouched,
        // so with none waiting the caller gets an empty Modifier.
        var unAppliedModifier = new Modifier();

        for (var i = 0; i < _abilities.Count; i++)
        {
            if (_abilities[i].WaitForPingDown)
                _abilities[i].UnapplyFromModifier(ref unAppliedModifier);
        }

        return unAppliedModifier;
    }

    /// <summary>
    /// Есть ли способности?
    /// </summary>
    /// <returns><c>true</c>, если are abilities было найдено, <c>false</c> if нет.</returns>
    public bool HasAbilities()
    {
        return _abilities.Count > 0;
    }

    /// <summary>
    /// Exact == type match that also counts deactivated and notReplaceable abilities.
    /// </summary>
    public bool HasAbilityWithType(AbilityTypes type)
    {
        for (var i = 0; i < _abilities.Count; i++)
            if (_abilities[i].AbilityType == type)
                return true;

        return false;
    }

    public bool HasTimerAbility()
    {
        for (var i = 0; i < _abilities.Count; i++)
        {
            // Either a positive tick duration or positive duration seconds counts, whatever the
            // ability's Deactivated state.
            if (_abilities[i].settings.tickDuration > 0 || _abilities[i].settings.durationSeconds > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Деактивирует абилки, если находит в компоненте ту, что принимает сигнал.
    /// </summary>
    /// <param name="abilityType"></param>
    public void DeactivateAbilityWithType(AbilityTypes abilityType)
    {
        // Only the first replaceable match is deactivated; other abilities of the same type stay
        // active.
        var a = GetAbilityWithType(abilityType);

        if (a != null)
            a.Deactivate();
    }

    /// <summary>
    /// The getter exposes the live list, and the setter swaps it without attaching listeners or
    /// parent, so outside edits bypass AddAbility's duplicate check.
    /// </summary>
    public List<IAbility> Abilities { get { return _abilities; } set { _abilities = value; } }

    /// <summary>
    /// Возвращает абилку по указанному типу.
    /// </summary>
    /// <returns>Абилка, если она найдена.</returns>
    /// <param name="abilityType">Ability type.</param>
	public IAbility GetAbilityWithType(AbilityTypes abilityType)
	{
        // это стандартный LINQ и стандартные функции.  ‹FirstOrDefault›, ‹Where› и лямбда выражения.
        var rv = _abilities.Where( ab => ab.AbilityType == abilityType ).Where( ab => !ab.notReplaceable ).FirstOrDefault();
	    // Null when no replaceable ability has that exact type; use GetAnyAbilityWithType to also
	    // reach notReplaceable ones.
	    return rv;
	}

    /// <summary>
    /// Получает способность по указанному типу. В любом случае возвращает даже некастуемые способности! CAUTION! Помимо этого отметьте, что метод возвращает первую найденную!
    /// </summary>
    /// <returns>The any ability with type.</returns>
    /// <param name="abilityType">Ability type.</param>
    public IAbility GetAnyAbilityWithType(AbilityTypes abilityType)
    {
        // это стандартный LINQ и стандартные функции.  ‹FirstOrDefault› и лямбда выражения.
        var rv = _abilities.Where(ab => ab.AbilityType == abilityType).FirstOrDefault();
        // Null when no ability has that exact type; list order decides between several matches.
        return rv;
    }

    /// <summary>
    /// Блокирует способности. Способности, не подлежащие блокировке, останутся нетронутыми.
    /// </summary>
    /// <param name="blocker">Кто нас блокирует?</param>
    /// <param name="block">Если установлен<c>true</c>, то блокирует эффекты, если <c>false</c>, то разблокирует</param>
    /// <param name="onExistent">Если <c>true</c>, то принудительно деактивирует существующие таймерные эффекты, во избежании рассчета урона во время таймерного эффекта</param>
    /// <returns></returns>
    public bool BlockAbilitiesByAbility(IAbility blocker, bool block, bool onExistent)
    {
        // A blocker whose mask includes Unknown changes nothing and returns false.
        if (blocker.blockAbilitiesOnApply.IsSet(AbilityTypes.Unknown))
            return false;

        // A blocker that cannot be applied is refused when blocking; unblocking ignores
        // CouldBeApplied.
        if (block && !blocker.CouldBeApplied)
            return false;
        
        var possibleForBlocking = new List<IAbility>();

        // Candidates have a type in the blocker's mask and a blocked flag that differs from the
        // requested state, so no ability is blocked or unblocked twice.
        for (var i = 0; i < _abilities.Count; i++)
            if (blocker.blockAbilitiesOnApply.IsSet(_abilities[i].AbilityType) && _abilities[i].blocked != block)
                possibleForBlocking.Add(_abilities[i]);

        bool isBlockingRecalcNeeded = false;
        
        for (var i = 0; i < possibleForBlocking.Count; i++)
        {
            if (block)
            {
                // A Timer blocker either deactivates candidates (onExistent) or marks them blocked
                // and records its type as blockerType. A non-timer blocker deactivates only
                // non-Attack candidates whose affect priority is below the blocker's, and marks
                // nothing blocked.
                if (blocker.Lifecycle == AbilityLifecycle.Timer)
                {
                    if (onExistent)
                        possibleForBlocking[i].Deactivate();
                    else
                    {
                        possibleForBlocking[i].blockerType = blocker.AbilityType;
                        possibleForBlocking[i].blocked = true;
                        isBlockingRecalcNeeded = true;
                    }
                }
                else if (possibleForBlocking[i].parentComponent.parentAffect.priority < blocker.parentComponent.parentAffect.priority && possibleForBlocking[i].settings.trigger != AbilityTriggers.Attack)
                    possibleForBlocking[i].Deactivate();
            }
            else
            {
                // Only the blocker type that set the block can lift it; candidates blocked by
                // another type are skipped.
                if (possibleForBlocking[i].blockerType != blocker.AbilityType) continue;

                possibleForBlocking[i].blockerType = AbilityTypes.Unknown;
                possibleForBlocking[i].blocked = false;
                isBlockingRecalcNeeded = true;
            }
        }
        
        // True when a blocked flag changed, or when an unblock found no candidates. Deactivations
        // alone return false: a Timer block with onExistent set returns false.
        if (possibleForBlocking.Count == 0 && !block)
            return true;
        
        return isBlockingRecalcNeeded;
    }

    protected override void onReset()
    {
        base.onReset();

        // The owner's ModifierComponent is looked up once and then kept.
        if (null == _modifierComponent)
        {
            _modifierComponent = Owner.LookupComponentByType<ModifierComponent>();
        }

        for (var i = 0; i < _abilities.Count; i++)
            _abilities[i].Reset();
        
        // parentAffect is what BlockAbilitiesByAbility reads through parentComponent to compare
        // priorities.
        if (Owner is Affect)
            parentAffect = (Affect) Owner;
    }

    /// <summary>
    /// Returns new instances with Deactivated cleared; they have no listener or parent until added
    /// to a component. With no abilities, it returns an empty list.
    /// </summary>
    public List<IAbility> Clone()
    {
        if (_abilities.Count > 0)
        {
            var cloned = new List<IAbility>();

            for (var i = 0; i < _abilities.Count; i++)
            {
                var ability = Ability.CreateAbility(_abilities[i].settings.CloneSettings());

                ability.Deactivated = false;

                cloned.Add(ability);
            }

            return cloned;
        }

        return new List<IAbility>();
    }

    /// <summary>
    /// restrict=true keeps only abilities whose entityTypeFilter equals filterType. restrict=false
    /// also keeps abilities with a null or empty filter. For filters none, "Tower" and "Creep" with
    /// filterType "Tower", true clones only "Tower", and false clones none and "Tower".
    /// </summary>
    public List<IAbility> Clone(string filterType, bool restrict)
    {
        if (_abilities.Count > 0)
        {
            var cloned = new List<IAbility>();

            for (var i = 0; i < _abilities.Count; i++)
            {
                if(restrict)
                {
                    if(filterType != _abilities[i].settings.entityTypeFilter)
                        continue;
                }
                else
                {
                    if(!string.IsNullOrEmpty(_abilities[i].settings.entityTypeFilter))
                        if(filterType != _abilities[i].settings.entityTypeFilter)
                            continue;
                }

                var ability = Ability.CreateAbility(_abilities[i].settings.CloneSettings());
                ability.Deactivated = false;

                cloned.Add(ability);
            }

            return cloned;
        }

        return new List<IAbility>();
    }
    
    /// <summary>
    /// Excludes exact type matches; with no abilities it returns null rather than an empty list.
    /// </summary>
    public List<IAbility> CloneExcludeType(AbilityTypes abilityType)
    {
        if (_abilities.Count > 0)
        {
            var cloned = new List<IAbility>();

            for (var i = 0; i < _abilities.Count; i++)
            {
                if(_abilities[i].AbilityType != abilityType)
                {
                    var ability = Ability.CreateAbility(_abilities[i].settings.CloneSettings());

                    ability.Deactivated = false;

                    cloned.Add(ability);
                }
            }

            return cloned;
        }

        return null;
    }

    /// <summary>
    /// Excludes by type, not by instance: every ability sharing a type with any excluded entry is
    /// skipped.
    /// </summary>
    public List<IAbility> CloneExcludeAbilities(List<IAbility> excludeAbilities)
    {
        if (excludeAbilities.Count > 0 && _abilities.Count > 0)
        {
            var cloned = new List<IAbility>();

            var tmpTypes = new List<AbilityTypes>();

            for (var i = 0; i < excludeAbilities.Count; i++)
                tmpTypes.Add(excludeAbilities[i].AbilityType);            

            for (var i = 0; i < _abilities.Count; i++)
            {
                if(!tmpTypes.Contains(_abilities[i].AbilityType))
                {
                    var ability = Ability.CreateAbility(_abilities[i].settings.CloneSettings());

                    ability.Deactivated = false;

                    cloned.Add(ability);
                }
            }

            return cloned;
        }

        // When there is nothing to exclude, every ability is cloned, so changes to the result do
        // not change this component.
        return Clone();
    }

    /// <summary>
    /// Resets each ability and then drops it; unlike RemoveAbility, listeners stay attached and
    /// Release is not called.
    /// </summary>
    public void Clear()
    {
        if (_abilities.Count > 0)
        {
            for(var i = 0; i < _abilities.Count; i++)
                _abilities[i].Reset();

            _abilities.Clear();
        }
    }

    /// <summary>
    /// Treats each Health field as a percent and scales the healthReal of every Dot ability by it.
    /// A modValue of 20 turns healthReal 50 into 50 × 1.2 = 60.
    /// </summary>
    public void ModifyAbilitiesByModifier(Modifier modifier)
    {
        foreach (var modifierField in modifier.fields.Values)
        {
            if (modifierField.modType == ModifierFieldTypes.Health)
            {
                for (var i = 0; i < _abilities.Count; i++)
                {
                    switch (_abilities[i].AbilityType)
                    {
                        case AbilityTypes.Dot:
                            _abilities[i].settings.healthReal *= 1 + (modifierField.modValue * 0.01f);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Divides by the same factor ModifyAbilitiesByModifier multiplied by, so the same modifier
    /// turns 60 back into 50.
    /// </summary>
    public void UnmodifyAbilitiesByModifier(Modifier modifier)
    {
        foreach (var modifierField in modifier.fields.Values)
        {
            if (modifierField.modType == ModifierFieldTypes.Health)
            {
                for (var i = 0; i < _abilities.Count; i++)
                {
                    switch (_abilities[i].AbilityType)
                    {
                        case AbilityTypes.Dot:
                            // A modValue of -100 gives a zero factor, and float division by zero
                            // yields infinity or NaN instead of throwing.
                            _abilities[i].settings.healthReal /= 1 + (modifierField.modValue * 0.01f);
                            break;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Equal when both hold the same number of abilities and each type here appears somewhere in
    /// the other. Order, settings and duplicate counts are not compared, so types X, X match X, Y.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;

        var abilityComponent = obj as AbilityComponent;

        if ((object) abilityComponent == null)
            return false;

        if (_abilities.Count != abilityComponent._abilities.Count)
            return false;

        for (var i = 0; i < _abilities.Count; i++)
            if (abilityComponent.GetAnyAbilityWithType(_abilities[i].AbilityType) == null)
                return false;

        return true;
    }

    /// <summary>
    /// Sums the ability hashes, so list order does not change the result.
    /// </summary>
    public override int GetHashCode()
    {
        float hash = 0;

        for (var i = 0; i < _abilities.Count; i++)
            hash += _abilities[i].GetHashCode();

        return (int)hash;
    }
    #endregion

    //========================================
    // Methods :: Private
    //========================================
    #region PrivateMethods
    #endregion

    //========================================
    // Properties
    //========================================
    #region Properties
    [HideInInspector]
    public Affect parentAffect { get; protected set; }

    public float PlayTime
    {
        get
        {
            // Falls back to 0 when no WavesManager instance exists.
            return WavesManager.Instance != null ? WavesManager.Instance.GlobalPlayTime : 0;
        }
    }
    #endregion Properties

    //========================================
    //========================================
    #region IAbilityListener

    public void OnAbilityStart(IAbility sender)
    {
        // Each listener callback raises the matching event with the ability as sender and empty
        // args; with no subscribers, nothing happens.
        if (onAbilityComponentStart != null)
            onAbilityComponentStart(sender, EventArgs.Empty);
    }

    public void OnAbilityStop(IAbility sender)
    {
        if (onAbilityComponentStop != null)
            onAbilityComponentStop(sender, EventArgs.Empty);
    }

    public void OnAbilityPingUp(IAbility sender)
    {
        // Deactivate clears the ping subscribers, so after it this raises nothing until handlers
        // subscribe again.
        if (onAbilityComponentPingUp != null)
            onAbilityComponentPingUp(sender, EventArgs.Empty);
    }

    public void OnAbilityPingDown(IAbility sender)
    {
        if (onAbilityComponentPingDown != null)
            onAbilityComponentPingDown(sender, EventArgs.Empty);
    }
    #endregion IAbilityListener

    //========================================
    // Events & Delegates
    //========================================
    #region Events
    public event EventHandler onAbilityComponentStart;
    public event EventHandler onAbilityComponentStop;
    /// <summary>
    /// Ping down is also raised from another component's GetAppliedModifier when one of its
    /// abilities loses a same-type contest.
    /// </summary>
    public event EventHandler onAbilityComponentPingUp;
    public event EventHandler onAbilityComponentPingDown;
    #endregion Events
    
    //========================================================================//

    //========================================
    // Operators
    //========================================
    #region Operators
    
    public static bool operator !=(AbilityComponent operand1, AbilityComponent operand2)
    {
        // Two nulls are treated as equal and a single null as unequal; otherwise the type-based
        // Equals decides.
        if ((object)operand1 == null)
            return (object)operand2 != null;
        
        return !operand1.Equals(operand2);
    }

    /// <summary>
    /// Same null handling as !=, so == and != always give opposite results.
    /// </summary>
    public static bool operator ==(AbilityComponent operand1, AbilityComponent operand2)
    {
        if ((object)operand1 == null)
            return (object)operand2 == null;

        return operand1.Equals(operand2);
    }

    #endregion
}
