using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.entities;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;

[RequireComponent(typeof(ModifierComponent))]
[RequireComponent(typeof (ParticleSystemComponent))]
[RequireComponent(typeof(AbilityComponent))]
public class GameEntity : Mediator, IAffectable, IMediatable, IGameEntity, IReusable
{
	public bool castShadows = false;
	public bool drawGizmo = false;
	
	// dynamic fx
	[HideInInspector]public GameEntity spawnFX;
	[HideInInspector]public GameEntity shootFX;
	[HideInInspector]public GameEntity deathFX;
	[HideInInspector]public GameEntity entityFX;
	[HideInInspector]protected GameEntityFXSL _entityFXSL;
	
	
	//----------------------------------------------------------------
	// 										 GAME ENTITY MEMBERS
	//----------------------------------------------------------------
	protected GameEntitySL 				_geEntitySL;				// static data
	protected FieldTileEntity				_masterTile = null;
	protected IDictionary<string, IGameEntityComponent> _components = null;
	protected List<Affect> 				_affects;
	
	public List<Affect> Affects
	{
		get { return _affects; }
	}
	
	protected ModifierComponent 		_modifierComponent;
	
	protected AbilityComponent 			_abilityComponent;
	
	protected AnimatorComponent 		_animatorComponent;
	protected ParticleSystemComponent 	_particleSystemComponent;
	protected ColorAnimatorComponent	_colorAnimatorComponent;
	
	// event handlers
	public event EventHandler onActivated	= null;
	public event EventHandler onDeactivated = null;
	public event EventHandler onAffectDeactivated = null;
	public event EventHandler onAbilityOnAffectStart = null;
	public event EventHandler onAbilityOnAffectStop = null;
	public event EventHandler onAbilityOnAffectPingUp = null;
	public event EventHandler onAbilityOnAffectPingDown = null;
	public event EventHandler<ModifierFieldChangeEventArgs> onModFieldValueChanged = null;
	
	
	//------------------------------------------------------------------------
	// 										 In-editor attribute data
	//------------------------------------------------------------------------
	protected string 					_entityType;
	
	protected AutoDestroyer				_autoDestroyer = null;
	public bool flyingHpFlag;
	public bool invisibleHpFlag;
	
	//--------------------
	//  Special members for state override notifications
	//--------------------
	protected GameStates 				_currentGameState;
	protected GamePlayStates 			_currentGamePlayState;
	
	
	//--------------------
	// Self pool's members
	//--------------------
	protected GameObjectReusable 		_gameObjectReusable;
	public float 						ReleaseDelay = 0f;
	float 								_releaseTimer = 0f;
	bool								_readyToRelease = false;
	
	protected string 					_reusableName;
	
	public bool isNotPoolable = false;

	private object _thisLock = new object();
	
	public AutoDestroyer AutoDestroyer
	{
		get { return _autoDestroyer; }
	}
	
	// IReusable: This is in the pool's library, the pool manager will use it to dispense instances out of.
	public string ReusableName { get { return _reusableName; } set { _reusableName = value; } }
	
	// IReusable: When an object gets "Release()"ed, the pool needs to be notified it can be used again.  This eventargs goes with it	
	public EventHandler BecameUnused { get; set; }
	
	// IReusable:
	public void Release( bool force = false )
	{
		// The null test reads the property and the count reads the field; both return the same
		// component reference.
		if( this.particleSystemComponent != null && this._particleSystemComponent.Count > 0 )
		{
			this._particleSystemComponent.KillAll();
			this._particleSystemComponent.StopAllCoroutines();
		}
		
		
		if ( null != this._animatorComponent )
		{
			this._animatorComponent.StopAnimations();
		}
		
		
		// With a positive ReleaseDelay and no force, the pool is not told yet: the entity is only
		// unparented and LateUpdate finishes the release once ReleaseDelay seconds have passed.
		if ( ReleaseDelay > 0 && !force)
		{
			_releaseTimer = 0;
			_readyToRelease  = true;
			
			//--------------------
			// inactive & unparented first
			if (info.transform != null)
				info.transform.parent = null;
			
			return;			
		}
		// Clearing the pending flag here keeps LateUpdate from firing BecameUnused a second time
		// after an immediate release.
		_releaseTimer = 0;
		_readyToRelease  = false;
		
		if ( null != this._gameObjectReusable )
		{
			//--------------------
			// inactive & unparented first
			this._gameObjectReusable.Release(false);
		}	
		
		//--------------------
		// tell my pool I've been unborrowed
		if( BecameUnused != null )
			BecameUnused(this, EventArgs.Empty);
		
	}
	
