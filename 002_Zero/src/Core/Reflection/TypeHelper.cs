using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zero.Core.Reflection {
    public static class TypeHelper {
        /// <summary>
        /// Every instance field of the type and its base types, private ones included, that the
        /// predicate accepts.
        /// </summary>
        public static IList<FieldInfo> FetchFields(Type type, Func<FieldInfo, bool> predicate) {
            var fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (predicate(field))
                        fields.Add(field);
                }
            }
            return fields;
        }
    }
}
