/*
 * Makes the source enemy invisible by giving every material on its renderer a transparent shader,
 * setting its Invisible flag and telling all abilities on its affects to lose focus. WarmUp
 * records each material's _Color, and ApplyToModifier records each original shader.
 * UnapplyFromModifier uses both lists to restore shaders and colors. DestroyAbilityFX restores
 * only the shaders, and Deactivate only clears the flag. Enemies with the Antistealth flag get
 * neither the effect nor its FX.
 */
namespace com.fenbenix.td.affecting.abilities
{
	using com.fenbenix.td.affecting.modifiers;
	using com.fenbenix.td.core;
	using UnityEngine;
	using System.Collections.Generic;

	public class AbilityInvisible : Ability
	{
		/// <summary>
		/// Looked up by name when the ability is built; if Find gives null, ApplyToModifier skips
		/// the shader swap entirely.
		/// </summary>
		private Shader _invisibleShader;
		private Shader _normalShader;
		/// <summary>
		/// Holds the original shader of each material, in renderer order. Restoration reads it by
		/// index, so entry i must belong to materials[i].
		/// </summary>
		private List<Shader> _normalShaders;
		/// <summary>
		/// Holds the _Color of each material, captured in WarmUp and indexed like _normalShaders.
		/// Only UnapplyFromModifier writes these back.
		/// </summary>
		public List<Color> defaultColors;

		public AbilityInvisible()
			: base()
		{
			_invisibleShader = UnityEngine.Shader.Find("Mobile/Transparent/Mobile Blended VertexLit");
			_normalShader = UnityEngine.Shader.Find("Mobile/VertexLit Colored");
			if (_normalShaders == null)
				_normalShaders = new List<Shader>();
			else
				_normalShaders.Clear();

			if (defaultColors == null)
			{
				defaultColors = new List<Color>();
			}
			else
			{
				defaultColors.Clear();
				defaultColors.TrimExcess();
			}
		}

		public AbilityInvisible(AbilitySettingsSL settings)
			: base(settings)
		{
			_invisibleShader = UnityEngine.Shader.Find("Mobile/Transparent/Mobile Blended VertexLit");
			_normalShader = UnityEngine.Shader.Find("Mobile/VertexLit Colored");
			if (_normalShaders == null)
				_normalShaders = new List<Shader>();
			else
				_normalShaders.Clear();

			if (defaultColors == null)
			{
				defaultColors = new List<Color>();
			}
			else
			{
				defaultColors.Clear();
				defaultColors.TrimExcess();
			}
		}

		public override void WarmUp()
		{
			base.WarmUp();

			if (null != parentComponent && null != parentComponent.parentAffect)
			{
				BaseEnemyEntity be = parentComponent.parentAffect.Source as BaseEnemyEntity;
				if (null != be)
				{
					if (defaultColors == null)
					{
						defaultColors = new List<Color>();
					}

					// Adding stops once the list holds one color per material, so a second WarmUp
					// on the same instance adds nothing; for example, three materials that all
					// have _Color give exactly three entries.
					for (int i = 0; i < be.info.renderer.materials.Length; ++i)
					{
						if (be.info.renderer.materials[i].HasProperty("_Color") &&
							defaultColors.Count != be.info.renderer.materials.Length)
						{
							defaultColors.Add(be.info.renderer.materials[i].GetColor("_Color"));
						}
					}
				}
			}
		}

		protected override void AddAbilityFX()
		{
			if (null != parentComponent && null != parentComponent.parentAffect)
			{
				BaseEnemyEntity be = parentComponent.parentAffect.Source as BaseEnemyEntity;
				if (null != be)
				{
					// FX is shown only for enemies without Antistealth, the same rule
					// ApplyToModifier uses before it changes anything.
					if (!FlagsHelper.IsSet(be.enemyBitFlag, EnemyBitFlags.Antistealth))
					{
						base.AddAbilityFX();
					}
				}
			}
		}