	public void Delete()
	{
		if (info.gameObject != null)
			Destroy(info.gameObject);
	}
	
	// IReusable:
	public bool DeleteOnRelease 
	{ 
		// Non-poolable entities report that they should be deleted on release rather than returned
		// to a pool.
		get{return isNotPoolable;}
	}
	
	// IReusable:
	public bool IsReleasable 
	{ 
		// An entity counts as releasable only while some pool has subscribed to BecameUnused.
		get{return BecameUnused != null;}
	}
	
	//--------------------
	
	public virtual AbilityFXSL EntityFXSL
	{
		get {
			// Without FX data a fresh empty AbilityFXSL is returned, so callers never receive null
			// from the getter.
			if(_entityFXSL == null)
				return new AbilityFXSL();
			return _entityFXSL.entityFX;
		}
		
		set {
			// The setter has no null guard and throws when _entityFXSL has not been assigned.
			_entityFXSL.entityFX = value;
		}
	}
	
	//----------------------------------------------------------------
	// 										 INITIALIZATION
	//----------------------------------------------------------------

	override public void Activate()
	{
		base.Activate();
		
		// Have game logic classes notify the components of state changes in GameManager
		if (onActivated != null)	
			onActivated(this, EventArgs.Empty);
		// Components are notified only after the activation event has gone out to listeners.
		if (abilityComponent != null)
			abilityComponent.Activate();
		
		// The OnActivated event defined in the static entity data is forwarded to the global event
		// manager with its configured text and value.
		if(entitySL != null && entitySL.entityEvents != null && entitySL.entityEvents.GetCount() > 0)
		{
			var entityEvent = entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnActivated);
			if(entityEvent != null)
				GlobalEventManager.Instance.InvokeEventHandlers(entityEvent.text, this, new GlobalEventsArgs(entityEvent.value));
		}
		
		// Any previous entity FX is released inside SpawnEntityFX before a new one is spawned.
		SpawnEntityFX(EntityFXSL);
		
