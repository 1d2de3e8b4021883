/*
 * Runs a caller-supplied action for an employee allowed to use a menu entry, without a full login.
 * An already logged-in employee who holds mRequiredPermissionWhenLoggedIn gets the action at once,
 * with no cleanup callback, and the overlay closes. Otherwise the overlay claims badge scans. A
 * scanned employee holding the scan-in permission puts the hardware layer into special admin mode,
 * and the action runs with a callback that leaves the mode and finishes the overlay. Refused scans
 * are written to the event log and play the access-denied sound.
 */
using System;
using GuiShared;
using GuiShared.Device.Login;
using GuiShared.Events;
using GuiShared.ViewModels;
using Common;
using Common.EventAggregator.Events;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.OverlayControls.Menu
{
    public class MenuOnlyAccessVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<Action<object>> mAccessActionWithCallback;
        private readonly IDeviceInfo mDeviceInfo;

        private readonly object mLockObject = new object();
        /// <summary>
        /// Set once a scanned employee is granted access and never cleared, so later scans are
        /// ignored until the overlay finishes.
        /// </summary>
        private volatile bool mLaunched = false;
        private readonly Permissions mRequiredPermissionWhenLoggedIn;
        private readonly Permissions mRequiredPermissionToScanIn;

        #region Properties

        /// <summary>
        /// Fixed text; this overlay never changes its instructions.
        /// </summary>
        public string MessageText { get; } = GUIStrings.ScanBadgeForAccess;

        #endregion

        #region Constructor

        public MenuOnlyAccessVM(string title, IDeviceInfo deviceInfo, Permissions scanInPermission, Permissions loggedInPermission, Action<Action<object>> accessActionWithCallback)
            : base(title, deviceInfo, HelpMenuKey.Unknown, false, 0, false)
        {
            mRequiredPermissionToScanIn = scanInPermission;
            mRequiredPermissionWhenLoggedIn = loggedInPermission;
            mDeviceInfo = deviceInfo;
            mAccessActionWithCallback = accessActionWithCallback;
        }

        #endregion

        #region methods

        public override void Activate()
        {
            // A logged-in employee without the permission gets no action, but the overlay still
            // finishes.
            if (Info.IsEmployeeLoggedIn)
            {
                if (mDeviceInfo.CurrentEmployeePermissionsAtDevice[(int)mRequiredPermissionWhenLoggedIn])
                {
                    // null is passed as the callback because no admin mode was entered, so there
                    // is nothing to undo.
                    mAccessActionWithCallback.Invoke(null);
                }

                OnFinished();
            }
            else
            {
                mDeviceInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, nameof(MenuOnlyAccessVM), "menu only access", OnUserScanDataEvent));
            }
        }

        private void OnUserScanDataEvent(UserScanData scanData)
        {
            lock (mLockObject)
            {
                // The lock serializes scans. Once access is launched, or while someone is logged
                // in, scans do nothing.
                if (mLaunched || mDeviceInfo.IsEmployeeLoggedIn)
                {
                    return;
                }

                bool hasPermissions = false;
                WcfEmployee employee;

                using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                {
                    conn.Open();
                    employee = new EmployeeDb(conn, false).GetByBadge(scanData.ScanValue);
                    if (employee is null)
                    {
                        Log.Write($"Badge {scanData.ScanValue} from {scanData.ScanSource} did not match any employee");
                    }
                    else
                    {
                        // Only the single scan-in permission is checked, indexed by its int value
                        // in the combined permissions for this device's location.
                        hasPermissions = new ProfileDb(conn, false).GetEmployeeCombinedPermissions(employee.Id, mDeviceInfo.DeviceLocation.Id)[(int)mRequiredPermissionToScanIn];
                        if (!hasPermissions)
                        {
                            Log.Write($"Employee id {employee.Id} ({employee.DisplayName}) did not have required permission of {mRequiredPermissionToScanIn}");
                        }
                    }
                }
                if (hasPermissions)
                {
                    // Admin mode is entered before mLaunched is set and the action runs.
                    // CleanupAfterAccessAction is the only code here that leaves it.
                    mDeviceInfo.HardwareLayer.SetSpecialAdminMode(employee, true, false, false);
                    mLaunched = true;
                    mAccessActionWithCallback.Invoke(CleanupAfterAccessAction);
                }
                else
                {
                    // A badge value is recorded only when no employee matched and the scan did not
                    // come from RFID. For example, a non-RFID scan with no match logs its value,
                    // while an RFID scan or a known employee records null.
                    string badgeIdTried = employee is null ? scanData.ScanSource == UserScanSources.Rfid ? null : scanData.ScanValue : null;
                    mDeviceInfo.SaveEventLogToDatabase(AccessLogBuilder.UnlockedFailedUnauthorizedUser(mDeviceInfo.EventInfo, employee?.Id, scanData.ScanSource.GetDataIdValueForScanSource(mDeviceInfo.GuiType), badgeIdTried));
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessDenied));
                }
            }
        }

        private void CleanupAfterAccessAction(object a)
        {
            Log.Write("Cleanup menu only log in access, restoring logged out state");

            // Clears the special admin mode set in OnUserScanDataEvent before finishing.
            mDeviceInfo.HardwareLayer.SetSpecialAdminMode(null, false, false, false);
            OnFinished();
        }

        protected override void OnFinished()
        {
            // Publishing with false releases the scan route claimed in Activate. This also runs
            // when Activate finishes directly for a logged-in employee, where no route was
            // claimed.
            mDeviceInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, nameof(MenuOnlyAccessVM), "menu only access", OnUserScanDataEvent));
            base.OnFinished();
        }

        #endregion
    }
}
