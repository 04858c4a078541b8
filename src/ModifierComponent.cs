using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using UnityEngine;


/// <summary>
/// An instance of <see cref="Modifier"/> that can be owned by some entity (attached to the entity as a component). 
/// It provides not only its own <see cref="Modifier"/> provides additional logic of applying/unapplying modifier to/from entity of its owner. 
/// </summary>
public class ModifierComponent : GameEntityComponent
{

    public bool isNotAffectable = false;
    // calulated current modifier (after effects)

    protected Modifier _currentModifier;
    // calculated original modifier
    protected Modifier _originalModifier;

    public delegate void OnModifierAppliedDelegate(Modifier applyModifier);

    public delegate void OnModifierUnappliedDelegate(Modifier unapplyModifier);

    public delegate void OnAllModifiersUnappliedDelegate();

    /// <summary>
    /// Fires when entity gets new modifier.
    /// </summary>
    public event OnModifierAppliedDelegate onModifierApplied;

    /// <summary>
    /// Fires when entity looses applied modifier.
    /// </summary>
    public event OnModifierUnappliedDelegate onModifierUnapplied;

    /// <summary>
    /// Fires when entity looses all modifiers.
    /// </summary>
    public event OnAllModifiersUnappliedDelegate onAllModifiersUnapplied;

    /// <summary>
    /// A parent <see cref="Affect"/> of the owner entity.
    /// </summary>
    [HideInInspector]
    public Affect parentAffect
    {
        get;
        protected set;
    }

    public ModifierComponent()
        : base()
    {
        _currentModifier = new Modifier();
        _originalModifier = new Modifier();
    }
    public Modifier OriginalModifier { get { return _originalModifier; } }

    public override void Awake()
    {
        base.Awake();
    }

    protected override void onReset()
    {
        base.onReset();

        if (_currentModifier != null)
        {
            _currentModifier.ResetToDefault();
            _currentModifier.parentComponent = this;

            if (onModifierApplied != null)
            {
                onModifierApplied(_currentModifier);
            }
        }

        if (Owner is Affect)
        {
            parentAffect = Owner as Affect;
        }
    }

    /// <summary>
    /// Apply given <see cref="Modifier"/> with notify all watchers.
    /// </summary>
    /// <param name="modifierToApply">Modifier to apply.</param>
    /// <param name="withReplace">If true the current modifier is replaced by a copy of <paramref name="modifierToApply"/>. If false - the 
    /// <paramref name="modifierToApply"/> will be added to current modifier.
    /// The current modifier is replaced as well if it is null.</param>
    /// <returns>Applying result.</returns>
    public bool ApplyModifier(Modifier modifierToApply, bool withReplace)
    {
        return ApplyModifier(modifierToApply, withReplace, true);
    }


    public bool ApplyModifier(Modifier modifierToApply, bool withReplace, bool notify)
    {
        if (_currentModifier == null || withReplace)
        {
            // Replace path: the component keeps its own deep copy, so later edits to the caller's
            // modifier never reach the current one.
            _currentModifier = modifierToApply.DeepCopy();

            // The original is captured only once, on the first replace after construction or
            // Clear; later replaces leave it untouched.
            if (_originalModifier.IsEmpty)
            {
                _originalModifier = modifierToApply.DeepCopy();
            }

            // Saving the replaced copy as default makes a later ResetToDefault (onReset,
            // UnapplyAllModifiers) return to this state rather than an earlier one.
            _currentModifier.SaveToDefault();
        }
        else
        {
            // Additive path: the operator result is assigned back, so the current modifier may
            // become a different object, and listeners holding the old reference keep the old
            // state.
            _currentModifier = _currentModifier + modifierToApply;
        }

        // Set again on every apply because the replace and add paths both may produce a new
        // Modifier without this owner.
        _currentModifier.parentComponent = this;

        if (_currentModifier.isApplied)
        {
            #region CreateOwnerNotification
            //As the Owner Component might applies a Modifier which has notification options, then it applies the notification here.
            if (!withReplace && notify)
            {
                foreach (ModifierField field in modifierToApply.fields.Values)
                {
                    // A notification is shown only if the merged current modifier still has the
                    // field type, so fields it does not carry stay silent.
                    if (field.notification != null && Library.Instance != null && _currentModifier.HasModifierField(field.modType))
                    {
                        if (field.notification.prefab != "bonusNotification")
                        {
                            if (null != modifierToApply.parentComponent && modifierToApply.parentComponent.Owner != null)
                            {
                                NotificationManager.Instance.NotifyWithSettingAndEntity(field.notification, modifierToApply.parentComponent.Owner as GameEntity, !field.notification.showValue ? string.Empty : ((int)field.modValue).ToString());
                            }
                        }
                        else
                        {
                            if (null != modifierToApply.parentComponent && modifierToApply.parentComponent.Owner != null)
                            {
                                // With showValue, the bonus text splits the value; e.g. modValue
                                // 15 and optionalText "5" give "10 + 5" and the localized bonus
                                // label. optionalText must parse as an int.
                                NotificationManager.Instance.NotifyWithSettingAndEntity(field.notification, modifierToApply.parentComponent.Owner as GameEntity, !field.notification.showValue ? string.Empty : ((int)field.modValue- int.Parse(field.notification.optionalText)).ToString() + " " + "+" + " " + field.notification.optionalText + " " + Localization.instance.Get("#PRIME_BONUS"));
                            }
                        }

                    }
                }
            }

            // Camera shake fires only on additive applies; a replace never shakes, even when the
            // new modifier has the field.
            if (!withReplace && modifierToApply.HasModifierField(ModifierFieldTypes.ShakeCamera))
            {
                GlobalEventManager.Instance.InvokeEventHandlers(GlobalEvents.SHAKE_CAMERA, Owner, new GlobalEventsArgs(modifierToApply.GetFieldByType(ModifierFieldTypes.ShakeCamera).modValue));
            }

            if (onModifierApplied != null)
            {
                // Listeners get the modifier that was passed in, not the merged result, so they
                // see the delta.
                onModifierApplied(modifierToApply);
            }
        }
        return _currentModifier.isApplied;

        #endregion
    }

