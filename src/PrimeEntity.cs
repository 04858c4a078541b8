/*
 * Models a prime: an object that sits on a tile, can be carried off by an enemy and, once dropped,
 * walks a path back to the prime tile. WarmUp loads its settings and talent modifiers and hooks
 * the reached-finish callback. SpawnAtTile parents it under a tile at a random offset.
 * CaptureByOwner reparents it under an enemy and subscribes to that enemy's death and
 * deactivation. ReleaseFromOwner drops it and then deactivates it, starts its walk back, or
 * applies it to the home tile at once; on arrival, OnReachedFinishHandler applies its modifier to
 * the home tile.
 */
using System;
using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils;

public class PrimeEntity : GameEntity
{
	public Vector3 offsetVector;
	
	/// <summary>
	/// Carrying enemy, or null while the prime lies on a tile or walks free.
	/// </summary>
	private GameEntity _owner;
	/// <summary>
	/// Home tile from the last SpawnAtTile. Release compares the owner's node against it, and
	/// arrival applies the modifier to it.
	/// </summary>
	private FieldTileEntity _parentTile;
	private MoveByPathComponent _moveComponent;

	public PrimeEntity()
	{
	}

	#region Properties
	
	public bool IsOwned
	{
		get
		{
			// True only when an owner is set, movement is off and the transform has a parent.
			return ((_owner != null) && !_moveComponent.isAbleToMove && info.transform.parent != null);
		}
	}
	
	public MoveByPathComponent moveComponent
	{
		get {
			return this._moveComponent;
		}
	}
	
	#endregion

	public override void Awake()
	{
		base.Awake();
		
		// Set before WarmUp, which looks up the settings entry by this type name.
		_entityType = "primeEntity";
		if(null == _moveComponent)
		{
			_moveComponent = LookupComponentByType<MoveByPathComponent>();
		}
	}
	
