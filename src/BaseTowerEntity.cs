/*
 * Runs one tower placed on a field tile. The tower owns a child shooter that does the firing, a
 * list of upgrade entities built from the shooter's settings, a range marker, a grid decal and a
 * floating UI badge. Awake finds bones, UI and grid materials, and WarmUp loads settings by tower
 * type and builds the shooter's upgrades; SpawnAtTile must then be called to occupy a tile, apply
 * rune and booster modifiers, activate the tower and play its spawn animation, whose end activates
 * the shooter. Update turns the head toward the shooter's target and sets the ready-to-shoot flag,
 * UpgradeTower walks _upgradeLevel through the upgrade list, and RemoveTower frees the tile and
 * settles the sale value before ResetEntity returns the tower to its warmed-up state.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting;
using com.fenbenix.td.utils;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.entities;
using com.fenbenix.td.entities.enchants;
using com.fenbenix.td.model;
using com.fenbenix.td.utils.render;
using UnityEngine;
using com.fenbenix.td.utils.pool;
using System.Collections.Generic;
using System;
using com.fenbenix.td.gamecenter;

/// <summary>
/// Ванильная БАШНЯ
/// Базовый класс
/// На основе него можно делать другие башни
/// </summary>
public class BaseTowerEntity : GameEntity, IEnchantable
{
   
	#region Property declaration

	/// <summary>
	/// Used two ways in Update: as degrees per frame (times Time.timeScale) for RotateTowards when
	/// the yaw gap is over 90°, and as a Slerp fraction (times deltaTime) below that.
	/// </summary>
	public float headRotateSpeed;

	/// <summary>
	/// Written by ShowArea as the opposite of its argument; the modifier handlers re-show the range
	/// area only while this is false.
	/// </summary>
	[HideInInspector]
	public bool isAreaHidden;

	[HideInInspector]
	public bool isGridHidden;

	/// <summary>
	/// The deck card behind this tower. Its EvolLevel limits how far upgrades go and its Params
	/// rewrite each upgrade's modifier and abilities, so it must be assigned before GetNextUpgrade,
	/// IsMaxUpgradeLevel or UpgradeTower run on a tower that has a shooter and remaining upgrades.
	/// </summary>
	protected Card _cardItem = null; //Ссылка на карту ДЭК
    public Card CardItem
    {
        get { return _cardItem; }
        set { _cardItem = value; }
    }
	/// <summary>
	/// Its enum name is the key WarmUp uses to find the settings entry in
	/// ResourceManager.Instance.Towers, so the name must match that entry.
	/// </summary>
	protected Cards _towerType = Cards.AOE_tower; //Тип(id) башни
	public Cards towerType
	{
		get { return _towerType; }
		set { _towerType = value; }
	}

	/// <summary>
	/// Comes from the settings entry that WarmUp loads into _geEntitySL.
	/// </summary>
	public string groupsTag
	{
		get { return _geEntitySL.groups; }
	}

	/// <summary>
	/// Filled from the settings' type in InitWithSetting; it keeps its previous value when the
	/// settings give no type.
	/// </summary>
	protected string _shooterType = ""; //Тип(id) шутера
	public string shooterType
	{
		get { return _shooterType; }
		set { _shooterType = value; }
	}

	/* Апгрейды, обязательно от первого до последнего! */
	protected List<BaseUpgradeEntity> _upgradesList = null; //Список апдейтов для башни

	/// <summary>
	/// -1 means no upgrade bought; otherwise it is the index in _upgradesList of the last applied
	/// upgrade. UpgradeTower adds one, ResetTower sets it back to -1, and GetSaleModifier counts
	/// upgrades from index 0 up to this value.
	/// </summary>
	protected int _upgradeLevel = -1;
    public int UpgradeLevel
    {
        get { return _upgradeLevel; }
    }

    /// <summary>
    /// Found in WarmUp as the child named "Shooter"; most methods check it for null and skip
    /// shooter work without it.
    /// </summary>
    private BaseShooter _shooter = null; //Ссылка на шутер
	public BaseShooter shooter
	{
		get { return _shooter; }
		set { _shooter = value; }
	}

	// Это ссылка на эффект выстрела 
	// она изменяется різными апгрейдами и енчантами т.к. мы не всегда берем этот эффект из EntitySL
	private AbilityFXSL _shootFXSL = null;

	/// <summary>
	/// Activate sets this back to true; while it is false both AbleToApplyEnchant checks refuse
	/// every enchant.
	/// </summary>
	protected bool _interactive = true; //Можно ли взаимодействовать с башней
	public bool Interactive
	{
		get { return _interactive; }
		set { _interactive = value; }
	}
    /// <summary>
    /// Taken from the tile's ModifierComponent in SpawnAtTile, applied to the shooter again after
    /// each upgrade, and dropped in RemoveTower.
    /// </summary>
    ModifierComponent _runeModifierComponent = null;
    public ModifierComponent runeModifier
    {
      get
      {
        return _runeModifierComponent;
      }
    }

	/// <summary>
	/// Смешение, испльзуется для верной установки башни на тайл, т.к. у каждой башни свой пивот
	/// </summary>
	private Vector3 _towerOffset = Vector3.zero; //смещение башни относительно масштаба

	private GCPlayer _appliedFriend; //Игрок который выбрал данную башню в друзья

	/// <summary>
	/// Yaw bone found by name under info.transform. Update turns it in world space; when it is
	/// missing the tower always counts as ready to shoot.
	/// </summary>
	private Transform _bone_rotY = null; //Трансформ поворота, на его локал ось навидится точка trunsform.position
	public Transform Bone_Y
	{
		get { return _bone_rotY; }
	}

	/// <summary>
	/// Pitch bone. Its local rotation from Awake is kept in _bone_rotXDefault and restored in
	/// Activate and ResetTower, when it tips behind the yaw bone, and eased back in LateUpdate
	/// while idle.
	/// </summary>
	private Transform _bone_rotX = null; //Трансформ наклона выстрела
	private Quaternion _bone_rotXDefault;
	

	/// <summary>
	/// Последняя точка в которую смотрим он же и наша цель
	/// </summary>
	private Vector3 _lastTargetPoint = Vector3.zero;

	private Quaternion _startBoneXVector;
	private float _startAngle = 0f;

	/// <summary>
	/// Cleared by OnEnchantDeactivated; the AbleToApplyEnchant checks compare its enchantType with
	/// the new enchant.
	/// </summary>
	protected BaseEnchantEntity _appliedEnchant = null; //Текущий внедренный объект для башни
	public BaseEnchantEntity appliedEnchant
	{
		get { return _appliedEnchant; }
		set { _appliedEnchant = value; }
	}

	/// <summary>
	/// Range marker: a Mediator added to an instantiated "placeholder_fx" object in WarmUp,
	/// parented to the tower and scaled by fire range in ShowArea.
	/// </summary>
	private Mediator _shootingArea = null; //Область покрытия башни
	/// <summary>
	/// Set when SpawnAtTile is called with freeBuilt, which also skips the money check; cleared in
	/// ResetTower.
	/// </summary>
	private bool _prebuiltTower = false; //Башня не поставленна игроком, а предрасположена ресурсмэнэджером
    public bool IsPrebuiltTower
    {
        get { return _prebuiltTower; }
    }
    
    /// <summary>
    /// The grid's own material captured in Awake; SpawnAtTile puts it back on each placement before
    /// choosing a rune material.
    /// </summary>
    private Material _defaultTowerGridMaterial = null;
    /// <summary>
    /// Holds the three decals keyed "damage", "speed" and "radius"; created in Awake only when the
    /// model has a "grid" child.
    /// </summary>
    private Dictionary<string,Material> _runeMaterials = null;
    private Material _runeTowerGridMaterial = null;
    private Renderer _towerGrid = null;
    private Animation _towerGridAnimation = null;
    
    /* UI Related variables */
    private Transform _iconsContainer = null; //Кточка в которой рендериться под-меню
    /// <summary>
    /// Badge instantiated from the "towerIcon" prefab in Awake. It stays hidden until an upgrade or
    /// enchant shows it, and Update keeps it over _iconsContainer while it is visible.
    /// </summary>
    private GameObject _towerIcon = null;
    private UISprite _upgradeSprite = null; //UI спрайт на котором текст и фон меню
    private GameEntity lockFX = null;
    private Transform _uiContainer = null; //Наш корневой объект для UI башен
	private Camera _gameCamera = null; //Камера
	private Camera _uiCamera = null; //Сцены с UI

    /// <summary>
    /// Set each Play frame by Update's yaw check and cleared by OnShoot, so after a shot it stays
    /// false until the next Update confirms the aim; read through IsReadyToShoot.
    /// </summary>
    private bool _isReadyToShoot = false; // смотрим на таргет? можно выстреливать

    /// <summary>
    /// Yaw gap in degrees below which the tower counts as aimed; InitWithSetting overrides it when
    /// the settings give a non-zero value.
    /// </summary>
    public float waitForRotationAngle = 90f;

    #endregion

    public BaseTowerEntity() : base()
	{

	}

    /// <summary>
    /// Применение модификатора, в данном случае выставлениой для тайла руны
    /// </summary>
    /// <param name="modifier">Объект модификации</param>
    /// <param name="replace">В случае если два одинаковых модификатора, решает или перезаписать или увеличить модификатор</param>
    public override void ApplyGameEntityModifier(Modifier modifier, bool replace)
    {
      // The base call changes the tower's own components; the shooter's modifier component and
      // ability component then each get a separate DeepCopy() result instead of the object passed
      // in.
      base.ApplyGameEntityModifier(modifier, replace);
      if (null != _shooter)
      {
        _shooter.modifierComponent.ApplyModifier(modifier.DeepCopy(), replace);
        _shooter.abilityComponent.ModifyAbilitiesByModifier(modifier.DeepCopy());
      }
    }

    /// <summary>
    /// Снятие модификации башни
    /// </summary>
    /// <param name="modifier">Ссылка на модификатор</param>
    public override void UnapplyGameEntityModifier(Modifier modifier)
    {
      // Reverses ApplyGameEntityModifier on the tower first and then on the shooter's two
      // components.
      base.UnapplyGameEntityModifier(modifier);
      if (null != _shooter)
      {
        _shooter.modifierComponent.UnapplyModifier(modifier);
        _shooter.abilityComponent.UnmodifyAbilitiesByModifier(modifier.DeepCopy());
      }
    }

    /// <summary>
    /// Внутрений аналог Start()
    /// Тут идет инизиализация нужных элементов
    /// </summary>
	public override void Awake()
	{
		base.Awake();
		// Set after base.Awake() so this value is the one that remains.
		_entityType = GameEntityTypes.Tower;

		// Looked up by name in the scene; if it is absent _uiContainer stays null and the badge is
		// later parented to nothing, which leaves it at the scene root.
		GameObject uiContainer = GameObject.Find("TowerIconsContainer");
		if (null != uiContainer)
		{
			_uiContainer = uiContainer.transform;
		}
		// The camera drawing the tower's layer; Update uses it to project the badge anchor into
		// viewport space.
		_gameCamera = NGUITools.FindCameraForLayer(info.gameObject.layer);
        
        // A bone missing from the model leaves its field null, and the rotation code then skips
        // that axis.
        _bone_rotY = SearchForGameObject(info.transform, BoneNames.Bone_RotY);
        _bone_rotX = SearchForGameObject(info.transform, BoneNames.Bone_RotX);
        if (null != _bone_rotX)
        {
            _bone_rotXDefault = _bone_rotX.localRotation;
        }
		_upgradesList = new List<BaseUpgradeEntity>();

		// Y and Z are swapped: a mapOffset of (1, 2, 3) becomes (1, 3, 2).
		_towerOffset = new Vector3(info.mapOffset.x, info.mapOffset.z, info.mapOffset.y);
		_iconsContainer = SearchForGameObject(info.transform, "icons_point");

		// Without an "icons_point" anchor no badge is created, so _towerIcon stays null and all
		// badge code later in the class is skipped.
		if (null == _iconsContainer)
		{
			Logger.LogWarning("WARNING: No enchant container with index for tower "+info.transform.name.ToString());
		}
		else
		{
			if (Library.Exists)
			{
				_towerIcon = Instantiate(Library.Instance.GetOthersByName("towerIcon"), Vector3.zero, Quaternion.identity) as GameObject;
				if (null != _towerIcon)
				{
			    	_towerIcon.transform.parent = _uiContainer;
					_towerIcon.transform.localPosition = Vector3.zero;
					_towerIcon.transform.localScale = Vector3.one;
				
					// The result is used without a check, so the badge prefab must have an
					// "UpgradeSprite" child with a UISprite.
					_upgradeSprite = SearchForGameObject(_towerIcon.transform, "UpgradeSprite").GetComponent<UISprite>();
					_uiCamera = NGUITools.FindCameraForLayer(_upgradeSprite.gameObject.layer);
					// Hidden at start; UpgradeTower, PlaceEnchant or a return to the None play
					// state after an upgrade show it again.
					_towerIcon.SetActive(false);
				}
			}
		}

		if (null != animatorComponent)
		{
			MeshAnimation growupAnimation = animatorComponent.GetAnimation(AnimationNames.Spawn);
			if (growupAnimation != null)
			{
				// The end of Spawn activates the shooter through GrowUpAnimationEnded; the end of
				// Despawn resets the tower through GrowDownAnimationEnded.
				growupAnimation.onAnimationDidFinish.Add(AnimationNames.Spawn, new MeshAnimation.OnAnimationDidFinishDelegate(GrowUpAnimationEnded));
			}

			MeshAnimation growDownAnimation = animatorComponent.GetAnimation(AnimationNames.Despawn);
			if (growDownAnimation != null)
			{
				growDownAnimation.onAnimationDidFinish.Add(AnimationNames.Despawn, new MeshAnimation.OnAnimationDidFinishDelegate(GrowDownAnimationEnded));
			}
		}

        Transform towerGrid = SearchForGameObject(info.transform, "grid");
        if (null != towerGrid)
        {
            _towerGrid = towerGrid.gameObject.GetComponent<Renderer>();
            _towerGridAnimation = towerGrid.gameObject.GetComponent<Animation>();
            if (null != _towerGridAnimation)
            {
                // Stopped here so the grid pulse plays only when SpawnAtTile puts a rune decal on
                // the grid.
                _towerGridAnimation.Stop();
            }
            
            // Renderer.material gives this renderer its own material instance, so the tint changes
            // made later reach only this tower's grid.
            _defaultTowerGridMaterial = _towerGrid.material;
            _runeMaterials = new Dictionary<string, Material>();
            // SpawnAtTile picks these by the tile's rune fields: Health uses "damage", FireRate
            // uses "speed", FireRange uses "radius".
            _runeMaterials.Add("damage", (Material)AssetBundleManager.Instance.Load(@"Materials/Runes/fx_rune_decal_damage",typeof(Material)));
            _runeMaterials.Add("speed", (Material)AssetBundleManager.Instance.Load(@"Materials/Runes/fx_rune_decal_speed",typeof(Material)));
            _runeMaterials.Add("radius", (Material)AssetBundleManager.Instance.Load(@"Materials/Runes/fx_rune_decal_radius",typeof(Material)));
        }
	}

    public override void Activate()
    {
        base.Activate();
        // A reused tower becomes interactive again and loses any badge left visible from its last
        // placement.
        _interactive = true;

        if (null != _towerIcon && _towerIcon.activeSelf)
        {
            _towerIcon.SetActive(false);
        }

		if (particlesController != null)
		{
			particlesController.StopAll();
		}

		// The spawn effect is parented to the tower but placed at the tile, so masterTileMediator
		// must already be set, as SpawnAtTile does before calling Activate. It is released in
		// GrowUpAnimationEnded or ResetTower.
		if (_entityFXSL != null && !string.IsNullOrEmpty(_entityFXSL.spawnFX.Name))
		{
			spawnFX = Library.Instance.GetSessionFXObjectByName(_entityFXSL.spawnFX.Name);
			if (null != spawnFX)
			{
				spawnFX.info.transform.parent = info.transform;
				spawnFX.info.transform.position = masterTileMediator.info.transform.position;
			}
		}

		// The shooter's abilities cloned for the tower's entity type are wrapped in a pooled
		// Affect with an empty Modifier and applied with the tower as both target and source.
		// Nothing happens if the pool returns no Affect or the clone list is empty.
		if(null != shooter && shooter.abilityComponent.HasAbilities())
		{
			List<IAbility> abilitiesToApply = shooter.abilityComponent.Clone(entityType,true);
			if(abilitiesToApply.Count > 0)
			{
				Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
				if (null != affect)
				{
					affect.InitializeAffect(new Modifier(),abilitiesToApply, 1);
					affect.Activate();
					affect.ApplyToEntityBy(this,this);
				}
			}
		}

        // Each activation starts with the range marker hidden and the pitch bone at rest.
        ShowArea(false);
        if (null != _bone_rotX)
        {
            _bone_rotX.localRotation = _bone_rotXDefault;
        }
    }

    /// <summary>
    /// Подготовка которую отыгрываем после создание, не после того как выбираем на поле боя
    /// </summary>
    public override void WarmUp()
    {
		base.WarmUp();
        
        if (null != animatorComponent && null != _towerGridAnimation)
        { 
            // The grid clip is removed from animatorComponent by name, so only _towerGridAnimation
            // plays the pulse, from SpawnAtTile.
            animatorComponent.RemoveAnimation(_towerGridAnimation.clip.name);
        }

        if (ResourceManager.Exists)
        {
            var sl = ResourceManager.Instance.Towers;
            // Reloads the settings by tower type on every warm-up and, when an entry exists,
            // applies them through InitWithSetting.
            _geEntitySL = sl.GetEntityWithName(_towerType.ToString());
            if (_geEntitySL != null)
            {
                InitWithSetting(_geEntitySL);
            }
        }

        // Shoot effect lookup order: the tower's own FX settings first, then the shooter's. It is
        // skipped when an upgrade has already set one, and OnShoot repeats it. _shooter is
        // assigned only further down, so here it holds whatever an earlier WarmUp found.
        if (_shootFXSL == null)
        {
            if (_entityFXSL != null && _entityFXSL.shootFX != null)
            {
                _shootFXSL = _entityFXSL.shootFX;
            }
            else if (null != shooter && null != shooter.entitySL.setting.fx)
            {
                _shootFXSL =  shooter.entitySL.setting.fx.shootFX;
            }
        }

        // Takes one instance of the shoot effect through the session pool, gives it an
        // auto-destroyer, puts it on the free list and releases it. shootFX is then cleared, so
        // OnShoot fetches its own instance.
        if (_shootFXSL != null && !string.IsNullOrEmpty(_shootFXSL.Name))
        {
            shootFX = Library.Instance.PoolSessionFXObjectByName(_shootFXSL.Name.ToLower());
            if (shootFX != null)
            {
				shootFX.AddAutoDestroyer();
				Library.Instance.SessionFXPool.AddFree(shootFX);
                shootFX.Release(true);
                shootFX = null;
            }
        }

        Transform ShooterTransform = SearchForGameObject(info.transform, "Shooter");
        // The bool cast uses Unity object truthiness, which is false for a null or destroyed
        // object.
        if ((bool)ShooterTransform)
        {
            _shooter = ShooterTransform.GetComponent<BaseShooter>();
        }
        
		if ((_shooter != null) && Library.Exists)
		{
			/* Добавление GO для зоны действия атакующего юнита */
			GameObject area = Instantiate(Library.Instance.GetFXByName("placeholder_fx"), Vector3.zero, Quaternion.identity) as GameObject;
			if (null != area)
			{
				_shootingArea = area.AddComponent<Mediator>();
				_shootingArea.info.transform.parent = info.transform;
			}
			ShowArea(false);

			/* Создание верхних уровней для башни */
			_shooter.parentTower = this;
			_shooter.WarmUp();
			if (_shooter.entitySL != null && _shooter.entitySL.upgrades != null)
			{
				// One upgrade entity per settings entry, kept in order: list index i has
				// UpgradeLevel i + 1 and is bought when _upgradeLevel goes from i - 1 to i. For
				// example the second entry sits at index 1, reports UpgradeLevel 2 and is bought
				// when _upgradeLevel becomes 1.
				for (int i = 0, imax = _shooter.entitySL.upgrades.Length; i < imax; i++)
				{
					GameObject upgrade = Instantiate(Library.Instance.GetOthersByName("upgradeEntity"), Vector3.zero, Quaternion.identity) as GameObject;
					if (null != upgrade)
					{
						BaseUpgradeEntity uolelf = upgrade.GetComponent<BaseUpgradeEntity>();
						if (null != uolelf)
						{
							uolelf.settings = _shooter.entitySL.upgrades[i];
							uolelf.Deactivate();
							uolelf.UpgradeLevel = i+1;
							uolelf.InitWithOwnerOrType(this, towerType);
							if (_shooter.entitySL.upgrades[i].modifier != null)
							{
								uolelf.modifierComponent.ApplyModifier(_shooter.entitySL.upgrades[i].modifier.GetModifier(),true);
							}
							if (_shooter.entitySL.upgrades[i].abilities != null)
							{
								uolelf.abilityComponent.AddAbilities(_shooter.entitySL.upgrades[i].abilities,true);
							}

							// The upgrade-cost talent is added on top with replace false, and
							// SaveToDefault then stores the result, talent included, as the
							// upgrade's default.
							ModifierSL towerUpgradeCost = BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.DecreaseUpgradesCost);
							if (towerUpgradeCost != null)
							{
								uolelf.modifierComponent.ApplyModifier(new Modifier(towerUpgradeCost.CloneFields()), false);
							}
							uolelf.modifierComponent.currentModifier.SaveToDefault();

							_upgradesList.Add(uolelf);
						}
					}
				}
			}

			if (null != shooter)
			{
				// Any modifier change on the shooter that carries FireRange redraws the range
				// marker at the new size.
				shooter.modifierComponent.onModifierApplied += onModifierApplied;
				shooter.modifierComponent.onModifierUnapplied += onModifierUnapplied;
			}
			
			// The shooter stays inactive until SpawnAtTile's spawn animation finishes and
			// GrowUpAnimationEnded turns it on.
			_shooter.Deactivate();
		}
		else
		{
			Logger.LogWarning("WARNING: Shooter not found on tower " + info.transform.name);
		}
    }

    /// <summary>
    /// Обновление каждый кадр
    /// </summary>
    public override void Update()
    {
        base.Update();
        // у башни есть иконка
        if (null != _towerIcon && _towerIcon.activeSelf)
        {
            // Moves the badge from world space to viewport space through the game camera, then
            // back to world space through the UI camera, with depth forced to -3 both in world
            // space and locally.
            Vector3 point = _gameCamera.WorldToViewportPoint(_iconsContainer.position);
            point = _uiCamera.ViewportToWorldPoint(point);
            point.z = -3f;
            _towerIcon.transform.position = point;
            _towerIcon.transform.localPosition = new Vector3(_towerIcon.transform.localPosition.x, _towerIcon.transform.localPosition.y, -3f);
        }

        // если не запущена иговая логика игры отключаем поворот башни.
        if (GameManager.Exists && GameManager.Instance.currentGameState != GameStates.Play)
        {
            // Outside Play the head and the ready flag stay frozen, but the badge above still
            // follows the tower.
            return;
        }
        
        float rotationDeltaTime = Time.deltaTime * headRotateSpeed;
        // поворот головы в сторону врага
        if (null != _shooter && _shooter.isActive && isActive &&_shooter.currentEnemyToShoot != null)
        {
            float lastAngleDifference = 0f;
            if (null != _bone_rotY)
            {
                // считаем угол поворота башни до враги
                Vector3 direction = _shooter.currentEnemyToShoot.info.transform.position - _bone_rotY.position;
                // Only the yaw of the look direction is kept; the rotation is rebuilt with a fixed
                // -90° about X and no roll.
                Quaternion newRotation = Quaternion.LookRotation(direction,_bone_rotY.up);
                newRotation = Quaternion.Euler(-90,newRotation.eulerAngles.y,0);
                
                // Raw Euler Y values in 0..360 are subtracted without wrapping, so 350° against
                // 10° gives 340°, not 20°.
                lastAngleDifference = Mathf.Abs(_bone_rotY.rotation.eulerAngles.y - newRotation.eulerAngles.y);
                // With the default of 90, a 60° gap makes the tower ready and a 120° gap does not.
                if (lastAngleDifference < waitForRotationAngle)
                {
                    _isReadyToShoot = true;
                }
                else
                {
                    _isReadyToShoot = false;
                }
                // Gaps of 2° or less are left alone. Above 90° the yaw bone turns by a fixed step;
                // below that Slerp closes a share of the gap, for example headRotateSpeed 5 and
                // deltaTime 0.02 close one tenth of it each frame.
                if (lastAngleDifference > 2f)
                {
                    if (lastAngleDifference > 90f)
                    {
                        _bone_rotY.rotation = Quaternion.RotateTowards(_bone_rotY.rotation, newRotation, headRotateSpeed * Time.timeScale);
    
                    }
                    else
                    {
                        _bone_rotY.rotation = Quaternion.Slerp(_bone_rotY.rotation, newRotation, rotationDeltaTime);
                    }
                }
            }
            
            if (_bone_rotY==null)
            {
                // With no yaw bone there is nothing to aim, so the tower is always ready.
                _isReadyToShoot = true;
            }
            
    
            // Pitch is adjusted only once a target point is known (a zero vector counts as
            // unknown) and the yaw gap is under 45°; without a yaw bone the gap stays 0, so this
            // test passes.
            if (null != _bone_rotX && _shooter.LastTargetPoint!=Vector3.zero &&  lastAngleDifference < 45f)
            {
                var direction = _shooter.LastTargetPoint - _bone_rotX.position;
                Vector3 relativePosition = _bone_rotX.InverseTransformDirection(direction);
                // Pitch is left alone when the target is almost side-on, that is when the cosine
                // between the bone's forward and the target direction is within ±0.1.
                float length = Vector3.Dot(_bone_rotX.forward, direction.normalized);
                if (Mathf.Abs(length)>0.1f)
                {       // сложности визуального вращения пушки вверх вниз
                    // The angle of the target in the bone's local Y/Z plane is pushed 90° further
                    // in its own sign, so 30° becomes 120° and -30° becomes -120°. LerpAngle from
                    // 0 with deltaTime 0.02 then turns the bone 2.4° about its local right axis
                    // that frame.
                    float angle = Mathf.Atan2(relativePosition.y, relativePosition.z) * Mathf.Rad2Deg;
                    float additionalRotation = (angle + ((angle > 0f) ? 1f : -1f) * 90f);
                    var x = Mathf.LerpAngle(0,additionalRotation, Time.deltaTime);
                    _bone_rotX.Rotate(Vector3.right, x);
    
                    // If the pitch bone's forward now points against the yaw bone's forward, it
                    // snaps back to its rest pose.
                    float dotVector = Vector3.Dot(_bone_rotX.forward, _bone_rotY.forward);
                    if (dotVector<0)
                    {
                        _bone_rotX.localRotation = _bone_rotXDefault;
                    }
                }
            }
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        // Idle handling runs only while the shooter is active and has no target.
        if (null != _shooter && _shooter.isActive &&  null == _shooter.currentEnemyToShoot)
        {
            if (null != _bone_rotX && null != animatorComponent)
            {
                // лерпаем дефолтный поворот пушки башни
                if (!animatorComponent.isPlaying || 
                    (animatorComponent.isPlaying && animatorComponent.currentPlaying != null && 
                    (animatorComponent.currentPlaying.playingAnimationName == AnimationNames.Idle ||
                    animatorComponent.currentPlaying.playingAnimationName == AnimationNames.Idle1 ||
                    animatorComponent.currentPlaying.playingAnimationName == AnimationNames.Idle2)))
                {
                    if (_bone_rotX.localRotation != _bone_rotXDefault)
                    {
                        _bone_rotX.localRotation = Quaternion.Slerp(_bone_rotX.localRotation, _bone_rotXDefault,  Time.deltaTime);
                    }
                }
            }

            // если есть время, меняем анимации
            if (null != animatorComponent && GameManager.Instance.currentGameState == GameStates.Play)
            {
                if (!animatorComponent.isPlaying)
                {
                    // Random.Range with int bounds leaves out the upper bound, so it gives 1..9:
                    // values 1 to 3 (one third) pick Idle2, 4 to 9 pick Idle1.
                    int randomAnimationIndex = UnityEngine.Random.Range(1, 10);
                    string animation = randomAnimationIndex <= 3 ? AnimationNames.Idle2 : AnimationNames.Idle1;
                    animatorComponent.PlayAnimationWithDelay(animation, 2);
                }
                else if (animatorComponent.currentPlaying != null && null != animatorComponent.currentPlaying.animation && animatorComponent.currentPlaying.playingAnimationName == AnimationNames.TowerShoot)
                {
                    AnimationClip towerShootClip = animatorComponent.currentPlaying.animation.GetClip(AnimationNames.TowerShoot);
                    if (null != towerShootClip && towerShootClip.wrapMode == WrapMode.Loop)
                    {
                        animatorComponent.StopAnimation(AnimationNames.TowerShoot);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same yaw test as Update but turns nothing. It is true without a yaw bone or without
    /// a target; with a yaw bone, _shooter must be set.
    /// </summary>
    public bool IsLookingAtTarget()
    {
        if (null != _bone_rotY)
        {
            if (_shooter.currentEnemyToShoot != null)
            {
                Vector3 direction = _shooter.currentEnemyToShoot.info.transform.position - _bone_rotY.position;
                Quaternion newRotation = Quaternion.LookRotation(direction,_bone_rotY.up);
                newRotation = Quaternion.Euler(-90,newRotation.eulerAngles.y,0);
            
                float lastAngleDifference = Mathf.Abs(_bone_rotY.rotation.eulerAngles.y - newRotation.eulerAngles.y);
                if (lastAngleDifference < waitForRotationAngle)
                {
                    return true;
                }
                return false;
            }
            return true;
        }
        return true;
    }
    
    /// <summary>
    /// When a change carries FireRange, ShowArea(true) recomputes the marker scale from the
    /// shooter's current range; a marker the player has hidden stays hidden.
    /// </summary>
    protected void onModifierApplied(Modifier modifierToApply)
    {
        if (null != modifierToApply)
        {
            if (modifierToApply.HasModifierField(ModifierFieldTypes.FireRange))
            {
                if (!isAreaHidden)
                {
                    ShowArea(true);
                }
            }
        }
    }

    /// <summary>
    /// Same rule as onModifierApplied for removed modifiers.
    /// </summary>
    protected void onModifierUnapplied(Modifier modifierToApply)
    {
        if (modifierToApply.HasModifierField(ModifierFieldTypes.FireRange))
        {
            if (!isAreaHidden)
            {
                ShowArea(true);
            }
        }
    }

    /// <summary>
    /// Показывает кватает ли денег на башню
    /// </summary>
    /// <returns></returns>
	public bool EnoughMoney()
	{
		// Compares the game-wide Gold value with this tower's Gold field, read as its price: 120
		// gold against a price of 100 gives true. Without a modifier the tower counts as
		// affordable. Both modifiers must hold a Gold field.
		if (null != _modifierComponent && _modifierComponent.currentModifier != null)
		{
			float moneys = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
			return (moneys >= _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
		}
		return true;
	}

    /// <summary>
    /// Вызов спрайна башни
    /// </summary>
    /// <param name="fieldTile">ссылка на поле</param>
    /// <param name="freeBuilt"></param>
    /// <returns></returns>
    public BaseTowerEntity SpawnAtTile(FieldTileEntity fieldTile, bool freeBuilt)
    {
        // A null tile gives null. A paid placement that cannot be afforded also gives null, before
        // the tile is changed.
        if (null == fieldTile) return null;

        if (!freeBuilt)
        {
			if (!EnoughMoney())
			{
				return null;
			}
        }
		else
		{
			_prebuiltTower = true;
		}

		// Plays the first sound entry named "build" and stops looking.
		if (_geEntitySL.sfx != null)
		{
			for(int i = 0;i<_geEntitySL.sfx.Length;i++)
			{
				if(_geEntitySL.sfx[i].eventName.Equals("build"))
				{
					AudioManager.Instance.PlayEvent(_geEntitySL.sfx[i],gameObject.transform);
					break;
				}
			}
		}
		// The grid gets its default material and a white tint first, so nothing from a previous
		// placement or level carries over.
		if (null != _defaultTowerGridMaterial)
        {
            _towerGrid.material = _defaultTowerGridMaterial;
        }
        if (null != _towerGrid && _towerGrid.material.HasProperty("_TintColor"))
        {
            _towerGrid.material.SetColor("_TintColor",Color.white);
        }
        // Tile and tower point at each other; RemoveTower and ResetTower clear these links.
        masterTileMediator = fieldTile;
		fieldTile.occupiedBy = this;
        fieldTile.occupied = true;
        
        info.transform.position = fieldTile.info.transform.position;

        if (null != shooter)
        {
            // The tile's ModifierComponent serves as the rune. It reaches the shooter only when it
            // has at least one field, but it stays linked either way so UpgradeTower can reapply
            // it.
            _runeModifierComponent = fieldTile.LookupComponentByType<ModifierComponent>();
            _runeModifierComponent.currentModifier.parentComponent = _runeModifierComponent;
            ModifierComponent am = shooter.LookupComponentByType<ModifierComponent>();
            AbilityComponent amAbilities = shooter.LookupComponentByType<AbilityComponent>();
            if (null != _runeModifierComponent && _runeModifierComponent.currentModifier != null && _runeModifierComponent.currentModifier.fields.Count > 0) 
            {
              if (null != am && am.currentModifier != null)
              {
                am.ApplyModifier(_runeModifierComponent.currentModifier.DeepCopy(), false);
                amAbilities.ModifyAbilitiesByModifier(_runeModifierComponent.currentModifier.DeepCopy());
                
                if (null != _defaultTowerGridMaterial && null != _runeMaterials && _runeMaterials.Count > 0)
                {
                    // The rune decal follows field priority: Health first, then FireRate, then
                    // FireRange; the first field found wins.
                    string newMaterialLocation = String.Empty;
                    if (_runeModifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Health))
                    {
                        newMaterialLocation = "damage";
                    }
                    else if (_runeModifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate))
                    {
                        newMaterialLocation = "speed";
                    }
                    else if (_runeModifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
                    {
                        newMaterialLocation = "radius";
                    }

                    if (!string.IsNullOrEmpty(newMaterialLocation))
                    {
                        // A key that is not found sets the out value to null.
                        _runeMaterials.TryGetValue(newMaterialLocation,out _runeTowerGridMaterial);
                    }
                    
                    if (null != _runeTowerGridMaterial)
                    {
                        // With a rune decal the grid pulse animation starts; RemoveTower stops it.
                        _towerGrid.material = _runeTowerGridMaterial;
                        															
                        if (null!=_towerGridAnimation)
                        {
                            _towerGridAnimation.Play();  
                        }
                         
                    }
                    else
                    {
                        _towerGrid.material = _defaultTowerGridMaterial;
                    }
                }
              }
            }
        }

        // The tile's booster goes through ApplyGameEntityModifier, so both the tower and its
        // shooter receive it.
        if (null != fieldTile.BoosterModifier)
        {
            ApplyGameEntityModifier(fieldTile.BoosterModifier, false);
        }
		Activate();

		// With an animator, the shooter waits for the Spawn animation's end callback; without one
		// it is activated straight away.
		if (null != animatorComponent)
		{
			animatorComponent.PlayAnimation(AnimationNames.Spawn);
		}else
		{
			GrowUpAnimationEnded();
		}
        return this;
    }

    /// <summary>
    /// Выстрел по башне, случается если башня стрелящая
    /// </summary>
	public void OnShoot()
    {
        // Needs a new aim check from Update before the tower counts as ready again.
        _isReadyToShoot = false;

        if (null != _shooter && null != _shooter.currentEnemyToShoot && ProfilerInstance.Exists)
        {
            ProfilerInstance.Instance.OnTowerShoot(this, _shooter.currentEnemyToShoot.waveState);
        }

		if (null != animatorComponent && animatorComponent.HasAnimation(AnimationNames.TowerShoot))
		{
			animatorComponent.PlayAnimation(AnimationNames.TowerShoot, true);		
		}
		

        // Same lookup order as WarmUp, for the case where an upgrade or RemoveTower has cleared
        // the field.
        if (null == _shootFXSL)
        {
            if (_entityFXSL != null && _entityFXSL.shootFX != null)
            {
                _shootFXSL = _entityFXSL.shootFX;
            }
            else if (null != shooter && null != shooter.entitySL.setting.fx)
            {
                _shootFXSL = shooter.entitySL.setting.fx.shootFX;
            }
        }


		if (_shootFXSL != null && null != _shooter && !string.IsNullOrEmpty(_shootFXSL.Name))
		{
			// Each shot takes a new effect from the session pool. Effects set to follow are
			// parented to the shooter at local zero, others are only placed at its position.
			shootFX = Library.Instance.GetSessionFXObjectByName(_shootFXSL.Name.ToLower());
            
			if (null != shootFX)
			{
				if (_shootFXSL.follow)
				{
					shootFX.info.transform.parent = _shooter.info.transform;
					shootFX.info.transform.localPosition = Vector3.zero;
				}
				else
				{
					shootFX.info.transform.position = _shooter.info.transform.position;
				}
				if (_shooter is BallisticShooter)
				{
					// For ballistic shooters centerControlPoint is used as the look direction;
					// other shooters pass on their own rotation.
					shootFX.info.transform.rotation = Quaternion.LookRotation(((BallisticShooter)_shooter).centerControlPoint);
				}else
				{
					shootFX.info.transform.rotation = _shooter.info.transform.rotation;
				}
                
			    // The effect is destroyed after the longest duration reported by its particle
			    // components.
			    if (null != shootFX.particleSystemComponent && shootFX.particleSystemComponent.Count > 0)
			    {
				    AutoDestroyer autoDestroyer = shootFX.AddAutoDestroyer();
				    autoDestroyer.InitWithGameManager();
				    autoDestroyer.SetDelay = shootFX.particleSystemComponent.MaxTime;
				    autoDestroyer.Run();
                }
			    
			    if (null != shootFX.particlesController && shootFX.particlesController.Count > 0)
			    {
				    AutoDestroyer autoDestroyer = shootFX.AddAutoDestroyer();
				    autoDestroyer.InitWithGameManager();
				    autoDestroyer.SetDelay =    shootFX.particlesController.MaxTime;
				    autoDestroyer.Run();
                } 
			}
		}

    }

    /// <summary>
    /// Снос башни, да к сожалению :(
    /// </summary>
    /// <param name="immediate">Будет ли проигроватся анимация удаление башни, или она мнгновенно удалиться</param>
    public void RemoveTower(bool immediate)
    {
        // An inactive tower is left alone unless immediate removal is asked for.
        if (!isActive && !immediate)
        {
            return;
        }

        #region Remove rune

        // Drops the rune link and stops the grid pulse.
        _runeModifierComponent = null;

        if (null != _towerGridAnimation)
        {
            _towerGridAnimation.Stop();
        }
        #endregion
		// The sell sound plays only when removal is not immediate, and without a transform to
		// follow.
		if (_geEntitySL.sfx != null && !immediate)
		{
			for(int i = 0;i<_geEntitySL.sfx.Length;i++)
			{
				if(_geEntitySL.sfx[i].eventName.Equals("sell"))
				{
					AudioManager.Instance.PlayEvent(_geEntitySL.sfx[i],null);
					break;
				}
			}
		}
        // Enchant removal, upgrade deactivation and badge hiding all sit under this check, so they
        // run only for models with an "icons_point" anchor.
        if (null != _iconsContainer)
        {
            if (appliedEnchant != null)
            {
                appliedEnchant.UnapplyEnchant(this);
            }
            if (null != _shooter && null != _shooter.appliedEnchant)
            {
                _shooter.appliedEnchant.UnapplyEnchant(_shooter);
            }
            // Upgrade entities are deactivated but stay in _upgradesList for the tower's next
            // placement.
            foreach (BaseUpgradeEntity upgrade in _upgradesList)
            {
                upgrade.Deactivate();
            }

            if (null != _towerIcon && _towerIcon.activeSelf)
            {
                _towerIcon.SetActive(false);
            }
        }
        
        if (masterTileMediator != null)
        {
			masterTileMediator.occupiedBy = null;
            masterTileMediator.occupied = false;
        }
        if (null != _shooter)
        {
            _shooter.Deactivate();
        }
        if (null != shootFX)
        {
            shootFX.Release(false);
        }
        shootFX = null;
        _shootFXSL = null;
        if (null!= lockFX)
        {
            lockFX.Release(false);
        }
        lockFX = null;
        // Once the game reaches Win, Lose or StageOver the sale value is not settled; otherwise
        // GetSaleModifier's result is removed from the global modifier component.
        if (null != _modifierComponent && null != _modifierComponent.currentModifier && 
            (GameManager.Instance.currentGameState != GameStates.Win && 
             GameManager.Instance.currentGameState != GameStates.Lose &&  
			 GameManager.Instance.currentGameState != GameStates.StageOver))
        {
            Modifier saleModifier = GetSaleModifier();
            if (null != saleModifier)
            {
                GameManager.Instance.modifierComponent.UnapplyModifier(saleModifier);
            }
        }
		// With a Despawn clip, ResetEntity runs later through GrowDownAnimationEnded; otherwise at
		// once. SetActive(false) runs in both cases.
		if (null != animatorComponent && animatorComponent.HasAnimation(AnimationNames.Despawn) && !immediate)			
		{
		    animatorComponent.PlayAnimation(AnimationNames.Despawn);
		}
		else
		{
			ResetEntity();
		}
        SetActive(false);
    }

    public Modifier GetSaleModifier()
    {  
        // Works on a DeepCopy so the tower's own modifier is left unchanged.
        Modifier towerModifier = _modifierComponent.currentModifier.DeepCopy();
        Modifier modifierSalePrice = null;
        // Towers listed in MapManager's TowersSoldWithoutPenalty skip the deduction. Others build
        // one percent Gold field from the "salePercent" preference, adjusted by two talents in
        // turn, and subtract it from the tower and from each bought upgrade.
        if (!MapManager.Instance.TowersSoldWithoutPenalty.Contains(this))
        {   
            modifierSalePrice = new Modifier();
            ModifierField saleField = new ModifierField();
            saleField.modType = ModifierFieldTypes.Gold;
            saleField.modValue = GlobalPreferences.Instance.GetValue("salePercent").ToFloat();
            saleField.modValue = BaseTalent.Instance.ModFloatType(saleField.modValue, TalentsNameTypes.DecreaseTowerSoldPenalty);
			saleField.modValue = BaseTalent.Instance.ModFloatType(saleField.modValue, TalentsNameTypes.DecreaseCardAndTowerSellPenalty, 1);
			saleField.valueType.type = ModifierValueTypes.isPercent;
            modifierSalePrice.AddField(saleField);
            towerModifier -= modifierSalePrice;
        }
        // Adds upgrades from index 0 up to _upgradeLevel: at -1 none are added, at 1 the entries
        // at indices 0 and 1 are.
        for (int upgradeIndex = 0; upgradeIndex <= _upgradeLevel; upgradeIndex++)
        {
            Modifier upgradeModifier = _upgradesList[upgradeIndex].modifierComponent.Clone();
            if (modifierSalePrice != null)
            {
                upgradeModifier -= modifierSalePrice;
            }
            towerModifier += upgradeModifier;
        }
        return towerModifier;
    }

    /// <summary>
    /// Отпарвить башню на следующий Upgrade
    /// </summary>
    /// <returns>true = если груст</returns>
    public bool UpgradeTower()
    {
        // Returns false and changes nothing when GetNextUpgrade finds no upgrade that is both
        // present and open.
        BaseUpgradeEntity nextUpgrade = GetNextUpgrade();
        if (null != nextUpgrade)
        {
            // The upgrade entity is reset, moved onto the tower and activated before its data is
            // read.
            nextUpgrade.ResetEntity();
            nextUpgrade.info.transform.position = info.transform.position;
            nextUpgrade.Activate();

            // An upgrade with a named shoot effect replaces the tower's; a BulletShooter likewise
            // takes a non-empty BulletType.
            if (!string.IsNullOrEmpty(nextUpgrade.ShootFXSL.Name))
            {
                _shootFXSL = nextUpgrade.ShootFXSL;
            }

            if (null != _shooter && _shooter is BulletShooter && !string.IsNullOrEmpty(nextUpgrade.BulletType))
            {
				((_shooter as BulletShooter)).bulletType = nextUpgrade.BulletType;
            }

          if (null != nextUpgrade.EntityFXSL && !string.IsNullOrEmpty(nextUpgrade.EntityFXSL.Name))
          {
            shooter.SpawnEntityFX(nextUpgrade.EntityFXSL);
          }

            // Raised before the profiler call and the play-state event, so both see the new level.
            _upgradeLevel += 1;
            if (ProfilerInstance.Exists)
            {
                ProfilerInstance.Instance.OnTowerBuild(this, masterTileMediator);
            }

          // When the upgrade's modifier has a Gold field, that modifier is applied to the
          // game-wide modifier component with replace false.
          if (null != nextUpgrade.modifierComponent && null != nextUpgrade.modifierComponent.currentModifier &&
              nextUpgrade.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Gold))
          {
            GameManager.Instance.modifierComponent.ApplyModifier(nextUpgrade.modifierComponent.currentModifier, false);
          }

          if (null != _shooter)
          {
            // A copy of the upgrade's modifier is rewritten by the card's Params and written back
            // with replace true, and its abilities are swapped for the card-affected versions.
            // This happens before InitWithEntity, so the shooter reads the adjusted values.
            Modifier upgradeModifier = nextUpgrade.modifierComponent.currentModifier.DeepCopy();
            upgradeModifier = CardItem.Params.GetModifier(upgradeModifier);

            nextUpgrade.modifierComponent.ApplyModifier(upgradeModifier, true);
            List<IAbility> upgradeAbilities = nextUpgrade.abilityComponent.Clone();
            for(int index = 0,imax = upgradeAbilities.Count; index < imax; ++index)
            {
              upgradeAbilities[index] = CardItem.Params.GetAffectedAbility(upgradeAbilities[index]);
            }
            if (upgradeAbilities.Count > 0)
            {
              nextUpgrade.abilityComponent.AddAbilities(upgradeAbilities, true);
            }
            _shooter.InitWithEntity(nextUpgrade);

                // InitWithEntity can drop earlier changes to the shooter, so the rune modifier is
                // applied again, then the tile booster.
                if (null != _runeModifierComponent && !_runeModifierComponent.isEmpty)
                {
                    _shooter.modifierComponent.EnlargeModifier(_runeModifierComponent.currentModifier);
                    _shooter.modifierComponent.ApplyModifier(_runeModifierComponent.currentModifier,false,false);
                }

                if (null != masterTileMediator && null != masterTileMediator.BoosterModifier)
                {
                    ApplyGameEntityModifier(masterTileMediator.BoosterModifier, false);
                }
            }
            // The upgrade effect is placed on the tower and auto-destroyed after a delay of 3.
            GameEntity upgradeFX = Library.Instance.GetSessionFXObjectByName("upgrade_apply_fx");
            if (null != upgradeFX)
            {
                upgradeFX.info.transform.position = info.transform.position;
                
                AutoDestroyer autoDestroyer = upgradeFX.AddAutoDestroyer();
                autoDestroyer.InitWithGameManager();
                autoDestroyer.SetDelay = 3f;
                autoDestroyer.Run();
            }

			if (_geEntitySL.sfx != null)
			{
				for(int i = 0;i<_geEntitySL.sfx.Length;i++)
				{
					if(_geEntitySL.sfx[i].eventName.Equals("upgrade"))
					{
						AudioManager.Instance.PlayEvent(_geEntitySL.sfx[i],gameObject.transform);
						break;
					}
				}
			}

      // Reports the tower type, the new level and this tower.
      GameManager.Instance.SetPlayState(GamePlayStates.UpgradeTower, new UpgradeTowerEventArgs(_towerType, _upgradeLevel, this));

            #region Sprite Upgrade Handler
            if (null != _towerIcon && null != _upgradeSprite)
            {
                if (!_towerIcon.activeSelf)
                {
                    _towerIcon.SetActive(true);
                }
                if (!_upgradeSprite.enabled)
                {
                    _upgradeSprite.enabled = true;
                }

                // The badge image follows the level: level 0 uses "Session_GUI_upgrade1", level 1
                // uses "Session_GUI_upgrade2".
                _upgradeSprite.spriteName = "Session_GUI_upgrade" + (_upgradeLevel + 1);
            }
            #endregion
            
            #region Tower Grid

            if (null != _towerGrid && _towerGrid.material.HasProperty("_TintColor"))
            {
                // Grid tint by level: 0 gives yellow (1, 1, 0), 1 gives orange (1, 0.33, 0);
                // higher levels keep the last tint.
                if (_upgradeLevel == 0)
                {
                    _towerGrid.material.SetColor("_TintColor",new Color(1,1,0));
                }
                else if (_upgradeLevel == 1)
                {
                    _towerGrid.material.SetColor("_TintColor",new Color(1,0.33f,0));
                }
            }

            #endregion

            if (null != _upgradeSprite)
            {
                _upgradeSprite.MakePixelPerfect ();
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Получажем следующий GameObject через Upgrade башни
    /// </summary>
    /// <returns>Следующий апгрейд через который можно пройти</returns>
    public BaseUpgradeEntity GetNextUpgrade()
    {
        // No upgrade without a shooter, without entries, or at the last entry: with 3 entries and
        // level 2, 2 + 1 >= 3 gives null.
        if (null == _shooter) return null;
        if (null == _upgradesList) return null;
        if (_upgradesList.Count <= 0) return null;
        if (_upgradeLevel + 1 >= _upgradesList.Count) return null;
        
        // For example, with EvolLevel 3, levels -1 and 0 can upgrade (2 > 0, 2 > 1), but level 1
        // cannot (2 > 2 is false).
        bool nextLevelOpen = (CardItem.EvolLevel - 1) > _upgradeLevel + 1;
        if (!nextLevelOpen) return null;
        return _upgradesList[_upgradeLevel + 1];
    }

    /// <summary>
    /// Инициализируем башню через настройки
    /// </summary>
    /// <param name="setting"></param>
	public void InitWithSetting(GameEntitySL setting)
	{
	  // Callers pass _geEntitySL. The shooter type and FX come from setting, while the modifier
	  // and abilities are read from _geEntitySL.
	  if (null != setting)
	  {
	    if (null != setting.type)
	    {
	      _shooterType = setting.type;
	    }
	    else
	    {
		Logger.LogWarning("WARNING: No shooter type for tower " + _towerType.ToString());
	    }

		if (null != modifierComponent && null != _geEntitySL.setting && null!=setting.setting.modifier)
		{
			// The settings' base modifier replaces the current one, the tower-price talent goes on
			// top with replace false, and SaveToDefault stores that sum as the default.
			modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
		}

		ModifierSL towerSellToPartyPrice = BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.DecreaseTowerPrice);
		if (towerSellToPartyPrice != null)
		{
			modifierComponent.ApplyModifier(new Modifier(towerSellToPartyPrice.CloneFields()), false);
		}
		modifierComponent.currentModifier.SaveToDefault();


	    if (null != setting.setting && null != _geEntitySL.setting.abilities)
	    {
	      abilityComponent.AddAbilities(_geEntitySL.setting.abilities, true);
	    }

        #region EntityFXSL
        // FX settings are taken only when none are set yet, so FX assigned earlier stay.
        if (null != setting.fx && _entityFXSL == null)
		{
			_entityFXSL = setting.fx;
        }
        #endregion
        // A value of zero in the settings keeps the current angle.
        if (entitySL.waitForRotationAngle!=0)
        {
            waitForRotationAngle = entitySL.waitForRotationAngle;
        }
	  }
	}

    /// <summary>
    /// Инициализируем примарну башню через тип и овнера, с которым берем модификации и абилки
    /// </summary>
    /// <param name="entity"></param>
    public void InitWithEntity(GameEntity entity)
    {
      // Copies the other entity's current modifier with replace true, then adds clones of its
      // abilities when it has any.
      InitWithModifier(entity.modifierComponent.currentModifier.DeepCopy());

      if(null != entity && entity.abilityComponent.Abilities.Count > 0)
      {        
        _abilityComponent.AddAbilities(entity.abilityComponent.Clone(), true);
      }
    }

    /// <summary>
    /// Наложения апгрейда
    /// </summary>
    /// <param name="modifier"></param>
    public void InitWithModifier(Modifier modifier)
    {
      // A null modifier changes nothing.
      if (null != modifier)
      {
        _modifierComponent.ApplyModifier(modifier, true);
      }
    }

    /// <summary>
    /// Максимальный апгрейд
    /// </summary>
    public bool IsMaxUpgradeLevel()
    {
        // Checks the same conditions as GetNextUpgrade and returns true exactly when it would
        // return null.
        if (null == _upgradesList) return true;
        if (null == _shooter) return true;

        if (_upgradesList.Count <= 0) return true;

        if (_upgradeLevel + 1 >= _upgradesList.Count) return true;

        bool nextLevelOpen = (CardItem.EvolLevel - 1) > _upgradeLevel + 1;
        if (!nextLevelOpen) return true;
        
        return false;
    }

    /// <summary>
    /// Колбек когда если анимация роста заканчилась
    /// </summary>
    public void GrowUpAnimationEnded()
	{
		if (_shooter != null)
        {
            // The end of the spawn animation, or SpawnAtTile directly when there is no animator,
            // is the point where the shooter starts working.
            _shooter.Activate();
        }
        if (null != spawnFX)
        {
            spawnFX.Release(false);
        }
        spawnFX = null;

		// On levels that block building, a lock effect is attached to the tower at its tile;
		// RemoveTower releases it.
		if(LevelManager.Instance.CurrentLevel.LevelSL.blockBuild)
		{
		    lockFX = Library.Instance.GetSessionFXObjectByName("towerlockfx");
            if (null != lockFX)
            {
                lockFX.info.transform.parent = info.transform;
                lockFX.info.transform.position = masterTileMediator.info.transform.position;
            }
		}
	}

    /// <summary>
    /// Колбек когда анимация уменьшения закончилась
    /// </summary>
    public void GrowDownAnimationEnded()
    {
        // Called from the Despawn end callback registered in Awake.
        ResetEntity();
    }

    /// <summary>
    /// Ресетит Entity
    /// </summary>
    public override void ResetEntity()
    {
        // Runs the base reset, applies the settings again and clears the tower's tile, effects and
        // level through ResetTower.
        base.ResetEntity();
        InitWithSetting(_geEntitySL);
        ResetTower();
    }

    public void ResetTower()
    {
        // The tile is reset as well as unlinked.
        if (null != masterTileMediator)
        {
            masterTileMediator.ResetEntity();
            masterTileMediator = null;
        }
        if (null != _bone_rotX)
        {
            _bone_rotX.localRotation = _bone_rotXDefault;
        }

        if (null != spawnFX)
        {
            spawnFX.Release(false);
        }
        spawnFX = null;
        if (null != shootFX)
        {
            shootFX.Release(false);
        }
        shootFX = null;
        // Back to no upgrades and not prebuilt, then deactivated.
        _upgradeLevel = -1;
        _prebuiltTower = false;
        Deactivate();
    }
    
    /// <summary>
    /// Спрятать или отрыть атакующую зону башни
    /// </summary>
    /// <param name="show"></param>
    public void ShowArea(bool show)
    {
        // Does nothing without a shooter; isAreaHidden is updated only when the marker exists.
        if (null == _shooter) return;
        if (null != _shootingArea)
        {
            if (!show)
            {
                _shootingArea.Deactivate();
            }
            else
            {
                _shootingArea.Activate();
            }
            isAreaHidden = !show;
            if (show && _shooter.modifierComponent.currentModifier != null)
            {
                // The marker is scaled on X and Z by FireRange times Constants.AREA_SCALE_FACTOR
                // and kept at 1 on Y; a range of 4 gives (4 × factor, 1, 4 × factor).
                float fireRange = _shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue * Constants.AREA_SCALE_FACTOR;
                _shootingArea.info.transform.localScale = new Vector3(fireRange, 1, fireRange);
            }
        }
    }

    /// <summary>
    /// Прикрепить энчант к башне
    /// </summary>
    /// <param name="ecnhant"></param>
    public void PlaceEnchant(BaseEnchantEntity ecnhant)
    {
		if (null == ecnhant) return;
        // Listens for the enchant's deactivation so the references are cleared when it ends.
        ecnhant.onDeactivated += OnEnchantDeactivated;
        
        if (null != _towerIcon && null != _upgradeSprite)
        {
            if (!_towerIcon.activeSelf)
            {
                _towerIcon.SetActive(true);
            }
            
            // The badge shows only the enchant until the first upgrade; after that it shows the
            // upgrade image for the current level.
            if (_upgradeLevel < 0)
            {
                _upgradeSprite.enabled = false;
            }
            else
            {
                _upgradeSprite.enabled = true;
                _upgradeSprite.spriteName = "Session_GUI_upgrade" + (_upgradeLevel + 1);
                _upgradeSprite.MakePixelPerfect();
            }
        }
    }
    
    void OnEnchantDeactivated(object sender, EventArgs e)
    {
        // Unsubscribes, then clears both the tower's and the shooter's enchant references.
        if (null != sender)
        {
            ((BaseEnchantEntity) sender).onDeactivated -= OnEnchantDeactivated;
        }
        appliedEnchant = null;
        if (null != _shooter && null != _shooter.appliedEnchant)
        {
            _shooter.appliedEnchant = null;
        }
    }

    protected override void GameStateHasChangedDelegate(object state, EventArgs e)
    {
        GameStates gs = (GameStates)state;
		// The badge is hidden when the stage ends.
		if (gs == GameStates.StageOver)
        {
            if (null != _towerIcon && _towerIcon.activeSelf)
            {
                _towerIcon.SetActive(false);
            }
        }
    }
    
    protected override void GamePlayStateHasChangedDelegate(object state, EventArgs e)
    {
        GamePlayStates gs = (GamePlayStates)state;
        // Building hides the badge; a return to None shows it again only for upgraded towers.
        if (gs == GamePlayStates.BuildingTower)
        {
            if (null != _towerIcon && _towerIcon.activeSelf)
            {
                _towerIcon.SetActive(false);
            }
        }
        else if (gs == GamePlayStates.None)
        {
            if (null != _towerIcon && _upgradeLevel> -1 && !_towerIcon.activeSelf)
            {
                _towerIcon.SetActive(true);
            }
        }
    }

    /// <summary>
    /// A non-interactive tower refuses every enchant; a tower without an enchant accepts any;
    /// otherwise only a different type is accepted, so type X on a tower already holding X gives
    /// false.
    /// </summary>
    public bool AbleToApplyEnchantWithType(Cards enchantType)
    {
        if (!Interactive) return false;
        if (_appliedEnchant == null) return true;
        return (_appliedEnchant.enchantType != enchantType);
    }

    /// <summary>
    /// Same rule as AbleToApplyEnchantWithType, using the enchant's own type.
    /// </summary>
    public bool AbleToApplyEnchant(BaseEnchantEntity enchant)
    {
        if (!Interactive) return false;
        if (_appliedEnchant == null) return true;
        return (_appliedEnchant.enchantType != enchant.enchantType);
    }

    public GCPlayer appliedFriend
    {
        get { return _appliedFriend; }
        set { _appliedFriend = value; }
    }

    public bool IsReadyToShoot
    {
        // A tower without a shooter always reads as ready.
        get { return null == shooter || this._isReadyToShoot; }
        set { this._isReadyToShoot = value; }
    }

    #region Debug
    /// <summary>
    /// In the editor, draws a blue line for the yaw bone's up axis and a gray line from the pitch
    /// bone to the shooter's last target point.
    /// </summary>
    public virtual void OnDrawGizmos() 
    {
        Gizmos.color = Color.blue; 
        if (null != _bone_rotY)
        {
            Gizmos.DrawLine(_bone_rotY.position, _bone_rotY.up*100);
        }
        
        Gizmos.color = Color.gray; 
        if (null != _bone_rotX && null!=_shooter && null!=_shooter.currentEnemyToShoot)
        {
            Gizmos.DrawLine(_bone_rotX.position,_shooter.LastTargetPoint);
        }
    }
    #endregion
}
