/*
 * Drives AutoLogoutMonitor through a proxy device info whose config sets both timeouts to one
 * second, publishing employee and operating-mode events on the proxy's event manager and catching
 * the monitor's three events on semaphores. The single test runs four phases in order, each
 * starting with a login: inactivity ends the session; an open drawer raises the drawer timeout,
 * and closing it clears the condition before inactivity fires again; a locked employee published
 * right after the login stops the timeout; and so does a switch to diagnostic mode.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.LogoutMonitor;
using GuiShared.Events;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    public class LogoutMonitorTests
    {
        //  The device's info object as the monitor reads it: its events and its config's timeouts
        public class DeviceInfo : DispatchProxy
        {
            public readonly IEventAggregator Events = new EventManager();
            /// <summary>
            /// One second for both timeouts keeps each phase short, and the 5000 ms waits below
            /// leave wide margin for timer jitter.
            /// </summary>
            public readonly WcfConfig Config = new WcfConfig { InactivityTimeoutSeconds = 1, DrawerOpenTimeoutSeconds = 1 };

            /// <summary>
            /// Only the EventManager getter receives Events; every other call on the proxy receives
            /// Config.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name == "get_EventManager" ? Events : Config;
        }

        [Fact]
        public async Task AutoLogout_EndsTheSession_AnOpenDrawerNagsUntilClosed_ALogOutOrDiagnosticsStopIt()
        {
            // The proxy's runtime type derives from DeviceInfo, so the cast through object on the
            // next line reaches its Events field.
            var info = DispatchProxy.Create<IDeviceInfoBase, DeviceInfo>();
            var events = ((DeviceInfo)(object)info).Events;
            using var monitor = new AutoLogoutMonitor(info);
            // Each semaphore starts at zero, so each WaitAsync completes once per event raised and
            // consumes that occurrence.
            var inactive = new SemaphoreSlim(0);
            var drawerOpenTooLong = new SemaphoreSlim(0);
            var cleared = new SemaphoreSlim(0);
            monitor.InactivityTimeoutEvent += () => inactive.Release();
            monitor.DrawerOrDoorOpenTimeoutEvent += () => drawerOpenTooLong.Release();
            monitor.TimeoutConditionClearedEvent += () => cleared.Release();

            events.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(new WcfEmployee { Id = 7 });
            Assert.True(await inactive.WaitAsync(5000));

            events.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(new WcfEmployee { Id = 7 });
            // The state change with a nonzero byte reports the drawer open, and the all-zero one
            // on the clear step closes it; inactivity is expected only after the close.
            monitor.DrawerStateChanged(new DrawerStateChangeData(new byte[] { 1, 0 }));
            Assert.True(await drawerOpenTooLong.WaitAsync(5000));
            monitor.DrawerStateChanged(new DrawerStateChangeData(new byte[] { 0, 0 }));
            Assert.True(await cleared.WaitAsync(5000));
            Assert.True(await inactive.WaitAsync(5000));

            events.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(new WcfEmployee { Id = 7 });
            events.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(EmployeeDefaults.EmployeeLocked);
            // 2500 ms is over twice the timeout, so a timer still running after the lock would
            // have fired.
            Assert.False(await inactive.WaitAsync(2500));

            events.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(new WcfEmployee { Id = 7 });
            events.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostic);
            Assert.False(await inactive.WaitAsync(1500));
        }
    }
}
