/*
 * Wraps a Dictionary and raises property-change notifications when its content changes. Adding or
 * removing an entry reports both Count and the indexer, while assigning through the indexer
 * reports only the indexer. Reads, lookups and enumeration go straight to the inner dictionary
 * without notifying. Clear notifies only when there was something to remove, and the Remove
 * methods notify only on success. Notification locking and unlocking are forwarded to any values
 * that are ObservableObject instances, so changes to nested items can be released together.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;

#endregion

namespace com.fenbenix.objectmodel
{
    public class ObservableDictionary<TKey, TValue> : ObservableObject, IValueEnumerable, IDictionary<TKey, TValue>
    {
        #region Notifying properties

        /// <summary>
        /// These are the names sent in change events; "Item[]" is the name commonly used to signal
        /// indexer changes.
        /// </summary>
        public const string COUNT = "Count";
        public const string INDEXER = "Item[]";

        #endregion

        private Dictionary<TKey, TValue> _innerDict;

        public ObservableDictionary()
        {
            _innerDict = new Dictionary<TKey, TValue>();
        }
        
        /// <summary>
        /// A foreach over a variable of this class type binds to the public non-generic
        /// GetEnumerator below, so items arrive as object. Casting to
        /// IEnumerable&lt;KeyValuePair&lt;TKey, TValue&gt;&gt; reaches this typed enumerator
        /// instead.
        /// </summary>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<TKey, TValue>>) _innerDict).GetEnumerator();
        }

        public void Add(TKey key, TValue value)
        {
            // Throws before notifying if the key already exists, so a failed add raises no event.
            _innerDict.Add(key, value);
            OnNotifyChange(COUNT, INDEXER);
        }

        public bool ContainsKey(TKey key)
        {
            return _innerDict.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            if (_innerDict.Remove(key))
            {
                OnNotifyChange(COUNT, INDEXER);
                return true;
            }
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _innerDict.TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            get { return _innerDict[key]; }
            set
            {
                // Fires only INDEXER, even when the key is new and Count grows. There is no
                // equality check, so assigning the same value still notifies.
                _innerDict[key] = value;
                OnNotifyChange(INDEXER);
            }
        }

        public ICollection<TKey> Keys
        {
            get { return _innerDict.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _innerDict.Values; }
        }

        public IEnumerator GetEnumerator()
        {
            return _innerDict.GetEnumerator();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            ((IDictionary<TKey, TValue>)_innerDict).Add(item);
            OnNotifyChange(COUNT, INDEXER);
        }

        public void Clear()
        {
            // On an empty dictionary, both the clear and the event are skipped.
            if (_innerDict.Count > 0)
            {
                _innerDict.Clear();
                OnNotifyChange(COUNT, INDEXER);
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((IDictionary<TKey, TValue>)_innerDict).Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((IDictionary<TKey, TValue>)_innerDict).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes the entry only when both the key and the value match.
            var removed = ((IDictionary<TKey, TValue>)_innerDict).Remove(item);
            
            if(removed)
                OnNotifyChange(COUNT, INDEXER);
            
            return removed;
        }

        public int Count
        {
            get { return _innerDict.Count; }
        }

        public bool IsReadOnly
        {
            get { return ((IDictionary<TKey, TValue>)_innerDict).IsReadOnly; }
        }

        /// <summary>
        /// Exposes just the live values as a non-generic sequence.
        /// </summary>
        public IEnumerable GetValueEnumerable()
        {
            return _innerDict.Values;
        }

        /// <summary>
        /// Doing lock on notification for its sub entities too.
        /// </summary>
        public override void LockNotification()
        {
            base.LockNotification();
            if (_innerDict.Count > 0)
            {
                foreach (var value in _innerDict.Values)
                {
                    if (value is ObservableObject)
                    {
                        (value as ObservableObject).LockNotification();
                    }
                }
            }
        }

        /// <summary>
        /// Releases nested values before the base class checks this object's counter and raises its
        /// queued event. No base call is made because the base version is empty.
        /// </summary>
        protected override void OnUnlockNotification(bool raise)
        {
            if (_innerDict.Count > 0)
            {
                foreach (var value in _innerDict.Values)
                {
                    if (value is ObservableObject)
                    {
                        (value as ObservableObject).UnlockNotification(raise);
                    }
                }
            }
        }
    }
}
