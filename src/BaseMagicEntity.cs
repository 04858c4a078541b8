/*
 * Runs one magic effect through its life, set up from the magic settings found by magicType's
 * name. WarmUp must run before ApplyAtGameEntity, because it finds the child "Shooter" component
 * and stores the FX settings that Activate and OnShoot read. WarmUp also builds the modifiers and
 * abilities, then leaves the shooter idle. ApplyAtGameEntity stores the target and activates, and
 * Activate hands that target to the shooter, which calls OnShoot back on each shot. RemoveMagic or
 * ResetEntity stops the effects on the tile that came from the shooter, releases the FX and
 * deactivates.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils; 
using com.fenbenix.td.affecting; 

public class BaseMagicEntity : GameEntity {
	protected com.fenbenix.td.model.Card _cardItem;
	
	protected Cards _magicType;
	public Cards magicType {
		get { return _magicType; }
		set { _magicType = value; }
	}
	
	protected string _shooterType;
	public string shooterType {
		get { return _shooterType; }
		set { _shooterType = value; }
	}
	
	protected BaseMagicShooter _shooter;
	public BaseMagicShooter shooter {
		get { return _shooter; }
		set { _shooter = value; }
	}
	
	protected GameEntity _target;
	
	public BaseMagicEntity() {
	}
	
	/// <summary>
	/// The card set here is read by the shooter's WarmUp to adjust its modifier and abilities, so
	/// it has to be assigned before WarmUp.
	/// </summary>
	public com.fenbenix.td.model.Card CardItem {
		get { return _cardItem; }
		set { _cardItem = value; }
	}
	
	public override void Awake() {
    	base.Awake();   
    	_entityType = GameEntityTypes.Magic;
		
	}
	
	public override void Activate() {
	    base.Activate();
		
		if (null != particlesController) {
			particlesController.StopAll();	
		}
		
		if (null != _entityFXSL) {
			if (null != _entityFXSL.spawnFX) {
				if (!string.IsNullOrEmpty(_entityFXSL.spawnFX.Name)) {
					// The spawn FX is parented with a zero local offset so it moves with this
					// entity; with a duration of 0 it gets no auto-destroyer and stays until
					// ResetMagic releases it.
					spawnFX = Library.Instance.GetSessionFXObjectByName(_entityFXSL.spawnFX.Name);
					if (null != spawnFX) {
						spawnFX.info.transform.parent = this.info.transform;
						spawnFX.info.transform.localPosition = Vector3.zero;
						if (_entityFXSL.spawnFX.duration != 0) {
							AutoDestroyer autoDestroyer = spawnFX.AddAutoDestroyer();
							autoDestroyer.InitWithGameManager();
							autoDestroyer.SetDelay = _entityFXSL.spawnFX.duration;
							autoDestroyer.Run();
						}
					}
				}
			}
		}		
		
		// This entity's own abilities reach it through a pooled Affect that uses a fresh Modifier
		// and a clone of the ability component, with this entity as both target and source; if the
		// pool has no free object, the abilities are skipped.
		if (abilityComponent.HasAbilities()) {
			Affect affect = GameManager.Instance.AffectsPool.GetFreeObject() as Affect;
			if (null != affect) {
				affect.InitializeAffect(new Modifier(), abilityComponent.Clone(), 1);
				affect.Activate();
				affect.ApplyToEntityBy(this, this);
			}
		}
		
		if (null != _shooter) {
			// The target has to be set before the shooter's Activate, which turns the shooter to
			// face it.
			_shooter.currentTargetToShoot = _target;
			_shooter.Activate();	
		}
	}
	
	public override void Deactivate() {
    	base.Deactivate();
	}
	
	public override void WarmUp() {
	    base.WarmUp();
	    
		GameEntitiesSL entitiesOfType = ResourceManager.Instance.Magic;

		_geEntitySL = entitiesOfType.GetEntityWithName(_magicType.ToString());
		if (null != _geEntitySL)	{
			if (null != _geEntitySL.type) {
				_shooterType = _geEntitySL.type;
			}
			else {
				Logger.LogWarning("WARNING: No shooter type for tower " + _magicType.ToString());
			}
			// The settings modifier and the DecreaseMagicCooldown talent modifier are both applied
			// before SaveToDefault, so the saved default includes the talent.
			if (null != modifierComponent && null != _geEntitySL.setting && null != _geEntitySL.setting.modifier) {
				this.modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
			}
			ModifierSL mods = new ModifierSL();
			mods = BaseTalent.Instance.GetTalentModifierSL(com.fenbenix.td.core.TalentsNameTypes.DecreaseMagicCooldown, 0);
			if (mods != null) {
				this.modifierComponent.ApplyModifier(new Modifier(mods.CloneFields()), false);
			}
			this.modifierComponent.currentModifier.SaveToDefault();
			
			if (_geEntitySL != null && _geEntitySL.setting != null && _geEntitySL.setting.abilities != null)		{
				this.abilityComponent.AddAbilities(_geEntitySL.setting.abilities, true);
			}
			
			if (_geEntitySL.fx != null) {
				_entityFXSL = _geEntitySL.fx;
				if (null != _entityFXSL) {
					// Here the shoot FX object is only fetched and released at once; OnShoot
					// fetches its own instance for each shot.
					if (!string.IsNullOrEmpty(_entityFXSL.shootFX.Name)) {
						GameEntity fxPrefab = Library.Instance.GetSessionFXObjectByName(_entityFXSL.shootFX.Name);
						if (null != fxPrefab) {
							fxPrefab.Release(true);
						}
					}
				}
			}
		}
			
		// If no child named "Shooter" exists, _shooter keeps whatever it held before.
		Transform shooterT = SearchForGameObject(this.info.transform, "Shooter");
		if (shooterT) {
			_shooter = shooterT.GetComponent<BaseMagicShooter>();
		}
		if (null != _shooter) {
			_shooter.parentEntity = this;
			_shooter.WarmUp();
			// The shooter stays inactive until ApplyAtGameEntity activates it; its Deactivate also
			// deactivates this entity.
			_shooter.Deactivate();
		}
		else {
			Logger.LogWarning("Shooter not found on tower " + info.transform.name);
		}
	}
	
	/// <summary>
	/// Returns null for a null entity and this entity otherwise; only a FieldTileEntity target
	/// becomes the tile that ResetMagic clears.
	/// </summary>
	public virtual BaseMagicEntity ApplyAtGameEntity(GameEntity entity) {
		if (null == entity)	{
			return null; 
		}
		
		_target = entity;
		
		if (entity is FieldTileEntity) {
			masterTileMediator = (FieldTileEntity)entity;
		}
		
		this.Activate();
		
		return this;
	}
	
	public void OnShoot() {
		if (null != _entityFXSL) {
			if (!string.IsNullOrEmpty(_entityFXSL.shootFX.Name)) {
				// Only one shoot FX is kept at a time: the previous one is released before the
				// next is placed at the shooter's current target.
				if (null != shootFX) {
					shootFX.Release();
				}
				
				shootFX = Library.Instance.GetSessionFXObjectByName(_entityFXSL.shootFX.Name);
				
				if (null != shootFX) {
					shootFX.info.transform.position = _shooter.currentTargetToShoot.info.transform.position;
					shootFX.Activate();
					if (!string.IsNullOrEmpty(_entityFXSL.shootFX.Name)) {
						if (_entityFXSL.shootFX.duration != 0) {
							AutoDestroyer ad = shootFX.AddAutoDestroyer();
							ad.InitWithGameManager();
							ad.SetDelay = _entityFXSL.shootFX.duration;
							ad.Run();
						}
					}
				}
			}
		}
	}
	
	public void RemoveMagic() {
		// Inactive magic returns early, so a second call does nothing.
		if (!isActive) {
			return;
		}
		
		if (null != _shooter) {
			_shooter.Deactivate();
		}
		
		ResetEntity();
	}
	
	public override void ResetEntity() {
		base.ResetEntity();
		
		ResetMagic();
	}
	
	public void ResetMagic() {
		if (null != masterTileMediator) {
			if (masterTileMediator.Affects.Count > 0) {
				foreach (Affect aff in masterTileMediator.Affects) {
					// Affects are matched against the shooter because the shooter's OnHit applies
					// them with itself as the source.
					if (aff.Source == shooter) {
						aff.Deactivate();
					}
				}
			}
			masterTileMediator = null;
		}
		
		if (null != spawnFX) {
			spawnFX.Release();
			spawnFX = null;
		}
		
		if (null != _shooter) {
			_shooter.ResetEntity();
		}
		
		Deactivate();
	}
	
	protected override void GameStateHasChangedDelegate(object state, System.EventArgs e) {
    	switch ((GameStates)state) {
		case GameStates.Win:
    	case GameStates.Lose:
		// When the game is won or lost the last shoot FX is released, since no later shot would
		// replace it.
		if (null != shootFX) {
			shootFX.Release();
			shootFX = null;
		}
    		break;
    	}
    }
}
