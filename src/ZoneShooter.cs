/*
 * A zone tower that affects enemies inside its area rather than firing bullets: ShootAlgorithm is
 * empty, and hits come from OnHit calls. Newcomers at the tail of _enemiesToShoot are hit in
 * LateUpdate and subscribed to affect, ping-down and deactivation events. As a result, a lost
 * affect is reapplied a frame later, or at once on an Invisible ping-down, while the enemy stays
 * in range. Enemies leaving through a BoxCollider are queued and handled in the next LateUpdate,
 * which pings down abilities with negative duration or unapplies the modifier. Each hit path skips
 * enemies already carrying this tower's affect of its first ability type.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using com.fenbenix.td.firing;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

public class ZoneShooter : BaseShooter
{
	/// <summary>
	/// Filled by OnTriggerExit and drained completely in each LateUpdate.
	/// </summary>
	protected Queue<BaseEnemyEntity> _enemiesToUnapply = new Queue<BaseEnemyEntity>();

	public override void ShootAlgorithm(IShootable bullet)
	{
	}

	/// <summary>
	/// Before the base handler runs, the tower's current modifier is removed from every enemy still
	/// in range.
	/// </summary>
	protected override void onAllModifiersUnapplied()
	{
		foreach (var enemy in _enemiesToShoot)
		{
			var modifier = enemy.LookupComponentByType<ModifierComponent>();
			if (null != modifier)
			{
				modifier.UnapplyModifier(modifierComponent.currentModifier);
			}
		}

		base.onAllModifiersUnapplied();
	}

	public override bool Shoot(BaseEnemyEntity target)
	{
		for (var i = 0; i < _enemiesToShoot.Count; i++)
		{
			var enemyForReference = _enemiesToShoot[i];
			// Enemies already carrying this tower's affect of the first ability type are skipped
			// below, so an enemy is never hit twice by the same source.
			if (null != enemyForReference && enemyForReference.isAlive && enemyForReference.isActive && this.AbleShootToEnemyType(enemyForReference))
			{
			    // Hits are given only when the tower has abilities; without them the loop does
			    // nothing, and only base.Shoot runs.
			    if (abilityComponent.HasAbilities())
			    {
			        var affect = enemyForReference.GetAffectWithAbilityType(abilityComponent.Abilities[0].AbilityType);
			        if (null != affect && affect.Source == this)
			        {
			            continue;
			        }
                    OnHit(enemyForReference);
                }
			}
		}
        return base.Shoot(target);
    }

    /// <summary>
    /// With abilities, this returns if the enemy still has this tower's affect, or if the
    /// deactivated affect's ability of that type is missing, not started or replaced; otherwise a
    /// re-hit is scheduled.
    /// </summary>
    private void OnAffectDeactivated(object sender, EventArgs e)
	{
	    var affect = sender as Affect;
        if (affect == null)
		    return;
		var enemy = affect.Destination as BaseEnemyEntity;

        if (abilityComponent.HasAbilities())
        {
            if (null != enemy)
            {
                var affectFromEnemy = enemy.GetAffectWithAbilityType(abilityComponent.Abilities[0].AbilityType);
                if (affectFromEnemy != null && affectFromEnemy.Source == this)
                    return;
            }

            var ability = affect.abilityComponent.GetAbilityWithType(abilityComponent.Abilities[0].AbilityType);
            if (ability == null || !ability.wasStarted || ability.wasReplaced)
                return;
        }

		if (null != enemy)
		{
		    // The re-hit waits one frame, and the coroutine rechecks life, activity, range and the
		    // existing affect, since any of them can change during the wait.
		    StartCoroutine(ApplyOnTargetCoroutine(enemy));
		}
	}

    /// <summary>
    /// When an Invisible ability pings down on an affect, its destination enemy is re-hit at once,
    /// with the same checks as the coroutine but no frame delay.
    /// </summary>
    private void OnAbilityOnAffectPingDown(object sender, EventArgs e)
    {
        var ability = sender as IAbility;
        if (ability != null && ability.AbilityType == AbilityTypes.Invisible &&
            null != ability.parentComponent && null != ability.parentComponent.parentAffect)
        {
            var target = ability.parentComponent.parentAffect.Destination as BaseEnemyEntity;
            if (null != target)
            {
                ApplyOnTarget(target);
            }
        }
    }

    private void ApplyOnTarget(BaseEnemyEntity target)
    {
        if (null != target && target.isAlive && target.isActive && this.AbleShootToEnemyType(target) && _enemiesToShoot.Contains(target))
        {
            if (abilityComponent.HasAbilities())
            {
                var affect = target.GetAffectWithAbilityType(abilityComponent.Abilities[0].AbilityType);
                if (null != affect && affect.Source == this)
                    return;
                OnHit(target);
            }
        }
    }

    private IEnumerator ApplyOnTargetCoroutine(BaseEnemyEntity target)
    {
        yield return null;

        if (null != target && target.isAlive && target.isActive && this.AbleShootToEnemyType(target) && _enemiesToShoot.Contains(target))
        {
            if (abilityComponent.HasAbilities())
            {
                var affect = target.GetAffectWithAbilityType(abilityComponent.Abilities[0].AbilityType);
                if (null != affect && affect.Source == this)
                    yield break;
                OnHit(target);
            }
        }
    }

    public override void LateUpdate()
    {
        if (_haveToSortEnemies)
        {
            // Example: with 5 enemies and _newcomersCount 2, the first pass decrements to 1 and
            // reads index 5-1-1=3, and the second reads index 4, so newcomers are taken oldest
            // first from the tail.
            while (_newcomersCount > 0)
            {
                _newcomersCount--;
                var enemy = _enemiesToShoot[(_enemiesToShoot.Count - _newcomersCount - 1)];

                // Removing before adding keeps the ping-down handler from being subscribed twice
                // to the same enemy.
                enemy.onAbilityOnAffectPingDown -= OnAbilityOnAffectPingDown;
                enemy.onAbilityOnAffectPingDown += OnAbilityOnAffectPingDown;

                if (this.AbleShootToEnemyType(enemy))
                {
                    if (abilityComponent.HasAbilities())
                    {
                        var affect = enemy.GetAffectWithAbilityType(abilityComponent.Abilities[0].AbilityType);
                        // Skips this newcomer only; the remaining newcomers, the unapply queue
                        // and base.LateUpdate are still processed this frame.
                        if (null != affect && affect.Source == this)
                            continue;

                        OnHit(enemy);
                        // The deactivation handlers are added only after a hit, while the
                        // ping-down handler is added for every newcomer.
                        enemy.onAffectDeactivated += OnAffectDeactivated;
                        enemy.onDeactivated += OnEnemyDeactivated;
                    }
                }
            }
        }

        if (_enemiesToUnapply != null && _enemiesToUnapply.Count > 0)
        {
            while (_enemiesToUnapply.Count > 0)
            {
                var enemy = _enemiesToUnapply.Dequeue();
                // Unapplying needs the enemy's modifier component and this tower's modifier
                // component, plus a current modifier; otherwise the enemy is only unsubscribed.
                if (null != enemy.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
                {
                    if (abilityComponent.HasAbilities())
                    {
                        var affect = enemy.GetAffectWithAbilityType(abilityComponent.Abilities[0].AbilityType);
                        if (null != affect && affect.Source == this)
                        {
                            var ability =
                                affect.abilityComponent.GetAbilityWithType(abilityComponent.Abilities[0].AbilityType);
                            // Only an ability with a negative durationSeconds is pinged down here;
                            // other abilities are left alone.
                            if (ability.settings.durationSeconds < 0)
                            {
                                ability.PingDown(true);
                                ability.parentComponent.OnAbilityPingDown(ability);
                            }
                        }
                    }
                    else
                    {
                        enemy.modifierComponent.UnapplyModifier(modifierComponent.currentModifier);
                    }
                }

                // These handlers are removed whether or not anything was unapplied, while
                // onDeactivated stays subscribed until OnEnemyDeactivated runs.
                enemy.onAffectDeactivated -= OnAffectDeactivated;
                enemy.onAbilityOnAffectPingDown -= OnAbilityOnAffectPingDown;
            }
        }

        base.LateUpdate();
    }

    public override void OnTriggerExit(Collider collider)
    {
        base.OnTriggerExit(collider);
        // The base exit handling always runs, but only BoxCollider exits by living enemies are
        // queued for unapplying.
        if (!(collider is BoxCollider))
            return;

        var enemyForReference = collider.GetComponent<BaseEnemyEntity>();
        if (null != enemyForReference && enemyForReference.isAlive)
        {
            _enemiesToUnapply.Enqueue(enemyForReference);
        }
    }

	/// <summary>
	/// Applies the same ping-down or unapply step as the exit queue to every living, targetable
	/// enemy still in range, then unsubscribes all of them before base.Deactivate.
	/// </summary>
	public override void Deactivate()
	{
		foreach (var enemy in _enemiesToShoot)
        {
            if (null != enemy && enemy.isAlive && this.AbleShootToEnemyType(enemy) && null != enemy.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
			{
                if (abilityComponent.HasAbilities())
                {
                    var affect = enemy.GetAffectWithAbilityType(abilityComponent.Abilities[0].AbilityType);
                    if (null != affect && affect.Source == this)
                    {
                        var ability =
                            affect.abilityComponent.GetAbilityWithType(abilityComponent.Abilities[0].AbilityType);
                        if (ability.settings.durationSeconds < 0)
                        {
                            ability.PingDown(true);
                            ability.parentComponent.OnAbilityPingDown(ability);
                        }
                    }
                }
                else
                {
                    enemy.modifierComponent.UnapplyModifier(modifierComponent.currentModifier);
                }
			}

			enemy.onAffectDeactivated -= OnAffectDeactivated;
            enemy.onAbilityOnAffectPingDown -= OnAbilityOnAffectPingDown;
		}
		base.Deactivate();
	}

    /// <summary>
    /// Always false for this tower.
    /// </summary>
    public override bool IsNeedToSortEnemies { get { return false; } }

    /// <summary>
    /// Removes all three handlers this tower added, so a deactivated enemy no longer calls back
    /// into it.
    /// </summary>
    private void OnEnemyDeactivated(object sender, EventArgs e)
    {
        ((BaseEnemyEntity)sender).onAffectDeactivated -= OnAffectDeactivated;
        ((BaseEnemyEntity)sender).onAbilityOnAffectPingDown -= OnAbilityOnAffectPingDown;
        ((BaseEnemyEntity)sender).onDeactivated -= OnEnemyDeactivated;
    }
}
