/*
 * Runs one pooled enemy from setup through death and back to the pool, driven mostly by its
 * modifier component. Awake caches components and subscribes to modifier events. WarmUp loads
 * settings by creepType and must run before Activate, which reads the modifier and settings it
 * fills. Each Activate resets the entity, reapplies type flags, scales health for the wave,
 * restarts animations and rebuilds abilities. Modifier events then drive the health bar, speed and
 * animation state, and call Die once health reaches zero or below. Die reports the kill and pays
 * gold; the Death animation's finish calls Disappear, then Deactivate, which fires
 * onDeathAnimationDone and clears per-life state.
 */
using System;
using UnityEngine;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.utils.render;

public class BaseEnemyEntity : GameEntity, IMediatable, IKillable, IReusable
{
	/// <summary>
	/// WarmUp uses this name to look up settings in ResourceManager.Instance.Creeps, and kill
	/// reports pass it to the session state; AddToKillList turns null into "error".
	/// </summary>
	protected string _creepType;

	/// <summary>
	/// Once this holds Death, the currentState setter ignores new values; Deactivate writes the
	/// field directly to None to lift that lock for the next use.
	/// </summary>
	protected AnimationStates _currentState;

	[NonSerialized]
	protected EnemyBitFlags _enemyBitFlag;

	[NonSerialized]
	protected DamageTypeBitFlags _enemyDamageBitFlag;

	/// <summary>
	/// Set only by Die and cleared by Activate and the Spawn methods; it stops Die from running
	/// twice and lets AddToKillList tell a kill from a creep that got through.
	/// </summary>
	protected bool _isDead;

	/// <summary>
	/// Taken from the AttackPriority modifier field in WarmUp, cast to int, so the fraction is
	/// dropped (4.9 becomes 4).
	/// </summary>
	protected int _attackPriority;

	protected HealthBarComponent _healthBarComponent;

	protected MoveComponent _moveComponent;

	/// <summary>
	/// Local offset set in Awake to half the bounds height, for example extents.y 0.8 gives (0,
	/// 0.8, 0).
	/// </summary>
	protected Vector3 _centerPoint;

	/// <summary>
	/// Stored by SpawnAtPosition and by SpawnAtTile with a wave argument.
	/// </summary>
	protected Wave _spawnerWave;

	private Vector3 _defaultLocalPosition;

	/// <summary>
	/// When null, AddToKillList reports a totem kill instead of a wave kill, and InitWithWave uses
	/// only the global difficulty coefficient.
	/// </summary>
	public WaveState waveState;

	/// <summary>
	/// Added again on every Activate, after all abilities have been removed.
	/// </summary>
	public AbilitySL[] onspawnAbilities;

	protected Transform _fakeShadow;

	private int _capturedPrimeCount;

	private bool _isCarryingPrime;

	[HideInInspector]
	public Transform primeContainer;

	/// <summary>
	/// WarmUp replaces this with the absolute value of the Prime field cast to int, so -3.7 is cut
	/// to -3 and becomes 3.
	/// </summary>
	private int _primeCapacity = 1;

	public HealthBarComponent healthBarComponent
	{
		get
		{
			return _healthBarComponent;
		}
		set
		{
			_healthBarComponent = value;
		}
	}

	public bool isAlive
	{
		get
		{
			return !_isDead;
		}
	}

	public int attackPriority
	{
		get
		{
			return _attackPriority;
		}
	}

	public int CapturedPrimeCount
	{
		get
		{
			return _capturedPrimeCount;
		}
	}

