/*
 * Runs a device log in as a fixed chain of steps tracked in mStep. StartLogIn first loads the
 * employee's combined permissions for this location, then RunStep calls the hook for the current
 * step. Each step, whether in a subclass or here, must end with AdvanceLogInProcess. That call
 * stops the chain at the first result other than Ok, or else moves to the next enum value.
 * Complete writes the result into mLogInData and hands it to the callback at most once. Exceptions
 * from the database or from any step end the log in with UnknownError.
 */
using System;
using System.Data.Common;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Login;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
    //  The checks a log in at the device passes, one after the other, once the badge is accepted: the issued tool
    //  lock out, the biometrics, the work location; then the device's banner, and last the hardware's own log in (the
    //  toolbox unlocks, the locker's door opens). A check ends with AdvanceLogInProcess.
    public abstract class AbstractLogInStateManager
    {
        /// <summary>
        /// The member order is the step order, because AdvanceLogInProcess moves on with mStep++. A
        /// new step must be inserted at its place, before Complete.
        /// </summary>
        private enum LogInSteps
        {
            IssuedToolLockOut,
            Biometric,
            WorkLocation,
            Banner,
            Hardware,
            Complete,
        }

        protected readonly IDeviceInfo mInfo;
        protected readonly IMainHwInterface mHardware;
        protected LogInCompleteData mLogInData;
        /// <summary>
        /// Empty until StartLogIn loads it, so a subclass that reads it before then sees no
        /// permissions.
        /// </summary>
        protected bool[] mLoginPermissions = new bool[0];
        private LogInSteps mStep;
        private Action<LogInCompleteData> mCallback;

        protected AbstractLogInStateManager(IDeviceInfo info, IMainHwInterface hw)
        {
            mInfo = info;
            mHardware = hw;
        }

        protected abstract void IssuedToolLockOutCheck();
        protected abstract void BiometricCheck();
        protected abstract void WorkLocationCheck();
        protected abstract ValueTuple<string, double?> GetBannerText();

        public void StartLogIn(WcfEmployee employee, Action<LogInCompleteData> callback)
        {
            StartLogIn(new LogInCompleteData { Employee = employee }, callback);
        }

        //  a log in again with what an earlier one gave (the employee, the audit mode)
        public void StartLogIn(LogInCompleteData logInData, Action<LogInCompleteData> callback)
        {
            var employee = logInData.Employee;
            // Callback and data are stored before the database call, so the Complete on a database
            // failure still reaches this caller.
            mCallback = callback;
            mLogInData = logInData;
            try
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    mLoginPermissions = new ProfileDb(conn).GetEmployeeCombinedPermissions(employee.Id, mInfo.DeviceLocation.Id);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                Complete(ConditionCodes.UnknownError);
                return;
            }
            // Reset to the first step on each start, so the same manager can run another log in.
            mStep = LogInSteps.IssuedToolLockOut;
            RunStep();
        }

        protected void AdvanceLogInProcess(ConditionCodes result)
        {
            if (result != ConditionCodes.Ok)
            {
                Complete(result);
                return;
            }
            // For example, after Biometric reports Ok, mStep becomes WorkLocation. The Hardware
            // step reports to OnHardwareLogInResult instead of here.
            mStep++;
            RunStep();
        }

        private void RunStep()
        {
            try
            {
                switch (mStep)
                {
                    case LogInSteps.IssuedToolLockOut:
                        IssuedToolLockOutCheck();
                        break;
                    case LogInSteps.Biometric:
                        BiometricCheck();
                        break;
                    case LogInSteps.WorkLocation:
                        // A suppressed prompt counts as passed. AdvanceLogInProcess runs
                        // synchronously, so the Banner step starts inside this call.
                        if (mInfo.DeviceConfig.SuppressWorkLocationsPrompt)
                            AdvanceLogInProcess(ConditionCodes.Ok);
                        else
                            WorkLocationCheck();
                        break;
                    case LogInSteps.Banner:
                        ShowBanner();
                        break;
                    case LogInSteps.Hardware:
                        mHardware.LogIn(OnHardwareLogInResult);
                        break;
                    // Reached at LogInSteps.Complete, which reports NoError rather than Ok.
                    default:
                        Complete(ConditionCodes.NoError);
                        break;
                }
            }
            catch (Exception e)
            {
                // A step that throws ends the log in with UnknownError. A step that returns
                // without calling AdvanceLogInProcess leaves the log in waiting.
                Log.Write(e);
                Complete(ConditionCodes.UnknownError);
            }
        }

        private void ShowBanner()
        {
            // Only the text is used; the tuple's second item is ignored here.
            string banner = GetBannerText().Item1;
            if (string.IsNullOrWhiteSpace(banner))
            {
                AdvanceLogInProcess(ConditionCodes.Ok);
                return;
            }
            // The next step starts only when the message overlay calls back.
            new MessageOverlayVM(banner, mInfo, () => AdvanceLogInProcess(ConditionCodes.Ok)).Launch();
        }

        //  the user may log in without the hardware (InitContinueRequested) or despite its failure (LoginDespiteFailures):
        //  either way the hardware did not open
        private void OnHardwareLogInResult(ConditionCodes result)
        {
            // For example, InitContinueRequested gives HardwareBypassed true and result NoError.
            // LoginDespiteFailures also gives bypassed true, but that code is passed on as the
            // result.
            mLogInData.HardwareBypassed = result == ConditionCodes.InitContinueRequested || result == ConditionCodes.LoginDespiteFailures;
            Complete(result == ConditionCodes.InitContinueRequested ? ConditionCodes.NoError : result);
        }

        private void Complete(ConditionCodes result)
        {
            mLogInData.Result = result;
            var callback = mCallback;
            // Cleared before the call, so a later Complete finds no callback and the caller is
            // told only once.
            mCallback = null;
            callback?.Invoke(mLogInData);
        }
    }
}
