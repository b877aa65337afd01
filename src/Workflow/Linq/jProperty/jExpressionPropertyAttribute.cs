/*
 * Holds a property name and a sub-property name, read through internal getters.
 * jExpressionPropertyHelper.GetjExpressionPropertyAttribute fetches it from a member and takes the
 * first instance, inherited ones included.
 */
using System;

namespace solbeBex.Service.Workflow.Linq.jProperty
{
    public class jExpressionPropertyAttribute : Attribute
    {
        private readonly string _propertyName;
        private readonly string _subPropertyName;

        public jExpressionPropertyAttribute(string propertyName, string subPropertyName)
        {
            _propertyName = propertyName;
            _subPropertyName = subPropertyName;
        }

        internal string SubPropertyName
        {
            get { return _subPropertyName; }
        }

        internal string PropertyName
        {
            get { return _propertyName; }
        }
    }
}
