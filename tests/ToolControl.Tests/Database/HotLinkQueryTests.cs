/*
 * Runs the lookups behind device jump targets and courier selection on the rig's database. These
 * are the master tool of a tool, the count of tools out from a device, and whether an active lab
 * system location exists. The last is the set of employees who hold a permission at every location
 * in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    //  The queries the admin client's hot-link menu and mass tool delivery rest on
    public class HotLinkQueryTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void DeviceJumpTargets_MasterToolOfItsTool_ToolsOut_LabSystemPresence()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            // The second argument is the master tool, so tool 11 uses master tool 10 and reports
            // part number P10.
            mRig.AddTool(11, 10, IssueBehavior.Durable);
            new IssuedToolDb(mRig.Connection).Add(new WcfIssuedTool { ToolId = 11, LoggingToolId = 11, EmployeeId = 1, IssuedTime = DateTime.UtcNow, Quantity = 1 });

            Assert.Equal("P10", new WcfMasterToolGetter(mRig.Connection, null).GetByToolId(11).PartNumber);
            Assert.Equal(1, new IssuedToolDb(mRig.Connection).GetCountOfIssuedAndManagedOutFromDevice(2));
            // The one issued tool counts for device 2, and device 1 has none.
            Assert.Equal(0, new IssuedToolDb(mRig.Connection).GetCountOfIssuedAndManagedOutFromDevice(1));
            Assert.False(new LocationDb(mRig.Connection).HasActiveLocationType(LocationTypes.LabSystem));
        }

        [Fact]
        public void DeliveryEmployees_HoldThePermissionAtEveryLocation_AndAreActive()
        {
            var employees = new EmployeeDb(mRig.Connection);
            employees.Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 1 });
            employees.Add(new WcfEmployee { Id = 8, LastName = "Kim", HomeLocationId = 1 });
            employees.Add(new WcfEmployee { Id = 9, LastName = "Ray", HomeLocationId = 1, Deactivated = true });
            new ProfileDb(mRig.Connection).Add(new WcfProfile { Id = 5, Name = "Courier", Permissions = new[] { new WcfPermission(Permissions.CanCruise, true) } });
            // Employee 7 holds the profile at location 1, employee 8 only at 2, and employee 9 is
            // deactivated. Only 7 is expected for locations 1 and 2 together, so the grant at 1
            // covers location 2 below it.
            mRig.Execute("INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId) VALUES (7, 1, 5), (8, 2, 5), (9, 1, 5)");

            var couriers = new WcfEmployeeGetter(mRig.Connection).FilterByPermissionAtAllLocations(Permissions.CanCruise, new List<int> { 1, 2 });

            Assert.Equal(new[] { 7 }, couriers.Select(e => e.Id));
        }
    }
}
