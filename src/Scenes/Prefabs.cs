/*
 * Builds the battle's prefabs in code at startup and registers each one with EngineHost under a
 * "Prefabs/..." resource path. Entity makes an unparented root that carries a MeshRenderer and the
 * entity component. Tower and Creep then add layers, colliders and children to that root, and
 * Asset registers the finished root. Register builds every tower, spell, creep, bullet, tile and
 * misc entity in a single pass, and most of them go through these helpers.
 */
using UnityEngine;
using static SceneTable;

// The battle's prefabs, registered for Resources.Load under the paths Library loads them from: the objects,
// components and named children the entities use; no art.
public static class Prefabs
{
	/// <summary>
	/// Prepends "Prefabs/", so "Entities/Towers/aoe_tower" is registered as
	/// "Prefabs/Entities/Towers/aoe_tower". Returns the same object, so a call can be chained.
	/// </summary>
	static GameObject Asset(string path, GameObject go)
	{
		EngineHost.RegisterResource("Prefabs/" + path, go);
		return go;
	}

	/// <summary>
	/// Returns the component rather than the object, so callers reach the root through its
	/// gameObject.
	/// </summary>
	static T Entity<T>(string name) where T : Component
	{
		GameObject go = Obj(name);
		go.AddComponent<MeshRenderer>();
		return go.AddComponent<T>();
	}

	static void Tower(string name)
	{
		BaseTowerEntity tower = Entity<BaseTowerEntity>(name);
		// The layer name must exist in the project's layer settings, because NameToLayer returns
		// -1 for an unknown name.
		tower.gameObject.layer = LayerMask.NameToLayer("Towers");
		tower.gameObject.AddComponent<BoxCollider>();
		// The trigger capsule on the Shooter child detects overlaps without pushing anything, and
		// the BulletShooter sits on that same child.
		GameObject shooter = Obj("Shooter", tower.gameObject);
		shooter.AddComponent<CapsuleCollider>().isTrigger = true;
		shooter.AddComponent<BulletShooter>();
		Asset("Entities/Towers/" + name, tower.gameObject);
	}

	static void Creep(string name)
	{
		BaseEnemyEntity creep = Entity<BaseEnemyEntity>(name);
		creep.gameObject.layer = LayerMask.NameToLayer("Enemies");
		creep.gameObject.AddComponent<MoveByPathComponent>().rotationSmoothness = 10f;
		creep.gameObject.AddComponent<SphereCollider>().radius = 10f;
		creep.gameObject.AddComponent<Rigidbody>();
		// Each clip is empty and is registered under its own name, so lookups of "walk" and
		// "death" by name find a clip.
		Animation anim = creep.gameObject.AddComponent<Animation>();
		foreach (string clip in new[] { "walk", "death" })
			anim.AddClip(new AnimationClip { name = clip }, clip);
		Asset("Entities/Creeps/" + name, creep.gameObject);
	}

	public static void Register()
	{
		GameObject tile = Obj("FieldTilePrefab");
		tile.layer = LayerMask.NameToLayer("Tiles");
		tile.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		tile.AddComponent<MeshRenderer>();
		tile.AddComponent<BoxCollider>().size = new Vector3(60f, 1f, 60f);
		tile.AddComponent<FieldTileEntity>();
		Asset("Entities/MapObjects/FieldTilePrefab", tile);
		Asset("Entities/MapObjects/fx_rune_health", Entity<GameEntity>("fx_rune_health").gameObject);

		Tower("shoot_tower");
		Tower("aoe_tower");
		Tower("stun_tower");
		Tower("poison_tower");
		Tower("fire_tower");
		Tower("frost_tower");
		// The "none" entry under the tower path is a build placeholder, not a tower, with
		// grid_enabled and grid_disabled children.
		BuildPlaceholderMediator none = Entity<BuildPlaceholderMediator>("none");
		Obj("grid_enabled", none.gameObject);
		Obj("grid_disabled", none.gameObject);
		Asset("Entities/Towers/none", none.gameObject);

		foreach (string name in new[] { "aoe_magic", "frost_magic", "fire_rain_magic", "small_aoe_magic", "thunderball_magic", "magma_magic" })
		{
			BaseMagicEntity magic = Entity<BaseMagicEntity>(name);
			// Each spell gets a Shooter child holding a BaseMagicBulletShooter, mirroring a
			// tower's Shooter.
			Obj("Shooter", magic.gameObject).AddComponent<BaseMagicBulletShooter>();
			Asset("Entities/Magics/" + name, magic.gameObject);
		}

		// Unlike the Entity-built prefabs, the enchant gets no MeshRenderer, only an icon sprite
		// child.
		GameObject enchant = Obj("damage_enchant");
		Sprite<UISprite>("EnchantIconSprite", enchant);
		enchant.AddComponent<BaseEnchantEntity>();
		Asset("Entities/Enchants/damage_enchant", enchant);

		foreach (string creep in new[] { "n_small_creep", "n_base_creep", "n_fly_creep" })
			Creep(creep);
		foreach (string bullet in new[] { "bullet_arrow", "bullet_cannon" })
			Asset("Entities/Bullets/" + bullet, Entity<OneHitBulletEntity>(bullet).gameObject);
		// A spell's bullet flies to its tile (BaseMagicBulletShooter.TranslateBullet) in 1 / speed seconds.
		OneHitBulletEntity fireball = Entity<OneHitBulletEntity>("bullet_fireball");
		// With a speed of 2, a fireball reaches its tile in half a second.
		fireball.defaultBulletSpeed = 2f;
		Asset("Entities/Bullets/bullet_fireball", fireball.gameObject);

		Asset("Entities/Others/primeEntity", Entity<PrimeEntity>("primeEntity").gameObject);
		Asset("Entities/Others/upgradeEntity", Entity<BaseUpgradeEntity>("upgradeEntity").gameObject);
		Asset("FX/placeholder_fx", Entity<GameEntity>("placeholder_fx").gameObject);
	}
}
