using System;
using System.Collections.Generic;

namespace Zero.Extension
{
    /// <summary>
    /// 对象相等类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static class Equality<T>
    {
        /// <summary>
        /// 创建一个Comparer用于作为参数，使LINQ能够根据某属性判断集合中某项是否存在。
        /// eg.
        /// 假设Person类中有两人下如下：
        /// Person xiaoming = new Person(1, "小明");
        /// Person xiaohong = new Person(2, "小红");
        /// 
        /// 现在，xiaohong是新的同学，并且他的ID不怎么靠谱，不是最优秀的。
        /// Person newBoby = new Person(1, "小红");
        /// 
        /// 现在要向一个列表中添加小红，如下代码无能为力：
        /// List<Person> students = new List<Person>();
        /// students.add(xiaoming);
        /// var item = students.SingleOrDefault(p=>p.ID.toString()=="2");
        /// if(item != null)
        /// {
        /// students.add(xiaohong);
        /// }
        /// 
        /// 用了CreateComparer后，就可以试一下这样的代码。
        /// students.Contains(newBoby, Equality<Person>.CreateComparer(p=>p.ID));
        /// 返回值是True。
        /// </summary>
        /// <typeparam name="V"></typeparam>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static IEqualityComparer<T> CreateComparer<V>(Func<T, V> keySelector)
        {
            // Uses EqualityComparer<V>.Default on the selected key, so two items are equal exactly
            // when their keys are.
            return new CommonEqualityComparer<V>(keySelector);
        }

        /// <summary>
        /// 创建一个Comparer用于作为参数，使LINQ能够根据某属性判断集合中某项是否存在。
        /// 如上创建函数的重载
        /// </summary>
        /// <typeparam name="V"></typeparam>
        /// <param name="keySelector"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public static IEqualityComparer<T> CreateComparer<V>(Func<T, V> keySelector, IEqualityComparer<V> comparer)
        {
            // comparer decides equality of the selected keys, for example a case-insensitive
            // string comparer on a name key.
            return new CommonEqualityComparer<V>(keySelector, comparer);
        }

        /// <summary>
        /// 可相等类
        /// </summary>
        /// <typeparam name="V"></typeparam>
        private class CommonEqualityComparer<V> : IEqualityComparer<T>
        {
            /// <summary>
            /// 相等类
            /// </summary>
            readonly IEqualityComparer<V> _comparer;
            /// <summary>
            /// 键选择者
            /// </summary>
            readonly Func<T, V> _keySelector;

            /// <summary>
            /// 可相等类构造
            /// </summary>
            /// <param name="keySelector"></param>
            /// <param name="comparer"></param>
            public CommonEqualityComparer(Func<T, V> keySelector, IEqualityComparer<V> comparer)
            {
                this._keySelector = keySelector;
                this._comparer = comparer;
            }

            /// <summary>
            /// 可相等类构造
            /// </summary>
            /// <param name="keySelector"></param>
            public CommonEqualityComparer(Func<T, V> keySelector)
                : this(keySelector, EqualityComparer<V>.Default)
            {
            }

            /// <summary>
            /// 判断是否相等
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public bool Equals(T x, T y)
            {
                // The key selector runs on both arguments, so it must handle every item the
                // comparer will see, including null items if the collection holds any.
                return _comparer.Equals(_keySelector(x), _keySelector(y));
            }

            /// <summary>
            /// 获取哈希值
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public int GetHashCode(T obj)
            {
                // Hashing the same selected key with the same comparer keeps GetHashCode
                // consistent with Equals. That is what HashSet, Distinct and Dictionary require.
                return _comparer.GetHashCode(_keySelector(obj));
            }
        }
    }
}
