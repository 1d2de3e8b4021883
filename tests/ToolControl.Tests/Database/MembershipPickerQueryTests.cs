/*
 * Every test starts from the people, group and profiles the constructor seeds. Each runs one grid
 * query on behalf of a viewing or granting employee and checks what the rows offer and show. Where
 * rows report choices back through a callback, it checks how often the callback fires. Filtering
 * on IDs of 7 and up keeps the rig's own employees out of the assertions.
 */
using System;
using System.Linq;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    //  The lists the admin client's membership and profile grids show: employee 7 holds "Lead" at the root, which may see
    //  employees and grant "Operator"; employee 8 holds "Operator" at the device and is in group 3
    public class MembershipPickerQueryTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        /// <summary>
        /// xUnit builds a new instance for each test, so this seeding runs before every test.
        /// </summary>
        public MembershipPickerQueryTests()
        {
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 1 });
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 8, LastName = "Kim", HomeLocationId = 1 });
            new GroupDb(mRig.Connection, false).Add(new WcfGroup { Id = 3, Name = "Crib", HomeLocationId = 1 });
            var profiles = new ProfileDb(mRig.Connection);
            profiles.Add(new WcfProfile { Id = 5, Name = "Lead", Permissions = new[] { new WcfPermission(Permissions.EmployeeInfoView, true) } });
            profiles.Add(new WcfProfile { Id = 6, Name = "Operator" });
            // Profile 5 may grant profile 6, and that is what employee 7 can hand out.
            mRig.Execute("INSERT INTO ProfilesGranting (GrantingProfileId, TargetProfileId) VALUES (5, 6)");
            mRig.Execute("INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId) VALUES (7, 1, 5), (8, 2, 6)");
            mRig.Execute("INSERT INTO Employees_Groups (EmployeeId, GroupId) VALUES (8, 3)");
        }

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void ProfilePicker_OffersWhatTheGranterMayGiveThere_AndShowsWhatEachHolds()
        {
            var pickers = new EmployeeLocationProfilesDb(mRig.Connection).GetEmployeesProfilePickerForLocation(2, 7).Where(p => p.ObjectId >= 7).OrderBy(p => p.ObjectId).ToList();

            // Each row offers -1 first and then profile 6, the profile that granter 7 may give.
            Assert.Equal(new[] { -1, 6 }, pickers[0].GrantableProfiles.Select(p => p.Id));
            // Employee 7 holds nothing at location 2 itself and shows -1, while employee 8 shows
            // the profile 6 it holds there.
            Assert.Equal((-1, 6), (pickers[0].SelectedProfile.Id, pickers[1].SelectedProfile.Id));
        }

        [Fact]
        public void GroupMembers_AreVisibleWhereTheViewerMaySeeEmployees()
        {
            var changed = 0;
            // Employee 7 is not in group 3 until IsMember is set below, which fires the callback
            // once. Employee 8 was already a member.
            var members = new EmployeesGroupsDb(mRig.Connection).GetEmployeeMembersWithDisplayForGroup(3, 7, true, () => changed++).Where(m => m.ObjectId >= 7).OrderBy(m => m.ObjectId).ToList();
            members[0].IsMember = true;

            Assert.True(members.All(m => m.IsVisible && m.IsMember));
            Assert.Equal(1, changed);
            // Viewed by employee 8, who has no EmployeeInfoView permission, employee 7's row is
            // hidden.
            Assert.False(new EmployeesGroupsDb(mRig.Connection).GetEmployeeMembersWithDisplayForGroup(3, 8, true).Single(m => m.ObjectId == 7).IsVisible);
        }

        [Fact]
        public void GroupLocationTree_OffersWhatTheGranterMayGive_ShowsWhatTheGroupHolds_AndCallsBackOnAChoice()
        {
            // The group now holds profile 6 at location 2, which the picker for that location
            // should show as selected.
            mRig.Execute("INSERT INTO Groups_Locations_Profiles (GroupId, LocationId, ProfileId) VALUES (3, 2, 6)");
            var changed = 0;
            var picker = new GroupsLocationsProfilesDb(mRig.Connection).GetLocationsTreeProfilePickerForGroup(3, 7, () => changed++).Single(p => p.Id == 2);

            Assert.Equal(new[] { -1, 6 }, picker.GrantableProfiles.Select(p => p.Id));
            Assert.Equal(6, picker.SelectedProfile.Id);
            // Choosing -1 through the setter fires the callback once.
            picker.SelectedProfile = picker.GrantableProfiles[0];
            Assert.Equal(1, changed);
        }

        [Fact]
        public void ResponsibleEmployeeChoices_HoldAProfileThereOrAbove_OwnOrThroughAGroup()
        {
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 9, LastName = "Ng", HomeLocationId = 1 });
            // Employee 9 reaches location 2 only through group 3's profile 6.
            mRig.Execute("INSERT INTO Employees_Groups (EmployeeId, GroupId) VALUES (9, 3); INSERT INTO Groups_Locations_Profiles (GroupId, LocationId, ProfileId) VALUES (3, 2, 6)");
            var db = new EmployeeDb(mRig.Connection);

            // At location 2, employee 7 qualifies through the root grant above it, 8 directly and
            // 9 through the group.
            Assert.Equal(new[] { 7, 8, 9 }, db.GetEmployeesNameIdWithProfileForLocation(2).Select(e => e.Id).Where(id => id >= 7).OrderBy(id => id));
            // At the root only employee 7 qualifies, because the other grants sit below it at
            // location 2.
            Assert.Equal(new[] { 7 }, db.GetEmployeesNameIdWithProfileForLocation(1).Select(e => e.Id).Where(id => id >= 7));
        }

        [Fact]
        public void EmployeeEditorRefusesABadgeOrUserNameAnotherEmployeeHolds()
        {
            mRig.Execute("INSERT INTO Badges (EmployeeId, Badge, Temporary) VALUES (8, 'B-8', 0); UPDATE Employees SET UserName = 'kim' WHERE ID = 8");

            // Employee 8 may keep its own badge. The same badge entered for employee 7 fails and
            // names 8 as the holder.
            Assert.True(WcfEmployeeValidator.ValidateBadge("B-8", 8, mRig.Connection, false, out _));
            Assert.False(WcfEmployeeValidator.ValidateBadge("B-8", 7, mRig.Connection, false, out ValidationError error));
            Assert.Equal((FieldTypes.Badge, 8), (error.Field, error.UniqueOwnerId));
            // User names are checked the same way, and the out variable error is reused for this
            // check.
            Assert.False(WcfEmployeeValidator.ValidateUserName("kim", 7, mRig.Connection, false, out error));
            Assert.Equal(FieldTypes.UserName, error.Field);
        }
    }
}
