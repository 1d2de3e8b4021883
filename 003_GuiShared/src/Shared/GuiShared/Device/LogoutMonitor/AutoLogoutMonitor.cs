/*
 * Chooses between two timeouts: the drawer-open timeout while a drawer or door is open, and the
 * inactivity timeout otherwise. It raises DrawerOrDoorOpenTimeoutEvent when the open timeout
 * expires.
 */
using System.Threading;
using Common;
using Common.EventAggregator.Events;
using GuiShared.Device.Hardware;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using static Common.Log;

namespace GuiShared.Device.LogoutMonitor
{
    public class AutoLogoutMonitor : AbstractDeviceLogoutMonitor
    {
        /// <summary>
        /// Static, so it is shared by every instance. Drawer and door updates overwrite the same
        /// flag, so a drawer opening followed by a door closing leaves it false.
        /// </summary>
        static private bool mIsDrawerOrDoorOpen = false;
        public event SimpleDelegate DrawerOrDoorOpenTimeoutEvent;

        public AutoLogoutMonitor(IDeviceInfoBase info) : base(info)
        {
        }

        public void DrawerStateChanged(DrawerStateChangeData drawerStateChangeData)
        {
            lock (mLockObject)
            {
                mIsDrawerOrDoorOpen = drawerStateChangeData.IsOpen;
                // The reset picks up the new interval from GetIntervalInSeconds.
                Reset_NonStatic();
            }
        }

        public void DoorStatusUpdatedEvent(DoorStatusData newStatus)
        {
            lock (mLockObject)
            {
                mIsDrawerOrDoorOpen = !newStatus.IsClosed;
                Reset_NonStatic();
            }
        }

        protected override int GetIntervalInSeconds()
        {
            // Returns 0 when mInfo is not an IDeviceInfoBase or has no DeviceConfig.
            return mIsDrawerOrDoorOpen ? (mInfo as IDeviceInfoBase)?.DeviceConfig?.DrawerOpenTimeoutSeconds ?? 0 : (mInfo as IDeviceInfoBase)?.DeviceConfig?.InactivityTimeoutSeconds ?? 0;
        }

        protected override bool SpecialTimerElapsedHandler()
        {
            if (mIsDrawerOrDoorOpen)
            {
                Log.Write("Timer elapsed: Drawer or Door Open Timeout");
                DrawerOrDoorOpenTimeoutEvent?.Invoke();
                // True marks the elapsed tick as handled here; false is returned when nothing is
                // open.
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
