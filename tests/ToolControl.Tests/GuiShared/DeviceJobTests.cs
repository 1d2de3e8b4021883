/*
 * Runs a device's background jobs against the rig's device database through a scripted info
 * object: badge login, the service connection manager and the battery monitor. The constructor
 * fills mValues with the connection string, device, location, parameters and other entries, and
 * builds mInfo over them. Each test subscribes to mInfo's event manager, or watches the database,
 * and then waits with a timeout, because the results arrive asynchronously.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Common;
using GuiShared;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Login;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;
using Low = ToolControlHardware.Batteries.BatteryControlStatusFlags.BatteryControlStatusLowFlags;

namespace ToolControl.Tests.GuiShared
{
    //  A device's jobs as its state manager and info object start them: the device database (location 2 under the root, its tool 1)
    public class DeviceJobTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("TB000001");
        /// <summary>
        /// The named entries mInfo is built over; the connection test replaces Device after
        /// construction.
        /// </summary>
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
        private readonly IDeviceInfoBase mInfo;

        public DeviceJobTests()
        {
            mValues["DbConnectionString"] = mRig.ConnectionString;
            mValues["Device"] = new WcfDevice { SerialNumber = "TB000001", ToolId = 1 };
            mValues["DeviceLocation"] = new WcfLocation(LocationTypes.OpticalToolBox) { Id = 2 };
            mValues["DeviceParameters"] = new WcfDeviceParameters();
            mValues["EventInfo"] = mRig.DeviceEventInfo;
            mValues["GuiType"] = GuiTypes.Device;
            mValues["CurrentEmployee"] = EmployeeDefaults.EmployeeLocked;
            mValues["ObservableCollectionFactory"] = new Collections();
            mInfo = OverlayTests.Info.Create<IDeviceInfoBase>(new BlockingCollection<AbstractOverlayBaseVM>(), null, mValues);
            // Added last, because the wrapper is built from mInfo.
            mValues["ServiceWrapper"] = new ServiceOperationWrapper(mInfo);
        }

        public void Dispose() => mRig.Dispose();

        public class Collections : IObservableCollectionFactory
        {
            public ObservableCollectionRangeBase<T> Create<T>() => new ObservableCollectionRangeBase<T>();
        }

        //  A badge scanned: its employee logs in where a profile gives the device's access there; a badge without it is refused
        [Fact]
        public void Badge_LogsInItsEmployee_WithTheDevicesAccess_ABadgeWithoutItIsRefused()
        {
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 1, Badge = "B7" });
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 8, LastName = "Kim", HomeLocationId = 1, Badge = "B8" });
            new ProfileDb(mRig.Connection).Add(new WcfProfile { Id = 5, Name = "Device user", Permissions = new[] { new WcfPermission(Permissions.AccessDevice, true) } });
            new ProfileDb(mRig.Connection).Add(new WcfProfile { Id = 6, Name = "Viewer", Permissions = new[] { new WcfPermission(Permissions.EmployeeInfoView, true) } });
            // Both employees get a profile at the device's location 2: employee 7 gets the one
            // with AccessDevice, employee 8 one with only EmployeeInfoView.
            mRig.Execute("INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId) VALUES (7, 2, 5), (8, 2, 6)");
            // Collects each outcome as it is published, so TryTake can wait up to 30 seconds for
            // it.
            var outcomes = new BlockingCollection<string>();
            mInfo.EventManager.GetEvent<LogInStartEvent>().Subscribe(e => outcomes.Add("log in " + e.Id));
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Subscribe(s => outcomes.Add(s.Sound.ToString()));
            // Created only so that it handles the scans published below; the test keeps no
            // reference to it.
            new LogInPermissionCheckerDb(mInfo);

            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData("B7", UserScanSources.HandHeldScanner));
            // Each scan's outcome is awaited before the next scan is published, so first and
            // second belong to B7 and B8 in that order.
            Assert.True(outcomes.TryTake(out var first, 30000));
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData("B8", UserScanSources.HandHeldScanner));
            Assert.True(outcomes.TryTake(out var second, 30000));

            // B7 leads to a login for employee 7; B8 lacks AccessDevice there and gets the
            // access-denied sound instead.
            Assert.Equal(("log in 7", nameof(SoundFiles.Device_AccessDenied)), (first, second));
        }

        //  The service's channel as WCF makes it: the service played by a proxy that answers each operation
        public interface IServiceChannel : IDeviceService, ICommunicationObject
        {
        }

        /// <summary>
        /// CreateChannel ignores the address and returns the given proxy; the net.tcp endpoint only
        /// satisfies the base constructor.
        /// </summary>
        private class PlayedChannelFactory : DuplexChannelFactory<IDeviceService>
        {
            private readonly IDeviceService mService;

            public PlayedChannelFactory(object callback, IDeviceService service)
                : base(new InstanceContext(callback), new NetTcpBinding(), new EndpointAddress("net.tcp://localhost:1/DeviceService"))
            {
                mService = service;
            }

            public override IDeviceService CreateChannel(EndpointAddress address, Uri via) => mService;
        }

        //  The device connects with its serial number, then sends what it queued while offline (a tool it issued) and takes it off its queue
        [Fact]
        public void ConnectionManager_Connects_AndFlushesAPendingUpdate()
        {
            mRig.AddTool(100001, 10, IssueBehavior.Durable);
            mValues["Device"] = new WcfDevice { SerialNumber = "TB000001", ToolId = 100001 };
            var issue = new WcfIssuedToolUpdate(new WcfIssuedTool { EmployeeId = 1, LocationId = 1, IssuedTime = DateTime.UtcNow }, 1, 1, 0);
            // Writes the issue locally, which also queues it in PendingUpdates for the service.
            new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate> { new WcfToolChangeUpdate(100001, null, issue) }, mRig.DeviceEventInfo, null).Execute(1, mInfo.EventManager, mRig.ConnectionString);
            var sent = new ConcurrentQueue<string>();
            // Records what the device sends: the serial number passed to Connect and, for
            // UpdateTools, each tool id, marked " issued" when the update carries an issued tool.
            var service = Answers.Create<IServiceChannel>((op, args) =>
            {
                if (op == "Connect" || op == "UpdateTools")
                {
                    sent.Enqueue(op == "Connect" ? (string)args[0] : string.Join(",", ((List<WcfToolUpdate>)args[0]).Select(u => u.ToolID + (u.IssuedTool != null ? " issued" : ""))));
                }
                // Connect answers with the manager's own CURRENT_SOFTWARE_VERSION, UpdateTools
                // echoes its list back, and every other operation gets null.
                return op switch
                {
                    "Connect" => new WcfBasicConnectionInfo { SoftwareVersion = DeviceServiceConnectionManager.CURRENT_SOFTWARE_VERSION },
                    "GetServiceInfo" => new WcfServiceInfo(),
                    "UpdateTools" => args[0],
                    _ => null,
                };
            });
            mValues["ServiceInterface"] = service;
            // The factory takes the callback object the manager passes as the second argument.
            var connector = Answers.Create<IDeviceServiceConnector>((op, args) => op == "MakeDeviceChannelFactory" ? new PlayedChannelFactory(args[1], service) : null);

            var manager = new DeviceServiceConnectionManager("TB000001", new ServiceConnectionParameters("localhost", 59010, false), mInfo, connector, null);
            try
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                // Polls for up to 60 seconds until the issue has been sent and its pending row is
                // gone; Scalar's result is matched as a boxed long.
                while (DateTime.UtcNow < deadline && (!sent.Contains("100001 issued") || mRig.Scalar("SELECT COUNT(*) FROM PendingUpdates WHERE ToolID = 100001") is not 0L))
                {
                    Thread.Sleep(100);
                }
                Assert.True(manager.IsConnected);
                // Connect's serial number is the first thing recorded.
                Assert.Equal("TB000001", sent.First());
                Assert.Contains("100001 issued", sent);
                Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM PendingUpdates WHERE ToolID = 100001"));
            }
            finally
            {
                manager.Dispose();
            }
        }

        //  Without AC and with no battery holding charge, the monitor asks for a low-battery shutdown once its grace period has passed
        [Fact]
        public void BatteryMonitor_TurnsALowBatteryIntoAShutdownRequest()
        {
            // Reads a UPS health payload with a charge capacity and level, then flags showing slot
            // 1 present and powered by battery, so there is no AC.
            var status = new BatteryControlStatus(BatteryControlConfig.WithUPS);
            status.ExtractFromHealthPayload(BatteryStatusTests.Payload(PeripheralIds.BatteryUPS01, (PeripheralHealthCodes.ChargeCapacity, 4000), (PeripheralHealthCodes.ChargeLevel, 2)));
            status.ExtractFromHealthPayload(BatteryStatusTests.Flags(Low.Charger_UPS_Slot1Present | Low.Charger_UPS_Slot1PoweredByBattery, 0));
            var shutdowns = new BlockingCollection<ShutdownTypes>();
            mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Subscribe(r => shutdowns.Add(r.ShutdownType));
            using var monitor = new BatteryStatusMonitor(mInfo);

            monitor.BatteryStatusUpdated(status);

            // The long wait covers the grace period before the request is published.
            Assert.True(shutdowns.TryTake(out var shutdown, 120000));
            Assert.Equal(ShutdownTypes.LowBattery, shutdown);
        }
    }
}