	/// <summary>
	/// The getter reads the counter, not the stored flag. Setting true adds one capture only if
	/// isAbleToCapturePrime; setting false subtracts one with no check. When a capture brings the
	/// count up to capacity, the path is reset toward its last checkpoint.
	/// </summary>
	public bool isCarryingPrime
	{
		get
		{
			return _capturedPrimeCount > 0;
		}
		set
		{
			_isCarryingPrime = value;
			if (_isCarryingPrime)
			{
				if (isAbleToCapturePrime)
				{
					_capturedPrimeCount++;
					if (null != moveComponent && _capturedPrimeCount >= _primeCapacity)
					{
						// The cast needs the move component to be a MoveByPathComponent; any other
						// type throws InvalidCastException.
						MoveByPathComponent moveByPathComponent = (MoveByPathComponent)moveComponent;
						// With 5 checkpoints and target index 2, 2 < 4, so the enemy is sent to
						// index 4 from its current node; if it already targets 4, nothing changes.
						if (moveByPathComponent.TargetCheckpointIndex < moveByPathComponent.CheckpointNodes.Length - 1)
						{
							// The mover's position is synced to the transform first, so the
							// rebuilt path starts where the enemy stands before Reset and resuming
							// movement.
							moveByPathComponent.currentPosition = moveByPathComponent.transform.position;
							moveByPathComponent.InitPath(moveByPathComponent.CheckpointNodes, moveByPathComponent.CheckpointNodes.Length - 1, moveByPathComponent.CurrentNode);
							moveByPathComponent.Reset();
							moveByPathComponent.isAbleToMove = true;
						}
					}
				}
			}
			else
			{
				_capturedPrimeCount--;
			}
		}
	}

	public bool isAbleToCapturePrime
	{
		get
		{
			// Needs a living entity that is below capacity and is neither a totem nor a
			// PortalEnemyEntity.
			return isAlive && CapturedPrimeCount < _primeCapacity && !isTotem && !isPortalTotem;
		}
	}

	public bool isPortalTotem
	{
		get
		{
			return this is PortalEnemyEntity;
		}
	}

	public bool isTotem
	{
		get
		{
			// A path mover whose target checkpoint index is 0 counts as a totem; this cast also
			// needs a MoveByPathComponent.
			return ((MoveByPathComponent)moveComponent).TargetCheckpointIndex == 0;
		}
	}

	public MoveComponent moveComponent
	{
		get
		{
			return _moveComponent;
		}
		set
		{
			_moveComponent = value;
		}
	}

	public Vector3 centerPoint
	{
		get
		{
			return _centerPoint;
		}
	}

	public AnimationStates currentState
	{
		get
		{
			return _currentState;
		}
		set
		{
			// Death is final for the setter. The field still changes while inactive, but
			// animations update only while isActive.
			if (_currentState != AnimationStates.Death)
			{
				_currentState = value;
				if (isActive)
				{
					OnStateChanged();
				}
			}
		}
	}

	public string creepType
	{
		get
		{
			return _creepType;
		}
		set
		{
			_creepType = value;
		}
	}

	public EnemyBitFlags enemyBitFlag
	{
		get
		{
			return _enemyBitFlag;
		}
		set
		{
			_enemyBitFlag = value;
		}
	}

	public DamageTypeBitFlags enemyDamageBitFlag
	{
		get
		{
			return _enemyDamageBitFlag;
		}
		set
		{
			_enemyDamageBitFlag = value;
		}
	}

	/// <summary>
	/// Starting with an empty delegate means raising the event never hits null. Deactivate replaces
	/// onDeathAnimationDone after firing it so listeners from one life do not carry over; onDie is
	/// never reset here.
	/// </summary>
	public event EventHandler onDie = delegate
	{
	};

	public event EventHandler onDeathAnimationDone = delegate
	{
	};

