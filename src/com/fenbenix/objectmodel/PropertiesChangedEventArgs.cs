#region using directives

using System;
using System.Linq;

#endregion

namespace com.fenbenix.objectmodel
{
    /// <summary>
    /// Event args transmitted when properties changed.
    /// </summary>
    public class PropertiesChangedEventArgs : EventArgs
    {
        #region Fields

        private string[] _propertyNames;

        #endregion

        public PropertiesChangedEventArgs(params string[] propertyNames)
        {
            _propertyNames = propertyNames;
        }

        /// <summary>
        /// Check if the specified property changed. 
        /// Not thread-safe.
        /// </summary>
        public bool Contains(string propertyName)
        {
            if (_propertyNames == null || _propertyNames.Length == 0)
                return false;
            
            return _propertyNames.Contains(propertyName);
        }

        /// <summary>
        /// Check if any of the specified properties changed. 
        /// Not thread-safe.
        /// </summary>
        public bool ContainsAny(params string[] propertyNames)
        {
            // An empty or null query counts as a match.
            if (propertyNames == null || propertyNames.Length == 0)
                return true;
            
            if (propertyNames.Length == 1)
                return Contains(propertyNames[0]);
            
            if (_propertyNames == null || _propertyNames.Length == 0)
                return false;
            
            for (int i = 0; i < _propertyNames.Length; i++)
            {
                if (propertyNames.Contains(_propertyNames[i]))
                    return true;
            }
            return false;
        }
    }
}
