/*
 * Issues tools at two work locations and checks the dashboard counts that
 * IssuedToolTempDb.ExecuteAction hands to its callback. These are the totals over the whole
 * system, the rows per work location and the rows per device. Both tests seed the same data
 * through IssueAtTwoWorkLocations. The second test then marks the overdue status as hidden and
 * filters on one work location, to show how the alert and managed-out-of-box counts move. xUnit
 * builds a new instance for each test, so each test gets its own rig.
 */
using System;
using System.Linq;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class DashboardQueryTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("TC000042");

        public void Dispose() => mRig.Dispose();

        /// <summary>
        /// Adds a durable tool whose master tool has the same ID, then issues one of it to the
        /// employee at the work location. The tool is added first, so the issued row has a tool to
        /// refer to.
        /// </summary>
        private void Issue(int toolId, int employeeId, int workLocationId)
        {
            mRig.AddTool(toolId, toolId, IssueBehavior.Durable);
            new IssuedToolDb(mRig.Connection).Add(new WcfIssuedTool { ToolId = toolId, LoggingToolId = toolId, EmployeeId = employeeId, LocationId = workLocationId, IssuedTime = DateTime.UtcNow, Quantity = 1 });
        }

        /// <summary>
        /// Tools 20, 21 issued at work location 10 (employees 1, 7), 22-24 at 11 (employee 8), 22 overdue; all from device 2
        /// </summary>
        private void IssueAtTwoWorkLocations()
        {
            foreach (var id in new[] { 10, 11 })
            {
                mRig.AddLocation(id, LocationTypes.WorkLocation, 1, "W" + id);
            }
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 1 });
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 8, LastName = "Kim", HomeLocationId = 1 });
            Issue(20, 1, 10);
            Issue(21, 7, 10);
            Issue(22, 8, 11);
            Issue(23, 8, 11);
            Issue(24, 8, 11);
            // Only tool 22 gets the overdue status, so it is the single alert that the counts
            // below expect.
            mRig.Execute($"INSERT INTO ToolStatus (ToolID, StatusID, DateApplied) VALUES (22, {(int)ToolStatuses.Overdue}, '2024-01-01')");
        }

        [Fact]
        public void SystemStatusAndWorkLocationListCountTheToolsIssuedAtEachWorkLocation()
        {
            IssueAtTwoWorkLocations();

            SystemStatusDataDisplay status = null;
            IssuedToolTempDb.ExecuteAction(mRig.ConnectionString, 1, (connection, db) =>
            {
                status = db.GetTotalSystemStatusDisplay();
                var rows = db.GetWorkLocationStatusList(1);
                // Location 11 is expected first, with three tools, one user (employee 8) and the
                // overdue alert. Location 10 follows with two tools and two users (employees 1 and
                // 7). Each row has one issuing device.
                Assert.Equal(new[] { (11, 3, 1, 1, 1), (10, 2, 2, 0, 1) },
                    rows.Select(r => (r.ObjectId, r.IssuedCount, r.IssuedUsersCount, r.AlertCount, r.IssuedFromDevicesCount)));
                // All five tools were issued from device 2 to the three employees 1, 7 and 8, so
                // device 2 is the only device row.
                Assert.Equal(new[] { (2, 5, 3, 1) }, db.GetDeviceStatusList(1).Select(r => (r.ObjectId, r.IssuedCount, r.IssuedUsersCount, r.AlertCount)));
            });

            // status is assigned inside the callback and checked after it returns. None of the
            // five tools counts as managed out of box until the overdue status is hidden.
            Assert.Equal((5, 3, 1, 1, 0), (status.ToolsIssued, status.UsersWithIssued, status.DevicesWithIssued, status.ToolsIssuedAlerts, status.ToolsIssuedManagedOutOfBox));
        }

        [Fact]
        public void FilteredOnAWorkLocationOnlyItsToolsCountAndManagedOutOfBoxToolsCountApart()
        {
            IssueAtTwoWorkLocations();
            // With overdue tools hidden, tool 22 still counts as one filtered alert but also as
            // managed out of box. The work location rows below show no alert for it.
            mRig.Execute($"UPDATE StatusTypes SET HideIssuedTool = 1 WHERE ID = {(int)ToolStatuses.Overdue}");

            // The second argument selects work location 11, so only tools 22 to 24 count in the
            // filtered totals.
            IssuedToolTempDb.ExecuteAction(mRig.ConnectionString, 11, (connection, db) =>
            {
                var status = db.GetFilteredSystemStatusDisplay();
                Assert.Equal((3, 1, 1), (status.ToolsIssued, status.ToolsIssuedAlerts, status.ToolsIssuedManagedOutOfBox));
                // The per-work-location list still reports both locations with their full issued
                // counts, 3 and 2.
                Assert.Equal(new[] { (11, 0, 3), (10, 0, 2) }, db.GetWorkLocationStatusList(1).Select(r => (r.ObjectId, r.AlertCount, r.IssuedCount)));
            });
        }
    }
}
