/*
 * Adds device operating-mode awareness to the logout monitor. Modes that suspend auto-logout stop
 * the timer and set ignore mode, and any other mode clears ignore mode and restarts the timer. The
 * subscription is made in the constructor and removed in Dispose before the base cleanup.
 */
using System;
using Common;
using Common.EventAggregator.Events;
using GuiShared.Device.Hardware;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using static Common.Log;

namespace GuiShared.Device.LogoutMonitor
{
    public abstract class AbstractDeviceLogoutMonitor : AbstractLogoutMonitor
    {
        public AbstractDeviceLogoutMonitor(IDisplayManagerBase info) : base(info)
        {
            mInfo.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Subscribe(OnChangeDeviceOperatingModeEvent);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Unsubscribe(OnChangeDeviceOperatingModeEvent);
            base.Dispose();
        }
        private void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
        {
            // Takes the base class lock so the mode flag and the timer change together.
            lock (mLockObject)
            {
                if (newMode.SuspendAutoLogoutTimer())
                {
                    mIsIgnoreMode = true;
                    Stop(true);
                }
                else
                {
                    mIsIgnoreMode = false;
                    Reset_NonStatic(true);
                }
            }
        }
    }
}
