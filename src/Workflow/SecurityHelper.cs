/*
 * Signs users in and out through a cookie; GetUserName gives null when the cookie is missing, when
 * Decrypt yields no ticket, or when the ticket has expired.
 */
using System.Web.Security;

namespace solbeBex.Service.Workflow
{
    /// <summary>
    /// Keeps who is signed in as a forms-authentication ticket in a cookie.
    /// </summary>
    public static class SecurityHelper
    {
        public static void SetTicket(string userName)
        {
            var ticket = FormsAuthentication.GetAuthCookie(userName, false).Value;
            ServerHelper.SetCookie(FormsAuthentication.FormsCookieName, ticket);
        }

        public static string GetUserName()
        {
            var value = ServerHelper.GetCookie(FormsAuthentication.FormsCookieName);
            if (value == null) return null;
            var ticket = FormsAuthentication.Decrypt(value);
            return ticket == null || ticket.Expired ? null : ticket.Name;
        }

        public static void RemoveTicket()
        {
            // SignOut sets an expired forms cookie on the current response itself, not through
            // ServerHelper.
            FormsAuthentication.SignOut();
        }
    }
}
