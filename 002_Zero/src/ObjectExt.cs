/*
 * Adds list and dictionary helpers that insert only when an entry is not already present and
 * return whether they inserted.
 */
using System;
using System.Collections.Generic;
namespace Zero
{
    public static class ObjectExt
    {
        /// <summary>
        /// The predicate is tested against existing elements only. For example, [1, 2] with item 3
        /// and predicate v =&gt; v == 3 appends 3 and returns true.
        /// </summary>
        public static bool AddUnique<T>(this IList<T> list, T item, Func<T, bool> f)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var value = list[i];
                if (f(value)) return false;
            }
            list.Add(item);
            return true;
        }

        public static bool TryAdd<K, V>(this IDictionary<K, V> dict, K key, V value)
        {
            // An existing key keeps its value and false is returned.
            if (!dict.ContainsKey(key))
            {
                dict[key] = value;
                return true;
            }
            else
            {
                return false;
            }
        }

        public static V GetOrAdd<K, V>(this IDictionary<K, V> dict, K key, Func<K, V> fnc)
        {
            V value;
            // The factory runs only on a miss, and its result is stored for later calls.
            if (!dict.TryGetValue(key, out value))
            {
                value = fnc(key);
                dict[key] = value;
            }

            return value;
        }
    }
}