		public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
		{
			if (base.ApplyToModifier(ref modifier, damageModifier))
			{
				// With the Attack trigger, invisibility needs a Health field whose modValue is
				// zero or below; a value of +5 returns false before anything happens.
				if (settings.trigger == AbilityTriggers.Attack)
				{
					if (!modifier.HasModifierField(ModifierFieldTypes.Health))
						return false;

					if (modifier.fields[ModifierFieldTypes.Health].modValue > 0)
						return false;
				}

				BaseEnemyEntity be = parentComponent.parentAffect.Source as BaseEnemyEntity;

				if (null != be)
				{
					// Enemies that are already invisible are skipped, so _normalShaders is never
					// overwritten with the transparent shader from an earlier application.
					if (!FlagsHelper.IsSet(be.enemyBitFlag, EnemyBitFlags.Antistealth) &&
						 !FlagsHelper.IsSet(be.enemyBitFlag, EnemyBitFlags.Invisible))
					{
						if (null != be.colorAnimatorComponent && be.colorAnimatorComponent.IsRunning)
						{
							be.colorAnimatorComponent.Reset();
						}

						if (null != _invisibleShader)
						{
							if (_normalShaders == null)
								_normalShaders = new List<Shader>();
							else
								_normalShaders.Clear();

							// Each original shader is stored before it is replaced, keeping list
							// index and material index paired for the later restore.
							for (int i = 0; i < be.info.renderer.materials.Length; ++i)
							{
								_normalShaders.Add(be.info.renderer.materials[i].shader);
								be.info.renderer.materials[i].shader = _invisibleShader;
							}
						}

						if (!FlagsHelper.IsSet(be.enemyBitFlag, EnemyBitFlags.Invisible))
						{
							// Every ability on every affect of the enemy is told to LoseFocus
							// before the Invisible flag is set.
							foreach (Affect aff in be.Affects)
							{
								foreach (IAbility ab in aff.abilityComponent.Abilities)
								{
									ab.LoseFocus();
								}
							}
							be.SetBitType(EnemyBitFlags.Invisible);
						}
					}
				}
			}
			// The result is false on every path; the effect acts on the entity, and this method
			// itself makes no edit to the modifier.
			return false;
		}

		public override bool UnapplyFromModifier(ref Modifier modifier)
		{
			if (base.UnapplyFromModifier(ref modifier))
			{
				if (null != parentComponent && null != parentComponent.parentAffect && parentComponent.parentAffect.Source != null)
				{
					BaseEnemyEntity be = parentComponent.parentAffect.Source as BaseEnemyEntity;

					if (null != be)
					{
						if (FlagsHelper.IsSet(be.enemyBitFlag, EnemyBitFlags.Invisible))
						{
							be.UnsetBitType(EnemyBitFlags.Invisible);
						}

						if (null != _normalShader)
						{
							for (int i = 0; i < be.info.renderer.materials.Length; ++i)
							{
								// The Count guard means nothing is touched if no shaders were
								// captured, for example when _invisibleShader was null during
								// apply.
								if (_normalShaders != null && _normalShaders.Count > i)
								{
									be.info.renderer.materials[i].shader = _normalShaders[i];
									if (be.info.renderer.materials[i].HasProperty("_Color") &&
										defaultColors != null && defaultColors.Count > i)
									{
										be.info.renderer.materials[i].SetColor("_Color", defaultColors[i]);
									}
								}
							}
						}

						if (null != be.colorAnimatorComponent)
						{
							be.colorAnimatorComponent.Reset();
						}
					}
				}

				_isWorking = true;
				return true;
			}
			return false;
		}

		protected override void DestroyAbilityFX()
		{
			// If the ability never started, there is nothing to undo and the base cleanup is
			// skipped too.
			if (!_wasStarted)
				return;

			if (null != parentComponent && null != parentComponent.parentAffect && parentComponent.parentAffect.Source != null)
			{
				BaseEnemyEntity be = parentComponent.parentAffect.Source as BaseEnemyEntity;

				if (null != be)
				{
					if (FlagsHelper.IsSet(be.enemyBitFlag, EnemyBitFlags.Invisible))
					{
						be.UnsetBitType(EnemyBitFlags.Invisible);
					}

					if (null != _normalShader)
					{
						for (int i = 0; i < be.info.renderer.materials.Length; ++i)
						{
							if (_normalShaders != null && _normalShaders.Count > i)
							{
								// Only shaders are restored here; material colors stay as they
								// are, unlike in UnapplyFromModifier.
								be.info.renderer.materials[i].shader = _normalShaders[i];
							}
						}
					}

					if (null != be.colorAnimatorComponent)
					{
						be.colorAnimatorComponent.Reset();
					}
				}
			}
			base.DestroyAbilityFX();
		}

		public override void Deactivate()
		{
			// Only the Invisible flag is cleared here; shaders and colors are restored in
			// UnapplyFromModifier or DestroyAbilityFX.
			if (null != parentComponent && null != parentComponent.parentAffect &&
				parentComponent.parentAffect.Source != null)
			{
				BaseEnemyEntity be = parentComponent.parentAffect.Source as BaseEnemyEntity;

				if (null != be && FlagsHelper.IsSet(be.enemyBitFlag, EnemyBitFlags.Invisible))
				{
					be.UnsetBitType(EnemyBitFlags.Invisible);
				}
			}
			base.Deactivate();
		}
	}
}
