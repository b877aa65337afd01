/*
 * Exercises jDatabaseSecurityManager directly against the security database. It covers sign-in by
 * password and by remember code, permission sets across inherited roles, password change,
 * description lookups, and role search, creation, deletion and saving. Each test builds its own
 * users, roles and permissions through Fixture, and a role name carries a Guid wherever a search
 * must find exactly one role. A new manager and current request are made for each test instance.
 */
using System;
using System.Linq;
using System.ServiceModel;
using solbeBex.Service.Security;
using solbeBex.Service.Workflow;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace solbeBex.Service.Tests
{
    /// <summary>
    /// The jDatabaseSecurityManager jobs, through LINQ to SQL, the SQL Server stand-in and MariaDB.
    /// </summary>
    public class StoreTests
    {
        readonly jDatabaseSecurityManager _manager = new jDatabaseSecurityManager(Fixture.ConnectionString);

        public StoreTests()
        {
            Fixture.NewRequest();
        }

        static string Fault(Action action)
        {
            return Assert.Throws<FaultException<jWorkflowException>>(action).Message;
        }

        [Fact]
        public void Authorize_SetsRememberCode_AndRefusesWrongPasswordAndDisabledUser()
        {
            var login = Fixture.NewUser("secret", null);
            var user = _manager.Authorize(login, "secret");
            Assert.Equal(login, user.Login);
            Assert.True(user.RemeberCode.HasValue);

            // A wrong password and a disabled account give different messages.
            Assert.Equal("Имя пользователя или пароль введены неправильно", Fault(() => _manager.Authorize(login, "wrong")));
            var disabled = Fixture.NewUser("secret", null, false);
            Assert.Equal("Ваш аккаунт заблокирован. Обратитесь к администратору.", Fault(() => _manager.Authorize(disabled, "secret")));
        }

        [Fact]
        public void AuthorizeByCode_FindsTheUserOfTheRememberCode()
        {
            var login = Fixture.NewUser("secret", null);
            var code = _manager.Authorize(login, "secret").RemeberCode.Value;
            Assert.Equal(login, _manager.AuthorizeByCode(code).Login);
            // An unknown code gives null, not a fault.
            Assert.Null(_manager.AuthorizeByCode(Guid.NewGuid()));
        }

        [Fact]
        public void GetPermissionSet_AndIsUserHasPermission_FollowInheritedRoles()
        {
            var parent = Fixture.NewRole("parent", 1000);
            var child = Fixture.NewRole("child", 1000, Fixture.NewPermission("child"));
            Fixture.Inherit(child, parent);
            var inherited = Fixture.NewPermission("inherited");
            Fixture.Inherit(parent, Fixture.NewRole("grandparent", inherited));
            var login = Fixture.NewUser("secret", child);

            // The permissions are 1000 (held by both child and parent), the child's own new number
            // and the grandparent's number. That makes three distinct numbers, because 1000 counts
            // once.
            Assert.Equal(3, _manager.GetPermissionSet(login).Length);
            Assert.Contains(inherited, _manager.GetPermissionSet(login));
            Assert.Empty(_manager.GetPermissionSet(Fixture.NewUser("secret", null)));
            Assert.True(_manager.IsUserHasPermission(login, inherited));
            // NewPermission numbers stay below int.MaxValue, so adding 1 cannot overflow.
            Assert.False(_manager.IsUserHasPermission(login, inherited + 1));
            Assert.False(_manager.IsUserHasPermission("nobody", 1000));
        }

        [Fact]
        public void ChangeCurrentUserPassword_NeedsTheOldPassword()
        {
            var login = Fixture.NewUser("old", null);
            // StartsWith is used because only the start of the message is fixed here.
            Assert.StartsWith("Пользователь с указанным именем и паролем не найден", Fault(() => _manager.ChangeCurrentUserPassword(login, "wrong", "new")));
            _manager.ChangeCurrentUserPassword(login, "old", "new");
            Assert.Equal(login, _manager.Authorize(login, "new").Login);
        }

        [Fact]
        public void Descriptions_ComeFromTheStore()
        {
            var permission = Fixture.NewPermission("Описание");
            Assert.Equal("Описание", _manager.GetAllPermissionDescriptions().Single(p => p.Permission == permission).Name);
            // A Guid class name lets Single match only the row written here.
            var className = Guid.NewGuid().ToString();
            using (var db = new SecurityDatabaseDataContext(Fixture.ConnectionString))
            {
                db.EnumDescriptions.InsertOnSubmit(new EnumDescription { ClassName = className, Value = 3, Description = "Три" });
                db.SubmitChanges();
            }
            Assert.Equal("Три", _manager.GetAllEnumDescriptions().Single(e => e.ClassName == className).Description);
        }

        [Fact]
        public void SearchRoles_FindsACyrillicName_WithItsPermissions()
        {
            var name = "Бухгалтерия " + Guid.NewGuid();
            Fixture.NewRole(name, 1000);
            // "Бухгалтерия " is 12 characters long, so Substring(12, 8) takes the first 8 hex
            // digits of the Guid. The search text is therefore a prefix of the full name.
            var role = _manager.SearchRoles("Бухгалтерия " + name.Substring(12, 8)).Single();
            Assert.Equal(name, role.Name);
            Assert.Equal("Администрирование ролей", role.PermissionCash.Single().Name);
        }

        [Fact]
        public void CreateRole_ThenGetRole()
        {
            var name = "created " + Guid.NewGuid();
            _manager.CreateRole(name);
            var found = _manager.SearchRoles(name).Single();
            var role = _manager.GetRole(found.id);
            Assert.Equal(name, role.Name);
            Assert.Empty(role.PermissionCash);
            Assert.Empty(role.BaseRoles);
        }

        [Fact]
        public void DeleteRole_RemovesIt_AndFaultsOnAMissingId()
        {
            var id = Fixture.NewRole("deleted", 1000);
            _manager.DeleteRole(id);
            // The key text is empty here, which leaves the trailing space after Роль.
            Assert.Equal("Не удалось найти - Роль ", Fault(() => _manager.GetRole(id)));
            Assert.Equal("Не удалось найти - Роль ", Fault(() => _manager.DeleteRole(id)));
        }

        [Fact]
        public void SaveRole_SynchronizesPermissionsAndBaseRoles_AndRefusesACircle()
        {
            var kept = Fixture.NewPermission("kept");
            var added = Fixture.NewPermission("added");
            var oldBase = Fixture.NewRole("old base");
            var newBase = Fixture.NewRole("new base");
            // The role starts with permissions 1000 and kept and inherits from oldBase. The edit
            // below drops 1000, adds added and swaps oldBase for newBase.
            var id = Fixture.NewRole("saved", 1000, kept);
            Fixture.Inherit(id, oldBase);

            var role = _manager.GetRole(id);
            role.Name = "renamed";
            // PermissionCash holds the full wanted list, so SaveRole has to delete 1000 and insert
            // added.
            role.PermissionCash = role.PermissionCash.Where(p => p.Permission == kept).Concat(new[] { new PermissionDescription { Permission = added } }).ToArray();
            role.BaseRoles = new[] { new Role { id = newBase, Name = "new base" } };
            _manager.SaveRole(role);

            var saved = _manager.GetRole(id);
            Assert.Equal("renamed", saved.Name);
            Assert.Equal(new[] { kept, added }.OrderBy(p => p), Fixture.PermissionsOf(id));
            Assert.Equal(newBase, saved.BaseRoles.Single().id);

            var circle = _manager.GetRole(newBase);
            // saved already inherits newBase, so making saved a base of newBase closes a circle,
            // and the fault names the role by its new name.
            circle.BaseRoles = new[] { saved };
            Assert.Equal("Невозможно сохранить роль, так как найдена циркулирующая ссылка. Для устранения конфликта необходимо исключить роль: renamed",
                Fault(() => _manager.SaveRole(circle)));

            var name = "new " + Guid.NewGuid();
            // With id left unset, SaveRole adds a new role, and the search below then finds it.
            _manager.SaveRole(new Role { Name = name, PermissionCash = new PermissionDescription[0], BaseRoles = new Role[0] });
            Assert.Equal(name, _manager.SearchRoles(name).Single().Name);
        }

        [Fact]
        public void GetInheritedPermissions_DescribesOwnAndInheritedPermissions()
        {
            var inherited = Fixture.NewPermission("inherited");
            var parent = Fixture.NewRole("parent", inherited);
            var child = Fixture.NewRole("child", 1000);
            Fixture.Inherit(child, parent);
            // Sorting by name makes the comparison independent of the order in which permissions
            // are returned.
            var names = _manager.GetInheritedPermissions(child).Select(p => p.Name).OrderBy(n => n);
            Assert.Equal(new[] { "inherited", "Администрирование ролей" }, names);
        }
    }
}
