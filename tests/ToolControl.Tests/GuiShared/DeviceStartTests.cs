using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Device.LogoutMonitor;
using GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  What the device's start joins: who is logged in as the device holds it
    public class DeviceStartTests
    {
        //  The device's info object as the monitor reads it: its events and config
        public class DeviceInfo : DispatchProxy
        {
            public readonly IEventAggregator Events = new EventManager();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case "get_EventManager": return Events;
                    case "get_DeviceConfig": return new WcfConfig { InactivityTimeoutSeconds = 1, DrawerOpenTimeoutSeconds = 1 };
                    default: return null;
                }
            }
        }

        private IDeviceInfoBase MakeInfo()
        {
            return DispatchProxy.Create<IDeviceInfoBase, DeviceInfo>();
        }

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
    }
}
