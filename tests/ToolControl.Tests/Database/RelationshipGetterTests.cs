/*
 * Builds a device database with a durable tool 10 and a kit tool 20, then reads it back through
 * the relationship getters and a WCF audit-type getter. The rows tie 10 to 20 as a kit child, give
 * master tool 10 a maintenance, and bind an audit type to the root location. The rig comes from
 * the field initializer and is disposed after the test.
 */
using System;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class RelationshipGetterTests : IDisposable
    {
        /// <summary>
        /// UpdateRig with a serial sets up a device database whose device location 2 sits under
        /// root location 1.
        /// </summary>
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void RelationshipGettersPageTheirRows()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            mRig.AddTool(20, 20, IssueBehavior.Kit);
            // The audit type is bound only to location 1, the root, and not to the device's
            // location 2.
            mRig.Execute(@"INSERT INTO CustomText (ID, Localized, en) VALUES (900, 0, 'Calibration'); INSERT INTO MaintenanceTypes (ID, CustomTextID) VALUES (1, 900);
                INSERT INTO MasterMaintenance (ID, MasterToolID, MaintenanceTypeID) VALUES (5, 10, 1); INSERT INTO ToolMaintenance (ToolID, MasterMaintenanceID) VALUES (10, 5);
                INSERT INTO MasterToolsParentChild (ParentId, ChildId, MinQuantity) VALUES (20, 10, 1);
                INSERT INTO CustomText (ID, Localized, en) VALUES (901, 0, 'Drawer audit'); INSERT INTO AuditTypes (ID, Name, CustomTextID, ConfirmationType, ToolType, DualUser, AssumeConfirm) VALUES (4, 'Daily', 901, 1, 16, 0, 1);
                INSERT INTO AuditTypes_Locations (AuditTypeID, LocationID) VALUES (4, 1)");

            var locations = new LocationWithRelationshipInfoGetter(mRig.Connection).FilterBy(0, 10, out int locationCount);
            var masterTools = new MasterToolWithRelationshipInfoGetter(mRig.Connection, null).FilterBy(0, 10, out int masterToolCount, deactivated: false);
            var maintenances = new MasterMaintenanceWithRelationshipInfoGetter(mRig.Connection).GetAll(0, 10, out int maintenanceCount);

            // The two locations are the root 1 and the device location 2, which is also the root's
            // only child.
            Assert.Equal(2, locationCount);
            Assert.Equal(new[] { 2 }, locations.Single(l => l.Location.Id == 1).ChildIds);
            // Three master tools: 10 and 20 added here, plus the one the device setup made for the
            // device itself.
            Assert.Equal(3, masterToolCount);
            Assert.Equal(10, masterTools.Single(m => m.MasterTool.Id == 20).KitTemplate.Single().ChildId);
            Assert.Equal(20, masterTools.Single(m => m.MasterTool.Id == 10).KitParents.Single().ParentId);
            Assert.True(maintenances.Single().HasMaintenances);
            // Asking for location 2 finds the type bound to location 1, so the test expects the
            // filter to take in types bound to an ancestor.
            Assert.Equal(AuditToolTypes.OpenDrawer, new WcfAuditTypeGetter(mRig.Connection).FilterByLocation(2).Single().ToolType);
        }
    }
}
