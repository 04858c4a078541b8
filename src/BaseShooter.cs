/*
 * Tracks enemies that enter a tower shooter's capsule trigger, picks one as the current target,
 * turns toward it and fires whenever the time since the last shot reaches the interval taken from
 * the FireRate field. Awake binds the collider, creates the target lists and subscribes to
 * modifier events. WarmUp then looks up the shooter's settings by the parent tower's shooter type,
 * and InitWithSetting applies base modifiers, talents, card parameters and abilities in that
 * order. OnTriggerEnter and OnTriggerExit maintain the target list, LateUpdate sorts it and prunes
 * dead or finished enemies, and Update chooses a target and shoots. Modifier events keep the
 * collider size and the allowed enemy flags in step with the current modifier, and subclasses
 * supply ShootAlgorithm.
 */
using UnityEngine;
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.firing;
using Logger = com.fenbenix.td.utils.Logger;
public abstract class BaseShooter : GameEntity, com.fenbenix.td.utils.ITriggerDelegate, com.fenbenix.td.entities.enchants.IEnchantable
{
	public bool useLOS = false;
	
	public bool drawShootingRay = false;
	[System.NonSerialized][HideInInspector]
	public EnemyBitFlags enemyType = EnemyBitFlags.None;
	[System.NonSerialized]
	protected EnemyBitFlags _enemyBitFlags = EnemyBitFlags.None;
	
	/// <summary>
	/// Enemies inside the trigger, appended on entry and put in target order whenever
	/// IsNeedToSortEnemies allows. Index 0 is the first candidate GetTarget tries.
	/// </summary>
	protected List<BaseEnemyEntity> _enemiesToShoot;
	/// <summary>
	/// Transforms of the listed enemies, kept alongside _enemiesToShoot. CheckLOS accepts a raycast
	/// hit only if it lands on one of them.
	/// </summary>
	protected List<Transform> _transformsToCheckRaycast;
	
	protected BaseEnemyEntity _currentEnemyToShoot;
	
	protected Vector3 _currentTargetPoint;
	protected Vector3 _lastTargetPoint;
	
	/// <summary>
	/// Seconds accumulated since the last successful shot. Update fires once this reaches
	/// _nextFireTime and then sets it back to zero.
	/// </summary>
	protected float _shootingDelay;
	
	/// <summary>
	/// Interval between shots, 1 divided by the FireRate field: with FireRate 2 it is 0.5, so shots
	/// come every half second. A value of zero lets the next shot go out on the first ready frame.
	/// </summary>
	protected float _nextFireTime;
	
	protected CapsuleCollider _collider;
	
	protected BaseTowerEntity _parentTower = null;
	
	protected bool _haveToSortEnemies;
	/// <summary>
	/// Number of enemies appended since LateUpdate last handled new entries. RemoveFromShootList
	/// lowers it when the removed enemy sits in the tail of that size.
	/// </summary>
	protected int _newcomersCount;
	
	public bool triggerStay { get; set; }
	
	public abstract void ShootAlgorithm(IShootable bullet);
	
	public EnemyBitFlags EnemyBitFlags
	{
		get
		{
			return _enemyBitFlags;
		}
	}
	
	public List<BaseEnemyEntity> enemiesToShoot
	{
		get
		{
			return _enemiesToShoot;
		}
	}
	
	public Vector3 CurrentTargetPoint 
	{
		get 
		{
			return _currentTargetPoint;
		}
	}
	
	public Vector3 LastTargetPoint
	{
		get 
		{
			return _lastTargetPoint;
		}
		set 
		{
			_lastTargetPoint = value;
		}
	}
	
	protected BaseEnchantEntity _appliedEnchant = null;
	public BaseEnchantEntity appliedEnchant 
	{
		get 
		{
			return _appliedEnchant;
		}
		set 
		{
			_appliedEnchant = value;
		}
	}
	
	
	/// <summary>
	/// Only the first ability counts. With no ability component or no abilities the result is 0, so
	/// it adds nothing to ShooterDPS.
	/// </summary>
	public virtual float MainAbilityDPS
	{
		get
		{
			if ( _abilityComponent != null && _abilityComponent.Abilities.Count > 0)
			{
				return _abilityComponent.Abilities[0].GetAbilityDPS(_modifierComponent.currentModifier) ;
			}
			
			return 0f;
		}
	}
	
	/// <summary>
	/// Multiplier from the first ability, or 1 when there is none, so the base term of ShooterDPS
	/// stays unchanged.
	/// </summary>
	public virtual float MainAbilityMultiplierDPS
	{
		get
		{
			if ( _abilityComponent != null && _abilityComponent.Abilities.Count > 0)
			{
				return _abilityComponent.Abilities[0].GetAbilityMultiplierDPS(_modifierComponent.currentModifier) ;
			}
			
			return 1f;
		}
	}
	
