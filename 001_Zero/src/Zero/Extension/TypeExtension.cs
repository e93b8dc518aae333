using System;
using System.Linq;
using System.Reflection;

namespace Zero.Extension{
    /// <summary>
    /// 	<see cref="Type" /> extension.
    /// </summary>
    public static class TypeExtension{
        /// <summary>
        /// Checks if a type can be assigned to another type.
        /// </summary>
        public static bool IsAssignableTo<TTarget>(this Type type){
            // Throws through ZeroCheck when type is null.
            ZeroCheck.NotNull(type, nameof(type));
            return type.IsAssignableTo(typeof(TTarget));
        }

        public static bool IsAssignableTo(this Type type, Type targetType){
            ZeroCheck.NotNull(type, nameof(type));
            ZeroCheck.NotNull(targetType, nameof(targetType));
            // Argument order is reversed: asks whether a value of type could be stored in
            // targetType.
            return targetType.IsAssignableFrom(type);
        }

        /// <summary>
        /// Gets a single attribute or null.
        /// </summary>
        /// <typeparam name="TAttribute">Type of the attribute</typeparam>
        /// <param name="memberInfo">MemberInfo</param>
        /// <param name="inherit">Search in inherited classes</param>
        public static TAttribute GetSingleAttributeOrNull0<TAttribute>(this MemberInfo memberInfo, bool inherit = true)
            where TAttribute : Attribute{
            if (memberInfo == null)
                throw new ArgumentNullException(nameof(memberInfo));

            // Returns the first match when several attributes exist, not only when exactly one
            // does; null when none.
            var attrs = memberInfo.GetCustomAttributes(typeof(TAttribute), inherit).ToArray();
            return (TAttribute)attrs.FirstOrDefault();
        }
    }
}
