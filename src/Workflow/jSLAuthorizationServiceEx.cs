/*
 * Extension methods that resolve permissions and descriptions. A user's permission set is the
 * distinct permission numbers of their role and of every role reached through its parent links.
 * Permission and enum descriptions are read from the lists held by jSLAuthorizationServiceBase,
 * and login lookup compares the stored password with the hash of the given one.
 */
using System;
using System.Data.Linq;
using System.Linq;
using solbeBex.Service.Security;
using solbeBex.Service.Workflow.Linq;

namespace solbeBex.Service.Workflow
{
    public static class jSLAuthorizationServiceEx
    {
        public static string ToPermissionDescription(this int permission)
        {
            // Duplicate entries for one number make SingleOrDefault throw
            // InvalidOperationException; a missing entry gets its own exception naming the number.
            var desc = jSLAuthorizationServiceBase.PermissionDescriptions.SingleOrDefault(p => p.Permission == permission);
            if (desc == null) throw new InvalidOperationException(string.Format("Описание для разрешения {0} не найдено", permission));
            return desc.Name;
        }

        public static bool HasPermission(this User user, int permission)
        {
            return user.GetPermissionSet().Any(p => p == permission);
        }

        public static int[] GetPermissionSet(this User user)
        {
            var r = user.GetRole();
            if (r != null)
            {
                var baseRoles = r.GetAllRoles();

                return baseRoles.SelectMany(r2 => r2.Permissions).Select(perm => perm.PermissionNumber).Distinct().ToArray();
            }
            // A user without a role has no permissions.
            return new int[] { };
        }

        public static Role GetRole(this User user)
        {
            return user.Role;
        }

        public static Role[] GetAllRoles(this Role role)
        {
            var baseRoles = role.RoleInherits1.Select(inh => inh.ParentRole);
            // Builds the list depth first: the role itself, then each parent's full list in turn.
            // A role reachable by two paths appears twice, which callers remove with Distinct; for
            // example, A inheriting B and C, both inheriting D, gives A, B, D, C, D. A cyclic link
            // would recurse without end, which is why SaveRole rejects cycles.
            return baseRoles.Aggregate(new Role[] { role }, (current, baseRole) => current.Concat(baseRole.GetAllRoles()).ToArray());
        }

        public static User GetUserByLoginAndPwdOrNull(this Table<User> users, string login, string pwd)
        {
            try
            {
                // More than one match for the login and hash is caught below and returned as null,
                // the same as no match.
                return users.SingleOrDefault(user => user.Login == login && user.Password == jSLAuthorizationServiceBase.GetPasswordHash(pwd));
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public static EnumDescription GetEnumDescription(this object value)
        {
            var className = value.GetType().Name;
            // The unboxing cast works only for enums whose underlying type is short; any other
            // value throws InvalidCastException.
            var val = (short)value;
            try
            {
                // A missing description raises NotImplementedException, while duplicates make
                // SingleOrDefault throw and are rethrown with a message naming the class and
                // value.
                var desc = jSLAuthorizationServiceBase.EnumDescriptions.SingleOrDefault(e => e.ClassName == className && e.Value == val);
                if (desc == null) throw new NotImplementedException(string.Format("Нет описания для Enum {0},{1}", className, val));
                return desc;
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException(string.Format("Найдено более одного описания для Enum {0},{1}", className, val));
            }
        }
    }
}
