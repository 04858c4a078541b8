/*
 * Defines the XML shapes for stat modifiers and converts them to and from runtime Modifier
 * objects. ModifierSL keeps a flat array of ModifierField entries: it can be filled from a
 * Modifier's field collection, queried by field type, deep-copied, or turned back into a Modifier.
 * DamageTypesSL holds one ModifierSL per damage type and returns, and caches, the Modifier whose
 * DamageType field carries a given flag. ModifierField keeps its numbers in SecureFloat wrappers
 * behind float properties, so XmlSerializer reads and writes plain attributes. ModifierField
 * defines equality over five of its members, with matching == and != operators.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
namespace com.fenbenix.td.affecting.modifiers {
    public class ModifierSL 
    {
        [XmlArray("modifiers")]
        [XmlArrayItem(typeof(ModifierField), ElementName="modField")]
        public ModifierField[] fields = new ModifierField[0];
        public ModifierSL() 
        {
            this.fields = new ModifierField[0];
        }
        
        /// <summary>
        /// Copies the references from mod.fields.Values into an array in enumeration order, so the
        /// entries are the same ModifierField objects the Modifier holds. A null mod or null fields
        /// gives an empty array.
        /// </summary>
        public ModifierSL(Modifier mod) 
        {
            if (null != mod && mod.fields != null) 
            {
                ModifierField[] buf = new ModifierField[mod.fields.Count];
                int counter = 0;
                foreach(ModifierField field in mod.fields.Values) 
                {
                    buf[counter] = field;
                    counter++;
                }
                this.fields = buf;
            } 
            else 
            {
                this.fields = new ModifierField[0];
            }
        }
        
        /// <summary>
        /// Returns the modValue of the first field of the requested type, or 0 when none exists, so
        /// a missing field and an explicit zero look the same to callers.
        /// </summary>
        public float GetValueByType(ModifierFieldTypes mft) 
        {            
            foreach (ModifierField item in fields) {
                if (item.modType == mft) {
                    return item.modValue;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Same first-match scan as GetValueByType, but returns the bitFlag of the EnemyType field,
        /// or None when that field is absent.
        /// </summary>
        public EnemyBitFlags GetEnemyType() 
        {            
            foreach (ModifierField item in fields) {
                if (item.modType == ModifierFieldTypes.EnemyType) {
                    return item.bitFlag;
                }
            }
            return EnemyBitFlags.None;
        }
        
        /// <summary>
        /// Builds a new ModifierField per entry and copies every member. The valueType and
        /// notification objects stay shared with the originals, and the damageTypes array is cloned
        /// shallowly, so its DamageTypeSL elements are shared too. Editing valueType.fromDefault on
        /// a copy therefore changes the source as well.
        /// </summary>
        public ModifierField[] CloneFields() 
        {
            ModifierField[] newFields = new ModifierField[fields.Length];
            int counter = 0;
            foreach (ModifierField item in this.fields) {
                ModifierField newMod = new ModifierField();
                newMod.isApplyToDefault = item.isApplyToDefault;
                newMod.isStackable = item.isStackable;
                newMod.valueType = item.valueType;
                newMod.modType = item.modType;
                newMod.modValue = item.modValue;
                newMod.defaultValue = item.defaultValue;                        
                newMod.applyType = item.applyType;
                newMod.bitFlag = item.bitFlag;
                newMod.minValue = item.minValue;
                newMod.maxValue= item.maxValue;
                newMod.notification = item.notification;
                newMod.damageBitFlag = item.damageBitFlag;
                if (item.damageTypes != null) {
                    newMod.damageTypes = item.damageTypes.Clone() as DamageTypeSL[];
                    
                }
                newFields[counter++] = newMod;
            }
            return newFields;
        }
        
        /// <summary>
        /// Passes this.fields itself, not a CloneFields copy, to the Modifier constructor.
        /// </summary>
        public Modifier GetModifier() 
        {
            return new Modifier(this.fields);
        }
        
        public bool isEmpty 
        {
            get 
            {
                return this.fields.Length <= 0;    
            }
        }
    }
    
    public class DamageTypesSL 
    {
        [XmlAttribute("name")]
        public string name;
        
        [XmlArray("data")]
        [XmlArrayItem(typeof(ModifierSL), ElementName="damageType")]
        public ModifierSL[] damageTypes;
        
        /// <summary>
        /// Filled lazily and held only in memory. A cache hit returns the same Modifier instance on
        /// every call.
        /// </summary>
        [NonSerialized]
        Dictionary<DamageTypeBitFlags, Modifier> _modifiersCache;
        
        /// <summary>
        /// On a cache miss, scans damageTypes from last to first and builds a fresh Modifier for
        /// each entry. It caches and returns the first one whose DamageType field's damageBitFlag
        /// equals the argument exactly, so among duplicates the later entry wins. A combined flag
        /// only matches an entry stored with that exact combination. Misses are not cached, so an
        /// unmatched flag repeats the full scan on each call. A null or empty damageTypes returns
        /// null before the cache exists.
        /// </summary>
        public Modifier GetModifierForType(DamageTypeBitFlags damageType) 
        {
            if (damageTypes == null || damageTypes.Length == 0) return null;
            if (_modifiersCache == null) {
                _modifiersCache = new Dictionary<DamageTypeBitFlags, Modifier>();
            }
            Modifier mod = null;
            if (!_modifiersCache.TryGetValue(damageType, out mod)) {
                for (int tIndex = damageTypes.Length-1; tIndex >= 0; tIndex--) {
                    mod = damageTypes[tIndex].GetModifier();
                    ModifierField field = mod.GetFieldByType(ModifierFieldTypes.DamageType);
                    if (field.damageBitFlag == damageType) {
                        _modifiersCache.Add (damageType, mod);
                        return mod;
                    }
                }
            } else {
                return mod;
            }
            
            return null;
        }
    }
    
    [Serializable]
    public class ValueTypeSL 
    {
        [XmlAttribute("fromDefault")]
        public bool fromDefault = false;
        
        [XmlText()]
        public ModifierValueTypes type;
    }
    
    public class DamageTypeSL 
    {
        [XmlText()]
        public DamageTypeBitFlags type;
        
    }
    
    public class ModifierField : IComparable 
    {
        /// <summary>
        /// Numeric values live in SecureFloat wrappers. The float properties below read and write
        /// through them, so serialization sees ordinary numbers.
        /// </summary>
        SecureFloat _defaultValue = SecureFloat.Zero;
        SecureFloat _modValue = SecureFloat.Zero;
        SecureFloat _minValue = SecureFloat.Zero;
        SecureFloat _maxValue = SecureFloat.Zero;
        
        [XmlAttribute("modType")]
        public ModifierFieldTypes modType;

        [XmlElement(typeof(ValueTypeSL), ElementName="valueType")]
        public ValueTypeSL valueType;
        
        [XmlAttribute("defaultValue")]
        public float defaultValue { get { return _defaultValue.Value; } set { _defaultValue.Value = value; } }
        
        [XmlAttribute("modValue")]
        public float modValue { get { return _modValue.Value; } set { _modValue.Value = value; } }
        
        [XmlAttribute("isApplyToDefault")]
        public bool isApplyToDefault;
        
        [XmlElement(typeof(ModifierApplyTypes), ElementName="applyType")]
        public ModifierApplyTypes applyType;
        
        [XmlAttribute("isStackable")]
        public bool isStackable;
        
        [XmlAttribute("bitFlag")]
        [NonSerialized]
        public EnemyBitFlags bitFlag;     

        [XmlAttribute("minValue")]
        public float minValue { get { return _minValue.Value; } set { _minValue.Value = value; } }
        
        [XmlAttribute("maxValue")]
        public float maxValue { get { return _maxValue.Value; } set { _maxValue.Value = value; } }
        
        [XmlAttribute("damageBitFlag" )]
        [NonSerialized]
        public DamageTypeBitFlags damageBitFlag;
        
        [XmlArray("damageTypes")]
        [XmlArrayItem(typeof(DamageTypeSL), ElementName="damageType")]
        [NonSerialized]
        public DamageTypeSL[] damageTypes;
        
        [XmlElement(typeof(NotificationSL), ElementName="notification")]
        public NotificationSL notification;
        
        /// <summary>
        /// valueType is created here so that Equals and GetHashCode can read valueType.type on a
        /// freshly built field. notification starts as null.
        /// </summary>
        public ModifierField() 
        {
            this.notification = null;
            this.valueType = new ValueTypeSL();
        }
        
        /// <summary>
        /// Returns -1 only when both modValues are negative and the other value is greater than or
        /// equal to this one. Every other case returns 1, including null and non-ModifierField
        /// arguments. Example: this -5, other -3 gives -3 &gt;= -5, so -1, and -5 sorts first.
        /// </summary>
        public int CompareTo (object compared)
        {
            if (compared == null) return 1;

            ModifierField a = compared as ModifierField;
            if (a == null) return 1;
            
            if (modValue < 0 && a.modValue < 0) {
                return (a.modValue >= modValue) ? -1 : 1;
            }
            return 1;
        }
        /// <summary>
        /// Compares only modValue (exact float equality), modType, isApplyToDefault, valueType.type
        /// and applyType. Fields that differ only in default, min or max values, stackability, bit
        /// flags, damage types or notification count as equal.
        /// </summary>
        public override bool Equals (object obj)
        {
            if(obj == null)
                return false;
 
            ModifierField modFieldObj = obj as ModifierField;
            if((object)modFieldObj == null)
                return false;
 
            if(modValue != modFieldObj.modValue)
                return false;
 
            if(modType != modFieldObj.modType)
                return false;
 
            if(isApplyToDefault != modFieldObj.isApplyToDefault)
                return false;
 
            if(valueType.type != modFieldObj.valueType.type)
                return false;
 
            if(applyType != modFieldObj.applyType)
                return false;
            
            return true;
        }
        
        /// <summary>
        /// Adds the numeric enum values, the bool as 0 or 1, and modValue, then truncates to int.
        /// Example: modType 2, modValue 1.5, isApplyToDefault true, applyType 0, valueType.type 3
        /// gives 7.5, which becomes 7.
        /// </summary>
        public override int GetHashCode() {
            float res = 0f;
            res += (Convert.ToInt16(modType) + modValue + 
                    Convert.ToInt16(isApplyToDefault) +
                    Convert.ToInt16(applyType) + 
                    Convert.ToInt16(valueType.type));
            return (int)res;
        }
        
        /// <summary>
        /// The casts to object test for null without calling these operators again. Two nulls are
        /// equal, null against non-null is unequal, and otherwise Equals decides.
        /// </summary>
        public static bool operator !=(ModifierField operand1, ModifierField operand2)
        {
            if((object)operand1 == null)
                return !((object)operand2 == null);
            return !operand1.Equals(operand2);
        }
        
        public static bool operator ==(ModifierField operand1, ModifierField operand2)
        {
            if ((object)operand1 == null)
                return ((object)operand2 == null);
            return operand1.Equals(operand2);
        }
    }    
}
