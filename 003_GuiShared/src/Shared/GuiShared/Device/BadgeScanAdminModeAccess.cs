using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.Device
{
    // Admin Mode access for doors and drawers
    public class BadgeScanAdminModeAccess : AbstractAdminModeAccess
    {
        #region Constructor
        public BadgeScanAdminModeAccess(IDeviceInfoBase deviceInfoBase, Action<Action> launchCallback, bool autoLogoutOverride = false, string noServiceConnectionMessageOverride = null) :
            base(deviceInfoBase, launchCallback, autoLogoutOverride, noServiceConnectionMessageOverride)
        {
        }
        #endregion
        #region Background Processes
        /// <summary>
        /// Completes the admin log in without asking for credentials, relying on the employee
        /// already logged in at the device. If no one is logged in, the callback gets null, which
        /// reports a failed log in.
        /// </summary>
        protected override void PerformServiceLogIn(Action<WcfEmployee> logInResultCallback)
        {
            if (mDeviceInfoBase.IsEmployeeLoggedIn)
            {
                // this is a simplified log in, which assumes the authentication has already been done locally via badge scan
                //   the device should not be in its inactive state anyways, so it should have an employee logged in

                // continue normal log in
                LogInWithBadgeData(logInResultCallback, mDeviceInfoBase.CurrentEmployee);
            }
            else
            {
                logInResultCallback.Invoke(null);
            }
        }
        #endregion
        #region Helper
        private void LogInWithBadgeData(Action<WcfEmployee> callback, WcfEmployee employee)
        {
            // Only a non-null result from the wrapped service call counts as success. The callback
            // then gets the local employee, not anything the service returned.
            if (mDeviceInfoBase.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.Service_BadgeScan_Check_AdminMode, () => { return mDeviceInfoBase.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, employee.Badge); }) != null)
            {
                callback?.Invoke(employee);
            }
            else
            {
                callback?.Invoke(null);
            }
        }
        #endregion
    }
}
