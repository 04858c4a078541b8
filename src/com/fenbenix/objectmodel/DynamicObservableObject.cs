/*
 * Stores named property values in a dictionary and raises change notifications through the
 * ObservableObject base when a value is added or replaced. Set compares old and new values with
 * ValuesAreEqual and notifies only on a difference or a new key. Get inserts the default under the
 * requested name when the key is missing, so later reads return that stored default. Locking and
 * unlocking of notifications is passed on to any stored values that are themselves
 * ObservableObject instances, so nested objects hold back their events together with their owner.
 */
#region

using System.Collections.Generic;
using System.Linq;

#endregion

namespace com.fenbenix.objectmodel
{
    /// <summary>
    /// This type implements ObservableObject with dynamic properties
    /// It uses IDynamicProperties instance to store data.
    /// </summary>
    public class DynamicObservableObject : ObservableObject, IDynamicProperties
    {
        /// <summary>
        /// Backing store for every dynamic property; it is protected so subclasses can read it
        /// directly.
        /// </summary>
        protected Dictionary<string, object> _properties;

        public DynamicObservableObject()
        {
            _properties = new Dictionary<string, object>();
        }

        public DynamicObservableObject(IDictionary<string, object> source)
        {
            _properties = new Dictionary<string, object>(source);
        }

        /// <summary>
        /// Doing lock on notification for its sub entities too.
        /// </summary>
        public override void LockNotification()
        {
            base.LockNotification();
            if (_properties.Count > 0)
            {
                foreach (var value in _properties.Values)
                {
                    if (value is ObservableObject)
                    {
                        (value as ObservableObject).LockNotification();
                    }
                }
            }
        }

        /// <summary>
        /// Runs from UnlockNotification after the lock counter has been decremented, but before
        /// this object decides whether to raise its own queued event, so nested values release
        /// first.
        /// </summary>
        protected override void OnUnlockNotification(bool raise)
        {
            if (_properties.Count > 0)
            {
                foreach (var value in _properties.Values)
                {
                    if (value is ObservableObject)
                    {
                        (value as ObservableObject).UnlockNotification(raise);
                    }
                }
            }
        }

        public TResult Get<TResult>(string propertyName, TResult defaultResult)
        {
            // Boxes the typed default, delegates to the object overload, then casts back. The cast
            // throws if the stored value has another type.
            return (TResult) Get(propertyName, (object) defaultResult);
        }

        public virtual object Get(string propertyName, object defaultResult = null)
        {
            object value;
            // A missing key is stored with the default and no change notification is raised. For
            // example, Get("Level", 0) on an empty object adds Level=0 and returns 0.
            if (!_properties.TryGetValue(propertyName, out value))
            {
                value = defaultResult;
                _properties.Add(propertyName, value);
            }
            return value;
        }

        public virtual void Set(string propertyName, object newValue)
        {
            object oldValue;
            if (_properties.TryGetValue(propertyName, out oldValue))
            {
                if (!ValuesAreEqual(propertyName, oldValue, newValue))
                {
                    _properties[propertyName] = newValue;
                    OnNotifyChange(propertyName);
                }
            }
            else
            {
                _properties.Add(propertyName, newValue);
                OnNotifyChange(propertyName);
            }
        }

        public virtual void ClearProperties()
        {
            // The names are copied before clearing because the Keys collection is a live view that
            // would be empty afterwards. A single event then lists every removed name.
            var propNames = _properties.Keys.ToArray();
            _properties.Clear();
            OnNotifyChange(propNames);
        }
        
        public virtual IEnumerable<KeyValuePair<string, object>> GetProperties()
        {
            // Returns the live dictionary itself, so modifying properties while a caller
            // enumerates it makes the enumerator throw.
            return _properties;
        }

        /// <summary>
        /// Compares properties with the same name.
        /// </summary>
        public virtual bool ValuesAreEqual(string propertyName, object oldValue, object newValue)
        {
            // This is reference equality on objects. Value types are boxed separately on each
            // call, so equal numbers still count as different unless a subclass overrides this
            // method.
            return oldValue == newValue;
        }
    }
}
