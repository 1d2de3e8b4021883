using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class DeviceHardwareUpdateTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        private static WcfCompartmentUpdate Compartment(int id, int number, int? toolId, bool isDeleting = false)
        {
            return new WcfCompartmentUpdate(new WcfCompartment(id, 2, CompartmentTypes.Tool, number, toolId), isDeleting);
        }

        [Fact]
        public void CompartmentsAddedChangedDeleted()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            var added = mRig.Run(new CompartmentUpdater(new List<WcfCompartmentUpdate> { Compartment(-1, 3, null) }, mRig.DeviceEventInfo));
            var changed = mRig.Run(new CompartmentUpdater(new List<WcfCompartmentUpdate> { Compartment(1, 3, 10) }, mRig.DeviceEventInfo));

            Assert.Equal(10L, mRig.Scalar("SELECT ToolID FROM Compartments WHERE LocationID = 2 AND CompartmentNumber = 3"));
            Assert.Equal(1L, mRig.Scalar($"SELECT COUNT(*) FROM PendingUpdates WHERE UpdateType = {(int)PendingUpdateTypes.CompartmentChange} AND UpdateID = 3"));
            Assert.Equal(LogActions.CompartmentAdded, added.Single().ActionID);
            Assert.Equal("ToolID: - -> 10", changed.Single().Data);

            var deleted = mRig.Run(new CompartmentUpdater(new List<WcfCompartmentUpdate> { Compartment(1, 3, 10, true) }, mRig.DeviceEventInfo));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM Compartments"));
            Assert.Equal(LogActions.CompartmentDeleted, deleted.Single().ActionID);
        }

        [Fact]
        public void CompartmentValidatorRefusesDeactivatedTool()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            mRig.Execute("UPDATE Tools SET Deactivated = 1 WHERE ID = 10");

            var e = Assert.Throws<ToolControlValidationException>(() =>
                mRig.Run(new CompartmentUpdater(new List<WcfCompartmentUpdate> { Compartment(-1, 3, 10) }, mRig.DeviceEventInfo)));
            Assert.Equal(ValidationErrorTypes.BusinessRule, e.ValidationErrors.Single().Type);
        }

        [Fact]
        public void BatteriesReplacedWithThePresentOnes()
        {
            WcfBattery Battery(int slot, string serial, BatteryState state) => new WcfBattery
            {
                SerialNumber = serial, Slot = slot, LocationID = 2, BatteryState = state, ChargeLevel = 900, ChargeCapacity = 1000,
                LastUpdatedTime = DateTime.UtcNow, ManufacturingDate = new DateTime(2020, 5, 1)
            };
            mRig.Run(new BatteryUpdater(new List<WcfBattery> { Battery(1, "B1", BatteryState.Charging), Battery(2, "B2", BatteryState.Idle) }, mRig.DeviceEventInfo));
            mRig.Run(new BatteryUpdater(new List<WcfBattery> { Battery(1, "B1", BatteryState.Discharging), Battery(2, "B2", BatteryState.NotPresent) }, mRig.DeviceEventInfo));

            Assert.Equal("B1", mRig.Scalar("SELECT group_concat(SerialNumber) FROM Batteries"));
            Assert.Equal((long)BatteryState.Discharging, mRig.Scalar("SELECT BatteryState FROM Batteries"));
            Assert.Equal(1L, mRig.Scalar($"SELECT COUNT(*) FROM PendingUpdates WHERE UpdateType = {(int)PendingUpdateTypes.BatteryStateChange} AND LocationID = 2"));
            Assert.Equal(FieldTypes.SerialNumber, Assert.Throws<ToolControlValidationException>(() =>
                mRig.Run(new BatteryUpdater(new List<WcfBattery> { Battery(1, "B-1", BatteryState.Idle) }, mRig.DeviceEventInfo))).ValidationErrors.Single().Field);
        }

        [Fact]
        public void DefaultToolAddedThenChanged()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            var defaultTool = new WcfDefaultTool(20, "P20", "Torque wrench", 10, IssueBehavior.Durable);
            mRig.Run(new DefaultToolUpdater(new List<WcfDefaultTool> { defaultTool }, false));
            defaultTool.Description = "Torque wrench 3/8";
            var logs = mRig.Run(new DefaultToolUpdater(new List<WcfDefaultTool> { defaultTool }, false));

            Assert.Equal("Torque wrench 3/8", mRig.Scalar("SELECT Description FROM DefaultTools WHERE ID = 20"));
            Assert.Empty(logs);
        }

        [Fact]
        public void DeviceAddedByAdminThenPairedOnDevice()
        {
            WcfDeviceUpdate Update() => new WcfDeviceUpdate { Device = new WcfDevice { SerialNumber = "TB000077", SoftwareVersion = "1", InventoryLocationId = 20 }, ParentLocationId = 1 };
            using (var admin = new UpdateRig())
            {
                var logs = admin.Run(new DeviceUpdater(Update(), "PC", null, isAdmin: true));

                Assert.Equal((long)LocationTypes.OpticalToolBox, admin.Scalar("SELECT l.LocationType FROM Devices d JOIN Locations l ON l.ID = d.InventoryLocationID WHERE d.SerialNumber = 'TB000077'"));
                Assert.Equal(20L, admin.Scalar("SELECT t.DeviceLocationID FROM Devices d JOIN Tools t ON t.ID = d.ToolID"));
                Assert.Equal(LogActions.DeviceAdded, logs.Single().ActionID);
            }

            mRig.Run(new DeviceUpdater(Update(), "LH000042", null));
            Assert.Null(mRig.Scalar("SELECT ToolID FROM Devices WHERE SerialNumber = 'TB000077'"));
            Assert.Equal(1L, mRig.Scalar("SELECT Ancestor FROM LocationsClosure WHERE Descendant = 20 AND Depth = 1"));
        }

        [Fact]
        public void DeviceOfflineStatusFollowsConnection()
        {
            mRig.Run(new DeviceOnlineUpdater("LH000042", false));
            Assert.Equal((long)ToolStatuses.DeviceOffline, mRig.Scalar("SELECT StatusID FROM ToolStatus WHERE ToolID = 1"));

            mRig.Run(new DeviceOnlineUpdater("LH000042", true));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM ToolStatus"));
        }

        [Fact]
        public void DrawerSyncMakesPocketsThenPocketAndRoiChange()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            var roi = new WcfRoi { ID = 5, X = 10, Y = 20, Width = 50, Height = 60 };
            var pocket = new WcfPocket { ID = 7, LocationID = 2, Drawer = 1, ROIID = 5, MasterToolID = 10, FoamFilePartNumber = "F1", Tolerance = 2 };
            mRig.Run(new DeviceDrawerSyncUpdater(new WcfDeviceDrawerSyncInfo
            {
                Drawer = 1, DeviceLocationID = 2,
                PocketInfo = new List<WcfPocketSyncData> { new WcfPocketSyncData { Pocket = pocket, Roi = roi, LocalPocketID = 7, LocalRoiID = 5, LocalToolID = 10 } }
            }, false));
            Assert.Equal(7L, mRig.Scalar("SELECT PocketID FROM Tools WHERE ID = 10"));

            pocket.Tolerance = -3;
            var logs = mRig.Run(new PocketUpdater(pocket, false, true));
            roi.Width = 80;
            mRig.Run(new RoiUpdater(roi, false, 2));

            Assert.Equal(-3L, mRig.Scalar("SELECT Tolerance FROM Pockets WHERE ID = 7"));
            Assert.Equal(80L, mRig.Scalar("SELECT Width FROM ROIs WHERE ID = 5"));
            Assert.Equal(1L, mRig.Scalar($"SELECT COUNT(*) FROM PendingUpdates WHERE UpdateType = {(int)PendingUpdateTypes.Pocket} AND UpdateID = 7"));
            Assert.Equal(10, logs.Single().ToolID);
            Assert.Equal("Tolerance: 2 -> -3", logs.Single().Data);
        }
    }
}
