/*
 * A query provider wrapper that rewrites member accesses marked with jExpressionPropertyAttribute
 * before passing the expression to the inner provider. jPropertyVisiter turns each marked member
 * into a path of one or two real properties, or into the body of a lambda tied to the member.
 * ReplaceParameterVisitor puts the member's owner in place of that lambda's parameter. A fresh
 * visitor is created for every CreateQuery and Execute call, and typed queries are wrapped again
 * so that later operators pass through this provider.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace solbeBex.Service.Workflow.Linq.jProperty
{
    public class jPropertyProvider : IQueryProvider
    {
        private readonly IQueryProvider _provider;
        /// <summary>
        /// Overwritten on each call, so it only ever holds the visitor from the latest call.
        /// </summary>
        private jPropertyVisiter _jPropertyVisiter;
        public jPropertyProvider(IQueryProvider provider)
        {
            _provider = provider;
        }

        public IQueryable CreateQuery(Expression expression)
        {
            _jPropertyVisiter = new jPropertyVisiter();
            expression = _jPropertyVisiter.Visit(expression);
            return _provider.CreateQuery(expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            // Wrapped again, so that operators chained onto the result are rewritten too.
            return new jPropertyQueryable<TElement>((IQueryable<TElement>)CreateQuery(expression));
        }

        public object Execute(Expression expression)
        {
            _jPropertyVisiter = new jPropertyVisiter();
            return _provider.Execute(_jPropertyVisiter.Visit(expression));
        }

        public TResult Execute<TResult>(Expression expression)
        {
            // Goes through the untyped Execute, so the inner provider's result must be castable to
            // TResult.
            return (TResult)Execute(expression);
        }
    }


    public class jPropertyVisiter : ExpressionVisitor
    {
        /// <summary>
        /// For example, with PropertyName "Order" and SubPropertyName "Number", the access
        /// x.OrderNumber becomes x.Order.Number. Without a PropertyName, the member's lambda body
        /// is inlined instead.
        /// </summary>
        protected override Expression VisitMember(MemberExpression node)
        {
            MemberInfo memberInfo = node.Member;
            jExpressionPropertyAttribute attribute = memberInfo.GetjExpressionPropertyAttribute();
            if (attribute != null)
            {
                string propertyName = attribute.PropertyName;
                string subPropertyName = attribute.SubPropertyName;
                if (propertyName != null)
                {
                    MemberExpression property = Expression.Property(node.Expression, propertyName);
                    // GetProperty returns null for a name the declaring type lacks, so a
                    // misspelled PropertyName fails here with NullReferenceException.
                    Type propertyType = memberInfo.DeclaringType.GetProperty(propertyName).PropertyType;
                    if (subPropertyName != null)
                    {
                        propertyType = propertyType.GetProperty(subPropertyName).PropertyType;
                        property = Expression.Property(property, subPropertyName);
                    }
                    // The target path is visited again, so it may itself be a marked member.
                    Expression expression = Visit(property);
                    // The cast requires the marked member to be a property. When the types differ,
                    // for example int against int?, a Convert to the member's own type keeps the
                    // node's type unchanged for its parent.
                    if (propertyType != ((PropertyInfo)memberInfo).PropertyType)
                    {
                        expression = Expression.MakeUnary(ExpressionType.Convert, expression, node.Type);
                    }
                    return expression;
                }

                LambdaExpression lambdaExpression = memberInfo.GetLambdaExpressionFromjProperty();
                // The lambda's parameter is swapped for the member's owner, a parameter or a
                // navigation member.
                var replaceParameterVisitor = new ReplaceParameterVisitor(lambdaExpression.Parameters[0],
                                                                          node.Expression);
                Expression body = lambdaExpression.Body;
                body = replaceParameterVisitor.Visit(body);
                // The inlined body is visited again so that marked members used inside the lambda
                // are expanded too.
                return Visit(body);
            }
            // An unmarked member is returned unchanged, and its owner expression is not visited.
            return node;
        }

        protected override Expression VisitUnary(UnaryExpression node)
        {
            Expression operand = Visit(node.Operand);
            if (operand != node.Operand)
            {
                // Rebuilt with the original node type, type and method, so a Convert around a
                // rewritten member stays a Convert to the same type.
                return Expression.MakeUnary(node.NodeType, operand, node.Type, node.Method);
            }
            return node;
        }
    }

    public class ReplaceParameterVisitor : ExpressionVisitor
    {
        private readonly Expression _newExpression;
        private readonly ParameterExpression _oldParameter;

        public ReplaceParameterVisitor(ParameterExpression oldParameter, Expression newExpression)
        {
            _newExpression = newExpression;
            _oldParameter = oldParameter;
        }

        /// <summary>
        /// Parameters are matched by reference, so only the lambda's own parameter is replaced and
        /// other parameters stay as they are.
        /// </summary>
        protected override Expression VisitParameter(ParameterExpression node)
        {
            if (node == _oldParameter)
            {
                return _newExpression;
            }
            return node;
        }
    }
}
