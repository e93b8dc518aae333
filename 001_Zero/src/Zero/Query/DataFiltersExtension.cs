/*
 * Drops duplicate filters by comparing the hash ZeroDataFilter.GetHashCode builds from field,
 * type, comparison and value, so two filters count as equal when that hash matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zero.Query
{
    public static class DataFiltersExtension
    {
        public static IEnumerable<ZeroDataFilter> RemoveDuplicate(this IEnumerable<ZeroDataFilter> sources)
        {
            return sources.Distinct(new DataFilterComparer());
        }
    }

    internal class DataFilterComparer : IEqualityComparer<ZeroDataFilter>
    {
        public bool Equals(ZeroDataFilter x, ZeroDataFilter y)
        {
            return x.GetHashCode() == y.GetHashCode();
        }

        public int GetHashCode(ZeroDataFilter obj)
        {
            return obj.GetHashCode();
        }
    }
}
