using System;
using System.Collections;

namespace Zero.Reflection
{
    public static class ZeroReflectionHelper
    {
        /// <summary>
        ///     基础类型: primitives, enums, string, decimal, DateTime, DateTimeOffset, TimeSpan, Guid and their nullable forms.
        /// </summary>
        public static bool IsBasicClrType(Type type)
        {
            return ZeroTypeHelper.IsPrimitiveExtendedIncludingNullable(type, includeEnums: true);
        }

        public static bool IsList(object obj)
        {
            return obj is IList;
        }
    }
}