	/// <summary>
	/// Combines the current Health and FireRate fields with the first ability: Health 10, FireRate
	/// 2, multiplier 1.5 and ability DPS 4 give 10 × 2 × 1.5 + 4 = 34. Returns 0 when either field
	/// is missing.
	/// </summary>
	public float ShooterDPS
	{
		get
		{
			if (_modifierComponent.currentModifier != null && 
			     _modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Health) &&
				_modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate)
			   )
			{
				float hitPoints = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
				float rpm		= _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
				
				return (hitPoints * rpm * MainAbilityMultiplierDPS) + MainAbilityDPS;
			}
			
			return 0;
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		
		_entityType = GameEntityTypes.Shooter;
		
		// Without a collider in the entity info, the capsule is searched for under the transform,
		// and a ProxyBehaivour is put on its object with this shooter as delegate mediator.
		// Otherwise the info collider must be a CapsuleCollider, because the cast throws on any
		// other type.
		if (null == info.collider)
		{
			// если у ствола есть специальный коллайдер, используем его
			_collider = SearchForComponent(info.transform, typeof(CapsuleCollider)) as CapsuleCollider;
			ProxyBehaivour proxy = _collider.gameObject.AddComponent<ProxyBehaivour>();
			proxy.delagateMediator = this;
		}
		else
		{
			_collider = (CapsuleCollider)info.collider;
		}
		
		
		// The lists are created only here, so ResetEntity, Deactivate and the trigger handlers
		// depend on Awake having run first.
		_enemiesToShoot = new List<BaseEnemyEntity>();
		_transformsToCheckRaycast = new List<Transform>();
		
