/*
 * Extension helpers read, merge and write string-keyed dictionaries. The Required and Optional
 * readers treat a missing key and a null or whitespace value alike as absent. The typed readers
 * convert the stored text with Convert, so malformed text throws rather than falling back. UnionEx
 * and SetValue decide which side wins on a shared key, and ToDictionary and AddToDictionary turn
 * an object's properties into name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;

namespace Zero.Extension
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// Succeeds only when the key exists and the stored value is a T. A stored null fails the
        /// is test, so it reports false with default(T), just like a missing key.
        /// </summary>
        internal static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object val;

            if (dictionary.TryGetValue(key, out val) && val is T)
            {
                var t = (T)val;
                value = t;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// A key that is present with a null or default value returns that value as is. Only a
        /// missing key yields default(TValue).
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue obj;
            if (!dictionary.TryGetValue(key, out obj))
            {
                return default(TValue);
            }

            return obj;
        }

        /// <summary>
        /// defaultValue is used only when the key is missing, never when the stored value is null.
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
            TValue defaultValue)
        {
            TValue obj;
            if (!dictionary.TryGetValue(key, out obj))
            {
                return defaultValue;
            }

            return obj;
        }

        /// <summary>
        /// 尝试读取 出现空值或无key时将抛出异常
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="exceptionMessage"></param>
        /// <returns></returns>
        public static string TryGetRequired(this IDictionary<string, string> dic, string key, string exceptionMessage = null)
        {
            // Both exceptions below carry this message and the parameter name "key". Only their
            // types tell a missing key (ArgumentOutOfRangeException) from a blank value
            // (ArgumentNullException).
            if (string.IsNullOrWhiteSpace(exceptionMessage))
            {
                exceptionMessage = "Key:[" + key + "] is required.";
            }

            if (!dic.ContainsKey(key))
            {
                throw new ArgumentOutOfRangeException("key", exceptionMessage);
            }

            string val = dic[key];

            // A whitespace-only value counts as blank, but a value that passes is returned
            // untrimmed.
            if (string.IsNullOrWhiteSpace(val))
            {
                throw new ArgumentNullException("key", exceptionMessage);
            }

            return val;
        }

        /// <summary>
        /// 尝试读取 出现空值或无key时将返回默认值 默认null
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="candidateValue"></param>
        /// <returns></returns>
        public static string TryGetOptional(this Dictionary<string, string> dic, string key, string candidateValue = null)
        {
            // Takes a concrete Dictionary, unlike the int and bool overloads. A missing key and a
            // null or whitespace value both yield candidateValue.
            if (!dic.ContainsKey(key))
            {
                return candidateValue;
            }

            string val = dic[key];

            if (string.IsNullOrWhiteSpace(val))
            {
                return candidateValue;
            }

            return val;
        }

        /// <summary>
        /// 尝试读取 出现空值或无key时将返回默认值 
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="candidateValue"></param>
        /// <returns></returns>
        public static int TryGetOptional(this IDictionary<string, string> dic, string key, int candidateValue)
        {
            if (!dic.ContainsKey(key))
            {
                return candidateValue;
            }
            var val = dic[key];

            if (string.IsNullOrWhiteSpace(val))
            {
                return candidateValue;
            }
            // Only a missing or blank value falls back. Text that is not an Int32, such as "12a",
            // throws FormatException, and a number outside the Int32 range throws
            // OverflowException.
            return Convert.ToInt32(val);
        }

        /// <summary>
        /// 尝试读取 出现空值或无key时将返回默认值
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="candidateValue"></param>
        /// <returns></returns>
        public static bool TryGetOptional(this IDictionary<string, string> dic, string key, bool candidateValue)
        {
            if (!dic.ContainsKey(key))
            {
                return candidateValue;
            }
            var val = dic[key];

            if (string.IsNullOrWhiteSpace(val))
            {
                return candidateValue;
            }
            // Convert.ToBoolean accepts "true" or "false" in any case. Other text, such as "1" or
            // "yes", throws FormatException instead of returning candidateValue.
            return Convert.ToBoolean(val);
        }

        /// <summary>
        /// 并集Dictionary.Union()应当用到的地方似乎使用添加
        /// </summary>
        /// <param name="dic1"></param>
        /// <param name="dic2"></param>
        /// <returns></returns>
        public static Dictionary<string, string> UnionEx(this IDictionary<string, string> dic1, IDictionary<string, string> dic2)
        {
            // Copies dic1 into a new dictionary, so neither input is changed, and dic1's value
            // wins on a shared key. Example: dic1 {a:1} and dic2 {a:2, b:3} give {a:1, b:3}.
            Dictionary<string, string> dic = dic1.ToDictionary(k => k.Key, v => v.Value);
            foreach (KeyValuePair<string, string> kv in dic2.Where(dic => !dic1.ContainsKey(dic.Key)))
            {
                dic.Add(kv.Key, kv.Value);
            }
            return dic;
        }

        /// <summary>
        /// The value is stored as Convert.ToString(value), so a null value becomes an empty string.
        /// An existing value is overwritten only when replaceSameKey is true.
        /// </summary>
        public static void SetValue(this IDictionary<string, string> dic, string key, object value, bool replaceSameKey = true)
        {
            if (!dic.ContainsKey(key))
            {
                dic.Add(key, Convert.ToString(value));
            }
            else if (replaceSameKey)
            {
                dic[key] = Convert.ToString(value);
            }
        }

        /// <summary>
        /// Unlike the object overload, the pair's Value is stored without conversion, so a null
        /// stays null.
        /// </summary>
        public static void SetValue(this IDictionary<string, string> dic, KeyValuePair<string, string> keyValue, bool replaceSameKey = true)
        {
            if (!dic.ContainsKey(keyValue.Key))
            {
                dic.Add(keyValue.Key, keyValue.Value);
            }
            else if (replaceSameKey)
            {
                dic[keyValue.Key] = keyValue.Value;
            }
        }

        #region ExpandoObject

        public static Dictionary<string, object> ToDictionary(this object obj)
        {
            var dic = new Dictionary<string, object>();
            // A null obj yields an empty dictionary. Otherwise each property that TypeDescriptor
            // reports becomes a name/value pair, with its value read once at call time.
            if (obj != null)
            {
                foreach (PropertyDescriptor propertyInfo in TypeDescriptor.GetProperties(obj))
                {
                    dic.Add(propertyInfo.Name, propertyInfo.GetValue(obj));
                }
            }
            return dic;
        }

        public static void AddToDictionary(this Dictionary<string, object> dic, object obj)
        {
            // Uses Add, so a property name already in dic throws ArgumentException, and the pairs
            // added before it stay. A null obj adds nothing, because ToDictionary returns an empty
            // dictionary for it.
            foreach (var kv in obj.ToDictionary())
            {
                dic.Add(kv.Key, kv.Value);
            }
        }

        #endregion
    }
}
