/*
 * Declares a key-to-list map: values are added one at a time, while Remove and Get hand back a
 * list per key.
 */
namespace Zero.Core.Collections {
    using System.Collections.Generic;

    internal interface IMultiMap<TKey, TValue> {
        void Add(TKey key, TValue value);

        IList<TValue> Remove(TKey key);

        IList<TValue> Get(TKey key);

        bool Contains(TKey key);
    }
}
