/*
 * Finds a public field, or failing that a public property, by name on a type, and caches the
 * result in a static dictionary. Members that are not found are cached as null too, so repeated
 * misses skip reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace com.fenbenix.td.utils
{
    public static class ReflectionCache
    {
        private static Dictionary<string, MemberInfo> _cache;

        public static MemberInfo GetMemberInfo(Type owner, string propertyName)
        {
            if(_cache == null)
                _cache = new Dictionary<string, MemberInfo>();

            MemberInfo info;
            string theKey = MakeKey(owner, propertyName);

            if (_cache.Count == 0 || !_cache.TryGetValue(theKey, out info))
            {
                info = owner.GetField(propertyName);
                if (info == null)
                {
                    info = owner.GetProperty(propertyName);
                }
                _cache.Add(theKey, info);
            }

            return info;
        }

        private static string MakeKey(Type owner, string propertyName)
        {
            // For example, typeof(Vector3) with "x" gives the key "Vector3|x".
            return owner.Name + "|" + propertyName;
        }
    }
}
