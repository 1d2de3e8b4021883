/*
 * Decides badge log-ins from the local database once the base class has passed a scan through its
 * routing checks. It finds the employee by the scanned value and reads that employee's combined
 * profile permissions for this device's location. It then tests the permission held in
 * mLogInPermission. If the permission is present, BroadcastLogInEvent starts the log-in. An
 * unknown badge or a missing permission goes to OnUserAccessDenied, which records a failed-access
 * event and plays the denied sound.
 */
using System.Data.Common;
using Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static Common.Log;

namespace GuiShared.Device.Login
{
    public class LogInPermissionCheckerDb : AbstractLogInPermissionChecker
    {
        // if a locked down device, prevent Access if noAccess.IsActivated
        protected readonly bool mBlockAccessWhenLockedDown;

        // permission required to log in at this device
        protected Permissions mLogInPermission = Permissions.AccessDevice;

        /***************
         * Instantiation
         ***************/
        public LogInPermissionCheckerDb(IDeviceInfoBase info, LogInScanRouteRequest initialBlockingRequest = null, bool blockAccessWhenLockedDown = false) : base(info, initialBlockingRequest)
        {
            this.mBlockAccessWhenLockedDown = blockAccessWhenLockedDown;
        }
        protected override void CheckLogInRequest(UserScanData request)
        {
            // A connection is opened for each scan and disposed when the check ends, including
            // when an exception is thrown.
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                // find employee with badge, confirm that this employee is allowed to be here, then log them in
                EmployeeDb employeeRetrieval = new EmployeeDb(conn, false);
                // A null result means no employee holds this badge.
                WcfEmployee employee = employeeRetrieval.GetByBadge(request.ScanValue);

                // == no employee, throw conditions
                if (employee == null)
                {
                    Log.Write(string.Format("Badge {0} from {1} did not match any employee", request.ScanValue, request.ScanSource));

                    // employee is null here, and OnUserAccessDenied relies on that to decide what
                    // goes into the event.
                    OnUserAccessDenied(employee, request);
                }
                else
                {
                    // get combined permissions for employee profiles at this device location id
                    ProfileDb profileDb = new ProfileDb(conn, false);
                    // Permissions are combined across the employee's profiles and scoped to this
                    // device's location, so the same employee can be allowed at one location and
                    // denied at another.
                    WcfEmployeePermissions effectiveEmployeePermissions = profileDb.GetEmployeeCombinedPermissions(employee.Id, mInfo.DeviceLocation.Id);

                    // == employee does not have permissions to log in, throw conditions
                    if (!(effectiveEmployeePermissions[(int)mLogInPermission]))
                    {
                        Log.Write(string.Format("Employee {0} ({1}) did not have permission to access the device", employee.Id, employee.DisplayName));

                        OnUserAccessDenied(employee, request);
                    // == log in
                    }
                    else
                    {
                        //Login success, begin login event
                        BroadcastLogInEvent(request, employee);
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can replace or extend the denial handling. It saves the event
        /// first and then publishes the sound request.
        /// </summary>
        protected virtual void OnUserAccessDenied(WcfEmployee employee, UserScanData request)
        {
            // The raw scanned value goes into the qualifier only when no employee matched and the
            // scan did not come from the keyboard. A known employee is identified by id instead,
            // and typed input is never stored.
            mInfo.SaveEventLogToDatabase(AccessLogBuilder.UnlockedFailedUnauthorizedUser(mInfo.EventInfo,
                                                                                         employeeId: employee?.Id,
                                                                                         dataId: request.ScanSource.GetDataIdValueForScanSource(mInfo.GuiType),
                                                                                         qualifier: (employee == null) ? ((request.ScanSource == UserScanSources.Keyboard) ? null : request.ScanValue) : null));

            mInfo.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Device_AccessDenied));
        }
    }
}
