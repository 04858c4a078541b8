/*
 * Affect is a pooled entity that carries a modifier and a set of abilities and attaches them to a
 * destination entity. InitializeAffect loads the modifier and abilities and subscribes to the
 * ability events. ApplyToEntityBy then parents the affect under the destination, settles conflicts
 * with same-type abilities on the destination's other affects, sets up blocking, registers itself
 * and pushes its modifier. Ability ping events reapply or unapply that modifier on the
 * destination. The collider setup methods lower the affect by 2000 units, and Update snaps it back
 * to the parent origin after a frame delay; Deactivate undoes the setup before the object returns
 * to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.utils;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils.pool;
using Object = UnityEngine.Object;
using GameObjectInfo = com.fenbenix.td.core.GameObjectInfo;

public class Affect : 
GameEntity, 
IComparable, 
IAffect, 
ITriggerDelegate
{
	protected IGameEntity _sourceEntity = null;
	protected IAffectable _destinationEntity = null;
	public Transform fxContainer = null;
	public Transform affectsContainer = null;
	protected SphereCollider _affectCollider = null;
	protected Rigidbody _affectRigidBody = null;
	protected ProxyBehaivour _affectProxy = null;
	/// <summary>
	/// Fallback root for the damage statistics in ApplyAffectModifier when walking the source chain
	/// does not end at a shooter.
	/// </summary>
	public BaseShooter chainStart = null;
	
	/// <summary>
	/// Holds only FX whose reusable component is releasable; Activate and Deactivate release and
	/// empty it.
	/// </summary>
	private List<IReusable> _fxList = null;
	
	protected Color _affectColor = Color.white;
    protected float _affectSpeed = 0.0f;
	
    /// <summary>
    /// Pending snap-back request read by Update; the collider setup methods set it, and Update and
    /// Deactivate clear it.
    /// </summary>
    protected bool _updateCollider = false;
	protected int _updateColliderDelay = 0;
	protected int _updateColliderStart = 0;

	#region IAffect

	public event EventHandler onAffectPingUp;
	public event EventHandler onAffectPingDown;

	/// <summary>
	/// Orders affects by priority alone, lower first, the same rule sortAffectAscendingHelper uses.
	/// </summary>
	int IComparable.CompareTo(object obj)
    {
        Affect affect = (Affect)obj;

        if (priority > affect.priority) return 1;
        if (priority < affect.priority) return -1;
        return 0;
    }

	protected bool _tiggerStay;

	public bool triggerStay
	{
		get { return _tiggerStay; }
		set { _tiggerStay = value; }
	}

    public IGameEntity Source { get { return _sourceEntity; } }
	public IAffectable Destination { get { return _destinationEntity; } }

	public int priority { get; set; }

	public SphereCollider AffectCollider { get { return _affectCollider; } }
	public Rigidbody AffectRigidBody { get { return _affectRigidBody; } }
	public ProxyBehaivour AffectProxy { get { return _affectProxy; } }
	
	public List<IReusable> FXList { get { return _fxList; } set { _fxList = value; } }
	
	public Color AffectColor { get { return _affectColor; } set { _affectColor = value; } }
    public float AffectSpeed { get { return _affectSpeed; } set { _affectSpeed = value; } }
	
	/// <summary>
	/// True when at least one ability reports IsVirable; a null or empty ability list yields false.
	/// </summary>
	public bool HasVirables
	{
		get
		{
			if (abilityComponent.Abilities != null && abilityComponent.Abilities.Count > 0)
			{
				for (int i = 0; i < abilityComponent.Abilities.Count; i++)
				{
					if (abilityComponent.Abilities[i].IsVirable) return true;
				}
			}
			
			return false;
		}
	}

    #endregion IAffect

    public override void Awake()
    {
        base.Awake();

		// AddFXToAffect parents effects under this child.
		fxContainer = SearchForGameObject(info.transform, "FX");
		_fxList = new List<IReusable>();
		// Collider, rigidbody and proxy are looked up once here; later uses of the collider and
		// proxy check for null, so prefabs without them still work.
		_affectCollider = info.transform.GetComponent<SphereCollider>();
		_affectRigidBody = info.transform.GetComponent<Rigidbody>();
		_affectProxy = info.transform.GetComponent<ProxyBehaivour>();
    }

	public override void Update()
	{
		// Fires on the first frame after the start whose offset is a multiple of the delay. With
		// start 100 and delay 5 the transform returns at frame 105; with delay 1 it returns on the
		// next frame. Because the flag is then cleared, the reset happens once per request.
		if (_updateCollider && (Time.frameCount - _updateColliderStart > 0) && (Time.frameCount - _updateColliderStart) % _updateColliderDelay == 0)
		{
			info.transform.localPosition = Vector3.zero;
			
			_updateCollider = false;
		}
		
		base.Update();
	}

	/// <summary>
	/// Does nothing for a non-positive radius or a null delegate. Otherwise it enables and sizes
	/// the sphere, routes trigger callbacks to the delegate through the proxy, and lowers the
	/// transform by 2000 so that Update restores it one frame later.
	/// </summary>
	public void InitColliderWithRadiusAndDelegate(float radius, ITriggerDelegate proxyDelegate)
	{
		if (radius <= 0.0f || proxyDelegate == null) return;
		
		if (null != _affectCollider)
		{
			if (!_affectCollider.enabled) _affectCollider.enabled = true;
			
			_affectCollider.radius = radius;
			_affectCollider.center = Vector3.zero;
		}
		
		if (null != _affectProxy) _affectProxy.delagateMediator = proxyDelegate;
		
		_updateCollider = true;
		_updateColliderDelay = 1;
		_updateColliderStart = Time.frameCount;
		
		info.transform.localPosition -= new Vector3(0.0f, 2000.0f, 0.0f);
    }

	/// <summary>
	/// Same as the two-argument form, but Update waits the given number of frames before restoring
	/// the position.
	/// </summary>
	public void InitColliderWithRadiusAndDelegate(float radius, ITriggerDelegate proxyDelegate, int delay)
	{
		if (radius <= 0.0f || proxyDelegate == null) return;
		
		if (null != _affectCollider)
		{
			if (!_affectCollider.enabled) _affectCollider.enabled = true;
			
			_affectCollider.radius = radius;
			_affectCollider.center = Vector3.zero;
		}

        if (null != _affectProxy) _affectProxy.delagateMediator = proxyDelegate;

		_updateCollider = true;
		_updateColliderDelay = delay;
		_updateColliderStart = Time.frameCount;
	
		info.transform.localPosition -= new Vector3(0.0f, 2000.0f, 0.0f);
    } 

	/// <summary>
	/// Like the delayed form, but it also shifts the sphere centre by offset in the collider's
	/// local space.
	/// </summary>
	public void InitColliderWithRadiusAndDelegate(float radius, ITriggerDelegate proxyDelegate, int delay, Vector3 offset)
	{
		if (radius <= 0.0f || proxyDelegate == null) return;
		
		if (null != _affectCollider)
		{
			if (!_affectCollider.enabled) _affectCollider.enabled = true;
			
			_affectCollider.radius = radius;
			_affectCollider.center = Vector3.zero + offset;
		}
        
		if (null != _affectProxy) _affectProxy.delagateMediator = proxyDelegate;

		_updateCollider = true;
		_updateColliderDelay = delay;
		_updateColliderStart = Time.frameCount;
	
		info.transform.localPosition -= new Vector3(0.0f, 2000.0f, 0.0f);
	}

	/// <summary>
	/// Resizes without checking the radius and without touching the proxy delegate, then lowers the
	/// transform and schedules the restore for five frames later.
	/// </summary>
	public void UpdateColliderWithRadius(float radius)
	{
		if (null != _affectCollider)
		{
			if (!_affectCollider.enabled) _affectCollider.enabled = true;
			
			_affectCollider.radius = radius;
			_affectCollider.center = Vector3.zero;
		}
		
		info.transform.localPosition -= new Vector3(0.0f, 2000.0f, 0.0f);
		
		_updateColliderDelay = 5;
		_updateColliderStart = Time.frameCount;
		
		_updateCollider = true;
	}

	/// <summary>
	/// Places the effect at the FX container origin. Only releasable reusables are recorded in the
	/// FX list, so the others stay parented here but this affect never releases them.
	/// </summary>
	public void AddFXToAffect(GameEntity fxTransform)
	{
		fxTransform.info.transform.parent = fxContainer;
		fxTransform.info.transform.localPosition = Vector3.zero;

		var fxReusable = fxTransform.GetComponent<GameObjectReusable>() as IReusable;

		if (fxReusable != null)
		{
			if (!fxReusable.IsReleasable)
			{
				fxReusable = fxTransform.GetComponent<GameEntity>();
			}
			else
			{
				_fxList.Add(fxReusable);
			}
		}
	}

    /// <summary>
    /// A pooled affect may still hold FX from its previous use; they are released and the list is
    /// shrunk before reuse.
    /// </summary>
    public override void Activate()
    {
		base.Activate ();

		if (_fxList.Count > 0)
		{
			for (int i = 0; i < _fxList.Count; i++) _fxList[i].Release(false);
            _fxList.Clear();
            _fxList.TrimExcess();
		}
    }
	
	/// <summary>
	/// Tears down roughly in reverse of setup: trigger input first, then modifiers and abilities,
	/// events and entity links, then the transform and FX, with base.Deactivate last.
	/// </summary>
	public override void Deactivate()
    {
		// collider
		if (null != _affectCollider) _affectCollider.enabled = false;

		// proxy
		if (null != _affectProxy)
		{
			_affectProxy.delagateMediator = null;
			_affectProxy.enabled = false;
		}
		
		// clear modifiers
		if (modifierComponent == null)
		{
			TestFlight.Log("ClearUpAffect 3");
		}

		modifierComponent.Clear();
		
		if (abilityComponent == null)
		{
			TestFlight.Log("ClearUpAffect 4");
		}

		// The ping handlers are detached before the abilities are removed, so the removal cannot
		// call back into this affect's handlers.
		abilityComponent.onAbilityComponentPingUp -= OnAffectAbilityPingUp;
		abilityComponent.onAbilityComponentPingDown -= OnAffectAbilityPingDown;

		abilityComponent.RemoveAllAbilities();
		abilityComponent.Clear();
		
		// clean event
		onAffectPingDown = null;
		onAffectPingUp = null;
		
		// entities cleanup
		_destinationEntity = null;
		_sourceEntity = null;
		
		if (info.transform == null)
		{
			TestFlight.Log("ClearUpAffect 5");
		}

		// Moves the transform off the destination and back under affectsContainer.
		info.transform.parent = affectsContainer;
		
		int i;

		if (_fxList == null)
		{
			TestFlight.Log("ClearUpAffect 6");
		}

		if (_fxList.Count > 0)
		{
			for (i = 0; i < _fxList.Count; i++)
			{
				if (_fxList[i] == null)
				{
					TestFlight.Log("ClearUpAffect 2");
				}

				_fxList[i].Release(false);
			}

			_fxList.Clear();
			_fxList.TrimExcess();
		}
		
		// Cancels any pending snap-back, so Update does not move a pooled affect.
		_updateCollider = false;
		
		base.Deactivate();
    }
	
	/// <summary>
	/// Resets the position and keeps the collider and proxy disabled until one of the collider
	/// setup methods is called.
	/// </summary>
	public void InitializeAffect(Modifier modifier, List<IAbility> abilities, int abPriority = 1)
	{
		info.transform.localPosition = Vector3.zero;
		
		if (null != _affectCollider) _affectCollider.enabled = false;
		
		if (null != _affectProxy)
		{
			_affectProxy.delagateMediator = null;
			_affectProxy.enabled = false;
		}
		
		priority = Mathf.Clamp(abPriority, 0, abPriority);
		
		if (null != modifier) // apply modifier
		{
			// The Gold and EnemyType fields are stripped, so they never reach the destination
			// through this affect.
			modifier.RemoveField(ModifierFieldTypes.Gold);
			modifier.RemoveField(ModifierFieldTypes.EnemyType);
			modifier.parentComponent = modifierComponent;
			
			modifierComponent.ApplyModifier(modifier, true);
		}
		
		// With a null or empty list, the existing abilities and subscriptions stay as they were.
		if (abilities != null && abilities.Count > 0) // init abilities
		{
			abilityComponent.Clear();
			abilityComponent.AddAbilities(abilities, true);

			// Each handler is removed before it is added, so a reused affect never ends up with
			// duplicate subscriptions.
			abilityComponent.onAbilityComponentStart -= OnAffectAbilityStart;
			abilityComponent.onAbilityComponentStart += OnAffectAbilityStart;
			abilityComponent.onAbilityComponentStop -= OnAffectAbilityStop;
			abilityComponent.onAbilityComponentStop += OnAffectAbilityStop;
			abilityComponent.onAbilityComponentPingUp -= OnAffectAbilityPingUp;
			abilityComponent.onAbilityComponentPingUp += OnAffectAbilityPingUp;
			abilityComponent.onAbilityComponentPingDown -= OnAffectAbilityPingDown;
			abilityComponent.onAbilityComponentPingDown += OnAffectAbilityPingDown;
		}
    }
	
	/// <summary>
	/// Ignored unless both entities are given. The destination's existing affects are consulted and
	/// blocked before AddAffect is called, and the modifier is applied last, after blocking has
	/// settled which abilities stay active.
	/// </summary>
	public void ApplyToEntityBy(IAffectable destinationEntity, IGameEntity sourceEntity)
	{
		if (destinationEntity != null && sourceEntity != null)
		{
			info.transform.parent = destinationEntity.info.transform;
			info.transform.localPosition = Vector3.zero;

			_destinationEntity = destinationEntity;
			_sourceEntity = sourceEntity;
			
			abilityComponent.WarmUp();
			
			if (abilityComponent.HasAbilities())
			{
				// deactevate comparable hardefence
				for (int i = abilityComponent.Abilities.Count - 1; i >= 0; i--)
				{
					// For each incoming ability that is still active, look for an active, already
					// applied ability of the same type on every active affect of the destination.
					// A higher incoming priority pings the existing ability down, and a lower one
					// deactivates the incoming ability.
					if (!abilityComponent.Abilities[i].Deactivated)
					{
						for (int j = Destination.Affects.Count - 1; j >= 0; j--)
						{
							if (!Destination.Affects[j].isActive) continue;

							IAbility tempAbilty = Destination.Affects[j].abilityComponent.GetAbilityWithType(abilityComponent.Abilities[i].AbilityType);

							if (tempAbilty != null && !tempAbilty.Deactivated && tempAbilty.wasApplied)
							{
								if (abilityComponent.Abilities[i].CompareTo(tempAbilty) > 0) // in Source==incoming priority is higher
								{
									tempAbilty.PingDown(true);
									tempAbilty.parentComponent.OnAbilityPingDown(tempAbilty);
								}
								else if (abilityComponent.Abilities[i].CompareTo(tempAbilty) < 0) // in Source==incoming priority is lower
								{
									// skip the unpriority ability
									abilityComponent.Abilities[i].Deactivate();
								}
								else if (Destination.Affects[j].Source is ZoneMagicShooter || Destination.Affects[j].Source is ZoneContinuousMagicShooter || Destination.Affects[j].Source is ZoneShooter)
								{
									// skip the Zone
									abilityComponent.Abilities[i].Deactivate();
									// With equal priority and a zone source on either side, the
									// incoming ability is dropped, but the existing affect takes
									// over the new source.
									Destination.Affects[j]._sourceEntity = sourceEntity;
								}
								else if (Source is ZoneMagicShooter || Source is ZoneContinuousMagicShooter || Source is ZoneShooter)
								{
									// skip the Zone
									abilityComponent.Abilities[i].Deactivate();
									Destination.Affects[j]._sourceEntity = sourceEntity;
								}
								else if (tempAbilty.ReplaceAbility(abilityComponent.Abilities[i]))// in Source==incoming priority is equal
								{
									// Otherwise the existing ability decides through
									// ReplaceAbility; when it accepts, the incoming copy is
									// deactivated.
									abilityComponent.Abilities[i].Deactivate();
								}
							}
						}
					}
				}
			}
			
			if (abilityComponent.HasAbilities())
			{
				for (int i = abilityComponent.Abilities.Count - 1; i >= 0; i--)
				{
					// This affect's own abilities may block one another. Then each existing
					// affect's abilities are blocked by the incoming ones, and the incoming ones
					// by the existing ones, with the last call passing true as its third argument.
					abilityComponent.BlockAbilitiesByAbility(abilityComponent.Abilities[i], true, false);
				}

				for (int i = Destination.Affects.Count - 1; i >= 0; i--)
				{
					for (int j = abilityComponent.Abilities.Count - 1; j >= 0; j--)
					{
						Destination.Affects[i].abilityComponent.BlockAbilitiesByAbility(abilityComponent.Abilities[j], true, false);

						for (int k = Destination.Affects[i].abilityComponent.Abilities.Count - 1; k >= 0; k--)
						{
                            abilityComponent.BlockAbilitiesByAbility(Destination.Affects[i].abilityComponent.Abilities[k], true, true);
						}
					}
				}
			}
			
			_destinationEntity.AddAffect(this);
			
			ApplyAffectModifier(modifierComponent.currentModifier);
		}
	}
	
	/// <summary>
	/// Does nothing for an inactive affect; a null modifier becomes an empty one.
	/// </summary>
	public void ApplyAffectModifier(Modifier affectModifier)
	{
		if (isActive)
		{
			var currentAffectModifier = affectModifier == null ? new Modifier() : affectModifier;

			Modifier additionalModifier = null;
			Modifier damageTypeModifier = null;
			
			// additional modifier
			if (null != currentAffectModifier && !currentAffectModifier.IsEmpty)
			{
				// A non-empty own modifier supplies the damage types; otherwise the source's
				// modifier supplies them, when the source is a GameEntity.
				additionalModifier = currentAffectModifier;
			}
			else if (Source is GameEntity)
			{
				additionalModifier = Source.modifierComponent.currentModifier;
			}

			if (ProfilerInstance.Exists)
			{
				ProfilerInstance.Instance.AddAffectLogRecord(Source, Destination, currentAffectModifier);
			}

			// damageType modifier + additional modifier
			if (null != additionalModifier && Destination is BaseEnemyEntity)
			{
				// For an enemy destination, every damage type whose flag is set in the enemy's bit
				// flag contributes its configured modifier, and these modifiers are summed with +.
				foreach (var field in additionalModifier.fields.Values)
				{
					if (field.damageTypes != null)
					{
						for (int i = field.damageTypes.Count() - 1; i >= 0; i--)
						{
							if (FlagsHelper.IsSet((Destination as BaseEnemyEntity).enemyDamageBitFlag, field.damageTypes[i].type))
							{
								var modifier = ResourceManager.Instance.DamageTypes.GetModifierForType(field.damageTypes[i].type);
								
								if (null != modifier)
								{
									if (null == damageTypeModifier) damageTypeModifier = modifier;
									else damageTypeModifier += modifier;
								}
							}
						}
					}
				}
			}
			
			// packaging into currentModifier
			if (null != currentAffectModifier && !currentAffectModifier.IsEmpty && null != damageTypeModifier)
			{
				// Damage-type bonuses are merged only into a non-empty modifier; an empty one
				// stays empty here, though damageTypeModifier is still passed to the abilities
				// below.
				currentAffectModifier += damageTypeModifier;

				if (ProfilerInstance.Exists)
				{
					ProfilerInstance.Instance.AddDamageTypeLogRecord(Source, Destination, currentAffectModifier);
				}
			}
			
			// ability affect
			for (int i = Destination.Affects.Count - 1; i >= 0; i--)
			{
				if (Destination.Affects[i].isActive)
				{
					currentAffectModifier = Destination.Affects[i].abilityComponent.GetAppliedModifier(currentAffectModifier, damageTypeModifier);
				}
			}

			if (Destination.modifierComponent.isNotAffectable == false)
			{
				IGameEntity lastSourceEntity = _sourceEntity;

				if (ProfilerInstance.Exists)
				{
					// Walks through nested affects to the entity that started the chain, falling
					// back to chainStart when that entity is not a shooter.
					while (lastSourceEntity is Affect)
					{
						lastSourceEntity = ((Affect)lastSourceEntity)._sourceEntity;
					}

					if (!(lastSourceEntity is BaseShooter) && chainStart != null)
					{
						lastSourceEntity = chainStart;
					}

					if (ProfilerInstance.Exists && lastSourceEntity is BaseShooter)
					{
						BaseShooter bsh = (BaseShooter)lastSourceEntity;

						if (_destinationEntity is BaseEnemyEntity)
						{
							BaseEnemyEntity be = (BaseEnemyEntity)_destinationEntity;
							ModifierField mfield = currentAffectModifier.GetFieldByType(ModifierFieldTypes.Health);

							if (mfield != null)
							{
								float up = Math.Abs(mfield.modValue);

								ModifierField amfield = be.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health);

								float down = Math.Abs(amfield.modValue);

								if (ProfilerInstance.Exists)
								{
									// The recorded damage is capped at the enemy's current Health
									// field: an affect of -30 against a field of 20 records 20.
									ProfilerInstance.Instance.OnDamage(bsh.parentTower, be.waveState, (down > up) ? up : down);
								}
							}
						}
					}
				}

				// Magic damage is counted only when the direct source is itself an affect and the
				// chain's root is a magic shooter; the amount is the absolute Health change.
				if (_sourceEntity is Affect)
				{
					lastSourceEntity = _sourceEntity;

					while (lastSourceEntity is Affect)
					{
						lastSourceEntity = ((Affect)lastSourceEntity)._sourceEntity;
					}

					if (lastSourceEntity is BaseMagicShooter)
					{
						BaseMagicShooter bms = (BaseMagicShooter)lastSourceEntity;
						ModifierField mfield = currentAffectModifier.GetFieldByType(ModifierFieldTypes.Health);

						if (mfield != null)
						{
							if (GameManager.Instance.SessionState != null)
							{
								GameManager.Instance.SessionState.MagicDamage(bms.parentEntity.entitySL.name,
								                                              Math.Abs(mfield.modValue));
							}

							if (ProfilerInstance.Exists)
							{
								ProfilerInstance.Instance.AddMagicLogRecord(
									bms.parentEntity.entitySL.name,
									_destinationEntity.info.transform.name,
									Math.Abs(mfield.modValue));
							}
						}
					}
				}
				
				// An empty result is not applied.
				if (currentAffectModifier.fields.Count > 0)
				{
					Destination.modifierComponent.ApplyModifier(currentAffectModifier, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Lifts the blocking by this affect's abilities on every affect of the destination, then
	/// removes the modifier from the destination. When the affect has abilities, the removed
	/// modifier comes from GetUnappliedModifier instead of the current one.
	/// </summary>
	public void UnapplyAffectModifier()
	{
		Modifier affModifier = modifierComponent.currentModifier;

		var toUnblockList = new List<Affect>();

		if (abilityComponent.HasAbilities())
		{
			for (int i = 0; i < Destination.Affects.Count; i++)
			{
				for (int j = 0; j < abilityComponent.Abilities.Count; j++)
				{
					if (Destination.Affects[i].abilityComponent.BlockAbilitiesByAbility(abilityComponent.Abilities[j], false, false))
					{
						toUnblockList.Add(Destination.Affects[i]);
					}
				}
			}

			affModifier = abilityComponent.GetUnappliedModifier();
		}

		toUnblockList.Clear();
		toUnblockList.TrimExcess();

		if (Destination != null)
		{
			Destination.modifierComponent.UnapplyModifier(affModifier);
		}
	}

    /// <summary>
    /// Re-raises an ability ping as this affect's own event, with empty arguments.
    /// </summary>
    public void AbilityPingUpHandler(object sender, EventArgs args)
    {
        if (onAffectPingUp != null) onAffectPingUp(this, EventArgs.Empty);
    }

    public void AbilityPingDownHandler(object sender, EventArgs args)
    {
        if (onAffectPingDown != null) onAffectPingDown(this, EventArgs.Empty);
    }

    /// <summary>
    /// False for an inactive affect; otherwise true once the affect has no abilities or all of them
    /// are deactivated.
    /// </summary>
    public bool CheckAffectReadyToDeactive()
    {
        if (isActive)
        {
			if (abilityComponent.Abilities.Count > 0)
            {
				for (int i = abilityComponent.Abilities.Count - 1; i >= 0; i--)
				{
					if (!abilityComponent.Abilities[i].Deactivated)
					{
						return false;
					}
				}

				return true;
			}

            return true;
        }
        return false;
    }
	
	/// <summary>
	/// Only abilities that are currently working are told; idle ones are left alone.
	/// </summary>
	public virtual void LoseFocus()
	{
		var workingAbs = from ab in abilityComponent.Abilities where ab.IsWorking == true select ab;

		foreach (IAbility ability in workingAbs)
		{
			ability.LoseFocus();
		}
	}
	
	/// <summary>
	/// Clears the modifier, listeners and abilities without deactivating or reparenting, unlike
	/// Deactivate.
	/// </summary>
	public void RemoveAffect()
	{
		modifierComponent.Clear();
		onAffectPingDown = null;
		onAffectPingUp = null;
		
		if (abilityComponent.HasAbilities()) abilityComponent.RemoveAllAbilities();
	}

	#region Handlers

	/// <summary>
	/// Passes the ability, or null when the sender is not one, to the destination.
	/// </summary>
	private void OnAffectAbilityStart(object sender, EventArgs e)
	{
		Destination.OnAbilityStart(sender as IAbility);
	}

	private void OnAffectAbilityStop(object sender, EventArgs e)
	{
		Destination.OnAbilityStop(sender as IAbility);
	}

	/// <summary>
	/// Logs to the profiler only for shooter sources. Passing null reapplies from an empty
	/// modifier, so the values that reach the destination come through the abilities. Passive
	/// abilities triggered by Attack are not pinged up again.
	/// </summary>
	private void OnAffectAbilityPingUp(object pingAbility, EventArgs args)
    {
		IAbility ability = pingAbility as IAbility;

		if (ProfilerInstance.Exists && ability != null && ability.parentComponent != null && ability.parentComponent.parentAffect != null
		    && ability.parentComponent.parentAffect.Source != null && ability.parentComponent.parentAffect.Destination != null
		    && ability.parentComponent.parentAffect.Source is BaseShooter)
		{
			ProfilerInstance.Instance.AddAbilityPingUpLogRecord(
				(ability.parentComponent.parentAffect.Source as BaseShooter).parentTower,
				ability.parentComponent.parentAffect.Destination,
				ability);
		}

		ApplyAffectModifier(null);

		if (Destination != null)
        {
            Destination.OnAbilityPingUp(ability);
        }

		if (ability != null && (ability.settings.trigger != AbilityTriggers.Attack || ability.Lifecycle != AbilityLifecycle.Passive))
		{
			ability.PingUp(false);
		}
    }

    /// <summary>
    /// Unapplies before notifying the destination. Abilities triggered by Attack stay active; all
    /// others are deactivated before their final PingDown.
    /// </summary>
    private void OnAffectAbilityPingDown(object pingAbility, EventArgs args)
    {
		IAbility ability = pingAbility as IAbility;

        UnapplyAffectModifier();

        if (Destination != null)
        {
            Destination.OnAbilityPingDown(ability);
        }

		if (ability.settings.trigger != AbilityTriggers.Attack)
		{
			ability.Deactivate();
		}

		ability.PingDown(false);
    }

	#endregion Handlers

	/// <summary>
	/// Sorts by priority in ascending order, the same order CompareTo uses.
	/// </summary>
	public static IComparer<Affect> sortAffectAscending()
	{
		return new sortAffectAscendingHelper();
	}
	
	private class sortAffectAscendingHelper : IComparer, IComparer<Affect>
	{
		int IComparer.Compare(object a, object b)
		{
			Affect c = (Affect)a;
			Affect d = (Affect)b;
			
			if (c.priority > d.priority) return 1;
			if (c.priority < d.priority) return -1;
			
			return 0;
		}

		/// <summary>
		/// Generic calls share the non-generic comparison.
		/// </summary>
		int IComparer<Affect>.Compare(Affect a, Affect b)
		{
			return ((IComparer)this).Compare(a, b);
		}
	}
	
	/// <summary>
	/// Two affects are equal when their source, destination and ability component all match under
	/// !=.
	/// </summary>
	public override bool Equals(System.Object obj)
	{
		if (obj == null) return false;

		Affect another = obj as Affect;
		
		if ((object)another == null) return false;

		if (Source != another.Source) return false;
		if (Destination != another.Destination) return false;
		
		if (abilityComponent != another.abilityComponent) return false;
		
		return true;
	}

	/// <summary>
	/// Hashes only the ability component, which equal affects share, so equal affects hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return abilityComponent.GetHashCode();
	}
	
	public static bool operator !=(Affect operand1, Affect operand2)
	{
		// Casting to object avoids calling these overloaded operators recursively.
		if ((object)operand1 == null)
		{
			return (object)operand2 != null;
		}

		return !operand1.Equals(operand2);
	}

	public static bool operator ==(Affect operand1, Affect operand2)
	{
		if ((object)operand1 == null)
		{
			return (object)operand2 == null;
		}
        
		return operand1.Equals(operand2);
	}
}
