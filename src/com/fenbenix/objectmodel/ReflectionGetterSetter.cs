/*
 * Wraps one PropertyInfo so the property can be read or written on any target object through
 * reflection. Index arguments are always passed as null, so indexed properties are not supported
 * and calls on them throw.
 */
using System.Reflection;

namespace com.fenbenix.objectmodel
{
    public class ReflectionGetterSetter
    {
        private PropertyInfo _pi;

        public ReflectionGetterSetter(PropertyInfo pi)
        {
            _pi = pi;
        }

        public object Get(object target)
        {
            return _pi.GetValue(target, null);
        }

        public void Set(object target, object newValue)
        {
            _pi.SetValue(target, newValue, null);
        }
    }
}