		// These handlers resize the collider and widen the enemy flags whenever modifiers change.
		// Without a modifier component they are never attached.
		if ( null != _modifierComponent )
		{
			_modifierComponent.onModifierApplied += onModifierApplied;
			_modifierComponent.onModifierUnapplied += onModifierUnapplied;
			_modifierComponent.onAllModifiersUnapplied += onAllModifiersUnapplied;
		}
	}
	
	public override void WarmUp()
	{
		base.WarmUp();
		
		// Settings load only when a parent tower and a modifier component are present, so
		// parentTower has to be assigned before WarmUp runs.
		if (null != parentTower && null != _modifierComponent)
		{
			GameEntitiesSL gssl = ResourceManager.Instance.TowerShooters;
            if (null == parentTower)
            {
                Logger.LogError("ERROR: No parentTower for shooter " + GetType().ToString());
            }
            if (parentTower.shooterType == null)
            {
                Logger.LogError("ERROR: No parentTower.shooterType for tower " + parentTower.towerType);
            }
            // The shooter entry is found by the string form of the tower's shooterType. When the
            // entry or its setting is missing, no settings are applied.
            _geEntitySL = gssl.GetEntityWithName(parentTower.shooterType.ToString());
            if (_geEntitySL != null && _geEntitySL.setting != null)
            {
                InitWithSetting(_geEntitySL.setting);
            }

            // FX set on the entry wins over the setting's FX. InitWithSetting fills _entityFXSL
            // only while it is empty, so this assignment can replace what it chose.
            if (_geEntitySL != null)
            {
                if (_geEntitySL.fx != null)
                {
                    _entityFXSL = _geEntitySL.fx;
                }
                else if (_geEntitySL.setting != null && _geEntitySL.setting.fx != null)
                {
                    _entityFXSL = _geEntitySL.setting.fx;
                }


                // For each ability whose settings name an FX, one instance is fetched from the
                // library by that name. It is given an auto-destroyer, added to the session FX
                // pool as free and released, so the pool holds an instance of it.
                for (int i = 0; i < abilityComponent.Abilities.Count; i++)
                {
                    if (abilityComponent.Abilities[i].settings.fx != null && !string.IsNullOrEmpty(abilityComponent.Abilities[i].settings.fx.Name))
                    {
                        GameEntity fxObj = Library.Instance.PoolSessionFXObjectByName(abilityComponent.Abilities[i].settings.fx.Name);
                        if (null != fxObj)
                        {
                            fxObj.AddAutoDestroyer();
                            Library.Instance.SessionFXPool.AddFree(fxObj);
                            fxObj.Release(true);
                        }
                    }
                }
            }
		}
	}
	
	public void InitWithEntity(GameEntity entity)
	{
		// The source modifier is passed on through DeepCopyExcludeType with the Gold field type
		// left out, and the source abilities are added as a Clone.
		this.InitWithModifier(entity.modifierComponent.currentModifier.DeepCopyExcludeType(ModifierFieldTypes.Gold));
		
		if (null != entity && entity.abilityComponent.Abilities.Count > 0)
		{
			_abilityComponent.AddAbilities(entity.abilityComponent.Clone(), true);
		}
	}
	
	/// <summary>
	/// Applies the base modifier with the flag true, then each talent modifier for this entity type
	/// and shooter type with false. Talents are applied even when the base modifier is null.
	/// parentTower must be set, since the talent lookup reads its shooterType.
	/// </summary>
	public void InitWithModifier(Modifier modifier)
	{
		if (null != modifier)
		{
			_modifierComponent.ApplyModifier(modifier, true);
		}
		else
		{
			Logger.LogWarning("WARNING: No settings for shooter " + parentTower.shooterType.ToString());
		}
		
		
		ModifierSL[] talnets = BaseTalent.Instance.GetAllModificationTalentByEntityByName(entityType, parentTower.shooterType);
		if (null != talnets)
		{
			foreach (ModifierSL modSL in talnets)
			{
				modifierComponent.ApplyModifier (new Modifier(modSL.CloneFields()), false);
			}
		}
		
	}
	
	/// <summary>
	/// Order matters here. Base modifier and talents come first, then the card modifier, which
	/// GetModifier builds from the current modifier after talents. The setting's abilities follow,
	/// and last the card replaces every ability through GetAffectedAbility, which therefore also
	/// covers the abilities just added.
	/// </summary>
	public void InitWithSetting(SettingSL setting)
	{
		if (setting != null && setting.modifier != null)
		{
			InitWithModifier(new Modifier(setting.modifier.CloneFields()));
		}
		else
		{
			Logger.LogWarning("WARNING: No settings for shooter " + parentTower.shooterType.ToString());
		}

        if (null != parentTower && parentTower.CardItem != null)
        {
            modifierComponent.ApplyModifier(parentTower.CardItem.Params.GetModifier(modifierComponent.currentModifier), true);
        }
		
		if (setting != null && setting.abilities != null)
		{
// Огромное допущение. В этом компоненте кроме способностей из настроек - должны быть только способности вкарточки, которые переопределяют способности из настроек.
			_abilityComponent.AddAbilities(setting.abilities, true);
		}

        // Each ability slot is overwritten in place with the card's version, so the list keeps its
        // count and order.
        if (null != parentTower && parentTower.CardItem != null)
        {
            for (int i = 0; i < _abilityComponent.Abilities.Count; ++i)
            {
                IAbility ability = _abilityComponent.Abilities[i];
                _abilityComponent.Abilities[i] = parentTower.CardItem.Params.GetAffectedAbility(ability);
            }
        }
		
		if( setting.fx != null && _entityFXSL == null )
		{
			_entityFXSL = setting.fx;
		}
	}
	
	/// <summary>
	/// Drops the target through the property, so the old enemy is told it lost focus. Sets the
	/// interval to 0 so the first shot afterwards is not delayed, empties both lists and applies
	/// the setting again.
	/// </summary>
	public override void ResetEntity()
	{
		base.ResetEntity();
		
		currentEnemyToShoot = null;
		
		_currentTargetPoint = Vector3.zero;
		_lastTargetPoint = Vector3.zero;
		
		_nextFireTime = 0f;
		
		_enemiesToShoot.Clear();
		_enemiesToShoot.TrimExcess();
		
		_transformsToCheckRaycast.Clear();
		_transformsToCheckRaycast.TrimExcess();
		
		// Нужная настройка сбрасывается, чтобы потом выставится заново.
		if (entitySL.setting != null)
		{
			InitWithSetting(entitySL.setting);
		}
	}
	
	/// <summary>
	/// The collider radius takes the FireRange value of the component's current modifier, not of
	/// the modifier just applied. Height is three times the radius, so a range of 4 gives radius 4
	/// and height 12.
	/// </summary>
	protected virtual void onModifierApplied(Modifier modifierToApply)
	{
		if (_collider != null && modifierToApply.HasModifierField(ModifierFieldTypes.FireRange))
		{
			_collider.radius = 	modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
			_collider.height = _collider.radius * 3;
		}
		
		// Enemy flags only grow here; onModifierUnapplied and onAllModifiersUnapplied leave
		// _enemyBitFlags as it is.
		if (modifierToApply.HasModifierField(ModifierFieldTypes.EnemyType))
		{
			EnemyBitFlags value = modifierToApply.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag;
			_enemyBitFlags = _enemyBitFlags.Set(value);
		}
	}
	
	/// <summary>
	/// Re-reads FireRange from the current modifier after the removal. The info log also runs when
	/// the collider exists but the removed modifier has no FireRange field.
	/// </summary>
	protected virtual void onModifierUnapplied(Modifier modifierToUnapply)
	{
		if (_collider != null && modifierToUnapply.HasModifierField(ModifierFieldTypes.FireRange))
		{
			_collider.radius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
			_collider.height = _collider.radius * 3;
		}
		else
		{
			Logger.LogInfo("WARNING: No collider for shooter " + info.transform.name);
		}
	}
	
	/// <summary>
	/// Resets the current modifier to its defaults before reading FireRange, so the collider
	/// returns to the default range.
	/// </summary>
	protected virtual void onAllModifiersUnapplied()
	{
		modifierComponent.currentModifier.ResetToDefault();
		
		if (_collider != null && modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
		{
			_collider.radius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
			_collider.height = _collider.radius * 3;
		}
		else
		{
			Logger.LogInfo("WARNING: No collider for shooter " + info.transform.name);
		}
	}
	
	/// <summary>
	/// Enemies are told they lost this shooter's focus before ResetEntity empties the list. Then
	/// the enchant is dropped and the object is switched off.
	/// </summary>
	public override void Deactivate()
	{
		if (_enemiesToShoot.Count > 0)
		{
			for (int i = 0; i < _enemiesToShoot.Count; i++)
			{
				_enemiesToShoot[i].OnLoseFocusBy(this);
			}
		}
		
		ResetEntity();
		appliedEnchant = null;
		
		base.Deactivate();
		
		SetActive(false);
	}
	
	public override void Update()
	{
		if (isActive == false) return;
		
		base.Update();
		
		if (GameManager.Instance.currentGameState != GameStates.Play)
			return;
		
		if (_enemiesToShoot.Count == 0)
		{
			// With nothing in range, the delay keeps counting until it reaches the interval and
			// then holds. With an interval of 0.5, a delay of 0.4 and a 0.2 frame give 0.6, which
			// then stays, so a shot is ready as soon as an enemy arrives.
			_shootingDelay 					= _shootingDelay < _nextFireTime ? (_shootingDelay += Time.deltaTime) : _shootingDelay;
			return;
		}
		
		// Retargets when there is no target, on every frame for ByAbility shooters, or when the
		// head of the list is shootable, differs from the current target and has a different
		// attack priority. The && binds tighter than ||, so the ByAbility test stands on its own.
		if (null == currentEnemyToShoot 
			|| (entitySL.shootType == ShootTypes.ByAbility && _enemiesToShoot.Count > 0 
				|| (AbleShootToEnemyType(_enemiesToShoot[0]) && _enemiesToShoot[0] != currentEnemyToShoot
				     && _enemiesToShoot[0].attackPriority != currentEnemyToShoot.attackPriority)))
		{
			GetTarget(null, null);
		}
		
		if (null != _currentEnemyToShoot)
		{
			
			// Turns the whole transform toward the target's centre point. Zone shooters do not
			// turn, and a dead or inactive target is dropped here.
			if (currentEnemyToShoot.isAlive && currentEnemyToShoot.isActive && !(this is ZoneShooter))
			{
				Vector3 dir = (currentEnemyToShoot.info.transform.position
				               + currentEnemyToShoot.centerPoint
				               - info.transform.position);
				Quaternion rot = Quaternion.LookRotation(dir);
				info.transform.rotation = rot;
			}
			else
			{
				currentEnemyToShoot = null;
				_currentTargetPoint = Vector3.zero;
			}
		}
		
		_shootingDelay += Time.deltaTime;
		
		// Once the shooter is ready, the last target point is cleared, whether or not a shot
		// follows this frame.
		if (_shootingDelay >= _nextFireTime)
		{
			LastTargetPoint = Vector3.zero;
		}
		
		// A shot needs the delay reached, a target, and the tower ready. ZoneFireShooter skips the
		// tower readiness test.
		if (_shootingDelay >= _nextFireTime && null != currentEnemyToShoot 
		    && (parentTower.IsReadyToShoot || this is ZoneFireShooter))
		{
			if (_isOnLOS)
			{
				if (Shoot(currentEnemyToShoot))
				{
					// Plays only the first sound entry named attack, and sets its relativeVolume
					// to 0.6 on the shared setting entry each time.
					if (_geEntitySL.sfx != null)
					{
						for (int i = 0; i < _geEntitySL.sfx.Length; i++)
						{
							if (_geEntitySL.sfx[i].eventName.Equals("attack"))
							{
								_geEntitySL.sfx[i].relativeVolume = 0.6f;
								AudioManager.Instance.PlayEvent(_geEntitySL.sfx[i], gameObject.transform);
								break;
							}
						}
					}
				
					if (null != modifierComponent && null != modifierComponent.currentModifier)
					{
						if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate) && modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue != 0f)
						{
							// The interval is recomputed after every shot, so a changed FireRate
							// takes effect on the next one. A missing or zero FireRate leaves the
							// previous interval in place.
							_nextFireTime = 1f / _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
						}
					}
					
					_shootingDelay = 0f;
					
					// ByAbility shooters drop their target after each shot, so the next Update
					// picks again through GetTarget.
					if (entitySL.shootType == ShootTypes.ByAbility)
					{
						currentEnemyToShoot = null;
					}
				}
				else
				{
					// A refused shot drops the target and zeroes the interval, so the next chosen
					// target is fired at without waiting.
					currentEnemyToShoot = null;
					_nextFireTime = 0.0f;
				}
			}
			else
			{
				currentEnemyToShoot = null;
				_currentTargetPoint = Vector3.zero;
				_nextFireTime = 0.0f;
			}
		}
		
	}
	
	/// <summary>
	/// Sorting and newcomer handling run at most once per frame, after the frame's trigger
	/// callbacks, rather than on every entry.
	/// </summary>
	public override void LateUpdate()
	{
		base.LateUpdate();
		
		if (_haveToSortEnemies)
		{
			_haveToSortEnemies = false;
			
			if (IsNeedToSortEnemies)
			{
				_enemiesToShoot.Sort(SortEnemiesByPathAndPriorityAndHealth);
			}
			
			// The last list entry is offered to GetTarget, which takes it only when it outranks
			// the current target in attack priority. After a sort, that entry need not be one of
			// the new arrivals.
			if (_newcomersCount != 0 && _enemiesToShoot.Count > 0)
			{
				GetTarget(_enemiesToShoot[_enemiesToShoot.Count - 1], null);
				_newcomersCount = 0;
			}
		}
		
		CheckDeadTargets();
	}
	
	/// <summary>
	/// Removes enemies that died or reached the finish, while finished totems and portal totems
	/// stay listed. They are gathered first because RemoveFromShootList changes _enemiesToShoot,
	/// which the loop is walking.
	/// </summary>
	public virtual void CheckDeadTargets()
	{
		if (_enemiesToShoot.Count == 0)
			return;
		
		List<BaseEnemyEntity> deadTargets = new List<BaseEnemyEntity>();
		for (int i = 0; i < _enemiesToShoot.Count; i ++)
		{
			if (!_enemiesToShoot[i].isAlive || (_enemiesToShoot[i].moveComponent.hasReachedFinish && !_enemiesToShoot[i].isTotem && !_enemiesToShoot[i].isPortalTotem))
			{
				deadTargets.Add(_enemiesToShoot[i]);
			}
		}
		
		for (int i = 0; i < deadTargets.Count; i++)
		{
			RemoveFromShootList(deadTargets[i]);
		}
		
		if (deadTargets.Count != 0 && _enemiesToShoot.Count != 0 && IsNeedToSortEnemies)
		{
			_enemiesToShoot.Sort(SortEnemiesByPathAndPriorityAndHealth);
		}
		
		deadTargets.Clear();
		deadTargets.TrimExcess();
	}
	
	/// <summary>
	/// Unapplying all modifiers fires onAllModifiersUnapplied, which resets the modifier to
	/// defaults and resizes the collider. The lists are cleared only when the enemy list has
	/// entries.
	/// </summary>
	public virtual void Reset()
	{
		_modifierComponent.UnapplyAllModifiers();

		if (_enemiesToShoot != null && _enemiesToShoot.Count > 0)
		{
			_enemiesToShoot.Clear();
			_enemiesToShoot.TrimExcess();
			
			_transformsToCheckRaycast.Clear();
			_transformsToCheckRaycast.TrimExcess();
		}
		
		currentEnemyToShoot = null;
	}
	
	/// <summary>
	/// The entered collider may carry no BaseEnemyEntity. AbleAddEnemyType rejects null, so such
	/// colliders are ignored.
	/// </summary>
	public override void OnTriggerEnter(Collider collider)
	{
		BaseEnemyEntity enemy = collider.GetComponent<BaseEnemyEntity>();

		if (!AbleAddEnemyType(enemy))
		{
			return;
		}
		
		// Contains keeps each enemy listed once even when several of its colliders enter. The new
		// entry is left for LateUpdate to sort and offer to GetTarget.
		if (!_enemiesToShoot.Contains(enemy))
		{
			_enemiesToShoot.Add(enemy);
			_transformsToCheckRaycast.Add(enemy.info.transform);
			
			_haveToSortEnemies = true;
			_newcomersCount++;
		}
	}
	
	/// <summary>
	/// With targetToCheck set, only that enemy is considered; otherwise the list is scanned for the
	/// first shootable enemy.
	/// </summary>
	protected void GetTarget(BaseEnemyEntity targetToCheck, BaseEnemyEntity currentToCheck)
	{
		// если последняя добавленная цель может быть под огнем и её приоритет выше текущей - берем её
		if (null != targetToCheck)
		{
			if (AbleShootToEnemyType(targetToCheck))
			{
				// The offered enemy replaces the current one only when its attack priority is
				// strictly higher. With no current target nothing is chosen here, except that a
				// ByAbility shooter clears its target. Switching marks the tower not ready to
				// shoot.
				if (currentEnemyToShoot != null && targetToCheck.attackPriority > currentEnemyToShoot.attackPriority)
				{
					if (currentEnemyToShoot != targetToCheck) {
						parentTower.IsReadyToShoot = false;
					}
					currentEnemyToShoot = targetToCheck;
					return;
				}
				else if (entitySL.shootType == ShootTypes.ByAbility)
				{
					currentEnemyToShoot = null;
				}
			}			
		}
		// иначе берем цель, первую подходящую
		else if (_enemiesToShoot != null && _enemiesToShoot.Count > 0)
		{
			if (IsNeedToSortEnemies)
			{
				_enemiesToShoot.Sort(SortEnemiesByPathAndPriorityAndHealth);
			}
			
			for (int i = 0; i < _enemiesToShoot.Count; i++)
			{			
				if (AbleShootToEnemyType(_enemiesToShoot[i]))
				{
					if (null != currentEnemyToShoot)
					{
						if (currentEnemyToShoot.attackPriority < _enemiesToShoot[i].attackPriority)
						{
							currentEnemyToShoot = _enemiesToShoot[i];
						}
						
					}
					else
					{
						parentTower.IsReadyToShoot = false;
						currentEnemyToShoot = _enemiesToShoot[i];
					}
					
					// A ByAbility shooter skips enemies already carrying an affect of its first
					// ability's type. Example: with the list [E1 affected, E2 not] and no current
					// target, E1 is taken first and then skipped. E2 replaces it when its priority
					// is at least E1's; if E2 ranks lower, E1 stays.
					if (entitySL.shootType == ShootTypes.ByAbility && null != abilityComponent.Abilities 
                        && abilityComponent.Abilities.Count > 0)
					{
						AbilityTypes abilityType = abilityComponent.Abilities[0].AbilityType;
						if (null != _enemiesToShoot[i].GetAffectWithAbilityType(abilityType))
						{
							continue;
						}
						else
						{	    
							if (currentEnemyToShoot.attackPriority <= _enemiesToShoot[i].attackPriority)
							{
								currentEnemyToShoot = _enemiesToShoot[i];
							}
						}
					}
					
					return;
				}
			}
		}
		
	}
	
	/// <summary>
	/// Sorts by Health field value, lowest first, so the weaker enemy comes first. Both enemies
	/// need a Health field.
	/// </summary>
	private int SortEnemiesByHealth(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		ModifierComponent modA = A.modifierComponent;
		ModifierComponent modB = B.modifierComponent;
		
		float healthA = modA.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
		float healthB = modB.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
		
		if (healthA < healthB)
		{
			return -1;
		}
		else if (healthA > healthB)
		{
			return 1;
		}
		
		return 0;
	}
	
	/// <summary>
	/// The enemy with the higher target checkpoint index comes first, so a checkpoint index of 3
	/// ranks before 2. On a tie, the enemy with fewer nodes left to that checkpoint comes first,
	/// then the one with lower health. Both move components must be MoveByPathComponent or the
	/// casts throw.
	/// </summary>
	private int SortEnemiesByPath(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		MoveByPathComponent moveA = (MoveByPathComponent)A.moveComponent;
		MoveByPathComponent moveB = (MoveByPathComponent)B.moveComponent;
		
		// определяем кто ближе к финишу
		if (moveA.TargetCheckpointIndex > moveB.TargetCheckpointIndex)
		{
			return -1;
		}
		else if (moveA.TargetCheckpointIndex < moveB.TargetCheckpointIndex)
		{
			return 1;
		}
		
		int nodesCountA = moveA.NodesCountToCheckpoint();
		int nodesCountB = moveB.NodesCountToCheckpoint();
		
		if (nodesCountA > nodesCountB)
		{
			return 1;
		}
		else if (nodesCountB > nodesCountA)
		{
			return -1;
		}
		
		return SortEnemiesByHealth(A, B);
		
	}
	
	/// <summary>
	/// Orders by squared distance from the shooter, farther enemies first, then by health. Squaring
	/// skips the square root without changing the order.
	/// </summary>
	private int SortEnemiesByDistance(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		float a = (A.info.transform.position - info.transform.position).sqrMagnitude;
		float b = (B.info.transform.position - info.transform.position).sqrMagnitude;
		
		if (b > a)
		{
			return 1;
		}
		else if (b < a)
		{
			return -1;
		}
		
		return SortEnemiesByHealth(A, B);
	}
	
	/// <summary>
	/// Carriers of a prime come first, then higher attack priority. Two totems compare equal, and
	/// other pairs fall through to path order. Convert.ToInt16 maps true to 1 and false to 0.
	/// </summary>
	private int SortEnemiesByPathAndPriority(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		int intA = System.Convert.ToInt16(A.isCarryingPrime);
		int intB = System.Convert.ToInt16(B.isCarryingPrime);
		
		if (intB > intA)
		{
			return 1;
		}
		else if (intB < intA)
		{
			return -1;
		}
		
		if (A.attackPriority < B.attackPriority)
		{
			return 1;
		}
		else if (A.attackPriority > B.attackPriority)
		{
			return -1;
		}
		
		if ((A.isTotem && B.isTotem))
		{
			return 0;
		}
		
		return SortEnemiesByPath(A, B);
	}
	
	/// <summary>
	/// Same ordering as SortEnemiesByPathAndPriority, except that two totems are ordered by
	/// transform name, so their relative order is fixed from sort to sort.
	/// </summary>
	private int SortEnemiesByPathAndPriorityAndHealth(BaseEnemyEntity A, BaseEnemyEntity B)
	{
		int intA = System.Convert.ToInt16(A.isCarryingPrime);
		int intB = System.Convert.ToInt16(B.isCarryingPrime);
		
		if (intB > intA)
		{
			return 1;
		}
		else if (intB < intA)
		{
			return -1;
		}
		
		if (A.attackPriority < B.attackPriority)
		{
			return 1;
		}
		else if (A.attackPriority > B.attackPriority)
		{
			return -1;
		}
		
		if ((A.isTotem && B.isTotem))
		{
			return string.Compare(A.info.transform.name, B.info.transform.name);
		}
		
		return SortEnemiesByPath(A, B);
	}
	
	/// <summary>
	/// Only BoxCollider exits count, so leaving through any other collider type does not remove an
	/// enemy.
	/// </summary>
	public override void OnTriggerExit(Collider collider)
	{
		if (!(collider is BoxCollider))
			return;
		
		BaseEnemyEntity enemyToReject = collider.GetComponent<BaseEnemyEntity>();
		if (enemyToReject != null)
		{
			RemoveFromShootList(enemyToReject);
			_haveToSortEnemies = true;
			
			enemyToReject.OnLoseFocusBy(this);
		}
	}
	
	/// <summary>
	/// Moves the enemy to the tail of the list and drops it as the current target. The transform
	/// list is not reordered, since CheckLOS only tests membership.
	/// </summary>
	protected virtual void PushToEnd(BaseEnemyEntity enemyToPush)
	{
		if (_enemiesToShoot != null && _enemiesToShoot.Contains(enemyToPush))
		{
			if (enemyToPush == currentEnemyToShoot)
			{
				currentEnemyToShoot = null;
				_currentTargetPoint = Vector3.zero;
			}
			
			_enemiesToShoot.Remove(enemyToPush);
			_enemiesToShoot.Add(enemyToPush);
		}
	}
	
	protected void RemoveFromShootList(BaseEnemyEntity enemyToRemove)
	{
		if (_enemiesToShoot != null && _enemiesToShoot.Contains(enemyToRemove))
		{
			if (enemyToRemove == currentEnemyToShoot)
			{
				currentEnemyToShoot = null;
				_currentTargetPoint = Vector3.zero;
			}
			
			// Entries at or past Count minus _newcomersCount are counted as newcomers: with 5
			// enemies and 2 newcomers, removing index 3 or 4 lowers the count to 1.
			if (_enemiesToShoot.IndexOf(enemyToRemove) >= _enemiesToShoot.Count - _newcomersCount)
				_newcomersCount--;
			_enemiesToShoot.Remove(enemyToRemove);
			_transformsToCheckRaycast.Remove(enemyToRemove.info.transform);
		}
	}
	
	/// <summary>
	/// Builds an Affect from the pool with clones of this shooter's modifiers and abilities, and
	/// applies it to the target with this shooter as the source. Nothing happens when the pool has
	/// no free affect or the target is inactive.
	/// </summary>
	public virtual void OnHit(BaseEnemyEntity target)
	{
		// дополнительный хак для совместимости с предыдущей версией
		if (null != target && null != target.modifierComponent && target.isActive && null != _modifierComponent && null != _modifierComponent.currentModifier)
		{
			Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
			if (null != affect)
			{
				affect.InitializeAffect(modifierComponent.Clone(), abilityComponent.Clone(entityType, false), 1);
				affect.Activate();
				
				affect.ApplyToEntityBy(target, this);				
			}
		}
	}
	
	/// <summary>
	/// Both overloads validate the target and notify the tower through OnShoot. They return false
	/// without notifying when the target cannot be shot.
	/// </summary>
	public virtual bool Shoot(BaseEnemyEntity target)
	{
		if(!AbleShootToEnemyType(target))
		{
			return false;
		}
		
		parentTower.OnShoot();
		
		return true;
	}
	
	public virtual bool Shoot(BaseBulletEntity bullet)
	{
		if (null == bullet)
		{
			return false;
		}
		
		// A bullet target that is not a BaseEnemyEntity becomes null through the as cast and is
		// refused.
		if (null == bullet.currentTarget || !AbleShootToEnemyType(bullet.currentTarget as BaseEnemyEntity))
		{
			return false;
		}
		
		parentTower.OnShoot();
		
		return true;
	}
	
	/// <summary>
	/// Needs an interactive tower. With no enchant applied, any type is allowed; otherwise only a
	/// type different from the applied one is.
	/// </summary>
	public bool AbleToApplyEnchantWithType(Cards enchantType)
	{
		if(!_parentTower.Interactive)
		{
			return false;
		}
		
		if (_appliedEnchant == null)
		{
			return true;
		}
		
		return (_appliedEnchant.enchantType == enchantType) == false;
	}
	
	public bool AbleToApplyEnchant(BaseEnchantEntity enchant)
	{
		if(!_parentTower.Interactive)
		{
			return false;
		}
		
		if (_appliedEnchant == null)
		{
			return true;
		}
		
		return (_appliedEnchant.enchantType == enchant.enchantType) == false;
	}
	
	/// <summary>
	/// Unlike AbleAddEnemyType, this also requires the enemy to be active and rejects invisible
	/// enemies without the Antistealth flag. Such enemies can sit in the list yet never be shot.
	/// </summary>
	public virtual bool AbleShootToEnemyType(BaseEnemyEntity checkTarget)
	{
		if (null == checkTarget)
		{
			return false;
		}
		
		if (!checkTarget.isAlive || !checkTarget.isActive)
		{
			return false;
		}
		
		// Если энеми невидимый и невидимого типа, то его нельзя атаковать даж если шутер умеет атаковать невидимок.
		if (checkTarget.enemyBitFlag.IsSet(EnemyBitFlags.Invisible) && !checkTarget.enemyBitFlag.IsSet(EnemyBitFlags.Antistealth))
		{
			return false;
		}
		
		// Tests the shooter's flags against the enemy's flags with IsSet; the shooter's flags are
		// gathered in onModifierApplied.
		return _enemyBitFlags.IsSet(checkTarget.enemyBitFlag);
	}
	
	/// <summary>
	/// Admission test for the target list that keeps out dead enemies, finished non-totems and
	/// portal totems.
	/// </summary>
	public virtual bool AbleAddEnemyType(BaseEnemyEntity checkTarget)
	{
		if (null == checkTarget)
		{
			return false;
		}
		
		if (!checkTarget.isAlive || (checkTarget.moveComponent.hasReachedFinish && !checkTarget.isTotem))
		{
			return false;
		}

		if (checkTarget.isPortalTotem)
		{
			return false;
		}
		
		return _enemyBitFlags.IsSet(checkTarget.enemyBitFlag);
	}
	
	/// <summary>
	/// Casts a ray from the shooter toward the target against the enemies and tiles layers, no
	/// longer than the collider radius. It reports a clear line only when the first hit is a listed
	/// enemy, and a null target counts as visible.
	/// </summary>
	protected virtual bool CheckLOS(BaseEnemyEntity checkTarget)
	{
		if (null != checkTarget)
		{
			Ray ray;
			
			if (null != ((MoveByPathComponent)checkTarget.moveComponent).CurrentNode)
			{
				// The ray aims at the target's x and z, and at a height of node y plus mesh offset
				// plus the bounds height when that is under 100, minus half the bounds height.
				// Bounds height 2 gives node y + offset + 1; bounds height 150 gives node y +
				// offset − 75.
				ray = new Ray(info.transform.position, 
				              (new	Vector3(checkTarget.info.transform.position.x, 
					              ((MoveByPathComponent)checkTarget.moveComponent).CurrentNode.Value.info.transform.position.y 
					              + checkTarget.moveComponent.meshOffsetVector.y 
					              + (checkTarget.info.bounds.size.y < 100f ? checkTarget.info.bounds.size.y : 0)
					              - (checkTarget.info.bounds.size.y) * 0.5f
					              , checkTarget.info.transform.position.z) 
				               		- info.transform.position).normalized);
				
			}
			else
			{
				ray = new Ray(info.transform.position, (checkTarget.info.transform.position + checkTarget.moveComponent.meshOffsetVector - info.transform.position).normalized);
			}
			
			RaycastHit hit;
			LayerMask mask = 0;
			mask |= 1 << LayerMask.NameToLayer(Constants.ENEMIES_LAYER);
			mask |= 1 << LayerMask.NameToLayer(Constants.TILES_LAYER);
			if (Physics.Raycast(ray, out hit, _collider.radius, mask) &&_transformsToCheckRaycast.Contains(hit.transform) )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		return true;
		
	}
	
	/// <summary>
	/// Draws the line to the current target in the editor, yellow while _isOnLOS holds and red
	/// otherwise. The target must be on a path node.
	/// </summary>
	public virtual void OnDrawGizmos()
	{
		if (null != currentEnemyToShoot && drawShootingRay)
		{
			if (_isOnLOS)
			{
				Gizmos.color = Color.yellow;
			}
			else
			{
				Gizmos.color = Color.red;
			}
			
			Gizmos.DrawLine(info.transform.position, 
			                new Vector3(currentEnemyToShoot.info.transform.position.x, 
				             ((MoveByPathComponent)currentEnemyToShoot.moveComponent).CurrentNode.Value.info.transform.position.y 
				            + _currentEnemyToShoot.info.collider.bounds.size.y
				            - _currentEnemyToShoot.info.bounds.extents.y 
						    , _currentEnemyToShoot.info.transform.position.z));
		}
	}
	
	/// <summary>
	/// Every change of target goes through this setter. The old target is told it lost focus, and
	/// LastTargetPoint becomes the new target's position, or zero when the target is cleared.
	/// </summary>
	public virtual BaseEnemyEntity currentEnemyToShoot
	{
		get
		{
			return _currentEnemyToShoot;
		}
		set
		{
			if (value != _currentEnemyToShoot && null != _currentEnemyToShoot)
			{
				_currentEnemyToShoot.OnLoseFocusBy(this);
			}
			
			_currentEnemyToShoot = value;
			
			if (null != _currentEnemyToShoot)
			{
				LastTargetPoint = _currentEnemyToShoot.info.transform.position;
			}
			else
			{
				LastTargetPoint = Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Gates firing in Update and picks the gizmo colour; it starts true.
	/// </summary>
	protected bool _isOnLOS = true;
	public bool isOnLOS
	{
		get
		{
			return _isOnLOS;
		}
	}
	
	public BaseTowerEntity parentTower
	{
		get
		{
			return _parentTower;
		}
		set
		{
			_parentTower = value;
		}
	}
	
	/// <summary>
	/// True when attack priorities in the list differ, or when they are all equal but the first
	/// enemy is not a totem. False only for an empty list, or one of equal priority headed by a
	/// totem.
	/// </summary>
	public virtual bool IsNeedToSortEnemies
	{
		get
		{
			if (_enemiesToShoot != null && _enemiesToShoot.Count > 0)
			{
				int firstPriority = _enemiesToShoot[0].attackPriority;
				
				for (int i = 0; i < _enemiesToShoot.Count; i ++)
				{
					if (firstPriority != _enemiesToShoot[i].attackPriority)
					{
						return true;
					}
				}
				
				if (!_enemiesToShoot[0].isTotem)
				{
					return true;
				}
			}
			
			return false;
		}
	}
	
}
