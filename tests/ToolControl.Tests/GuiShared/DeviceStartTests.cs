using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Device.LogoutMonitor;
using GuiShared.Events;
using GuiShared.ServiceInterface;
using ToolControl.Database.Getters;
using ToolControl.Tests.Database;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  What the device's start joins: who is logged in as the device holds it, and the service's changes applied through the callback contract
    public class DeviceStartTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("TB000001");

        //  The device's info object as the monitor and the callbacks read it: its database, events, type, location and config
        public class DeviceInfo : DispatchProxy
        {
            public readonly IEventAggregator Events = new EventManager();
            public UpdateRig Rig;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case "get_EventManager": return Events;
                    case "get_DbConnectionString": return Rig.ConnectionString;
                    case "get_GuiType": return GuiTypes.Device;
                    case "get_DeviceLocation": return new WcfLocation(LocationTypes.OpticalToolBox) { Id = 2 };
                    case "get_DeviceConfig": return new WcfConfig { InactivityTimeoutSeconds = 1, DrawerOpenTimeoutSeconds = 1 };
                    default: return null;
                }
            }
        }

        private IDeviceInfoBase MakeInfo()
        {
            var info = DispatchProxy.Create<IDeviceInfoBase, DeviceInfo>();
            ((DeviceInfo)(object)info).Rig = mRig;
            return info;
        }

        public void Dispose() => mRig.Dispose();

        [Fact]
        public async Task LogOut_ToTheLockedEmployee_StopsTheAutoLogout()
        {
            var info = MakeInfo();
            using var monitor = new AutoLogoutMonitor(info);
            var inactive = new SemaphoreSlim(0);
            monitor.InactivityTimeoutEvent += () => inactive.Release();

            info.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(new WcfEmployee { Id = 7 });
            info.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(EmployeeDefaults.EmployeeLocked);

            Assert.False(await inactive.WaitAsync(2500));
        }

        [Fact]
        public void ServicePushes_AreSavedAndAnnounced_TheDevicesOwnLocationDeactivatedShutsItDown()
        {
            var info = MakeInfo();
            var callbacks = new ServiceCallbacks(info, "TB000001", null);
            var shifts = new List<int>();
            var shutdowns = new List<ShutdownTypes>();
            info.EventManager.GetEvent<ShiftUpdateEvent>().Subscribe(shifts.Add);
            info.EventManager.GetEvent<ShutdownRequestEvent>().Subscribe(r => shutdowns.Add(r.ShutdownType));

            callbacks.ShiftUpdate("TB000001", new WcfShift { Id = 5, Name = "Early", StartTime = 360, EndTime = 840, DayCode = 31 });
            callbacks.ShiftUpdate("TB000002", new WcfShift { Id = 6, Name = "Late", StartTime = 840, EndTime = 1320, DayCode = 31 });
            var location = new WcfLocationGetter(mRig.Connection).GetByPrimaryKey(2);
            location.Deactivated = true;
            callbacks.LocationUpdate("TB000001", new WcfLocationUpdate { Location = location, ParentId = 1 });

            Assert.Equal("Early", new WcfShiftGetter(mRig.Connection).GetByPrimaryKey(5).Name);
            Assert.Null(new WcfShiftGetter(mRig.Connection).GetByPrimaryKey(6));
            Assert.Equal(new[] { 5 }, shifts);
            Assert.Equal(new[] { ShutdownTypes.LocationDeactivated }, shutdowns);
            Assert.False(new WcfLocationGetter(mRig.Connection).GetByPrimaryKey(2).Deactivated);
        }
    }
}
