/*
 * Classifies types by reflection. IsPrimitiveExtended treats primitives, string, decimal,
 * DateTime, DateTimeOffset, TimeSpan and Guid as simple values, plus enums on request. The
 * nullable variant also accepts a Nullable of any of these. GetFirstGenericArgument gives an
 * array's element type or a generic type's first argument.
 */
using System;
using System.Linq;

namespace Zero.Reflection
{
    public static class ZeroTypeHelper
    {
        public static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public static bool IsPrimitiveExtendedIncludingNullable(Type type, bool includeEnums = false)
        {
            if (IsPrimitiveExtended(type, includeEnums))
            {
                return true;
            }

            // int? passes through its argument int, while a Nullable of an enum passes only with
            // includeEnums.
            return IsNullableType(type) && IsPrimitiveExtended(type.GetGenericArguments()[0], includeEnums);
        }

        public static Type GetFirstGenericArgument(Type type)
        {
            // For example, int[] gives int and Dictionary<string,int> gives string; a type that is
            // neither array nor generic has no arguments, so the result is null.
            return type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault();
        }

        public static Type GetFirstGenericArgument(object obj)
        {
            // obj must not be null, since GetType is called on it.
            return GetFirstGenericArgument(obj.GetType());
        }

        private static bool IsPrimitiveExtended(Type type, bool includeEnums)
        {
            return type.IsPrimitive ||
                   (includeEnums && type.IsEnum) ||
                   type == typeof(string) ||
                   type == typeof(decimal) ||
                   type == typeof(DateTime) ||
                   type == typeof(DateTimeOffset) ||
                   type == typeof(TimeSpan) ||
                   type == typeof(Guid);
        }
    }
}
