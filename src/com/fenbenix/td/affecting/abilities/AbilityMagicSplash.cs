/*
 * Delivers splash damage through a trigger collider. Start creates a collider of settings.radius
 * with this ability as its delegate. Each enemy that enters gets a pooled Affect holding a copy of
 * _splashModifier and fresh clones of the sub-abilities. WarmUp moves every other ability type
 * from the parent component into _subAbilities and discards it there, so those abilities reach
 * targets only through the splash. ApplyToModifier captures the modifier the splash will carry.
 */
namespace com.fenbenix.td.affecting.abilities
{
	using System.Collections.Generic;
	using com.fenbenix.td.affecting.modifiers;
	using com.fenbenix.td.core;
	using UnityEngine;


	public class AbilityMagicSplash : Ability
	{
		private bool _triggerStayDone;
		private Modifier _splashModifier;
		/// <summary>
		/// Abilities taken from the parent in WarmUp. Only their settings are used, cloned again
		/// for each target.
		/// </summary>
		private List<IAbility> _subAbilities;

		public AbilityMagicSplash()
			: base()
		{
		}

		public AbilityMagicSplash(AbilitySettingsSL settings)
			: base(settings)
		{
		}

		#region Ability's overridden functions
		public override float GetAbilityFirstValue(Modifier modifier)
		{
			if (null != modifier)
			{
				float damage = modifier.GetFieldByType(ModifierFieldTypes.Health).modValue;

				// A healthPercent of 0 counts as 100%. For example, a modValue of -40 with
				// healthPercent 50 gives -40 × 0.5 × VisualDamageCoef.
				damage = damage * ((settings.healthPercent != 0 ? settings.healthPercent / 100f : 1) * VisualDamageCoef);

				return damage;
			}
			return settings.healthPercent * VisualDamageCoef;
		}

		public override float GetAbilitySecondValue(Modifier modifier)
		{
			return settings.durationSeconds;
		}

		public override void Reset()
		{
			base.Reset();
			if (_subAbilities == null)
				_subAbilities = new List<IAbility>();
			else
				_subAbilities.Clear();
		}

		public override void WarmUp()
		{
			// Sub-abilities are collected only when the parent holds at least one ability besides
			// this one.
			if (parentComponent.Abilities != null && parentComponent.Abilities.Count > 1)
			{
				_subAbilities = parentComponent.CloneExcludeType(this.AbilityType);
				if (_subAbilities != null)
				{
					foreach (IAbility ia in _subAbilities)
					{
						parentComponent.DiscardAbility(ia.AbilityType);
					}
				}
			}
			// The base WarmUp runs after the other abilities have been discarded from the parent.
			base.WarmUp();
		}

		public override void Start()
		{
			base.Start();

			if (null != parentComponent && null != parentComponent.parentAffect)
			{
				// Unity's object truthiness is used here: the collider is made only when the
				// affect's gameObject exists and the radius is positive.
				if (parentComponent.parentAffect.info.gameObject && settings.radius > 0)
				{
					parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
				}
			}
		}

		public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
		{
			if (base.ApplyToModifier(ref modifier, damageModifier))
			{
				// The splash carries a full copy of the incoming modifier, taken before any check
				// or edit.
				_splashModifier = modifier.DeepCopy();
				if (settings.healthPercent != 0 && settings.radius > 0)
				{
					if (modifier.HasModifierField(ModifierFieldTypes.Health) || null != _splashModifier)
					{
						if (null == _splashModifier)
						{
							ModifierField aoeModifierField = modifier.GetFieldByType(ModifierFieldTypes.Health);
							Modifier splashModifier = new Modifier();
							ModifierField splashDefaultDamage = new ModifierField();
							splashDefaultDamage.isApplyToDefault = false;
							splashDefaultDamage.valueType.type = ModifierValueTypes.isRealValue;
							splashDefaultDamage.modType = ModifierFieldTypes.Health;
							splashDefaultDamage.modValue = (-modifier.fields[ModifierFieldTypes.Health].defaultValue * settings.healthPercent) * 0.01f;
							splashDefaultDamage.defaultValue = splashDefaultDamage.modValue;
							splashDefaultDamage.applyType = aoeModifierField.applyType;

							splashModifier.AddField(splashDefaultDamage);

							_splashModifier = splashModifier;

							if (modifier.HasModifierField(ModifierFieldTypes.ShakeCamera))
							{
								modifier = modifier.DeepCopyExcludeType(ModifierFieldTypes.ShakeCamera);
							}

							else
							{
								modifier.fields.Clear();
							}

							if (null != damageModifier)
							{
								_splashModifier = _splashModifier + damageModifier;
							}
						}
					}

					// The result is true whenever healthPercent is nonzero and radius is positive;
					// otherwise it is false, though _splashModifier has still been replaced.
					return true;
				}
			}
			return false;
		}

		public override bool ReplaceAbility(IAbility replacedAbility)
		{
			// This ability never takes the place of another.
			return false;
		}
		#endregion


		protected override void OnTriggerEnterHandler(BaseEnemyEntity enemyInRange)
		{
			base.OnTriggerEnterHandler(enemyInRange);

			ApplyOnTarget(enemyInRange);
		}

		private void ApplyOnTarget(BaseEnemyEntity target)
		{
			if (target == null)
			{
				return;
			}

			// Dead or inactive enemies get nothing.
			if (target.isAlive && target.isActive)
			{
				BaseShooter shooter = parentComponent.parentAffect.Source as BaseShooter;
				BaseMagicShooter mshooter = null;
				if (null == shooter)
				{
					// The source is either a shooter itself, or an Affect whose own Source is a
					// magic shooter, as happens when an affect produced this splash.
					if (parentComponent.parentAffect.Source is Affect)
					{
						mshooter = ((Affect)parentComponent.parentAffect.Source).Source as BaseMagicShooter;
					}
					else
					{
						mshooter = parentComponent.parentAffect.Source as BaseMagicShooter;
					}
				}

				// The target is skipped unless FlagsHelper.IsSet accepts its flag against the
				// shooter's EnemyBitFlags mask.
				if (null != shooter &&
						!FlagsHelper.IsSet(shooter.EnemyBitFlags, target.enemyBitFlag))
				{
					return;
				}
				if (null != mshooter &&
						!FlagsHelper.IsSet(mshooter.EnemyBitFlags, target.enemyBitFlag))
				{
					return;
				}

				Affect affect = GameManager.Instance.AffectsPool.GetFreeObject();
				if (null != affect)
				{
					// Each target gets new ability instances built from cloned settings, so no two
					// targets share ability state.
					List<IAbility> affectAbilities = new List<IAbility>();
					if (null != _subAbilities)
					{
						foreach (Ability subAbility in _subAbilities)
						{
							IAbility ability = Ability.CreateAbility(subAbility.settings.CloneSettings());
							affectAbilities.Add(ability);
						}
					}
					// A fresh deep copy is made for each target, so one target's affect cannot
					// change what later targets receive.
					affect.InitializeAffect(_splashModifier.DeepCopy(), affectAbilities, 1);
					affect.Activate();
					affect.ApplyToEntityBy(target, parentComponent.Owner);
				}
			}
		}
	}
}
