/*
 * Fires a magic entity's effect at a single target, configured from shooter settings found by the
 * parent's shooterType. The parent must set parentEntity before WarmUp, because WarmUp's setup
 * runs only when both the parent and the modifier component exist. WarmUp applies the settings
 * modifier, the card's modifier plus talent modifiers and the abilities, then fills the FX pools.
 * Modifiers carrying an EnemyType field add to the bit flags that decide which enemies can be
 * shot. While the game state is Play, Update shoots at the current target at the FireRate pace
 * until ShootCount shots have been fired, then deactivates itself and the parent.
 */
using UnityEngine;
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;

public class BaseMagicShooter : GameEntity {
	protected GameEntity _currentTargetToShoot;
	public GameEntity currentTargetToShoot {
		get { return _currentTargetToShoot; }
		set { _currentTargetToShoot = value; }
	}
	
	protected float _shootingDelay;
	/// <summary>
	/// A Time.time value; firing is allowed once Time.time reaches it.
	/// </summary>
	protected float _nextFireTime;
	
	protected BaseMagicEntity _parentEntity;
	public BaseMagicEntity parentEntity {
		get { return _parentEntity; }
		set { _parentEntity = value; }
	}
	
	[NonSerialized]
	protected EnemyBitFlags _enemyBitFlags;
	public EnemyBitFlags EnemyBitFlags {
		get { return _enemyBitFlags; }
	}
	
	public bool drawShootingRay = false;
	
	/// <summary>
	/// Shots fired since the last reset, compared against the ShootCount field.
	/// </summary>
	protected int _shootCount;
	
	public BaseMagicShooter() {
	}
	
	public override void Activate() {
	    base.Activate();
		
		// Resetting sets _nextFireTime to 0, so the first Update after activation can fire at
		// once.
		ResetEntity();
		
		if (null != _currentTargetToShoot) {
			info.transform.LookAt(_currentTargetToShoot.info.transform);
		}
	}
	
	public override void Awake() {
		base.Awake();
		_entityType = GameEntityTypes.Magic_Shooter;
		
		if (null != _modifierComponent) {
			// These handlers are subscribed in Awake, before WarmUp applies any modifier, so every
			// EnemyType field applied later is recorded.
			_modifierComponent.onModifierApplied += new ModifierComponent.OnModifierAppliedDelegate(onModifierApplied);
			_modifierComponent.onModifierUnapplied += new ModifierComponent.OnModifierUnappliedDelegate(onModifierUnapplied);
			_modifierComponent.onAllModifiersUnapplied += new ModifierComponent.OnAllModifiersUnappliedDelegate(onAllModifiersUnapplied);
		}
	}
	
	public override void WarmUp() {
	    base.WarmUp();
	    
		if (null != parentEntity && null != _modifierComponent) {
			GameEntitiesSL entitiesOfType = ResourceManager.Instance.MagicShooters;
			
			if (null == parentEntity) {
				Logger.LogError("ERROR: No parentEntity for shooter " + GetType().ToString());
			}
			
			if (null == parentEntity.shooterType) {
				Logger.LogError("ERROR: No parentEntity.shooterType for magic " + parentEntity.magicType);
			}
			
			_geEntitySL = entitiesOfType.GetEntityWithName(parentEntity.shooterType.ToString());
			
			if (null != _geEntitySL && null != _geEntitySL.setting && null != _geEntitySL.setting.modifier) {
				_modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
			}
			else {
				Logger.LogWarning("WARNING: No settings for shooter " + parentEntity.shooterType.ToString());
			}
			
			if (null != parentEntity && parentEntity.CardItem != null) {
				// The card's parameters build a modifier from the current modifier, and each
				// talent modifier for this shooter type is added to it with +; the total is
				// applied and then stored by SaveToOriginal.
				Modifier modifier = parentEntity.CardItem.Params.GetModifier(modifierComponent.currentModifier);
				
				ModifierSL[] talentModificators = BaseTalent.Instance.GetAllModificationTalentByEntityByName(
														entityType, parentEntity.shooterType);

				if (talentModificators != null) {
					foreach (ModifierSL talentModificator in talentModificators) {
						modifier = modifier + new Modifier(talentModificator.CloneFields());
					}					
				}
				
				modifierComponent.ApplyModifier(modifier, true);
			}
			
			modifierComponent.SaveToOriginal();
			
			if (_geEntitySL != null && _geEntitySL.setting != null && _geEntitySL.setting.abilities != null) {
				_abilityComponent.AddAbilities(_geEntitySL.setting.abilities, true);
			}
			
			if (null != parentEntity && parentEntity.CardItem != null) {
				for (int j = 0; j < _abilityComponent.Abilities.Count; j++) {
					IAbility ab = _abilityComponent.Abilities[j];
					// Each ability is swapped in place for the card's adjusted version of it.
					_abilityComponent.Abilities[j] = parentEntity.CardItem.Params.GetAffectedAbility(ab);
				}
			}
			
			for (int i = 0; i < abilityComponent.Abilities.Count; i++) {
				if (null != _abilityComponent.Abilities[i].settings.fx) {
					if (!string.IsNullOrEmpty(_abilityComponent.Abilities[i].settings.fx.Name)) {
						int poolObjects = Library.Instance.GetPooledSessionFXObjectCount(_abilityComponent.Abilities[i].settings.fx.Name);
						// Tops up each ability's FX pool to 10 objects; for example, with 3
						// already pooled, 7 clones are created, and with 10 or more none are.
						for (int j = poolObjects; j < 10; j++) {
							GameEntity clone = Library.Instance.PoolSessionFXObjectByName(_abilityComponent.Abilities[i].settings.fx.Name);
							if (null != clone) {
								clone.AddAutoDestroyer();
								Library.Instance.SessionFXPool.AddFree(clone);
								clone.Release(true);
							}
						}
					}
				}
			}
		}
	}
	
