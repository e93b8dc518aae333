/*
 * Holds one page of results together with the total count across all pages. The generic form
 * copies its items into the untyped ArrayList of the base class, which creates that list on first
 * access. The count is set in both constructors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Zero.Query
{
    [Serializable]
    public class ZeroPagedResult<T> : ZeroPagedResult
    {
        public ZeroPagedResult(long totalCount, IReadOnlyList<T> items)
            : base(totalCount, items.ToArray())
        {
            TotalCount = totalCount;
        }
    }

    [Serializable]
    public class ZeroPagedResult:IHasTotalCount
    {
        private ArrayList _items;

        public ZeroPagedResult(long totalCount, ICollection items)
        {
            TotalCount = totalCount;
            Items.AddRange(items);
        }

        public long TotalCount
        {
            get;
            set;
        }
        public ArrayList Items
        {
            get { return _items ?? (_items = new ArrayList()); }
        }
    }
}
