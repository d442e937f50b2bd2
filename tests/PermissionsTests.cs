using System;
using QuaneRen.MP2003.Documents.Domain;
using QuaneRen.MP2003.Documents.Services;
using QuaneRen.MP2003.Globals.UserPermission;
using Xunit;

namespace QuaneRen.MP2003.Documents.Tests
{
    /// <summary>Permission rules: the static and the preloaded CheckPermission overloads.</summary>
    public class PermissionsTests : SessionOwner, IClassFixture<DatabaseFixture>
    {
        public PermissionsTests(DatabaseFixture db)
        {
            // Profile 2 (user 5) may only create invoices.
            db.Sql("INSERT INTO SAUSERPVG VALUES (1, 2, 1) ON CONFLICT DO NOTHING");
        }

        /// <summary>
        /// The six checks for one user, in the order: static by object, by firm, by area, then
        /// the same three on the permissions loaded for the user.
        /// </summary>
        private static bool[] Check(Session session, int firmID, int sareaID, PermissionObject obj, Permission permission)
        {
            User user = session.CurUser;
            Firm firm = Firm.Load(firmID, session);
            SArea area = SArea.Load(sareaID, session);
            Permissions loaded = Permissions.LoadAllPermissions(user, session);
            return new[]
            {
                Permissions.CheckPermission(user, obj, permission, session),
                Permissions.CheckPermission(user, firm, obj, permission, session),
                Permissions.CheckPermission(user, area, obj, permission, session),
                loaded.CheckPermission(obj, permission),
                loaded.CheckPermission(firm, obj, permission),
                loaded.CheckPermission(area, obj, permission),
            };
        }

        private static bool[] All(bool value)
        {
            return new[] { value, value, value, value, value, value };
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        public void GuestsAndInactiveUsersAreRefusedEverything(int userID)
        {
            // Profile 1 holds every right, yet the user flags decide first.
            Assert.Equal(All(false), Check(Open(userID), 1, 10, PermissionObject.Invoice, Permission.Create));
        }

        [Fact]
        public void SystemUserIsAllowedWithoutRights()
        {
            Session system = Open();
            Assert.Equal(All(true), Check(system, 2, 20, PermissionObject.ExpenditureTask, Permission.TaskManagment));
        }

        [Fact]
        public void RightsFollowTheProfileBits()
        {
            Assert.Equal(All(true), Check(Open(1), 2, 20, PermissionObject.CashOutOrder, Permission.Close));
            // Without area control the firm and area of user 5 do not matter.
            Session user5 = Open(5);
            Assert.Equal(All(true), Check(user5, 2, 20, PermissionObject.Invoice, Permission.Create));
            Assert.Equal(All(true), Check(user5, 1, 10, PermissionObject.Invoice, Permission.Create | Permission.Edit));
            Assert.Equal(All(false), Check(user5, 1, 10, PermissionObject.Invoice, Permission.Edit));
            Assert.Equal(All(false), Check(user5, 1, 10, PermissionObject.Inventory, Permission.Create));
        }

        [Fact]
        public void AreaControlNeedsAnAreaOfTheUser()
        {
            // User 4 works in area 20 of firm 2 only.
            Session user4 = Open(4);
            Assert.Equal(All(true), Check(user4, 2, 20, PermissionObject.Invoice, Permission.Create));
            Assert.Equal(new[] { true, false, false, true, false, false }, Check(user4, 1, 10, PermissionObject.Invoice, Permission.Create));
            // Firm 1 and area 20: the firm check fails, the area check passes.
            Assert.Equal(new[] { true, false, true, true, false, true }, Check(user4, 1, 20, PermissionObject.Invoice, Permission.Create));
        }
    }
}