	public override void Activate()
	{
		// ResetEntity runs before the flags and modifier work below, which build on the reset
		// state.
		base.Activate();
		ResetEntity();
		if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
		{
			SetBitType(modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag);
		}
		if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
		{
			ModifierField fieldByType = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType);
			if (fieldByType.damageTypes != null && fieldByType.damageTypes.Length > 0)
			{
				DamageTypeSL[] damageTypes = fieldByType.damageTypes;
				foreach (DamageTypeSL damageTypeSL in damageTypes)
				{
					SetDamageBitType(damageTypeSL.type);
				}
			}
		}
		InitWithWave();
		if (null != _healthBarComponent)
		{
			_healthBarComponent.Activate();
		}
		// The Death finish callback is added only when missing, because Activate runs on each
		// reuse and a second Add with the same key would throw in a dictionary.
		AnimatorComponent animatorComponent = this.LookupComponentByType<AnimatorComponent>();
		if (null != animatorComponent)
		{
			animatorComponent.StopAnimations();
			MeshAnimation animation = animatorComponent.GetAnimation(AnimationNames.Death);
			if (animation != null && animation.onAnimationDidFinish != null && !animation.onAnimationDidFinish.ContainsKey(AnimationNames.Death))
			{
				animation.onAnimationDidFinish.Add(AnimationNames.Death, Disappear);
			}
			if (animatorComponent.HasAnimation(AnimationNames.Spawn))
			{
				animatorComponent.PlayAnimation(AnimationNames.Spawn);
			}
			else
			{
				// With no Spawn animation, the state's loop starts at a random offset in [0, 1),
				// so pooled enemies do not animate in step.
				animatorComponent.PlayAnimationWithOffset(animatorComponent.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
			}
		}
		// Old affects are deactivated before the list is cleared, and all abilities are removed,
		// so a reused entity starts only with its spawn abilities and the settings affect.
		for (int j = 0; j < Affects.Count; j++)
		{
			Affects[j].Deactivate();
		}
		Affects.Clear();
		abilityComponent.RemoveAllAbilities();
		if (onspawnAbilities != null)
		{
			abilityComponent.AddAbilities(onspawnAbilities, true);
		}
		if (_geEntitySL.setting.abilities != null && _geEntitySL.setting.abilities.Length > 0)
		{
			// Settings abilities arrive through a pooled Affect with an empty Modifier, placed at
			// the entity and applied with this entity as both target and source; if the pool has
			// none free, the step is skipped.
			Affect freeObject = GameManager.Instance.AffectsPool.GetFreeObject();
			if (null != freeObject)
			{
				freeObject.InitializeAffect(new Modifier(), _geEntitySL.setting.GetCloneAbilities());
				freeObject.info.transform.position = info.transform.position;
				freeObject.Activate();
				freeObject.ApplyToEntityBy(this, this);
			}
		}
		// Prime and death state are reset here, after InitWithWave and the abilities have run.
		_isCarryingPrime = false;
		_capturedPrimeCount = 0;
		_isDead = false;
		// Colors are reset only when a skinned renderer exists: the plain renderer's colors become
		// white, and the skinned materials keep their RGB with alpha set back to 1.
		if ((bool)info.skinnedRenderer)
		{
			for (int k = 0; k < info.renderer.materials.Length; k++)
			{
				if (info.renderer.materials[k].HasProperty("_Color"))
				{
					info.renderer.materials[k].SetColor("_Color", Color.white);
				}
			}
			Material[] materials = info.skinnedRenderer.materials;
			foreach (Material material in materials)
			{
				if (material.HasProperty("_Color"))
				{
					Color color = material.GetColor("_Color");
					color.a = 1f;
					material.SetColor("_Color", color);
				}
			}
		}
		// Editor only: logs each spawned creep's health and coefficients into WaveHpSet.
		if (Application.isEditor && waveState != null)
		{
			WavesManager.Instance.WaveHpSet.Add(string.Format("{0} hp: {1}, hpCoef {2}, difficultyCoef {3}\n", waveState.Wave.enemyType, _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue, waveState.Wave.hpCoef, WavesManager.Instance.DifficultyCoef));
		}
	}

	/// <summary>
	/// Fires onDeathAnimationDone before the handlers are replaced, and sets _currentState to None
	/// directly so the Death lock in the setter is lifted before base.Deactivate.
	/// </summary>
	public override void Deactivate()
	{
		if (null != animatorComponent)
		{
			animatorComponent.StopAnimations();
		}
		if (this.onDeathAnimationDone != null)
		{
			this.onDeathAnimationDone(this, EventArgs.Empty);
		}
		this.onDeathAnimationDone = delegate
		{
		};
		if (null != info.model)
		{
			info.model.localPosition = _defaultLocalPosition;
		}
		DeactivateAllAffects();
		SetActive(false);
		_currentState = AnimationStates.None;
		base.Deactivate();
	}

	/// <summary>
	/// Registered in Activate as the Death animation's finish callback, so the entity leaves only
	/// after that animation ends.
	/// </summary>
	private void Disappear()
	{
		if (null != animatorComponent)
		{
			animatorComponent.StopAnimations();
		}
		Deactivate();
	}

