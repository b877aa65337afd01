/*
 * Manages users, roles and permissions over a LINQ to SQL data context. Each query or update
 * method opens a new SecurityDatabaseDataContext from the stored connection string and disposes it
 * before returning. A login by name and password stamps a new remember code on the user, and
 * AuthorizeByCode later looks the user up by that code. A user's permissions are those of their
 * role plus every role it inherits, flattened by the GetAllRoles extension. SaveRole rejects
 * inheritance cycles, then diffs the incoming permissions and base roles against the stored ones
 * and applies everything in one SubmitChanges.
 */
using System;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using solbeBex.Service.Workflow;
using solbeBex.Service.Workflow.Linq;

namespace solbeBex.Service.Security
{
    public class jDatabaseSecurityManager : ISecurityManager, IPermissionDescriptionProvider, IEnumDescriptionProvider, ISuperVisorManager, IPasswordManager
    {
        /// <summary>
        /// This is the only state, so an instance holds no open context between calls.
        /// </summary>
        private readonly string _connectionString;

        public jDatabaseSecurityManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        #region Implementation of IEnumDescriptionProvider

        public EnumDescription[] GetAllEnumDescriptions()
        {
            // ToArray runs the query while the context is still open, before the using block
            // disposes it.
            using (var db = new SecurityDatabaseDataContext(_connectionString))
                return db.EnumDescriptions.ToArray();
        }

        #endregion

        #region Implementation of IPasswordManager

        public void ChangeCurrentUserPassword(string userName, string oldPwd, string newPwd)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                var currentUser = db.Users.GetUserByLoginAndPwdOrNull(userName, oldPwd);
                // ThrowNew always throws, so the update below runs only when the old password
                // matched.
                if (currentUser == null) jWorkflowException.ThrowNew("Пользователь с указанным именем и паролем не найден. Возможно пароль введен не правильно");

