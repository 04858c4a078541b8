/*
 * Pooled upgrade that reskins the entity it upgrades. InitWithOwnerOrType records each owner model
 * renderer's current material as its default and loads a matching "_upgrade" material for the
 * current UpgradeLevel. Activate puts these upgrade materials on the owner, and Deactivate
 * restores the recorded defaults and reparents the object under "_Upgrades". UpgradeLevel must
 * therefore be set before InitWithOwnerOrType. The write-only settings property supplies the
 * abilities added on ResetEntity, the bullet type and the FX descriptions.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils.pool;

public class BaseUpgradeEntity : GameEntity, IReusable
{
    protected int _upgradeLevel;
    protected Transform _upgradesContainer;
    protected GameEntity _upgradeOwnerEntity;

    /// <summary>
    /// Keyed by owner renderer; a value is null when its material failed to load.
    /// </summary>
    protected Dictionary<Renderer, Material> _upgradeMaterials; //currents
    /// <summary>
    /// The owner's materials as captured in InitWithOwnerOrType, used to restore the owner's look.
    /// </summary>
    protected Dictionary<Renderer, Material> _defaultOwnerMaterial;

    protected SettingSL _settings;

    public int UpgradeLevel
    {
        get { return _upgradeLevel; }
        set { _upgradeLevel = value; }
    }

    public GameEntity UpgradeOwnerEntity
    {
        get { return _upgradeOwnerEntity; }
    }

    public Dictionary<Renderer, Material> UpgradeMaterials
    {
        get { return _upgradeMaterials; }
    }

    public SettingSL settings
    {
        set { _settings = value; }
    }



    /// <summary>
    /// Needs _settings to be set; returns a new empty AbilityFXSL instead of null when no shoot FX
    /// is configured.
    /// </summary>
    public AbilityFXSL ShootFXSL
    {
        get
        {
            if (_settings.fx != null && _settings.fx.shootFX != null)
            {
                return _settings.fx.shootFX;
            }

            return new AbilityFXSL();
        }
    }

    public override AbilityFXSL EntityFXSL
    {
        get
        {
            if (_settings.fx != null && _settings.fx.entityFX != null)
            {
                return _settings.fx.entityFX;
            }

            return new AbilityFXSL();
        }
    }

    public string BulletType
    {
        get
        {
            if (_settings == null)
            {
                return null;
            }

            return _settings.bulletType;
        }
    }

    public override void Awake()
    {
        base.Awake();

        _entityType = GameEntityTypes.Upgrade;

        _upgradesContainer = GameObject.Find("_Upgrades").transform;
        // Unity's overloaded null check lets the parenting step be skipped when the container
        // object was destroyed.
        if (null != _upgradesContainer)
        {
            info.transform.parent = _upgradesContainer;
        }
    }

    public override void ResetEntity()
    {
        base.ResetEntity();

        if (_settings != null && _settings.abilities != null)
        {
            // Abilities from the settings are added again on every reset.
            abilityComponent.AddAbilities(_settings.abilities, true);
        }

    }

    public override void Activate()
    {
        base.Activate();

        // Runs only once an owner is set and at least one upgrade material was recorded. For each
        // renderer, a missing upgrade entry falls back to the default material. A null material is
        // never assigned, so that renderer keeps its current material.
        if (null != _upgradeOwnerEntity && null != _upgradeMaterials && _upgradeMaterials.Count > 0)
        {
            Material tmpMat = null;
            if (_upgradeOwnerEntity.info.modelRenderers != null && _upgradeOwnerEntity.info.modelRenderers.Length > 0)
            {
                for (var i = _upgradeOwnerEntity.info.modelRenderers.Length - 1; i >= 0; --i)
                {
                    if (!_upgradeMaterials.TryGetValue(_upgradeOwnerEntity.info.modelRenderers[i], out tmpMat))
                    {
                        _defaultOwnerMaterial.TryGetValue(_upgradeOwnerEntity.info.modelRenderers[i], out tmpMat);
                    }
                    if (null != tmpMat)
                    {
                        _upgradeOwnerEntity.info.modelRenderers[i].material = tmpMat;
                    }
                }
            }
            else
            {
                if (_upgradeMaterials.TryGetValue(_upgradeOwnerEntity.info.renderer, out tmpMat))
                {
                    _upgradeOwnerEntity.info.renderer.material = tmpMat;
                }
            }
        }
    }

    /// <summary>
    /// Deliberately empty: upgrades spawn no entity FX of their own.
    /// </summary>
    public override void SpawnEntityFX(AbilityFXSL entityFXSL)
    {
    }

    /// <summary>
    /// Same gold test as the enchant: the game manager's Gold field must be at least this upgrade's
    /// Gold field; true when there is no modifier.
    /// </summary>
    public bool EnoughMoney()
    {
        if (null != _modifierComponent && null != _modifierComponent.currentModifier)
        {
            var gold = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
            return gold >= _modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
        }

        return true;
    }

    /// <summary>
    /// Default materials are restored before base deactivation; renderers with no recorded default
    /// are left as they are.
    /// </summary>
    public override void Deactivate()
    {
        info.transform.parent = _upgradesContainer;
        Material tmpMat = null;
        if (null != _upgradeOwnerEntity && null != _defaultOwnerMaterial)
        {
            if (_upgradeOwnerEntity.info.modelRenderers != null && _upgradeOwnerEntity.info.modelRenderers.Length > 0)
            {
                for (var i = _upgradeOwnerEntity.info.modelRenderers.Length - 1; i >= 0; --i)
                {
                    if (_defaultOwnerMaterial.TryGetValue(_upgradeOwnerEntity.info.modelRenderers[i], out tmpMat))
                    {
                        _upgradeOwnerEntity.info.modelRenderers[i].material = tmpMat;
                    }
                }
            }
            else
            {
                if (_defaultOwnerMaterial.TryGetValue(_upgradeOwnerEntity.info.renderer, out tmpMat))
                {
                    _upgradeOwnerEntity.info.renderer.material = tmpMat;
                }
            }
        }
        
        base.Deactivate();
    }

    /// <summary>
    /// A null owner is ignored. Both dictionaries are recreated on every call, so defaults are
    /// whatever the owner wears at that moment.
    /// </summary>
    public void InitWithOwnerOrType(GameEntity ownerEntity, Cards type = Cards.None)
    {
        if (null == ownerEntity)
        {
            return;
        }

        _upgradeOwnerEntity = ownerEntity;

        _defaultOwnerMaterial = new Dictionary<Renderer, Material>();
        _upgradeMaterials = new Dictionary<Renderer, Material>();

        if (_upgradeOwnerEntity.info.modelRenderers != null && _upgradeOwnerEntity.info.modelRenderers.Length > 0)
        {
            for (var i = ownerEntity.info.modelRenderers.Length - 1; i >= 0; --i)
            {
                _defaultOwnerMaterial.Add(ownerEntity.info.modelRenderers[i], ownerEntity.info.modelRenderers[i].material);
                // Strips the " (Instance)" suffix that Unity adds to instanced material names. For
                // "Tower_A (Instance)" at level 2, the path becomes
                // "Materials/Towers/Tower_A_upgrade2".
                string mName = Regex.Replace(ownerEntity.info.modelRenderers[i].material.name, @" \(Instance\)", string.Empty);
                string path = "Materials/Towers/" + mName + "_upgrade" + _upgradeLevel;
                UnityEngine.Object mObj = AssetBundleManager.Instance.Load(path, typeof(Material));
                if (mObj == null) {
                    Debug.LogError("Unable to load upgrade material " + path);
                }
                // The entry is added even when loading failed. Dictionary.Add throws if the same
                // renderer appears twice.
                _upgradeMaterials.Add(ownerEntity.info.modelRenderers[i], (Material)mObj);
            }
        }
    }
}
