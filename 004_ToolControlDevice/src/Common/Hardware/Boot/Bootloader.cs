/*
 * Drives a device bootloader through a state machine. Start sends a boot status query. Once a
 * derived class hands the reply to ProcessBootStatus, the reply decides whether to switch the
 * device to its application, start a programming attempt, or end the run. Commands that expect a
 * reply go through a CommunicationRetryer, and if it fails the run ends with
 * NoResponseFromHardwareDevice. Every ending passes through Finished, which logs non-success
 * results, returns the state to Idle and hands the result to the derived class's
 * OnBootProcessFinished. Derived classes supply response handling, the mode change and the
 * programming step.
 */
using System;

using Common;
using GuiShared.ViewModels;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.Boot
{
    public abstract class Bootloader : IHardwareInitializer, IDisposable
    {
        /// <summary>
        /// Stored by Start for derived classes; the base class never invokes it.
        /// </summary>
        protected Action<ConditionInfo> mResultsCallback;

        /// <summary>
        /// Raised through SendStatusMessage with progress text, such as the erasing and programming
        /// percentages from the flash subclass.
        /// </summary>
        public event Action<String> StatusUpdated;


        /// <summary>
        /// Payload byte for BOOT_EXECUTE_APP; that command is sent with a zero timeout, so no reply
        /// is awaited.
        /// </summary>
        public const byte BOOT_EXECUTE_CONFIRM_BYTE = 0xA3;
        /// <summary>
        /// Starting value of mRemainingProgramAttempts; with 2, the flash subclass allows two
        /// erase-and-program passes before failing with PcbFlashFailed.
        /// </summary>
        const Int32 ALLOWED_PROGRAMMING_ATTEMPTS = 2;    // Max may depend on device capabilities

        /// <summary>
        /// Idle is the only state from which Start is accepted, and Finished always sets it.
        /// </summary>
        protected enum BootLoaderStates { Idle, InitialBootStatusQuery, Erasing, Programming, ProgrammingFinalize, FinalBootStatusQuery, ManualCommands }

        protected String mIdentifier;

        protected UInt16 mExpectedVersion;
        protected UInt16 mExpectedChecksum;


        protected BootLoaderStates mCurrentState;
        protected int mRemainingProgramAttempts;
        /// <summary>
        /// Timeout for status queries and program lines; a value of 0 would send them once without
        /// the retry monitor.
        /// </summary>
        protected readonly int mStandardTimeoutMillisecs;

        /// <summary>
        /// Set before every send so the response handler can check whether an incoming message
        /// answers the last command and tell the retry monitor it succeeded.
        /// </summary>
        protected HardwareCommands mPreviousCommand = HardwareCommands.NULL_COMMAND; // to allow verification of responses for fast commands
        protected IHardwareInterface mHardwareInterface;

        protected CommunicationRetryer mRetryMonitor;

        /// <summary>
        /// Subscribes to the interface events at once, so messages can arrive in any state; Dispose
        /// removes the handlers. Neither Start nor Finished resets mRemainingProgramAttempts, so
        /// attempts used by one run carry into the next Start on the same object.
        /// </summary>
        protected Bootloader(string identity, IHardwareInterface hwInterface, UInt16 version, UInt16 checksum, int standardTimeoutMillisecs, int commandRetryAttempts)
        {
            mIdentifier = identity;

            mHardwareInterface = hwInterface;
            mHardwareInterface.MessageReceived += OnHardwareResponse;
            mHardwareInterface.ConnectionChangedEvent += OnHardwareInterfaceConnectionChanged;

            mRetryMonitor = new CommunicationRetryer(commandRetryAttempts, true, identity);

            mExpectedVersion = version;
            mExpectedChecksum = checksum;

            mCurrentState = BootLoaderStates.Idle;
            mRemainingProgramAttempts = ALLOWED_PROGRAMMING_ATTEMPTS;
            mStandardTimeoutMillisecs = standardTimeoutMillisecs;
        }

        /// <summary>
        /// Each reference is nulled after release, so a second call does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (mHardwareInterface != null)
            {
                mHardwareInterface.MessageReceived -= OnHardwareResponse;
                mHardwareInterface.ConnectionChangedEvent -= OnHardwareInterfaceConnectionChanged;
                mHardwareInterface = null;
            }
            if (mRetryMonitor != null)
            {
                mRetryMonitor.Dispose();
                mRetryMonitor = null;
            }
        }

        /// <summary>
        /// A Start while a run is active throws instead of replacing the callback; every run begins
        /// with a boot status query.
        /// </summary>
        public virtual void Start(Action<ConditionInfo> callback)
        {
            if (mCurrentState == BootLoaderStates.Idle)
            {
                mResultsCallback = callback;
                mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                SendBootStatusCommand();
            }
            else
            {
                throw new InvalidOperationException("Attempt to BootDevice when a boot operation is already active");
            }
        }

        /// <summary>
        /// Goes through Finished, so the state returns to Idle and the derived class receives
        /// UserStoppedHardwareOperation whatever state the run was in.
        /// </summary>
        public void CancelBootProcess()
        {
            Finished(ConditionCodes.UserStoppedHardwareOperation);
        }

        protected virtual String LogCurrentState()
        {
            return $"Current State = {mCurrentState} remaining attempts {mRemainingProgramAttempts}";
        }

        protected void SendStatusMessage(String message)
        {
            StatusUpdated?.Invoke(message);
        }

        /// <summary>
        /// A positive timeout hands the send to the retry monitor, together with
        /// OnRetryMonitorFailed as its failure callback. A zero or negative timeout sends once and
        /// awaits nothing, as SendBootExecuteCommand does.
        /// </summary>
        protected void SendCommandToDevice(HardwareCommands command, Byte[] payload, int timeoutMillisecs)
        {
            mPreviousCommand = command;

            if (timeoutMillisecs > 0)  // if command has a response, use hardware command queue with retries
            {
                mRetryMonitor.SendCommandWithRetry(() => { mHardwareInterface.CommandSend(command, payload); }, OnRetryMonitorFailed, timeoutMillisecs, command.ToString());
            }
            else
            {
                mHardwareInterface.CommandSend(command, payload);
            }
        }

        void OnRetryMonitorFailed()
        {
            Finished(ConditionCodes.NoResponseFromHardwareDevice);
        }


        /// <summary>
        /// The base class ignores connection changes; derived classes override this to react to
        /// them.
        /// </summary>
        protected virtual void OnHardwareInterfaceConnectionChanged(System.Object sender, bool isConnected)
        {
        }


        /// <summary>
        /// Called to signify the loader is completed with the SUCCESS, USER CANCELLED, or FAILURE results
        /// </summary>
        /// <param name="results">The status condition enum</param>
        protected virtual void Finished(ConditionCodes results, ConditionLocations? location = null, String details = null)
        {
            // Success is not logged here; failures include LogCurrentState, which derived classes
            // extend with programming progress.
            if (results != ConditionCodes.SUCCESS)
            {
                Common.Log.Write($"{mIdentifier}: Result {results} {LogCurrentState()}");
            }

            // Reset before the callback, so OnBootProcessFinished can call Start again without
            // hitting the already-active exception.
            mCurrentState = BootLoaderStates.Idle;

            OnBootProcessFinished(results, location, details);
        }


        /// <summary>
        /// All three must match: the reported version, the calculated checksum and the stored
        /// checksum.
        /// </summary>
        protected virtual bool BootStatusIsValid(BootStatusResponse reportedBootStatus)
        {
            return (reportedBootStatus.Version == mExpectedVersion)
                && (reportedBootStatus.CalculatedChecksum == mExpectedChecksum)
                && (reportedBootStatus.StoredChecksum == mExpectedChecksum);
        }

        /// <summary>
        /// Only the two query states act on a report; in any other state it is only logged. In
        /// InitialBootStatusQuery, a device staying in boot with a valid image moves to
        /// FinalBootStatusQuery and is asked to change mode. An invalid image starts a programming
        /// attempt. A device not staying in boot is asked to change mode with the state left
        /// unchanged, so its next report is judged again as an initial one.
        /// </summary>
        protected virtual void ProcessBootStatus(BootStatusResponse reportedBootStatus)
        {
            Log.Write($"{mIdentifier}: {mCurrentState} {reportedBootStatus.LogInfo()}");

            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                if (reportedBootStatus.BootModeStatus == BootStatusResponse.BootModeStatusValues.BOOT_STAY_IN_BOOT)
                {
                    if (BootStatusIsValid(reportedBootStatus))
                    {
                        mCurrentState = BootLoaderStates.FinalBootStatusQuery;
                        ChangeDeviceBootMode(reportedBootStatus);
                    }
                    else
                    {
                        ProgramAttemptStart(reportedBootStatus);
                    }
                }
                else
                {
                    ChangeDeviceBootMode(reportedBootStatus);
                }
            }
            else if (mCurrentState == BootLoaderStates.FinalBootStatusQuery)
            {
                // The report after the mode change decides the run: a valid one ends in SUCCESS,
                // any other in NewCodeBootFailed.
                if (BootStatusIsValid(reportedBootStatus))
                {
                    mCurrentState = BootLoaderStates.Idle;
                    Finished(ConditionCodes.SUCCESS);
                }
                else
                {
                    Log.Write(Log.Type.FAILURE_ANALYSIS, $"{mIdentifier}: Invalid boot status");
                    Finished(ConditionCodes.NewCodeBootFailed);
                }
            }
        }



        protected void SendBootExecuteCommand()
        {
            SendCommandToDevice(HardwareCommands.BOOT_EXECUTE_APP, new Byte[] { BOOT_EXECUTE_CONFIRM_BYTE }, 0);  // No response expected
        }

        /// <summary>
        /// Uses the standard timeout, so the query goes through the retry monitor and its failure
        /// path.
        /// </summary>
        protected void SendBootStatusCommand()
        {
            SendCommandToDevice(HardwareCommands.BOOT_GET_STATUS, new Byte[] { }, mStandardTimeoutMillisecs);
        }

        #region Pure Virtual Methods

        /// <summary>
        /// Receives every final result from Finished, including retry monitor failures and user
        /// cancel.
        /// </summary>
        protected abstract void OnBootProcessFinished(ConditionCodes result, ConditionLocations? location, String details);

        /// <summary>
        /// Implemented by derived classes to process the bootloader responses.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="payload"></param>
        protected abstract void OnHardwareResponse(HardwareCommands command, Byte[] payload);

        /// <summary>
        ///  Implemented by derived classes to change the device to the app mode.  
        ///  It just requests the mode change, then will get a subsequent query for the status.
        /// </summary>
        protected abstract void ChangeDeviceBootMode(BootStatusResponse reportedBootStatus);

        /// <summary>
        /// Implemented by derived classes to so something when the device reports they need the 
        /// applications programmed since the version or checksum do not match.
        /// </summary>
        protected abstract void ProgramAttemptStart(BootStatusResponse reportedBootStatus);

        #endregion





    }
}
