/*
 * Declares a reusable projectile. It is set up with a target, a modifier, abilities, a shot
 * algorithm and a target point, and is then told when it is fired and when it hits. Three delegate
 * types give callbacks that each take the bullet itself.
 */
using System.Collections.Generic;

using UnityEngine;

using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.core;

namespace com.fenbenix.td.firing
{
	public interface IShootable : IMediatable, IReusable
	{
		GameEntity	currentTarget		{ get; }
		Vector3		spawnPosition		{ get; set; }
		float		bulletSpeed			{ get; set; }
		float		distanceToHit		{ get; set; }
		GameEntity	parentShooter		{ get; set; }
		Vector3		targetPoint			{ get; }

		void InitializeWithTargetAndModifier( GameEntity target, Modifier modifier, List<IAbility> abilities, ShootAlgorithmDelegate shootAlgorithm, Vector3 pTargetPoint );
		void OnShooted();
		void OnHitted();
	}

	public delegate void OnHitDelegate( IShootable bullet );
	public delegate void OnMissDelegate( IShootable bullet );
	public delegate void ShootAlgorithmDelegate( IShootable bullet );
}
