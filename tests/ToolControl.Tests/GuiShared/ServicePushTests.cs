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
            Func<string, object[], object> answer = (op, args) => op switch
            {
                "get_DbConnectionString" => rig.ConnectionString,
                "get_EventManager" => mEvents,
                "get_GuiType" => type,
                "get_DeviceLocation" => new WcfLocation(LocationTypes.OpticalToolBox) { Id = 2 },
                _ => null,
            };
            return new ServiceCallbacks(type.IsDevice() ? Answers.Create<IDeviceInfoBase>(answer) : Answers.Create<IDisplayManagerBase>(answer), name, null);
        }

        [Fact]
        public void ServicePushes_AreSavedAndAnnounced_TheDevicesOwnLocationDeactivatedShutsItDown()
        {
            var shifts = new List<int>();
            var shutdowns = new List<ShutdownTypes>();
            mEvents.GetEvent<ShiftUpdateEvent>().Subscribe(shifts.Add);
            mEvents.GetEvent<ShutdownRequestEvent>().Subscribe(r => shutdowns.Add(r.ShutdownType));

            mDevice.ShiftUpdate("TB000001", new WcfShift { Id = 5, Name = "Early", StartTime = 360, EndTime = 840, DayCode = 31 });
            mDevice.ShiftUpdate("TB000002", new WcfShift { Id = 6, Name = "Late", StartTime = 840, EndTime = 1320, DayCode = 31 });
            var location = new WcfLocationGetter(mRig.Connection).GetByPrimaryKey(2);
            location.Deactivated = true;
            mDevice.LocationUpdate("TB000001", new WcfLocationUpdate { Location = location, ParentId = 1 });

            Assert.Equal("Early", new WcfShiftGetter(mRig.Connection).GetByPrimaryKey(5).Name);
            Assert.Null(new WcfShiftGetter(mRig.Connection).GetByPrimaryKey(6));
            Assert.Equal(new[] { 5 }, shifts);
            Assert.Equal(new[] { ShutdownTypes.LocationDeactivated }, shutdowns);
            Assert.False(new WcfLocationGetter(mRig.Connection).GetByPrimaryKey(2).Deactivated);
        }

        //  A shift or a certification deleted is taken off the employees who had it; a certification renamed is refused whole
        [Fact]
        public void ShiftAndCertificationDeleted_AreTakenOffTheirEmployees_ACertificationRenamedIsRefused()
        {
            mDevice.ShiftUpdate("TB000001", new WcfShift { Id = 5, Name = "Early", StartTime = 360, EndTime = 840, DayCode = 31 });
            mDevice.CertificationUpdate("TB000001", new WcfCertification { Id = 4, CustomText = new WcfCustomText("Crane") });
            mRig.Execute("UPDATE Employees SET ShiftID = 5 WHERE ID = 1; INSERT INTO EmployeeCertifications (EmployeeId, CertificationId) VALUES (1, 4)");
            mDevice.CertificationUpdate("TB000001", new WcfCertification { Id = 4, CustomText = new WcfCustomText("Forklift"), PinRequired = true });
            Assert.Equal("Crane/0", mRig.Scalar("SELECT t.en || '/' || c.PinRequired FROM Certifications c JOIN CustomText t ON t.ID = c.CustomTextID WHERE c.ID = 4"));

            mDevice.ShiftUpdate("TB000001", new WcfShift { Id = 5, Name = "Early", Delete = true });
            mDevice.CertificationUpdate("TB000001", new WcfCertification { Id = 4, Delete = true });

            Assert.Equal("0/0/", mRig.Scalar("SELECT (SELECT COUNT(*) FROM Shifts) || '/' || (SELECT COUNT(*) FROM Certifications) || '/' || COALESCE(ShiftID, '') FROM Employees WHERE ID = 1"));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM EmployeeCertifications"));
        }

        //  A user-defined field is a column of its table, of the field's type, until the field is deleted
        [Fact]
        public void UserDefinedField_AddsAColumnOfItsType_DeletedDropsIt()
        {
            var field = new WcfUserDefinedField { ID = 9, TargetTable = UserDefinedFieldTargets.Tool, DataType = UserDefinedFieldDataTypes.Number, NameText = new WcfCustomText("Weight") };
            mDevice.UserDefinedFieldUpdate("TB000001", field);
            Assert.Equal("float", mRig.Scalar("SELECT type FROM pragma_table_info('Tools') WHERE name = 'UDF9'"));

            field.Delete = true;
            mDevice.UserDefinedFieldUpdate("TB000001", field);
            Assert.Equal(0L, mRig.Scalar("SELECT (SELECT COUNT(*) FROM pragma_table_info('Tools') WHERE name = 'UDF9') + (SELECT COUNT(*) FROM UserDefinedFields)"));
        }

        //  A profile's permissions change in place, and the profiles it may grant are the ones last sent
        [Fact]
        public void ProfileChanged_AndGrantingAnother()
        {
            mDevice.ProfileUpdate("TB000001", new WcfProfile { Id = 5, Name = "Crib attendant", Permissions = new[] { new WcfPermission(Permissions.EmployeeInfoView, true) } });
            mDevice.ProfileUpdate("TB000001", new WcfProfile { Id = 6, Name = "Viewer" });
            mDevice.ProfileUpdate("TB000001", new WcfProfile { Id = 5, Name = "Crib attendant", Permissions = new[] { new WcfPermission(Permissions.EmployeeInfoView, false) } });
            mDevice.ProfilesGrantingUpdate("TB000001", new WcfProfilesGrantingUpdate { ProfileId = 5, ProfilesGranted = new[] { new WcfProfileGranting { GrantingProfileId = 5, TargetProfileId = 5 } } });
            mDevice.ProfilesGrantingUpdate("TB000001", new WcfProfilesGrantingUpdate { ProfileId = 5, ProfilesGranted = new[] { new WcfProfileGranting { GrantingProfileId = 5, TargetProfileId = 6 } } });

            var profile = new WcfProfileGetter(mRig.Connection, null, null).GetByPrimaryKey(5);
            Assert.False(profile.Permissions.Single(p => p.Task == Permissions.EmployeeInfoView).Allowed);
            Assert.Equal("5>6", mRig.Scalar("SELECT group_concat(GrantingProfileId || '>' || TargetProfileId) FROM ProfilesGranting"));
        }

        //  The service's parameters are written, and the login employee takes the user name they give; the work-order white list is
        //  replaced, and a list naming a work order twice is refused whole
        [Fact]
        public void ServiceParametersRenameTheLoginEmployee_WhiteListReplacedOrRefusedWhole()
        {
            mDevice.ParametersUpdate("TB000001", new WcfServiceParameters
            {
                AuthenticationParams = new AuthenticationParameters { Mode = AuthenticationMode.Password, EmployeeId = 1, EmployeeUserName = "admin" },
                SmtpParams = new SmtpParameters { Server = "mail.example.com", Port = 25 },
            });
            Assert.Equal("admin/mail.example.com", mRig.Scalar("SELECT (SELECT UserName FROM Employees WHERE ID = 1) || '/' || (SELECT ValueText FROM Parameters WHERE Name = 'SmtpServer')"));

            mDevice.WorkOrderWhiteListUpdate("TB000001", new WcfWorkOrderWhiteListUpdate { WhiteList = new List<string> { "WO-1", "WO-2" } });
            mDevice.WorkOrderWhiteListUpdate("TB000001", new WcfWorkOrderWhiteListUpdate { WhiteList = new List<string> { "WO-3" } });
            mDevice.WorkOrderWhiteListUpdate("TB000001", new WcfWorkOrderWhiteListUpdate { WhiteList = new List<string> { "WO-4", "wo-4" } });
            Assert.Equal("WO-3", mRig.Scalar("SELECT group_concat(Name) FROM WorkOrderWhiteList"));
        }

        //  A local file server deleted is taken off the configurations that used it; a location's contact is replaced; the location
        //  tree is the one the service sends
        [Fact]
        public void LocalFileServerDeleted_IsTakenOffTheConfigs_ContactAndTreeReplaced()
        {
            mDevice.LocalFileServerUpdate("TB000001", new WcfLocalFileServer { Id = 2, ServerPath = "/srv/toolcontrol", Notes = "archive" });
            mRig.Execute("UPDATE Configs SET LocalFileServerId = 2 WHERE LocationID = 1");
            mDevice.LocalFileServerUpdate("TB000001", new WcfLocalFileServer { Id = 2, ServerPath = "/srv/toolcontrol", Notes = "archive", Delete = true });
            mDevice.LocationContactUpdate("TB000001", new WcfIdRelation { Id1 = 2, Id2 = 1 });
            mDevice.LocationContactUpdate("TB000001", new WcfIdRelation { Id1 = 1, Id2 = 1 });
            mDevice.LocationContactUpdate("TB000001", new WcfIdRelation { Id1 = 2, Id2 = -1 });
            Assert.Equal("0//1", mRig.Scalar(@"SELECT (SELECT COUNT(*) FROM LocalFileServers) || '/' || COALESCE(LocalFileServerId, '') || '/' ||
                (SELECT group_concat(LocationID) FROM LocationsContacts) FROM Configs WHERE LocationID = 1"));

            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            mDevice.LocationTreeUpdate("TB000001", new[]
            {
                new WcfLocationClosure { Ancestor = 1, Descendant = 1, Depth = 0 }, new WcfLocationClosure { Ancestor = 10, Descendant = 10, Depth = 0 },
                new WcfLocationClosure { Ancestor = 2, Descendant = 2, Depth = 0 }, new WcfLocationClosure { Ancestor = 1, Descendant = 10, Depth = 1 },
                new WcfLocationClosure { Ancestor = 10, Descendant = 2, Depth = 1 }, new WcfLocationClosure { Ancestor = 1, Descendant = 2, Depth = 2 },
            });
            Assert.Equal("1-2:2,10-2:1", mRig.Scalar("SELECT group_concat(Ancestor || '-' || Descendant || ':' || Depth) FROM (SELECT * FROM LocationsClosure WHERE Descendant = 2 AND Depth > 0 ORDER BY Ancestor)"));
            Assert.Equal(6L, mRig.Scalar("SELECT COUNT(*) FROM LocationsClosure"));
        }

        //  A device the service adds: the admin client gets its location, of the serial number's type, under its parent, and the tool
        //  that stands for it; another device pairing on this one gets its location without a tool
        [Fact]
        public void DeviceAdded_OnTheAdminClientWithItsTool_OnAnotherDeviceWithout()
        {
            WcfDeviceUpdate Update() => new WcfDeviceUpdate { Device = new WcfDevice { SerialNumber = "TB000077", SoftwareVersion = "1", InventoryLocationId = 20, ToolId = 500 }, ParentLocationId = 1 };
            using (var admin = new UpdateRig())
            {
                Callbacks(admin, GuiTypes.AdminClient, "PC").DeviceUpdate("PC", Update());
                Assert.Equal($"{(int)LocationTypes.OpticalToolBox}/20/1", admin.Scalar(@"SELECT l.LocationType || '/' || t.DeviceLocationID || '/' || c.Ancestor FROM Devices d
                    JOIN Locations l ON l.ID = d.InventoryLocationID JOIN Tools t ON t.ID = d.ToolID JOIN LocationsClosure c ON c.Descendant = 20 AND c.Depth = 1"));
            }

            mDevice.DeviceUpdate("TB000001", Update());
            Assert.Equal("/1", mRig.Scalar("SELECT COALESCE(ToolID, '') || '/' || (SELECT Ancestor FROM LocationsClosure WHERE Descendant = 20 AND Depth = 1) FROM Devices WHERE SerialNumber = 'TB000077'"));
        }

        //  A drawer's pockets as the service sends them: the tools take their pockets, a pocket changed is not queued back to the service,
        //  and the drawer sent again without a pocket loses it
        [Fact]
        public void DrawerSynced_ToolsTakeTheirPockets_APocketChangedIsNotQueuedBack()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            var pocket = new WcfPocket { ID = 7, LocationID = 2, Drawer = 1, ROIID = 5, MasterToolID = 10, FoamFilePartNumber = "F1", Tolerance = 2 };
            var synced = new WcfPocketSyncData { Pocket = pocket, Roi = new WcfRoi { ID = 5, X = 10, Y = 20, Width = 50, Height = 60 }, LocalPocketID = 7, LocalRoiID = 5, LocalToolID = 10 };
            mDevice.DrawerSyncUpdate("TB000001", new WcfDeviceDrawerSyncInfo { Drawer = 1, DeviceLocationID = 2, PocketInfo = new List<WcfPocketSyncData> { synced } });
            Assert.Equal(7L, mRig.Scalar("SELECT PocketID FROM Tools WHERE ID = 10"));

            pocket.Tolerance = -3;
            mDevice.PocketUpdate("TB000001", pocket);
            Assert.Equal("-3/0", mRig.Scalar("SELECT Tolerance || '/' || (SELECT COUNT(*) FROM PendingUpdates) FROM Pockets WHERE ID = 7"));

            mDevice.DrawerSyncUpdate("TB000001", new WcfDeviceDrawerSyncInfo { Drawer = 1, DeviceLocationID = 2, PocketInfo = new List<WcfPocketSyncData>() });
            Assert.Equal("0/", mRig.Scalar("SELECT (SELECT COUNT(*) FROM Pockets) || '/' || COALESCE(PocketID, '') FROM Tools WHERE ID = 10"));
        }

        //  A default tool is added then changed; a quantity monitor, one per location and master tool, is added, changed and deleted
        [Fact]
        public void DefaultToolChanged_QuantityMonitorChangedThenDeleted()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            var defaultTool = new WcfDefaultTool(20, "P20", "Torque wrench", 10, IssueBehavior.Durable);
            mDevice.DefaultToolsUpdate("TB000001", new List<WcfDefaultTool> { defaultTool });
            defaultTool.Description = "Torque wrench 3/8";
            mDevice.DefaultToolsUpdate("TB000001", new List<WcfDefaultTool> { defaultTool });
            Assert.Equal("Torque wrench 3/8", mRig.Scalar("SELECT Description FROM DefaultTools WHERE ID = 20"));

            var monitor = new WcfToolQuantityMonitor { LocationID = 2, MasterToolID = 10, Minimum = 1, Maximum = 4 };
            mDevice.ToolQuantityMonitorUpdate("TB000001", monitor);
            monitor.Maximum = 6;
            mDevice.ToolQuantityMonitorUpdate("TB000001", monitor);
            Assert.Equal(6.0, Convert.ToDouble(mRig.Scalar("SELECT Maximum FROM ToolQuantityMonitors WHERE LocationID = 2 AND MasterToolID = 10")));
            monitor.Delete();
            mDevice.ToolQuantityMonitorUpdate("TB000001", monitor);
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM ToolQuantityMonitors"));
        }

        //  A report deleted on the admin client goes with its schedules
        [Fact]
        public void ReportDeleted_GoesWithItsSchedules()
        {
            using (var admin = new UpdateRig())
            {
                var callbacks = Callbacks(admin, GuiTypes.AdminClient, "PC");
                var report = new WcfReport(1000, "Overdue tools", "Tools past due", ReportTypes.ToolsIssued, null, "<report/>", false);
                callbacks.ReportUpdate("PC", report);
                admin.Execute(@"INSERT INTO ScheduledReports (ID, LocationID, Description, ReportCustomID, AttachmentType, DestEmployeeID, Language, DateTimeFormat, TimeZoneID, TimeOfDayMinutes, DayOfWeek)
                    VALUES (3, 1, 'Monday overdue', 1000, 0, 1, 0, 'yyyy-MM-dd', 'UTC', 420, 2)");
                report.Delete = true;
                callbacks.ReportUpdate("PC", report);
                Assert.Equal(0L, admin.Scalar("SELECT (SELECT COUNT(*) FROM Reports) + (SELECT COUNT(*) FROM ScheduledReports)"));
            }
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
                Assert.Equal(new[] { log }, announced);
            }
        }
    }
}
