/*
 * Limits how often chosen ability types can start on one entity. It listens to the destination
 * entity's ability-start event and counts starts per type listed in abilitiesList. Once any one
 * type reaches stepCount, it sets block flags for every listed type and stops listening. After
 * tickSize seconds, Update clears those flags, zeroes the counts and subscribes again.
 */
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

namespace com.fenbenix.td.affecting.abilities
{
  public class AbilityDeminishing : Ability
  {
    /// <summary>
    /// Keys come from abilitiesList, so a duplicate entry in that list makes Dictionary.Add throw.
    /// </summary>
    protected Dictionary<AbilityTypes, int> _abilitiesCounter;
    protected GameEntity _ownerEntity;
    protected bool _isTimeout;
    protected float _timeoutTimer;

    public AbilityDeminishing(AbilitySettingsSL settings) : base(settings)
    {
      _abilitiesCounter = new Dictionary<AbilityTypes, int>();
      foreach (AbilityTypes abilityType in settings.abilitiesList)
      {
        _abilitiesCounter.Add(abilityType, 0);
      }
    }

    public override float GetAbilityFirstValue(Modifier modifier)
    {
      return settings.tickDuration;
    }

    public override float GetAbilitySecondValue(Modifier modifier)
    {
      return settings.stepCount;
    }

    public override void Start()
    {
      // Subscribing only while _wasStarted is false keeps a repeated Start from attaching the
      // handler a second time.
      if (!_wasStarted)
      {
        if (null != parentComponent && null != parentComponent.parentAffect && null != parentComponent.parentAffect.Destination)
        {
          _ownerEntity = parentComponent.parentAffect.Destination as GameEntity;
          if (null != _ownerEntity)
          {
            _ownerEntity.onAbilityOnAffectStart += AbilityStartOnAffectHandler;
          }
        }
      }
      base.Start();
    }

    public override void Update()
    {
      base.Update();

      if (IsWorking && _isTimeout)
      {
      _timeoutTimer += UnityEngine.Time.deltaTime;
        if (_timeoutTimer >= settings.tickSize)
        {
          // Unset here mirrors the Set in the handler, so only the listed types are released.
          foreach (AbilityTypes abilityType in _abilitiesCounter.Keys)
          {
            _blockAbilitiesOnApply = FlagsHelper.Unset(_blockAbilitiesOnApply, abilityType);
          }
          _abilitiesCounter.Clear();
          foreach (AbilityTypes abilityType in settings.abilitiesList)
          {
            _abilitiesCounter.Add(abilityType, 0);
          }
          _isTimeout = false;
          if (null != _ownerEntity)
          {
            _ownerEntity.onAbilityOnAffectStart += AbilityStartOnAffectHandler;
          }
        }
      }
    }

  protected void AbilityStartOnAffectHandler(object sender, System.EventArgs e)
  {
    IAbility ability = sender as IAbility;
    if (null != ability)
    {
      if (_abilitiesCounter.ContainsKey(ability.AbilityType))
      {
        // Counts are frozen during the timeout. With stepCount 3, the third start of any single
        // type triggers the block, even if the other types are still at zero.
        if (!_isTimeout)
        {
          _abilitiesCounter[ability.AbilityType]++;
          if (_abilitiesCounter[ability.AbilityType] >= settings.stepCount)
          {
            _isTimeout = true;
            _timeoutTimer = 0f;
            foreach (AbilityTypes abilityType in _abilitiesCounter.Keys)
            {
              _blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, abilityType);
            }
            // Unknown is removed from the block mask even when it appears in the list.
            _blockAbilitiesOnApply = FlagsHelper.Unset(_blockAbilitiesOnApply, AbilityTypes.Unknown);
            if (null != _ownerEntity)
            {
              // This unsubscribe is paired with the resubscribe in Update, so no starts are
              // counted during the timeout.
              _ownerEntity.onAbilityOnAffectStart -= AbilityStartOnAffectHandler;
            }
          }
        }
      }
    }
  }

    public override void Reset()
    {
      base.Reset();
      _abilitiesCounter.Clear();
      
      foreach (AbilityTypes abilityType in settings.abilitiesList)
      {
        _abilitiesCounter.Add(abilityType, 0);
      }
    }
  }
}
