/*
 * Loads every XML resource the game ships into a fresh ResourceManager and checks that the records
 * point at each other. Each card must reach its entity, shooter, forge and shop rows, and each
 * level's waves and paths must reach creeps and map tiles. Each random group must name existing
 * maps, and the default profile must give a usable first play. LoadAll rebuilds the engine and the
 * manager for each test, so no test sees another's resources.
 */
using System.Linq;
using System.Reflection;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.xml;
using UnityEngine;
using Xunit;

// Reads the data in Resources/ beside the test output (copied from src/Resources) through the game's own loaders.
public class DataTests
{
	/// <summary>
	/// Names and Types are read in parallel by index: Names[i] is loaded as Types[i], so an entry
	/// added to one needs its partner at the same place in the other. Both hold 24 entries, and the
	/// eight from towers to mapObjects are all GameEntity.
	/// </summary>
	static readonly string[] Names = { "levels", "randomlevels", "talents", "achieves", "cards", "towers", "shooters", "magic",
		"magic_shooters", "enchants", "creeps", "primes", "mapObjects", "hints", "random", "random_groups", "shop", "tutorial",
		"story", "credits", "damagetypes", "context_offers", "arena_cards", "fb" };
	static readonly ResourceTypes[] Types = { ResourceTypes.Levels, ResourceTypes.RandomLevels, ResourceTypes.Talents, ResourceTypes.Achieves,
		ResourceTypes.Cards, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity,
		ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.Hints,
		ResourceTypes.Random, ResourceTypes.RandomGroups, ResourceTypes.Shop, ResourceTypes.Tutorial, ResourceTypes.EncyclopediaStorySL,
		ResourceTypes.Credits, ResourceTypes.DamageTypes, ResourceTypes.ContextOffers, ResourceTypes.ArenaCards, ResourceTypes.FacebookSettings };

	/// <summary>
	/// Builds the manager by hand. Each named resource is fetched as an XML string by the
	/// static-resource processor, deserialised into the type its setting names, and stored. The
	/// private card setup runs last, after all of them are in place.
	/// </summary>
	static ResourceManager LoadAll()
	{
		EngineHost.Reset();
		GameObject go = new GameObject("ResourceManager");
		// The object stays inactive while the component is added, so under Unity's rules its Awake
		// waits until resourceSettings is filled and SetActive(true) runs.
		go.SetActive(false);
		ResourceManager rm = go.AddComponent<ResourceManager>();
		rm.resourceSettings = Names.Select((n, i) => new ResourceSetting { resourceName = n, resourceType = Types[i] }).ToArray();
		go.SetActive(true);
		var processor = new GetStaticResourceActionProcessor();
		foreach (ResourceSetting s in rm.resourceSettings)
			rm.SetResource(s.resourceName, SerializeUtility.XmlStr2Obj((string)processor.Process(new ParamAction { Param = s.resourceName }), s.GetResourceObjectType()));
		// The method is private, so it is found by name through reflection; if it is renamed,
		// GetMethod returns null and the Invoke throws.
		typeof(ResourceManager).GetMethod("SetupCardResources", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rm, null);
		return rm;
	}

	[Fact]
	public void EveryCardResolvesToItsEntityShooterAndForgeSettings()
	{
		ResourceManager rm = LoadAll();
		// One CardResource per row of the cards resource, so setup neither dropped nor merged a
		// key.
		Assert.Equal(rm.Cards.items.Length, rm.CardResources.Count);
		foreach (CardResource cr in rm.CardResources.Values)
		{
			CardCategories category = cr.CardSL.category;
			Assert.True(cr.ForgeParams != null && cr.RaritySetting != null, cr.CardSL.key + " forge params");
			if (category == CardCategories.Tower || category == CardCategories.Magic || category == CardCategories.Enchant || category == CardCategories.Creeps)
				Assert.True(cr.EntitySL != null, cr.CardSL.key + " entity");
			// Only towers and magic need a shooter and forge settings, and there must be a row for
			// the evolution level that a newly created card starts at.
			if (category == CardCategories.Tower || category == CardCategories.Magic)
				Assert.True(cr.ShooterSL != null && cr.CardSL.forgeSettings != null && cr.ForgeParams.GetSettingsByEvolLevel(Card.Create(cr.CardSL.key).EvolLevel) != null, cr.CardSL.key + " shooter and forge settings");
			if (category != CardCategories.Creeps)
				Assert.True(cr.ShopSL != null, cr.CardSL.key + " shop row");
		}
	}

	[Fact]
	public void EveryLevelsWavesNameExistingCreepsAndPaths()
	{
		ResourceManager rm = LoadAll();
		// Story levels and random maps are merged into one anonymous shape (key, mapFile, ways,
		// waves), whose names and types must match for Concat to compile. Random maps get an empty
		// wave array, so only their paths are checked.
		var levels = rm.Levels.levels.Select(l => new { l.key, l.mapFile, l.waves.ways, waves = l.waves.OrderedWaves })
			.Concat(rm.RandomLevels.maps.Select(m => new { key = m.key, m.mapFile, m.ways, waves = new com.fenbenix.td.entities.enemies.Wave[0] }));
		foreach (var level in levels)
		{
			Map<MapWaypointEntity> map = XMLMapLoader.LoadMapFile(level.mapFile, false, false, null);
			Assert.True(map != null, level.key + " map " + level.mapFile);
			foreach (var wave in level.waves)
				Assert.True(rm.Creeps.GetEntityWithName(wave.enemyType) != null, level.key + " creep " + wave.enemyType);
			foreach (var path in level.ways.SelectMany(w => w.OrderedPaths))
				Assert.True(map.GetTileSLForTile(path.fromTile) != null && map.GetTileSLForTile(path.toTile) != null, level.key + " path " + path);
		}
		foreach (RandomSL random in rm.Randoms.random)
			Assert.All(random.randomMaps, m => Assert.NotNull(rm.RandomLevels.GetMapWithKey(m)));
	}

	[Fact]
	public void DefaultProfileIsAFirstPlayWithADeckOfKnownCards()
	{
		LoadAll();
		var profile = new GameObject("ProfileManager").AddComponent<ProfileManager>().CreateEmptyProfile();
		// The default profile file's difference tree is applied on top of an empty profile from a
		// new ProfileManager, as the rules tests do with a saved tree.
		Updater.Update(SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(((TextAsset)Resources.Load(GetProfileActionProcessor.DEFAULT_PROFILE_FILE)).text), profile);
		Assert.True(profile.CheckFlag(FlagProperties.FirstPlay));
		Assert.Equal(1, profile.GetLevelStatistic("Level01", GameModes.Normal).Status);
		Assert.All(profile.TowerDeck.Order.Concat(profile.MagicDeck.Order), slot => Assert.NotNull(slot.Card.Params.EntitySL));
		Assert.True(profile.Silver > 0 && profile.Gold > 0);
	}
}
