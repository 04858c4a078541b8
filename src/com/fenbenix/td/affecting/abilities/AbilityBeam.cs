/*
 * A continuous beam from a shooter to its target whose damage grows with each hit. Start caches
 * the source shooter and subscribes to its modifier changes, so _defaultDamage follows the
 * shooter's Health value. ApplyToModifier adds a Health field scaled by _beamTickCounter. Update
 * redraws the line and deactivates the beam once the shooter stops targeting the destination.
 * Reset clears the tick count and focus flag for reuse.
 */
using System;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityBeam : Ability
    {
        protected int _attackCount;
        /// <summary>
        /// The number of hits counted so far, capped at settings.tickCount; it scales the added
        /// damage.
        /// </summary>
        protected int _beamTickCounter;
        protected LineRenderer _lineRenderer;

        /// <summary>
        /// Once set, every Update calls Deactivate until Reset or the constructor clears it.
        /// </summary>
        private bool _losedFocus;
        private float _defaultDamage;
        private BaseShooter _shooter;

        public AbilityBeam(AbilitySettingsSL settings)
            : base(settings)
        {
            _beamTickCounter = 0;
            _defaultDamage = 0;
            _losedFocus = false;
        }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.healthPercent;
        }

        public override float GetAbilitySecondValue(Modifier modifier)
        {
            return settings.tickCount;
        }

        /// <summary>
        /// A fixed multiplier of 2, whatever the modifier.
        /// </summary>
        public override float GetAbilityMultiplierDPS(Modifier modifier)
        {
            return 2.0f;
        }

        public override void Start()
        {
            base.Start();

            _shooter = parentComponent.parentAffect.Source as BaseShooter;
            if (null != _shooter)
            {
                // Removing before adding keeps exactly one subscription per handler even when
                // Start runs again on a reused ability.
                _shooter.modifierComponent.onModifierApplied -= OnShooterModifiersChange;
                _shooter.modifierComponent.onModifierApplied += OnShooterModifiersChange;
                _shooter.modifierComponent.onModifierUnapplied -= OnShooterModifiersChange;
                _shooter.modifierComponent.onModifierUnapplied += OnShooterModifiersChange;
            }

            _nextUnapplyTime = -1.0f;
        }

        protected override void AddAbilityFX()
        {
            base.AddAbilityFX();

            if (null != _abilityFX)
            {
                // Point 0 is the target and point 1 the source; Update keeps both in step with the
                // moving entities.
                _lineRenderer = _abilityFX.GetComponent<LineRenderer>();

                if (null != _lineRenderer)
                {
                    _lineRenderer.SetPosition(0, parentComponent.parentAffect.Destination.info.transform.position);
                    _lineRenderer.SetPosition(1, parentComponent.parentAffect.Source.info.transform.position);
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (IsWorking && null != parentComponent && null != parentComponent.parentAffect)
            {
                if (null != _lineRenderer)
                {
                    _lineRenderer.SetPosition(0, parentComponent.parentAffect.Destination.info.transform.position);
                    _lineRenderer.SetPosition(1, parentComponent.parentAffect.Source.info.transform.position);
                }

                if (
                    parentComponent.parentAffect.Source != null
                    && parentComponent.parentAffect.Destination != null
                    && null != _shooter
                )
                {
                    // Focus is lost when the target has left the shooter's enemiesToShoot list or
                    // is no longer its currentEnemyToShoot.
                    if (!_shooter.enemiesToShoot.Contains(parentComponent.parentAffect.Destination as BaseEnemyEntity)
                        || parentComponent.parentAffect.Destination != _shooter.currentEnemyToShoot)
                    {
                        _losedFocus = true;
                    }
                }

            }
            
            // This check sits outside the working block, so a flag set by LoseFocus also leads
            // here on later Updates.
            if (_losedFocus)
            {
                Deactivate();
            }
        }

        /// <summary>
        /// If the modifier already has a Health field, this only captures the shooter's damage when
        /// none is known yet. Otherwise a scaled Health field is added, the tick count advances and
        /// PingUp runs. Returns true whenever the base apply succeeds.
        /// </summary>
        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (modifier.HasModifierField(ModifierFieldTypes.Health))
                {
                    if (_defaultDamage == 0 && null != _shooter)
                    {
                        _defaultDamage = _shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
                    }
                }
                else
                {
                    ModifierField modifierField = new ModifierField();
                    modifierField.isApplyToDefault = false;
                    modifierField.valueType.type = ModifierValueTypes.isRealValue;
                    modifierField.modType = ModifierFieldTypes.Health;
                    // Damage is base * (1 + healthPercent * ticks / 100), using the count before
                    // it is increased, so the first hit deals base damage. Example: base 10,
                    // healthPercent 20 and counter 2 give 10 + 10 * 20 * 2 * 0.01 = 14. With
                    // tickCount 5 the counter stops at 5, and damage levels off at 20.
                    modifierField.modValue = _defaultDamage + _defaultDamage * settings.healthPercent * _beamTickCounter * 0.01f;
                    modifierField.defaultValue = modifierField.modValue;
                    modifierField.applyType = ModifierApplyTypes.Additive;
                    modifier.AddField(modifierField);

                    if (_beamTickCounter < settings.tickCount)
                    {
                        _beamTickCounter++;
                    }

                    PingUp(false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Plays only the first event named Activate, after setting its volume to full. That event
        /// object belongs to the settings' sfx array, so the volume change stays on it. The sound
        /// is attached to the shooter's transform when a shooter is known; otherwise null is
        /// passed.
        /// </summary>
        public override void PlayAbilitySound()
        {
            if (settings.sfx != null)
            {
                foreach (GameEntitySFXSL entitySfxEvent in settings.sfx)
                {
                    if (entitySfxEvent.eventName.Equals("Activate"))
                    {
                        entitySfxEvent.relativeVolume = 1.0f;
                        Transform parentTransform = null;
                        if (null != _shooter)
                        {
                            parentTransform = _shooter.gameObject.transform;
                        }
                        AudioManager.Instance.PlayEvent(entitySfxEvent, parentTransform);
                        break;
                    }
                }
            }
        }

        public override bool ReplaceAbility(IAbility replacedAbility)
        {
            // Только если это та же башня
            if (replacedAbility.parentComponent.parentAffect.Source == parentComponent.parentAffect.Source)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clearing the counter and the focus flag lets a reused beam restart from base damage and
        /// stop deactivating itself.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _beamTickCounter = 0;
            _losedFocus = false;
        }

        /// <summary>
        /// Ends the beam at once; the flag also makes later Updates deactivate it until Reset.
        /// </summary>
        public override void LoseFocus()
        {
            _losedFocus = true;
            Deactivate();
        }

        /// <summary>
        /// Keeps _defaultDamage equal to the shooter's current Health value after any apply or
        /// unapply on the shooter, so changes to the shooter feed into the next hit.
        /// </summary>
        private void OnShooterModifiersChange(Modifier applyModifier)
        {
            if (null != _shooter)
            {
                _defaultDamage = _shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
            }
        }

        public int attackCount
        {
            get { return _attackCount; }
        }

        public int beamTickCounter
        {
            get { return _beamTickCounter; }
        }

        public float defaultDamage
        {
            get { return _defaultDamage; }
        }
    }
}
