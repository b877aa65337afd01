// What a caller of Security's library parts writes, for the parts that the service does not reach:
// jProperty over a LINQ to SQL table, the safe aggregates, image conversion and TypeSerialization.
// Usage: mono Example.exe IMAGE
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using solbeBex.Service.Data;
using solbeBex.Service.Workflow;
using solbeBex.Service.Workflow.Linq;
using solbeBex.Service.Workflow.Linq.jProperty;

namespace solbeBex.Service.Example
{
    [Table(Name = "dbo.Permission")]
    public class PermissionRow
    {
        /// <summary>
        /// Holds the same test as IsRoleAdministration, Number == 1000, as an expression tree,
        /// which LINQ to SQL can translate to SQL where the body of an unmapped property cannot be.
        /// </summary>
        public static Expression<Func<PermissionRow, bool>> IsRoleAdministrationExpression = p => p.Number == 1000;

        [Column(IsPrimaryKey = true)] public Guid id { get; set; }
        [Column(Name = "Permission")] public int Number { get; set; }

        [jExpressionProperty(null, null)]
        public bool IsRoleAdministration { get { return Number == 1000; } }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            using (var db = new DataContext(Properties.Settings.Default.jDatabaseConnectionString1))
            {
                // ExecutejProperties comes before Where, so the filter on the unmapped property is
                // applied to what it returns; ToList runs the query inside the using block, before
                // db is disposed.
                var granted = db.GetTable<PermissionRow>().ExecutejProperties().Where(p => p.IsRoleAdministration).ToList();
                Console.WriteLine("Grants of role administration: {0}", granted.Count);
                // Take(0) gives an empty sequence, to show what SafeMax gives when there is
                // nothing to compare.
                Console.WriteLine("SafeSum: {0}, SafeMax: {1}, SafeMax of none: {2}",
                    granted.SafeSum(p => p.Number), granted.SafeMax(p => p.Number), granted.Take(0).SafeMax(p => p.Number));
            }
            // With no argument, args[0] throws IndexOutOfRangeException after the database part
            // has already run.
            var png = File.ReadAllBytes(args[0]).ConvertImageToPng(32, 32);
            Console.WriteLine("{0} as a 32x32 PNG: {1} bytes", args[0], png.Length);
            // The cast holds only if ToObject gives back a string[]; any other type would throw
            // InvalidCastException.
            var copy = (string[])new[] { "Администрирование", "ролей" }.ToByteArray().ToObject();
            Console.WriteLine("TypeSerialization round trip: {0}", string.Join(" ", copy));
        }
    }
}
