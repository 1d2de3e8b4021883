/*
 * Checks the lookup of an employee by badge, including temporary badges that have an end time. It
 * also checks the permission set combined from an employee's own profiles and its groups'
 * profiles, at a location and the locations above it.
 */
using System;
using System.Linq;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    //  The queries a device's log in rests on (LogInPermissionCheckerDb): the badge's employee, the employee's permissions there
    public class LogInQueryTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void Badge_FindsItsActiveEmployee_ATemporaryOneUntilItsEnd()
        {
            var employees = new EmployeeDb(mRig.Connection);
            // Employee 7's temporary badge ends an hour from now and employee 8's ended an hour
            // ago, so only T7 still resolves.
            employees.Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 1, Badge = "B7", TemporaryBadge = new WcfTemporaryBadge { Badge = "T7", EndTime = DateTime.UtcNow.AddHours(1) } });
            employees.Add(new WcfEmployee { Id = 8, LastName = "Kim", HomeLocationId = 1, TemporaryBadge = new WcfTemporaryBadge { Badge = "T8", EndTime = DateTime.UtcNow.AddHours(-1) } });

            // The lowercase b7 finds badge B7, so the lookup is expected to ignore case.
            Assert.Equal(7, employees.GetByBadge("b7").Id);
            Assert.Equal(7, employees.GetByBadge("T7").Id);
            Assert.Null(employees.GetByBadge("T8"));
            // A badge that nobody holds yields null rather than an error.
            Assert.Null(employees.GetByBadge("B9"));
        }

        [Fact]
        public void CombinedPermissions_AreThoseOfTheEmployeesAndItsGroupsProfiles_AtTheLocationOrAbove()
        {
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 1 });
            new GroupDb(mRig.Connection, false).Add(new WcfGroup { Id = 3, Name = "Crib", HomeLocationId = 1 });
            var profiles = new ProfileDb(mRig.Connection);
            profiles.Add(new WcfProfile { Id = 5, Name = "Device user", Permissions = new[] { new WcfPermission(Permissions.AccessDevice, true) } });
            profiles.Add(new WcfProfile { Id = 6, Name = "Technician", Permissions = new[] { new WcfPermission(Permissions.Diagnostics, true) } });
            mRig.Execute("INSERT INTO Employees_Groups (EmployeeId, GroupId) VALUES (7, 3)");
            mRig.Execute("INSERT INTO Groups_Locations_Profiles (GroupId, LocationId, ProfileId) VALUES (3, 1, 5)");
            // The group grants AccessDevice at root 1, and the employee's own profile grants
            // Diagnostics only at device 2.
            mRig.Execute("INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId) VALUES (7, 2, 6)");

            WcfEmployeePermissions atDevice = profiles.GetEmployeeCombinedPermissions(7, 2);
            // The result converts to a bool array indexed by permission value, as this assignment
            // shows.
            bool[] atRoot = profiles.GetEmployeeCombinedPermissions(7, 1);

            Assert.True(atDevice[(int)Permissions.AccessDevice] && atDevice[(int)Permissions.Diagnostics]);
            // At the root only the group's AccessDevice is set; the Diagnostics grant at 2 does
            // not reach up.
            Assert.Equal(new[] { (int)Permissions.AccessDevice }, Enumerable.Range(0, atRoot.Length).Where(p => atRoot[p]));
        }
    }
}
