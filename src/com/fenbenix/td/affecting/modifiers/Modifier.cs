/*
 * Holds a set of typed numeric or bit-flag fields, keyed by ModifierFieldTypes, that a bonus can
 * be added to with + and taken off again with -. Both operators walk the left operand's fields and
 * look up a matching field in the right operand. They compute a new value from its apply type
 * (additive, multiplicative, replacive) and value type (percent or real), check it against the
 * field's min and max, and write it back into the left operand's own field objects. Stackable
 * bonuses are kept per field type in fieldsStack, sorted, and only the first entry is applied;
 * each operator's result shares that stack with the left operand. IsAppliable previews whether an
 * addition would stay in range, the DeepCopy methods build independent field copies, and
 * ResetToDefault, SaveToDefault, EnlargeBy and EnlargeByCoef rewrite values, defaults and bounds
 * in place. When a profiler instance exists, + also logs health and speed changes together with
 * the source that caused them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using com.fenbenix.td.core;

namespace com.fenbenix.td.affecting.modifiers
{
    /// <summary>
    /// Implements IComparable through CompareTo, which orders two modifiers that have the same
    /// field types by their field values.
    /// </summary>
    public class Modifier : IComparable
    {
        /// <summary>
        /// Current field per type, with at most one field per type because AddField ignores a
        /// second field of a type already present. It is public and also exposed through the fields
        /// property, so callers can replace the whole dictionary.
        /// </summary>
        public Dictionary<ModifierFieldTypes, ModifierField>	_fields;
        public Dictionary<ModifierFieldTypes, ModifierField>	_defaultFields;
        /// <summary>
        /// Owning component. ResetToDefault reads its OriginalModifier, and + uses its
        /// parentAffect's source and destination to label profiler records.
        /// </summary>
        protected ModifierComponent								_parentComponent;
        
        /// <summary>
        /// Per field type, the stackable bonus fields added through + and not yet removed by -,
        /// kept sorted so that the first entry is the one applied. The dictionary can be shared
        /// with modifiers created by the operators.
        /// </summary>
        protected Dictionary<ModifierFieldTypes, List<ModifierField>> _fieldsStack;
        /// <summary>
        /// Range result of the operation that built this instance. Constructors without an applied
        /// argument and Clear set it to true.
        /// </summary>
        protected bool											_isApplied;

        /// <summary>
        /// Creates an empty, applied modifier with its own field dictionary and its own stack.
        /// </summary>
        public Modifier()
        {
            if (null == _fields)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();

            if (null == _fieldsStack)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = true;
        }

        /// <summary>
        /// Adds each field through AddField, so a field whose defaultValue is 0 gets its modValue
        /// as its default. The field objects themselves are stored and shared with the caller's
        /// dictionary.
        /// </summary>
        public Modifier(Dictionary<ModifierFieldTypes, ModifierField> modFields)
        {
            if (null == _fields)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();

            if (null == _fieldsStack)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = true;

            // Only the values are read, and each field is keyed again by its own modType rather
            // than by the key it had in modFields.
            foreach (ModifierField modValue in modFields.Values)
            {
                AddField(modValue);
            }
        }

        /// <summary>
        /// The fieldsStack argument is shared, not copied; a null one leaves the new instance with
        /// an empty stack. The operators pass operand1.fieldsStack so stacked bonuses carry over.
        /// </summary>
        public Modifier(Dictionary<ModifierFieldTypes, ModifierField> modFields,
                        Dictionary<ModifierFieldTypes, List<ModifierField>> fieldsStack,
                        bool applied)
        {
            if (null == _fields)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();

            if (null == _fieldsStack)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            if (null != fieldsStack)
                _fieldsStack = fieldsStack;

            // The operators pass their own flag here. + passes the range result of the last
            // bounded field it processed, and - passes false once any value was rejected.
            _isApplied = applied;
            foreach (ModifierField modValue in modFields.Values)
            {
                AddField(modValue); 
            }
        }

        /// <summary>
        /// Same as the dictionary form, but the fields are taken in array order. With duplicate
        /// types the first field in the array wins, because AddField skips keys already present.
        /// </summary>
        public Modifier(ModifierField[] modFields)
        {
            if (null == _fields)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();

            if (null == _fieldsStack)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = true;
            foreach (ModifierField modValue in modFields)
            {
                AddField(modValue);
            }
        }

        /// <summary>
        /// Takes applied the same way as the dictionary overload. The fieldsStack argument is not
        /// stored, so the instance keeps the new empty stack created above.
        /// </summary>
        public Modifier(ModifierField[] modFields,
                        Dictionary<ModifierFieldTypes, List<ModifierField>> fieldsStack,
                        bool applied)
        {
            if (null == _fields)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();

            if (null == _fieldsStack)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = applied;
            foreach (ModifierField modValue in modFields)
            {
                AddField(modValue);
            }
        }

        /// <summary>
        /// DeepCopy(ModifierComponent) sets this. When it is null, ResetToDefault falls back to
        /// each field's own defaultValue.
        /// </summary>
        public ModifierComponent parentComponent
        {
            get { return _parentComponent; }
            set { _parentComponent = value; }
        }

        /// <summary>
        /// Replacing the dictionary through this setter bypasses AddField, so zero defaults are not
        /// filled in.
        /// </summary>
        public Dictionary<ModifierFieldTypes, ModifierField> fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        /// <summary>
        /// + and - grow and shrink operand1's stack through this property, and their results
        /// receive the same dictionary.
        /// </summary>
        public Dictionary<ModifierFieldTypes, List<ModifierField>> fieldsStack
        {
            get { return _fieldsStack; }
            set { _fieldsStack = value; }
        }

        /// <summary>
        /// Holds the range result that + or - passed to the constructor of their result.
        /// </summary>
        public bool isApplied
        {
            get { return _isApplied; }
            set { _isApplied = value; }
        }

        /// <summary>
        /// The null case can only come from assigning null through the fields setter, because every
        /// constructor and Clear create a dictionary.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (null == _fields || _fields.Count == 0);
            }
        }

        /// <summary>
        /// Returns to the state of a new parameterless instance but keeps the same dictionary
        /// objects. A stack shared with another modifier is therefore emptied for both of them.
        /// </summary>
        public void Clear()
        {
            if (null == _fields)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();

            if (null == _fieldsStack)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = true;
        }

        /// <summary>
        /// A defaultValue of exactly 0 counts as unset and is replaced by modValue; for example,
        /// modValue 20 with default 0 gets default 20. The field object is stored, not copied. A
        /// type already present is left unchanged without an error, and the passed field is still
        /// changed if its default was 0.
        /// </summary>
        public void AddField(ModifierField modField)
        {
            if (0.0f == modField.defaultValue)
            {
                modField.defaultValue = modField.modValue;
            }

            if (!_fields.ContainsKey(modField.modType))
                _fields.Add(modField.modType, modField);
        }

        /// <summary>
        /// Does nothing when the type is absent or when the field dictionary is null.
        /// </summary>
        public void RemoveField(ModifierFieldTypes modFieldType)
        {
            if (HasModifierField(modFieldType))
            {
                _fields.Remove(modFieldType);
            }
        }

        /// <summary>
        /// Returns null when the type is absent. ResetToDefault and EnlargeBy test for that, while
        /// CompareTo checks the keys before it calls this.
        /// </summary>
        public ModifierField GetFieldByType(ModifierFieldTypes modType)
        {
            ModifierField modField = null;

            if (_fields.TryGetValue(modType, out modField))
            {
                return modField;
            }

            return modField;
        }

        public bool HasModifierField(ModifierFieldTypes modType)
        {
            return (null != _fields && _fields.ContainsKey(modType));
        }

        /// <summary>
        /// Previews this + modToApply without changing anything. For each field that both modifiers
        /// have, it computes the value the addition would give and returns false if any value falls
        /// outside minValue to maxValue. Unlike +, it ignores applyType and stacking and treats
        /// every numeric bonus as additive.
        /// </summary>
        public bool IsAppliable(Modifier modToApply)
        {
            bool result = true;
            foreach (ModifierField modValue in _fields.Values)
            {
                ModifierField srcModValue = modValue;

                ModifierField modCompValue;
                // Fields of this modifier that modToApply lacks are not checked.
                if (modToApply._fields.TryGetValue(modValue.modType, out modCompValue))
                {
                    // Flags skip the range check; a false already found for an earlier field
                    // stands.
                    if (modCompValue.valueType.type == ModifierValueTypes.isBitFlag)
                    {
                        continue;
                    }

                    // Value types other than percent and real leave compValue at the current
                    // value, which is then checked against the range as it is.
                    float compValue = srcModValue.modValue;
                    if (ModifierValueTypes.isPercent == modCompValue.valueType.type)
                    {
                        // Percent: the base plus p / 100 of the base, where the base is
                        // defaultValue when isApplyToDefault is set and modValue otherwise. For
                        // example, base 80 with p 25 gives 80 + 20 = 100.
                        compValue = (modCompValue.isApplyToDefault ? modValue.defaultValue : modValue.modValue)
                                  + (modCompValue.isApplyToDefault ? modValue.defaultValue : modValue.modValue)
                                  * modCompValue.modValue / 100.0f;
                    }
                    else if (ModifierValueTypes.isRealValue == modCompValue.valueType.type)
                    {
						// Real: the base plus the bonus; for example, base 80 with bonus 30 gives
						// 110.
						compValue = (modCompValue.isApplyToDefault ? modValue.defaultValue : modValue.modValue) + modCompValue.modValue;
                    }

                    // Equal min and max turn the check off, so a field with min 0 and max 0
                    // accepts any value.
                    if ((compValue < srcModValue.minValue ||
                        compValue > srcModValue.maxValue) &&
                        srcModValue.minValue != srcModValue.maxValue)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies references only. The copy shares the field dictionaries, the stack and the parent
        /// with this instance, so a field changed through one is seen by the other.
        /// </summary>
        public Modifier ShallowCopy()
        {
            return (Modifier) this.MemberwiseClone();
        }

        /// <summary>
        /// Builds new ModifierField objects member by member, so later in-place changes by + or -
        /// do not reach this instance's fields. damageTypes gets a new array through a shallow
        /// Clone, while valueType and notification are assigned as they are. The copy starts with
        /// an empty stack and isApplied true, and it is attached to the given parent.
        /// </summary>
        public Modifier DeepCopy(ModifierComponent parentComponent)
        {
            Modifier modCopy = new Modifier();
            foreach (ModifierField modValue in fields.Values)
            {
                ModifierField modField = new ModifierField();
                modField.isApplyToDefault = modValue.isApplyToDefault;
                modField.isStackable = modValue.isStackable;
                modField.valueType = modValue.valueType;
                modField.modType = modValue.modType;
                modField.modValue = modValue.modValue;
                modField.defaultValue = modValue.defaultValue;
                modField.applyType = modValue.applyType;
                modField.bitFlag = modValue.bitFlag;
                modField.minValue = modValue.minValue;
                modField.maxValue = modValue.maxValue;
                modField.notification = modValue.notification;
                modField.damageBitFlag = modValue.damageBitFlag;
                if (null != modValue.damageTypes)
                {
                    modField.damageTypes = modValue.damageTypes.Clone() as DamageTypeSL[];
                }
                // Fields are added straight into the dictionary and bypass AddField, so a zero
                // defaultValue stays zero in the copy.
                modCopy.fields.Add(modField.modType, modField);
            }
            modCopy.parentComponent = parentComponent;
            return modCopy;
        }

        /// <summary>
        /// Same as the overload above, except that the copy keeps this instance's parentComponent.
        /// </summary>
        public Modifier DeepCopy()
        {
            Modifier modCopy = new Modifier();
            foreach (ModifierField modValue in fields.Values)
            {
                ModifierField modField = new ModifierField();
                modField.isApplyToDefault = modValue.isApplyToDefault;
                modField.isStackable = modValue.isStackable;
                modField.valueType = modValue.valueType;
                modField.modType = modValue.modType;
                modField.modValue = modValue.modValue;
                modField.defaultValue = modValue.defaultValue;
                modField.applyType = modValue.applyType;
                modField.bitFlag = modValue.bitFlag;
                modField.minValue = modValue.minValue;
                modField.maxValue = modValue.maxValue;
                modField.notification = modValue.notification;
                modField.damageBitFlag = modValue.damageBitFlag;
                if (null != modValue.damageTypes)
                {
                    modField.damageTypes = modValue.damageTypes.Clone() as DamageTypeSL[];
                }
                modCopy.fields.Add(modField.modType, modField);
            }
            modCopy.parentComponent = parentComponent;
            return modCopy;
        }

        /// <summary>
        /// Deep copy without the field of fieldType, keeping the parent. If this instance has no
        /// such field, the result matches DeepCopy().
        /// </summary>
        public Modifier DeepCopyExcludeType(ModifierFieldTypes fieldType)
        {
            Modifier modCopy = new Modifier();
            foreach (ModifierField modValue in fields.Values)
            {
                if (modValue.modType != fieldType)
                {
                    ModifierField modField = new ModifierField();
                    modField.isApplyToDefault = modValue.isApplyToDefault;
                    modField.isStackable = modValue.isStackable;
                    modField.valueType = modValue.valueType;
                    modField.modType = modValue.modType;
                    modField.modValue = modValue.modValue;
                    modField.defaultValue = modValue.defaultValue;
                    modField.applyType = modValue.applyType;
                    modField.bitFlag = modValue.bitFlag;
                    modField.minValue = modValue.minValue;
                    modField.maxValue = modValue.maxValue;
                    modField.notification = modValue.notification;
                    modField.damageBitFlag = modValue.damageBitFlag;
                    if (null != modValue.damageTypes)
                    {
                        modField.damageTypes = modValue.damageTypes.Clone() as DamageTypeSL[];
                    }
                    modCopy.fields.Add(modField.modType, modField);
                }
            }
            modCopy.parentComponent = parentComponent;
            return modCopy;
        }

        /// <summary>
        /// Deep copy that holds only the field of fieldType, or no fields at all if this instance
        /// lacks it. The parent is kept.
        /// </summary>
        public Modifier DeepCopyExcludeAllExceptOne(ModifierFieldTypes fieldType)
        {
            Modifier modCopy = new Modifier();
            foreach (ModifierField modValue in fields.Values)
            {
                if (modValue.modType == fieldType)
                {
                    ModifierField modField = new ModifierField();
                    modField.isApplyToDefault = modValue.isApplyToDefault;
                    modField.isStackable = modValue.isStackable;
                    modField.valueType = modValue.valueType;
                    modField.modType = modValue.modType;
                    modField.modValue = modValue.modValue;
                    modField.defaultValue = modValue.defaultValue;
                    modField.applyType = modValue.applyType;
                    modField.bitFlag = modValue.bitFlag;
                    modField.minValue = modValue.minValue;
                    modField.maxValue = modValue.maxValue;
                    modField.notification = modValue.notification;
                    modField.damageBitFlag = modValue.damageBitFlag;
                    if (null != modValue.damageTypes)
                    {
                        modField.damageTypes = modValue.damageTypes.Clone() as DamageTypeSL[];
                    }
                    modCopy.fields.Add(modField.modType, modField);
                }
            }
            modCopy.parentComponent = parentComponent;
            return modCopy;
        }

        /// <summary>
        /// Applies operand2 to operand1 and returns a new Modifier that holds operand1's field
        /// objects. Those objects are changed in place, so operand1 itself shows the result as
        /// well. Fields present only in operand2 are ignored, and fields present only in operand1
        /// pass through unchanged.
        /// </summary>
        public static Modifier operator +(Modifier operand1, Modifier operand2)
        {
            Dictionary<ModifierFieldTypes, ModifierField> resDic = new Dictionary<ModifierFieldTypes, ModifierField>();
            bool isApplied = true;
            foreach (ModifierField modValue in operand1.fields.Values)
            {
                ModifierField modField = modValue;

                ModifierField modCompField;
                if (operand2.fields.TryGetValue(modValue.modType, out modCompField))
                {
                    // The value before the change, kept for the profiler record.
                    float tmpModValue = modValue.modValue;
                    if (modCompField.valueType.type != ModifierValueTypes.isBitFlag)
                    {
                        // A stackable bonus is added to operand1's stack for this type, and the
                        // stack is sorted by ModifierField's ordering. The entry that sorts first,
                        // which need not be the incoming field, is then the one applied below.
                        if (modCompField.isStackable)
                        {
                            if (!operand1.fieldsStack.ContainsKey(modValue.modType))
                                operand1.fieldsStack.Add(modValue.modType, new List<ModifierField>());

                            operand1.fieldsStack[modValue.modType].Add(modCompField);

                            operand1.fieldsStack[modValue.modType].Sort();

							modCompField  = operand1.fieldsStack[modValue.modType][0];
                        }

                        // Apply types other than the three below leave bufferValue at the current
                        // value.
                        float bufferValue = modField.modValue;
                        if (modCompField.applyType == ModifierApplyTypes.Additive)
                        {
                            if (ModifierValueTypes.isPercent == modCompField.valueType.type)
                            {
                                // Additive percent: the base chosen by isApplyToDefault plus p
                                // percent of the base chosen by valueType.fromDefault. For
                                // example, default 100, current 60, isApplyToDefault false,
                                // fromDefault true and p 10 give 60 + 100 * 10 * 0.01 = 70.
                                bufferValue = (modCompField.isApplyToDefault ? modValue.defaultValue : modValue.modValue)
                                            + (modCompField.valueType.fromDefault ? modValue.defaultValue : modValue.modValue)
                                            * modCompField.modValue * 0.01f;
                            }
                            else if (ModifierValueTypes.isRealValue == modCompField.valueType.type)
                            {
                                // Additive real: the base plus the bonus; for example, 60 + 15 =
                                // 75.
                                bufferValue = (modCompField.isApplyToDefault ? modValue.defaultValue : modValue.modValue) + modCompField.modValue;
                            }
                        }
                        else if (modCompField.applyType == ModifierApplyTypes.Multiplicative)
                        {
                            if (ModifierValueTypes.isPercent == modCompField.valueType.type)
                            {
                                // With base b and percent p this gives b * p / 100, e.g. b 10
                                // and p 50 gives 5.
                                bufferValue = (modCompField.isApplyToDefault ? modValue.defaultValue : modValue.modValue)
                                            * modCompField.modValue * 0.01f;
                            }
                            else if (ModifierValueTypes.isRealValue == modCompField.valueType.type)
                            {
                                // Multiplicative real: the base times the bonus; for example, 60 *
                                // 1.5 = 90.
                                bufferValue = (modCompField.isApplyToDefault ? modValue.defaultValue : modValue.modValue) * modCompField.modValue;
                            }
                        }
                        else if (modCompField.applyType == ModifierApplyTypes.Replacive)
                        {
                            // Replacive: the bonus value becomes the new value whatever the base
                            // is.
                            bufferValue = modCompField.modValue;
                        }

                        // Gold is rounded down to a whole number; for example, 12.7 becomes 12.
                        if (modField.modType == ModifierFieldTypes.Gold)
                        {
                            bufferValue = Mathf.FloorToInt(bufferValue);
                        }

                        // Equal min and max mean there is no range, so the value is taken as it is
                        // and isApplied is not touched.
                        if (modField.minValue == modField.maxValue)
                        {
                            modField.modValue = bufferValue;
                        }
                        else
                        {
                            // Each bounded field overwrites isApplied, so the last bounded field
                            // processed decides the flag passed to the result.
                            if (bufferValue >= modField.minValue && bufferValue <= modField.maxValue)
                            {
                                isApplied = true;
                            }
                            else
                            {
                                isApplied = false;
                            }

                            // A value out of range is still applied, clamped to the nearest bound;
                            // for example, 120 with a range of 0 to 100 becomes 100.
                            modField.modValue = Mathf.Clamp(bufferValue, modField.minValue, modField.maxValue);
                        }

						// Profiling only. Health and Speed changes are logged with the old value,
						// the bonus value and the new value. The source and destination come from
						// operand1's affect when that whole chain is set, and from operand2's
						// otherwise. A BaseShooter source is reported as its parentTower, and the
						// destination is reported by its transform name.
						if (ProfilerInstance.Exists)
						{
							if (modField.modType == ModifierFieldTypes.Health)
							{
                                if (null != operand1 && null != operand1.parentComponent && null != operand1.parentComponent.parentAffect
                                    && null != operand1.parentComponent.parentAffect.Destination
                                    && null != operand1.parentComponent.parentAffect.Source)
                                {
                                    if (operand1.parentComponent.parentAffect.Source is BaseShooter)
                                    {
                                        ProfilerInstance.Instance.AddDamageLogRecord((operand1.parentComponent.parentAffect.Source as BaseShooter).parentTower, 
                                                                                     operand1.parentComponent.parentAffect.Destination.info.transform.name,
                                                                                     tmpModValue, 
                                                                                     modCompField.modValue, 
                                                                                     modField.modValue);
                                    }
                                    else
                                    {
                                        ProfilerInstance.Instance.AddDamageLogRecord(	operand1.parentComponent.parentAffect.Source,
																						operand1.parentComponent.parentAffect.Destination.info.transform.name,
																						tmpModValue, 
                                                                                        modCompField.modValue, 
                                                                                        modField.modValue);
                                    }
                                }
                                else if (null != operand2 && null != operand2.parentComponent && null != operand2.parentComponent.parentAffect
                                    && null != operand2.parentComponent.parentAffect.Destination
                                    && null != operand2.parentComponent.parentAffect.Source)
                                {
                                    if (operand2.parentComponent.parentAffect.Source is BaseShooter)
                                    {
                                        ProfilerInstance.Instance.AddDamageLogRecord((operand2.parentComponent.parentAffect.Source as BaseShooter).parentTower,
																						operand2.parentComponent.parentAffect.Destination.info.transform.name,
                                                                                        tmpModValue,
                                                                                        modCompField.modValue, 
                                                                                        modField.modValue);
                                    }
                                    else
                                    {
                                        ProfilerInstance.Instance.AddDamageLogRecord(operand2.parentComponent.parentAffect.Source,
																						operand2.parentComponent.parentAffect.Destination.info.transform.name,
                                                                                        tmpModValue,
                                                                                        modCompField.modValue,
                                                                                        modField.modValue);
                                    }
                                }
							}
							else if (modField.modType == ModifierFieldTypes.Speed)
							{
                                if (null != operand1 && null != operand1.parentComponent && null != operand1.parentComponent.parentAffect
                                    && null != operand1.parentComponent.parentAffect.Destination
                                    && null != operand1.parentComponent.parentAffect.Source)
                                {
                                    if (operand1.parentComponent.parentAffect.Source is BaseShooter)
                                    {
                                        ProfilerInstance.Instance.AddSpeedLogRecord((operand1.parentComponent.parentAffect.Source as BaseShooter).parentTower, 
                                                                                     operand1.parentComponent.parentAffect.Destination.info.transform.name,
                                                                                     tmpModValue, 
                                                                                     modCompField.modValue, 
                                                                                     modField.modValue);
                                    }
                                    else
                                    {
                                        ProfilerInstance.Instance.AddSpeedLogRecord(operand1.parentComponent.parentAffect.Source,
                                                                                     operand1.parentComponent.parentAffect.Destination.info.transform.name,
                                                                                     tmpModValue, 
                                                                                     modCompField.modValue, 
                                                                                     modField.modValue);
                                    }
                                }
                                else if (null != operand2 && null != operand2.parentComponent && null != operand2.parentComponent.parentAffect
                                    && null != operand2.parentComponent.parentAffect.Destination
                                    && null != operand2.parentComponent.parentAffect.Source)
                                {
                                    if (operand2.parentComponent.parentAffect.Source is BaseShooter)
                                    {
                                        ProfilerInstance.Instance.AddSpeedLogRecord((operand2.parentComponent.parentAffect.Source as BaseShooter).parentTower,
																						operand2.parentComponent.parentAffect.Destination.info.transform.name,
                                                                                        tmpModValue,
                                                                                        modCompField.modValue, 
                                                                                        modField.modValue);
                                    }
                                    else
                                    {
                                        ProfilerInstance.Instance.AddSpeedLogRecord(operand2.parentComponent.parentAffect.Source,
                                                                                     operand2.parentComponent.parentAffect.Destination.info.transform.name,
                                                                                     tmpModValue, 
                                                                                     modCompField.modValue, 
                                                                                     modField.modValue);
                                    }
                                }
							}
						}
                    }
                    else
                    {
                        // Bit-flag fields skip the numeric path and the range check, and only
                        // bitFlag changes. With isApplyToDefault the flags are first passed
                        // through FlagsHelper.Clear, and then the bonus's flags are applied with
                        // FlagsHelper.Set.
                        if (modCompField.isApplyToDefault)
                        {
                            modField.bitFlag = FlagsHelper.Clear<EnemyBitFlags>(modField.bitFlag);
                        }

                        modField.bitFlag = FlagsHelper.Set<EnemyBitFlags>(modField.bitFlag, modCompField.bitFlag);
                    }
                }

                // Every field of operand1 ends up in the result, changed or not, keyed by its
                // type.
                resDic.Add(modValue.modType, modField);
            }

            // The result holds the same field objects and shares operand1's fieldsStack.
            Modifier resultMod = new Modifier(resDic, operand1.fieldsStack, isApplied);
            return resultMod;
        }

        /// <summary>
        /// Takes off a bonus that + added. For each field that both operands have, it computes the
        /// value without the bonus and writes it into operand1's field object in place. Unlike +, a
        /// value out of range is rejected instead of clamped: the field keeps its old value, and
        /// isApplied becomes false and stays false for the later fields.
        /// </summary>
        public static Modifier operator -(Modifier operand1, Modifier operand2)
        {
            Dictionary<ModifierFieldTypes, ModifierField> resDic = new Dictionary<ModifierFieldTypes, ModifierField>();
            bool isApplied = true;
            foreach (ModifierField modValue in operand1.fields.Values)
            {
                ModifierField modField = modValue;

                ModifierField modCompField;
                if (operand2.fields.TryGetValue(modValue.modType, out modCompField))
                {
                    if (modCompField.valueType.type != ModifierValueTypes.isBitFlag)
                    {
                        float bufferValue = modField.modValue;
                        // The stack path is used only when operand2's field is stackable and
                        // operand1 has a non-empty stack for this type; otherwise the non-stacked
                        // path below is used.
                        if (modCompField.isStackable && operand1.fieldsStack.ContainsKey(modValue.modType) &&
                            operand1.fieldsStack[modValue.modType].Count > 0)
                        {
                            // Only when the removed bonus is the one currently applied is its
                            // effect taken off the value; removing a non-top entry just drops it
                            // from the stack and leaves the value as is.
                            if (operand1.fieldsStack[modValue.modType][0] == modCompField)
                            {
                                // The next entry, if any, becomes the first one; this call only
                                // undoes the effect of the entry it removes.
                                operand1.fieldsStack[modValue.modType].RemoveAt(0);

                                if (modCompField.applyType == ModifierApplyTypes.Additive)
                                {
                                    if (ModifierValueTypes.isPercent == modCompField.valueType.type)
                                    {
                                        // Additive percent undo: the base minus p percent of the
                                        // fromDefault base. With the same flags as the + example
                                        // (default 100, current 70, isApplyToDefault false,
                                        // fromDefault true, p 10) this gives 70 - 10 = 60.
                                        bufferValue = (modCompField.isApplyToDefault ? modValue.defaultValue : modValue.modValue)
                                                    - (modCompField.valueType.fromDefault ? modValue.defaultValue : modValue.modValue)
                                                    * modCompField.modValue * 0.01f;
                                    }
                                    if (ModifierValueTypes.isRealValue == modCompField.valueType.type)
                                    {
                                        // Additive real undo always subtracts from the current
                                        // value, whatever isApplyToDefault says; for example, 75 -
                                        // 15 = 60.
                                        bufferValue = modValue.modValue - modCompField.modValue;
                                    }
                                }
                                else if (modCompField.applyType == ModifierApplyTypes.Multiplicative)
                                {
                                    // Multiplicative percent undo divides by p / 100, which
                                    // inverts the b * p / 100 of +; for example, 5 with p 50 gives
                                    // 10.
                                    if (ModifierValueTypes.isPercent == modCompField.valueType.type)
                                    {
                                        // Division by zero is possible when the bonus is 0; float
                                        // division then yields infinity or NaN instead of throwing.
                                        bufferValue = modValue.modValue / (modCompField.modValue * 0.01f);
                                    }
                                    if (ModifierValueTypes.isRealValue == modCompField.valueType.type)
                                    {
                                        // Multiplicative real undo divides the current value by
                                        // the bonus; for example, 90 / 1.5 = 60.
                                        bufferValue = modValue.modValue / modCompField.modValue;
                                    }
                                }
                                else if (modCompField.applyType == ModifierApplyTypes.Replacive)
                                {
                                    // Replacive: the bonus value is written again, as in +.
                                    bufferValue = modCompField.modValue;
                                }
                            }
                            else
                            {
                                // An entry that is not first is removed by equality wherever it
                                // sits, and the value stays as it is. If the entry is not in the
                                // stack, List.Remove just returns false.
                                operand1.fieldsStack[modValue.modType].Remove(modCompField);
                            }
                        }
                        else
                        {
                            // The non-stacked path ignores Multiplicative and treats percent and
                            // real values as additive, unless applyType is Replacive, which
                            // overrides both results.
                            if (ModifierValueTypes.isPercent == modCompField.valueType.type)
                            {
                                bufferValue = (modCompField.isApplyToDefault ? modValue.defaultValue : modValue.modValue)
                                            - (modCompField.valueType.fromDefault ? modValue.defaultValue : modValue.modValue)
                                            * modCompField.modValue * 0.01f;
                            }
                            if (ModifierValueTypes.isRealValue == modCompField.valueType.type)
                            {
                                bufferValue = modValue.modValue - modCompField.modValue;
                            }
                            if (modCompField.applyType == ModifierApplyTypes.Replacive)
                            {
                                bufferValue = modCompField.modValue;
                            }
                        }

                        // Gold is rounded up on removal, where + rounds down; for example, 12.2
                        // becomes 13.
                        if (modField.modType == ModifierFieldTypes.Gold)
                        {
                            bufferValue = Mathf.CeilToInt(bufferValue);
                        }

                        // Equal min and max accept any value, as in +.
                        if (((bufferValue >= modField.minValue) && (bufferValue <= modField.maxValue))
                             || (modField.minValue == modField.maxValue))
                        {
                            modField.modValue = bufferValue;
                        }
                        else
                        {
                            // The field keeps its old value, because no clamping happens here.
                            isApplied = false;
                        }
                    }
                    else
                    {
                        // Bit flags: the bonus's flags are passed to FlagsHelper.Unset together
                        // with the field's flags, with no range check.
                        modField.bitFlag = FlagsHelper.Unset<EnemyBitFlags>(modField.bitFlag, modCompField.bitFlag);
                    }
                }
                resDic.Add(modValue.modType, modField);
            }
            // Like +, the result shares operand1's field objects and operand1's stack.
            Modifier resultMod = new Modifier(resDic, operand1.fieldsStack, isApplied);
            return resultMod;
        }

        public static Modifier operator *(Modifier operand1, Modifier operand2)
        {
            return new Modifier();
        }

        public static Modifier operator /(Modifier operand1, Modifier operand2)
        {
            return new Modifier();
        }

        /// <summary>
        /// Two nulls are equal and exactly one null is unequal; otherwise the result is the
        /// negation of Equals.
        /// </summary>
        public static bool operator !=(Modifier operand1, Modifier operand2)
        {
            // The cast to object compares references, so this test does not call the overloaded
            // operator again and recurse.
            if ((object) operand1 == null)
            {
                return (object) operand2 != null;
            }

            return !operand1.Equals(operand2);
        }

        /// <summary>
        /// Two nulls are equal and exactly one null is unequal; otherwise the result of Equals
        /// decides.
        /// </summary>
        public static bool operator ==(Modifier operand1, Modifier operand2)
        {
            if ((object) operand1 == null)
            {
                return (object) operand2 == null;
            }

            return operand1.Equals(operand2);
        }

        /// <summary>
        /// Compares only the types present in both modifiers. For each key of this modifier that
        /// obj also has, the valueType's type and the modValue must match, and keys missing from
        /// obj are skipped. Bounds, defaults, flags and the stack are not compared, so two
        /// modifiers with no common types count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (null == obj)
                return false;

            Modifier compareWith = obj as Modifier;
            if ((object) compareWith == null)
                return false;

            foreach (ModifierFieldTypes fieldKey in fields.Keys)
            {
                ModifierField baseField;
                ModifierField compareField;
                if (fields.TryGetValue(fieldKey, out baseField))
                {
                    if (compareWith.fields.TryGetValue(fieldKey, out compareField))
                    {
                        if (baseField.valueType.type != compareField.valueType.type)
                            return false;

                        if (baseField.modValue != compareField.modValue)
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 1 for null, for an object that is not a Modifier, or for a different set of
        /// field types, so such pairs never sort as equal or less. Otherwise fields are visited in
        /// this dictionary's order and the first differing modValue decides; for example, 5 against
        /// 7 gives -1.
        /// </summary>
        public int CompareTo(object compared)
        {
            if (null == compared)
                return 1;

            Modifier mod = compared as Modifier;

            if (mod == null)
                return 1;

            if (fields.Count != mod.fields.Count)
                return 1;

            foreach (ModifierFieldTypes fieldKey in fields.Keys)
            {
                if (!mod.HasModifierField(fieldKey))
                {
                    return 1;
                }
            }

            // GetFieldByType cannot return null here, because the loop above proved that every key
            // is in mod.
            foreach (ModifierField modField in fields.Values)
            {
                ModifierField modCompField = mod.GetFieldByType(modField.modType);
                if (modField.modValue > modCompField.modValue)
                {
                    return 1;
                }

                if (modField.modValue < modCompField.modValue)
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Adds each field's hash code into a float total and converts the total to int. An empty
        /// modifier hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            float gHash = 0;
            foreach (ModifierField curField in fields.Values)
            {
                gHash += (float)curField.GetHashCode();
            }
            return (int) gHash;
        }

        /// <summary>
        /// With a parent, it copies minValue, modValue and maxValue from the parent's
        /// OriginalModifier into each matching field and drops the fields whose type the original
        /// lacks. Without a parent, it sets each modValue back to its defaultValue. Field objects
        /// are changed in place, so modifiers that share them, such as results of +, see the reset
        /// too.
        /// </summary>
        public void ResetToDefault()
        {
            Dictionary<ModifierFieldTypes, ModifierField> changedFields = new Dictionary<ModifierFieldTypes, ModifierField>();
            if (null != parentComponent)
            {
                foreach (ModifierField modField in _fields.Values)
                {
                    ModifierField changedField = modField;
                    // The lookup is by type, so the original must hold a field of the same type
                    // for this field to be restored and kept.
                    ModifierField origMod = parentComponent.OriginalModifier.GetFieldByType(modField.modType);

                    if(null != origMod)
                    {
                        changedField.minValue = origMod.minValue;
                        changedField.modValue = origMod.modValue;
                        changedField.maxValue = origMod.maxValue;
                        changedFields.Add(modField.modType, changedField);
                    }
                }
            }
            else
            {
                foreach (ModifierField modField in fields.Values)
                {
                    ModifierField changedField = modField;
                    changedField.modValue = changedField.defaultValue;

                    changedFields.Add(modField.modType, changedField);
                }
            }

            // The rebuilt dictionary replaces _fields. It holds the same field objects, minus any
            // that were dropped.
            _fields = changedFields;
        }

        /// <summary>
        /// Makes the current values the new defaults and widens the range so that each default
        /// fits. A negative default below minValue lowers minValue, and a positive default above
        /// maxValue raises maxValue. For example, value 150 with a range of 0 to 100 becomes
        /// default 150 with a range of 0 to 150. A value of exactly 0 never changes the bounds.
        /// </summary>
        public void SaveToDefault()
        {
            Dictionary<ModifierFieldTypes, ModifierField> changedFields = new Dictionary<ModifierFieldTypes, ModifierField>();
            foreach (ModifierField modField in fields.Values)
            {
                ModifierField changedField = modField;
                changedField.defaultValue = changedField.modValue;

                if (changedField.defaultValue < 0.0f && changedField.defaultValue < changedField.minValue)
                {
                    changedField.minValue = changedField.defaultValue;
                }

                if (changedField.defaultValue > 0.0f && changedField.defaultValue > changedField.maxValue)
                {
                    changedField.maxValue = changedField.defaultValue;
                }

                changedFields.Add(modField.modType, changedField);
            }

            _fields = changedFields;
        }


        /// <summary>
        /// Moves one range edge of each matched field: minValue for a negative modValue, otherwise
        /// maxValue. The new edge is the old edge plus either p percent of the current value or the
        /// real bonus, and modValue itself is not changed. For example, value 40, max 100 and a 25
        /// percent bonus give max 100 + 40 * 25 * 0.01 = 110; value -40, min -100 and a real bonus
        /// of -20 give min -120.
        /// </summary>
        public void EnlargeBy(Modifier modifierToEnlarge)
        {
            Dictionary<ModifierFieldTypes, ModifierField> changedFields = new Dictionary<ModifierFieldTypes, ModifierField>();
            foreach (ModifierField modField in fields.Values)
            {
                ModifierField changedField = modField;

                ModifierField enlargedMod = modifierToEnlarge.GetFieldByType(modField.modType);

                // Fields with no match in modifierToEnlarge keep their bounds. A bonus of another
                // value type writes the old edge back, so nothing changes.
                if (null != enlargedMod)
                {
                    float modValue = changedField.modValue < 0 ? changedField.minValue : changedField.maxValue;

                    if (ModifierValueTypes.isPercent == enlargedMod.valueType.type)
                    {
                        modValue += changedField.modValue * enlargedMod.modValue * 0.01f;
                    }
                    else if (ModifierValueTypes.isRealValue == enlargedMod.valueType.type)
                    {
                        modValue += enlargedMod.modValue;
                    }
                    
                    if (changedField.modValue < 0)
                    {
                        changedField.minValue = modValue;
                    }
                    else
                    {
                        changedField.maxValue = modValue;
                    }
                }
                changedFields.Add(modField.modType, changedField);
            }

            _fields = changedFields;
        }

        /// <summary>
        /// Scales the value and both bounds of one field type by coef; for example, value 10 in a
        /// range of 0 to 20 with coef 1.5 becomes 15 in a range of 0 to 30. Other fields pass
        /// through unchanged, and nothing is added when the type is absent.
        /// </summary>
        public void EnlargeByCoef(ModifierFieldTypes fieldToEnlarge, float coef)
        {
            Dictionary<ModifierFieldTypes, ModifierField> changedFields = new Dictionary<ModifierFieldTypes, ModifierField>();
            foreach (ModifierField modField in fields.Values)
            {
                ModifierField changedField = modField;

                if (modField.modType == fieldToEnlarge)
                {
                    changedField.modValue *= coef;
                    changedField.maxValue *= coef;
                    changedField.minValue *= coef;
                }
                changedFields.Add(modField.modType, changedField);
            }

            _fields = changedFields;
        }
    }
}
