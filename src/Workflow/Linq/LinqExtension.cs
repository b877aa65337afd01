/*
 * Helpers for querying and post-processing entity collections. GetOne is the core lookup: it reads
 * the table name from the entity's mapping attribute, runs a raw SQL query for one row by key, and
 * throws SomethingInvalidException when no row matches. The GetOneOrExc, GetOneOrNull and
 * GetOneOrjWorkflowException wrappers catch only that exception and turn it into a workflow
 * exception or a null. The other helpers run the send and receive hooks over materialized lists,
 * compute sums, maxima and minima that fall back to zero for null or empty input, and wrap a
 * queryable so that jProperty members are rewritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.DomainServices.Server;
using solbeBex.Client.Utility;
using solbeBex.Service.Data;
using solbeBex.Service.Workflow.Linq.jProperty;
using Attribute = System.Attribute;
namespace solbeBex.Service.Workflow.Linq
{
    public static class LinqExtension
    {
        /// <summary>
        /// jPropertyProvider.CreateQuery puts each composed query back into a jPropertyQueryable,
        /// so marked members are rewritten in every operator chained after this call, not only in
        /// the first one.
        /// </summary>
        public static IQueryable<T> ExecutejProperties<T>(this IQueryable<T> queryable)where T:class
        {
            return new jPropertyQueryable<T>(queryable);
        }
        /// <summary>
        /// Turns a missing row into a jWorkflowException with the message "Record not found". Other
        /// failures from GetOne, such as a null context, a missing attribute or several matching
        /// rows, pass through unchanged.
        /// </summary>
        public static TEntity GetOneOrExc<TEntity>(this System.Data.Linq.Table<TEntity> table, object id, string idFieldName)
            where TEntity : class
        {
            try
            {
                return table.GetOne(id, idFieldName);
            }
            catch (SomethingInvalidException)
            {
                throw jWorkflowException.CreateNew("Запись не найдена");
            }
        }

        /// <summary>
        /// For example, an entity mapped as "dbo.Role" with idFieldName "id" gives the text "select
        /// * from Role where id={0}", and id is passed to ExecuteQuery as that parameter. The table
        /// and column names are spliced into the text, so idFieldName must be a real column name.
        /// </summary>
        public static TEntity GetOne<TEntity>(this System.Data.Linq.Table<TEntity> table, object id, string idFieldName)
            where TEntity : class
        {
            if (table.Context == null)
            {
                throw new NullReferenceException("Контекст таблицы должен быть не null");
            }
            // Only an attribute declared directly on TEntity counts, because inherit is false.
            var tableAttribute =
                (System.Data.Linq.Mapping.TableAttribute) Attribute.GetCustomAttribute(typeof (TEntity),
                                                                                       typeof (
                                                                                           System.Data.Linq.Mapping.
                                                                                           TableAttribute), false);
            if (tableAttribute==null)
            {
                throw new InvalidProgramException(
                    string.Format("У сущности {0} не найден аттрибут TableAttribute", typeof (TEntity)));
            }
            // Replace removes every occurrence of "dbo.", not only a leading one.
            string tableName = tableAttribute.Name.Replace("dbo.", string.Empty);
            // The doubled braces survive Format as a literal {0}, which ExecuteQuery then binds to
            // id as a command parameter.
            string cmdText = string.Format("select * from {0} where {1}={{0}}", tableName, idFieldName);
            // SingleOrDefault throws InvalidOperationException when more than one row matches. The
            // wrappers do not catch that exception, so only the zero-row case is turned into a
            // null or a workflow error.
            var entity = table.Context.ExecuteQuery<TEntity>(cmdText, id).
                SingleOrDefault();
            if (entity == null)
            {
                throw new SomethingInvalidException();
            }
            return entity;
        }

        /// <summary>
        /// Same lookup for an ObjectSet. The name comes from EdmEntityTypeAttribute, and the query
        /// runs through ExecuteStoreQuery.
        /// </summary>
        public static TEntity GetOne<TEntity>(this System.Data.Objects.ObjectSet<TEntity> table, object id, string idFieldName)
            where TEntity : class
        {
            if (table.Context == null)
            {
                throw new NullReferenceException("Контекст таблицы должен быть не null");
            }
            var tableAttribute =
                (System.Data.Objects.DataClasses.EdmEntityTypeAttribute)Attribute.GetCustomAttribute(typeof(TEntity),
                                                                                       typeof(
                                                                                           System.Data.Objects.DataClasses.EdmEntityTypeAttribute), false);
            if (tableAttribute == null)
            {
                throw new InvalidProgramException(
                    string.Format("У сущности {0} не найден аттрибут TableAttribute", typeof(TEntity)));
            }
            string tableName = tableAttribute.Name.Replace("dbo.", string.Empty);
            string cmdText = string.Format("select * from {0} where {1}={{0}}", tableName, idFieldName);
            var entity = table.Context.ExecuteStoreQuery<TEntity>(cmdText, id).
                SingleOrDefault();
            if (entity == null)
            {
                throw new SomethingInvalidException();
            }
            return entity;
        }

        /// <summary>
        /// Same as the overload above, with the key column fixed to "id".
        /// </summary>
        public static TEntity GetOneOrExc<TEntity>(this System.Data.Linq.Table<TEntity> table, object id)
            where TEntity : class
        {
            try
            {
                return table.GetOne(id);
            }
            catch (SomethingInvalidException)
            {
                throw jWorkflowException.CreateNew("Запись не найдена");
            }
        }

        public static TEntity GetOne<TEntity>(this System.Data.Linq.Table<TEntity> table, object id)
            where TEntity : class
        {
            return table.GetOne(id, "id");
        }

        /// <summary>
        /// Returns null only when no row matches. Every other failure from GetOne still throws.
        /// </summary>
        public static TEntity GetOneOrNull<TEntity>(this System.Data.Linq.Table<TEntity> table, object id, string idFieldName = "id") where TEntity : class
        {
            try
            {
                return table.GetOne(id, idFieldName);
            }
            catch (SomethingInvalidException)
            {
                return null;
            }          
        }

        public static TEntity GetOneOrNull<TEntity>(this System.Data.Objects.ObjectSet<TEntity> table, object id, string idFieldName = "id") where TEntity : class
        {
            try
            {
                return table.GetOne(id, idFieldName);
            }
            catch (SomethingInvalidException)
            {
                return null;
            }          
        }

        /// <summary>
        /// entityDescription and entityNumber are used only to build the message "Could not find -
        /// {description} {number}". The query itself uses only id and columnName.
        /// </summary>
        public static TEntity GetOneOrjWorkflowException<TEntity>(this System.Data.Linq.Table<TEntity> table, object id, string entityDescription, string entityNumber, string columnName = "id") where TEntity : class
        {
            try
            {
                return table.GetOne(id, columnName);
            }
            catch (SomethingInvalidException)
            {
                // The compiler requires a value on this path because it does not treat the
                // ThrowNew call as ending it.
                jWorkflowException.ThrowNew(string.Format("Не удалось найти - {0} {1}", entityDescription, entityNumber));
                return null;
            }
        }

        /// <summary>
        /// ObjectSet counterpart of the overload above, with the same message and the same catch.
        /// </summary>
        public static TEntity GetOneOrjWorkflowException<TEntity>(this System.Data.Objects.ObjectSet<TEntity> table, object id, string entityDescription, string entityNumber, string columnName = "id") where TEntity : class
        {
            try
            {
                return table.GetOne(id, columnName);
            }
            catch (SomethingInvalidException)
            {
                jWorkflowException.ThrowNew(string.Format("Не удалось найти - {0} {1}", entityDescription, entityNumber));
                return null;
            }
        }

        /// <summary>
        /// The hooked entities are returned for chaining, so a lazy source is run only once.
        /// </summary>
        public static IEnumerable<TEntity> BeforeSending<TEntity>(this IEnumerable<TEntity> entities)
            where TEntity : BaseData
        {
            // Without the list, a lazy query read again by the caller would give fresh entity
            // objects that never ran the hook.
            var hooked = entities.ToList();
            foreach (var entity in hooked)
            {
                entity.BeforeSending();
            }
            return hooked;
        }

        /// <summary>
        /// Mirror of BeforeSending for the receive hook, with the same single materialization.
        /// </summary>
        public static IEnumerable<TEntity> AfterReceiving<TEntity>(this IEnumerable<TEntity> entities)
            where TEntity : BaseData
        {
            var hooked = entities.ToList();
            foreach (var entity in hooked)
            {
                entity.AfterReceiving();
            }
            return hooked;
        }

        /// <summary>
        /// For types that do not derive from BaseData. The hook is found by its name
        /// "BeforeSending" through SimpleInvokeMethod instead of a virtual call.
        /// </summary>
        public static IEnumerable<TEntity> BeforeSendingForAll<TEntity>(this IEnumerable<TEntity> entities)
            where TEntity : class
        {
            var hooked = entities.ToList();
            foreach (var entity in hooked)
            {
                entity.SimpleInvokeMethod("BeforeSending");
            }
            return hooked;
        }

        /// <summary>
        /// Counterpart of BeforeSendingForAll that invokes the method named "AfterReceiving" on
        /// each item.
        /// </summary>
        public static IEnumerable<TEntity> AfterReceivingForAll<TEntity>(this IEnumerable<TEntity> entities)
            where TEntity : class
        {
            var hooked = entities.ToList();
            foreach (var entity in hooked)
            {
                entity.SimpleInvokeMethod("AfterReceiving");
            }
            return hooked;
        }

        /// <summary>
        /// The Func&lt;T, int&gt; argument selects the int overload of SafeSum.
        /// </summary>
        public static int SumOrZero<T>(this IEnumerable<T> table, Func<T, int> func)
        {
            return table.SafeSum(func);
        }

        /// <summary>
        /// Enumerable.Sum throws ArgumentNullException on a null source, so the guard returns 0 for
        /// null as well as for empty input. A non-empty source is read twice, once by Any and once
        /// by Sum.
        /// </summary>
        public static decimal SafeSum<T>(this IEnumerable<T> table, Func<T, decimal> func)
        {
            if (!table.IsNotEmpty())
            {
                return 0;
            }
            return table.Sum(func);
        }

        /// <summary>
        /// Enumerable.Sum over int uses checked arithmetic, so values totalling more than
        /// int.MaxValue throw OverflowException instead of wrapping.
        /// </summary>
        public static int SafeSum<T>(this IEnumerable<T> table, Func<T, int> func)
        {
            if (!table.IsNotEmpty())
            {
                return 0;
            }
            return table.Sum(func);
        }

        public static double SafeSum<T>(this IEnumerable<T> table, Func<T, double> func)
        {
            if (!table.IsNotEmpty())
            {
                return 0;
            }
            return table.Sum(func);
        }

        /// <summary>
        /// A null source counts as empty. Any reads at most the first element, which a one-shot
        /// source then no longer yields.
        /// </summary>
        public static bool IsNotEmpty<T>(this IEnumerable<T> table)
        {
            if (table==null)
            {
                return false;
            }
            return table.Any();
        }

        /// <summary>
        /// Enumerable.Max throws InvalidOperationException on an empty sequence of int, so the
        /// guard returns 0 instead. For example, {-3, -5} gives -3, while an empty list gives 0.
        /// </summary>
        public static int SafeMax<T>(this IEnumerable<T> table, Func<T, int> func)
        {
            if (!table.IsNotEmpty())
            {
                return 0;
            }
            return table.Max(func);
        }

        /// <summary>
        /// Same guard as the int overload. A result of 0 can mean either no items or a real maximum
        /// of 0.
        /// </summary>
        public static decimal SafeMax<T>(this IEnumerable<T> table, Func<T, decimal> func)
        {
            if (!table.IsNotEmpty())
            {
                return 0;
            }
            return table.Max(func);
        }

        /// <summary>
        /// Empty or null input gives 0, while {5, 7} gives 5. A 0 result is therefore ambiguous.
        /// </summary>
        public static decimal SafeMin<T>(this IEnumerable<T> table, Func<T, decimal> func)
        {
            if (!table.IsNotEmpty())
            {
               return 0;
            }
            return table.Min(func);
        }

        /// <summary>
        /// Runs the action immediately, not lazily, and returns the same list instance. A lazy
        /// source is therefore read again by any later enumeration. A null func fails only once
        /// there is an element to pass to it.
        /// </summary>
        public static IEnumerable<T> Foreach<T>(this IEnumerable<T> list, Action<T> func)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            foreach (var t in list)
            {
                func.Invoke(t);
            }
            return list;
        }
    }
}
