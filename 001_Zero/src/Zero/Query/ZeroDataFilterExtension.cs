/*
 * Shortcuts for appending a typed filter to a list. Each overload forwards to the matching
 * ZeroDataFilter constructor, so the value's type decides the filter type, and the comparison
 * defaults to equality.
 */
using System;
using System.Collections.Generic;

namespace Zero.Query
{
    public static class ZeroDataFilterExtension
    {

        public static void AddFilter(this List<ZeroDataFilter> filters, string field, string value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            filters.Add(new ZeroDataFilter(field, value, filterComparision));
        }

        public static void AddFilter(this List<ZeroDataFilter> filters, string field, int value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            filters.Add(new ZeroDataFilter(field, value, filterComparision));
        }

        /// <summary>
        /// A null int? becomes 0, so the filter compares against 0 rather than producing an IS NULL
        /// check.
        /// </summary>
        public static void AddFilter(this List<ZeroDataFilter> filters, string field, int? value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            filters.Add(new ZeroDataFilter(field, value.GetValueOrDefault(0), filterComparision));
        }

        public static void AddFilter(this List<ZeroDataFilter> filters, string field, bool value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            filters.Add(new ZeroDataFilter(field, value, filterComparision));
        }

        /// <summary>
        /// DateTime filters get type "date"; two of them on the same field are later merged into a
        /// BETWEEN range.
        /// </summary>
        public static void AddFilter(this List<ZeroDataFilter> filters, string field, DateTime value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            filters.Add(new ZeroDataFilter(field, value, filterComparision));
        }
    }


}
