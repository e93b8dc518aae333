/*
 * Returns the field or property named by a lambda such as x => x.Count. Value-typed members arrive
 * wrapped in a boxing conversion, which is unwrapped first.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Zero.Core.Serialization {
    static class Reflector {
        public static MemberInfo Member<T>(Expression<Func<T, object>> g) {
            var target = g.Body as MemberExpression;
            if(target == null) {
                var unaryExpr = (UnaryExpression) g.Body;
                target = (MemberExpression) unaryExpr.Operand;
            }
            return target.Member;
        }
    }
}
