using System;

namespace com.fenbenix.objectmodel
{
    /// <summary>
    /// Attribute intended to mark properties which should be updated from difference node as opposed to ones that are not.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class UpdatePropertyAttribute : Attribute
    {
        public UpdatePropertyAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
            this.PropertyType = null;
        }

        public UpdatePropertyAttribute()
        {
            this.PropertyName = string.Empty;
            this.PropertyType = null;
        }

        public string PropertyName { get; private set; }

        public Type PropertyType { get; set; }
    }
}
