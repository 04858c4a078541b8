/*
 * Extends the dictionary-backed object so that names mapped to settable properties of T marked
 * with UpdatePropertyAttribute are read and written through reflection. All other names fall back
 * to the base dictionary. The name-to-property map is built once per T in the static constructor
 * and shared by every instance of that closed type. Lock, unlock and clear cover both the
 * dictionary values and the reflected properties. GetProperties yields the reflected pairs first
 * and the dictionary pairs after them. For reflected names, Set here calls no OnNotifyChange, so
 * any notification must come from the property setters.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#endregion

namespace com.fenbenix.objectmodel
{
    /// <summary>
    /// This type implements ObservableObject with dynamic properties which is overriden in derived types.
    /// Note that UpdatePropertyAttribute has to be applied for those overriden properties so that they are available for capturing
    /// usually is set to GetProperties()
    /// </summary>
    public class DynamicObservableObject<T> : DynamicObservableObject
    {
        /// <summary>
        /// Keyed by the attribute's PropertyName when it is not empty, otherwise by the property's
        /// own name.
        /// </summary>
        private static Dictionary<string, PropertyInfo> _propertyInfoDict;

        public DynamicObservableObject()
        {
        }

        /// <summary>
        /// Inspects typeof(T), not the runtime type of the instance, so only properties visible on
        /// T are mapped.
        /// </summary>
        static DynamicObservableObject()
        {
            Type thisType = typeof (T);
            _propertyInfoDict = new Dictionary<string, PropertyInfo>();
            foreach (var p in thisType.GetProperties())
            {
                // check if this property has corresponding UpdatePropertyAttribute enabling it to be both taken and put from/to outside
                if (p.GetSetMethod() != null && p.IsDefined(typeof (UpdatePropertyAttribute), true))
                {
                    var updateProperty = p.GetCustomAttributes(typeof (UpdatePropertyAttribute), true)[0] as UpdatePropertyAttribute;
                    // Dictionary.Add throws if two properties resolve to the same name, which
                    // makes the type initializer fail for that T.
                    _propertyInfoDict.Add(!string.IsNullOrEmpty(updateProperty.PropertyName) ? updateProperty.PropertyName : p.Name, p);
                }
            }
        }

        public override object Get(string propertyName, object defaultResult)
        {
            PropertyInfo propInfo;
            // Mapped names bypass the dictionary entirely, so for them the default is ignored and
            // nothing is stored.
            if (_propertyInfoDict.TryGetValue(propertyName, out propInfo))
            {
                return propInfo.GetValue(this, null);
            }
            return base.Get(propertyName, defaultResult);
        }

        public override void Set(string propertyName, object newValue)
        {
            PropertyInfo propInfo;
            if (_propertyInfoDict.TryGetValue(propertyName, out propInfo))
            {
                // SetValue throws if newValue cannot be assigned to the property's type.
                propInfo.SetValue(this, newValue, null);
            }
            else
            {
                base.Set(propertyName, newValue);
            }
        }

        public override void LockNotification()
        {
            base.LockNotification();

            // Locks the current value of each reflected property whose declared type is an
            // ObservableObject, skipping null values.
            foreach (var pi in _propertyInfoDict.Values)
            {
                // Potentially there is some problem in recursion
                if (typeof (ObservableObject).IsAssignableFrom(pi.PropertyType))
                {
                    var prop = pi.GetValue(this, null) as ObservableObject;
                    if (prop != null)
                    {
                        prop.LockNotification();
                    }
                }
            }
        }

        protected override void OnUnlockNotification(bool raise)
        {
            // The base call unlocks the dictionary's nested values first, then the reflected ones
            // follow. All of this runs before this object's own counter is checked.
            base.OnUnlockNotification(raise);

            foreach (var pi in _propertyInfoDict.Values)
            {
                // Potentially there is some problem in recursion
                if (typeof (ObservableObject).IsAssignableFrom(pi.PropertyType))
                {
                    var prop = pi.GetValue(this, null) as ObservableObject;
                    if (prop != null)
                    {
                        prop.UnlockNotification(raise);
                    }
                }
            }
        }

        public override void ClearProperties()
        {
            foreach (var pi in _propertyInfoDict.Values)
            {
                var type = pi.PropertyType;
                object v;
                // Value-type properties are reset to their default, for example 0 for int, because
                // null cannot be assigned to them; reference types get null. These assignments go
                // through the property setters.
                if (type.IsValueType)
                {
                    v = Activator.CreateInstance(type);
                }
                else
                {
                    v = null;
                }
                pi.SetValue(this, v, null);
            }
            // Then clears the dictionary, which raises one event listing only the dictionary's
            // names.
            base.ClearProperties();
        }

        
        private IEnumerable<KeyValuePair<string, object>> BaseGetProperties()
        {
            return base.GetProperties();
        }
        
        public override IEnumerable<KeyValuePair<string, object>> GetProperties()
        {
            foreach (var pr in _propertyInfoDict)
            {
                // Each value is read at the moment its pair is enumerated, not when GetProperties
                // is called.
                yield return new KeyValuePair<string, object>(pr.Key, pr.Value.GetValue(this, null));
            }

            foreach (var innerPr in BaseGetProperties())
            {
                yield return innerPr;
            }
        }
    }
}
