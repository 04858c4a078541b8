/*
 * Tower ability that boosts field tiles in range with a modifier built from its settings. Start
 * builds that modifier and sizes a trigger collider from the tower's fire range or
 * settings.radius. OnTriggerEnter records each new tile, subscribes to its boost event and boosts
 * it. An upgrade reloads settings from the tower's Booster ability, boosts every recorded tile
 * again and resizes the collider. Deactivate unboosts and unsubscribes all tiles.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityBooster : Ability
    {
        /// <summary>
        /// Tiles boosted by this tower; a tile's handler subscription lasts exactly as long as its
        /// entry here.
        /// </summary>
        private List<FieldTileEntity> _tilesInRange;
		private BaseTowerEntity _parentTower;
		/// <summary>
		/// The settings in use, replaced on upgrade; the inherited settings stay as first created.
		/// </summary>
		private AbilitySettingsSL _boosterSettings;
		private Modifier _boosterModifier;

        public AbilityBooster(AbilitySettingsSL settings)
            : base(settings)
        {
            if (_tilesInRange == null)
            {
                _tilesInRange = new List<FieldTileEntity>();
            }
            else
            {
                _tilesInRange.Clear();
                _tilesInRange.TrimExcess();
            }
        }

        /// <summary>
        /// Empties the tile list and trims its capacity, so a reused instance starts with no tiles.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (_tilesInRange == null)
            {
                _tilesInRange = new List<FieldTileEntity>();
            }
            else
            {
                _tilesInRange.Clear();
                _tilesInRange.TrimExcess();
            }
        }

        public override void Start()
        {
            base.Start();

            _tilesInRange.Clear();

            // The affect's object is moved to the towers layer before the collider is built.
            parentComponent.parentAffect.info.gameObject.layer = LayerMask.NameToLayer(Constants.TOWERS_LAYER);

            _parentTower = parentComponent.parentAffect.Destination as BaseTowerEntity;
            _boosterSettings = settings;
            _boosterModifier = _boosterSettings.boosterModifier.GetModifier();
            
			float baseRadius = _boosterSettings.radius;
			// A FireRange field on the tower's current modifier overrides settings.radius. A
			// radius of 0 or less leaves the collider unbuilt.
			if(_parentTower.shooter.modifierComponent.currentModifier.HasModifierField (ModifierFieldTypes.FireRange))
			{
				baseRadius = _parentTower.shooter.modifierComponent.currentModifier.GetFieldByType (ModifierFieldTypes.FireRange).modValue;
			}

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                if (parentComponent.parentAffect.info.gameObject && baseRadius > 0.0f)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(baseRadius, this);
                }
            }
        }
        
        /// <summary>
        /// The Contains check keeps a tile from being added or subscribed twice when its collider
        /// enters again.
        /// </summary>
        public override void OnTriggerEnter(Collider collider)
        {
            FieldTileEntity tile = collider.transform.GetComponent<FieldTileEntity>();
            if (tile != null)
            {
                if (!_tilesInRange.Contains(tile))
                {
                    _tilesInRange.Add(tile);
                    tile.onBoostEvent += OnBoostTileHandler;
                    ApplyOnTile(tile);
                }
            }
        }

        /// <summary>
        /// Tiles are unboosted and unsubscribed before the list is cleared and the base
        /// deactivates, so no tile keeps this tower's boost or handler.
        /// </summary>
        public override void Deactivate()
        {
            if (_tilesInRange != null)
            {
                for (int i = 0; i < _tilesInRange.Count; i++)
                {
                    UnapplyBooster(_tilesInRange[i]);
                }
                _tilesInRange.Clear();
            }

            base.Deactivate();
        }

        /// <summary>
        /// Only upgrades of this tower count. The collider is resized with UpdateColliderWithRadius
        /// rather than rebuilt, so tiles already inside stay recorded and receive the new modifier
        /// through ApplyOnTile.
        /// </summary>
        public override void GamePlayStateHasChangedHandler(GamePlayStates playState, EventArgs e)
        {
            if (playState == GamePlayStates.UpgradeTower)
            {
                UpgradeTowerEventArgs upgradeArgs = e as UpgradeTowerEventArgs;

                if (_parentTower != null && upgradeArgs != null && null != upgradeArgs.UpgradedTower && _parentTower == upgradeArgs.UpgradedTower)
                {
                    _boosterSettings = _parentTower.shooter.abilityComponent.GetAbilityWithType(AbilityTypes.Booster).settings;
                    _boosterModifier = _boosterSettings.boosterModifier.GetModifier();

                    if (_tilesInRange != null)
                    {
                        for (int i = 0; i < _tilesInRange.Count; i++ )
                        {
                            ApplyOnTile(_tilesInRange[i]);
                        }
                    }


                    float baseRadius = _boosterSettings.radius;
                    if (_parentTower.shooter.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
                    {
                        baseRadius = _parentTower.shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
                    }

                    if (null != parentComponent && null != parentComponent.parentAffect)
                    {
                        if (baseRadius > 0.0f)
                        {
                            parentComponent.parentAffect.UpdateColliderWithRadius(baseRadius);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When a tile reports it is no longer boosted by some other tower, this tower boosts it
        /// again with its own modifier, so a tile inside several boosters' ranges regains a boost.
        /// </summary>
        private void OnBoostTileHandler(object sender, EventArgs e)
        {
            BoostedEventArgs boostedArgs = e as BoostedEventArgs;
            if (boostedArgs != null && !boostedArgs.boosted && boostedArgs.boosterOwner != _parentTower)
            {
                (sender as FieldTileEntity).BoostBy(_parentTower, _boosterModifier);
            }
        }

        /// <summary>
        /// Only tiles still recorded are boosted, so a tile already removed is not boosted again.
        /// </summary>
        private void ApplyOnTile(FieldTileEntity tile)
        {
            if (tile != null && _tilesInRange.Contains(tile))
            {
                tile.BoostBy(_parentTower, _boosterModifier);
            }
        }

        /// <summary>
        /// Removes this tower's boost and its event handler from the tile.
        /// </summary>
        private void UnapplyBooster(FieldTileEntity tile)
        {
            if (null != tile)
            {
                tile.UnboostBy(_parentTower);
                tile.onBoostEvent -= OnBoostTileHandler;
            }
        }

        /// <summary>
        /// Reads the Health field from a new modifier built from the inherited settings, not from
        /// _boosterSettings.
        /// </summary>
        public override float GetAbilityFirstValue(Modifier modifier)
        {
            return settings.boosterModifier.GetModifier().GetFieldByType(ModifierFieldTypes.Health).modValue;
        }
    }
}
