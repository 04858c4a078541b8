/*
 * Delivers PropertiesChanged events either immediately or in batches. While the lock counter is
 * above zero, OnNotifyChange collects names in a set instead of raising them. When
 * UnlockNotification brings the counter back to zero, it raises one event with every distinct
 * collected name, or discards the names when raise is false or no handler is attached. Lock and
 * unlock calls nest and are meant to be paired. Subclasses extend a lock to child objects through
 * LockNotification and OnUnlockNotification.
 */
#region Using directives

using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#endregion

namespace com.fenbenix.objectmodel
{
    /// <summary>
    /// INotifyPropertiesChanged implementation providing automation of notification about changed properties.
    /// </summary>
    public class ObservableObject : INotifyPropertiesChanged
    {
        #region Fields

        private HashSet<string> _changed;
        /// <summary>
        /// Depth of nested LockNotification calls. It never goes below zero because unlock
        /// decrements only while it is positive.
        /// </summary>
        private int _lockCounter;
        #endregion

        #region INotifyPropertiesChanged implemenetion

        #region Implementation of INotifyPropertiesChanged

        /// <summary>
        /// Applies MethodImplOptions.Synchronized to the event's add and remove accessors, so
        /// subscribing and unsubscribing lock on the instance.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event PropertiesChangedEventHandler PropertiesChanged;
        public virtual void LockNotification()
        {
            _lockCounter++;
        }
        protected virtual void OnUnlockNotification(bool raise)
        { }
        public void UnlockNotification(bool raise)
        {
            if (_lockCounter > 0)
                _lockCounter--;
            
            // Children are unlocked before this object raises its event, so their events reach
            // handlers first.
            OnUnlockNotification(raise);

            if (_lockCounter == 0)
            {
                if (raise && PropertiesChanged != null)
                {
                    if (_changed != null && _changed.Count != 0)
                    {
                        // Copies the names and empties the set before invoking handlers, so the
                        // event arguments stay fixed even if a handler triggers further
                        // notifications.
                        var args = new PropertiesChangedEventArgs(_changed.ToArray());
                        ClearChanged();
                        PropertiesChanged(this, args);
                    }
                }
                else
                {
                    // When raise is false or no handler is attached, pending names are dropped
                    // rather than kept for a later unlock.
                    ClearChanged();
                }
            }
        }
        #endregion

        #endregion

        #region Private utils

        /// <summary>
        /// Because the set keeps one copy of each name, a property changed several times under one
        /// lock is reported only once.
        /// </summary>
        private void AddToChanged(string[] propertyNames)
        {
            if (propertyNames == null || propertyNames.Length == 0)
                return;
            
            if (_changed == null)
                _changed = new HashSet<string>();
            
            for (int i = 0; i < propertyNames.Length; i++)
            {
                _changed.Add(propertyNames[i]);
            }
        }

        private void ClearChanged()
        {
            if (_changed != null && _changed.Count > 0)
            {
                _changed.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Throws notification about property changing
        /// </summary>
        protected virtual void OnNotifyChange(params string[] propertyNames)
        {
            // With no subscriber, nothing is queued, so names changed under a lock before anyone
            // subscribes are never reported.
            if (PropertiesChanged != null)
            {
                if (_lockCounter > 0)
                {
                    AddToChanged(propertyNames);
                }
                else
                {
                    PropertiesChanged(this, new PropertiesChangedEventArgs(propertyNames));
                }
            }
        }
    }
}
