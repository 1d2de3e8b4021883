/*
 * Runs device setup in recovery mode, answering the setup steps from a stored DeviceRecoveryInfo
 * instead of asking the user. StartSetupProcess picks the next missing piece: the serial number
 * first, then the service connection. When both are already present it shows an unhandled-case
 * error. Validation and join failures open one dialog, whose callback either turns recovery mode
 * off and reinitializes the window, or shuts the device down. A successful service join unlocks
 * the device in memory and in the database, records that the corrupt database was restored, and
 * then continues with the base join handling.
 */
using System;
using Common;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace GuiShared.Device.NewDeviceSetup
{
    public class NewDeviceSetupDbRecover : AbstractNewDeviceSetupDb
    {
        /// <summary>
        /// Source of the serial number and service connection parameters used in place of user
        /// input.
        /// </summary>
        private DeviceRecoveryInfo mDeviceRecoveryInfo = null;

        public NewDeviceSetupDbRecover(IDeviceInfoBase info, DeviceRecoveryInfo recoveryInfo, INewDeviceSetupPlatformBuilder platformSpecificBuilder) : base(info, platformSpecificBuilder)
        {
            mDeviceRecoveryInfo = recoveryInfo;
        }

        /// <summary>
        /// Recovery mode never prompts, because StartSetupProcess supplies the serial number
        /// itself. Reaching this method throws NotSupportedException.
        /// </summary>
        protected override void PromptUserToStartNewDeviceProcess()
        {
            // don't call me - this method should not be hit in recovery mode
            throw new NotSupportedException();
        }

        /******************************
         * Override with restore params
         ******************************/
        public override void StartSetupProcess()
        {
            // A null serial number means setup has not got past that step yet, so the stored one
            // is entered as if typed. Validation results come back through the overrides below.
            if (mInfo.DeviceParameters.SerialNumber == null)
            {
                Log.Write("Device recovery mode is active, restoring with serial number: " + mDeviceRecoveryInfo.DeviceSerialNumber);
                OnSerialNumberEntered(mDeviceRecoveryInfo.DeviceSerialNumber);
            }
            else
            {
                // The serial number is already known, so the rest of the initial load runs before
                // the service connection is checked.
                mInfo.PostSerialNumberValidateInitLoad();
                if (mInfo.DeviceParameters.ServiceConnectionParams.ComputerName == null)
                {
                    Log.Write("Device recovery mode is active, validating stored service connection info");
                    // Join parameters come from the recovery file. Success or failure returns
                    // through OnServiceJoinSuccess or OnServiceJoinFailure.
                    LaunchJoinService(new JoinServiceInfo(mDeviceRecoveryInfo.GetServiceConnectionParameters()));
                }
                else
                {
                    ShowUnhandledCaseError();

                }
            }
        }

        /**********************
         * Override with failure
         **********************/

        private void ShowFailure(string failureDetailsString = null)
        {
            // The message lines are a header, an optional details line, a blank line and the
            // prompt. With no details it reads header, blank line, prompt.
            DialogOverlayVM overlay = new DialogOverlayVM(
                                            LocalizedText.GUIStrings.RecoveryMode + ": " + LocalizedText.GUIStrings.Failed // header
                                                + "\n"
                                                + (String.IsNullOrEmpty(failureDetailsString) ? String.Empty : failureDetailsString + "\n") //details
                                                + "\n" + LocalizedText.GUIStrings.SelectOptionPrompt, // prompt
                                            mInfo,
                                            (bool recoveryDisabled) =>
                                            {
                                                if (recoveryDisabled)
                                                {
                                                    Log.Write("User selected to disable recovery mode");

                                                    // Clearing the flag and writing it back before the
                                                    // reinitialize request means the relaunch uses the
                                                    // normal initialization rather than recovery.
                                                    DeviceRecoveryInfo recoveryInfo = DeviceRecoveryInfo.GetFromFile();
                                                    recoveryInfo.DeviceRecoveryIsActive = false;
                                                    recoveryInfo.WriteToFile();

                                                    // device is now online using default device init process, re-initialize target window to this process
                                                    mInfo.EventManager.GetEvent<Events.WindowReinitializeRequestEvent>().Publish(new Events.ReinitCustomInfo());
                                                }
                                                else
                                                {
                                                    Log.Write("User selected device recovery screen");

                                                    // When the callback gets false, recovery ends by
                                                    // calling Shutdown, and the persisted flag is left
                                                    // as it is.
                                                    Shutdown("User ended db recovery mode");
                                                }
                                            },

                                            LocalizedText.GUIStrings.Exit + ": " + LocalizedText.GUIStrings.RecoveryMode + "\n(" + LocalizedText.GUIStrings.ManualRecoveryRequired + ")",
                                            LocalizedText.GUIStrings.Shutdown,
                                            0,
                                            false,
                                            false,
                                            28);
            overlay.Launch();
        }
        protected override void OnInvalidSerialNumberProvided(ToolControlValidationException e)
        {
            // Invalid and blank serial numbers and join failures all reach the same dialog,
            // differing only in the details line.
            ShowFailure(LocalizedText.GUIStrings.SerialNumber + " " + LocalizedText.GUIStrings.Invalid);
        }
        protected override void OnNoSerialNumberProvided()
        {
            ShowFailure(LocalizedText.GUIStrings.SerialNumber + ": " + LocalizedText.GUIStrings.CannotBeBlank);
        }
        protected override void OnServiceJoinFailure()
        {
            ShowFailure();
        }

        /**************************
         * Override with unlocking
         **************************/

        protected override void OnServiceJoinSuccess()
        {
            // unlock the device
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // The in-memory parameter and the stored one are both cleared, so the running
                // session and later loads agree that the device is unlocked.
                mInfo.DeviceParameters.Locked = false;
                var parametersDb = new DeviceParametersDb(conn);
                parametersDb.UpdateSingleParameter(ParameterNamesDevice.Locked, isLocked: false);
            }

            // The restore event is saved after the unlock is written and before the base logic
            // runs.
            mInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.CorruptDbRestoredFromBackup(mInfo.EventInfo));

            // fall back to parent logic
            base.OnServiceJoinSuccess();
        }
    }
}
