/*
 * Sends log-ins from the IBeam scan source to the front-door unlock event, and sends every other
 * scan source through the normal database log-in broadcast. The permission checks come from the
 * base class and never block on lock-down.
 */
using GuiShared;
using GuiShared.Device.Login;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
    public class LogInPermissionCheckerPortal : LogInPermissionCheckerDb
    {
        public LogInPermissionCheckerPortal(IDeviceInfoBase info, LogInScanRouteRequest initialBlockingRequest = null) : base(info, initialBlockingRequest, false)
        {
        }

        protected override void BroadcastLogInEvent(UserScanData request, ToolControlSystem.Wcf.WcfEmployee employee)
        {
            // Only IBeam scans are rerouted. The unlock event carries just the employee, so the
            // scan data is not passed on for that source.
            if (request.ScanSource == UserScanSources.IBeam)
            {
                mInfo.EventManager.GetEvent<Events.FrontDoorUnlockRequestEvent>().Publish(employee);
            }
            else
            {
                base.BroadcastLogInEvent(request, employee);
            }
        }
    }
}
