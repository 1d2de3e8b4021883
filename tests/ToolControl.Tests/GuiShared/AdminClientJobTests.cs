using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GuiShared.FileManagement;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControl.Database.Constants;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.ServiceInterface;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  The admin client's jobs where they rest on 001, 003 and 007: its database filled from the service, permissions, file pushes
    public class AdminClientJobTests
    {
        //  The service's tables as its DbStream sends them: the SuperUser profile, held by the super user at the root location
        private static object ServiceRows(DbStreamDataTypes type)
        {
            switch (type)
            {
                case DbStreamDataTypes.ProfileDownload:
                    // Id 1 is the profile that the EmployeeLocationProfileDownload row gives the
                    // super user at the root.
                    var profile = ProfileDefaults.ProtectedNameCreators[0].Generator();
                    profile.Id = 1;
                    return new List<WcfProfile> { profile };
                case DbStreamDataTypes.EmployeeLocationProfileDownload:
                    return new List<WcfProfileToLocation> { new WcfProfileToLocation { OwnerID = 1, LocationID = 1, ProfileID = 1 } };
                case DbStreamDataTypes.ServiceParameters:
                    return new WcfServiceParameters();
                default:
                    // Every other data type streams an empty list, so the sync finds nothing more
                    // to add.
                    return new List<object>();
            }
        }

        //  A new admin database holds the super user and no profile (profiles are the service's): DbSyncer.SyncWithService fills them in
        [Fact]
        public void SyncWithService_FillsAFreshAdminDatabaseWithTheServicesProfiles()
        {
            using (var rig = new UpdateRig())
            {
                // Before the sync, the admin database holds no profile, so even the super user
                // lacks the permission.
                Assert.False(new LocationTreeDb(rig.Connection).PermissionCheck(1, 1, Permissions.MasterToolsEdit));
                var serviceInfo = new WcfServiceInfo();
                var info = OverlayTests.Info.Create(new BlockingCollection<AbstractOverlayBaseVM>());
                ((OverlayTests.Info)(object)info).Values["ServiceWrapper"] = new ServiceOperationWrapper(info);
                // Each stream request is answered with the rows for the data type it asks for.
                var streams = Answers.Create<IFileStreamService>((op, args) => StreamHelpers.CreateStream(ServiceRows(((WcfDbStreamRequest)args[0]).DataType), serviceInfo));

                new DbSyncer(info).SyncWithService(streams, rig.Connection, serviceInfo);

                Assert.True(new LocationTreeDb(rig.Connection).PermissionCheck(1, 1, Permissions.MasterToolsEdit));
            }
        }

        //  The history: the filter goes to the service as an event-log stream request, and the rows it streams back are the ones shown
        [Fact]
        public void History_StreamsTheFilteredEventsFromTheService_AndShowsTheirRows()
        {
            using (var rig = new UpdateRig())
            {
                rig.AddLocation(11, LocationTypes.OrgLocation, 1, "Bay");
                var day = new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc);
                var logged = new WcfEventLog { ID = 5, EventTime = day.AddHours(3), ActionID = LogActions.ToolIssued, LocationSourceID = 11, ToolID = 7 };
                var serviceInfo = new WcfServiceInfo();
                var info = OverlayTests.Info.Create(new BlockingCollection<AbstractOverlayBaseVM>());
                var values = ((OverlayTests.Info)(object)info).Values;
                values["ServiceWrapper"] = new ServiceOperationWrapper(info);
                values["ServiceInfo"] = serviceInfo;
                // Only the event-log request gets rows. Any other request streams null.
                values["StreamInterface"] = Answers.Create<IFileStreamService>((op, args) => StreamHelpers.CreateStream(((WcfDbStreamRequest)args[0]).DataType != DbStreamDataTypes.EvenLogDownload ? null
                    : new List<EventDisplay> { new EventLogDb(rig.Connection).ConvertWcfEventToDisplayEvent(logged, ((WcfDbStreamRequest)args[0]).EventData, null) }, serviceInfo));

                // The filter covers one day, and the logged event falls three hours into it.
                var shown = new DbSyncer(info).SyncDisplayEventLogs(new WcfDbEventStreamRequest(day, day.AddDays(1), 1, "en", "Normal"));

                Assert.Equal((5, LogActions.ToolIssued, "Bay"), (shown.Single().ID, shown.Single().ActionID, shown.Single().LocationSourceName));
            }
        }

        //  The employee list and the delivery pickers ask with None: any profile held at the location lets the employee see it
        [Fact]
        public void PermissionNone_IsAnyProfileHeldAtOrAboveTheLocation()
        {
            using (var rig = new UpdateRig())
            {
                // Profile 5 grants only EmployeeInfoView. Employee 1 holds it at the root.
                new ProfileDb(rig.Connection).Add(new WcfProfile { Id = 5, Name = "Crib lead", Permissions = new[] { new WcfPermission(Permissions.EmployeeInfoView, true) } });
                rig.Execute("INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId) VALUES (1, 1, 5)");
                var tree = new LocationTreeDb(rig.Connection);

                // None passes for any profile held at the location. Employee 2 holds none.
                // MasterToolsEdit is not in profile 5.
                Assert.True(tree.PermissionCheck(1, 1, Permissions.None));
                Assert.False(tree.PermissionCheck(2, 1, Permissions.None));
                Assert.False(tree.PermissionCheck(1, 1, Permissions.MasterToolsEdit));
            }
        }

        //  A new picture or attachment with no stream channel: the service connection error the pusher's callers handle
        [Fact]
        public void FilePush_WithoutAStreamChannel_ReportsTheConnectionNeeded()
        {
            // A real file exists, so the push can fail only for lack of a channel.
            var file = Path.GetTempFileName();
            try
            {
                // Every IStreamingInfo member answers null, so no stream channel is available.
                var noChannel = Answers.Create<IStreamingInfo>((op, args) => null);
                var tcEx = Assert.Throws<ToolControlException>(() => new BaseFilePusher(new WcfFileTransferRequest { Type = FileTypes.Attachment }, file, noChannel).Push());
                Assert.Equal(ConditionCodes.ConnectionNeeded, tcEx.Condition.Condition);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
