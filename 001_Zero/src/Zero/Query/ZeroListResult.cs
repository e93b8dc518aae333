/*
 * Wraps a read-only list of results; Items is created empty on first read when nothing or null was
 * set, so the getter never returns null.
 */
using System;
using System.Collections.Generic;

namespace Zero.Query
{
    [Serializable]
    public class ZeroListResult<T>
    {
        public IReadOnlyList<T> Items
        {
            get { return _items ?? (_items = new List<T>()); }
            set { _items = value; }
        }
        private IReadOnlyList<T> _items;

        public ZeroListResult()
        {

        }
        public ZeroListResult(IReadOnlyList<T> items)
        {
            Items = items;
        }
    }
}