    /// <summary>
    /// Unapply (deduct) given <see cref="Modifier"/> with notification.
    /// </summary>
    /// <param name="modifierToUnapply">A modifier to unapply.</param>
    /// <returns>The result of unapplying.</returns>
    public bool UnapplyModifier(Modifier modifierToUnapply)
    {
        if (_currentModifier != null)
        {
            // Subtracting assigns a new result back, the same as the additive apply path.
            _currentModifier -= modifierToUnapply;
        }

        // This runs even when _currentModifier was null, and then throws.
        _currentModifier.parentComponent = this;

        if (_currentModifier.isApplied && onModifierUnapplied != null)
        {
            // Listeners get the removed delta, and only while the result is still applied.
            onModifierUnapplied(modifierToUnapply);
        }

        return _currentModifier.isApplied;
    }

    /// <summary>
    /// Unapply all modifiers
    /// </summary>
    public void UnapplyAllModifiers()
    {
        if (_currentModifier != null)
        {
            // This resets to the default last saved by a replacing apply, not to an empty
            // modifier.
            _currentModifier.ResetToDefault();
        }

        if (onAllModifiersUnapplied != null)
        {
            // This fires even when there was no current modifier to reset.
            onAllModifiersUnapplied();
        }
    }

    /// <summary>
    /// Calls <see cref="ApplyModifier"/> with replacing for the granted modifier, then shows the notifications of its fields.
    /// </summary>
    /// <param name="replaceModifier">A modifier that will be applied in <see cref="ApplyModifier"/> with param 'withReplace'.</param>
    public void ReplaceWithModifier(Modifier replaceModifier)
    {
        // The replace path sends no field notifications itself, so they are sent here afterwards.
        ApplyModifier(replaceModifier, true);

        foreach (ModifierField field in replaceModifier.fields.Values)
        {
            if (field.notification != null && Library.Instance != null && _currentModifier.HasModifierField(field.modType))
            {
                // Needs replaceModifier.parentComponent to be set; there is no null check here,
                // unlike in ApplyModifier.
                NotificationManager.Instance.NotifyWithSettingAndEntity(field.notification, replaceModifier.parentComponent.Owner as GameEntity, !field.notification.showValue ? string.Empty : ((int)field.modValue).ToString());
            }
        }
    }

    /// <summary>
    /// Enlarge (add to) current modifier the given one directly without any logic.
    /// </summary>
    /// <param name="modifierToEnlarge">Modifier to add</param>
    public void EnlargeModifier(Modifier modifierToEnlarge)
    {
        // This goes through the property and skips notification, parentComponent and default
        // saving.
        currentModifier.EnlargeBy(modifierToEnlarge);
    }

    /// <summary>
    /// Returns the copy of the <see cref="currentModifier"/>.
    /// </summary>
    public Modifier Clone()
    {
        if (null != _currentModifier)
        {
            return _currentModifier.DeepCopy();
        }
        return null;
    }

    /// <summary>
    /// Save current modifier to original.
    /// </summary>
    public void SaveToOriginal()
    {
        ModifierField field;
        var fields = new System.Collections.Generic.Dictionary<ModifierFieldTypes, ModifierField>();

        foreach (var item in _currentModifier.fields.Values)
        {
            field = item;
            // Each field's current value becomes its default. If it lies outside the min/max
            // range, that bound is widened so the default stays within it.
            field.defaultValue = field.modValue;

            // For example, a default of -8 with min -5 moves min to -8; a positive default never
            // changes min.
            if (field.defaultValue < 0 && field.defaultValue < field.minValue)
            {
                field.minValue = field.defaultValue;
            }

            if (field.defaultValue > 0 && field.defaultValue > field.maxValue)
            {
                field.maxValue = field.defaultValue;
            }

            fields.Add(item.modType, field);
        }

        // The fields are the same instances as in the current modifier, so the original and
        // current share field state after this call.
        _originalModifier = new Modifier(fields);
    }

    public void Clear()
    {
        _currentModifier = new Modifier();
        _currentModifier.parentComponent = this;

        _originalModifier = new Modifier();
        _originalModifier.parentComponent = this;
    }

    public bool isEmpty
    {
        get
        {
            // A null current modifier counts as empty as well.
            return _currentModifier == null || _currentModifier.fields.Count == 0;
        }
    }

    public Modifier currentModifier
    {
        get
        {
            return _currentModifier;
        }

        set
        {
            _currentModifier = value;
        }
    }

}
