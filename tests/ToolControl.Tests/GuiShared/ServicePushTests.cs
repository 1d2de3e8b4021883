using System;
using System.Collections.Generic;
using System.Linq;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Events;
using GuiShared.ServiceInterface;
using ToolControl.Database.Getters;
using ToolControl.Tests.Database;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  The service's pushes as a program takes them: ServiceCallbacks made with the program's info object save each change in the
    //  program's database through its GuiUpdater (the update manager without validation or event logs) and announce it
    public class ServicePushTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("TB000001");
        private readonly EventManager mEvents = new EventManager();
        private readonly ServiceCallbacks mDevice;

        public ServicePushTests()
        {
            mDevice = Callbacks(mRig, GuiTypes.Device, "TB000001");
        }

        public void Dispose() => mRig.Dispose();

        //  The callbacks of a device (its info object holds its location, 2) or of the admin client (under its computer name)
        private ServiceCallbacks Callbacks(UpdateRig rig, GuiTypes type, string name)
        {
            // Members other than these four are answered with null.
            Func<string, object[], object> answer = (op, args) => op switch
            {
                "get_DbConnectionString" => rig.ConnectionString,
                "get_EventManager" => mEvents,
                "get_GuiType" => type,
                "get_DeviceLocation" => new WcfLocation(LocationTypes.OpticalToolBox) { Id = 2 },
                _ => null,
            };
            // Device types get a device info object and the admin client a display manager; the
            // name is the one the pushes are addressed to.
            return new ServiceCallbacks(type.IsDevice() ? Answers.Create<IDeviceInfoBase>(answer) : Answers.Create<IDisplayManagerBase>(answer), name, null);
        }

        [Fact]
        public void TheDevicesOwnLocationDeactivated_ShutsItDown()
        {
            var shutdowns = new List<ShutdownTypes>();
            mEvents.GetEvent<ShutdownRequestEvent>().Subscribe(r => shutdowns.Add(r.ShutdownType));

            var location = new WcfLocationGetter(mRig.Connection).GetByPrimaryKey(2);
            location.Deactivated = true;
            // The push names the serial the callbacks were made for, TB000001.
            mDevice.LocationUpdate("TB000001", new WcfLocationUpdate { Location = location, ParentId = 1 });

            Assert.Equal(new[] { ShutdownTypes.LocationDeactivated }, shutdowns);
            // The deactivation only shuts the device down; location 2 is still saved as active.
            Assert.False(new WcfLocationGetter(mRig.Connection).GetByPrimaryKey(2).Deactivated);
        }

        //  A location's contact is replaced; the location tree is the one the service sends
        [Fact]
        public void ContactAndTreeReplaced()
        {
            // Location 2's contact is set, then location 1's, then Id2 = -1 takes location 2's
            // contact away, leaving only location 1's.
            mDevice.LocationContactUpdate("TB000001", new WcfIdRelation { Id1 = 2, Id2 = 1 });
            mDevice.LocationContactUpdate("TB000001", new WcfIdRelation { Id1 = 1, Id2 = 1 });
            mDevice.LocationContactUpdate("TB000001", new WcfIdRelation { Id1 = 2, Id2 = -1 });
            Assert.Equal("1", mRig.Scalar("SELECT group_concat(LocationID) FROM LocationsContacts"));

            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            // Location 10 is placed between 1 and 2, so location 2 gets ancestor 10 at depth 1 and
            // ancestor 1 at depth 2. The self rows have depth 0.
            mDevice.LocationTreeUpdate("TB000001", new[]
            {
                new WcfLocationClosure { Ancestor = 1, Descendant = 1, Depth = 0 }, new WcfLocationClosure { Ancestor = 10, Descendant = 10, Depth = 0 },
                new WcfLocationClosure { Ancestor = 2, Descendant = 2, Depth = 0 }, new WcfLocationClosure { Ancestor = 1, Descendant = 10, Depth = 1 },
                new WcfLocationClosure { Ancestor = 10, Descendant = 2, Depth = 1 }, new WcfLocationClosure { Ancestor = 1, Descendant = 2, Depth = 2 },
            });
            Assert.Equal("1-2:2,10-2:1", mRig.Scalar("SELECT group_concat(Ancestor || '-' || Descendant || ':' || Depth) FROM (SELECT * FROM LocationsClosure WHERE Descendant = 2 AND Depth > 0 ORDER BY Ancestor)"));
            // The table holds exactly the six rows sent, so the tree is replaced rather than
            // merged with the rows that were there.
            Assert.Equal(6L, mRig.Scalar("SELECT COUNT(*) FROM LocationsClosure"));
        }

        //  A device the service adds: the admin client gets its location, of the serial number's type, under its parent, and the tool
        //  that stands for it; another device pairing on this one gets its location without a tool
        [Fact]
        public void DeviceAdded_OnTheAdminClientWithItsTool_OnAnotherDeviceWithout()
        {
            // A local function, so each push gets its own update object.
            WcfDeviceUpdate Update() => new WcfDeviceUpdate { Device = new WcfDevice { SerialNumber = "TB000077", SoftwareVersion = "1", InventoryLocationId = 20, ToolId = 500 }, ParentLocationId = 1 };
            using (var admin = new UpdateRig())
            {
                Callbacks(admin, GuiTypes.AdminClient, "PC").DeviceUpdate("PC", Update());
                // The serial's TB prefix gives the location the OpticalToolBox type. The device's
                // tool points at location 20, and location 20 sits directly under 1.
                Assert.Equal($"{(int)LocationTypes.OpticalToolBox}/20/1", admin.Scalar(@"SELECT l.LocationType || '/' || t.DeviceLocationID || '/' || c.Ancestor FROM Devices d
                    JOIN Locations l ON l.ID = d.InventoryLocationID JOIN Tools t ON t.ID = d.ToolID JOIN LocationsClosure c ON c.Descendant = 20 AND c.Depth = 1"));
            }

            mDevice.DeviceUpdate("TB000001", Update());
            // On another device the new device has no tool (COALESCE turns the null into ''), but
            // its location still sits under 1.
            Assert.Equal("/1", mRig.Scalar("SELECT COALESCE(ToolID, '') || '/' || (SELECT Ancestor FROM LocationsClosure WHERE Descendant = 20 AND Depth = 1) FROM Devices WHERE SerialNumber = 'TB000077'"));
        }

        //  A drawer's pockets as the service sends them: the tools take their pockets, a pocket changed is not queued back to the service,
        //  and the drawer sent again without a pocket loses it
        [Fact]
        public void DrawerSynced_ToolsTakeTheirPockets_APocketChangedIsNotQueuedBack()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            // Pocket 7 on drawer 1 of location 2, with ROI 5, for master tool 10.
            var pocket = new WcfPocket { ID = 7, LocationID = 2, Drawer = 1, ROIID = 5, MasterToolID = 10, FoamFilePartNumber = "F1", Tolerance = 2 };
            // The local IDs match the service's IDs, so nothing needs to be remapped.
            var synced = new WcfPocketSyncData { Pocket = pocket, Roi = new WcfRoi { ID = 5, X = 10, Y = 20, Width = 50, Height = 60 }, LocalPocketID = 7, LocalRoiID = 5, LocalToolID = 10 };
            mDevice.DrawerSyncUpdate("TB000001", new WcfDeviceDrawerSyncInfo { Drawer = 1, DeviceLocationID = 2, PocketInfo = new List<WcfPocketSyncData> { synced } });
            Assert.Equal(7L, mRig.Scalar("SELECT PocketID FROM Tools WHERE ID = 10"));

            // A negative tolerance is kept as sent, and a change pushed by the service is not
            // queued back to it.
            pocket.Tolerance = -3;
            mDevice.PocketUpdate("TB000001", pocket);
            Assert.Equal("-3/0", mRig.Scalar("SELECT Tolerance || '/' || (SELECT COUNT(*) FROM PendingUpdates) FROM Pockets WHERE ID = 7"));

            // The drawer sent with no pockets deletes pocket 7 and clears tool 10's PocketID.
            mDevice.DrawerSyncUpdate("TB000001", new WcfDeviceDrawerSyncInfo { Drawer = 1, DeviceLocationID = 2, PocketInfo = new List<WcfPocketSyncData>() });
            Assert.Equal("0/", mRig.Scalar("SELECT (SELECT COUNT(*) FROM Pockets) || '/' || COALESCE(PocketID, '') FROM Tools WHERE ID = 10"));
        }

        //  A quantity monitor, one per location and master tool, is added, changed and deleted
        [Fact]
        public void QuantityMonitorChangedThenDeleted()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            var monitor = new WcfToolQuantityMonitor { LocationID = 2, MasterToolID = 10, Minimum = 1, Maximum = 4 };
            mDevice.ToolQuantityMonitorUpdate("TB000001", monitor);
            monitor.Maximum = 6;
            // The same location and master tool change the existing row instead of adding a second
            // one.
            mDevice.ToolQuantityMonitorUpdate("TB000001", monitor);
            // Converted to double so the comparison holds whichever numeric type the query
            // returns.
            Assert.Equal(6.0, Convert.ToDouble(mRig.Scalar("SELECT Maximum FROM ToolQuantityMonitors WHERE LocationID = 2 AND MasterToolID = 10")));
            // The deleted monitor pushed again removes its row.
            monitor.Delete();
            mDevice.ToolQuantityMonitorUpdate("TB000001", monitor);
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM ToolQuantityMonitors"));
        }

        //  The event logs the service sends the admin client are kept for its history, and announced
        [Fact]
        public void EventLogsPushed_AreKeptAndAnnounced()
        {
            using (var admin = new UpdateRig())
            {
                var announced = new List<WcfEventLog>();
                mEvents.GetEvent<EventUpdateEvent>().Subscribe(announced.AddRange);
                var log = new WcfEventLog { EventTime = DateTime.UtcNow, ActionID = LogActions.ToolIssued, ParentSourceID = 1 };
                Callbacks(admin, GuiTypes.AdminClient, "PC").EventLogsAdded("PC", new List<WcfEventLog> { log });
                Assert.Equal(1L, admin.Scalar($"SELECT COUNT(*) FROM EventLog WHERE ActionID = {(int)LogActions.ToolIssued} AND ParentSourceID = 1"));
                // The announcement carries the same log instance that was pushed.
                Assert.Equal(new[] { log }, announced);
            }
        }
    }
}
