using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Globalization;
using System.Collections;
using Zero.Reflection;

namespace Zero.Extension
{
    public static class ObjectExtension
    {
        /// <summary>
        /// 类型属性缓存
        /// </summary>
        static readonly IDictionary<Type, IList<PropertyInfo>> TypePropertyCache;

        /// <summary>
        /// The cache holds only each type's basic-CLR-type properties and is filled lazily under a
        /// lock.
        /// </summary>
        static ObjectExtension()
        {
            TypePropertyCache = new Dictionary<Type, IList<PropertyInfo>>();
        }

        /// <summary>
        /// 判断该类型是否指定类型的基类
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool IsBaseOf<TType>(this object obj)
        {
            return IsBaseOf(obj, typeof(TType));
        }

        /// <summary>
        /// 判断该类型是否指定类型的基类
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="baseType"></param>
        /// <returns></returns>
        public static bool IsBaseOf(this object obj, Type baseType)
        {
            return IsBaseOf(obj.GetType(), baseType);
        }

        /// <summary>
        /// 判断该类型是否指定类型的基类
        /// </summary>
        /// <param name="objType"></param>
        /// <param name="baseType"></param>
        /// <returns></returns>
        public static bool IsBaseOf(this Type objType, Type baseType)
        {
            // Recursion stops at object, or past an interface, which has no base type. An interface
            // or object itself as baseType therefore never matches, and a type passed in is counted
            // as a base of itself.
            if (objType == null || objType == typeof(object))
                return false;

            if (objType == baseType)
                return true;

            return IsBaseOf(objType.BaseType, baseType);
        }

        /// <summary>
        /// 获取 TypeCacheProperties 某类型拥有的所有属性
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        static IList<PropertyInfo> GetCacheProperties(this Type source)
        {
            // The lock guards the check-then-add against concurrent callers. It is held only while
            // the property list is computed and read.
            lock (TypePropertyCache)
            {
                if (!TypePropertyCache.ContainsKey(source))
                {
                    //获取所有KeyValue属性
                    TypePropertyCache.Add(source, source.GetProperties().Where(c => ZeroReflectionHelper.IsBasicClrType(c.PropertyType)).ToList());
                }

                return TypePropertyCache[source];
            }
        }

        /// <summary>
        /// 获取 TypeCacheProperties 某对象拥有的所有属性
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        static IList<PropertyInfo> GetCacheProperties(this object source)
        {
            return GetCacheProperties(source.GetType());
        }

        /// <summary>
        /// Objec赋值
        /// </summary>
        /// <param name="target"></param>
        /// <param name="targetProperty"></param>
        /// <param name="source"></param>
        /// <param name="sourceProperty"></param>
        static void SetPropertyValue(object target,
            PropertyInfo targetProperty, object source, PropertyInfo sourceProperty)
        {
            // A null source value is written as null directly, without passing through ChangeType.
            if (sourceProperty.GetValue(source) == null && //source item is null
            ZeroTypeHelper.IsNullableType(targetProperty.PropertyType) == false) //target type is not nullable
            {
                targetProperty.SetValue(target, null);
            }
            else
            {
                targetProperty.SetValue(target, ChangeType(sourceProperty.GetValue(source), targetProperty.PropertyType));
            }
        }

        /// <summary>
        /// 类型转换 首先保证conversion不等于null conversion == null时抛出空值异常
        /// </summary>
        /// <param name="value">源值</param>
        /// <param name="conversion">目标类型</param>
        /// <returns>转换后的值</returns>
        public static object ChangeType(object value, Type conversion)
        {
            ZeroCheck.NotNull(conversion, "conversion");

            Type t = conversion;

            // For Nullable<T>, a null value returns null, and any other value converts to the
            // underlying T. Convert.ChangeType cannot target Nullable<T> directly.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (value == null)
                {
                    return null;
                }
                t = Nullable.GetUnderlyingType(t);
            }
            return Convert.ChangeType(value, t);
        }

        /// <summary>
        /// 合并对象
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="targetType"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        static void Merge(
            Type sourceType, Type targetType,
            object source, object target, ObjMapOption mapOption = ObjMapOption.None)
        {
            ZeroCheck.NotNull(sourceType, "sourceType");
            ZeroCheck.NotNull(targetType, "targetType");
            ZeroCheck.NotNull(source, "source");
            ZeroCheck.NotNull(target, "target");

            // Only writable primitive-like properties of the target, excluding enums, are copied.
            // Source properties are matched by exact, case-sensitive name.
            List<PropertyInfo> mappingProperties = targetType
                .GetProperties()
                .Where(p =>
                    p.CanWrite &&
                    ZeroTypeHelper.IsPrimitiveExtendedIncludingNullable(p.PropertyType, includeEnums: false)) //struct and string type
                .ToList();

            if (mapOption == ObjMapOption.Public)
            {
                // The Public option also drops properties whose setter is non-public, even when
                // the getter is public.
                mappingProperties.RemoveAll(c => !c.SetMethod.IsPublic);
            }

            var sourceTypePropertyInfos = sourceType.GetProperties();

            foreach (PropertyInfo pi in mappingProperties)
            {
                PropertyInfo sourceProperty =
                    sourceTypePropertyInfos.FirstOrDefault(c => c.Name == pi.Name);

                //Merge.
                if (sourceProperty != null)
                {
                    SetPropertyValue(target, pi, source, sourceProperty);
                }
            }
        }

