/*
 * Reads the attribute of type T on the enum field that declares the given value, or returns null
 * when there is none.
 */
using System;
using System.Linq;

namespace com.fenbenix.td.utils
{
    public static class EnumHelper
    {
        public static T GetAttributeOrNull<T>(this Enum enumeration) where T : Attribute
        {
            return enumeration.GetType()
                              .GetField(enumeration.ToString())
                              .GetCustomAttributes(typeof(T), false)
                              .Cast<T>()
                              .SingleOrDefault();
        }
    }
}