                // The password is stored as the GetPasswordHash result wrapped in Binary, the same
                // form that GetUserByLoginAndPwdOrNull compares against.
                currentUser.Password = new Binary(jSLAuthorizationServiceBase.GetPasswordHash(newPwd));
                db.SubmitChanges();
            }
        }

        #endregion

        #region Implementation of IPermissionDescriptionProvider

        public PermissionDescription[] GetAllPermissionDescriptions()
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
                return db.PermissionDescriptions.ToArray();
        }

        #endregion

        #region Implementation of ISecurityManager

        public User Authorize(string login, string password)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                User u = null;
                // A null result is turned into InvalidOperationException so that one catch reports
                // wrong credentials; past this block, u is non-null because ThrowNew throws.
                try
                {
                    u = db.Users.GetUserByLoginAndPwdOrNull(login, password);
                    if (u == null) throw new InvalidOperationException();
                }
                catch (InvalidOperationException)
                {
                    jWorkflowException.ThrowNew("Имя пользователя или пароль введены неправильно");
                }
                // A disabled account is rejected only after its credentials have matched.
                if (!u.IsEnabled) jWorkflowException.ThrowNew("Ваш аккаунт заблокирован. Обратитесь к администратору.");

                // Each successful login replaces the previous RemeberCode, so an older code no
                // longer finds this user in AuthorizeByCode.
                u.RemeberCode = Guid.NewGuid();
                db.SubmitChanges();
                // Reloading the row after the save lets the returned user carry any values the
                // database set on it.
                db.Refresh(RefreshMode.OverwriteCurrentValues, u);

                return u;
            }
        }

        public User AuthorizeByCode(Guid code)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                User u = null;
                // Unlike Authorize, this reports no faults: a missing code, a code matching
                // several users (SingleOrDefault throws) or a disabled user all give null.
                try
                {
                    u = db.Users.SingleOrDefault(user => user.RemeberCode == code);
                    if (u == null) throw new InvalidOperationException();
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
                if (!u.IsEnabled) return null;
                return u;
            }
        }

        public int[] GetPermissionSet(string userName)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                // A null name skips the query, and an unknown name gives an empty array rather
                // than a fault.
                var user = userName == null ? null : db.Users.GetOneOrNull(userName, "Login");
                if (user == null) return new int[0] {};
                return user.GetPermissionSet();
            }
        }

        public User GetUser(string login)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                return db.Users.GetOneOrjWorkflowException(login, "Пользователь", login,"Login");
            }
        }

        public bool IsUserHasPermission(string userName, int permission)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                // An unknown login gives null, which the static overload turns into false; a login
                // that matches more than one user makes SingleOrDefault throw.
                var user = db.Users.SingleOrDefault(u => u.Login == userName);
                return IsUserHasPermission(user, permission);
            }
        }

        public PermissionDescription[] GetInheritedPermissions(Guid roleId)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                var role = db.Roles.GetOneOrjWorkflowException(roleId, "Роль","","id");
                // Gathers distinct permission numbers from the role and all its ancestors. For
                // example, role A with {1,2} inheriting B with {2,3} gives 1, 2, 3. Each number is
                // then looked up in PermissionDescriptions with one query per number.
                var allPerm = role.GetAllRoles().SelectMany(r => r.Permissions).Select(p => p.PermissionNumber).Distinct();
                return allPerm.Select(p => db.PermissionDescriptions.GetOne(p,"Permission")).ToArray();
            }
        }

        public Role GetRole(Guid id)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                var role = db.Roles.GetOneOrjWorkflowException(id, "Роль","","id");
                // BeforeSending runs while the context is still open, before the role leaves this
                // method.
                role.BeforeSending(db);
                return role;
            }
        }

        public Role[] SearchRoles(string searchText)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                // LINQ to SQL translates Contains on Name into a SQL LIKE substring match.
                var roles = db.Roles.Where(r => r.Name.Contains(searchText)).ToArray();
                foreach (var role in roles)
                    role.BeforeSending(db);
                return roles;
            }
        }

        public void CreateRole(string name)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                var r = new Role {Name = name};
                db.Roles.InsertOnSubmit(r);
                db.SubmitChanges();
            }
        }

        public void DeleteRole(Guid id)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                var r = db.Roles.GetOneOrjWorkflowException(id, "Роль","","id");
                db.Roles.DeleteOnSubmit(r);
                db.SubmitChanges();
            }   
        }

        public void SaveRole(Role role)
        {
            using (var db = new SecurityDatabaseDataContext(_connectionString))
            {
                // An empty id means a new role, which is created and queued for insert; otherwise
                // the stored role is loaded and its name is overwritten.
                var target = role.id == Guid.Empty ? new Role() : db.Roles.GetOneOrjWorkflowException(role.id, "Роль", role.Name,"id");
                if (role.id == Guid.Empty) db.Roles.InsertOnSubmit(target);
                target.Name = role.Name;

                // Walks each base role together with everything it inherits. If the role being
                // saved appears there, linking it would form a cycle. For example, saving A with
                // base B, where B already inherits A, puts A in B's list and raises a fault naming
                // B.
                foreach (var baserole in role.BaseRoles)
                {
                    var targetBaseRole = db.Roles.GetOneOrjWorkflowException(baserole.id, "Роль", baserole.Name, "id");
                    var all = targetBaseRole.GetAllRoles();
                    if (all.Any(r => r.id == role.id)) jWorkflowException.ThrowNew("Невозможно сохранить роль, так как найдена циркулирующая ссылка. Для устранения конфликта необходимо исключить роль: " + baserole.Name);
                }

                // Both sync steps only queue inserts and deletes, so the name, permissions and
                // inheritance links are written together by the single SubmitChanges.
                SynchronizePermissions(role, db, target);
                SynchronizeBaseRoles(role, db, target);
                db.SubmitChanges();
            }
        }

        public static void InitializejSLAuthorizationServiceBase(string connectionString)
        {
            jSLAuthorizationServiceBase.InitializeSecurity(new jDatabaseSecurityManager(connectionString));
        }

        #endregion

        internal static bool IsUserHasPermission(User user, int permission)
        {
            // A missing user has no permissions, so an unknown name answers false.
            if (user == null) return false;
            return user.HasPermission(permission);
        }

        void SynchronizeBaseRoles(Role source, SecurityDatabaseDataContext db, Role target)
        {
            // RoleInherits1 holds the target's links to its parents; links whose parent is absent
            // from source.BaseRoles are queued for deletion. For example, stored parents {B,C}
            // with source {C,D} delete the B link, insert a D link and leave C as it is.
            var deletedBaseRoles = target.RoleInherits1.Where(r => !source.BaseRoles.Any(br => br.id == r.ParentRoleId));
            if (deletedBaseRoles.Any()) db.RoleInherits.DeleteAllOnSubmit(deletedBaseRoles);
            var newBaseRoles = source.BaseRoles.Where(br => !target.RoleInherits1.Any(t => t.ParentRoleId == br.id));
            
            foreach (var baseRole in newBaseRoles)
            {
                // The parent is reloaded from this context so that the new link points to an
                // entity the context tracks, not to the incoming object.
                var newInh = new RoleInherit {ChildRole = target, ParentRole = db.Roles.GetOneOrjWorkflowException(baseRole.id, "Роль", baseRole.Name,"id")};
                db.RoleInherits.InsertOnSubmit(newInh);
            }
        }

        static void SynchronizePermissions(Role source, SecurityDatabaseDataContext db, Role target)
        {
            // This is the same diff keyed by permission number. For example, stored {1,2} with
            // PermissionCash {2,3} deletes 1 and inserts 3.
            var deletedPermissions = target.Permissions.Where(p => !source.PermissionCash.Any(c => c.Permission == p.PermissionNumber));
            if (deletedPermissions.Any()) db.Permissions.DeleteAllOnSubmit(deletedPermissions);
            var newPermissions = source.PermissionCash.Where(pc => !target.Permissions.Any(p => p.PermissionNumber == pc.Permission));
            foreach (var perm in newPermissions)
            {
                var newPerm = new Permission {PermissionNumber = perm.Permission, Role = target};
                db.Permissions.InsertOnSubmit(newPerm);
            }
        }
    }
}
