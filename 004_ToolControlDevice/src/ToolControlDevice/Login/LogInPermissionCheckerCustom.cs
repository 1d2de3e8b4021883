/*
 * Hands a successful badge log-in to a callback supplied by the caller instead of broadcasting it.
 * The database permission checks inherited from the base class run unchanged, and only the final
 * step is redirected.
 */
using GuiShared;
using GuiShared.Device.Login;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
    public class LogInPermissionCheckerCustom : LogInPermissionCheckerDb
    {
        private readonly System.Action<WcfEmployee> mCustomLogInCallback;
        /// <summary>
        /// No initial blocking request is passed to the base. A null callback is allowed, and the
        /// log-in result is then dropped.
        /// </summary>
        public LogInPermissionCheckerCustom(IDeviceInfoBase info, System.Action<WcfEmployee> customLogInCallback, bool blockAccessWhenLockedDown = false) : base(info, null, blockAccessWhenLockedDown)
        {
            mCustomLogInCallback = customLogInCallback;
        }

        /// <summary>
        /// Receives the employee that passed the base checks and gives it only to the stored
        /// callback.
        /// </summary>
        protected override void BroadcastLogInEvent(UserScanData request, ToolControlSystem.Wcf.WcfEmployee employee)
        {
            mCustomLogInCallback?.Invoke(employee);
        }
    }
}
