/*
 * Owns the battle map. It loads the level's map and path finder, spawns the prime entities, and
 * pools towers, magic and enchants per card kind. It charges gold for each, and turns taps on the
 * field into builds, casts, enchants, tower menus or descriptions. It follows GameManager's
 * events: a selecting play state stores the chosen card, while most other play states drop it and
 * hide the preview placeholder. Gold is paid by applying a negative Gold modifier to GameManager,
 * and building or selling on a non-Build tile makes the wave manager re-path. Placed towers are
 * kept in a list, and those built outside battle also go into a set that OnBattleStarted empties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.level;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.utils.xml;

public class MapManager : BaseMediator
{
	/// <summary>
	/// Static, so they are filled by the first LoadMap and reused by later loads and other
	/// instances.
	/// </summary>
	public static GameObject TilePrefab;
	public static GameObject TileEditorPrefab;

	public GameObject tilePrefab;
	public bool drawTiles = false;
	public bool drawRectangle = false;

	private static MapManager _instance;
	public static bool Exists { get { return _instance != null; } }
	public static MapManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = GameObject.Find("MapManager");
				if (go != null)
					_instance = go.GetComponent<MapManager>();
			}
			return _instance;
		}
	}

	private Placeholder _entityPlaceholder;
	private ReusableObjectPool<BaseTowerEntity> _towerPool;
	private ReusableObjectPool<BaseMagicEntity> _magicPool;
	private ReusableObjectPool<BaseEnchantEntity> _enchantPool;
	private List<BaseTowerEntity> _placedTowers = new List<BaseTowerEntity>();
	private HashSet<BaseTowerEntity> _soldWithoutPenalty = new HashSet<BaseTowerEntity>();
	private Transform _entitiesContainer;
	private bool _subscribed;
	private List<PrimeEntity> _primes = new List<PrimeEntity>();

	public Map<MapWaypointEntity> map { get; private set; }
	public GraphPathFinder2<MapWaypointEntity> PathManager { get; private set; }
	public Placeholder entityPlaceholder { get { return _entityPlaceholder; } }
	public Card SelectedItem { get; private set; }
	public bool AbleToBuild { get; private set; }
	public ReusableObjectPool<BaseTowerEntity> TowerPool { get { return _towerPool; } }
	public ReusableObjectPool<BaseMagicEntity> MagicPool { get { return _magicPool; } }
	public List<BaseTowerEntity> placedTowers { get { return _placedTowers; } }
	public ICollection<BaseTowerEntity> TowersSoldWithoutPenalty { get { return _soldWithoutPenalty; } }

	public override void Awake()
	{
		_instance = this;
		base.Awake();
		_entitiesContainer = new GameObject("_Entities").transform;
		_towerPool = new ReusableObjectPool<BaseTowerEntity>(new DefaultCreator<BaseTowerEntity>(arg => CreateTower((Cards)arg)));
		_magicPool = new ReusableObjectPool<BaseMagicEntity>(new DefaultCreator<BaseMagicEntity>(arg => CreateMagic((Cards)arg)));
		_enchantPool = new ReusableObjectPool<BaseEnchantEntity>(new DefaultCreator<BaseEnchantEntity>(arg => CreateEnchant((Cards)arg)));
		Subscribe();
	}

	/// <summary>
	/// Subscribe is tried in Awake and again here, because GameManager.Instance can still be null
	/// in Awake; the flag keeps it to a single subscription.
	/// </summary>
	public override void Start()
	{
		base.Start();
		Subscribe();
	}

	private void Subscribe()
	{
		if (_subscribed || null == GameManager.Instance)
			return;
		_subscribed = true;
		GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
		GameManager.Instance.onStateChanged += GameStateHasChanged;
	}

	private void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
		// Unsubscribes only if this object had subscribed and the game manager still exists.
		if (_subscribed && GameManager.Exists)
		{
			GameManager.Instance.onPlayStateChanged -= GamePlayStateHasChanged;
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
		}
	}

	#region Level loading
	public void LoadMap(LevelSL levelSL)
	{
		if (null == TilePrefab)
			TilePrefab = null != tilePrefab ? tilePrefab : Library.Instance.GetMapObjectByName("FieldTilePrefab");
		if (null == TileEditorPrefab)
			TileEditorPrefab = Library.Instance.tileEditorPrefab;

		// Both are cleared first, so a failed load leaves them null, which InitWays, ResetMap and
		// the build checks test for.
		map = null;
		PathManager = null;
		// A map file takes precedence over a map embedded in the level data.
		if (!string.IsNullOrEmpty(levelSL.mapFile))
			map = XMLMapLoader.LoadMapFile(levelSL.mapFile, false, true, levelSL.grindMap);
		else if (null != levelSL.map)
		{
			Map<MapWaypointEntity> levelMap = levelSL.map;
			XMLMapLoader.GenerateMap(ref levelMap, false, false);
			map = levelMap;
		}

		if (null == map || null == map.graph)
		{
			Logger.LogError("MapManager: no map for level " + levelSL.key);
			return;
		}
		PathManager = new GraphPathFinder2<MapWaypointEntity>(map.graph.Nodes);
		SpawnPrimes();
	}

	/// <summary>
	/// The prime tile holds as many primes as its Prime field counts.
	/// </summary>
	private void SpawnPrimes()
	{
		// Earlier primes are destroyed first, so reloads and resets do not pile them up.
		foreach (PrimeEntity prime in _primes)
		{
			if (null != prime)
				Destroy(prime.info.gameObject);
		}
		_primes.Clear();
		if (null == map.primeTile)
			return;
		ModifierField field = map.primeTile.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime);
		// The count is the absolute value of the field cast to int: a Prime value of -3.7 gives 3
		// primes, and no field gives none.
		int count = null == field ? 0 : Mathf.Abs((int)field.modValue);
		GameObject prefab = count > 0 ? Library.Instance.GetOthersByName("primeEntity") : null;
		for (int i = 0; i < count && null != prefab; i++)
		{
			GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
			PrimeEntity prime = go.GetComponent<PrimeEntity>();
			// A prefab without a PrimeEntity stops spawning, and the primes already made are kept.
			if (null == prime)
			{
				Destroy(go);
				return;
			}
			prime.WarmUp();
			prime.SpawnAtTile(map.primeTile);
			prime.Activate();
			_primes.Add(prime);
		}
	}

	public void InitWays(com.fenbenix.td.entities.enemies.WaySL[] ways)
	{
		if (null == PathManager)
			return;
		PathManager.InitWays(ways);
		PathManager.UpdateLockedNodes();
	}

	public void ResetMap()
	{
		ClearPlaceholder();
		SelectedItem = null;
		// Iterates over a copy, because towers can leave the list while they are removed
		// (TowerDeactivated removes them).
		foreach (BaseTowerEntity tower in _placedTowers.ToArray())
			tower.RemoveTower(true);
		_placedTowers.Clear();
		_soldWithoutPenalty.Clear();
		if (null != map && null != map.AllTiles)
		{
			foreach (FieldTileEntity tile in map.AllTiles)
			{
				// Occupants other than towers on non-obstacle tiles are reset; towers went above
				// and obstacles stay as they are.
				if (tile.occupied && !(tile.occupiedBy is BaseTowerEntity) && tile.tileType != TileTypes.Obstacle)
					tile.ResetEntity();
			}
			if (null != map.primeTile)
			{
				// The prime tile's modifier is reset before respawning, so the prime count starts
				// from its default again.
				map.primeTile.modifierComponent.currentModifier.ResetToDefault();
				SpawnPrimes();
			}
		}
		// Paths and locked nodes are rebuilt for the emptied field.
		if (null != PathManager)
		{
			PathManager.UpdateAllPaths();
			PathManager.UpdateLockedNodes();
		}
	}

	public void ShowFields(bool show)
	{
		drawTiles = show;
		if (null == map || null == map.AllTiles)
			return;
		foreach (FieldTileEntity tile in map.AllTiles)
		{
			Renderer r = tile.GetComponent<Renderer>();
			if (null != r)
				r.enabled = show;
		}
	}
	#endregion

	#region Pools
	/// <summary>
	/// Returns the card in the first deck slot with this key; null when there is no profile or no
	/// match.
	/// </summary>
	private Card FindDeckCard(CardCategories category, Cards key)
	{
		if (null == ProfileManager.Instance || null == ProfileManager.Instance.Profile)
			return null;
		foreach (DeckSlot slot in ProfileManager.Instance.Profile.GetDeckSlots(category))
		{
			if (null != slot.Card && slot.Card.Key == key)
				return slot.Card;
		}
		return null;
	}

	private BaseTowerEntity CreateTower(Cards key)
	{
		// Prefab names are the card key in lower case. A missing prefab or component gives null,
		// which is what the pool gets from its creator.
		GameObject prefab = Library.Instance.GetTowerByName(key.ToString().ToLower());
		if (null == prefab)
			return null;
		GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
		go.transform.parent = _entitiesContainer;
		BaseTowerEntity tower = go.GetComponent<BaseTowerEntity>();
		if (null == tower)
		{
			Destroy(go);
			return null;
		}
		tower.towerType = key;
		tower.CardItem = FindDeckCard(CardCategories.Tower, key);
		tower.WarmUp();
		// Pooled towers start inactive until they are spawned on a tile.
		go.SetActive(false);
		return tower;
	}

	private BaseMagicEntity CreateMagic(Cards key)
	{
		GameObject prefab = Library.Instance.GetMagicByName(key.ToString().ToLower());
		if (null == prefab)
			return null;
		GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
		go.transform.parent = _entitiesContainer;
		BaseMagicEntity magic = go.GetComponent<BaseMagicEntity>();
		if (null == magic)
		{
			Destroy(go);
			return null;
		}
		magic.magicType = key;
		magic.CardItem = FindDeckCard(CardCategories.Magic, key);
		magic.WarmUp();
		go.SetActive(false);
		return magic;
	}

	private BaseEnchantEntity CreateEnchant(Cards key)
	{
		string name = key.ToString().ToLower();
		GameObject prefab;
		// An enchant prefab is loaded from the asset bundle once and then cached in the library
		// under its lower-case name.
		if (!Library.Instance.enchantPrefabs.TryGetValue(name, out prefab))
		{
			prefab = AssetBundleManager.Instance.Load("Prefabs/Entities/Enchants/" + name, typeof(GameObject)) as GameObject;
			if (null == prefab)
				return null;
			Library.Instance.enchantPrefabs.Add(name, prefab);
		}
		BaseEnchantEntity enchant = ((GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity)).GetComponent<BaseEnchantEntity>();
		if (null == enchant)
			return null;
		// Enchants stay unparented here; ApplyEnchant moves each one under its tower.
		enchant.enchantType = key;
		enchant.WarmUp();
		return enchant;
	}
	#endregion

	#region Building
	/// <summary>
	/// The number of placed towers of this kind, used as the upkeep tier input.
	/// </summary>
	public int GetUpkeepLevel(Cards key)
	{
		int count = 0;
		foreach (BaseTowerEntity tower in _placedTowers)
		{
			if (tower.towerType == key)
				count++;
		}
		return count;
	}

	/// <summary>
	/// Prices are negative Gold fields; the upkeep tiers raise the price as the deck card shows it.
	/// </summary>
	private int GetPrice(GameEntity entity, Cards key, bool withUpkeep)
	{
		// The price is the absolute Gold field of the entity's current modifier, so a -50 field
		// costs 50.
		ModifierField gold = entity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold);
		float price = null == gold ? 0f : Mathf.Abs(gold.modValue);
		if (withUpkeep)
		{
			int level = GetUpkeepLevel(key);
			GlobalPreferences prefs = GlobalPreferences.Instance;
			// Tier 2 is checked first. The counts default to 1000 and the percents to 0, so
			// without preferences there is no upkeep. With upkeep1Count 3 and upkeep1Percent 20,
			// the fourth tower of a 50-gold kind costs 50 + 10 = 60, rounded up.
			if (level >= prefs.GetValue("upkeep2Count", "1000").ToInt())
				price += price * prefs.GetValue("upkeep2Percent", "0").ToFloat() * 0.01f;
			else if (level >= prefs.GetValue("upkeep1Count", "1000").ToInt())
				price += price * prefs.GetValue("upkeep1Percent", "0").ToFloat() * 0.01f;
		}
		return Mathf.CeilToInt(price);
	}

	private static bool CanPay(int price)
	{
		// Requires GameManager's current modifier to hold a Gold field.
		return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue >= price;
	}

	private static void Pay(int price)
	{
		// A zero price charges nothing.
		if (price > 0)
			GameManager.Instance.modifierComponent.ApplyModifier(GameManager.CreateModifier(ModifierFieldTypes.Gold, -price), false);
	}

	private bool IsBuildTile(FieldTileEntity tile)
	{
		if (null == tile || tile.occupied)
			return false;
		// An unoccupied Build tile can always be built on. Pathable build tiles also need their
		// path node, when there is one, to be neither locked nor occupied.
		if (tile.tileType == TileTypes.Build)
			return true;
		if (tile.tileType != TileTypes.Build_Pathable && tile.tileType != TileTypes.Build_Pathable_Static)
			return false;
		Node<MapWaypointEntity> node = null == PathManager ? null : PathManager.GetPathNodeByKey(tile.name);
		return null == node || (!node.isLockPath && !node.occupied);
	}

	public BaseTowerEntity BuildTower(FieldTileEntity tile, Card card)
	{
		if (null == card || !IsBuildTile(tile))
			return null;
		// Reuses a free pooled tower of the card's kind, or has the creator make one.
		BaseTowerEntity tower = _towerPool.GetFreeObject(t => t.towerType == card.Key, card.Key);
		if (null == tower)
			return null;
		tower.CardItem = card;
		tower.info.transform.parent = _entitiesContainer;
		// The price counts only towers already placed, since this one joins the list only after
		// payment.
		int price = GetPrice(tower, card.Key, true);
		// On too little gold or a failed spawn, the tower goes back to the pool and nothing is
		// paid.
		if (!CanPay(price) || null == tower.SpawnAtTile(tile, false))
		{
			_towerPool.ReleaseObject(tower);
			return null;
		}
		Pay(price);
		Debug.Log("MapManager: built " + card.Key + " on " + tile.name + " for " + price);
		_placedTowers.Add(tower);
		// Towers built while no battle runs also go into the set exposed as
		// TowersSoldWithoutPenalty.
		if (null == WavesManager.Instance || !WavesManager.Instance.IsBattle)
			_soldWithoutPenalty.Add(tower);
		// Removing first keeps a reused pooled tower from getting the handler twice.
		tower.onDeactivated -= TowerDeactivated;
		tower.onDeactivated += TowerDeactivated;
		if (null != GameManager.Instance.SessionState)
			GameManager.Instance.SessionState.BuildTower(card.Key.ToString());
		// Building on a non-Build tile can change the routes, so the waves re-path.
		if (tile.tileType != TileTypes.Build && null != WavesManager.Instance)
			WavesManager.Instance.UpdatePaths(true);
		ClearPlaceholder();
		// Forced, so a second build in a row still raises BuiltTower.
		GameManager.Instance.SetPlayState(GamePlayStates.BuiltTower, new EntitySelectedEventArgs(card.Key, tower), true);
		return tower;
	}

	private void TowerDeactivated(object sender, EventArgs e)
	{
		BaseTowerEntity tower = sender as BaseTowerEntity;
		// A tower still on a tile is ignored; only one that has left its tile is dropped from
		// tracking.
		if (null == tower || null != tower.masterTileMediator)
			return;
		tower.onDeactivated -= TowerDeactivated;
		_placedTowers.Remove(tower);
		_soldWithoutPenalty.Remove(tower);
	}

	public void SellTower(BaseTowerEntity tower)
	{
		// Only towers this manager placed can be sold, and selling twice does nothing.
		if (null == tower || !_placedTowers.Contains(tower))
			return;
		// The tile is captured before RemoveTower, so the re-path check below can still use it.
		FieldTileEntity tile = tower.masterTileMediator;
		Debug.Log("MapManager: sold " + tower.towerType + " on " + (null == tile ? "" : tile.name));
		tower.RemoveTower(false);
		_placedTowers.Remove(tower);
		_soldWithoutPenalty.Remove(tower);
		if (null != GameManager.Instance.SessionState)
			GameManager.Instance.SessionState.SellTower(tower.towerType.ToString());
		if (null != tile && tile.tileType != TileTypes.Build && null != WavesManager.Instance)
			WavesManager.Instance.UpdatePaths(true);
	}

	public float SellPool
	{
		get
		{
			// The sum of each placed tower's absolute sale Gold: towers refunding 30 and 45 give
			// 75. GameManager passes this to the session at pause and at the end.
			float pool = 0f;
			foreach (BaseTowerEntity tower in _placedTowers)
			{
				Modifier sale = tower.GetSaleModifier();
				if (null != sale && sale.HasModifierField(ModifierFieldTypes.Gold))
					pool += Mathf.Abs(sale.GetFieldByType(ModifierFieldTypes.Gold).modValue);
			}
			return pool;
		}
	}

	public BaseMagicEntity ApplyMagic(GameEntity target, Card card)
	{
		if (null == card || null == target)
			return null;
		BaseMagicEntity magic = _magicPool.GetFreeObject(m => m.magicType == card.Key, card.Key);
		if (null == magic)
			return null;
		magic.CardItem = card;
		// Magic prices have no upkeep tiers.
		int price = GetPrice(magic, card.Key, false);
		if (!CanPay(price))
		{
			_magicPool.ReleaseObject(magic);
			return null;
		}
		Pay(price);
		Debug.Log("MapManager: cast " + card.Key + " on " + target.name + " for " + price);
		// The magic starts at the target's position before it is applied to the target.
		magic.info.transform.position = target.info.transform.position;
		magic.ApplyAtGameEntity(target);
		if (null != GameManager.Instance.SessionState)
			GameManager.Instance.SessionState.ApplyMagic(card.Key.ToString());
		ClearPlaceholder();
		GameManager.Instance.SetPlayState(GamePlayStates.ApplyMagic, new EntitySelectedEventArgs(card.Key, magic), true);
		return magic;
	}

	/// <summary>
	/// An enchant card on a placed tower: the enchant takes the tower's shooter, which holds the damage, if it is able to,
	/// and its price is paid.
	/// </summary>
	public BaseEnchantEntity ApplyEnchant(BaseTowerEntity tower, Card card)
	{
		if (null == card || null == tower || !_placedTowers.Contains(tower))
			return null;
		BaseEnchantEntity enchant = _enchantPool.GetFreeObject(en => en.enchantType == card.Key, card.Key);
		if (null == enchant)
			return null;
		int price = GetPrice(enchant, card.Key, false);
		// Too little gold, or an enchant that cannot take the shooter, sends the enchant back to
		// the pool unpaid.
		if (!CanPay(price) || !enchant.ApplyEnchant(tower.shooter))
		{
			_enchantPool.ReleaseObject(enchant);
			return null;
		}
		Pay(price);
		Debug.Log("MapManager: enchanted " + tower.towerType + " on " + tower.masterTileMediator.name + " with " + card.Key + " for " + price);
		// Parented to the tower at its origin, so it follows the tower.
		enchant.info.transform.parent = tower.info.transform;
		enchant.info.transform.localPosition = Vector3.zero;
		enchant.Activate();
		tower.PlaceEnchant(enchant);
		ClearPlaceholder();
		GameManager.Instance.SetPlayState(GamePlayStates.ApplyEnchant, new EntitySelectedEventArgs(card.Key, enchant), true);
		return enchant;
	}
	#endregion

	#region Hits
	private static T FindInParents<T>(Transform t) where T : Component
	{
		// Walks from t up to the root and returns the first component of type T.
		for (; null != t; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (null != c)
				return c;
		}
		return null;
	}

	/// <summary>
	/// A hit on a tile gives that tile, and a hit on any part of a tower gives the tower's tile.
	/// </summary>
	private static FieldTileEntity TileOfHit(RaycastHit hit)
	{
		if (null == hit.collider)
			return null;
		FieldTileEntity tile = hit.collider.GetComponent<FieldTileEntity>();
		if (null != tile)
			return tile;
		BaseTowerEntity tower = FindInParents<BaseTowerEntity>(hit.collider.transform);
		return null == tower ? null : tower.masterTileMediator;
	}

	/// <summary>
	/// The nearest hit that leads to a field tile, else the nearest hit; null when there is none.
	/// </summary>
	public RaycastHit? GetCorrectHit(RaycastHit[] hits)
	{
		RaycastHit? best = null;
		RaycastHit? bestTile = null;
		if (null == hits)
			return null;
		// Hits without a collider are skipped. For example, a tower part at distance 3 beats a
		// bare collider at distance 2, because it leads to a tile.
		foreach (RaycastHit hit in hits)
		{
			if (null == hit.collider)
				continue;
			if (!best.HasValue || hit.distance < best.Value.distance)
				best = hit;
			if (null != TileOfHit(hit) && (!bestTile.HasValue || hit.distance < bestTile.Value.distance))
				bestTile = hit;
		}
		return bestTile.HasValue ? bestTile : best;
	}

	/// <summary>
	/// True only while a card is held and the play state is one of the three applying states.
	/// </summary>
	private bool IsSelecting
	{
		get
		{
			GamePlayStates s = GameManager.Instance.currentPlayState;
			return null != SelectedItem && (s == GamePlayStates.BuildingTower || s == GamePlayStates.ApplyingMagic || s == GamePlayStates.ApplyingEnchant);
		}
	}

	/// <summary>
	/// Puts the build or cast preview on the tile under the hit; a hit on nothing clears it.
	/// Returns true when a tile took the preview.
	/// </summary>
	public bool CheckTileRollover(RaycastHit hit)
	{
		// A default hit (zero distance, no collider) stands for "no hit" and clears the preview.
		FieldTileEntity tile = hit.distance > 0f || null != hit.collider ? TileOfHit(hit) : null;
		if (null == tile || !IsSelecting)
		{
			ClearPlaceholder();
			return false;
		}
		bool magic = GameManager.Instance.currentPlayState == GamePlayStates.ApplyingMagic;
		bool enchant = GameManager.Instance.currentPlayState == GamePlayStates.ApplyingEnchant;
		// An enchant needs a tower on the tile that accepts this card, magic takes any tile, and a
		// tower needs a free build tile.
		AbleToBuild = enchant ? tile.occupiedBy is BaseTowerEntity && ((BaseTowerEntity)tile.occupiedBy).AbleToApplyEnchantWithType(SelectedItem.Key) : magic || IsBuildTile(tile);
		_entityPlaceholder.entity = tile;
		_entityPlaceholder.tileMediator = tile;
		_entityPlaceholder.cardItem = SelectedItem;
		_entityPlaceholder.cardCategory = enchant ? CardCategories.Enchant : magic ? CardCategories.Magic : CardCategories.Tower;
		// When a tower preview moves onto a new non-Build tile, the preview paths are recomputed
		// with that tile's node, or with none if it has no node.
		if (!magic && !enchant && _entityPlaceholder.IsChangedTile && null != PathManager && tile.tileType != TileTypes.Build)
		{
			Node<MapWaypointEntity> node = PathManager.GetPathNodeByKey(tile.name);
			PathManager.UpdateAllPreviewPaths(null == node ? new Node<MapWaypointEntity>[0] : new Node<MapWaypointEntity>[] { node });
		}
		// The preview object is made once from the prefab named after Cards.None and reused
		// afterwards.
		if (null == _entityPlaceholder.mediator)
		{
			GameObject prefab = Library.Instance.GetTowerByName(Cards.None.ToString().ToLower());
			if (null != prefab)
			{
				GameObject go = (GameObject)Instantiate(prefab, tile.info.transform.position, Quaternion.identity);
				_entityPlaceholder.mediator = go.GetComponent<BuildPlaceholderMediator>();
				if (null != _entityPlaceholder.mediator)
					_entityPlaceholder.mediator.CreateArea();
			}
		}
		if (null != _entityPlaceholder.mediator)
		{
			_entityPlaceholder.mediator.info.gameObject.SetActive(true);
			_entityPlaceholder.mediator.info.transform.position = tile.info.transform.position;
			_entityPlaceholder.mediator.Enable(AbleToBuild);
			// Magic previews also switch the placeholder into its magic mode.
			if (magic)
				_entityPlaceholder.mediator.SetMagicOnPauseMode();
		}
		return true;
	}

	/// <summary>
	/// Hides the preview and drops its tile, but keeps SelectedItem.
	/// </summary>
	private void ClearPlaceholder()
	{
		AbleToBuild = false;
		_entityPlaceholder.entity = null;
		_entityPlaceholder.tileMediator = null;
		if (null != _entityPlaceholder.mediator)
			_entityPlaceholder.mediator.info.gameObject.SetActive(false);
	}

	/// <summary>
	/// taps is 1 for a tap and 2 for a double tap. With a card selected a tap on a tile where it can
	/// go builds or casts (the camera clears the preview when the finger is released); otherwise a
	/// tap on a tower opens its menu and a tap on a map object describes it.
	/// </summary>
	public void CheckRaycastHit(RaycastHit[] hits, int taps)
	{
		GameStates state = GameManager.Instance.currentGameState;
		// Taps count only in Play or Pause.
		if (state != GameStates.Play && state != GameStates.Pause)
			return;
		RaycastHit? hit = GetCorrectHit(hits);
		FieldTileEntity tile = hit.HasValue ? TileOfHit(hit.Value) : null;
		GamePlayStates playState = GameManager.Instance.currentPlayState;

		if (IsSelecting)
		{
			// A tap off the field drops the selection.
			if (null == tile)
			{
				GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
				return;
			}
			// The preview is refreshed when the tap lands on a different tile than the current
			// preview, so AbleToBuild matches this tile.
			if ((object)_entityPlaceholder.entity != tile)
				CheckTileRollover(hit.Value);
			if (AbleToBuild)
			{
				if (playState == GamePlayStates.BuildingTower)
					BuildTower(tile, SelectedItem);
				else if (playState == GamePlayStates.ApplyingEnchant)
					ApplyEnchant((BaseTowerEntity)tile.occupiedBy, SelectedItem);
				else
					ApplyMagic(tile, SelectedItem);
			}
			return;
		}

		// A tap on a tower opens its menu; it is forced so that tapping again re-raises the state.
		if (null != tile && tile.occupied && tile.occupiedBy is BaseTowerEntity)
		{
			GameManager.Instance.SetPlayState(GamePlayStates.AlterTower, new EntitySelectedEventArgs((GameEntity)tile.occupiedBy), true);
			return;
		}
		// Tapping anything else closes an open tower menu.
		if (playState == GamePlayStates.AlterTower)
			GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);
		if (null != tile && null != tile.entitySL && null != tile.entitySL.mapObjects)
		{
			foreach (MapObjectSL mapObject in tile.entitySL.mapObjects)
			{
				// Only the first interactive map object on the tile is described.
				if (mapObject.interactive)
				{
					TapOnMapObjectHandler(mapObject.name);
					break;
				}
			}
		}
	}

	public void TapOnMapObjectHandler(string objName)
	{
		// Gives up only when the notification manager neither exists nor can be found.
		if (!NotificationManager.Exists && null == NotificationManager.Instance)
			return;
		// Creeps are searched before map objects, so a creep wins a shared name.
		GameEntitySL sl = ResourceManager.Instance.Creeps.GetEntityWithName(objName);
		if (null != sl)
		{
			NotificationManager.Instance.ShowEnemyDescription(sl);
			return;
		}
		sl = ResourceManager.Instance.MapObjects.GetEntityWithName(objName);
		if (null != sl)
			NotificationManager.Instance.ShowEntityDescription(sl);
	}
	#endregion

	#region States
	private void GamePlayStateHasChanged(GamePlayStates playState, EventArgs e)
	{
		EntitySelectedEventArgs args = e as EntitySelectedEventArgs;
		switch (playState)
		{
			case GamePlayStates.BuildingTower:
			case GamePlayStates.ApplyingMagic:
			case GamePlayStates.ApplyingEnchant:
				// A selecting state keeps the earlier card when its arguments bring none.
				if (null != args && null != args.selectedItem)
					SelectedItem = args.selectedItem;
				ClearPlaceholder();
				break;
			case GamePlayStates.SellTower:
				if (null != args)
					SellTower(args.selectedEntity as BaseTowerEntity);
				break;
			// AlterTower leaves the selection and the preview as they are.
			case GamePlayStates.AlterTower:
				break;
			default:
				ClearPlaceholder();
				SelectedItem = null;
				// Entering None also clears the path preview.
				if (null != PathManager && playState == GamePlayStates.None)
					PathManager.UpdateAllPreviewPaths(new Node<MapWaypointEntity>[0]);
				break;
		}
	}

	private void GameStateHasChanged(GameStates state, EventArgs e)
	{
		// The end of play hides the preview but keeps the selected card.
		if (state == GameStates.GameOver || state == GameStates.StageOver || state == GameStates.Exit)
			ClearPlaceholder();
	}

	public void OnBattleStarted()
	{
		// Empties the set of towers built before battle; those towers stay in the placed list.
		_soldWithoutPenalty.Clear();
	}
	#endregion
}
