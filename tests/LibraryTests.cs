/*
 * Tests the service's library extensions against the security database and a request built by
 * Fixture. It covers key lookups on LINQ to SQL tables and Entity Framework object sets,
 * null-tolerant aggregates, send and receive hooks, jExpressionProperty rewriting, image
 * conversion, cookie helpers, binary serialization, permission checks and enum descriptions. The
 * mapping classes at the top give these tests their own views of the Role and Permission tables.
 * Each test instance starts from a new current request through the _context field.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.DomainServices.Server;
using System.Web;
using solbeBex.Service.Data;
using solbeBex.Service.Security;
using solbeBex.Service.Workflow;
using solbeBex.Service.Workflow.Linq;
using solbeBex.Service.Workflow.Linq.jProperty;
using Xunit;

namespace solbeBex.Service.Tests
{
    /// <summary>
    /// Minimal LINQ to SQL view of dbo.Role. Title returns the same value that TitleExpression
    /// describes, and jProperties_AreRewrittenForLinqToSql uses it inside a query through
    /// p.Role.Title.
    /// </summary>
    [Table(Name = "dbo.Role")]
    public class RoleRow
    {
        public static Expression<Func<RoleRow, string>> TitleExpression = r => r.Name;

        [Column(IsPrimaryKey = true)] public Guid id { get; set; }
        [Column] public string Name { get; set; }
        [jExpressionProperty(null, null)] public string Title { get { return Name; } }
    }

    /// <summary>
    /// View of dbo.Permission in which Number maps to the Permission column and Role follows RoleId
    /// to RoleRow.id. The three jExpressionProperty members are plain getters in memory, and the
    /// tests filter on them inside queries after ExecutejProperties.
    /// </summary>
    [Table(Name = "dbo.Permission")]
    public class PermissionRow
    {
        public static Expression<Func<PermissionRow, int>> TwiceExpression = p => p.Number * 2;

        [Column(IsPrimaryKey = true)] public Guid id { get; set; }
        [Column(Name = "Permission")] public int Number { get; set; }
        [Column] public Guid RoleId { get; set; }
        [Association(ThisKey = "RoleId", OtherKey = "id", IsForeignKey = true)] public RoleRow Role { get; set; }

        /// <summary>
        /// The attribute names the Role then Name path, which is the path the getter walks.
        /// </summary>
        [jExpressionProperty("Role", "Name")] public string RoleName { get { return Role.Name; } }
        /// <summary>
        /// The attribute points at Number, the value the getter returns as a nullable int.
        /// </summary>
        [jExpressionProperty("Number", null)] public int? NumberOrNull { get { return Number; } }
        /// <summary>
        /// Same body as TwiceExpression: for a Number of 7, Twice is 14.
        /// </summary>
        [jExpressionProperty(null, null)] public int Twice { get { return Number * 2; } }
    }

    /// <summary>
    /// Entity type named Role, used for the object-set lookup test over an ObjectContext.
    /// </summary>
    [EdmEntityType(Name = "Role")]
    public class RoleEntity
    {
        public Guid id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Counts hook calls. It is Serializable so ToByteArray can write it in
    /// TypeSerialization_RoundTrip.
    /// </summary>
    [Serializable]
    public class Hooked : BaseData
    {
        public int Before, After;
        public override void BeforeSending() { Before++; }
        public override void AfterReceiving() { After++; }
    }

    /// <summary>
    /// A short-based enum. GetEnumDescription_TellsNoneFromMoreThanOne writes one description row
    /// for Light, two for Dark and none for Unknown.
    /// </summary>
    public enum Shade : short { Light = 1, Dark = 2, Unknown = 3 }

    /// <summary>
    /// The library parts as server code calls them.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets its own current request.
        /// </summary>
        readonly HttpContext _context = Fixture.NewRequest();

        static string Fault(Action action)
        {
            // Assert.Throws matches the exact type, so only a FaultException<jWorkflowException>
            // passes. Its message is returned for comparison.
            return Assert.Throws<FaultException<jWorkflowException>>(action).Message;
        }

        [Fact]
        public void DomainException_RoundTrip()
        {
            var e = Assert.Throws<DomainException>(() => jWorkflowException.ThrowNewDomainException("stop"));
            Assert.Equal("stop", e.Message);
            // IsjWorkflowException tells the exception thrown here apart from a DomainException
            // built directly with a message and code 1.
            Assert.True(jWorkflowException.IsjWorkflowException(e));
            Assert.False(jWorkflowException.IsjWorkflowException(new DomainException("other", 1)));
        }

        [Fact]
        public void GetOne_OnLinqToSql_FindsOneRow_AndTellsMissingFromDuplicate()
        {
            // Two permission rows share this RoleId, and the duplicate lookup at the end of the
            // test relies on that.
            var id = Fixture.NewRole("found", 1000, 1001);
            using (var db = new SecurityDatabaseDataContext(Fixture.ConnectionString))
            {
                Assert.Equal("found", db.Roles.GetOne(id).Name);
                Assert.Null(db.Roles.GetOneOrNull(Guid.NewGuid()));
                Assert.Equal("Запись не найдена", Fault(() => db.Roles.GetOneOrExc(Guid.NewGuid())));
                // The message joins the entity name and the key text: "Роль" and "7" give "Не
                // удалось найти - Роль 7".
                Assert.Equal("Не удалось найти - Роль 7", Fault(() => db.Roles.GetOneOrjWorkflowException(Guid.NewGuid(), "Роль", "7")));
                // A lookup by the RoleId column matches both permission rows, and the duplicate
                // throws InvalidOperationException instead of returning one row.
                Assert.Throws<InvalidOperationException>(() => db.Permissions.GetOneOrNull(id, "RoleId"));
            }
        }

        [Fact]
        public void GetOne_OnObjectSet_RunsTheStoreQuery()
        {
            var id = Fixture.NewRole("found", 1000);
            using (var connection = new SqlConnection(Fixture.ConnectionString))
            {
                // The object set is built straight over a SqlConnection, so GetOneOrNull queries
                // the database and not a local collection.
                var roles = new ObjectContext(connection).CreateObjectSet<RoleEntity>();
                Assert.Equal("found", roles.GetOneOrNull(id).Name);
                Assert.Null(roles.GetOneOrNull(Guid.NewGuid()));
                Assert.Equal("Не удалось найти - Роль 7", Fault(() => roles.GetOneOrjWorkflowException(Guid.NewGuid(), "Роль", "7")));
            }
        }

        [Fact]
        public void SafeAggregates_GiveZeroForNullOrEmpty_AndForeachRunsEagerly()
        {
            int[] none = null;
            // A null source gives 0 instead of throwing, and so does an empty one below.
            Assert.Equal(0, none.SafeSum(i => i));
            Assert.Equal(0m, new decimal[0].SafeSum(d => d));
            Assert.Equal(4.5, new[] { 1.5, 3.0 }.SafeSum(d => d));
            Assert.Equal(6, new[] { 1, 2, 3 }.SumOrZero(i => i));
            Assert.Equal(0, none.SafeMax(i => i));
            Assert.Equal(5m, new[] { 3m, 5m }.SafeMax(d => d));
            Assert.Equal(3m, new[] { 3m, 5m }.SafeMin(d => d));
            Assert.Equal(0m, new decimal[0].SafeMin(d => d));
            Assert.False(none.IsNotEmpty());

            var list = new List<int> { 1, 2 };
            var seen = new List<int>();
            // Foreach calls the action for each item at call time, before any enumeration of the
            // result, and returns the same list instance.
            Assert.Same(list, list.Foreach(seen.Add));
            Assert.Equal(list, seen);
            Assert.Throws<ArgumentNullException>(() => none.Foreach(i => { }));
        }

        [Fact]
        public void Hooks_ReachTheEntitiesThatAreHandedOn()
        {
            // Select makes new objects on every enumeration. The counts can reach 2 only if the
            // four hook calls and ToArray pass along the same objects: BeforeSending and
            // BeforeSendingForAll each add 1 to Before, and the two receive hooks each add 1 to
            // After.
            var lazy = Enumerable.Range(0, 2).Select(i => new Hooked());
            var hooked = lazy.BeforeSending().AfterReceiving().BeforeSendingForAll().AfterReceivingForAll().ToArray();
            Assert.All(hooked, h => Assert.Equal(new[] { 2, 2 }, new[] { h.Before, h.After }));
        }

        [Fact]
        public void jProperties_AreRewrittenForLinqToSql()
        {
            // The Guid makes the role name unique, so filtering on RoleName finds only this role's
            // two permissions, 7 and 1000.
            var name = "jProperty " + Guid.NewGuid();
            var role = Fixture.NewRole(name, 1000, 7);
            using (var db = new DataContext(Fixture.ConnectionString))
            {
                var permissions = db.GetTable<PermissionRow>().ExecutejProperties();
                Assert.Equal(new[] { 7, 1000 }, permissions.Where(p => p.RoleName == name).Select(p => p.Number).OrderBy(n => n).ToArray());
                Assert.Equal(1000, permissions.Where(p => p.RoleId == role && p.NumberOrNull == 1000).Select(p => p.Number).Single());
                // Twice is read as Number * 2 in the query, so Twice == 14 selects permission 7.
                // The next line checks the same result through two chained Where calls.
                Assert.Equal(7, permissions.Where(p => p.RoleId == role && p.Twice == 14).Select(p => p.Number).Single());
                Assert.Equal(7, permissions.Where(p => p.RoleId == role).Where(p => p.Twice == 14).Select(p => p.Number).Single());
                // Title on the associated row is rewritten too, and both of the role's permissions
                // match.
                Assert.Equal(2, permissions.Count(p => p.Role.Title == name));
            }
        }

        [Fact]
        public void jProperties_AreRewrittenInExecutedQueries()
        {
            var role = Fixture.NewRole("jProperty", 1000, 7);
            using (var db = new DataContext(Fixture.ConnectionString))
            {
                var permissions = db.GetTable<PermissionRow>().ExecutejProperties();
                // Here the jProperties sit in the predicates of Count and Single, which run the
                // query directly without a Select.
                Assert.Equal(1, permissions.Count(p => p.RoleId == role && p.Twice == 14));
                Assert.Equal(1000, permissions.Single(p => p.RoleId == role && p.NumberOrNull == 1000).Number);
            }
        }

        [Fact]
        public void ConvertImageToPng_ResizesIntoPng()
        {
            var bmp = new MemoryStream();
            // The input is a 4 by 2 bitmap saved as BMP. The first conversion shrinks it to 2 by
            // 1, and the call without sizes keeps 4 by 2.
            new Bitmap(4, 2).Save(bmp, ImageFormat.Bmp);
            var png = bmp.ToArray().ConvertImageToPng(2, 1).ToBitmap();
            Assert.Equal(new Size(2, 1), png.Size);
            Assert.Equal(ImageFormat.Png.Guid, png.RawFormat.Guid);
            Assert.Equal(new Size(4, 2), bmp.ToArray().ConvertImageToPng().ToBitmap().Size);
        }

        [Fact]
        public void Cookies_AreSetReadAndRemoved()
        {
            // Three request cookies: one that expired a day ago, one with an empty value, and one
            // that GetCookie should return.
            var context = Fixture.NewRequest(new HttpCookie("old", "v") { Expires = DateTime.Now.AddDays(-1) }, new HttpCookie("empty", ""), new HttpCookie("kept", "v"));
            ServerHelper.SetCookie("plain", "value");
            // When the third argument is true, the value is stored encoded and the cookie is not
            // HttpOnly. The encoded form is bytes written as decimal numbers, each followed by
            // '|', the same form ServiceTests parses back.
            ServerHelper.SetCookie("coded", "Я", true);
            Assert.True(context.Response.Cookies["plain"].HttpOnly);
            Assert.Equal("value", context.Response.Cookies["plain"].Value);
            Assert.Equal("208|175|", context.Response.Cookies["coded"].Value);
            Assert.False(context.Response.Cookies["coded"].HttpOnly);

            // GetCookie gives null alike for an expired cookie, an empty value and an absent name.
            Assert.Null(ServerHelper.GetCookie("old"));
            Assert.Null(ServerHelper.GetCookie("empty"));
            Assert.Null(ServerHelper.GetCookie("missing"));
            Assert.Equal("v", ServerHelper.GetCookie("kept"));
            // RemoveCookie drops the request cookie and sends a response cookie with a past
            // expiry, so the browser discards it too.
            ServerHelper.RemoveCookie("kept");
            Assert.Null(context.Request.Cookies.Get("kept"));
            Assert.True(context.Response.Cookies["kept"].Expires < DateTime.Now);
            // Removing an absent cookie must not throw.
            ServerHelper.RemoveCookie("missing");
        }

        [Fact]
        public void TypeSerialization_RoundTrip()
        {
            // The field value 3 survives the trip through ToByteArray and ToObject.
            var copy = (Hooked)new Hooked { Before = 3 }.ToByteArray().ToObject();
            Assert.Equal(3, copy.Before);
        }

        [Fact]
        public void PermissionChecks_FollowInheritanceAndDescribeTheFault()
        {
            var parent = Fixture.NewRole("parent", 1000);
            var child = Fixture.NewRole("child");
            // child owns no permission, so 1000 can come to it only from parent through the
            // inheritance row.
            Fixture.Inherit(child, parent);
            Assert.True(jSLAuthorizationServiceBase.DoesUserHavePermission(Fixture.NewUser("secret", child), 1000));
            Assert.False(jSLAuthorizationServiceBase.DoesUserHavePermission(Fixture.NewUser("secret", null), 1000));

            // The current request carries no login, so the check faults. The {0} in the format is
            // filled with the description name of permission 1000.
            Assert.Equal("Нужно право Администрирование ролей", Fault(() => jSLAuthorizationServiceBase.CheckHasPermission(1000, "Нужно право {0}")));
            Assert.Throws<InvalidOperationException>(() => 999.ToPermissionDescription());
        }

        [Fact]
        public void GetEnumDescription_TellsNoneFromMoreThanOne()
        {
            using (var db = new SecurityDatabaseDataContext(Fixture.ConnectionString))
            {
                // Old Shade rows are deleted in the same submit, so each run starts with one row
                // for Light, two for Dark and none for Unknown.
                db.EnumDescriptions.DeleteAllOnSubmit(db.EnumDescriptions.Where(e => e.ClassName == "Shade"));
                db.EnumDescriptions.InsertAllOnSubmit(new[]
                {
                    new EnumDescription { ClassName = "Shade", Value = 1, Description = "Светлый" },
                    new EnumDescription { ClassName = "Shade", Value = 2, Description = "Тёмный" },
                    new EnumDescription { ClassName = "Shade", Value = 2, Description = "Тёмный" }
                });
                db.SubmitChanges();
            }
            Assert.Equal("Светлый", Shade.Light.GetEnumDescription().Description);
            // No row gives NotImplementedException and more than one row gives
            // InvalidOperationException. Both messages end with the enum type name and its numeric
            // value, as in Shade,3.
            Assert.Equal("Нет описания для Enum Shade,3", Assert.Throws<NotImplementedException>(() => Shade.Unknown.GetEnumDescription()).Message);
            Assert.Equal("Найдено более одного описания для Enum Shade,2", Assert.Throws<InvalidOperationException>(() => Shade.Dark.GetEnumDescription()).Message);
        }
    }
}
