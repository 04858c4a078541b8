/*
 * Class-level attribute that records a property name together with a type. The type defaults to
 * string when only a name is given. It can be applied several times to one class and is inherited
 * by derived classes.
 */
using System;

namespace com.fenbenix.objectmodel
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class UpdateHidePropertyAttribute : Attribute
    {
        public UpdateHidePropertyAttribute(string propertyName, Type type)
        {
            this.PropertyName = propertyName;
            this.PropertyType = type;
        }

        public UpdateHidePropertyAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
            this.PropertyType = typeof (string);
        }

        public string PropertyName { get; private set; }

        public Type PropertyType { get; private set; }
    }
}
