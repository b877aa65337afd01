/*
 * Helpers for members tied to LINQ expressions. They read a member's jExpressionPropertyAttribute,
 * fetch the expression kept in a public static field named after the member plus Expression, and
 * evaluate such an expression against an object. Compiled delegates are cached in one static
 * dictionary shared by all threads.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace solbeBex.Service.Workflow.Linq.jProperty
{
    public static class jExpressionPropertyHelper
    {
        public static object GetValue(object entity, LambdaExpression lambdaExpression)
        {
            Delegate del;
            // Compilation happens once per expression object under the lock, while the invocation
            // runs outside it. Keys compare by reference, so a separately built but identical
            // expression compiles again, and entries are never removed.
            lock (_delegateCache)
            {
                if (!_delegateCache.ContainsKey(lambdaExpression)) { _delegateCache.Add(lambdaExpression, lambdaExpression.Compile()); }
                del = _delegateCache[lambdaExpression];
            }
            return del.DynamicInvoke(entity);
        }

        public static jExpressionPropertyAttribute GetjExpressionPropertyAttribute(this MemberInfo memberInfo)
        {
            var attributes = memberInfo.GetCustomAttributes(typeof (jExpressionPropertyAttribute), true);
            if (attributes.Length == 0) return null;

            return (jExpressionPropertyAttribute)attributes[0];
        }

        public static LambdaExpression GetLambdaExpressionFromjProperty(this MemberInfo memberInfo)
        {
            var type = memberInfo.DeclaringType;
            // For a member named Total, this reads the public static field TotalExpression on the
            // declaring type.
            var fieldName = string.Format("{0}Expression", memberInfo.Name);
            var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            return (LambdaExpression) field.GetValue(null);
        }

        private static readonly Dictionary<LambdaExpression, Delegate> _delegateCache = new Dictionary<LambdaExpression, Delegate>();
    }
}
