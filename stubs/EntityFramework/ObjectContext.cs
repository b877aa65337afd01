// Stand-in for the part of Entity Framework 4 (System.Data.Entity) that Security calls. Mono ships
// that assembly without its schemas, so no real ObjectContext can be made. This one runs store
// queries for real over the connection it is given, and fills each row into a new entity by column name.
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.Objects
{
    public class ObjectContext
    {
        private readonly DbConnection _connection;

        public ObjectContext(DbConnection connection)
        {
            _connection = connection;
        }

        public ObjectSet<TEntity> CreateObjectSet<TEntity>() where TEntity : class
        {
            return new ObjectSet<TEntity>(this);
        }

        public IEnumerable<TElement> ExecuteStoreQuery<TElement>(string commandText, params object[] parameters)
        {
            var result = new List<TElement>();
            if (_connection.State != ConnectionState.Open) _connection.Open();
            using (var command = _connection.CreateCommand())
            {
                for (var i = 0; i < parameters.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = parameters[i];
                    command.Parameters.Add(parameter);
                    commandText = commandText.Replace("{" + i + "}", parameter.ParameterName);
                }
                command.CommandText = commandText;
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var element = Activator.CreateInstance<TElement>();
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var property = typeof(TElement).GetProperty(reader.GetName(i));
                            if (property != null && !reader.IsDBNull(i)) property.SetValue(element, reader.GetValue(i), null);
                        }
                        result.Add(element);
                    }
            }
            return result;
        }
    }

    public class ObjectSet<TEntity> where TEntity : class
    {
        internal ObjectSet(ObjectContext context)
        {
            Context = context;
        }

        public ObjectContext Context { get; private set; }
    }
}

namespace System.Data.Objects.DataClasses
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EdmEntityTypeAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
