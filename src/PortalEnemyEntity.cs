/*
 * Ties a portal enemy to the demon totems that exist when its spawn animation ends, and kills the
 * portal once they are all gone. When the spawn animation finishes, it scans the enemy pool for
 * totems whose death event is the demon-totem one and gives each a line effect drawn from the
 * portal to that totem. Two global events drive the rest: one totem's death releases that totem's
 * effect, and the all-totems-dead event makes the portal die. The handlers are registered in Awake
 * and removed on a losing game state or on destroy.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;

public class PortalEnemyEntity : BaseEnemyEntity
{
	/// <summary>
	/// Totems found by the scan. This list is cleared only when the portal dies, not when a single
	/// totem dies.
	/// </summary>
	private List<BaseEnemyEntity> _demonTotemsList;
	private Dictionary<BaseEnemyEntity, LineRenderer> _lineRenderers;
	/// <summary>
	/// Effect object per totem, kept so OnDemonTotemDead can release it. Entries are added to this
	/// map and to the line renderer map together.
	/// </summary>
	private Dictionary<BaseEnemyEntity, GameEntity> _fxByTotem;
	
    private GameEntity _fx;

	public override void Awake()
	{
		base.Awake();
		
		GlobalEventManager.Instance.AddEventHandler(GameEntityEvents.ALL_DEMON_TOTEM_DEAD, this.OnAllDemonTotemDead);
		GlobalEventManager.Instance.AddEventHandler(GameEntityEvents.DEMON_TOTEM_DIE, this.OnDemonTotemDead);
		
		_demonTotemsList = new List<BaseEnemyEntity>();
		_lineRenderers = new Dictionary<BaseEnemyEntity, LineRenderer>();
		_fxByTotem = new Dictionary<BaseEnemyEntity, GameEntity>();
	}
	
	protected override void SpawnAnimAnimationEnded()
	{
		base.SpawnAnimAnimationEnded();
		
		// The scan runs only while no lines are tracked, so a repeated call does not add the same
		// totem twice, which Dictionary.Add would reject with an exception.
		if(_lineRenderers.Count == 0)
		{
			BaseEnemyEntity[] entities = WavesManager.Instance.EnemyPool.AllObjects;
			for (int i = 0; i < entities.Length; i++)
			{
				BaseEnemyEntity entity = entities[i];
				// A totem qualifies only if it has an OnDie event whose text equals the
				// demon-totem death event name. The null checks stop the text read on enemies that
				// have no events.
				if ((entity.entitySL.type != null) && (entity.entitySL.type == GameEntityTypes.Totems) &&
					entity.entitySL.entityEvents != null && (entity.entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnDie) != null) &&
					entity.entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnDie).text == GameEntityEvents.DEMON_TOTEM_DIE) 
				{
					_demonTotemsList.Add(entity);

                    // create fx
                    _fx = Library.Instance.GetSessionFXObjectByName("demon_totem_fx");
				
                    if ( _fx != null) 
					{
                        _fx.info.transform.position = Vector3.zero;
                        LineRenderer line = _fx.GetComponent<LineRenderer>();

                        // Each end point is the entity position plus its mesh offset, so the line
                        // joins the visible meshes. The points are set once here, and nothing in
                        // this class moves them later.
                        Vector3 position = this.info.transform.position;
                        position += this.moveComponent.meshOffsetVector;
                        line.SetPosition(0, position);

                        position = entity.info.transform.position;
                        position += entity.moveComponent.meshOffsetVector;
                        line.SetPosition(1, position);
                        
                        _lineRenderers.Add(entity, line);
                        _fxByTotem.Add(entity, _fx);
                    }
				}
			}
		}
	}
	
	protected override void GameStateHasChangedDelegate(object state, EventArgs e)
	{
		if((GameStates)state == GameStates.Lose)
		{
			GlobalEventManager.Instance.RemoveEventHandler(GameEntityEvents.ALL_DEMON_TOTEM_DEAD, this.OnAllDemonTotemDead);
			GlobalEventManager.Instance.RemoveEventHandler(GameEntityEvents.DEMON_TOTEM_DIE, this.OnDemonTotemDead);
        }
	}
	
	//---------------------------------------------------------------------------------------------
	public void OnDemonTotemDead(object sender, EventArgs e)
	{
		if (sender is BaseEnemyEntity)
		{
			if (_lineRenderers.ContainsKey((BaseEnemyEntity) sender))
			{
				// A sender that was never tracked leaves both maps unchanged.
				_lineRenderers.Remove((BaseEnemyEntity) sender);
			}

			GameEntity totemFx;
			if (_fxByTotem.TryGetValue((BaseEnemyEntity) sender, out totemFx)) {
				if (totemFx != null) {
					totemFx.Release(false);
				}
				_fxByTotem.Remove((BaseEnemyEntity) sender);
			}
		}
	}
	//---------------------------------------------------------------------------------------------
	public void OnAllDemonTotemDead(object sender, EventArgs e)
	{
		Die();
        _demonTotemsList.Clear();
	}
	
	void OnDestroy() 
	{
		// The manager instance is checked because it may already be gone during teardown.
		if(GlobalEventManager.Instance != null)
		{
			GlobalEventManager.Instance.RemoveEventHandler(GameEntityEvents.ALL_DEMON_TOTEM_DEAD, this.OnAllDemonTotemDead);
			GlobalEventManager.Instance.RemoveEventHandler(GameEntityEvents.DEMON_TOTEM_DIE, this.OnDemonTotemDead);
		}
	}
}
