/*
 * Serializes and deserializes objects as XML through cached XmlSerializer instances and as JSON
 * through Newtonsoft.Json, and defines shared constants and a small exception hierarchy. The XML
 * writers set the encoding that the output declares and carries, and one of them first fills null
 * members of the object graph in place so that they are written out. JSON serialization builds
 * fresh settings on each call: it copies the shared converter list, applies the option flags, and
 * then runs a process-wide action set through GlobalJsonSerializerSettings, so that action must be
 * registered before the calls it should affect. JSON deserialization uses separate settings that
 * can let a resolver write through non-public setters.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Zero.Extension;
using Zero.Reflection;

namespace Zero
{
    /// <summary>
    ///     采用 Newtonsoft.Json 和 Xml 格式的序列化反序列化。
    /// </summary>
    public static class SerializerHelper
    {
        /// <summary>
        /// Builds the shared read-only state every call relies on: the empty serializer cache and
        /// the JSON settings whose converters and loop handling GetJsonSerializerSettings copies.
        /// </summary>
        static SerializerHelper()
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);

            _xmlSerializers = new ConcurrentDictionary<Type, XmlSerializer>();

            // Dates are written as year-month-day, a space, then 24-hour hours:minutes:seconds,
            // with no fraction of a second and no offset; the quoted separators keep
            // culture-specific separators out.
            var isoDateTimeConverter = new IsoDateTimeConverter
            {
                DateTimeFormat = "yyyy'-'MM'-'dd' 'HH':'mm':'ss"
            };

            // Ignore makes Newtonsoft skip a property whose value is an object already being
            // written, instead of throwing on a self-referencing loop.
            _serializerSettings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            _serializerSettings.Converters.Add(isoDateTimeConverter);
        }

        private static readonly ConcurrentDictionary<Type, XmlSerializer> _xmlSerializers;

        /// <summary>
        /// One XmlSerializer per type is built and then reused. Under concurrent first use GetOrAdd
        /// may run the factory more than once, but only one instance is stored. The key is the
        /// static type T, so an object of a derived type is serialized with the serializer built
        /// for T.
        /// </summary>
        private static XmlSerializer GetSerializer<T>()
        {
            return _xmlSerializers.GetOrAdd(typeof(T), t => { return new XmlSerializer(t); });
        }

        /// <summary>
        ///     Xml UTF-8 序列化
        /// </summary>
        public static string XmlSerializeUTF8<T>(T obj, XmlSerializerNamespaces namespaces = null)
        {
            // The writer reports UTF-8, so the XML declaration says utf-8 even though the returned
            // .NET string is UTF-16 in memory. With null namespaces the serializer adds its
            // default xsi and xsd declarations to the root.
            using (var sw = new Utf8StringWriter())
            {
                GetSerializer<T>().Serialize(sw, obj, namespaces);
                return sw.ToString();
            }
        }

        /// <summary>
        ///     Xml 不带 UTF-8 头的序列化
        /// </summary>
        public static string XmlSerialize<T>(T obj, XmlSerializerNamespaces namespaces = null)
        {
            // UTF-8 without a byte order mark, so the returned text begins directly with the XML
            // declaration.
            return XmlSerialize<T>(obj, new UTF8Encoding(false), namespaces);
        }

        /// <summary>
        ///     Xml 带编码选项的序列化
        /// </summary>
        public static string XmlSerialize<T>(T obj, Encoding encoding, XmlSerializerNamespaces namespaces = null)
        {
            using (var stream = new MemoryStream())
            {
                // The serializer writes in the given encoding, which the text is read back with
                // (less any byte order mark).
                using (var writer = new StreamWriter(stream, encoding))
                    GetSerializer<T>().Serialize(writer, obj, namespaces);
                // The writer must be disposed first so its buffered text reaches the stream;
                // ToArray still works after the writer has closed the MemoryStream.
                return new StreamReader(new MemoryStream(stream.ToArray()), encoding).ReadToEnd();
            }
        }

        /// <summary>
        ///     Xml 序列化,并包含空结点
        /// </summary>
        public static string XmlSerializeIncludeNullValue<T>(T obj, XmlSerializerNamespaces namespaces = null)
        {
            // Null members of obj are filled in place before writing, so the caller's object stays
            // changed after the call.
            SetStringPropertiesToEmpty(obj);
            using (var stream = new MemoryStream())
            {
                GetSerializer<T>().Serialize(stream, obj, namespaces);
                // The serializer writes UTF-8.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        ///     创建基础类型的变量
        /// </summary>
        private static object CreateBasicClrTypeValue(Type propertyType)
        {
            // Returns an empty string for string and null for every other type, value types
            // included, because the value-type test runs first.
            if (propertyType == typeof(string))
            {
                return string.Empty;
            }
            if (propertyType.IsValueType)
            {
                return null;
            }
            if (propertyType.IsPrimitive || propertyType == typeof(decimal))
            {
                return 0;
            }
            return null;
        }

        /// <summary>
        ///     Xml 序列化 将 Null值 设置为 空
        /// </summary>
        private static void SetStringPropertiesToEmpty(object obj)
        {
            // A basic value, such as a string in a list, has no members to fill.
            if (obj == null || ZeroReflectionHelper.IsBasicClrType(obj.GetType()))
            {
                return;
            }
            // 获取 obj 中的所有属性信息
            foreach (var pi in obj.GetType().GetProperties())
            {
                // GetProperties returns public properties, static ones included, and each one is
                // read through its getter.
                var value = pi.GetValue(obj); // 当前属性的值
                var propertyType = pi.PropertyType; // 当前属性的类型
                // A struct that is not a basic type matches neither branch and is left untouched.
                if (ZeroReflectionHelper.IsBasicClrType(propertyType))
                {
                    // 基础类型
                    if (!pi.CanWrite || value != null)
                    {
                        // Only null values are filled, and only through a setter. A plain int,
                        // bool or decimal is never null, so these branches fill strings and the
                        // nullable forms; any other type reaching here stays null.
                        continue;
                    }
                    if (propertyType == typeof(string))
                    {
                        pi.SetValue(obj, string.Empty);
                    }
                    else if (propertyType == typeof(bool) || propertyType == typeof(bool?))
                    {
                        // Example: a bool? property holding null is set to false, so it has a
                        // value to write.
                        pi.SetValue(obj, false);
                    }
                    else if (propertyType == typeof(int) || propertyType == typeof(int?))
                    {
                        pi.SetValue(obj, 0);
                    }
                    else if (propertyType == typeof(decimal) || propertyType == typeof(decimal?))
                    {
                        pi.SetValue(obj, 0.0M);
                    }
                }
                else if (propertyType.IsClass)
                {
                    // 引用类型
                    if (propertyType.IsArray)
                    {
                        // 数组类型
                        if (value != null)
                        {
                            // 有值
                            var array = value as Array;
                            // A non-empty array keeps its elements, each filled recursively, and
                            // continue skips the replacement below; a null or zero-length array
                            // falls through and is replaced.
                            if (array != null && array.Length >= 1)
                            {
                                // 数组中至少有1个元素
                                foreach (var t in array)
                                {
                                    SetStringPropertiesToEmpty(t); // 递归
                                }
                                continue; // 不继续后续
                            }
                        }

                        // 为null或者长度没有1
                        var type = propertyType.GetElementType(); // 获取数组的类型
                        // Example: a null string[] becomes a one-element array, and a null Item[]
                        // becomes an array holding one new Item with its own nulls filled.
                        if (type != null)
                        {
                            var arrayInstance = Array.CreateInstance(type, 1); // 创建包含1个元素的数组
                            if (ZeroReflectionHelper.IsBasicClrType(type))
                            {
                                // 数组类型为基础类型
                                var ibasetype = CreateBasicClrTypeValue(type);
                                // CreateBasicClrTypeValue gives "" for string elements, so a
                                // string[] becomes [""].
                                arrayInstance.SetValue(ibasetype, 0);
                            }
                            else
                            {
                                // Activator.CreateInstance needs a public parameterless
                                // constructor on the element type, otherwise it throws and the
                                // whole call fails.
                                var instance = Activator.CreateInstance(type);
                                arrayInstance.SetValue(instance, 0);
                                SetStringPropertiesToEmpty(instance);
                            }
                            pi.SetValue(obj, arrayInstance);
                        }
                    }
                    else if (propertyType.IsConstructedGenericType)
                    {
                        // 可构造的泛型类型
                        var genericArguments = propertyType.GetGenericArguments(); // 获取泛型的类型

                        // Only IList values are filled in place. Any other generic value, such as
                        // a dictionary, goes to the replacement branch, where the new instance is
                        // not an IList and nothing is set.
                        var enumerable = value as IList; // 判断是否为集合
                        if (enumerable != null && enumerable.Count >= 1)
                        {
                            // 为集合且长度>=1
                            foreach (var e in enumerable)
                            {
                                SetStringPropertiesToEmpty(e);
                            }
                        }
                        else
                        {
                            // An empty list is replaced by a new list rather than added to. The
                            // new list holds one default-constructed element of the first type
                            // argument, or an empty string.
                            var instance = Activator.CreateInstance(propertyType) as IList;
                            if (instance != null)
                            {
                                // 创建集合中的元素
                                var o = genericArguments[0] == typeof(string) ? string.Empty : Activator.CreateInstance(genericArguments[0]);
                                // Example: a null List<string> becomes a list holding one ""; a
                                // null List<Item> becomes a list holding one new Item, which is
                                // then filled; a List<int> gets a boxed 0.
                                instance.Add(o);
                                pi.SetValue(obj, instance);
                                SetStringPropertiesToEmpty(o);
                            }
                        }
                    }
                    else
                    {
                        // 普通引用类型
                        var val = value ?? Activator.CreateInstance(propertyType);
                        // A null member gets a new instance from its parameterless constructor and
                        // a present one is kept; either way its own members are then filled, so
                        // the walk goes down through nested classes.
                        pi.SetValue(obj, val);
                        SetStringPropertiesToEmpty(val);
                    }
                }
            }
        }

        /// <summary>
        /// StringWriter normally reports UTF-16, which XmlSerializer copies into the declaration;
        /// overriding Encoding changes only that reported value.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return new UTF8Encoding(false); }
            }
        }

        /// <summary>
        ///     泛型反序列化
        /// </summary>
        /// <typeparam name="T"> 泛型类型 </typeparam>
        /// <param name="xml"> xml 内容 </param>
        /// <returns> T 实例 </returns>
        public static T XmlDeserialize<T>(string xml)
        {
            // The string is turned back into UTF-8 bytes without a mark and parsed from those.
            return XmlDeserialize<T>(xml, new UTF8Encoding(false));
        }

        /// <summary>
        ///     泛型反序列化
        /// </summary>
        /// <typeparam name="T"> 泛型类型 </typeparam>
        /// <param name="xml"> xml 内容 </param>
        /// <param name="encoding"> 编码 </param>
        /// <returns> T 实例 </returns>
        public static T XmlDeserialize<T>(string xml, Encoding encoding)
        {
            // The string is encoded to bytes with encoding and the reader parses those bytes, so
            // this encoding and any encoding named in the XML declaration should agree.
            using (var stream = new MemoryStream(encoding.GetBytes(xml)))
            {
                var deserialize = GetSerializer<T>().Deserialize(stream);
                stream.Close();
                stream.Dispose();
                // A null result maps to default(T); otherwise the object is cast to T.
                return deserialize != null ? (T) deserialize : default(T);
            }
        }

        /// <summary>
        ///     泛型反序列化
        /// </summary>
        /// <typeparam name="T"> 泛型类型 </typeparam>
        /// <param name="bytes"> xml Bytes 内容 </param>
        /// <returns> T 实例 </returns>
        public static T XmlDeserialize<T>(byte[] bytes)
        {
            // From raw bytes the XML reader detects the encoding itself, from a byte order mark or
            // the declaration.
            using (var stream = new MemoryStream(bytes))
            {
                var deserialize = GetSerializer<T>().Deserialize(stream);
                stream.Close();
                stream.Dispose();
                return deserialize != null ? (T) deserialize : default(T);
            }
        }

        /// <summary>
        ///     泛型反序列化
        /// </summary>
        /// <typeparam name="T"> 泛型类型 </typeparam>
        /// <param name="xml"> xml 内容 </param>
        /// <param name="enCodingName"> 编码名称 </param>
        /// <returns> T 实例 </returns>
        public static T XmlDeserialize<T>(string xml, string enCodingName)
        {
            Encoding encoding = null;
            // A null or whitespace name falls back to UTF-8; an unknown name makes
            // Encoding.GetEncoding throw ArgumentException rather than fall back.
            if (!string.IsNullOrWhiteSpace(enCodingName))
            {
                encoding = Encoding.GetEncoding(enCodingName);
            }
            // Reached with null only when the name was blank, because GetEncoding throws rather
            // than returning null.
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            return XmlDeserialize<T>(xml, encoding);
        }

        /// <summary>
        ///     XML反序列化
        /// </summary>
        /// <param name="reader"> XML节点 </param>
        /// <returns> XML反序列化后的数据 </returns>
        public static T XmlDeserialize<T>(XmlReader reader)
        {
            // Deserialization starts at the reader's current node, so the reader must sit on or
            // before the element for T.
            var obj = GetSerializer<T>().Deserialize(reader);
            return (obj != null) ? (T) obj : default(T);
        }

        /// <summary>
        ///     序列化对象成 Byte 数组
        /// </summary>
        /// <param name="obj"> 需要序列化的对象 </param>
        /// <returns> Byte 数组 </returns>
        public static byte[] ToByteArray(object obj)
        {
            // Null input gives null, not an empty array.
            if (obj == null)
            {
                return null;
            }
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        ///     验证一个字符是否是一个合法的 JSON 对象表达式
        /// </summary>
        public static bool IsValidJson(string rawJson)
        {
            // Null, empty or whitespace input returns false without parsing.
            if (string.IsNullOrWhiteSpace(rawJson))
            {
                return false;
            }

            rawJson = rawJson.Trim();
            // Only an object or array passes the shape test: " [1,2] " passes after trimming,
            // while a bare 42 or a quoted string returns false even though Newtonsoft could parse
            // it; "{...]" also fails.
            if ((!rawJson.StartsWith("{") || !rawJson.EndsWith("}")) &&
                (!rawJson.StartsWith("[") || !rawJson.EndsWith("]")))
            {
                return false;
            }

            try
            {
                // Any parse exception means false; the parsed result is discarded.
                JsonConvert.DeserializeObject(rawJson);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        ///     新添加对深度克隆 JSON 化的支持尤其注意二进制对象的JSON 序列化问题。
        /// </summary>
        public static TClass DeepClone<TClass>(TClass obj) where TClass : class
        {
            // Round-trips through JsonConvert's defaults, not the shared settings, so the custom
            // date format and loop handling don't apply; only members Newtonsoft serializes are
            // copied, and a null obj comes back null.
            var serializeObject = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<TClass>(serializeObject);
        }

        /// <summary>
        ///     JSON 序列化
        /// </summary>
        public static string JsonSerialize(object obj, ZeroSerializeOption option = ZeroSerializeOption.Default)
        {
            // Settings are rebuilt on each call, so an action set through
            // GlobalJsonSerializerSettings applies from the next call on.
            var settings = GetJsonSerializerSettings(option);
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        ///     JSON 反序列化
        /// </summary>
        public static T JsonDeserialize<T>(string json, ZeroDeserializeOption option = ZeroDeserializeOption.Default)
        {
            // Reading uses separate settings without the shared converters or the global action;
            // only the WithPrivate flag changes anything.
            var settings = GetJsonDeserializerSettings(option);
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        /// <summary>
        ///     对象序列化到 Stream 中
        /// </summary>
        public static void JsonSerialize(object obj, Stream stream, ZeroSerializeOption option = ZeroSerializeOption.Default)
        {
            // Output is built in memory and then copied to stream in one step, at the stream's
            // current position; the target is not rewound.
            var settings = GetJsonSerializerSettings(option);
            using (var memoryStream = new MemoryStream())
            {
                using (
                    var jsonTextWriter = new JsonTextWriter(new StreamWriter(memoryStream, new UTF8Encoding(false))))
                {
                    JsonSerializer.Create(settings).Serialize(jsonTextWriter, obj);
                    // Flush pushes the text buffered in the JsonTextWriter and StreamWriter into
                    // memoryStream; without it the seek and copy would miss the tail, so the order
                    // must stay Flush, Seek, CopyTo.
                    jsonTextWriter.Flush();
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    memoryStream.CopyTo(stream);
                }
            }
        }

        /// <summary>
        ///     从 stream 中反序列化对象
        /// </summary>
        public static T JsonDeserialize<T>(Stream stream)
        {
            // Rewinding makes the whole stream be read whatever its position, so the stream must
            // be seekable; otherwise Seek throws NotSupportedException.
            stream.Seek(0, SeekOrigin.Begin);
            using (var ms = new MemoryStream(stream.ToBytes()))
            {
                // StreamReader defaults to UTF-8 and detects a byte order mark.
                using (var sr = new StreamReader(ms))
                {
                    using (var js = new JsonTextReader(sr))
                    {
                        // CreateDefault picks up JsonConvert.DefaultSettings, not the settings
                        // built in this class, so no option or global action applies here.
                        return JsonSerializer.CreateDefault().Deserialize<T>(js);
                    }
                }
            }
        }

        private static JsonSerializerSettings GetJsonDeserializerSettings(ZeroDeserializeOption option)
        {
            var settings = new JsonSerializerSettings();
            if (option.HasFlag(ZeroDeserializeOption.WithPrivate))
            {
                settings.ContractResolver = new ContractResolverWithPrivates();
            }
            return settings;
        }

        private static readonly JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// A single process-wide slot holding the last action passed in.
        /// </summary>
        private static Action<JsonSerializerSettings> _globalJsonSerializerSettings;

        /// <summary>
        /// 全局设置JSON 序列化参数，可控制大小写、空值序列化等。
        /// <remarks>需要注意，此配置是全局的，一旦配置将对所有生效。</remarks>
        /// </summary>
        public static void GlobalJsonSerializerSettings(Action<JsonSerializerSettings> settings)
        {
            // Replaces any earlier action rather than combining with it; passing null turns it
            // off.
            _globalJsonSerializerSettings = settings;
        }
        

        private static JsonSerializerSettings GetJsonSerializerSettings(ZeroSerializeOption option)
        {

            // Each call builds fresh settings with its own copy of the converter list, so the
            // global action can add or remove converters without touching the shared list. The
            // converters and ReferenceLoopHandling come from the shared settings.
            var settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = _serializerSettings.ReferenceLoopHandling,
                Converters = _serializerSettings.Converters.ToList() // 转换支持
            };
            // Flags apply in order, so later ones win: with both null flags set, nulls are
            // ignored, and Debug overrides both, e.g. NullValueIgnore with Debug gives included
            // nulls and indented output. With none set, Newtonsoft's defaults stay: nulls
            // included, no indenting.
            if (option.HasFlag(ZeroSerializeOption.NullValueInclude))
            {
                settings.NullValueHandling = NullValueHandling.Include;
            }
            if (option.HasFlag(ZeroSerializeOption.NullValueIgnore))
            {
                settings.NullValueHandling = NullValueHandling.Ignore;
            }
            if (option.HasFlag(ZeroSerializeOption.FormattingIndented))
            {
                settings.Formatting = Newtonsoft.Json.Formatting.Indented;
            }
            if (option.HasFlag(ZeroSerializeOption.Debug))
            {
                settings.NullValueHandling = NullValueHandling.Include;
                settings.Formatting = Newtonsoft.Json.Formatting.Indented;
            }

            // The global action runs last, so it can override anything the flags set.
            _globalJsonSerializerSettings?.Invoke(settings);
            return settings;
        }
    }

    /// <summary>
    /// The base resolver marks a property not writable when its setter isn't public; this
    /// re-enables writing when any setter exists. A property with no setter at all stays read-only.
    /// </summary>
    public class ContractResolverWithPrivates : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member,
            MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);
            if (!prop.Writable)
            {
                var property = member as System.Reflection.PropertyInfo;
                if (property != null)
                {
                    // GetSetMethod(true) also returns a private or otherwise non-public setter.
                    var hasPrivateSetter = property.GetSetMethod(true) != null;
                    prop.Writable = hasPrivateSetter;
                }
            }
            return prop;
        }
    }
}

namespace Zero
{
    public static class ZeroConst
    {
        public const string HtmlDelimiter = "<br/>";
        public static string AFRPartnerEncryptKey = "YOUR_PARTNER_ENCRYPT_KEY";

        public static class DateTimeFormat
        {
            /// <summary>
            /// Same layout as the JSON date converter's format.
            /// </summary>
            public const string yyyyMMdd_HHmmss = "yyyy-MM-dd HH:mm:ss";
            public const string yyyyMMdd = "yyyy-MM-dd";
            public const string yyyyMMdd_HHmm = "yyyy-MM-dd HH:mm";
            /// <summary>
            /// Six f's give millionths of a second: 14:07:09.1234567 formats as "140709123456".
            /// </summary>
            public const string HHmmssfffff = "HHmmssffffff"; //微秒
            /// <summary>
            /// Gives 20 digits: four for the year, two each for month, day, hour, minute and
            /// second, then six fraction digits.
            /// </summary>
            public const string yyyyMMddHHmmssfffff = "yyyyMMddHHmmssffffff";
        }

        public static class TimeZoneStandardNames
        {
            /// <summary>
            /// Windows time zone IDs, the form TimeZoneInfo.FindSystemTimeZoneById takes on
            /// Windows.
            /// </summary>
            public const string Eastern_Standard_Time = "Eastern Standard Time";
            public const string Pacific_Standard_Time = "Pacific Standard Time";
        }
    }
}

namespace Zero
{
    /// <summary>
    /// Example: new ZeroEntityNotFoundException(42) carries the message "Unable to find record with
    /// id 42".
    /// </summary>
    public class ZeroEntityNotFoundException : ZeroException
    {
        private const string messageFormat = "Unable to find {0} with id {1}";

        /// <summary>
        /// Protected, so outside code reaches it only through the generic subclass, which supplies
        /// the entity name.
        /// </summary>
        protected ZeroEntityNotFoundException(string entityName, string entityId)
            : base(string.Format(messageFormat, entityName, entityId))
        {
        }

        public ZeroEntityNotFoundException(int entityId) : this("record", entityId.ToString())
        {
        }

        public ZeroEntityNotFoundException(long entityId) : this("record", entityId.ToString())
        {
        }

        /// <summary>
        /// The Guid is written in ToString's default hyphenated form.
        /// </summary>
        public ZeroEntityNotFoundException(Guid entityId) : this("record", entityId.ToString())
        {
        }
    }
}

namespace Zero
{
    /// <summary>
    /// Uses the type's short Name: for an entity type Order and id 7 the message is "Unable to find
    /// Order with id 7".
    /// </summary>
    public class ZeroEntityNotFoundException<TEntity> : ZeroEntityNotFoundException
    {
        public ZeroEntityNotFoundException(string entityId) : base(typeof (TEntity).Name, entityId)
        {
        }

        /// <summary>
        /// Numeric and Guid ids all go through the string constructor.
        /// </summary>
        public ZeroEntityNotFoundException(int entityId) : this(entityId.ToString())
        {
        }

        public ZeroEntityNotFoundException(long entityId) : this(entityId.ToString())
        {
        }

        public ZeroEntityNotFoundException(Guid entityId) : this(entityId.ToString())
        {
        }
    }
}

namespace Zero
{
    /// <summary>
    ///     细框架异常基类
    /// </summary>
    public class ZeroException : Exception
    {
        /// <summary>
        /// A single string binds here, and a string plus an Exception binds to the inner-exception
        /// constructor rather than to params formatting.
        /// </summary>
        public ZeroException(string message) : base(message)
        {
        }

        /// <summary>
        /// string.Format throws FormatException when the format refers to more arguments than were
        /// given, so constructing the exception can itself throw.
        /// </summary>
        public ZeroException(string messageFormat, params object[] args) : base(string.Format(messageFormat, args))
        {
        }

        public ZeroException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