        /// <summary>
        /// Obj
        /// </summary>
        /// <typeparam name="TSource">映射源类型</typeparam>
        /// <typeparam name="TTarget">映射目标类型</typeparam>
        /// <param name="source">映射源</param>
        /// <param name="target">映射目标</param>
        /// <param name="option"></param>
        public static void MergeToWithType<TSource, TTarget>(this TSource source,
           TTarget target, ObjMapOption option = ObjMapOption.None)
        {
            if (source == null || target == null)
            {
                return;
            }

            Merge(typeof(TSource), typeof(TTarget), source, target, option);
        }

        /// <summary>
        /// 映射到对象
        /// </summary>
        /// <typeparam name="TTarget"></typeparam>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="option"></param>
        public static void MergeTo<TTarget>(this object source,
           TTarget target, ObjMapOption option = ObjMapOption.None) where TTarget : class
        {
            if (source == null || target == null)
            {
                return;
            }

            Merge(source.GetType(), target.GetType(), source, target, option);
        }

        /// <summary>
        /// 将 source 的 public 属性映射到 target 中
        /// </summary>
        /// <typeparam name="TReturn">object type</typeparam>
        /// <param name="target"></param>
        /// <param name="source"></param>
        public static TReturn MapPublicFrom<TReturn>(this TReturn target, object source)
        {
            return MapFrom<TReturn>(target, source, ObjMapOption.Public);
        }

        /// <summary>
        /// 将 source 的属性映射到 target 中
        /// </summary>
        /// <typeparam name="TReturn">object type</typeparam>
        /// <param name="target"></param>
        /// <param name="source"></param>
        /// <param name="option">映射规则</param>
        public static TReturn MapFrom<TReturn>(this TReturn target, object source, ObjMapOption option = ObjMapOption.None)
        {
            if (target == null) return default(TReturn);

            // A null source leaves target unchanged and returns it.
            if (source == null) return target;

            Merge(source.GetType(), typeof(TReturn), source, target, option);

            return target;
        }

        /// <summary>
        /// 将 Target 的 public 属性映射到 Type 中
        /// </summary>
        /// <typeparam name="TReturn"></typeparam>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static TReturn MapPublicTo<TReturn>(this TReturn target, object source)
        {
            return MapTo<TReturn>(source, ObjMapOption.Public);
        }

        /// <summary>
        /// 将 Target 的所有属性 映射到 Type 中
        /// </summary>
        /// <typeparam name="TReturn">映射目标类型</typeparam>
        /// <param name="source">映射源</param>
        /// <param name="option"></param>
        /// <returns></returns>
        public static TReturn MapTo<TReturn>(this object source, ObjMapOption option = ObjMapOption.None)
        {
            if(source == null)return default(TReturn) ;

            // For list sources, TReturn must be a creatable generic collection. Each item is
            // mapped into a new instance of its first generic argument.
            if (ZeroReflectionHelper.IsList(source)) //IList<T>
            {
                Type genericItemType = ZeroTypeHelper.GetFirstGenericArgument(typeof(TReturn));
                Type sourceItemDataType = ZeroTypeHelper.GetFirstGenericArgument(source);

                object newGenericList = Activator.CreateInstance(typeof(TReturn));
                var listData = source as ICollection;

                if (null == listData)
                {
                    return (TReturn)newGenericList;
                }

                MethodInfo addMethodInfo = newGenericList.GetType().GetMethod("Add");

                foreach (object item in listData)
                {
                    var mappedItem = Activator.CreateInstance(genericItemType);
                    Merge(sourceItemDataType, genericItemType, item, mappedItem, option);

                    if (null != addMethodInfo)
                    {
                        addMethodInfo.Invoke(newGenericList, new[] { mappedItem });
                    }
                }

                return (TReturn)newGenericList;
            }

            // TReturn needs a public parameterless constructor. Otherwise Activator throws.
            var result = Activator.CreateInstance<TReturn>();

            Merge(source.GetType(), typeof(TReturn), source, result, option);

            return result;
        }

        /// <summary>
        /// 将一个0 / 1级的对象 转换为Dic type[Meta, obj]
        /// </summary>
        /// <param name="metaToken"></param>
        /// <returns></returns>
        public static IDictionary<string, string> ToKeyValue(object metaToken)
        {
            if (metaToken == null) { return null; }

            JToken tokenObj = metaToken as JToken;

            // Ordinary objects are first turned into a JObject through Newtonsoft.Json, then
            // flattened by the same recursion.
            if (tokenObj == null) { return ToKeyValue(JObject.FromObject(metaToken)); }

            if (tokenObj.HasValues)
            {
                var dic = new Dictionary<string, string>();

                foreach (JToken child in tokenObj.Children().ToList())
                {
                    var childContent = ToKeyValue(child);

                    if (childContent != null)
                    {
                        // Each child's pairs are merged into a rebuilt dictionary. A duplicate
                        // path would make ToDictionary throw, but JSON paths are unique within one
                        // token tree.
                        dic = dic.Concat(childContent).ToDictionary(k => k.Key, v => v.Value);
                    }
                }

                return dic;
            }

            JValue jValue = tokenObj as JValue;

            // Null JSON values and empty containers yield no entry at all.
            if (jValue?.Value == null)
                return null;

            // Dates use the round-trip "o" format and everything else uses the invariant culture,
            // so the text does not depend on machine locale.
            var value = jValue.Type == JTokenType.Date ?
                jValue.ToString("o", CultureInfo.InvariantCulture) :
                jValue.ToString(CultureInfo.InvariantCulture);

            // The key is the token's JSON path from the root. For example, {"a":{"b":1}} gives
            // "a.b" → "1".
            return new Dictionary<string, string> { { tokenObj.Path, value } };
        }
    }
}
