/*
 * Asks a user for a badge scan outside the normal log-in flow and returns the authenticated
 * employee to a caller-supplied callback. A custom permission checker is created on activation and
 * disposed on teardown. Its result closes the request only when an employee is returned.
 */
using System;
using GuiShared;
using GuiShared.Device.Login;
using GuiShared.ViewModels;
using ToolControlSystem.Wcf;


namespace ToolControlDevice.Login
{
    public class UserNonStandardLogInRequestVM : UserScanRequestVM
    {        
        private readonly Action<WcfEmployee> mLoginCallback;

        private LogInPermissionCheckerCustom mCustomLogInChecker;
        private readonly IDeviceInfoBase mDeviceInfo;

        /// <summary>
        /// Null is passed as the second base argument, so results are delivered only through the
        /// callback stored here.
        /// </summary>
        public UserNonStandardLogInRequestVM(string userPrompt, Action<WcfEmployee> callback, IDeviceInfoBase deviceInfo, int milliSecToShow = 10000, bool speakUserPrompt = false, Func<UserScanData, bool> filterMethod = null) : base(userPrompt, null, deviceInfo, milliSecToShow, speakUserPrompt, filterMethod)
        {
            mDeviceInfo = deviceInfo;
            mLoginCallback = callback;
        }

        protected override void ActivateSetup()
        {
            // A new checker is created on every activation, and its log-ins are routed to
            // OnLogInResult instead of being broadcast.
            mCustomLogInChecker = new LogInPermissionCheckerCustom(mDeviceInfo, OnLogInResult, false);   
        }

        /// <summary>
        /// A null employee is ignored, so the prompt stays open until a valid scan or its display
        /// time runs out.
        /// </summary>
        private void OnLogInResult(WcfEmployee result)
        {
            if (result != null)
            {
                mLoginCallback?.Invoke(result);
                OnFinished();
            }
        }

        /// <summary>
        /// Disposing the checker stops it from handling further scans after the view is torn down.
        /// </summary>
        protected override void DisposeTearDown()
        {
            mCustomLogInChecker.Dispose();
        }
    }
}
