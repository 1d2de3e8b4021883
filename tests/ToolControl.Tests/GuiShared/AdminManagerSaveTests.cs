/*
 * Checks that saving each admin manager's update through its GUI updater leaves the expected rows
 * in the rig's database, reading them back with SQL scalars or the getters the screens list from.
 * Each test builds a Wcf update, hands a GuiUpdater around it to the rig's Save, and then reads
 * the result. Several tests save the same object again to exercise a change, move, deactivation or
 * delete. Tests that pass mEvents to Save subscribe to the matching update event first, so
 * mAnnounced records the ids each save announced, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.EventAggregator;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  What the admin client's manager screens write to their database once the service has taken a save, and read back for their lists
    public class AdminManagerSaveTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own rig, released in
        /// Dispose.
        /// </summary>
        private readonly UpdateRig mRig = new UpdateRig();
        private readonly EventManager mEvents = new EventManager();
        /// <summary>
        /// Ids published by whichever update event a test subscribes to; it stays empty in tests
        /// that never subscribe.
        /// </summary>
        private readonly List<int> mAnnounced = new List<int>();

        public void Dispose() => mRig.Dispose();

        private static WcfCustomText Text(string text) => new WcfCustomText(text);

        /// <summary>
        /// Saves a location of the given type under parentId and passes mEvents, so a subscribed
        /// LocationUpdateEvent hears the saved id; saving an existing id with a new parent moves
        /// it.
        /// </summary>
        private void SaveLocation(int id, LocationTypes type, string name, int parentId)
        {
            mRig.Save(new LocationGuiUpdater(new WcfLocationUpdate { Location = new WcfLocation(type) { Id = id, Name = name }, ParentId = parentId }, false, null), mEvents);
        }

        //  A location added under another, and a work location moved from one to another, take their place in the tree under the root
        [Fact]
        public void LocationsAddedAndMoved_HangWhereTheyWereSavedInTheTree()
        {
            // Subscribed before any save so all four saves are recorded.
            mEvents.GetEvent<LocationUpdateEvent>().Subscribe(mAnnounced.Add);

            SaveLocation(10, LocationTypes.OrgLocation, "Plant", 1);
            SaveLocation(11, LocationTypes.OrgLocation, "Bay", 10);
            SaveLocation(12, LocationTypes.WorkLocation, "Bench", 10);
            // Id 12 again, now under 11: this save moves Bench from Plant to Bay instead of adding
            // a second row, as the parent checks below show.
            SaveLocation(12, LocationTypes.WorkLocation, "Bench", 11);

            var treeDb = new LocationTreeDb(mRig.Connection);
            var tree = treeDb.GetLocationTreeDisplay(1);
            var root = tree.Single(l => l.Id == 1);
            // The root lists itself as its own parent.
            Assert.Equal(root.Id, root.ParentId);
            Assert.Equal((10, 11), (tree.Single(l => l.Id == 11).ParentId, tree.Single(l => l.Id == 12).ParentId));
            // The path runs from the root's name through each parent, so after the move Bench
            // reads Plant/Bay/Bench and not Plant/Bench.
            Assert.Equal(root.Name + "/Plant/Bay/Bench", treeDb.GetLocationPath(12));
            Assert.Equal("Bench", treeDb.GetSingleLocationTreeDisplay(12).DisplayName);
            // Each save announces once, so the move announces 12 a second time.
            Assert.Equal(new[] { 10, 11, 12, 12 }, mAnnounced);
        }

        [Fact]
        public void StatusTypeEdited_IsListedWithItsNewName()
        {
            mEvents.GetEvent<StatusTypeUpdateEvent>().Subscribe(mAnnounced.Add);
            // Takes the stored NeedsVerification row as the screen would, then edits its name text
            // and background before saving it back.
            var status = new WcfStatusTypeGetter(mRig.Connection).GetByPrimaryKey((int)ToolStatuses.NeedsVerification);
            status.NameText = new WcfCustomText("Check me");
            status.Background = "#123456";

            mRig.Save(new StatusTypeGuiUpdater(status), mEvents);

            // Read back through GetAll, which the list is built from, so the check covers what the
            // manager shows and not only the stored row.
            var listed = new WcfStatusTypeGetter(mRig.Connection).GetAll().Single(s => s.Id == (int)ToolStatuses.NeedsVerification);
            Assert.Equal("Check me", listed.DisplayName);
            Assert.Equal("#123456", listed.Background);
            Assert.Equal(new[] { (int)ToolStatuses.NeedsVerification }, mAnnounced);
        }

        //  A group at a location that is not there is refused; one deactivated loses its members and the notifications it got
        [Fact]
        public void GroupAddedWithMembers_ThenDeactivated_LosesMembersAndNotifications()
        {
            // HomeLocationId 99 is not a location in the rig, so validation throws.
            Assert.Throws<ToolControlValidationException>(() => mRig.Save(new GroupGuiUpdater(new WcfGroupUpdate { Group = new WcfGroup { Id = 3, Name = "Nowhere", HomeLocationId = 99 } })));
            var group = new WcfGroup { Id = 3, Name = "Night crew", HomeLocationId = 1 };
            // Employee 1 is made a member, and the profile list is empty.
            mRig.Save(new GroupGuiUpdater(new WcfGroupUpdate { Group = group, Employees = new List<int> { 1 }, LocationProfiles = new List<WcfProfileRelation>() }));
            Assert.Equal(3L, mRig.Scalar("SELECT GroupId FROM Employees_Groups WHERE EmployeeId = 1"));
            // A notification addressed to group 3 is written directly with SQL, so the
            // deactivation has one to remove.
            mRig.Execute("INSERT INTO Notifications (SourceLocationID, DestGroupID, AllStatuses, Alerts, SendEmail, SendText) VALUES (1, 3, 0, 1, 1, 0)");

            group.Deactivated = true;
            // This update carries only the group; Employees and LocationProfiles are left null.
            mRig.Save(new GroupGuiUpdater(new WcfGroupUpdate { Group = group }));

            // Joins the deactivated flag, the membership count and the notification count into one
            // string. The counts span whole tables, so "1/0/0" also needs the rig to hold no other
            // memberships or notifications.
            Assert.Equal("1/0/0", mRig.Scalar("SELECT Deactivated || '/' || (SELECT COUNT(*) FROM Employees_Groups) || '/' || (SELECT COUNT(*) FROM Notifications) FROM Groups WHERE ID = 3"));
        }

        [Fact]
        public void UnitAddedChangedDeleted_MaintenanceTypeAdded()
        {
            // The same unit object is saved three times: added, changed, then deleted.
            var unit = new WcfUnit { Id = 5, CustomText = Text("Litre") };
            mRig.Save(new UnitsGuiUpdater(unit));
            mRig.Save(new MaintenanceTypeGuiUpdater(new WcfMaintenanceType { Id = 6, CustomText = Text("Calibration") }));
            unit.AllowDecimals = true;
            unit.CustomText = Text("Litres");
            mRig.Save(new UnitsGuiUpdater(unit));

            // "1" is AllowDecimals stored as true; both names come from the en column of the
            // CustomText rows the unit and maintenance type point to.
            Assert.Equal("1/Litres/Calibration", mRig.Scalar(@"SELECT (SELECT x.AllowDecimals || '/' || t.en FROM Units x JOIN CustomText t ON t.ID = x.CustomTextID WHERE x.ID = 5) || '/' ||
                (SELECT t.en FROM MaintenanceTypes x JOIN CustomText t ON t.ID = x.CustomTextID WHERE x.ID = 6)"));

            unit.Delete = true;
            mRig.Save(new UnitsGuiUpdater(unit));
            // LIKE 'Litre%' matches both "Litre" and "Litres", so the sum is zero only once the
            // unit row and its text are gone. Counting all Units also needs the rig to start with
            // none.
            Assert.Equal(0L, mRig.Scalar("SELECT (SELECT COUNT(*) FROM Units) + (SELECT COUNT(*) FROM CustomText WHERE en LIKE 'Litre%')"));
        }

        [Fact]
        public void EmployeeAdded_BadgeAndPinChanged_ThenDeactivated()
        {
            var employee = new WcfEmployee { Id = 7, LastName = "Smith", FirstName = "Ann", Badge = "1001", HomeLocationId = 1 };
            mRig.Save(new EmployeeGuiUpdater(new WcfEmployeeUpdate { Employee = employee, Groups = new List<int>() }));
            // Adding an employee writes the badge to Badges, keyed by the employee's id.
            Assert.Equal(7L, mRig.Scalar("SELECT EmployeeId FROM Badges WHERE Badge = '1001'"));

            employee.Badge = "1002";
            // The join returns this string only if the new badge and a PIN row both belong to
            // employee 7.
            mRig.Save(new EmployeeGuiUpdater(new WcfEmployeeUpdate { Employee = employee, EmployeePin = new WcfEmployeePin { Hash = "h", Salt = "s" } }));
            Assert.Equal("1002/h", mRig.Scalar("SELECT b.Badge || '/' || p.Hash FROM Badges b JOIN EmployeePins p ON p.EmployeeId = b.EmployeeId WHERE b.EmployeeId = 7"));

            // A fresh object with no badge, first name or PIN, only Deactivated set.
            mRig.Save(new EmployeeGuiUpdater(new WcfEmployeeUpdate { Employee = new WcfEmployee { Id = 7, LastName = "Smith", HomeLocationId = 1, Deactivated = true } }));
            // Deactivation sets the flag to 1 and removes employee 7's badges. The PIN count
            // covers the whole table.
            Assert.Equal("1/0/0", mRig.Scalar("SELECT Deactivated || '/' || (SELECT COUNT(*) FROM Badges WHERE EmployeeId = 7) || '/' || (SELECT COUNT(*) FROM EmployeePins) FROM Employees WHERE ID = 7"));
        }

        //  The template editor saves a template with the generics it offers, which must be there
        [Fact]
        public void TemplateSavedWithItsGenerics_ThenDeleted_GenericsChecked()
        {
            // The generic has to exist before the template refers to it, so it is added directly
            // through LocationGenericDb.
            new LocationGenericDb(mRig.Connection).Add(new WcfLocationGeneric(5, "Bay", LocationGenericTypes.All));
            // Junction (0, 5, true) ties generic 5 to template 7 with WorkOrderEnabled set, as the
            // count below checks.
            mRig.Save(new TemplateGuiUpdater(new WcfTemplateUpdate { Id = 7, Name = "Hangar", Generics = new[] { new WcfTemplateGenericJunction(0, 5, true) } }));
            Assert.Equal(1L, mRig.Scalar("SELECT COUNT(*) FROM LocationTemplates_Generics WHERE LocationTemplatesId = 7 AND LocationGenericsId = 5 AND WorkOrderEnabled = 1"));

            mRig.Save(new TemplateGuiUpdater(new WcfTemplateUpdate { Id = 7, Name = "Hangar", Delete = true }));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM LocationTemplates"));

            var missing = Assert.Throws<ToolControlValidationException>(() => mRig.Save(new TemplateGuiUpdater(
                new WcfTemplateUpdate { Id = 8, Name = "Dock", Generics = new[] { new WcfTemplateGenericJunction(0, 99, false) } })));
            // Generic 99 was never added, so exactly one error comes back, of type
            // ExpectedRecordNotFound.
            Assert.Equal(ValidationErrorTypes.ExpectedRecordNotFound, missing.ValidationErrors.Single().Type);
        }

        [Fact]
        public void AuditType_IsAddedThenChanged_AndAnotherMayNotTakeItsName()
        {
            // Uses one string for both Name and custom text, so a rename shows in both columns.
            WcfAuditTypeUpdate Update(int id, string name, AuditToolTypes toolType) => new WcfAuditTypeUpdate
            {
                AuditType = new WcfAuditType { Id = id, Name = name, ToolType = toolType, CustomText = Text(name) },
            };
            mRig.Save(new AuditTypeGuiUpdater(Update(7, "Weekly", AuditToolTypes.AllToolTypesAuditsOnly)));
            // Same id 7, so this changes the stored row's name and tool type.
            mRig.Save(new AuditTypeGuiUpdater(Update(7, "Weekly check", AuditToolTypes.KitToolsAuditsOnly)));

            // KitToolsAuditsOnly is stored as 2, and the custom text follows the rename.
            Assert.Equal("Weekly check/2/Weekly check", mRig.Scalar("SELECT a.Name || '/' || a.ToolType || '/' || t.en FROM AuditTypes a JOIN CustomText t ON t.ID = a.CustomTextID WHERE a.ID = 7"));
            // Id 8 asks for the name id 7 now holds, so validation refuses it.
            Assert.Throws<ToolControlValidationException>(() => mRig.Save(new AuditTypeGuiUpdater(Update(8, "Weekly check", AuditToolTypes.AllToolTypesAuditsOnly))));
        }

        [Fact]
        public void VerificationAssignedToAMasterTool_ThenDeleted()
        {
            new MasterToolDb(mRig.Connection, false, null).Add(new WcfMasterTool { Id = 10, PartNumber = "P10", Description = "Tool 10", IssueBehavior = IssueBehavior.Durable });
            var verification = new WcfVerification { Id = 3, Name = "Torque check", Description = "Check the setting", CustomText = Text("Set to 20 Nm") };
            // Listing tool 10 in MasterToolIdsForIssue writes the verification's id 3 into that
            // tool's IssueVerify column.
            mRig.Save(new VerificationGuiUpdater(new WcfVerificationUpdate { Verification = verification, MasterToolIdsForIssue = new[] { 10 } }));

            Assert.Equal(3L, mRig.Scalar("SELECT IssueVerify FROM MasterTools WHERE ID = 10"));
            Assert.Equal("Set to 20 Nm", mRig.Scalar("SELECT c.en FROM Verifications v JOIN CustomText c ON c.ID = v.CustomTextID WHERE v.Name = 'Torque check'"));

            mRig.Save(new VerificationGuiUpdater(new WcfVerificationUpdate { Verification = verification, Delete = true }));
            // Deleting the verification sets IssueVerify on the tool back to NULL.
            Assert.Null(mRig.Scalar("SELECT IssueVerify FROM MasterTools WHERE ID = 10"));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM Verifications"));
        }

        //  The tool crib's dashboard editor saves its layout as its location's default; the service gives a new layout its id
        [Fact]
        public void CribDashboardSaved_IsItsLocationsDefaultLayout()
        {
            using var crib = new UpdateRig("TC000042");
            var layout = new WcfCustomization { CustomizationType = CustomizationTypes.ToolCribDashboard, Name = "Crib", SerializedData = "<layout/>" };
            // Each call builds a fresh update around the same layout object, so the id set on the
            // first save is still on it for the second.
            WcfCustomizationUpdate Update() => new WcfCustomizationUpdate { Customization = layout, LocationId = 2, IsSetDefault = true, LocationIds = new List<int> { 2 } };
            // The service answer sets ID 12 on the customization it receives and returns it, as
            // the service does for a new layout.
            crib.Save(new CustomizationGuiUpdater(Update()), service: (op, args) =>
            {
                ((WcfCustomizationUpdate)args[0]).Customization.ID = 12;
                return args[0];
            });
            layout.SerializedData = "<layout2/>";
            // The layout already carries ID 12, so this save writes the new data to that row.
            crib.Save(new CustomizationGuiUpdater(Update()));

            var id = new CustomizationDb(crib.Connection, false).GetLocationDefaultIdForType(2, CustomizationTypes.ToolCribDashboard);
            Assert.Equal(12, id);
            // The default row holds the second save's data, so the second save changed row 12
            // rather than adding a new row.
            Assert.Equal("<layout2/>", new WcfCustomizationGetter(crib.Connection).GetByPrimaryKey(id.Value).SerializedData);
        }
    }
}
