/*
 * Game-map tile that carries a modifier stack, an optional rune model and a booster from another
 * entity. Awake caches the mesh bounds and hooks modifier notifications. WarmUp then applies
 * modifiers from the tile's rune map objects and a talent, and saves that mix as the default. When
 * a decorator modifier later arrives, onModifierApplied spawns the tile's rune model, and the
 * occupied setter hides it while something stands on the tile. BoostBy and UnboostBy pass a
 * stronger booster modifier onto a tower on the tile, keep a buff effect in step with occupancy,
 * and raise onBoostEvent when a boost ends.
 */
using UnityEngine;

using com.fenbenix.td.map;
using com.fenbenix.td.core;
using com.fenbenix.td.ai;
using com.fenbenix.td.entities;
using com.fenbenix.td.affecting.modifiers;

#region Boost event
/// <summary>
/// Payload of onBoostEvent, naming the entity that boosted or stopped boosting the tile and whether
/// the tile is now boosted; UnboostBy sends it with boosted false.
/// </summary>
public class BoostedEventArgs : System.EventArgs
{
    public IGameEntity boosterOwner;
    public bool boosted;

    public BoostedEventArgs( bool boost, IGameEntity newBoosterOwner)
    {
        boosterOwner = newBoosterOwner;
        boosted = boost;
    }
}
#endregion

[RequireComponent(typeof(ModifierComponent))]
public class FieldTileEntity : MapWaypointEntity
{
    /// <summary>
    /// When true, WarmUp and onModifierApplied skip their gameplay work, and SetTileType colours
    /// the tile to show its type and objects.
    /// </summary>
    public bool editorMode = false;

	private Bounds _tileBounds;
	
	private GameObject _runeFX;

    protected bool _boosted = false;
    protected Modifier _boosterModifier = null;
    /// <summary>
    /// Owner of the stored booster; only an UnboostBy call passing this same entity clears it.
    /// </summary>
    protected IGameEntity _boosterOwner = null;
    protected GameEntity _boosterFXPrefab = null;
	
	#region property
    public event System.EventHandler onBoostEvent = null;
    public TileSL entitySL { get { return (TileSL)_geEntitySL; } set { _geEntitySL = value; } }

    public bool Boosted { get { return _boosted; } }
    public Modifier BoosterModifier { get { return _boosterModifier; } }
    public IGameEntity BoosterOwner { get { return _boosterOwner; } }
    #endregion

	override public void Awake()
	{
		base.Awake();
		_entityType = GameEntityTypes.Tile;

        // Bounds come from the shared mesh in its local space, so tileBounds does not follow the
        // tile's position or scale.
        _tileBounds = info.mesh.sharedMesh.bounds;

        // The component is looked up here only when a base class has not already set one; the
        // subscription below needs it to be non-null.
        if (null == _modifierComponent)
            _modifierComponent = LookupComponentByType<ModifierComponent>();

        _modifierComponent.onModifierApplied += onModifierApplied;
	}