		// Reactivating a pooled instance cancels any delayed release left over from its previous
		// use.
		this._releaseTimer = 0;
		this._readyToRelease  = false;
		
	}
	
	//----------------------------------------------------------------
	// 					LATE AWAKE (this is to prevent unity from heavily searching later)
	//----------------------------------------------------------------

	public override void Awake()
	{
		base.Awake();
		
		// Every GameEntityComponent already on the object is registered first, so the lookups
		// below can find it by type name.
		this.AddEntityComponents(info.gameObject.GetComponents<GameEntityComponent>());

		//----------None of these should run for warmups
		
		if (_affects == null)
			_affects = new List<Affect>();
		else
		{
			// A reused instance keeps its list object but drops old affects and shrinks the
			// capacity.
			_affects.Clear();
			_affects.TrimExcess();
		}
		
		if (null == _modifierComponent)
			_modifierComponent = this.LookupComponentByType<ModifierComponent>();
		
		if (null == _abilityComponent)
			_abilityComponent = this.LookupComponentByType<AbilityComponent>();
		
		if (null == _animatorComponent)
			_animatorComponent = this.LookupComponentByType<AnimatorComponent>();
		if (null == _particleSystemComponent)
			_particleSystemComponent = this.LookupComponentByType<ParticleSystemComponent>();
		
		
		var animations = gameObject.GetComponentsInChildren<Animation>();
		// An AnimatorComponent is added at runtime only when child Animation components exist and
		// none was found already.
		if (animations.Length > 0 && null == _animatorComponent)
		{
			_animatorComponent = info.gameObject.AddComponent<AnimatorComponent>();
			AddEntityComponent(_animatorComponent);
		}

		if ((info.particleSystems != null && info.particleSystems.Length > 0) && null == _particleSystemComponent)
		{
			_particleSystemComponent = info.gameObject.AddComponent<ParticleSystemComponent>();
			AddEntityComponent(_particleSystemComponent);
		}
		
		if (null == _colorAnimatorComponent)
			_colorAnimatorComponent = this.LookupComponentByType<ColorAnimatorComponent>();
		
		_gameObjectReusable = GetComponent<GameObjectReusable>();
		
		// The pool key is the lower-cased transform name; SpawnEntityFX also lower-cases FX names
		// before lookup.
		_reusableName = info.transform.name.ToLower();
		
	}
	
	public override void WarmUp()
	{
		base.WarmUp();
		
		this.AddEntityComponents(info.gameObject.GetComponents<GameEntityComponent>());
		
	}
	
	override public void Deactivate()
	{
		// This test always succeeds because GameEntity itself implements IAffectable.
		if(this is IAffectable)
		{
			// Affects are cleared before listeners and the global event are told about
			// deactivation.
			ClearUpAffects();
		}
		
		if(onDeactivated != null)
		{
			onDeactivated(this, EventArgs.Empty);
		}
		
		if(entitySL != null && entitySL.entityEvents != null && entitySL.entityEvents.GetCount() > 0)
		{
			var entityEvent = entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnDeactivated);
			if(entityEvent != null)
				GlobalEventManager.Instance.InvokeEventHandlers(entityEvent.text, this, new GlobalEventsArgs(entityEvent.value));
		}
		
		// Each owned FX entity is returned to its own pool and the reference dropped so a reused
		// instance does not release it twice.
		if(spawnFX != null)
        {
        	spawnFX.Release(false);
        	spawnFX = null;
        }
        
        if(deathFX != null)
        {
        	deathFX.Release(false);
        	deathFX = null;
        }
        
        if(entityFX != null)
        {
        	entityFX.Release(false);
        	entityFX = null;
        }
		
		// Release runs before base.Deactivate, so a positive ReleaseDelay leaves the entity
		// pending in LateUpdate.
		Release(false);
		
		base.Deactivate();
	}
	
	public AutoDestroyer AddAutoDestroyer()
	{
		// At most one AutoDestroyer is added per entity; later calls return the same one.
		if (null == _autoDestroyer)
			_autoDestroyer = info.gameObject.AddComponent<AutoDestroyer>();
		
		return _autoDestroyer;
	}

	public void AddAffect(IAffect affectToAdd)
	{
		_affects.Add((Affect)affectToAdd);
		// The list is kept sorted on every add, using Affect's own ordering.
		_affects.Sort();
	}
	
	public void DeactivateAllAffects()
	{
		// The loop runs backwards so a Deactivate call that removes entries does not skip items.
		for(int i = _affects.Count - 1; i >= 0; i--)
		{
			if(_affects[i].isActive)
				_affects[i].Deactivate();
		}
		
		if(_affects.Count > 0)
		{
			_affects.Clear();
			_affects.TrimExcess();
		}
	}
	
	public void ClearUpAffects()
	{
		bool hasActiveAffect = false;
		bool removedAnyAffect = false;
		// Active affects without HasVirables are deactivated and nulled in place; everything else
		// is kept and counted.
		for(int i = _affects.Count - 1; i >= 0; i--)
		{
			// A null entry is only logged here, and the next line then throws on it.
			if(_affects[i] == null)
				TestFlight.Log("ClearUpAffect 1");
			
			if(_affects[i].isActive && !_affects[i].HasVirables)
			{
				_affects[i].Deactivate();
				_affects[i] = null;
				removedAnyAffect = true;
			}
			else
			{
				hasActiveAffect = true;
			}
		}
		
		// When nothing survived, the list is emptied outright instead of being filtered.
		if(!hasActiveAffect)
		{
			_affects.Clear();
			_affects.TrimExcess();
		}
		else if(removedAnyAffect)
		{
			// remove null elements
			_affects = _affects.Where<Affect>((a) => a != null).ToList<Affect>();
		}
	}
	
	// should never happen but sometimes Withers die at the hands of their summoner.
	protected void CheckForDeadAffects()
	{
		if ( _affects == null )
			return;
		if ( _affects.Count == 0 )
			return;
		List<Affect> deactivatedAffects = new List<Affect>();
		
		// Finished affects are first collected and flagged inactive, then removed in a second
		// pass, so the list is not changed while it is being indexed.
		for(int i = 0, count = _affects.Count; i < count; i++)
		{
			if ( _affects[i].CheckAffectReadyToDeactive() )
			{
				_affects[i].SetActive(false);
				deactivatedAffects.Add(_affects[i]);
			}	
		}
		//so not to have nested looper
		for ( int i = 0; i < deactivatedAffects.Count; i++ )
		{
			// The deactivated affect, not the entity, is passed as the event sender.
			if (onAffectDeactivated != null)
				onAffectDeactivated(deactivatedAffects[i], EventArgs.Empty);
			deactivatedAffects[i].Deactivate();   	
			
			_affects.Remove(deactivatedAffects[i]);
		}		
	}
	
	public Affect GetAffectWithAbilityType(AbilityTypes abilityType)
	{
		if(_affects == null)
			return null;

		for(int i = 0; i < _affects.Count; i++)
		{
			Affect a = _affects[i];
			if(a == null)
				continue;
			
			if(a.abilityComponent != null && a.abilityComponent.HasAbilityWithType(abilityType))
			{
				return a;
			}
		}
		
		return null;
	}
	
	public Affect GetStartedAffectWithAbilityType(AbilityTypes abilityType)
	{
		// Unlike GetAffectWithAbilityType, there is no check for a null list, a null affect or a
		// null ability component.
		for(int i = 0; i < _affects.Count; i++)
		{			
			IAbility ab = _affects[i].abilityComponent.GetAbilityWithType(abilityType);
			if(ab != null && ab.IsWorking)
			{
				return _affects[i];
			}
		}
		
		return null;
	}
	
	// Helper method because it's required to go through affects when change source
	public void OnLoseFocusBy(GameEntity source)
	{
		// The filter is lazy, so it runs while the foreach below enumerates _affects; LoseFocus
		// must not add to or remove from that list.
		var toLookup = _affects.Where((affect) => {
			var result = true;
			return (affect.Source == source && affect.isActive == result);
		});
		foreach(var affect in toLookup)
		{
			affect.LoseFocus();
		}
	}
	
	public void OnAbilityStart(IAbility startAbility)
	{
		if(onAbilityOnAffectStart != null)
			onAbilityOnAffectStart(startAbility, EventArgs.Empty);
	}
	
	public void OnAbilityStop(IAbility stopAbility)
	{
		if(onAbilityOnAffectStop != null)
			onAbilityOnAffectStop(stopAbility, EventArgs.Empty);
	}
	
	public void OnAbilityPingUp(IAbility pingedDownAbility)
	{
		if(onAbilityOnAffectPingUp != null)
			onAbilityOnAffectPingUp(pingedDownAbility, EventArgs.Empty);
	}
	
	public void OnAbilityPingDown(IAbility pingedDownAbility)
	{
		if(onAbilityOnAffectPingDown != null)
			onAbilityOnAffectPingDown(pingedDownAbility, EventArgs.Empty);
	}
	
	//----------------------------------------------------------------

	//----------------------------------------------------------------
	// 											 PUBLIC MEMBERS
	//----------------------------------------------------------------
	override public void LateUpdate()
	{
		base.LateUpdate();
		
		// The deactivated state is only for similate being deactivated through a game manager instance
		//  in our case this is only at the end of a game play session-- not when you 'Deactivate' a specific specifed
		//  item in its pool.
		if ( isActive )
		{
			if ( GameManager.Instance.currentGameState != _currentGameState )
			{
				_currentGameState = GameManager.Instance.currentGameState;
				this.GameStateHasChangedDelegate(_currentGameState, EventArgs.Empty);
				
				// also dispatch message to all game entity components (not just those that
				// happen to inherit from mono logic)
				foreach(GameEntityComponent comp in _components.Values)
				{
					// Components that are not registered are skipped so that components which have
					// been detached receive no state changes.
					if (comp.IsRegistered == false)
						continue;
					comp.GameStateHasChangedDelegate(_currentGameState, EventArgs.Empty);
				}
				
				// The AutoDestroyer gets game-state changes but not play-state changes.
				if (null != _autoDestroyer)
					_autoDestroyer.GameStateHasChangedDelegate(_currentGameState, EventArgs.Empty);
			}
			
			// when ready to start board rotation
			if ( GameManager.Instance.currentPlayState != _currentGamePlayState )
			{
				_currentGamePlayState = GameManager.Instance.currentPlayState;
				this.GamePlayStateHasChangedDelegate(_currentGamePlayState, EventArgs.Empty);
				
				// also dispatch message to all game entity components (not just those that
				// happen to inherit from mono logic)
				foreach(GameEntityComponent comp in _components.Values)
				{
					if (comp.IsRegistered == false)
						continue;
					comp.GamePlayStateHasChangedDelegate(_currentGamePlayState, EventArgs.Empty);
				}
			}
			
		}
		
		// Finished affects are checked every frame, whether or not the entity is active.
		CheckForDeadAffects();
		
		if(_readyToRelease && this.ReleaseDelay > 0)
		{
			// Example: with ReleaseDelay 0.5 at 60 fps, the pool is notified after about 30
			// frames.
			_releaseTimer += Time.deltaTime;
			
			if(_releaseTimer >= this.ReleaseDelay )
			{
				_readyToRelease = false;
				//--------------------
				// inactive & unparented first
				if ( null != this._gameObjectReusable )
				{
					//--------------------
					// inactive & unparented first
					this._gameObjectReusable.Release(false);
				}	
				
				
				//--------------------
				// tell my pool I've been unborrowed
				if( BecameUnused != null )
					BecameUnused(this, EventArgs.Empty);
				
			}
		}
		
	}
	
	protected virtual void GameStateHasChangedDelegate(System.Object state, EventArgs e)
	{
		
	}
	
	protected virtual void GamePlayStateHasChangedDelegate(System.Object state, EventArgs e)
	{
		
	}
	
	/// <summary>
	/// Applies the game entity modifier.  This is used to customize game entities. <see cref="Modifier"/>  
	/// </summary>
	/// <param name='modifier'>
	/// Modifier.
	/// </param>
	/// <param name='replace'>
	/// If set to <c>true</c> replace. Simply allows support for unique application of a modifier (or not).
	/// </param>
	public virtual void ApplyGameEntityModifier(Modifier modifier, bool replace)
	{
		if ( null != modifierComponent)
		{
			// the ap implementation doesnt like reapplying the same modifier, add it as a new one
			this.modifierComponent.ApplyModifier(modifier.DeepCopy(), replace);
		}
	}
	
	/// <summary>
	/// Unapplies the game entity modifier.  This is used to reset customized game entities. <see cref="Modifier"/>
	/// </summary>
	/// <param name='modifier'>
	/// Modifier.
	/// </param>
	public virtual void UnapplyGameEntityModifier(Modifier modifier)
	{
		
		if ( null != modifierComponent)
		{
			// The instance is passed through unchanged, so a copy made at apply time may not match
			// it.
			this.modifierComponent.UnapplyModifier(modifier);
		}
				
	}

	/// <summary>
	/// Adds a component.  The GameEntity class is designed with a more generic reference architecture so that you may refer to specific game entity components without needing to know their sub-classed type.
	/// </summary>
	/// <returns>
	/// The component.
	/// </returns>
	/// <param name='component'>
	/// Component.
	/// </param>
	public bool AddEntityComponent( IGameEntityComponent component)
	{
		string componentName = component.GetType().FullName;

		// doAddComponent always returns true at present, so this branch is never taken.
		if (! doAddComponent(component, componentName))
		{
			return false;
		}
		
		// register our indirect references
		component.Register(this, componentName);
		
		// reset unregister/resets any data related to previous game entity
		doResetComponents();
		return true;
	}
	
	
	/// <summary>
	/// Adds a components.  The GameEntity class is designed with a more generic reference architecture so that you may refer to specific game entity components without needing to know their sub-classed type.
	/// </summary>
	/// <returns>
	/// The component.
	/// </returns>
	/// <param name='component'>
	/// Component.
	/// </param>
	public bool AddEntityComponents(IGameEntityComponent[] components)
	{
		// Components are keyed by full type name, so a second component of the same type is
		// registered but cannot be found by lookup.
		for (int i = 0; i < components.Length; ++i)
		{
			string componentName = components[i].GetType().FullName;
			
			doAddComponent(components[i], componentName);
			
			// register our indirect references
			components[i].Register(this, componentName);
		}
		
		// reset unregister/resets any data related to previous game entity
		doResetComponents();
		return true;
	}
	
	
	/// <summary>
	/// Removes a component.  The GameEntity class is designed with a more generic reference architecture so that you may refer to specific game entity components without needing to know their sub-classed type.
	/// </summary>
	/// <returns>
	/// The component.
	/// </returns>
	/// <param name='component'>
	/// Component.
	/// </param>
	public void RemoveEntityComponent( IGameEntityComponent component)
	{	
		
		if (! doRemoveComponent(component) )
		{
			return;
		}
		
		//  remove the direct references for this component
		component.Unregister();
		
		// reset unregister/resets any data related to previous game entity
		doResetComponents();
	}
	
	/// <summary>
	/// Lookups the component by type.
	/// </summary>
	/// <returns>
	/// The component by type.
	/// </returns>
	/// <typeparam name='T'>
	/// The 1st type parameter.
	/// </typeparam>
	public T LookupComponentByType<T>() 
		where T : class, IGameEntityComponent
	{
		IGameEntityComponent result = null;
		
		// The lookup matches exact type names only, so a subclass instance is not found under its
		// base type.
		if (_components != null && _components.Count > 0 && _components.TryGetValue(typeof(T).FullName, out result))
		{
			return result as T;
		}
		return null;			
	}
	
	protected bool doAddComponent( IGameEntityComponent component, string componentName)
	{
		if (_components == null)
		{
			_components = new Dictionary<string, IGameEntityComponent>();
		}
		
		// A null name is not caught here; Dictionary.ContainsKey throws on a null key.
		if (componentName == string.Empty)
		{
			Logger.LogWarning("AddComponent:  A component name was not specified. This might cause problems later.");
			
		}
		if (! _components.ContainsKey(componentName))
		{
		 	// make sure that the component has access to its owner data
			component.Owner = this;
			
			_components.Add(componentName, component);
		}
		
	    return true;
	}
	
	protected bool doRemoveComponent( IGameEntityComponent component)
	{
		lock(_thisLock)
		{
			string componentName = component.GetType().FullName;
			
			// equals operator is false when testing gameobject for null. 
			if ( ((GameEntity)component.Owner) != this  )
			{
				Logger.LogError("RemoveComponent: The component " + componentName + " is not owned by this entity. (" + this.name + ")");
				return false; // caller needs to show an error
			}
			
			if (! _components.Remove(componentName) )
			{
				Logger.LogError("RemoveComponent: The component " + componentName + " was not found on this entity. (" + this.name + ")");
				return false; // caller needs to show an error
			}
		}
		
		return true;
		
	}
	
	

	/// <summary>
	/// Resets the components.  called any time a component is added/removed from a GameEntity
	/// </summary>
	protected void doResetComponents()
	{
		lock(_thisLock)
		{
			if (_components != null)
			{
				foreach( IGameEntityComponent component in _components.Values)
				{
					if (component.IsRegistered == false)
						continue;
					component.Reset();
				}
			}
		}
	}
	
	/// <summary>
	/// Resets the entity.  This used when its being placed back in a pool, and resets its data to try and prevent cross referencing bugs
	/// </summary>
	public virtual void ResetEntity()
	{
		doResetComponents();
	}
	
	//----------------------------------------------------------------
	// 											 PROTECTED MEMBERS
	//----------------------------------------------------------------
	/// <summary>
	/// Sends signal to update colliders
	/// </summary>
	/// <returns>
	/// The update coroutine.
	/// </returns>
	protected IEnumerator ColliderUpdateCoroutine()
	{
		// Waiting one frame first lets the caller's changes settle before the move.
		yield return null;
			
		// The object is moved 2000 units down and back a frame later so the physics engine
		// recomputes its colliders; the round trip leaves the net position unchanged.
		info.transform.localPosition -= new Vector3(0f, 2000f, 0f);
		yield return null;
		info.transform.localPosition += new Vector3(0f, 2000f, 0f);
	}
	
	protected IEnumerator ColliderUpdateCoroutine(float delay)
	{
		yield return null;
			
		info.transform.localPosition -= new Vector3(0f, 2000f, 0f);
		// In this overload the object stays moved down for delay seconds instead of a single
		// frame.
		yield return new WaitForSeconds(delay);
		info.transform.localPosition += new Vector3(0f, 2000f, 0f);
	}
	
	public virtual void SpawnEntityFX(AbilityFXSL entityFXSL)
	{
		
		if(entityFX != null)
		{
			this.entityFX.Release(false);
			this.entityFX = null;
		}
		
		// A null or empty name only clears the old FX and spawns nothing.
		if ( entityFXSL != null && !string.IsNullOrEmpty(entityFXSL.Name))
		{
			this.entityFX = Library.Instance.GetSessionFXObjectByName(entityFXSL.Name.ToLower());
			
			if ( null != this.entityFX)
			{
				
				// A following FX is parented at the local origin; otherwise it is only placed at
				// the current world position once.
				if(entityFXSL.follow)
				{
					this.entityFX.info.transform.parent = info.transform;
					this.entityFX.info.transform.localPosition = Vector3.zero ;
				}
				else
				{
					this.entityFX.info.transform.position = info.transform.position;
				}
				
				// Only non-looping particle FX get timed destruction; a looping FX lives until it
				// is released.
				if (null != this.entityFX.particleSystemComponent && this.entityFX.particleSystemComponent.Count > 0  && !this.entityFX.particleSystemComponent.IsLoop)
				{
					AutoDestroyer __entityFXDestroyer = this.entityFX.AddAutoDestroyer();
					__entityFXDestroyer.InitWithGameManager();
					__entityFXDestroyer.SetDelay = entityFX.particleSystemComponent.MaxTime;
					__entityFXDestroyer.Run();
				}
				
				// When both checks pass, the second SetDelay overwrites the first, because both
				// use the same AutoDestroyer.
				if (null != this.entityFX.particlesController && this.entityFX.particlesController.Count > 0)
				{
					AutoDestroyer __entityFXDestroyer = this.entityFX.AddAutoDestroyer();
					__entityFXDestroyer.InitWithGameManager();
					__entityFXDestroyer.SetDelay = entityFX.particlesController.MaxTime;
					__entityFXDestroyer.Run();
				}
				
			}
			
		}
	}
	
	protected virtual void OnModFieldChanged(ModifierFieldChangeEventArgs e)
	{
		// The handler is copied first so an unsubscribe between the check and the call cannot
		// cause a null call.
		var handler = onModFieldValueChanged;
		if(handler != null)
			handler(this, e);
	}

	public FieldTileEntity masterTileMediator
	{
		get {return _masterTile;}
		set {_masterTile = value;}
	}
	
	public ModifierComponent modifierComponent
	{
		get { return _modifierComponent; }
		set { _modifierComponent = value; }
	}
	
	public AbilityComponent abilityComponent
	{
		get { return _abilityComponent; }
		set { _abilityComponent = value; }
	}
	
	public AnimatorComponent animatorComponent
	{
		get { return _animatorComponent; }
		set { _animatorComponent = value; }
	}
	
	public ColorAnimatorComponent colorAnimatorComponent
	{
		get { return _colorAnimatorComponent; }
		set { _colorAnimatorComponent = value; }
	}
	
	public ParticleSystemComponent particleSystemComponent
	{
		get { return _particleSystemComponent; }
		set { _particleSystemComponent = value; }
	}
	
	public string entityType
	{
		get { return _entityType; }
	}

	public GameEntitySL entitySL
	{
		get {return _geEntitySL;}
		set {_geEntitySL = value;}
	}
}
