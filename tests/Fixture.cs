/*
 * Sets up what the tests share: the static constructor starts the host once, before any member of
 * Fixture is first used. NewRequest installs a new HttpContext as the current one. The other
 * methods each open their own data context on ConnectionString to insert or read security rows.
 * Tests build the role graph, users and permissions they check with NewRole, Inherit, NewUser and
 * NewPermission, then read permissions back with PermissionsOf.
 */
using System;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Web;
using solbeBex.Service.Security;

namespace solbeBex.Service.Tests
{
    /// <summary>
    /// Starts what the host starts, gives each test a fresh web request, and makes the tests' own data.
    /// </summary>
    static class Fixture
    {
        public static readonly string ConnectionString = Properties.Settings.Default.jDatabaseConnectionString1;
        static readonly Random Numbers = new Random();

        static Fixture()
        {
            Host.Program.Start();
        }

        /// <summary>
        /// Cookies go on the request, as if the browser had sent them. The response writes to
        /// TextWriter.Null, so its body is discarded. Assigning HttpContext.Current makes code that
        /// reads the current context see this request.
        /// </summary>
        public static HttpContext NewRequest(params HttpCookie[] cookies)
        {
            var request = new HttpRequest("", "http://localhost/", "");
            foreach (var cookie in cookies) request.Cookies.Add(cookie);
            return HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
        }

        public static Guid NewRole(string name, params int[] permissions)
        {
            using (var db = new SecurityDatabaseDataContext(ConnectionString))
            {
                var role = new Role { Name = name };
                foreach (var permission in permissions) role.Permissions.Add(new Permission { PermissionNumber = permission });
                db.Roles.InsertOnSubmit(role);
                db.SubmitChanges();
                return role.id;
            }
        }

        public static void Inherit(Guid child, Guid parent)
        {
            using (var db = new SecurityDatabaseDataContext(ConnectionString))
            {
                db.RoleInherits.InsertOnSubmit(new RoleInherit { ChildRoleId = child, ParentRoleId = parent });
                db.SubmitChanges();
            }
        }

        public static string NewUser(string password, Guid? roleId, bool enabled = true)
        {
            // The Guid in "N" form is 32 hex digits, so logins from different calls do not repeat
            // and a test never meets an existing user.
            var login = "user" + Guid.NewGuid().ToString("N");
            using (var db = new SecurityDatabaseDataContext(ConnectionString))
            {
                // The stored password is the hash from GetPasswordHash, the same hash the sign-in
                // code compares against. A null roleId gives a user with no role.
                var hash = new Binary(jSLAuthorizationServiceBase.GetPasswordHash(password));
                db.Users.InsertOnSubmit(new User { Login = login, Password = hash, IsEnabled = enabled, RoleId = roleId });
                db.SubmitChanges();
            }
            return login;
        }

        public static int NewPermission(string name)
        {
            using (var db = new SecurityDatabaseDataContext(ConnectionString))
            {
                // Numbers are drawn from 2000 up to int.MaxValue - 1, so they never equal the
                // fixed numbers 7, 1000 and 1001 that tests pass directly.
                var description = new PermissionDescription { Permission = Numbers.Next(2000, int.MaxValue), Name = name };
                db.PermissionDescriptions.InsertOnSubmit(description);
                db.SubmitChanges();
                return description.Permission;
            }
        }

        public static int[] PermissionsOf(Guid roleId)
        {
            // Sorted ascending so tests can compare the result with an ordered array.
            using (var db = new SecurityDatabaseDataContext(ConnectionString))
                return db.Permissions.Where(p => p.RoleId == roleId).Select(p => p.PermissionNumber).OrderBy(p => p).ToArray();
        }
    }
}
