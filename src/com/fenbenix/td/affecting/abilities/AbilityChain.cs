/*
 * Spreads a damage affect from one enemy to the next. Start gives the parent affect a radius
 * collider, and ApplyToModifier saves a copy of the incoming damage in _defaultModifier. When an
 * enemy enters the radius it is recorded in _enemiesInRange, and the first time this happens a
 * pooled affect is applied to the closest recorded enemy. That affect carries a weakened copy of
 * the damage and a new AbilityChain one step shorter, which repeats the process until the steps
 * run out. Meanwhile a line renderer joins the parent affect's source and destination every frame.
 */
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
  public class AbilityChain : Ability
  {
    List<BaseEnemyEntity> _enemiesInRange;
    protected int _stepCounter;
    protected LineRenderer _lineRenderer;
    BaseEnemyEntity _enemyInfector;
    public BaseEnemyEntity EnemyInfector;
    /// <summary>
    /// Set once a hop has been attempted, so enemies that enter range later are only recorded;
    /// Deactivate and Reset clear it.
    /// </summary>
    bool _startInfecting;

    public AbilityChain(AbilitySettingsSL settings) : base(settings)
    {
      if (null != parentComponent && null != parentComponent.parentAffect)
      {
        if (_enemiesInRange == null)
        {
          _enemiesInRange = new List<BaseEnemyEntity>();
        }
        else
        {
          _enemiesInRange.Clear();
          _enemiesInRange.TrimExcess();
        }
      }
    }

    public override float GetAbilityFirstValue(Modifier modifier)
    {
      return settings.healthPercent;
    }

    public override float GetAbilitySecondValue(Modifier modifier)
    {
      return settings.stepCount;
    }

    public override float GetAbilityMultiplierDPS(Modifier modifier)
    {
      return 3.0f;
    }

    protected override void AddAbilityFX()
    {
      base.AddAbilityFX();

      if (null != _abilityFX)
      {
        _lineRenderer = _abilityFX.GetComponent<LineRenderer>();
        if (null != _lineRenderer)
        {
          // Point 0 follows the parent affect's destination and point 1 its source, so the line
          // spans one hop.
          _lineRenderer.SetPosition(0, parentComponent.parentAffect.Destination.info.transform.position);
          _lineRenderer.SetPosition(1, parentComponent.parentAffect.Source.info.transform.position);
        }
      }
    }

    public override void Start()
    {
      base.Start();

      if (null != parentComponent && null != parentComponent.parentAffect)
      {
        if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
        {
          parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
		}
	  }
    }

	public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
	{
      // The copy is taken before the base call and has damageModifier added, so later hops start
      // from the damage as received.
      _defaultModifier = modifier.DeepCopy();
      if (null != damageModifier)
      {
          _defaultModifier += damageModifier;
      }

      _startInfecting = false;
	  if (base.ApplyToModifier(ref modifier, damageModifier))
	  {
		if (_enemiesInRange == null)
		{
		  _enemiesInRange = new List<BaseEnemyEntity>();
		}
		else
		{
		  _enemiesInRange.Clear();
		  _enemiesInRange.TrimExcess();
		}

		_startInfecting = false;
	  }

	  // Callers get false from this override whether or not the base applied.
	  return false;
	}

    public override void Update()
    {
      base.Update();
      if (IsWorking && null != parentComponent && null != parentComponent.parentAffect && null != _lineRenderer)
      {
        _lineRenderer.SetPosition(0, parentComponent.parentAffect.Destination.info.transform.position);
        _lineRenderer.SetPosition(1, parentComponent.parentAffect.Source.info.transform.position);
      }
    }

    public override void Deactivate()
    {
	  base.Deactivate();

	  // The recorded enemies, the saved damage and the infecting flag are all cleared, so a pooled
	  // instance starts with no leftover targets.
	  if (_enemiesInRange == null)
	  {
		_enemiesInRange = new List<BaseEnemyEntity>();
	  }
	  else
	  {
		_enemiesInRange.Clear();
		_enemiesInRange.TrimExcess();
	  }

      if (null == _defaultModifier)
      {
          _defaultModifier = new Modifier();
      }
      else
      {
          _defaultModifier.Clear();
      }

      _startInfecting = false;
    }

    public override void Reset()
    {
        base.Reset();

        if (_enemiesInRange == null)
        {
            _enemiesInRange = new List<BaseEnemyEntity>();
        }
        else
        {
            _enemiesInRange.Clear();
            _enemiesInRange.TrimExcess();
        }

        if (null == _defaultModifier)
        {
            _defaultModifier = new Modifier();
        }
        else
        {
            _defaultModifier.Clear();
        }

        _startInfecting = false;
    }

	protected override void OnTriggerEnterHandler(BaseEnemyEntity enemyInRange)
    {
		base.OnTriggerEnterHandler(enemyInRange);
		// Only live, non-totem enemies other than this hop's destination and source are recorded,
		// and each is recorded at most once.
		if(enemyInRange != null && enemyInRange.isAlive && !enemyInRange.isPortalTotem && enemyInRange != parentComponent.parentAffect.Destination && enemyInRange != parentComponent.parentAffect.Source && !_enemiesInRange.Contains(enemyInRange))
		{
			_enemyInfector = parentComponent.parentAffect.Destination as BaseEnemyEntity;
			_enemiesInRange.Add(enemyInRange);
		  // Only the first qualifying enemy triggers a hop, and only while the parent affect's
		  // object is active.
		  if (!_startInfecting)
		  {
			if (parentComponent.parentAffect.info.gameObject.activeSelf)
			{
			  InfectOthersCoroutine();
			}
		  }
		}
	}

	void InfectOthersCoroutine()
	{
	  _startInfecting = true;
	  // The counter restarts from settings on each call and is decremented before the test. A
	  // stepCount of 3 hands 2 to the child, then 1, then 0, and a stepCount of 0 spawns nothing,
	  // so 3 allows three further hops.
	  _stepCounter = settings.stepCount;
	  if (--_stepCounter >= 0)
	  {
		if(_enemiesInRange != null && _enemiesInRange.Count > 0 && null != _enemyInfector)
		{
		  BaseEnemyEntity enemy = FindClosestEnemy(_enemyInfector);
		  // The closest recorded enemy is chosen, which is not necessarily the one that just
		  // entered.
		  if (null != enemy && enemy != _enemyInfector && enemy.isActive && enemy.isAlive)
		  {
			Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
			if (null != affect )
			{
			  AbilitySettingsSL clone = settings.CloneSettings();
			  clone.durationSeconds = settings.durationSeconds - 0.1f; //HACK delay for correct case with radius
			  clone.stepCount = _stepCounter;
			  AbilityChain ability = new AbilityChain(clone);
			  ability.WaitForPingUp = true;
			  List<IAbility> abilities = new List<IAbility>();
			  abilities.Add(ability);
			  // The saved damage is weakened in place by healthPercent: -100 with 20 becomes -100
			  // - (-20) = -80.
			  ModifierField field = _defaultModifier.GetFieldByType(ModifierFieldTypes.Health);
			  if (null != field)
              {
                field.modValue -= field.modValue * settings.healthPercent * 0.01f;
              }
	          affect.InitializeAffect(_defaultModifier, abilities, 0);

			  affect.Activate();
			  // Every hop points chainStart back to the first shooter. The first hop takes the
			  // shooter directly, and later hops copy it from their parent.
			  if (parentComponent.parentAffect.Source is BaseShooter)
			  {
				affect.chainStart = (BaseShooter)parentComponent.parentAffect.Source;
			  }
			  else
			  {
				affect.chainStart = parentComponent.parentAffect.chainStart;
			  }

			  affect.AffectColor = parentComponent.parentAffect.AffectColor;
			  affect.AffectSpeed = parentComponent.parentAffect.AffectSpeed;

			  if (null != enemy.colorAnimatorComponent)
			  {
				enemy.colorAnimatorComponent.RunColorAnimation(affect.AffectColor, affect.AffectSpeed);
			  }
			  affect.ApplyToEntityBy(enemy, _enemyInfector);
			}
		  }
		}
	  }

	}

	BaseEnemyEntity FindClosestEnemy(BaseEnemyEntity fromEnemy)
	{
	  if (null == fromEnemy)
	  {
		return null;
	  }
	  
	  if (_enemiesInRange == null)
	  {
		return null;
	  }

	  float distanceMin = float.MaxValue;
	  BaseEnemyEntity closestEnemy = null;
	  // Dead or inactive entries are skipped. Ties go to the later entry because of <=, and null
	  // is returned when no entry qualifies.
	  for (int i = 0; i < _enemiesInRange.Count; i++)
	  {
		if(_enemiesInRange[i].isAlive && _enemiesInRange[i].isActive)
		{
		  float distance = Vector3.Distance(fromEnemy.info.transform.position, _enemiesInRange[i].info.transform.position);
		  if (distance <= distanceMin)
		  {
			distanceMin = distance;
			closestEnemy = _enemiesInRange[i];
		  }
		}
	  }

	  return closestEnemy;
	}
  }
}
