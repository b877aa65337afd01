/*
 * Drives the host's text command interface. Each test makes a new Program and a new current
 * request, then sends commands either as a batch through Run or one at a time through Request. The
 * tests check that the ticket cookie from one command reaches the next, that logout and permission
 * rules show in the serialized replies, and that faults come back as text starting with "Fault: ".
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using solbeBex.Service.Host;
using Xunit;

namespace solbeBex.Service.Tests
{
    /// <summary>
    /// The service's operations as the host hands requests to them, with the cookies carried between requests.
    /// </summary>
    public class ServiceTests
    {
        readonly Program _host = new Program();

        public ServiceTests()
        {
            Fixture.NewRequest();
        }

        [Fact]
        public void RequestLoop_CarriesTheTicketToTheNextRequest()
        {
            var output = new StringWriter();
            // Run reads one command per line and writes one reply line for each. An account named
            // admin with password admin must exist in the database.
            _host.Run(new StringReader("Authorize admin admin\nGetUserName\n"), output);
            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The first reply holds the ticket Guid from Authorize. The second shows that the next
            // request was authorized by that ticket.
            Assert.Contains("<guid", lines[0]);
            Assert.Contains(">admin</string>", lines[1]);
        }

        [Fact]
        public void Ticket_RoundTrip_EndsWithLogout()
        {
            var login = Fixture.NewUser("secret", null);
            _host.Request("Authorize " + login + " secret");
            Assert.Contains(">" + login + "</string>", _host.Request("GetUserName"));
            Assert.Contains("<Login>" + login + "</Login>", _host.Request("GetCurrentUser"));
            Assert.Equal("OK", _host.Request("Logout"));
            // After Logout, the user name serializes as nil and the permission set as an empty
            // array element.
            Assert.Contains("i:nil=\"true\"", _host.Request("GetUserName"));
            Assert.EndsWith("/Arrays\" />", _host.Request("GetPermissionSet"));
            Assert.Equal("Fault: Cannot access current user information while he's logged off", _host.Request("GetCurrentUser"));
        }

        [Fact]
        public void RoleAdministration_IsRefusedWithoutPermission1000()
        {
            // The role exists but has no permissions, so both role operations are refused with a
            // message naming the description of permission 1000.
            _host.Request("Authorize " + Fixture.NewUser("secret", Fixture.NewRole("no rights")) + " secret");
            Assert.Equal("Fault: Нет права Администрирование ролей", _host.Request("SearchRoles a"));
            Assert.Equal("Fault: Нет права Администрирование ролей", _host.Request("CreateRole a"));
        }

        [Fact]
        public void DiagnosticSecurity_FaultsAndSetsLastErrorCookie()
        {
            var context = Fixture.NewRequest();
            Assert.Equal("Test Succeded", Assert.Throws<System.ServiceModel.FaultException<Workflow.jWorkflowException>>(
                () => new jSLAuthorizationServiceBase().DiagnosticSecurity()).Message);
            // The cookie value is bytes written as decimal numbers separated by '|'.
            // RemoveEmptyEntries drops the empty piece after the last '|' before the bytes are
            // parsed and decoded as UTF-8.
            var bytes = context.Response.Cookies["LastError"].Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(byte.Parse);
            var text = Encoding.UTF8.GetString(bytes.ToArray());
            Assert.StartsWith("idis", text);
            Assert.EndsWith("Test Succeded", text);
        }

        [Fact]
        public void IsAnonymous_ReadsTheTicketFromTheNextRequest()
        {
            Assert.Contains(">false<", _host.Request("IsAnonymous"));
            // The ticket set by GetAnonymousTicket is read only by the next request, and the
            // repeated call shows that it stays.
            _host.Request("GetAnonymousTicket");
            Assert.Contains(">true<", _host.Request("IsAnonymous"));
            Assert.Contains(">true<", _host.Request("IsAnonymous"));
        }
    }
}
