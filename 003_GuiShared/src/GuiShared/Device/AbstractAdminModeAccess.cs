using System;
using ToolControlSystem.Wcf;

namespace GuiShared.Device
{
    //  Admin mode at a device (its doors and drawers) for an employee the service logs in
    public abstract class AbstractAdminModeAccess
    {
        protected readonly IDeviceInfoBase mDeviceInfoBase;
        protected readonly Action<Action> mLaunchCallback;
        protected readonly bool mAutoLogoutOverride;
        protected readonly string mNoServiceConnectionMessageOverride;

        protected AbstractAdminModeAccess(IDeviceInfoBase deviceInfoBase, Action<Action> launchCallback, bool autoLogoutOverride = false, string noServiceConnectionMessageOverride = null)
        {
            mDeviceInfoBase = deviceInfoBase;
            mLaunchCallback = launchCallback;
            mAutoLogoutOverride = autoLogoutOverride;
            mNoServiceConnectionMessageOverride = noServiceConnectionMessageOverride;
        }

        //  The employee the service logged in, null when it did not
        protected abstract void PerformServiceLogIn(Action<WcfEmployee> logInResultCallback);
    }
}