    override public void WarmUp()
    {
        base.WarmUp();

        // Gameplay setup runs only outside editor mode and only when the tile has its data record.
        if (entitySL != null && !editorMode)
	    {
            //modifiers for opened fields
            if (entitySL.mapObjects != null)
            {
                foreach (MapObjectSL nextEntity in entitySL.mapObjects)
                {
                    if (nextEntity.objectType == MapObjectTypes.Rune)
                    {
                        GameEntitiesSL objects = ResourceManager.Instance.MapObjects;
                        GameEntitySL runeObj = objects.GetEntityWithName(nextEntity.name);

                        if (nextEntity != null && null != _modifierComponent && runeObj.setting != null)
                        {
                            // Each rune's modifier fields are cloned from the shared definition,
                            // looked up by the map object's name, so changes on this tile do not
                            // reach that definition.
                            modifierComponent.ApplyModifier( new Modifier( runeObj.setting.modifier.CloneFields() ), true );
                            // After this, currentModifier has a parent component, which
                            // onModifierApplied reads to tell internal modifiers apart from
                            // decorators.
                            modifierComponent.currentModifier.parentComponent = modifierComponent;
                        }
                    }
                }
            }

            //loading talent nodes modifier
            ModifierSL talentLevelModifier = BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.IncreaseKillBiuldingsBonusMoney, 0);
            // The talent modifier is fetched with index 0 and applied only if the talent system
            // returns one.
            if (talentLevelModifier != null)
            {
                modifierComponent.ApplyModifier(new Modifier(talentLevelModifier.CloneFields()), false);
            }

            // Saving runs after both the rune and talent modifiers are applied, so the saved
            // default includes both.
            modifierComponent.currentModifier.SaveToDefault();
	    }
    }

    /// <summary>
    /// Handles each modifier applied to this tile's component, in two independent cases. An
    /// internal modifier owned by an enemy or prime entity that has a Prime field forwards the
    /// tile's current Prime field, with that entity as the source. A decorator, one with no parent
    /// component, spawns the rune model if none exists yet.
    /// </summary>
    protected void onModifierApplied( Modifier modifierToApply )
    {
        if (null != modifierToApply && !editorMode)
        {
            if (modifierToApply.parentComponent != null //modifier is the owner's internal modifier - not decorator
                && ((modifierToApply.parentComponent.Owner is BaseEnemyEntity) || (modifierToApply.parentComponent.Owner is PrimeEntity)))
            {
                if (modifierToApply.HasModifierField(ModifierFieldTypes.Prime))
                    OnModFieldChanged(new ModifierFieldChangeEventArgs(modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime), (GameEntity)modifierToApply.parentComponent.Owner));
            }
            if (null == modifierToApply.parentComponent //modifier is decorator - not the internal modifier
                && null == _runeFX)
            {
                string tilename = string.Empty;
                //Find and spawn rune
                if (entitySL.mapObjects != null && entitySL.mapObjects.Length > 0)
                {
                    foreach (MapObjectSL nextEntity in entitySL.mapObjects)
                    {
                        if (nextEntity.objectType != MapObjectTypes.Rune)
                            continue;

                        tilename = nextEntity.name;

                        // The prefab comes from the library by the rune's own name; nothing below
                        // runs if instantiation yields null.
                        _runeFX = (GameObject)GameObject.Instantiate(Library.Instance.GetMapObjectByName(tilename), Vector3.zero, Quaternion.identity);
                        if (null != _runeFX)
                        {
                            // Parenting with a zero local position places the rune at the tile's
                            // origin, so it moves with the tile.
                            _runeFX.transform.parent = info.transform; //make it child of this tile
                            _runeFX.transform.localPosition = Vector3.zero;
                            GameEntity runeEntity = _runeFX.GetComponent<GameEntity>();
                            if (null != runeEntity)
                            {
                                GameEntitiesSL objects = ResourceManager.Instance.MapObjects;
                                GameEntitySL runeEntitySL = objects.GetEntityWithName(tilename);
                                // The rune entity gets the data record of the same name from
                                // ResourceManager's map object list.
                                runeEntity.entitySL = runeEntitySL;
                            }
                        }
                        // Only the first Rune map object is used; once _runeFX is set, later
                        // decorators skip this whole block.
                        break;
                    }
                }
            }
        }
    }
	
	public void SetTileType( TileTypes pTileType)
	{
        // Values above MAX are ignored: the type stays unchanged and the tile is not reactivated.
        if (pTileType > TileTypes.MAX)
            return;

        tileType = pTileType;

        // Editor colouring gives each tile type a fixed colour; GateWay keeps its current colour
        // and any other type turns black.
        if (editorMode)
        {
            switch(pTileType)
            {
                case TileTypes.Tower_earth:	base.GetComponent<Renderer>().material.color = Color.magenta; break;
                case TileTypes.Gray:		base.GetComponent<Renderer>().material.color = Color.white; break;
                case TileTypes.Tower_wood:	base.GetComponent<Renderer>().material.color = Color.green; break;
                case TileTypes.Tower_fire:	base.GetComponent<Renderer>().material.color = Color.red; break;
                case TileTypes.Tower_bio:	base.GetComponent<Renderer>().material.color = new Color(0f, 0.45f, 0.15f); break;
                case TileTypes.Tower_water:	base.GetComponent<Renderer>().material.color = Color.blue; break;
                case TileTypes.Tower_light:	base.GetComponent<Renderer>().material.color = new Color(0.34f, 0f, 0.95f); break;
                case TileTypes.Tower_magma:	base.GetComponent<Renderer>().material.color = Color.yellow; break;
                case TileTypes.Tower_sand:	base.GetComponent<Renderer>().material.color = new Color(1f, 0.55f, 0.75f); break;
                case TileTypes.GateWay: break;
                case TileTypes.Tower_ice:	base.GetComponent<Renderer>().material.color = new Color(1f, 0.65f, 0.85f); break;
                case TileTypes.Tower_metal_ice:	base.GetComponent<Renderer>().material.color = new Color(0.34f, 0.34f, 0f); break;
                case TileTypes.Tower_metal_sand: base.GetComponent<Renderer>().material.color = new Color(0.64f, 0.64f, 0f); break;
                default:					base.GetComponent<Renderer>().material.color = Color.black; break;
            }

            // Map objects override the type colour, and with several objects the last Rune, Totem
            // or BuiltTower in the array wins; for example, a Rune followed by a Totem leaves the
            // tile cyan.
            if (entitySL != null && entitySL.mapObjects != null)
            {
                foreach (MapObjectSL nextEntity in entitySL.mapObjects)
                {
                    if (nextEntity.objectType == MapObjectTypes.Rune)
                    {
                        base.GetComponent<Renderer>().material.color = Color.yellow;
                    }
                    else if(nextEntity.objectType == MapObjectTypes.Totem)
                    {
                        base.GetComponent<Renderer>().material.color = Color.cyan;
                    }
                    else if (nextEntity.objectType == MapObjectTypes.BuiltTower)
                    {
                        base.GetComponent<Renderer>().material.color = new Color(0.5f,0.0f,1.0f);
                    }
                }
            }
        }

        // The tile is activated for every accepted type, in editor and game alike.
        SetActive(true);
	}
	
	/// <summary>
	/// Method decorate owner with tile's modyfier
	/// </summary>
	/// <param name="newBoosterOwner"></param>
	/// <param name="boosterMod"></param>
    public void BoostBy(IGameEntity newBoosterOwner, Modifier boosterMod)
	{
        // Removing before adding keeps exactly one subscription, however many times BoostBy is
        // called.
        onOccupyOrRelease -= OnOccupyReleaseHandler;
        onOccupyOrRelease += OnOccupyReleaseHandler;

        // With a tower on the tile, a new booster is swapped in only when the stored one compares
        // lower; a stored booster that compares equal or greater makes the call return with
        // nothing changed.
        if (occupied && occupiedBy != null && occupiedBy is BaseTowerEntity)
		{
            if (null != _boosterModifier)
            {
                if (_boosterModifier.CompareTo(boosterMod) < 0)
                {
                    occupiedBy.UnapplyGameEntityModifier(_boosterModifier);
                    occupiedBy.ApplyGameEntityModifier(boosterMod, false);
                }
                else
                    return;
            }
            else
            {
                occupiedBy.ApplyGameEntityModifier(boosterMod, false);
            }
			
            _boosterModifier = boosterMod.DeepCopy();
            _boosterOwner = newBoosterOwner;
			
			// The buff effect is shown only when the booster is not the tower standing on this
			// tile.
			if (occupiedBy != _boosterOwner)
				SpawnBoosterFX(true);
		}

        // Without a tower the booster is only recorded, under the same rule that a stored booster
        // comparing equal or greater keeps its place.
        if (null != _boosterModifier && _boosterModifier.CompareTo(boosterMod) >= 0)
            return;

        _boosterModifier = boosterMod.DeepCopy();
        _boosterOwner = newBoosterOwner;
    }

    /// <summary>
    /// Calls from any entity other than the current booster owner do nothing and raise no event.
    /// </summary>
    public void UnboostBy(IGameEntity newBoosterOwner)
    {
        if (newBoosterOwner == _boosterOwner)
        {
            if (occupied && occupiedBy != null && occupiedBy is BaseTowerEntity)
            {
                ((BaseTowerEntity)occupiedBy).UnapplyGameEntityModifier(_boosterModifier);
            }

            _boosterModifier = null;
            _boosterOwner = null;
            
            // Releasing the effect and removing the handler means later occupy changes no longer
            // touch the buff effect.
            SpawnBoosterFX(false);
            onOccupyOrRelease -= OnOccupyReleaseHandler;

            //invoke event on target tile
            if (onBoostEvent != null)
            {
                onBoostEvent(this, new BoostedEventArgs(false, newBoosterOwner));
            }
        }
    }

    /// <summary>
    /// Ties the buff effect to occupancy: it is placed when something occupies the tile and
    /// released when the tile is freed.
    /// </summary>
    private void OnOccupyReleaseHandler(System.Object sender, System.EventArgs e)
    {
        SpawnBoosterFX(occupied);
    }

    /// <summary>
    /// Placing the effect needs a tower on the tile. The fx_buff object is fetched from the session
    /// FX library only while none is held, then moved to the tile's position. A false flag releases
    /// the held object and forgets it.
    /// </summary>
    private void SpawnBoosterFX( bool spawn )
    {
        if (spawn)
        {
            if (occupiedBy != null && ((occupiedBy as BaseTowerEntity) != null) )
            {
                if (null == _boosterFXPrefab)
                    _boosterFXPrefab = Library.Instance.GetSessionFXObjectByName("fx_buff");
                
                if (null != _boosterFXPrefab)
                {
                    _boosterFXPrefab.info.transform.position = info.transform.position;
                }
            }
        }
        else
        {
            if (null != _boosterFXPrefab)
            {
                _boosterFXPrefab.Release(false);
                _boosterFXPrefab = null;
            }
        }
    }
	
	override public void ResetEntity()
	{
		// A tower on the tile is removed before the base reset runs.
		if (occupied && occupiedBy != null && (occupiedBy as BaseTowerEntity) != null )
		{
			(occupiedBy as BaseTowerEntity).RemoveTower(true);
		}
		
		base.ResetEntity();
	}

	public Bounds tileBounds
	{
		get{ return _tileBounds; }
	}
	
	override public bool occupied
	{
		get { return _occupied; }
		set
		{
			// The base setter runs first; then, if a rune model was spawned, it is hidden while
			// the tile is occupied and shown again when the tile is freed.
			base.occupied = value;
			if (value)
			{
				if (null != _runeFX)
				{
					_runeFX.SetActive(false);
				}
			}
			else
			{
				if (null != _runeFX)
				{
					_runeFX.SetActive(true);
				}
			}
		}
	}
	
	/// <summary>
	/// True once a rune model has been spawned for this tile.
	/// </summary>
	public bool HasRune
	{
		get{ return null != _runeFX; }
	}
	
} // class FieldTileEntity
