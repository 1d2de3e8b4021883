/*
 * Checks the permission, group and employee queries used by the admin screens against a database
 * built by UpdateRig. Permissions come from profiles, held at a location either directly by an
 * employee or through a group. The group and employee lookups return rows homed at a location or
 * below it, and the tests rely on location 2 lying under location 1.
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
    //  The queries the admin client's manager screens rest on
    public class AdminClientQueryTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so every test
        /// starts from its own rig.
        /// </summary>
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void Permission_HeldAtAnyLocation_DirectlyOrThroughAGroup()
        {
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 1 });
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 8, LastName = "Kim", HomeLocationId = 1 });
            new GroupDb(mRig.Connection, false).Add(new WcfGroup { Id = 3, Name = "Crib", HomeLocationId = 1 });
            new ProfileDb(mRig.Connection).Add(new WcfProfile { Id = 5, Name = "Reports", Permissions = new[] { new WcfPermission(Permissions.SelectionTable, true) } });
            mRig.Execute("INSERT INTO Employees_Groups (EmployeeId, GroupId) VALUES (8, 3)");
            mRig.Execute("INSERT INTO Groups_Locations_Profiles (GroupId, LocationId, ProfileId) VALUES (3, 2, 5)");
            var tree = new LocationTreeDb(mRig.Connection);

            // Employee 7 has no profile anywhere yet. After the direct grant at location 2, the
            // check passes even though the employee is homed at 1.
            Assert.False(tree.PermissionCheck(7, Permissions.SelectionTable));
            mRig.Execute("INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId) VALUES (7, 2, 5)");
            Assert.True(tree.PermissionCheck(7, Permissions.SelectionTable));
            // Employee 8 holds the permission only through group 3's profile 5 at location 2.
            Assert.True(tree.PermissionCheck(8, Permissions.SelectionTable));
            // Profile 5 lists only SelectionTable, so other permissions stay denied.
            Assert.False(tree.PermissionCheck(8, Permissions.Diagnostics));
        }

        [Fact]
        public void Groups_AreThoseHomedAtTheLocationOrUnderIt()
        {
            var groups = new GroupDb(mRig.Connection, false);
            groups.Add(new WcfGroup { Id = 3, Name = "Crib", HomeLocationId = 1 });
            groups.Add(new WcfGroup { Id = 4, Name = "Box", HomeLocationId = 2 });
            var getter = new WcfGroupGetter(mRig.Connection);

            Assert.Equal(new[] { 3, 4 }, getter.FilterByHomeLocationAncestor(1).Select(g => g.Id).OrderBy(id => id));
            Assert.Equal(new[] { 4 }, getter.FilterByHomeLocationAncestor(2).Select(g => g.Id));
            // Group 3 is homed at 1, above location 2, so it is not found from 2; group 4, homed
            // at 2, is found from 1.
            Assert.Null(getter.GetByIdAndHomeLocationAncestor(3, 2));
            Assert.Equal("Box", getter.GetByIdAndHomeLocationAncestor(4, 1).Name);
        }

        [Fact]
        public void Employees_AreThoseHomedAtTheLocationOrUnderIt()
        {
            var employees = new EmployeeDb(mRig.Connection);
            employees.Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 2 });
            employees.Add(new WcfEmployee { Id = 8, LastName = "Kim", HomeLocationId = 1 });

            Assert.Equal(new[] { 7 }, employees.GetEmployeesForLocation(2).Select(e => e.Id));
            // Superset lets the result hold other employees homed under location 1 besides 7 and
            // 8.
            Assert.Superset(new HashSet<int> { 7, 8 }, employees.GetEmployeesForLocation(1).Select(e => e.Id).ToHashSet());
            // Employee 8 is homed at 1, which is not under location 2, so the lookup gives null.
            Assert.Null(employees.GetEmployeeForLocation(8, 2));
            Assert.Equal("Lee", employees.GetEmployeeForLocation(7, 1).LastName);
        }
    }
}
