/*
 * Wraps an IQueryable so that enumeration and the expression tree come straight from the wrapped
 * query, while Provider returns a jPropertyProvider built around the original provider. LINQ
 * operators applied to this wrapper therefore build their next query through jPropertyProvider,
 * while enumerating the wrapper itself runs the wrapped query unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace solbeBex.Service.Workflow.Linq.jProperty
{
    public class jPropertyQueryable<T> : IOrderedQueryable<T>
    {
        private readonly IQueryable<T> _queryable;
        private readonly IQueryProvider _jPropertyProvider;

        public jPropertyQueryable(IQueryable<T> queryable)
        {
            _queryable = queryable;
            _jPropertyProvider = new jPropertyProvider(queryable.Provider);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _queryable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public Expression Expression
        {
            get { return _queryable.Expression; }
        }

        public Type ElementType
        {
            get { return typeof (T); }
        }

        public IQueryProvider Provider
        {
            get { return _jPropertyProvider; }
        }
    }
}
