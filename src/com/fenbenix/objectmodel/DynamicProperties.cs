/*
 * A plain name-to-value store with the same Get, Set and clear operations as the observable
 * variant, but with no change notifications. Unlike that variant, Get returns the default for a
 * missing name without storing it, and Set always overwrites without an equality check.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace com.fenbenix.objectmodel
{
    /// <summary>
    /// This type implements IDynamicProperties 
    /// </summary>
    public class DynamicProperties : IDynamicProperties
    {
        private Dictionary<string, object> _properties;

        public DynamicProperties()
        {
            _properties = new Dictionary<string, object>();
        }

        public DynamicProperties(IDictionary<string, object> source)
        {
            _properties = new Dictionary<string, object>(source);
        }

        public TResult Get<TResult>(string propertyName, TResult defaultResult)
        {
            // The cast back throws InvalidCastException when the stored value has another type,
            // for example a stored long read with Get<int>.
            return (TResult) Get(propertyName, (object) defaultResult);
        }

        public object Get(string propertyName, object defaultResult)
        {
            object value;
            if(!_properties.TryGetValue(propertyName, out value))
                return defaultResult;
            return value;
        }

        public void Set(string propertyName, object newValue)
        {
            if (_properties.ContainsKey(propertyName))
                _properties[propertyName] = newValue;
            else
                _properties.Add(propertyName, newValue);
        }

        public void ClearProperties()
        {
            _properties.Clear();
        }
        
        public virtual IEnumerable<KeyValuePair<string, object>> GetProperties()
        {
            // Returns the live dictionary, so callers see any later changes.
            return _properties;
        }
    }
}
