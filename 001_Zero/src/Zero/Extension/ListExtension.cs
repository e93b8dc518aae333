/*
 * Extension methods add to, split, iterate, join and remove from collections. Most add helpers
 * test a condition first, such as a null collection or value, an existing item or a matching
 * predicate, before calling ICollection.Add, and AddIfNotNullOrEmpty routes its adds through Each.
 * Both split methods copy the source into an array and return a dictionary keyed from 0, whose
 * lists are consecutive slices in source order. The removal helpers take out one equal occurrence
 * per Remove call on the collection itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zero.Extension
{
    /// <summary>
    /// IEnumrable and List extensions
    /// </summary>
    public static class ListExtension
    {
        /// <summary>
        /// Creates T through its parameterless constructor, adds it and returns it, so the caller
        /// can fill in the instance after it is already in the collection.
        /// </summary>
        public static T AddNew<T>(this ICollection<T> list)
            where T : new()
        {
            return AddNew(list, new T());
        }

        public static T AddNew<T>(this ICollection<T> list, T instance)
        {
            list.Add(instance);
            return instance;
        }

        /// <summary>
        /// 按计数方式尽量平均分割序列
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="countPerGroup">每项数量</param>
        /// <returns></returns>
        public static Dictionary<int, List<T>> SplitByCount<T>(this IEnumerable<T> source, int? countPerGroup = 10)
        {
            var returnSource = new Dictionary<int, List<T>>();

            // A null, zero or negative group size falls back to 10.
            int countPerGroupValue = countPerGroup == null || countPerGroup <= 0 ? 10 : countPerGroup.Value;
            int nowIndex = 0; T[] allDatas = source.ToArray();
            // Key 0 is added before the loop, so an empty source still yields {0: []}.
            returnSource.Add(nowIndex, allDatas.Take(countPerGroupValue).ToList());

            while (true)
            {
                // Each pass starts the next slice at size times key. With 25 items and size 10,
                // slices start at 0, 10 and 20 (the last holds 5 items), and start 30 ends the
                // loop.
                int lastIndex = countPerGroupValue * (++nowIndex);
                if (lastIndex >= allDatas.Length) break;
                returnSource.Add(nowIndex, allDatas.Skip(lastIndex).Take(countPerGroupValue).ToList());
            }

            return returnSource;
        }

        /// <summary>
        /// 尽量按组平均分割序列
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="maxGroup">最大组数</param>
        /// <returns></returns>
        public static Dictionary<int, List<T>> SplitByGroup<T>(this IEnumerable<T> source, int? maxGroup = 10)
        {
            var returnSource = new Dictionary<int, List<T>>();

            T[] list = source.ToArray();

            var groupCount = maxGroup != null && maxGroup > 0 ? maxGroup.Value : 10;

            int countPerGroup = 0, nowIndex = 0;

            // With no more items than groups, each group holds one item, so the result has only as
            // many groups as there are items.
            if (list.Length <= groupCount)
            {
                countPerGroup = 1;
            }
            else if (list.Length % groupCount == 0)
            {
                countPerGroup = list.Length / groupCount;
            }
            else
            {
                // Otherwise the size rounds up. For example, 25 items into 10 groups gives 3 per
                // group, which yields eight groups of 3 and a last group of 1: nine groups, fewer
                // than maxGroup.
                countPerGroup = list.Length / groupCount + 1;
            }

            while (true)
            {
                int beginIndex = countPerGroup * nowIndex++;
                if (beginIndex >= list.Length) break;
                // nowIndex has already been incremented, so the key is one less; keys start at 0, as
                // in SplitByCount. An empty source gives an empty dictionary.
                returnSource.Add(nowIndex - 1, list.Skip(beginIndex).Take(countPerGroup).ToList());
            }

            return returnSource;
        }

        /// <summary>
        /// add if item not null
        /// </summary>
        public static void AddIfNotNull<T>(this ICollection<T> sources, T value)
        {
            if (sources == null) return;

            // For a non-nullable value type T this test is always true, so such values are always
            // added.
            if (value != null)
            {
                sources.Add(value);
            }
        }

        /// <summary>
        /// add if item not null
        /// </summary>
        public static void AddIfNotNullOrEmpty<T>(this ICollection<T> sources, IEnumerable<T> values)
        {
            if (sources == null) return;

            // values must not be null, because ToArray throws on it. Null items inside it are
            // still added, since only an empty sequence is skipped.
            var valuesArray = values as T[] ?? values.ToArray();

            if (valuesArray.Any())
            {
                valuesArray.Each(c => sources.Add(c));
            }
        }

        /// <summary>
        /// 遍历
        /// </summary>
        /// <typeparam name="TSource">类型</typeparam>
        /// <param name="sources">数据源</param>
        /// <param name="eachAction">遍历委托</param>
        public static void Each<TSource>(this IEnumerable<TSource> sources, Action<TSource> eachAction)
        {
            if (sources == null)
            {
                return;
            }

            // When sources is not already an array, copying it first lets eachAction change the
            // underlying collection without breaking the loop, and it enumerates a lazy sequence
            // exactly once.
            TSource[] datas = sources as TSource[] ?? sources.ToArray();
            if (datas.Any())
            {
                foreach (TSource val in datas)
                {
                    eachAction(val);
                }
            }
        }

        /// <summary>
        /// 字符串连接字符集
        /// </summary>
        /// <param name="source">数据源</param>
        /// <param name="separator">分割符</param>
        /// <returns>连接后的字符串</returns>
        public static string JoinAsString0(this IEnumerable<string> source, string separator)
        {
            // string.Join writes null elements as empty strings, and a null source throws
            // ArgumentNullException.
            return string.Join(separator, source);
        }

        /// <summary>
        /// 字符串连接字符集
        /// </summary>
        /// <typeparam name="T">具体添加的类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="separator">分割符</param>
        /// <returns>连接后的字符串</returns>
        public static string JoinAsString0<T>(this IEnumerable<T> source, string separator)
        {
            // Each element is written with its ToString, so a type without an override contributes
            // its type name.
            return string.Join(separator, source);
        }

        /// <summary>
        /// 判断某序列为 Null or Empty
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty<T>(this ICollection<T> source)
        {
            return source == null || source.Count <= 0;
        }

        /// <summary>
        /// 不存在时添加
        /// </summary>
        /// <param name="source"></param>
        /// <param name="item"></param>
        public static bool AddIfNotContains<T>(this ICollection<T> source, T item)
        {
            ZeroCheck.NotNull(source, "source");

            // Contains uses the collection's own notion of equality. The return value tells
            // whether the item was added.
            if (source.Contains(item))
            {
                return false;
            }

            source.Add(item);
            return true;
        }

        /// <summary>
        /// 不存在时添加
        /// </summary>
        /// <param name="source"></param>
        /// <param name="items"></param>
        public static IEnumerable<T> AddIfNotContains<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            ZeroCheck.NotNull(source, "source");

            var result = new List<T>();

            foreach (T item in items)
            {
                // Checking source after each add means duplicates inside items are added once. For
                // example, source {1} with items {1, 2, 2} adds 2 once and returns [2].
                if (!source.Contains(item))
                {
                    source.Add(item);
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// 不存在时添加
        /// </summary>
        /// <param name="source"></param>
        /// <param name="predicate"></param>
        /// <param name="itemFactory"></param>
        public static bool AddIfNotContains<T>(this ICollection<T> source, Func<T, bool> predicate, Func<T> itemFactory)
        {
            ZeroCheck.NotNull(source, "source");
            ZeroCheck.NotNull(predicate, "predicate");
            ZeroCheck.NotNull(itemFactory, "itemFactory");

            // itemFactory runs only when no element matches, and the new item is added without
            // being checked against predicate.
            if (source.Any(predicate))
            {
                return false;
            }

            source.Add(itemFactory());
            return true;
        }

        /// <summary>
        /// 移除满足条件的项
        /// </summary>
        /// <param name="source"></param>
        /// <param name="predicate"></param>
        public static IList<T> RemoveAll0<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            // Matches are copied to a list first, because removing from source while enumerating
            // it would invalidate the enumeration. This copy is also what the method returns.
            List<T> items = source.Where(predicate).ToList();

            foreach (T item in items)
            {
                source.Remove(item);
            }

            return items;
        }

        public static void RemoveAll0<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            // Each Remove takes out at most one occurrence, so an item listed once removes only
            // its first equal element. Items that are not present are ignored.
            foreach (T item in items)
            {
                source.Remove(item);
            }
        }
    }
}
