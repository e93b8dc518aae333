/*
 * Maps a key to a list of values and takes a lock on the inner dictionary for every operation. Add
 * creates a key's list on first use, Get hands out a copy of it, and Remove takes the whole list
 * out.
 */
namespace Zero.Core.Collections {
    using System.Collections.Generic;

    internal class MultiMap<TKey, TValue> : IMultiMap<TKey, TValue> {
        private readonly Dictionary<TKey, List<TValue>> _items = new Dictionary<TKey, List<TValue>>();

        public void Add(TKey key, TValue value) {
            lock (_items) {
                List<TValue> list;
                if (!_items.TryGetValue(key, out list))
                    _items[key] = list = new List<TValue>();
                // Duplicates are kept: a value added twice appears twice.
                list.Add(value);
            }
        }

        public IList<TValue> Remove(TKey key) {
            lock (_items) {
                List<TValue> list;
                if (!_items.TryGetValue(key, out list))
                    return new List<TValue>();
                _items.Remove(key);
                // The removed list itself is returned, and nothing else can reach it after
                // removal; a missing key gives a new empty list rather than null.
                return list;
            }
        }

        /// <summary>A copy, so the caller may iterate while others bind.</summary>
        public IList<TValue> Get(TKey key) {
            lock (_items) {
                List<TValue> list;
                return _items.TryGetValue(key, out list) ? new List<TValue>(list) : new List<TValue>();
            }
        }

        public bool Contains(TKey key) {
            lock (_items)
                return _items.ContainsKey(key);
        }
    }
}
