/*
 * Base projectile that a shooter draws from a pool, fills with targets, a modifier and abilities,
 * then activates. Subclasses run shootAlgorithmDelegate each frame to move it until OnHitted marks
 * a hit. Update then waits hitDelay seconds and calls ApplyHit, which reaches OnHit. OnHit applies
 * pooled Affect objects, carrying clones of the bullet's modifiers and abilities, to the current
 * target and any related targets. The ShowBulletHit methods can keep a hit bullet alive until its
 * hit effect ends. Deactivate clears targets, delegates, components and timers so the same object
 * can be reused.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using System.Collections.Generic;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using Color = UnityEngine.Color;
using Logger = com.fenbenix.td.utils.Logger;

public abstract class BaseBulletEntity : GameEntity, IShootable
{
	#region fields

	/// <summary>
	/// Incremented by every constructor call and never decremented here, so it counts bullets
	/// created rather than bullets in flight.
	/// </summary>
	public static int TotalBulletsCount = 0;

	public string bulletType;
	
	/// <summary>
	/// Copied into bulletSpeed and distanceToHit on Awake; the properties hold the per-shot values.
	/// </summary>
	public float defaultBulletSpeed;
	public float defaultDistanceToHit;
	/// <summary>
	/// Seconds between OnHitted and ApplyHit; zero applies the hit on the first Update after
	/// OnHitted.
	/// </summary>
	public float hitDelay;

	public Color affectColor = Color.white;
	public float affectColorSpeed = 3;

	/// <summary>
	/// Squared distance to the target from the previous frame, compared by the magic shooter's
	/// TranslateBullet to spot a bullet moving away; subclasses set it to int.MaxValue on OnShooted
	/// so the first frame never counts as moving away.
	/// </summary>
	[HideInInspector]
	public float lastMagnitudeToTarget = 0;

	protected OnHitDelegate onHitDelegate;
	protected OnMissDelegate onMissDelegate;

	protected GameEntity _currentTarget;
	protected List<GameEntity> _relatedTargets;
	protected Vector3 _targetPoint;
	
	private Vector3 _spawnPosition;
	private float _bulletSpeed;
	private float _distanceToHit;
	private float _aliveTime;
	private float _bulletHitTimer;

	/// <summary>
	/// Temporary talent bonuses added to the parent shooter while targets are air or invisible
	/// enemies; OnHit removes them from the shooter and resets them.
	/// </summary>
	private Modifier invisibleHpModifier;
	private Modifier flyingHpModifier;

	protected bool _isHitted;
	protected bool _hitApplied;
	/// <summary>
	/// True while a hit effect is still playing; Update returns early instead of running the rest
	/// of the frame.
	/// </summary>
	protected bool _waitBulletHitAnimation;
	protected ParticleEmitter _waitBulletHitEmitter;
	protected ParticleSystem _waitBulletHitParticleSystem;
	protected float _waitBulletHitTime;
	protected float _waitBulletHitTimer;

	#endregion

	#region C-tors

	public BaseBulletEntity() : base()
	{
		TotalBulletsCount++;
	}

	#endregion
	
	#region properties


	public ShootAlgorithmDelegate shootAlgorithmDelegate;

	#endregion

	#region Properties

	[HideInInspector]
	public float bulletSpeed
	{
		get { return _bulletSpeed; }
		set { _bulletSpeed = value; }
	}
	
	[HideInInspector]
	public float distanceToHit
	{
		get { return _distanceToHit; }
		set { _distanceToHit = value; }
	}

	public Vector3 spawnPosition
	{
		get { return _spawnPosition; }
		set { _spawnPosition = value; }
	}

	[HideInInspector]
	public GameEntity parentShooter { get; set; }

	public GameEntity currentTarget
	{
		get { return _currentTarget; }
		set { _currentTarget = value; }
	}

	public Vector3 targetPoint
	{
		get { return _targetPoint; }
	}

	public float aliveTime
	{
		get { return _aliveTime; }
		set { _aliveTime = value; }
	}

	
	#endregion
	
	#region Methods

	public override void Awake()
	{
		base.Awake();
		
		_entityType = GameEntityTypes.Bullet;
		bulletSpeed = defaultBulletSpeed;
		distanceToHit = defaultDistanceToHit;

		if (null!=_particleSystemComponent)
			_particleSystemComponent.EmitAndStopOthers("Bullet_hit");
		
		flyingHpModifier = new Modifier();
		invisibleHpModifier = new Modifier();

	}

	public override void Activate()
	{
		// Position is set before base.Activate, so the bullet appears at the shooter's recorded
		// spawn point rather than where it was deactivated.
		transform.position = spawnPosition;
		
		base.Activate();
		
		if (null != info.meshRenderer)
			info.meshRenderer.enabled = true;

		if (particlesController != null)
		{
   			// Bullets from a Magic_Shooter keep their live particles on activation; others kill
   			// theirs first. All emitters then restart with only "Bullet_hit" stopped.
   			if(parentShooter.entityType != GameEntityTypes.Magic_Shooter)
				particlesController.KillAll();
		}
		
		if (particlesController != null)
		{
			particlesController.EmitAll();
			particlesController.Stop("Bullet_hit");
		}

		if (null!=_particleSystemComponent)
			_particleSystemComponent.Stop("Bullet_hit");
	}

	public override void Update()
	{
		base.Update();
		
		if (!isActive)
			return;
		
		if(GameManager.Instance.currentGameState != GameStates.Play)
			return;
		
		// After a hit, the bullet stays active while the legacy emitter still has particles, or
		// while the particle system plays and its duration has not elapsed. It then kills the
		// effect and deactivates. When no hit effect is waiting, the frame falls through to the
		// normal path.
		if (_isHitted)
		{
			if (_waitBulletHitAnimation && null!=_waitBulletHitEmitter)
			{
				if (_waitBulletHitEmitter.particleCount>0)				
					return;
				else
				{
					_waitBulletHitAnimation = false;
					if (particlesController!=null)
						particlesController.KillAll();
					Deactivate();
					return;
				}
			}
			if (_waitBulletHitAnimation && null!=_waitBulletHitParticleSystem)
			{
				if (_waitBulletHitParticleSystem.isPlaying && _waitBulletHitTimer<_waitBulletHitTime)
				{
					_waitBulletHitTimer+=Time.deltaTime;
					return;
				}
				else
				{
					_waitBulletHitAnimation = false;
					_particleSystemComponent.KillAll();
					Deactivate();
					return;
				}
			}
		}
		
		// When the target is deactivated, its last position is kept in _targetPoint and the
		// reference is dropped.
		if (null != _currentTarget && !_currentTarget.isActive)
		{
			_targetPoint = _currentTarget.info.transform.position;
			currentTarget = null;
		}

		aliveTime += Time.deltaTime;

		// OnHitted resets _bulletHitTimer, so the delay counts from the hit. Example: hitDelay 0.5
		// at 30 frames per second gives about 15 frames before ApplyHit. _hitApplied stops the hit
		// from being applied twice.
		if (hitDelay!=0 && _bulletHitTimer < hitDelay)
		{
			_bulletHitTimer += Time.deltaTime;
		}
		else if (_isHitted && !_hitApplied)
		{
			Logger.LogInfo("Hitted " + this);
			ApplyHit();
		}
	}

	public override void Deactivate()
	{
		if (particlesController != null)
		{
			particlesController.StopAll();
		}

		if (null != particleSystemComponent)
		{
			particleSystemComponent.KillAll();
		}
  
		// Delegates and shooter references are cleared so a pooled bullet holds nothing from its
		// previous shot.
		parentShooter = null;
		onHitDelegate = null;
		onMissDelegate = null;
		shootAlgorithmDelegate = null;

		if (null != _relatedTargets)
		{
			_relatedTargets.Clear();
			_relatedTargets.TrimExcess();
		}

		_aliveTime = 0f;
		_waitBulletHitTimer = 0;
		_waitBulletHitTime = 0;

		_currentTarget = null;
		_isHitted = _waitBulletHitAnimation = _hitApplied = false;

		modifierComponent.Clear();
		abilityComponent.Clear();
		
		SetActive(false);
		Logger.LogInfo("RELEASE " + this);
		base.Deactivate();
	}

	#region IShootable Members

	public virtual void OnShooted()
	{
		_hitApplied = false;
	}
	
	public virtual void OnHitted()
	{
		_isHitted = true;
		_bulletHitTimer = 0;
	}

	/// <summary>
	/// A pTargetPoint of Vector3.zero means "use the target's current position", so the world
	/// origin cannot be passed as an explicit aim point.
	/// </summary>
	public virtual void InitializeWithTargetAndModifier(GameEntity target, Modifier modifier, List<IAbility> abilities, ShootAlgorithmDelegate shootAlgorithm, Vector3 pTargetPoint)
	{
		if (null == _relatedTargets)
		{
			_relatedTargets = new List<GameEntity>();
		}
		else
		{
			_relatedTargets.Clear();
			_relatedTargets.TrimExcess();
		}

		if (null != _modifierComponent && null != modifier)
			_modifierComponent.ApplyModifier(modifier, true);

		if (null != _abilityComponent && abilities.Count>0)
		{
			_abilityComponent.AddAbilities(abilities, true);
		}

		_targetPoint = pTargetPoint != Vector3.zero ? pTargetPoint : target.info.transform.position;
		currentTarget = target;
		shootAlgorithmDelegate = shootAlgorithm;
	}
	
	/// <summary>
	/// With an empty list nothing but the related-target reset happens. The caller's list is
	/// changed: for [A, B, C], A becomes currentTarget, A is removed from the list, and B and C are
	/// copied into _relatedTargets.
	/// </summary>
	public virtual void InitializeWithTargetAndModifier(List<GameEntity> targets, Modifier modifier, List<IAbility> abilities, ShootAlgorithmDelegate shootAlgorithm, Vector3 pTargetPoint)
	{
		if (null == _relatedTargets)
		{
			_relatedTargets = new List<GameEntity>();
		}
		else
		{
			_relatedTargets.Clear();
			_relatedTargets.TrimExcess();
		}

		if(targets.Count > 0)
		{
			foreach(GameEntity g in targets)
			{

				// For an air enemy, talent fields are added to flyingHpModifier and applied to the
				// shooter. The shooter's flyingHpFlag stops later targets in the same list from
				// applying the bonus again until OnHit clears it.
				if(g.entitySL.setting!= null && g.entitySL.setting.modifier != null && g.entitySL.setting.modifier.GetModifier().GetFieldByType(ModifierFieldTypes.EnemyType).bitFlag == EnemyBitFlags.Air && 
			    !parentShooter.flyingHpFlag)
				{
					flyingHpModifier.ResetToDefault();
					ModifierField field =  BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseFlyingUnitsDamage,0);
					if(field != null)
					{
						flyingHpModifier.AddField(field);
						parentShooter.flyingHpFlag = true;		
						parentShooter.modifierComponent.ApplyModifier(flyingHpModifier,false);
					}						
						field = BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseFlyingAndInvisibleUnitsDamage,1);
					if(field != null)
					{
						flyingHpModifier.AddField(field);
						parentShooter.flyingHpFlag = true;
						parentShooter.modifierComponent.ApplyModifier(flyingHpModifier,false);
					}
				}
				
				if(g.entitySL.setting != null && g.entitySL.setting.abilities != null && g.entitySL.setting.abilities.Length > 0)
				{
					foreach(AbilitySL ability in g.entitySL.setting.abilities)
					{
						// Same scheme for enemies whose settings include an Invisible ability,
						// guarded by the shooter's invisibleHpFlag.
						if(ability.settings.abilityType == AbilityTypes.Invisible && !parentShooter.invisibleHpFlag)
						{
							invisibleHpModifier.ResetToDefault();
							ModifierField field = BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseInvisibleUnitsDamage,0);
							if(field != null)
							{
								invisibleHpModifier.AddField(field);
								parentShooter.invisibleHpFlag = true;
								parentShooter.modifierComponent.ApplyModifier(invisibleHpModifier,false);
							}
							field = BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseFlyingAndInvisibleUnitsDamage,0);
							if(field != null)
							{
								invisibleHpModifier.AddField(field);
								parentShooter.invisibleHpFlag = true;
								parentShooter.modifierComponent.ApplyModifier(invisibleHpModifier,false);
							}
						}
					}
				}			
			}

			if (null != _modifierComponent && null != modifier)
				_modifierComponent.ApplyModifier(modifier, true);
			
			if (null != _abilityComponent && abilities.Count>0)
			{
				_abilityComponent.AddAbilities(abilities, true);
			}
			
			_targetPoint = pTargetPoint != Vector3.zero ? pTargetPoint : targets[0].info.transform.position;			
			currentTarget = targets[0];

			if (targets.Count > 1)
			{
				targets.RemoveAt(0);
				_relatedTargets.AddRange(targets);
			}
				
			shootAlgorithmDelegate = shootAlgorithm;			
		}
	}
	
	/// <summary>
	/// _hitApplied is set first, so Update does not call ApplyHit again even when the method
	/// returns early for an inactive enemy target.
	/// </summary>
	public virtual void OnHit(IShootable bullet)
	{
		_hitApplied = true;
		
		if (null != _currentTarget && null != _currentTarget.modifierComponent && null != _modifierComponent)
		{
			if (_currentTarget is BaseEnemyEntity && !(_currentTarget as BaseEnemyEntity).isActive)
			{
				return;
			}

			if (null != _currentTarget.colorAnimatorComponent)
			{
				_currentTarget.colorAnimatorComponent.RunColorAnimation(affectColor, affectColorSpeed);
			}

			// Each affected entity gets its own pooled Affect with fresh clones of the bullet's
			// modifiers and abilities. When the pool has no free Affect, that entity is skipped.
			// Only the primary target's Affect receives the color settings.
			Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();

			if (null != affect)
			{
				affect.InitializeAffect(modifierComponent.Clone(), abilityComponent.Clone(), 1);
				affect.Activate();
				affect.AffectColor = affectColor;
				affect.AffectSpeed = affectColorSpeed;
				affect.ApplyToEntityBy(_currentTarget, bullet.parentShooter);
			}

			if (null != _relatedTargets && _relatedTargets.Count > 0)
			{
				foreach (var entity in _relatedTargets)
				{
					if (entity != _currentTarget)
					{
						Affect spareAffect = GameManager.Instance.AffectsPool.GetFreeObject();
						
						if (null != spareAffect)
						{
							spareAffect.InitializeAffect(modifierComponent.Clone(), abilityComponent.Clone(), 1);
							spareAffect.Activate();
							spareAffect.ApplyToEntityBy(entity, bullet.parentShooter);
						}
					}
				}
			}
		}

		// The talent bonuses added during initialization are removed from the shooter only if they
		// contain a Health field and the shooter's flag is still set; both modifiers are then
		// reset for the next shot.
		if(flyingHpModifier.HasModifierField(ModifierFieldTypes.Health) && parentShooter.flyingHpFlag)
		{
			parentShooter.modifierComponent.UnapplyModifier(flyingHpModifier);
			parentShooter.flyingHpFlag = false;
		}
		
		if(invisibleHpModifier.HasModifierField(ModifierFieldTypes.Health) && parentShooter.invisibleHpFlag)
		{
			parentShooter.modifierComponent.UnapplyModifier(invisibleHpModifier);
			parentShooter.invisibleHpFlag = false;
		}
		
		flyingHpModifier.ResetToDefault();
		invisibleHpModifier.ResetToDefault();
	}
	#endregion

	/// <summary>
	/// Hides the mesh and lets Update wait until the "Bullet_hit" emitter has no particles left.
	/// </summary>
	public void ShowBulletHitAnimation()
	{
		if (null != info.meshRenderer)
			info.meshRenderer.enabled = false;

		if (particlesController != null)
		{
			particlesController.EmitAndStopOthers("Bullet_hit");
			_waitBulletHitEmitter = particlesController.GetEmitter("Bullet_hit");
		}
		
		_waitBulletHitAnimation = true;
	}
	
	public void ShowBulletHitParticleSystem()
	{
		if (null != info.meshRenderer)
			info.meshRenderer.enabled = false;

		// Without a "Bullet_hit" system the bullet deactivates at once; otherwise Update waits at
		// most the system's duration.
		_waitBulletHitParticleSystem = _particleSystemComponent.GetEmitter("Bullet_hit");
		
		if (null == _waitBulletHitParticleSystem)
		{
			Deactivate();
			return;
		}
		
		_waitBulletHitAnimation = true;
		_waitBulletHitTime = _waitBulletHitParticleSystem.duration;
		_waitBulletHitTimer = 0;
	}

	protected virtual void ApplyHit()
	{
		OnHit(this);
	}

	#endregion



	/// <summary>
	/// Draws a red sphere of radius 6 at active bullets when drawGizmo is set.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (isActive && drawGizmo)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(info.transform.position, 6f);
		}
	}


}