	/// <summary>
	/// With a wave, a Transporter ability adds its spawnEnemyCount to the wave total. For example,
	/// a total of 10 with 3 spawns becomes 13. A living creep counts as reaching the finish; a dead
	/// one counts as a kill and is reported to the session. With no wave, TotemKilled is reported
	/// either way.
	/// </summary>
	public void AddToKillList()
	{
		if (_creepType == null)
		{
			_creepType = "error";
		}
		if (waveState != null)
		{
			if (abilityComponent.HasAbilityWithType(AbilityTypes.Transporter))
			{
				int spawnEnemyCount = abilityComponent.GetAbilityWithType(AbilityTypes.Transporter).settings.spawnEnemyCount;
				waveState.totalCreepsCount += spawnEnemyCount;
			}
			if (!_isDead)
			{
				WavesManager.Instance.AddCreepReachedFinish(waveState, this);
			}
			else
			{
				WavesManager.Instance.AddCreepKillList(waveState, this);
			}
			if (_isDead && GameManager.Instance.SessionState != null)
			{
				GameManager.Instance.SessionState.CreepKilled(_creepType);
			}
		}
		else if (GameManager.Instance.SessionState != null)
		{
			GameManager.Instance.SessionState.TotemKilled(_creepType);
		}
	}

	/// <summary>
	/// Runs once per object, so the modifier subscriptions and the Spawn finish callback below are
	/// added only once, unlike the Death callback added in Activate.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		_entityType = GameEntityTypes.Creep;
		// Only the y extent is used, so the point sits straight above the pivot.
		_centerPoint = new Vector3(0f, info.bounds.extents.y, 0f);
		if (null == _healthBarComponent)
		{
			_healthBarComponent = this.LookupComponentByType<HealthBarComponent>();
		}
		if (null != _modifierComponent)
		{
			_modifierComponent.onModifierApplied += onModifierApplied;
			_modifierComponent.onModifierUnapplied += onModifierUnapplied;
		}
		if (null == _moveComponent)
		{
			_moveComponent = this.LookupComponentByType<MoveByPathComponent>();
		}
		if (null != info.model)
		{
			// This stores the local position, which Deactivate restores as localPosition.
			_defaultLocalPosition = info.model.localPosition;
		}
		primeContainer = SearchForGameObject(info.transform, "PrimePoint");
		if (null != _animatorComponent && _animatorComponent.HasAnimation(AnimationNames.Spawn))
		{
			MeshAnimation animation = _animatorComponent.GetAnimation(AnimationNames.Spawn);
			if (animation != null)
			{
				animation.onAnimationDidFinish.Add(AnimationNames.Spawn, SpawnAnimAnimationEnded);
			}
		}
		_fakeShadow = SearchForGameObject(info.transform, "FX_creep_shadow");
		// The shadow object is destroyed in the editor, on Platforms.NewGen, or when the console
		// manager's shadow setting is on; otherwise it is kept.
		if (null != _fakeShadow && (Application.isEditor || Platforms.NewGen || (ConsoleManager.Instance != null && ConsoleManager.Instance.shadow)))
		{
			UnityEngine.Object.Destroy(_fakeShadow.gameObject);
			_fakeShadow = null;
		}
	}

	public override void LateUpdate()
	{
		// Relies on enum order: Attack and every later state stop movement each frame before the
		// base update.
		if (currentState >= AnimationStates.Attack)
		{
			_moveComponent.isAbleToMove = false;
		}
		base.LateUpdate();
	}

	/// <summary>
	/// If creepType has no settings entry, only the culling mode is set. Otherwise it applies a
	/// cloned base modifier, type and damage flags, abilities, attack priority, death FX settings
	/// and prime capacity, and preloads each ability FX into the session pool.
	/// </summary>
	public override void WarmUp()
	{
		base.WarmUp();
		GameEntitiesSL creeps = ResourceManager.Instance.Creeps;
		_geEntitySL = creeps.GetEntityWithName(creepType);
		if (_geEntitySL != null)
		{
			if (null != _modifierComponent && _geEntitySL != null && _geEntitySL.setting != null)
			{
				modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
				modifierComponent.currentModifier.parentComponent = modifierComponent;
			}
			if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
			{
				SetBitType(modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag);
			}
			if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
			{
				ModifierField fieldByType = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType);
				if (fieldByType.damageTypes != null && fieldByType.damageTypes.Length > 0)
				{
					DamageTypeSL[] damageTypes = fieldByType.damageTypes;
					foreach (DamageTypeSL damageTypeSL in damageTypes)
					{
						SetDamageBitType(damageTypeSL.type);
					}
				}
			}
			if (_geEntitySL != null && _geEntitySL.setting != null && _geEntitySL.setting.abilities != null)
			{
				abilityComponent.AddAbilities(_geEntitySL.setting.abilities, true);
			}
			modifierComponent.currentModifier.parentComponent = modifierComponent;
			if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.AttackPriority))
			{
				_attackPriority = (int)modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.AttackPriority).modValue;
			}
			if (_geEntitySL != null && _geEntitySL.fx != null)
			{
				_entityFXSL = _geEntitySL.fx;
			}
			for (int j = 0; j < abilityComponent.Abilities.Count; j++)
			{
				if (abilityComponent.Abilities[j].settings.fx != null && !string.IsNullOrEmpty(abilityComponent.Abilities[j].settings.fx.Name))
				{
					// Each FX object is created, given an auto destroyer, added to the free pool
					// and released, so later lookups by name can reuse it.
					GameEntity gameEntity = Library.Instance.PoolSessionFXObjectByName(abilityComponent.Abilities[j].settings.fx.Name);
					if (null != gameEntity)
					{
						gameEntity.AddAutoDestroyer();
						Library.Instance.SessionFXPool.AddFree(gameEntity);
						gameEntity.Release(true);
					}
				}
			}
			ModifierField primeField = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime);
			if (null != primeField)
			{
				_primeCapacity = Mathf.Abs((int)primeField.modValue);
			}
		}
		// AlwaysAnimate keeps the animator running even when the renderer is off screen.
		_animatorComponent.SetCullType(AnimationCullingType.AlwaysAnimate);
	}

	/// <summary>
	/// Called only from InitWithWave when the wave has a settings modifier. It reapplies the base
	/// settings modifier and the talent modifiers for this entity, then SaveToDefault makes the
	/// result the default values that health percentages are measured against.
	/// </summary>
	private void InitFromSettings()
	{
		if (_geEntitySL != null)
		{
			if (null != _modifierComponent && _geEntitySL != null && _geEntitySL.setting != null)
			{
				modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
				modifierComponent.currentModifier.parentComponent = modifierComponent;
			}
			if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.EnemyType))
			{
				SetBitType(modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag);
			}
			ModifierSL[] allModificationTalentByEntity = BaseTalent.Instance.getAllModificationTalentByEntity(this);
			if (allModificationTalentByEntity != null)
			{
				for (int i = 0; i < allModificationTalentByEntity.Length; i++)
				{
					modifierComponent.ApplyModifier(new Modifier(allModificationTalentByEntity[i].CloneFields()), false);
				}
			}
			modifierComponent.currentModifier.SaveToDefault();
		}
	}

	/// <summary>
	/// The order matters: _isDead is set before AddToKillList so the creep counts as a kill, and
	/// currentState becomes Death only after reporting, starting the Death animation whose end
	/// calls Disappear.
	/// </summary>
	public void Die()
	{
		if (_isDead)
		{
			return;
		}
		_isDead = true;
		if (isTotem)
		{
			ClearUpAffects();
		}
		if (this.onDie != null)
		{
			this.onDie(this, EventArgs.Empty);
		}
		AddToKillList();
		if (entitySL != null && entitySL.entityEvents != null && entitySL.entityEvents.GetCount() > 0)
		{
			GameEntityEventSL eventByName = entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnDie);
			if (eventByName != null)
			{
				GlobalEventManager.Instance.InvokeEventHandlers(eventByName.text, this, new GlobalEventsArgs(eventByName.value));
			}
		}
		if (null != abilityComponent && abilityComponent.HasAbilityWithType(AbilityTypes.Transporter) && null != WavesManager.Instance)
		{
			WavesManager.Instance.spawningEnemies = true;
		}
		currentState = AnimationStates.Death;
		if (_geEntitySL != null && _geEntitySL.sfx != null && null != AudioManager.Instance)
		{
			for (int i = 0; i < _geEntitySL.sfx.Length; i++)
			{
				// Only the first "dying" sound plays; its relativeVolume is written on the shared
				// settings entry.
				if (_geEntitySL.sfx[i].eventName.Equals("dying"))
				{
					_geEntitySL.sfx[i].relativeVolume = 0.4f;
					AudioManager.Instance.PlayEvent(_geEntitySL.sfx[i], null);
					break;
				}
			}
		}
		// Applies only to movable path enemies with at most one checkpoint node. Their current
		// waypoint is reset, and paths are recalculated when that tile is a buildable pathable
		// type.
		if (null != moveComponent && !moveComponent.Immovable && ((MoveByPathComponent)moveComponent).CheckpointNodes.Length <= 1)
		{
			Node<MapWaypointEntity> currentNode = ((MoveByPathComponent)moveComponent).CurrentNode;
			if (currentNode != null)
			{
				currentNode.Value.ResetEntity();
				if (currentNode.Value.tileType == TileTypes.Build_Pathable || currentNode.Value.tileType == TileTypes.Build_Pathable_Static)
				{
					WavesManager.Instance.UpdatePaths(true);
				}
			}
		}
		if (shadowCaster != null && shadowCaster.activeSelf)
		{
			shadowCaster.SetActive(false);
		}
		if (null != _healthBarComponent)
		{
			_healthBarComponent.Deactivate();
		}
		// Editor only: the Prime value is logged to the profiler as income, rounded from its
		// absolute value, for example -4.6 becomes 5.
		if (null != _modifierComponent && null != GameManager.Instance.modifierComponent)
		{
			if (Application.isEditor)
			{
				ModifierField fieldByType = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime);
				if (fieldByType != null && ProfilerInstance.Exists)
				{
					ProfilerInstance.Instance.OnMoneyIncome((int)Math.Round(Math.Abs(fieldByType.modValue)), waveState);
					ProfilerInstance.Instance.AddMoneyLogRecord((int)Math.Round(Math.Abs(fieldByType.modValue)), base.name);
				}
			}
			if (WavesManager.Instance != null && WavesManager.Instance.PrimeForKillsEnabled)
			{
				// A copy without the Lives field is applied to the game manager. For example, gold
				// 10 with a kill bonus of 3 gives 13, uses "bonusNotification", and shows the text
				// "3".
				Modifier modifier = _modifierComponent.currentModifier.DeepCopyExcludeType(ModifierFieldTypes.Lives);
				if (modifier.HasModifierField(ModifierFieldTypes.Gold))
				{
					int primeBonus = GameManager.Instance.CountKillPrimeBonus(modifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
					if (modifier.GetFieldByType(ModifierFieldTypes.Gold).notification != null)
					{
						if (primeBonus > 0)
						{
							modifier.GetFieldByType(ModifierFieldTypes.Gold).notification.prefab = "bonusNotification";
							modifier.GetFieldByType(ModifierFieldTypes.Gold).modValue += primeBonus;
							modifier.GetFieldByType(ModifierFieldTypes.Gold).notification.optionalText = primeBonus.ToString();
						}
						else
						{
							modifier.GetFieldByType(ModifierFieldTypes.Gold).notification.prefab = "standardNotification";
						}
					}
					GameManager.Instance.modifierComponent.ApplyModifier(modifier, false);
				}
			}
		}
		// The death FX name is lower-cased for lookup, attached at the entity's origin, and
		// auto-destroyed after its duration only when the duration is positive.
		if (_entityFXSL != null && !string.IsNullOrEmpty(_entityFXSL.deathFX.Name))
		{
			deathFX = Library.Instance.GetSessionFXObjectByName(_entityFXSL.deathFX.Name.ToLower());
			if (null != deathFX)
			{
				deathFX.info.transform.parent = info.transform;
				deathFX.info.transform.localPosition = Vector3.zero;
				if (_entityFXSL.deathFX.duration > 0f)
				{
					AutoDestroyer autoDestroyer = deathFX.AddAutoDestroyer();
					autoDestroyer.InitWithGameManager();
					autoDestroyer.SetDelay = _entityFXSL.deathFX.duration;
					autoDestroyer.Run();
				}
			}
		}
	}

	/// <summary>
	/// Health is read from the current modifier, not from the applied change. For example, 30 of a
	/// default 120 shows 25 percent. At zero or below, Die runs and the speed handling is skipped.
	/// </summary>
	protected virtual void onModifierApplied(Modifier modifierToApply)
	{
		if (modifierToApply.HasModifierField(ModifierFieldTypes.Health))
		{
			ModifierField fieldByType = _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health);
			float modValue = fieldByType.modValue;
			if (isAlive)
			{
				if (modValue > 0f)
				{
					if (null != _healthBarComponent)
					{
						_healthBarComponent.UpdateHealthWithPercent(modValue * 100f / fieldByType.defaultValue);
					}
				}
				else
				{
					Die();
					return;
				}
			}
		}
		if (!modifierToApply.HasModifierField(ModifierFieldTypes.Speed))
		{
			return;
		}
		// Speed sets the mover's speed and picks the animation state from it; the Death lock in
		// the setter still holds.
		float speed = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
		if (null != _moveComponent)
		{
			_moveComponent.moveSpeed = speed;
		}
		AnimatorComponent animatorComponent = this.LookupComponentByType<AnimatorComponent>();
		if (null != animatorComponent)
		{
			currentState = animatorComponent.GetStateFromSpeed(speed);
		}
	}

	/// <summary>
	/// Unlike onModifierApplied, this also turns movement back on once a speed change is removed.
	/// </summary>
	protected virtual void onModifierUnapplied(Modifier modifierToApply)
	{
		if (!modifierToApply.HasModifierField(ModifierFieldTypes.Speed))
		{
			return;
		}
		float modValue = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
		if (null != _moveComponent)
		{
			_moveComponent.moveSpeed = modValue;
			_moveComponent.isAbleToMove = true;
		}
		AnimatorComponent animatorComponent = this.LookupComponentByType<AnimatorComponent>();
		if (null != animatorComponent)
		{
			currentState = animatorComponent.GetStateFromSpeed(modValue);
		}
	}

	/// <summary>
	/// Relies on enum order. For states up to Fall: if the animator is idle and the entity active,
	/// it starts the animation, or stores it as PausedAnimation while the game is paused. Run and
	/// Walk restart at a random offset, and other states cross-fade. For later states, an idle
	/// animator plays at once.
	/// </summary>
	protected void OnStateChanged()
	{
		AnimatorComponent animatorComponent = this.LookupComponentByType<AnimatorComponent>();
		if (animatorComponent == null)
		{
			return;
		}
		string animationFromState = animatorComponent.GetAnimationFromState(currentState);
		if (animationFromState == AnimationNames.None)
		{
			animatorComponent.StopAnimations();
		}
		else if (currentState <= AnimationStates.Fall)
		{
			if (!animatorComponent.isPlaying && isActive)
			{
				if (GameManager.Instance.currentGameState != GameStates.Pause)
				{
					animatorComponent.PlayAnimationWithOffset(animatorComponent.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
				}
				else
				{
					animatorComponent.PausedAnimation = animatorComponent.GetAnimationFromState(currentState);
				}
			}
			else if (currentState == AnimationStates.Run || currentState == AnimationStates.Walk)
			{
				animatorComponent.PlayAnimationWithOffset(animatorComponent.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
			}
			else
			{
				animatorComponent.CrossFadeAnimation(animationFromState);
			}
		}
		else if (!animatorComponent.isPlaying)
		{
			if (currentState == AnimationStates.Run || currentState == AnimationStates.Walk)
			{
				animatorComponent.PlayAnimationWithOffset(animatorComponent.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
			}
			else
			{
				animatorComponent.PlayAnimationWithDelay(animationFromState, 0f);
			}
		}
		else if (currentState == AnimationStates.Run || currentState == AnimationStates.Walk)
		{
			animatorComponent.PlayAnimationWithOffset(animatorComponent.GetAnimationFromState(currentState), (float)new System.Random().NextDouble());
		}
		else
		{
			animatorComponent.CrossFadeAnimation(animationFromState);
		}
	}

	/// <summary>
	/// Health coefficient is DifficultyCoef times the wave's hpCoef, using 1 when hpCoef is 0 or
	/// less. For example, 1.5 × 2 = 3 triples health. When the wave has a settings modifier,
	/// settings and talents are rebuilt and the wave modifier is applied before scaling.
	/// </summary>
	protected void InitWithWave()
	{
		float difficultyCoef = WavesManager.Instance.DifficultyCoef;
		if (waveState != null && waveState.Wave != null)
		{
			difficultyCoef *= ((waveState.Wave.hpCoef > 0f) ? waveState.Wave.hpCoef : 1f);
			if (waveState.Wave.setting != null && waveState.Wave.setting.modifier != null)
			{
				InitFromSettings();
				Modifier modifier = waveState.Wave.setting.modifier.GetModifier().DeepCopy();
				modifierComponent.EnlargeModifier(modifier);
				modifierComponent.ApplyModifier(modifier, false);
				modifierComponent.currentModifier.SaveToDefault();
			}
		}
		// Each SaveToDefault makes the current values the new defaults, so later health
		// percentages use the scaled maximum.
		if (difficultyCoef != 1f)
		{
			modifierComponent.currentModifier.EnlargeByCoef(ModifierFieldTypes.Health, difficultyCoef);
			modifierComponent.currentModifier.SaveToDefault();
		}
		// An Additive Health field carrying healthIncPercent, with the same default and
		// isApplyToDefault off, is enlarged, applied and saved.
		if (waveState != null && waveState.healthIncPercent != 0f)
		{
			Modifier healthIncrease = new Modifier();
			ModifierField modifierField = new ModifierField();
			modifierField.isApplyToDefault = false;
			modifierField.modType = ModifierFieldTypes.Health;
			modifierField.modValue = waveState.healthIncPercent;
			modifierField.defaultValue = modifierField.modValue;
			modifierField.applyType = ModifierApplyTypes.Additive;
			healthIncrease.AddField(modifierField);
			modifierComponent.EnlargeModifier(healthIncrease);
			modifierComponent.ApplyModifier(healthIncrease, false);
			modifierComponent.currentModifier.SaveToDefault();
		}
	}

	/// <summary>
	/// Unlike Awake, this falls back to any MoveComponent, not only a path mover, and places it at
	/// the spawn position.
	/// </summary>
	public virtual void SpawnAtPosition(Vector3 spawnPosition, Wave wave)
	{
		_isDead = false;
		if (null == _moveComponent)
		{
			_moveComponent = this.LookupComponentByType<MoveComponent>();
		}
		if (null != _moveComponent)
		{
			_moveComponent.currentPosition = spawnPosition;
		}
		_spawnerWave = wave;
	}

	/// <summary>
	/// Clears the dead flag and makes sure a path mover is cached.
	/// </summary>
	public virtual void SpawnAtTile(int tileIndex)
	{
		_isDead = false;
		if (null == _moveComponent)
		{
			_moveComponent = this.LookupComponentByType<MoveByPathComponent>();
		}
	}

	public virtual void SpawnAtTile(int tileIndex, Wave wave)
	{
		SpawnAtTile(tileIndex);
		_spawnerWave = wave;
	}

	public void SetBitType(EnemyBitFlags newType)
	{
		// Sets the given bits and keeps the others, so calling it several times adds up the flags.
		_enemyBitFlag = FlagsHelper.Set(_enemyBitFlag, newType);
	}

	public void UnsetBitType(EnemyBitFlags newType)
	{
		_enemyBitFlag = FlagsHelper.Unset(_enemyBitFlag, newType);
	}

	public void SetDamageBitType(DamageTypeBitFlags newType)
	{
		_enemyDamageBitFlag = FlagsHelper.Set(_enemyDamageBitFlag, newType);
	}

	public void UnsetDamageBitType(DamageTypeBitFlags newType)
	{
		_enemyDamageBitFlag = FlagsHelper.Unset(_enemyDamageBitFlag, newType);
	}

	/// <summary>
	/// After the Spawn animation, an enemy with zero speed on a path mover with no current vector
	/// node switches to Idle; otherwise its state is left unchanged.
	/// </summary>
	protected virtual void SpawnAnimAnimationEnded()
	{
		float modValue = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
		if (modValue == 0f && _moveComponent is MoveByPathComponent && ((MoveByPathComponent)_moveComponent).CurrentVectorNode == null)
		{
			currentState = AnimationStates.Idle;
		}
	}

	private delegate void AnimationCompleted();
}
