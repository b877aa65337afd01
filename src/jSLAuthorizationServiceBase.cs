/*
 * WCF service base for sign-in and role administration. It delegates to one ISecurityManager held
 * in a static field and shared by every instance, and InitializeSecurity must set that manager
 * before any operation runs. Optional features are found by casting the manager to
 * IPermissionDescriptionProvider, IEnumDescriptionProvider, IPasswordManager or
 * ISuperVisorManager. Where a cast fails, the operation throws NotSupportedException, or returns
 * an empty array for the two description lists. The signed-in user is kept in a ticket managed by
 * SecurityHelper, and the role operations first check permission 1000 for that user.
 */
namespace solbeBex.Service
{
    using System;

    using solbeBex.Service.Security;
    using solbeBex.Service.Workflow;

    using System.ServiceModel.Activation;
    using System.ServiceModel;

    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceContract(Namespace = "")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class jSLAuthorizationServiceBase
    {
        /// <summary>
        /// Static, so one call to InitializeSecurity configures all service instances. Until then,
        /// direct calls through it throw NullReferenceException, while the optional-feature
        /// properties simply return null.
        /// </summary>
        private static ISecurityManager _securityManager;
        static IPermissionDescriptionProvider PermissionDescriptionProvider
        {
            get
            {
                return _securityManager as IPermissionDescriptionProvider;
            }
        }
        static IEnumDescriptionProvider EnumDescriptionProvider
        {
            get
            {
                return _securityManager as IEnumDescriptionProvider;
            }
        }
        IPasswordManager PasswordManager
        {
            get
            {
                return _securityManager as IPasswordManager;
            }
        }
        public static EnumDescription[] EnumDescriptions
        {
            get 
            {
                if (EnumDescriptionProvider != null)
                    return EnumDescriptionProvider.GetAllEnumDescriptions();
                throw new NotSupportedException("Provided ISecurityManager does not implement IEnumDescriptionProvider");
            }
        }
        public static PermissionDescription[] PermissionDescriptions
        {
            get
            {
                if (PermissionDescriptionProvider != null)
                    return PermissionDescriptionProvider.GetAllPermissionDescriptions();
                throw new NotSupportedException("Provided ISecurityManager does not implement IPermissionDescriptionProvider");
            }
        }
        /// <summary>
        /// Replaces the manager for every instance at once, so later requests all use the new one.
        /// </summary>
        public static void InitializeSecurity (ISecurityManager securityManager)
        {
            _securityManager = securityManager;            
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public Guid Authorize(string loginName, string password)
        {
            // A null user means the manager rejected the login and password.
            var user = _securityManager.Authorize(loginName, password);

            if (user == null)
                jWorkflowException.ThrowNew("Ошибка авторизации");

            // The session ticket is set before RemeberCode is checked, so a missing code still
            // leaves the user signed in even though the call throws.
            AuthorizeUser(user.Login);
            if (!user.RemeberCode.HasValue)
                throw new InvalidProgramException("You must always set RememberCode when authorizing");
            // The returned code can later be passed to AuthorizeByCode to sign in without a
            // password.
            return user.RemeberCode.Value;
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public void AuthorizeByCode(Guid code)
        {
            // An unknown code returns silently with no ticket set. The caller learns the outcome
            // only from a later call such as GetUserName.
            var user = _securityManager.AuthorizeByCode(code);
            if (user != null)
            {
                AuthorizeUser(user.Login);
            }
        }
        protected void AuthorizeUser(string userName)
        {
            AuthorizeUserAtThisSession(userName);
        }
        public static void AuthorizeUserAtThisSession (string userName)
        {
            SecurityHelper.SetTicket(userName);
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public void DiagnosticSecurity()
        {
            // Hands a fixed message to jWorkflowException.ThrowNew and does nothing else.
            jWorkflowException.ThrowNew("Test Succeded");
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public Int32[] GetPermissionSet()
        {
            // Passes the ticket's user name as is; what comes back for a signed-out caller depends
            // on the manager.
            return _securityManager.GetPermissionSet(SecurityHelper.GetUserName());
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public void ChangeCurrentUserPassword(string oldPwd, string newPwd)
        {
            string userName = SecurityHelper.GetUserName();

            if (string.IsNullOrEmpty(userName))
                throw new InvalidOperationException("Для смены пароля необходимо быть авторизованным");

            if (PasswordManager != null)
            {
                PasswordManager.ChangeCurrentUserPassword(userName, oldPwd, newPwd);
                return;
            }
            throw new NotSupportedException("Provided ISecurityManager does not implement IPasswordManager");
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public EnumDescription[] GetEnumDescriptions()
        {
            try
            {
                // Returns an empty array when the manager lacks IEnumDescriptionProvider, rather
                // than faulting as the static property does.
                return EnumDescriptions;
            }
            catch (NotSupportedException)
            {
                return new EnumDescription[0];
            }
        }
        [OperationContract, FaultContract(typeof(System.Security.SecurityException))]
        public User GetCurrentUser()
        {
            string userName = SecurityHelper.GetUserName();

            if (string.IsNullOrEmpty(userName))
                throw new InvalidOperationException("Cannot access current user information while he's logged off");

            return _securityManager.GetUser(userName);

        }
        [OperationContract, FaultContract(typeof(System.Security.SecurityException))]
        public string GetUserName() 
        {
            return GetCurrentUserName();
        }
        public static string GetCurrentUserName()
        {
            return SecurityHelper.GetUserName();
        }
        [OperationContract, FaultContract(typeof(System.Security.SecurityException))]
        public void Logout() 
        {
            SecurityHelper.RemoveTicket();
        }
        [OperationContract]
        public void GetAnonymousTicket()
        {
            System.Web.HttpContext.Current.Response.Cookies.Add(new System.Web.HttpCookie("ValidAccess")
            {
                Expires = DateTime.Now.AddMinutes(1),
                HttpOnly = true,
                Value = "Accessed"
            });
        }
        [OperationContract]
        public bool IsAnonymous() 
        {
            var cookie = System.Web.HttpContext.Current.Request.Cookies.Get("ValidAccess");
            if (cookie == null)
                return false;
            
            // Both sides are upper-cased, so "accessed" in any letter case counts. The cookie set
            // by GetAnonymousTicket lasts one minute.
            return cookie.Value.ToUpper() == "Accessed".ToUpper();
        }
        public static byte[] GetPasswordHash(string password)
        {
            byte[] tmp;
            using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                tmp = md5.ComputeHash(System.Text.Encoding.UTF7.GetBytes(password));
            byte[] ret = new byte[100];
            tmp.CopyTo(ret, 0);
            return ret;
        }
        public static bool HasPermission(int permission)
        {
            return DoesUserHavePermission(GetCurrentUserName(), permission);
        }
        public static bool DoesUserHavePermission(string login, int permission)
        {
            return _securityManager.IsUserHasPermission(login, permission);
        }
        public static void CheckHasPermission(int permission, string faultText)
        {
            if (!HasPermission(permission))
                jWorkflowException.ThrowNew(string.Format(faultText, jSLAuthorizationServiceEx.ToPermissionDescription(permission)));
        }

        

        ISuperVisorManager SuperVisorManager
        {
            get
            {
                return _securityManager as ISuperVisorManager;
            }
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public PermissionDescription[] GetInheritedPermissions(Guid roleId) 
        {
            // Permission is checked before the capability, so a caller without permission 1000
            // gets the permission fault even when the manager lacks ISuperVisorManager.
            CheckHasPermission(1000, "Нет права {0}");

            if (SuperVisorManager != null)
                return SuperVisorManager.GetInheritedPermissions(roleId);
            // The helper returns the exception instead of throwing it, so this throw is what ends
            // the call.
            throw SuperVisorManagerNotImplemented();
        }

        static NotSupportedException SuperVisorManagerNotImplemented()
        {
            return new NotSupportedException("Provided ISecurityManager does not implement ISuperVisorManager");
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public PermissionDescription[] GetAllPermissions() 
        {
            CheckHasPermission(1000, "Нет права {0}");

            try
            {
                // As in GetEnumDescriptions, an unsupported provider yields an empty list, but
                // only after the permission check passes.
                return PermissionDescriptions;
            }
            catch (NotSupportedException)
            {
                return new PermissionDescription[0];
            }
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public Role GetRole(Guid id) 
        {
            CheckHasPermission(1000, "Нет права {0}");

            // A null SuperVisorManager means the configured manager does not implement
            // ISuperVisorManager, and the call ends with NotSupportedException.
            if (SuperVisorManager == null) throw SuperVisorManagerNotImplemented();
            return SuperVisorManager.GetRole(id);
        }

        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public Role[] SearchRoles(string searchText) 
        {
            CheckHasPermission(1000, "Нет права {0}");

            if (SuperVisorManager == null) throw SuperVisorManagerNotImplemented();
            return SuperVisorManager.SearchRoles(searchText);
        }

        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public void CreateRole(string name) 
        {
            CheckHasPermission(1000, "Нет права {0}");

            if (SuperVisorManager == null) throw SuperVisorManagerNotImplemented();
            SuperVisorManager.CreateRole(name);
        }
        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public void DeleteRole(Guid id)
        {
            CheckHasPermission(1000, "Нет права {0}");

            if (SuperVisorManager == null) throw SuperVisorManagerNotImplemented();
            SuperVisorManager.DeleteRole(id);
        }

        [OperationContract, FaultContract(typeof(jWorkflowException))]
        public void SaveRole(Role role)
        {
            CheckHasPermission(1000, "Нет права {0}");

            if (SuperVisorManager == null) throw SuperVisorManagerNotImplemented();
            SuperVisorManager.SaveRole(role);
        }
    }
}
