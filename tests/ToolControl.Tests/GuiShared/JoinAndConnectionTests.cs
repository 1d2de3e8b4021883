/*
 * Covers a device's link to the service on a device rig. It checks the remapping of sub-locations
 * and compartments to the ids the service returns, the storing and clearing of resume-join
 * credentials, and the device-offline status on the device's own tool. It also checks a TCP
 * reachability test and software update version compatibility. Where a service or info object is
 * needed, Answers supplies it, answering from the operation name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Diagnostics;
using GuiShared.Events;
using GuiShared.FileManagement;
using GuiShared.GuiUpdaters;
using GuiShared.ServiceInterface;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  A device joining the service and keeping its connection: the device database (location 2, its tool 1) with the service played by a proxy
    public class JoinAndConnectionTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void SubLocations_GoWithTheirDeviceIds_AndTakeTheServiceIds_MovingALocationThatHoldsOneAside()
        {
            // Sub-location 3 sits under device location 2, and a root-level location already holds
            // id 100003.
            mRig.AddLocation(3, LocationTypes.WorkLocation, 2);
            mRig.AddLocation(100003, LocationTypes.WorkLocation, 1);
            var syncer = new DeviceSubLocationSyncer();

            var sent = Assert.Single(syncer.GetSubLocationSyncInfo(mRig.Connection, 2).SubLocations);
            Assert.Equal((3, 2), (sent.LocalLocationId, sent.LocalParentId));
            // The service's answer is applied by setting the id it gives directly on the sent
            // entry.
            sent.LocationUpdate.Location.Id = 100003;
            // Location 3 takes id 100003, and the row that held 100003 moves to id 4, so both
            // names survive.
            syncer.RemapSubLocations(mRig.Connection, new List<WcfDeviceLocationSyncInfo> { sent });

            Assert.Equal("L3", mRig.Scalar("SELECT Name FROM Locations WHERE ID = 100003"));
            Assert.Equal("L100003", mRig.Scalar("SELECT Name FROM Locations WHERE ID = 4"));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM Locations WHERE ID = 3"));
            // The device location's only child now carries the service id.
            Assert.Equal(new List<int> { 100003 }, new LocationTreeDb(mRig.Connection).GetListOfChildrenIds(2));
        }

        [Fact]
        public void Compartments_ChangedAtTheDevice_AreSent_AndTakeTheServiceIds()
        {
            // A new compartment (id 0) at location 2, number 7, for tool 1, written locally and
            // queued for the service.
            new CompartmentGuiUpdater(new List<WcfCompartmentUpdate> { new WcfCompartmentUpdate(new WcfCompartment(0, 2, CompartmentTypes.Tool, 7, 1), false) }, mRig.DeviceEventInfo)
                .Execute(1, new EventManager(), mRig.ConnectionString);
            // Answers any call by echoing the compartments with 100000 added to each id, so local
            // 1 comes back as 100001.
            var service = Answers.Create<IDeviceService>((op, args) => ((List<WcfCompartmentUpdate>)args[0])
                .Select(sent => new WcfCompartmentUpdate(new WcfCompartment(sent.ID + 100000, sent.LocationID, sent.Type, sent.CompartmentNumber, sent.ToolID), false)).ToList());

            CompartmentPendingUpdateHandler.Execute(mRig.Connection, new PendingUpdateDb(mRig.Connection), service);

            Assert.Equal(100001L, mRig.Scalar("SELECT ID FROM Compartments WHERE CompartmentNumber = 7"));
            // No top-priority entry means the queue is empty once the answer has been applied.
            Assert.Null(new PendingUpdateDb(mRig.Connection).GetTopPriority());
        }

        [Fact]
        public void ResumeJoin_KeepsTheCredentialsAndTheServiceForTheRestart_AndClearsThem()
        {
            var connection = new ServiceConnectionParameters("localhost", 59001, false);
            DeviceServiceResumeJoin.StoreCredentialsForRestart(new JoinServiceInfo(connection, "B-7"), mRig.Connection);
            var parameters = new DeviceParametersDb(mRig.Connection);

            // The token's text holds the badge, and its long holds the credential type.
            Assert.Equal(("B-7", (int?)AuthenticationCredentialTypes.Badge), (parameters.Get(ParameterNamesDevice.ResumeJoinServiceToken).ValueText, parameters.Get(ParameterNamesDevice.ResumeJoinServiceToken).ValueLong));
            Assert.Equal(59001, parameters.Get(ParameterNamesDevice.ServicePort).ValueLong);

            // Clearing also removes the computer name, both from the database and from the
            // connection parameters passed in.
            DeviceServiceResumeJoin.ClearRestartCredentials(mRig.Connection, new WcfDeviceParameters { ServiceConnectionParams = connection });

            Assert.Null(parameters.Get(ParameterNamesDevice.ResumeJoinServiceToken).ValueText);
            Assert.Null(parameters.Get(ParameterNamesDevice.ServiceComputerName).ValueText);
            Assert.Null(connection.ComputerName);
        }

        [Fact]
        public void DeviceStatus_IsSetAndCleared_OnTheDevicesTool_QueuedForTheServiceAndAnnounced()
        {
            var events = new EventManager();
            var announced = new List<int>();
            events.GetEvent<ToolUpdateEvent>().Subscribe(ids => announced.AddRange(ids));
            // Answers the connection string and event manager getters; every other getter gets
            // location 2.
            var info = Answers.Create<IDeviceInfoBase>((op, args) => op == "get_DbConnectionString" ? mRig.ConnectionString
                : op == "get_EventManager" ? events : (object)new WcfLocation(LocationTypes.LockerHub) { Id = 2 });

            DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.DISCONNECTED_FROM_SERVICE, info, 1);
            // Set a second time; the single announcement below shows the repeat was not announced
            // again.
            DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.DISCONNECTED_FROM_SERVICE, info, 1);

            Assert.True(DeviceStatusHelper.HasStatus(info, 1, ToolStatuses.DeviceOffline));
            var queued = new PendingUpdateDb(mRig.Connection).GetTopPriority();
            // The change is queued as a TOOL_STATUS update for tool 1 at location 2.
            Assert.Equal((PendingUpdateTypes.TOOL_STATUS, 1, 2), (queued.UpdateType, queued.ToolId, queued.LocationId));
            Assert.Equal(new[] { 1 }, announced);

            DeviceStatusHelper.UpdateDeviceStatusState(false, ToolStatuses.DISCONNECTED_FROM_SERVICE, info, 1);

            Assert.False(DeviceStatusHelper.HasStatus(info, 1, ToolStatuses.DeviceOffline));
            // Clearing removes DeviceOffline and announces tool 1 again.
            Assert.Equal(new[] { 1, 1 }, announced);
        }

        [Fact]
        public void TcpPing_PassesOnAListeningPort_AndReportsARefusedOne()
        {
            // Port 0 lets the system pick a free port, read back on the next line.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var monitor = new DiagnosticTestMonitor("TCP", ConditionLocations.SERVICE_CONNECTION, null);

            Assert.True(ServiceConnectionDiagnostics.TcpPingTest("localhost", port, monitor, 8000));
            Assert.Equal(ConditionCodes.IDLE, monitor.Result.Condition);

            listener.Stop();
            // After Stop the port refuses connections, and the same monitor now reports
            // SOCKET_CONNECTION_REFUSED.
            Assert.False(ServiceConnectionDiagnostics.TcpPingTest("localhost", port, monitor, 8000));
            Assert.Equal(ConditionCodes.SOCKET_CONNECTION_REFUSED, monitor.Result.Condition);
        }

        [Fact]
        public void SoftwareUpdate_WithinAMajorVersionIsTaken_AnotherMajorOrAnUnreadableVersionIsNot()
        {
            // Same major version 9, so no condition is returned and the update is taken.
            Assert.Null(UpdateFileGetter.CheckForUpdateCompatibility("9.15.2.0729", "9.16.0.0101", null));
            Assert.Equal(ConditionCodes.DeviceVersionOutdated, UpdateFileGetter.CheckForUpdateCompatibility("9.15.2.0729", "10.0.0.1", null).Condition);
            Assert.Equal(ConditionCodes.InvalidArgument, UpdateFileGetter.CheckForUpdateCompatibility("9.15.2.0729", "next", null).Condition);
        }
    }
}