	public override void WarmUp()
	{
		base.WarmUp();
		
		GameEntitiesSL rootSL = ResourceManager.Instance.Primes;
		_geEntitySL = rootSL.GetEntityWithName(entityType);
		
		if(_geEntitySL != null)
		{
			if(null != _modifierComponent )
			{
				if(_geEntitySL != null && _geEntitySL.setting != null)
				{
					modifierComponent.ApplyModifier(new com.fenbenix.td.affecting.modifiers.Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
					modifierComponent.currentModifier.parentComponent = modifierComponent;
				}
			}
			
			com.fenbenix.td.affecting.modifiers.ModifierSL prbTalent;
			// The settings modifier is applied first and the two prime-speed talent modifiers
			// stack on top of it. SaveToDefault then stores the combined result as the default.
			prbTalent = BaseTalent.Instance.GetTalentModifierSL(com.fenbenix.td.core.TalentsNameTypes.IncreasePrimeSpeed, 0);
			if(null != prbTalent)
			{
				modifierComponent.ApplyModifier(new com.fenbenix.td.affecting.modifiers.Modifier(prbTalent.CloneFields()), false);
			}
			prbTalent = BaseTalent.Instance.GetTalentModifierSL(com.fenbenix.td.core.TalentsNameTypes.IncreaseNextWaveBonusAndPrimeSpeed, 0);
			if(null != prbTalent)
			{
				modifierComponent.ApplyModifier(new com.fenbenix.td.affecting.modifiers.Modifier(prbTalent.CloneFields()), false);
			}
			
			modifierComponent.currentModifier.SaveToDefault();
		}
		
		if(null != _moveComponent)
		{
			// Arrival is routed to OnReachedFinishHandler instead of letting the component
			// deactivate at the finish.
			_moveComponent.deactivateOnReachedFinish = false;
			_moveComponent.onReachedFinish += OnReachedFinishHandler;
		}
		if(null != info.collider)
		{
			// The collider starts off. ReleaseFromOwner is the only place in this class that turns
			// it back on.
			info.collider.enabled = false;
		}
	}
	
	/// <summary>
	/// Places the Prime at a random point on the given tile.
	/// </summary>
	/// <param name='parentTile'>Tile the Prime belongs to.</param>
	public virtual void SpawnAtTile(FieldTileEntity parentTile)
	{
		if(null != info.collider)
		{
			info.collider.enabled = false;
		}
		_parentTile = parentTile;
		info.transform.parent = parentTile.info.transform;
		// Each axis is drawn separately. With offsetVector (2, 1, 2), the local position lands in
		// x -2..2, y 0..1 and z -2..2, so y never goes below the tile.
		info.transform.localPosition = new Vector3(UnityEngine.Random.Range(-offsetVector.x, offsetVector.x), UnityEngine.Random.Range(0.0f, offsetVector.y), UnityEngine.Random.Range(-offsetVector.z, offsetVector.z));
		if(null != _moveComponent)
		{
			// Movement stays parked at the tile centre until a release starts a path.
			_moveComponent.currentPosition = parentTile.info.transform.position;
			_moveComponent.isAbleToMove = false;
		}
		
		_owner = null;
	}
	
	/// <summary>
	/// Captured by BaseEntity when it collides with Prime
	/// </summary>
	/// <param name='ownerEntity'>Entity that captures the Prime.</param>
	/// <returns>
	/// True if the Prime was captured.
	/// </returns>
	public bool CaptureByOwner(GameEntity ownerEntity)
	{
		if(null == ownerEntity)
		{
			return false;
		}
		
		BaseEnemyEntity entity = ownerEntity as BaseEnemyEntity;
		
		// Only live, active enemies with the capture flag get past these checks.
		if(!entity.isAlive || !entity.isActive)
		{
			return false;
		}
		
		if(!entity.isAbleToCapturePrime)
		{
			return false;
		}
		
		if(null != info.collider)
		{
			info.collider.enabled = false;
		}
		_owner = ownerEntity;
		info.transform.parent = ((entity.primeContainer != null) ? entity.primeContainer : entity.info.transform);
		// When the enemy's CapturedPrimeCount is above 1, the prime is scattered within ±10 on
		// each local axis so that several carried primes do not overlap. Otherwise it sits at the
		// container origin. This method does not change that count.
		if(entity.CapturedPrimeCount > 1)
		{ 
			info.transform.localPosition = new Vector3(UnityEngine.Random.Range(-10.0f, 10.0f), UnityEngine.Random.Range(-10.0f, 10.0f), UnityEngine.Random.Range(-10.0f, 10.0f));
		}
		else
		{
			info.transform.localPosition = Vector3.zero;
		}
		
		// Stops any running path coroutine so the prime does not keep walking while it is carried.
		_moveComponent.StopAllCoroutines();
	    _moveComponent.isAbleToMove = false;
		
		// Either event on the carrier drops the prime through ReleaseFromOwner, which unsubscribes
		// both handlers again.
		entity.onDie += ReleaseFromOwner;
		entity.onDeactivated += ReleaseFromOwner;
		
		entity.isCarryingPrime = true;
		
		return true;
	}
	
	//---------------------------------------------------------------------------------------------
	
	public void ReleaseFromOwner(object sender, EventArgs e)
	{
		if(null == _owner)
		{
			Logger.LogWarning("Releasing Prime with no owner assigned. WTF!!!");
			return;
		}
		
		// Unparenting comes first, so even the early-return path below leaves the prime free in
		// the scene.
		info.transform.parent = null;
			
		// For a non-enemy owner or in the Reset state, the owner is only cleared: handlers stay
		// subscribed, no path starts and the collider is left as it was.
		if(_owner as BaseEnemyEntity == 	null || GameManager.Instance.currentGameState == GameStates.Reset)
		{
			_owner = null;
			return;
		}
		
		BaseEnemyEntity entity = _owner as BaseEnemyEntity;
		entity.onDie -= ReleaseFromOwner;
		entity.onDeactivated -= ReleaseFromOwner;
		
		MoveByPathComponent compon = _owner.LookupComponentByType<MoveByPathComponent>();
		
		// There are three outcomes. If the carrier reached its finish, the prime is deactivated.
		// If the carrier is on a node other than the home tile, a one-segment path from that node
		// to the map's prime tile starts after a delay. If it is on the home tile, arrival is
		// handled at once.
		if(compon.hasReachedFinish)
		{
			_moveComponent.isAbleToMove = false;
			Deactivate();
		}
		else if(null != compon && compon.CurrentNode != null)
		{
			//if primeTile collide - don't init path
			if(compon.CurrentNode.Value != _parentTile)
			{
	    		// The path starts from where the prime was dropped, not from the tile centre.
	    		_moveComponent.currentPosition = _moveComponent.transform.position;	
	    		_moveComponent.InitPath(new PathSL[]{new PathSL(compon.CurrentNode.Value.name, MapManager.Instance.map.primeTile.name)}, 0, null);
				_moveComponent.Reset();
				_moveComponent.StartStopWithDelay(true, 1);
				
				// Only the height is snapped, to the current path node plus the mesh offset; x and
				// z stay at the drop point.
				info.transform.position = new Vector3(info.transform.position.x, 
				(_moveComponent.CurrentNode.Value.info.transform.position + _moveComponent.meshOffsetVector).y,
				info.transform.position.z);
				
				info.transform.position = new Vector3(info.transform.position.x, 
				(_moveComponent.CurrentNode.Value.info.transform.position + _moveComponent.meshOffsetVector).y,
				info.transform.position.z);
				
				
				info.transform.rotation = Quaternion.identity;
			}
			else
			{
	    		OnReachedFinishHandler(_moveComponent, EventArgs.Empty);
			}
			
			if(null != info.collider)
			{
				// The collider is re-enabled only in the node branches, which makes the prime
				// catchable again through OnTriggerEnter.
				info.collider.enabled = true;
			}
		}

		_owner = null;					
	}	
	
	protected virtual void onModifierApplied(com.fenbenix.td.affecting.modifiers.Modifier modifierToApply)
	{	
		if(modifierToApply.HasModifierField(ModifierFieldTypes.Speed))
		{
			// Reads the speed field of the current, combined modifier rather than the incoming
			// one, so stacked speed bonuses carry into moveSpeed.
			float newSpeed = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
			// The second test uses Unity's object truth check, which is false for a destroyed
			// component.
			if(null != _moveComponent && _moveComponent)
			{
				_moveComponent.moveSpeed = newSpeed;
			}
		}
	}

	protected void OnReachedFinishHandler(object sender, EventArgs e)
	{
		_moveComponent.isAbleToMove = false;
		
		// The prime's whole current modifier, talents included, is applied to the home tile.
		_parentTile.modifierComponent.ApplyModifier(modifierComponent.currentModifier, false);
	}

	public override void OnTriggerEnter(Collider collider)
    {
		base.OnTriggerEnter(collider);
		
		// Any parent, whether tile or carrier, blocks capture. Collision capture therefore works
		// only on a prime that a release has unparented.
		if(null != info.transform.parent || IsOwned)
		{
			return;
		}
		if(null != _owner)
		{
			Logger.LogWarning("Prime "+this+" is colliding someone, but it's captured already by "+_owner);
			return;
		}

        // This is created for enemies collide with primes from the PUSH stuff
        if (collider.transform != null)
        {
            BaseEnemyEntity entity = collider.transform.gameObject.GetComponent<BaseEnemyEntity>();
            if ((null != entity) && entity.isAbleToCapturePrime)
            {
                CaptureByOwner(entity);
            }
        }        
	}	
}
