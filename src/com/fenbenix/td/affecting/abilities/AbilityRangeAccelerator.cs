/*
 * Works as an aura that speeds up path-moving, non-totem enemies inside its radius. On entry, each
 * enemy gets a pooled Affect with a new Accelerator built from this ability's duration,
 * speedPercent and fx. On exit or Deactivate, Accelerators from this owner with a negative
 * duration are pinged down. An enemy that already has a started Accelerator with negative duration
 * and a non-Attack trigger is watched instead. It gets this aura's boost once that affect
 * deactivates, provided it is still in _enemiesToAffect.
 */
namespace com.fenbenix.td.affecting.abilities
{
	using com.fenbenix.td.affecting.modifiers;
	using com.fenbenix.td.core;
	using System.Collections.Generic;
	using System;

	public class AbilityRangeAccelerator : Ability
	{
		private bool _startAffectingSplash;

		public AbilityRangeAccelerator()
			: base()
		{
		}

		public AbilityRangeAccelerator(AbilitySettingsSL settings)
			: base(settings)
		{
		}

		public override void Start()
		{
			base.Start();

			if (null != parentComponent && null != parentComponent.parentAffect)
			{
				if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
				{
					parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
				}
			}
		}

		protected override void OnTriggerEnterHandler(BaseEnemyEntity enemyInRange)
		{
			base.OnTriggerEnterHandler(enemyInRange);

			// Only enemies moved by MoveByPathComponent are affected, and totems are excluded.
			if (enemyInRange != null && null != enemyInRange.moveComponent &&
					enemyInRange.moveComponent is MoveByPathComponent && !enemyInRange.isTotem)
			{
				Affect speeding = enemyInRange.GetStartedAffectWithAbilityType(AbilityTypes.Accelerator);
				if (null != speeding)
				{
					IAbility ability = speeding.abilityComponent.GetAbilityWithType(AbilityTypes.Accelerator);

					// An existing Accelerator of the open-ended, non-Attack kind blocks a second
					// one. The enemy is watched so the aura can apply once that affect ends.
					if (ability.settings.durationSeconds < 0 && ability.settings.trigger != AbilityTriggers.Attack)
					{
						enemyInRange.onAffectDeactivated += OnAffectDeactivated;
					}
				}
				else
				{
					if (enemyInRange.isAlive && enemyInRange.isActive)
					{
						ApplyOnTarget(enemyInRange);
					}
				}
			}
		}

		protected override void OnTriggerExitHandler(BaseEnemyEntity enemyOutRange)
		{
			if (null != enemyOutRange)
			{
				Affect speeding = enemyOutRange.GetStartedAffectWithAbilityType(AbilityTypes.Accelerator);
				// Only accelerators whose affect came from this owner are ended, so a boost from
				// another source survives the exit.
				if (null != speeding && speeding.Source == parentComponent.Owner)
				{
					IAbility ability = speeding.abilityComponent.GetAbilityWithType(AbilityTypes.Accelerator);

					if (ability.settings.durationSeconds < 0 && ability.settings.trigger != AbilityTriggers.Attack)
					{
						ability.PingDown(true);
						ability.parentComponent.OnAbilityPingDown(ability);
					}
				}
			}
		}

		private void OnAffectDeactivated(object sender, System.EventArgs e)
		{
			Affect aff = sender as Affect;
			if (aff == null) return;
			BaseEnemyEntity ge = (sender as Affect).Destination as BaseEnemyEntity;

			// Deactivations of affects from this same owner are ignored; only affects from other
			// sources lead to reapplying.
			if (null != aff && null != parentComponent && aff.Source == parentComponent.Owner)
			{
				return;
			}

			// The enemy must still be in range. The handler is removed before applying, so it runs
			// once per subscription.
			if (null != ge && _enemiesToAffect.Contains(ge))
			{
				ge.onAffectDeactivated -= OnAffectDeactivated;

				ApplyOnTarget(ge);
			}
		}

		public override void Deactivate()
		{
			if (_enemiesToAffect != null)
			{
				foreach (BaseEnemyEntity ge in _enemiesToAffect)
				{
					if (null != ge && ge.isAlive && ge.isActive)
					{
						Affect aff = ge.GetStartedAffectWithAbilityType(AbilityTypes.Accelerator);
						if (aff != null && aff.Source == parentComponent.Owner)
						{
							IAbility reducer = aff.abilityComponent.GetAbilityWithType(AbilityTypes.Accelerator);
							// Unlike the exit handler, the trigger type is not checked here.
							if (reducer.settings.durationSeconds < 0)
							{
								reducer.PingDown(true);
								reducer.parentComponent.OnAbilityPingDown(reducer);
							}
						}
					}
				}
			}
			base.Deactivate();
		}

		private void ApplyOnTarget(BaseEnemyEntity ge)
		{
			Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
			if (null != affect)
			{
				AbilitySL abilityStuct = new AbilitySL();
				abilityStuct.settings = new AbilitySettingsSL();
				abilityStuct.settings.abilityType = AbilityTypes.Accelerator;
				abilityStuct.settings.durationSeconds = settings.durationSeconds;
				abilityStuct.settings.speedPercent = settings.speedPercent;
				abilityStuct.settings.fx = settings.fx;
				AbilityAccelerator ability = Ability.CreateAbility(abilityStuct.settings.CloneSettings()) as AbilityAccelerator;
				ability.Deactivated = false;
				ability.WaitForPingUp = true;

				List<IAbility> affectAbilities = new List<IAbility>();
				affectAbilities.Add(ability);

				// The modifier is empty; the speed change comes only from the Accelerator ability.
				affect.InitializeAffect(new Modifier(), affectAbilities, 1);
				affect.Activate();
				affect.ApplyToEntityBy(ge, parentComponent.Owner);
			}
		}
	}
}
