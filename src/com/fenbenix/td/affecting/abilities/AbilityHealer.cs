/*
 * Heals damaged enemies near a healer. Start gives the parent affect a collider of settings.radius
 * and queues the affect's source enemy in _enemiesToAffect. When an incoming modifier has no
 * health field, ApplyToModifier builds a percent health modifier. It applies this to each queued
 * enemy that is alive, active, not a totem and not at its default health, and spawns the
 * configured FX on each one. Deactivate and Reset empty the list.
 */
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
	public class AbilityHealer: Ability
	{
	  public AbilityHealer()
      {
      if (_enemiesToAffect == null)
      {
        _enemiesToAffect = new List<BaseEnemyEntity>();
      }
      else
      {
        _enemiesToAffect.Clear();
      }
      }

	  public AbilityHealer(AbilitySettingsSL settings) : base(settings)
	  {
	  }

	  public override void Start()
	  {
		base.Start();
		if (parentComponent != null)
		{
		  if (parentComponent.parentAffect != null)
		  {
			if (parentComponent.parentAffect.info.gameObject)
			{
			  if (settings != null)
			  {
				if (settings.radius > 0)
				{
				  parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this, 2);
				}
			  }

			  // The source, when it is an enemy, is queued as a heal target.
			  BaseEnemyEntity controlledEnemy = parentComponent.parentAffect.Source as BaseEnemyEntity;
			  if (controlledEnemy != null)
			  {
					_enemiesToAffect.Add(controlledEnemy);
					_haveToApplyOnTarget = true;
					_newcomersCount++;
			  }

			}
		  }
		}
	  }

	  /// <summary>
	  /// Left empty, so the healer spawns no base ability FX.
	  /// </summary>
	  protected override void AddAbilityFX()
	  {
	  }

	  public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
	  {
		if (base.ApplyToModifier(ref modifier, damageModifier))
		{
		  if ((settings.healthPercent != 0) && (settings.radius > 0) && (_enemiesToAffect.Count > 0))
		  {
			// Healing runs only when the modifier has no health field; a modifier that already has
			// one makes this return false.
			if (!modifier.HasModifierField(ModifierFieldTypes.Health))
			{
					Modifier healthModifier = new Modifier();
					ModifierField mod = new ModifierField();
					mod.isApplyToDefault = false;
					// The heal field is additive, marked as a percent taken from the default
					// value, and kept out of defaults.
					mod.valueType.fromDefault = true;
					mod.valueType.type = ModifierValueTypes.isPercent;
					mod.modType = ModifierFieldTypes.Health;
					mod.modValue = settings.healthPercent;
					mod.defaultValue = mod.modValue;
					mod.applyType = ModifierApplyTypes.Additive;

					healthModifier.AddField(mod);

					foreach(var enemy in _enemiesToAffect)
					{
					  BaseEnemyEntity targetEnemy = enemy;
					  if (targetEnemy.isAlive && targetEnemy.isActive && !targetEnemy.isTotem)
					  {
					    ModifierField enemyHealth = targetEnemy.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health);
					    // Enemies whose health equals their default are skipped, so they get
					    // neither the heal nor the FX.
					    if (enemyHealth.modValue == enemyHealth.defaultValue)
                        {
                          continue;
                        }

						if (!string.IsNullOrEmpty(settings.fx.Name))
            {
              // FX objects are looked up by the lowercased name.
              GameEntity healFxGameEntity = Library.Instance.GetSessionFXObjectByName(settings.fx.Name.ToLower());

              if (null != healFxGameEntity)
              {
                // A following FX is parented to the enemy at its origin. Otherwise it is placed at
                // the source's position and stays there.
                if (settings.fx.follow)
                {
                  healFxGameEntity.info.transform.parent = targetEnemy.info.transform;
                  healFxGameEntity.info.transform.localPosition = Vector3.zero;
                }
                else
                {
                  healFxGameEntity.info.transform.position = parentComponent.parentAffect.Source.info.transform.position;
                }

                if (settings.fx.duration != 0)
                {
                  // A non-zero duration schedules removal after that delay, and the enemy's
                  // deactivation is also wired to the destroyer's handler.
                  AutoDestroyer destroyerComponent = healFxGameEntity.AddAutoDestroyer();
                  
                  destroyerComponent.InitWithGameManager();
                  
                  targetEnemy.onDeactivated += new System.EventHandler(destroyerComponent.OnOwnerDeactivated);
                  destroyerComponent.SetDelay = settings.fx.duration;
                  destroyerComponent.Run();
                }
              }
            }
							targetEnemy.modifierComponent.ApplyModifier(healthModifier, false);
					  }
					}
			  return true;			
			}

		  }
		}
		return false;
	  }

	  public override void Deactivate()
	  {
		// The target list is emptied before the base deactivation runs.
		_enemiesToAffect.Clear();

		base.Deactivate();
	  }

	  public override void Reset()
	  {
		  base.Reset();
		  _enemiesToAffect.Clear();
	  }
	}
}
