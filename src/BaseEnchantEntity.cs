/*
 * Pooled enchant that buffs one target entity at a time. WarmUp finds this enchant's settings by
 * its enum name and reads a cooldown from its own modifier. ApplyEnchant adds the setting's
 * abilities and a modifier built from cloned fields to the target, then links target and enchant
 * both ways. While the game is in Play and a BaseShooter target is set, Update counts time: it
 * starts a blink tween near expiry and removes the enchant when the cooldown is reached.
 * UnapplyEnchant reverses the abilities and modifier, clears both links and deactivates, which
 * reparents the object under the "_Enchants" container.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.entities.enchants;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;

public class BaseEnchantEntity : GameEntity, IReusable {
    /// <summary>
    /// Entity currently carrying this enchant; null while idle, which also stops the cooldown count
    /// in Update.
    /// </summary>
    protected IEnchantable _targetEntity;
    protected Cards _enchantType;
    protected Transform _enchantsContainer;
    /// <summary>
    /// Seconds since the last successful ApplyEnchant; reset to 0 there.
    /// </summary>
    protected float _cooldownTimer;
    /// <summary>
    /// Taken from the Cooldown modifier field in WarmUp; left unchanged when that field is absent.
    /// </summary>
    protected float _cooldownTime;
    private UISprite _enchantIconSprite;
    /// <summary>
    /// Ensures the blink tween is started once per application; cleared again in ApplyEnchant.
    /// </summary>
    private bool _blinking;
    private UITweenContainer _blinkTween;

    /// <summary>
    /// Seconds before expiry at which blinking starts: with a cooldown of 10 and this at 3, the
    /// blink begins once the timer reaches 7.
    /// </summary>
    public float blinkCooldownTime = 3.0F;

    public override void Awake() {
        base.Awake();

        _entityType = GameEntityTypes.Enchant;
        // Deactivate reparents the object under this container, so a GameObject named "_Enchants"
        // must exist when Awake runs.
        _enchantsContainer = GameObject.Find("_Enchants").transform;

        _enchantIconSprite = SearchForGameObject(info.transform, "EnchantIconSprite").GetComponent<UISprite>();
        _blinkTween = GetComponent<UITweenContainer>();
    }

    public override void WarmUp() {
        base.WarmUp();

        GameEntitiesSL enchants = ResourceManager.Instance.Enchants;
        // Settings are matched by the string form of the Cards value, so enum names must equal the
        // entity names in the enchant list.
        _geEntitySL = enchants.GetEntityWithName(_enchantType.ToString());

        if(_geEntitySL != null && _geEntitySL.setting != null) {
            if(null != modifierComponent && null != _geEntitySL.setting.modifier) {
                modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.fields), true);
            }

            // The cooldown is read after the setting's modifier has been applied to this enchant's
            // own modifier component.
            if(modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Cooldown)) {
                _cooldownTime = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Cooldown).modValue;
            }
        } else {
            com.fenbenix.td.utils.Logger.LogError("ERROR: No settings for enchant " + _enchantType.ToString() + " inside enchant.xml");
        }
    }

    public override void Update() {
        base.Update();

        if (GameManager.Instance.currentGameState != GameStates.Play || _targetEntity == null) return;

        _cooldownTimer += Time.deltaTime;
        // Compares blinkCooldownTime with the remaining time (_cooldownTime - _cooldownTimer), so
        // the blink starts at most once per application, when that time drops to or below it.
        if (blinkCooldownTime >= _cooldownTime - _cooldownTimer && _targetEntity != null && _targetEntity is BaseShooter && null != _enchantIconSprite && !_blinking)
        {
            _blinking = true;
            if (null != _blinkTween)
            {
                _blinkTween.Play();
            }
        }

        // Passing true skips the gold branch in RemoveEnchant.
        if (_cooldownTimer >= _cooldownTime && _targetEntity != null && _targetEntity is BaseShooter) {
            RemoveEnchant(true);
        }
    }

    /// <summary>
    /// Compares the Gold field of the game manager's modifier with this enchant's own Gold field:
    /// 50 against 40 gives true. Returns true when this enchant has no modifier.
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
    /// When not removed by cooldown, deep-copies this enchant's modifier, subtracts a Gold field
    /// worth SALE_TOWER_PERCENT, and unapplies the result from the game manager's modifier. It then
    /// unapplies whatever enchant the target holds and deactivates; _targetEntity must be non-null
    /// here.
    /// </summary>
    public void RemoveEnchant(bool byCooldown) {
        if (!byCooldown && null != _modifierComponent && null != _modifierComponent.currentModifier)
        {
            var tmpModifier = modifierComponent.currentModifier.DeepCopy();
            var tmpMinus = new Modifier();
            ModifierField tmpField = new ModifierField();
            tmpField.modType = ModifierFieldTypes.Gold;
            tmpField.modValue = com.fenbenix.td.core.Constants.SALE_TOWER_PERCENT;
            tmpField.isApplyToDefault = true;
            tmpMinus.AddField(tmpField);
            tmpModifier = tmpModifier - tmpMinus;
            if (null != tmpModifier)
            {
                GameManager.Instance.modifierComponent.UnapplyModifier(tmpModifier);
            }
        }

        if (null != _targetEntity.appliedEnchant) {
            _targetEntity.appliedEnchant.UnapplyEnchant(_targetEntity);
        }

        Deactivate();
    }

    public override void Deactivate() {
        // The parent and target are cleared before base deactivation, so a pooled enchant keeps no
        // link to its last target.
        info.transform.parent = _enchantsContainer;
        _targetEntity = null;

        base.Deactivate();
    }

    /// <summary>
    /// Checks run in this order: null target, the target's own AbleToApplyEnchant, then gold. Any
    /// enchant already on the target is unapplied first, so a target holds at most one enchant.
    /// Returns false when no settings were loaded.
    /// </summary>
    public bool ApplyEnchant(IEnchantable targetGameEntity) {
        if(targetGameEntity == null) return false;
        if(!targetGameEntity.AbleToApplyEnchant(this)) return false;

        if (!EnoughMoney()) return false;
        
        if(null != targetGameEntity.appliedEnchant) {
            targetGameEntity.appliedEnchant.UnapplyEnchant(targetGameEntity);
        }

        if(_geEntitySL != null && _geEntitySL.setting != null) {
            if(_geEntitySL.setting.abilities != null) {
                foreach(AbilitySL ability in _geEntitySL.setting.abilities) {
                    // Ability types the target already has are skipped, so applying never adds a
                    // second ability of the same type.
                    if(targetGameEntity.abilityComponent.GetAbilityWithType(ability.settings.abilityType) != null) continue;

                    targetGameEntity.abilityComponent.AddAbility(ability, true);
                }
            }

            if(_geEntitySL.setting.modifier != null) {
                // Each application gets its own Modifier instance, built from cloned fields and
                // parented to the target's modifier component.
                Modifier newModi = new Modifier(_geEntitySL.setting.modifier.CloneFields());
                newModi.parentComponent = targetGameEntity.modifierComponent;
                targetGameEntity.modifierComponent.ApplyModifier(newModi, false);
            }

            targetGameEntity.appliedEnchant = this;
            _targetEntity = targetGameEntity;

            if(null != _enchantIconSprite) {
                _enchantIconSprite.spriteName = _enchantType.ToString();
            }

            // The apply effect is placed at the target and destroyed automatically after 3
            // seconds.
            var applyFX = Library.Instance.GetSessionFXObjectByName("enchant_apply_fx");
            if (null != applyFX)
            {
                applyFX.info.transform.position = targetGameEntity.info.transform.position;
                var destroyer = applyFX.AddAutoDestroyer();
                destroyer.InitWithGameManager();
                destroyer.SetDelay = 3.0f;
                destroyer.Run();
            }

            // Restarts the cooldown and blink state so timing counts from this application.
            _cooldownTimer = 0;
            _blinking = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Proceeds only when the target reports it cannot take this enchant. Only abilities whose
    /// IsEnchanting is true are removed, so other abilities of the same type stay. The modifier
    /// delta is rebuilt from the setting's cloned fields.
    /// </summary>
    public bool UnapplyEnchant(IEnchantable targetGameEntity) {
        if(targetGameEntity == null) return false;
        if(targetGameEntity.AbleToApplyEnchant(this)) return false;

        if(_geEntitySL != null && _geEntitySL.setting != null) {
            if(_geEntitySL.setting.abilities != null) {
                foreach(AbilitySL ability in _geEntitySL.setting.abilities) {
                    IAbility refToAbility = targetGameEntity.abilityComponent.GetAbilityWithType(ability.settings.abilityType);
                    if(refToAbility != null && refToAbility.IsEnchanting) {
                        targetGameEntity.abilityComponent.RemoveAbility(refToAbility);
                    }
                }
            }

            if(_geEntitySL.setting.modifier != null) {
                Modifier delta = new Modifier(_geEntitySL.setting.modifier.CloneFields());
                targetGameEntity.modifierComponent.UnapplyModifier(delta);
            }

            targetGameEntity.appliedEnchant = null;
            _targetEntity = null;

            // Returns the object to the pool container and clears the target again.
            Deactivate();
            return true;
        }

        return false;
    }

    public Cards enchantType {
        get { return _enchantType; }
        set { _enchantType = value; }
    }
}