	public override void ResetEntity() {
		base.ResetEntity();
		
		_nextFireTime = 0;
		
		_shootCount = 0;
	}
	
	protected virtual void onModifierApplied(Modifier modifierToApply) {
		if (modifierToApply.HasModifierField(ModifierFieldTypes.EnemyType)) {
			EnemyBitFlags enemyBitFlag = modifierToApply.GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag;
			// Flags are combined with Set, so each applied EnemyType field widens the set of enemy
			// types this shooter may hit.
			_enemyBitFlags = _enemyBitFlags.Set(enemyBitFlag);
		}
	}
	
	protected virtual void onModifierUnapplied(Modifier modifierToUnapply) {
	}
	
	protected virtual void onAllModifiersUnapplied() {
		modifierComponent.currentModifier.ResetToDefault();
	}
	
	public override void Deactivate() {
		// Only the first sound marked ableToCut is stopped; this needs _geEntitySL, which is set
		// in WarmUp.
		if (_geEntitySL.sfx != null) {
			foreach (GameEntitySFXSL sfx in _geEntitySL.sfx) {
				if (sfx.ableToCut) {
					AudioManager.Instance.StopEvent(sfx);
					break;
				}
			}				
		}
		
		SetActive(false);
		
		_currentTargetToShoot = null;
		// Deactivating the shooter also deactivates the parent magic entity.
		parentEntity.Deactivate();
		
	    base.Deactivate();
	}
	
	public override void Update() {
		if (!isActive) {
			return;
		}
		
		base.Update();
		
		if (GameManager.Instance.currentGameState != GameStates.Play) {
			return;
		}
		
		// Zone shooter subclasses are excluded from this per-target firing.
		if (Time.time >= _nextFireTime && !(this is ZoneMagicShooter) && !(this is ZoneContinuousMagicShooter) && null != _currentTargetToShoot) {
			// The limit is checked before shooting: with ShootCount 3, shots go out while the
			// count is 0, 1 and 2, and the next eligible frame deactivates instead.
			if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.ShootCount) &&
				_shootCount >= modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.ShootCount).modValue) {
				Deactivate();
				return;
			}
			
			if (Shoot(_currentTargetToShoot)) {
				if (_geEntitySL.sfx != null) {
					foreach (GameEntitySFXSL sfx in _geEntitySL.sfx) {
						if (sfx.eventName.Equals("attack")) {
							sfx.relativeVolume = 0.6f;
							AudioManager.Instance.PlayEvent(sfx, _currentTargetToShoot.info.gameObject.transform);
							break;
						}
					}				
				}
				
				if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate)) {
					if (modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue != 0) {
						// For example, a FireRate of 2 sets the next shot 0.5 seconds ahead; with
						// no FireRate field, or a zero one, the time is not moved forward and the
						// shooter may fire again on the next frame.
						_nextFireTime = Time.time + 1f / _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
					}
				}
				_shootCount++;
			}
			else {
				// A refused shot leaves firing due, so the shooter tries again on the next frame.
				_nextFireTime = Time.time;
			}
		}
	}
	
	public virtual void Reset() {
		_modifierComponent.UnapplyAllModifiers();
    }
	
	public virtual void OnHit(GameEntity target) {
		if (null != target) {
			Affect affect = GameManager.Instance.AffectsPool.GetFreeObject() as Affect;
			if (null != affect) {
				// The target gets clones of this shooter's modifier and ability components, with
				// this shooter recorded as the source that the parent's ResetMagic matches on.
				affect.InitializeAffect(modifierComponent.Clone(), abilityComponent.Clone(), 1);
				affect.Activate();
				affect.ApplyToEntityBy(target, this);
			}
		}
	}
	
	public virtual bool Shoot(GameEntity target) {
		if (!AbleShootToEnemyType(target)) {
			return false;
		}		
		
		// The shooter keeps its own height but moves to the target's x and z, and then the parent
		// places its shoot FX.
		info.transform.position = new Vector3(target.info.transform.position.x, info.transform.position.y, target.info.transform.position.z);
		
		parentEntity.OnShoot();

		return true;
	}
	
	public virtual void ShootAlgorithm(IShootable bullet) {
		
	}
	
	/// <summary>
	/// Targets that are not enemies are always accepted; an enemy must be alive and active and have
	/// its flag in _enemyBitFlags.
	/// </summary>
	public virtual bool AbleShootToEnemyType(GameEntity checkTarget) {
		if (checkTarget is BaseEnemyEntity) {
			if (!((BaseEnemyEntity)checkTarget).isAlive || !checkTarget.isActive) {
				return false;
			}
			return _enemyBitFlags.IsSet(((BaseEnemyEntity)checkTarget).enemyBitFlag);
		}
		return true;
	}
	
	public virtual void OnDrawGizmos() {
		// Draws a green editor line to the current target, only when drawShootingRay is on.
		if (null != _currentTargetToShoot && drawShootingRay) {
			Gizmos.color = Color.green;
			Gizmos.DrawLine(info.transform.position, _currentTargetToShoot.info.transform.position);
		}
	}
}
