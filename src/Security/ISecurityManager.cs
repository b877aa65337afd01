/*
 * Declares the service contracts of the security layer: sign-in by login and password or by a Guid
 * code, permission checks by user name, description lookups, password change and role
 * administration. Permissions are plain ints, the same numbers as
 * PermissionDescription.Permission, and roles are found by Guid id or by search text.
 */
using System;

namespace solbeBex.Service.Security
{
    public interface ISecurityManager
    {
        User Authorize(string login, string password);
        User AuthorizeByCode(Guid code);
        int[] GetPermissionSet(string userName);
        User GetUser(string login);
        bool IsUserHasPermission(string userName, int permission);
    }

    public interface IPermissionDescriptionProvider
    {
        PermissionDescription[] GetAllPermissionDescriptions();
    }

    public interface IEnumDescriptionProvider
    {
        EnumDescription[] GetAllEnumDescriptions();
    }

    public interface IPasswordManager
    {
        void ChangeCurrentUserPassword(string userName, string oldPwd, string newPwd);
    }

    public interface ISuperVisorManager
    {
        PermissionDescription[] GetInheritedPermissions(Guid roleId);
        Role GetRole(Guid id);
        Role[] SearchRoles(string searchText);
        void CreateRole(string name);
        void DeleteRole(Guid id);
        void SaveRole(Role role);
    }
}
