/*
 * Works as a mine that holds its damage until an enemy enters its collider. ApplyToModifier moves
 * the whole incoming modifier into _splashModifier and empties the original. It also keeps a clone
 * of the parent's Splash ability and removes that ability from the parent. When an enemy the magic
 * shooter can target enters range, one pooled Affect is applied, carrying the stored modifier, a
 * camera-shake field and the splash. The mine then deactivates itself.
 */
namespace com.fenbenix.td.affecting.abilities
{
	using com.fenbenix.td.affecting.modifiers;
	using com.fenbenix.td.core;
	using UnityEngine;
	using System.Collections.Generic;

	public class AbilityMine : Ability
	{
		private Modifier _splashModifier;
		private AbilitySplash _splashAbility;

		public AbilityMine()
			: base()
		{
		}

		public AbilityMine(AbilitySettingsSL settings)
			: base(settings)
		{
		}

		public override float GetAbilityFirstValue(Modifier modifier)
		{
			return settings.healthReal * VisualDamageCoef;
		}

		public override void Reset()
		{
			base.Reset();
		}

		public override void Start()
		{
			base.Start();

			if (null != parentComponent && null != parentComponent.parentAffect)
			{
				if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
				{
					parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(
						settings.radius, this, 60, new Vector3(0f, 50f, 0f));
				}
			}
		}

		public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
		{
			if (base.ApplyToModifier(ref modifier, damageModifier))
			{
				// This line requires the parent to hold a Splash ability, because the result of
				// GetAnyAbilityWithType is used without a check. The original is removed so that
				// it only runs through the mine.
				_splashAbility = Ability.CreateAbility(
					parentComponent.GetAnyAbilityWithType(AbilityTypes.Splash).settings.CloneSettings()) as AbilitySplash;
				parentComponent.RemoveAbilityWithTypes(AbilityTypes.Splash);

				_splashModifier = modifier.DeepCopy();
				// Emptying the fields leaves the carrying modifier with nothing to apply directly;
				// all damage waits in _splashModifier.
				modifier.fields.Clear();

				return true;
			}
			return false;
		}

		protected override void OnTriggerEnterHandler(BaseEnemyEntity enemyInRange)
		{
			base.OnTriggerEnterHandler(enemyInRange);

			// Once deactivated, later entries are ignored, so the mine triggers at most once.
			if (Deactivated)
				return;

			if (enemyInRange != null && null != enemyInRange.moveComponent &&
					 ((BaseMagicShooter)parentComponent.parentAffect.Source).AbleShootToEnemyType(enemyInRange))
			{
				Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
				if (null != affect)
				{
					List<IAbility> affectAbilities = new List<IAbility>();
					affectAbilities.Add(_splashAbility);
					ModifierField shakeModifier = new ModifierField();
					shakeModifier.modType = ModifierFieldTypes.ShakeCamera;
					shakeModifier.modValue = 1.5f;

					// The shake field is added to the stored modifier itself, not to a copy.
					_splashModifier.AddField(shakeModifier);

					affect.InitializeAffect(_splashModifier, affectAbilities, 1);
					affect.Activate();
					affect.ApplyToEntityBy(enemyInRange, parentComponent.parentAffect.Source);
					Deactivate();
				}
			}
		}
	}
}
