/*
 * Tests the add-in's connection to the report service through ServiceConnector against the
 * stand-in server: connecting and synchronizing the user, roles, organizations, admin flag and
 * capabilities, permission gating from the fetched capabilities matrix, administration of roles,
 * organizations and members with the user's own membership, and an unreachable server.
 */
using System;
using System.Linq;
using Ixvatro.Vivid;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.Vivid.Security;
using Xunit;

namespace IxvatroTests.Vivid.Service
{
    [Collection("Vivid")]
    public class ServiceConnectionTests : IDisposable
    {
        /// <summary>
        /// Fixed port, kept apart from the report tests' 18702 and from 18709, which the
        /// unreachable-server test expects to find closed.
        /// </summary>
        private const int Port = 18701;
        private readonly TestReportService _service = new TestReportService(Port);

        public void Dispose()
        {
            // Frees the port so the next test's service can take it.
            _service.Dispose();
        }

        [Fact]
        public void ConnectingSynchronizesUserRolesOrganizationsAdminFlagAndCapabilities()
        {
            Role admins = _service.Store.AddRole("Administrators");
            Role sales = _service.Store.AddRole("Sales");
            // The parent link is set in both directions; the check on Roles[1].Parent below
            // expects the connector to rebuild it as the very same Role object it lists first.
            sales.Parent = admins;
            admins.Children.Add(sales);
            Organization north = _service.Store.AddOrganization("North");
            _service.Store.AddOrganization("South");
            _service.Me.Roles.Add(admins);
            _service.Me.Organizations.Add(north);
            // A global deny on Publish; after connecting it should be the only entry in the static
            // matrix.
            _service.Store.Deny(_service.Me.UserName, new CapabilitiesAsset { CommandName = "Publish", GlobalDeny = true });

            ServiceConnector connector = _service.Connect();

            Assert.True(connector.Connected);
            Assert.Equal(@"CORP\ana", connector.ConnectedAs.UserName);
            Assert.Equal(new[] { "Administrators" }, connector.MyRoles.Select(r => r.Name));
            Assert.Equal(new[] { "Administrators", "Sales" }, connector.Roles.Select(r => r.Name));
            Assert.Same(connector.Roles[0], connector.Roles[1].Parent);
            Assert.Equal(new[] { "North" }, connector.MyOrganizations.Select(o => o.Name));
            Assert.Equal(2, connector.Organizations.Count);
            Assert.True(connector.IsAdmin());
            Assert.False(connector.IsSuperAnalyst());
            // Read from the static matrix, so it shows that connecting replaced whatever an
            // earlier test had left there.
            Assert.Equal("Publish", CapabilitiesManager.CapabilitiesMatrix.DeniedAssets.Single().CommandName);
        }

        [Fact]
        public void PermissionsFollowTheMatrixFetchedBySynchronization()
        {
            _service.Store.Deny(_service.Me.UserName, new CapabilitiesAsset { CommandName = "AddComment", ReportId = 7, SheetName = "Sales", Description = "Sales is read-only" });
            _service.Store.Deny(_service.Me.UserName, new CapabilitiesAsset { CommandName = "Publish", GlobalDeny = true, Description = "Publishing is off" });
            // Cells of a pivot table in another report deny nothing here.
            _service.Store.Deny(_service.Me.UserName, new CapabilitiesAsset { CommandName = "AddComment", ReportId = 8, SheetName = "Costs", PivotTableName = "Margins", CellRange = "$B$2:$C$9" });
            // The asset is scoped to report 7 and sheet "Sales", matching the first deny exactly.
            var onSales = new CapabilitiesAsset { ReportId = 7, SheetName = "Sales" };
            // Clearing the static matrix first shows that, before any synchronization, a request
            // yields Indeterminate rather than Granted or Denied.
            CapabilitiesManager.CapabilitiesMatrix = null;
            Assert.Equal(PermissionStatus.Indeterminate, CapabilitiesManager.RequestForPermission("AddComment", onSales).PermissionStatus);

            _service.Connect();

            PermissionResult denied = CapabilitiesManager.RequestForPermission("AddComment", onSales);
            Assert.Equal(PermissionStatus.Denied, denied.PermissionStatus);
            Assert.Equal("Sales is read-only", denied.Description);
            // The same report on a different sheet is granted, because the AddComment deny applies
            // only to sheet "Sales".
            Assert.Equal(PermissionStatus.Granted, CapabilitiesManager.RequestForPermission("AddComment", new CapabilitiesAsset { ReportId = 7, SheetName = "Costs" }).PermissionStatus);
            // A global deny applies to any asset and carries its own description.
            Assert.Equal("Publishing is off", CapabilitiesManager.RequestForPermission("Publish", onSales).Description);
        }

        [Fact]
        public void AdministrationChangesRolesOrganizationsAndMembersAndTheUserSeesTheirMembership()
        {
            _service.Store.AddRole("Sales");
            _service.Store.AddOrganization("North");
            ServiceConnector connector = _service.Connect();
            Role sales = connector.Roles.Single();
            Organization north = connector.Organizations.Single();

            // Members: the signed-in user, and a user found in the directory, joined as the
            // search dialog joins them; one is removed again.
            Assert.True(connector.AddUserToRole(connector.ConnectedAs, sales));
            Assert.True(connector.AddUserToOrganization(connector.ConnectedAs, north));
            Assert.True(connector.AddUserToRole(new User { UserName = @"CORP\ben", FirstName = "Ben", LastName = "Ch" }, sales));
            Assert.Equal(new[] { @"CORP\ana", @"CORP\ben" }, connector.GetUsersInRole(sales).Select(u => u.UserName));
            // Removes ben, who comes last in the two-user list checked just above.
            Assert.True(connector.RemoveUserFromRole(connector.GetUsersInRole(sales).Last(), sales));
            Assert.Equal(new[] { @"CORP\ana" }, connector.GetUsersInRole(sales).Select(u => u.UserName));
            // Syncing refreshes the signed-in user's own roles and organizations from the
            // memberships added above.
            connector.Sync();
            Assert.Equal(new[] { "Sales" }, connector.MyRoles.Select(r => r.Name));
            Assert.Equal(new[] { "North" }, connector.MyOrganizations.Select(o => o.Name));

            // Entities: added and removed in the connector's lists, then committed or cancelled.
            connector.Roles.Add(new Role { Name = "Roles2" });
            connector.Organizations.Remove(connector.Organizations.Single());
            // Update commits the added role and the removed organization. The organization added
            // after it is never committed, so the Sync that follows drops it, leaving the
            // organization lists empty.
            connector.Update();
            connector.Organizations.Add(new Organization { Name = "Organizations1" });
            connector.Sync();
            Assert.Equal(new[] { "Sales", "Roles2" }, connector.Roles.Select(r => r.Name));
            Assert.Empty(connector.Organizations);
            Assert.Empty(connector.MyOrganizations);
        }

        [Fact]
        public void AnUnreachableServerLeavesTheConnectorDisconnected()
        {
            // The connector is built while nothing listens on port 18709.
            ServiceConnector connector = TestReportService.MakeWhileServerOff(new Uri("http://127.0.0.1:18709/VividService"), () => new ServiceConnector());

            connector.ConnectClient(false);

            // The failed connection leaves the connector marked as disconnected, with no user and
            // an empty report list.
            Assert.False(connector.Connected);
            Assert.Null(connector.ConnectedAs);
            Assert.Empty(connector.Reports);
        }
    }
}
