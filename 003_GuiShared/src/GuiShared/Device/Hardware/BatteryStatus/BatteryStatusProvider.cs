/*
 * Turns battery-control status payloads into validated BatteryStatusUpdated events and arbitrates
 * eject mode between user and software requests. A status payload updates the tracked status and
 * then refreshes per-battery SMB registers before the event is published. On a BatteryControlHW
 * executor, each pending battery gets two register reads. These run as a chain of callbacks on
 * background tasks: one battery after another, one read after another. A one-shot timer sets how
 * often all batteries are marked pending again. Eject mode sent to the device is the OR of the
 * user flag and the software flag, kept under a lock.
 */
using Common;
using Common.Timers;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GuiShared.Device.Hardware.BatteryControlBoard;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI.HwTester.Commands;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    public class BatteryStatusProvider : IBatteryStatusProvider, IHardwareMessageHandler
    {
        private readonly IHardwareCommandExecuter mCommandExecutor;
        /// <summary>
        /// Held while both eject flags change and the resulting command is sent.
        /// </summary>
        private readonly object mSetBatteryEjectModeLock = new object();
        /// <summary>
        /// Updated from each payload. Subscribers get a new BatteryControlStatus built from it, not
        /// this instance.
        /// </summary>
        private readonly BatteryControlStatus mBatteryStatusTracker;
        public bool SupportsBatterySystemReset { get; }
        private bool mBatteryEjectModeRequestedByUser;
        private bool mBatteryEjectModeForcedBySoftware;
        public event Action<BatteryControlStatus> BatteryStatusUpdated;
        private readonly object RefreshBatteryStatusRegistersLock = new object();
        /// <summary>
        /// True from the start of a register refresh until its queue is empty. A status that
        /// arrives meanwhile is published without a refresh.
        /// </summary>
        private bool RefreshBatteryStatusRegistersActive;
        /// <summary>
        /// Non-null inside the refresh window. While it exists, batteries are not marked pending
        /// again.
        /// </summary>
        private OneShotTimer mRefreshBatteryStatusTimer;

        public BatteryStatusProvider(IHardwareCommandExecuter commandExecutor, BatteryControlConfig batteryConfig, bool supportsReset)
        {
            SupportsBatterySystemReset = supportsReset;
            mCommandExecutor = commandExecutor;
            mBatteryStatusTracker = new BatteryControlStatus(batteryConfig);
        }
        /// <summary>
        /// Returns false for any other command so that another handler can take it.
        /// </summary>
        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            switch (command)
            {
                case HardwareCommands.BatteryControlStatusResponse:
                    ProcessBatteryControlStatusResponse(payload);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Combines both sources. A cancel while neither source was or is active, or while the
        /// other source still holds eject, reports Cc_Okay without a command. For example, a
        /// software cancel while the user holds eject is overridden. Other calls send the combined
        /// state.
        /// </summary>
        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            lock (mSetBatteryEjectModeLock)
            {
                bool wasActive = mBatteryEjectModeRequestedByUser || mBatteryEjectModeForcedBySoftware;
                if(isUserRequest)
                {
                    mBatteryEjectModeRequestedByUser = isEjectMode;
                }
                else
                {
                    mBatteryEjectModeForcedBySoftware = isEjectMode;
                }
                bool isActive = mBatteryEjectModeRequestedByUser || mBatteryEjectModeForcedBySoftware;

                if (!isActive && !wasActive)
                {
                    // Special case:  Until there is functional EjectMode GUI button, it will do 
                    // an unsolicited CANCEL-EJECT request on every door status update unless we 
                    // ignore CANCEL-EJECT requests that are not transitions
                    Log.Write($"Battery Eject mode not active ... ignoring cancel request ({nameof(isUserRequest)}={isUserRequest})");
                    resultCallback?.Invoke(ConditionCodes.Cc_Okay);
                    return;
                }
                else if (isActive && !isEjectMode)
                {
                    Log.Write($"Battery eject cancel request overridden ({nameof(isUserRequest)}={isUserRequest})");
                    resultCallback?.Invoke(ConditionCodes.Cc_Okay);
                    return;
                }

                // On failure only this caller's flag is reverted. Cr_Fail maps to
                // Cc_BatteryStateChange_Failed, and any other non-okay result maps to Cc_Timeout.
                mCommandExecutor.SendCommandToDevice(
                    new SetBatteryEjectModeCommand(isActive, callback: result =>
                    {
                        if (CommandResults.Cr_Okay == result)
                        {
                            resultCallback?.Invoke(ConditionCodes.Cc_Okay);
                        }
                        else
                        {
                            if (isUserRequest)
                            {
                                mBatteryEjectModeRequestedByUser = !isEjectMode;
                            }
                            else
                            {
                                mBatteryEjectModeForcedBySoftware = !isEjectMode;
                            }
                            if (CommandResults.Cr_Fail == result)
                            {
                                resultCallback?.Invoke(ConditionCodes.Cc_BatteryStateChange_Failed);
                            }
                            else
                            {
                                resultCallback?.Invoke(ConditionCodes.Cc_Timeout);
                            }
                        }
                    })
                );
            }
        }

        public void ProcessBatteryControlStatusResponse(byte[] payload)
        {
            // Nothing is refreshed or published unless the payload was taken into the tracker.
            if (mBatteryStatusTracker.ExtractFromHealthPayload(payload))
            {
                RefreshBatteryStatusRegisters(()=>
                {
                    var batteryData = new BatteryControlStatus(mBatteryStatusTracker);
                    // Publishes only when validation returns no entries. Otherwise the warnings
                    // text is logged and subscribers hear nothing.
                    if ( 0 == BatteryControlStatusValidator.Validate(batteryData, out string warnings).Count )
                    {
                        BatteryStatusUpdated?.Invoke(batteryData);
                    }
                    else
                    {
                        Log.Write(Common.Log.Type.Warning, warnings);
                    }
                });
            }
        }

        public bool ReportErrorStateHandler(ReportErrorStateErrors error)
        {
            return false;    // Not handling this error.  Pass to next handler
        }
        
        private void RefreshBatteryStatusRegisters(Action onFinishedCallback)
        {
            // Executors other than BatteryControlHW skip register reads, and the callback runs
            // synchronously.
            if (!(mCommandExecutor is BatteryControlHW))
            {
                onFinishedCallback?.Invoke();
                return;
            }
            lock (RefreshBatteryStatusRegistersLock)
            {
                if (RefreshBatteryStatusRegistersActive)
                {
                    Log.Write("Ignoring refresh request while previous request is active");
                    // The callback still runs, on a background task, so the status is published
                    // with the registers as they are.
                    onFinishedCallback.BackgroundTaskWithExceptionLoggingAsync();
                    return;
                }
                RefreshBatteryStatusRegistersActive = true;
            }

            // When no timer exists, every battery is marked pending and the timer starts. The
            // window is five minutes, or one minute when there is a recoverable charge error
            // without AC. On expiry the timer disposes and nulls itself, so the next status after
            // that marks batteries pending again.
            if (null == mRefreshBatteryStatusTimer)
            {
                mBatteryStatusTracker.BatteryStatuses.ToList().ForEach(bat => bat.PendStatusUpdates()); // This redundant line is deliberate
                var timeout_ms = 5 * 60 * 1000;
                if (mBatteryStatusTracker.BatteryHasRecoverableChargeError && !mBatteryStatusTracker.AC_Present)
                {
                    timeout_ms = 1 * 60 * 1000;
                }
                mRefreshBatteryStatusTimer = new OneShotTimer(()=>
                {
                    mRefreshBatteryStatusTimer.Dispose();
                    mRefreshBatteryStatusTimer = null;
                }, timeout_ms);
                mRefreshBatteryStatusTimer.Start();
            }

            // Snapshot of pending batteries. Each one is dequeued in RefreshNextBattery until none
            // are left.
            var batteriesNeedingRefresh = new Queue<BatteryDisplay>(mBatteryStatusTracker.BatteryStatuses.Where(b => b.IsStatusUpdatePending()).ToList());
            void RefreshNextBattery()
            {
                // An empty queue ends the refresh: the busy flag is cleared and the status is
                // published.
                if (batteriesNeedingRefresh.Count == 0)
                {
                    RefreshBatteryStatusRegistersActive = false;
                    onFinishedCallback?.Invoke();
                    return;
                }

                var nextBattery = batteriesNeedingRefresh.Dequeue();

                // UPS slots, and slot numbers outside 1 to 6, keep the remote UPS circuit. Other
                // slots pair onto circuits: 1 and 2 on A, 3 and 4 on B, 5 and 6 on C.
                var chargeCircuit = GetSmbRegister.ChargeCircuit.RemoteUpsChargeCircuit;
                if (false == nextBattery.UpsSlot)
                {
                    switch (nextBattery.Slot)
                    {
                        case 1:
                        case 2:
                            chargeCircuit = GetSmbRegister.ChargeCircuit.A_ChargeCircuit;
                            break;
                        case 3:
                        case 4:
                            chargeCircuit = GetSmbRegister.ChargeCircuit.B_ChargeCircuit;
                            break;
                        case 5:
                        case 6:
                            chargeCircuit = GetSmbRegister.ChargeCircuit.C_ChargeCircuit;
                            break;
                    }
                }
                // Odd slots read battery 1 and even slots read battery 2. For example, slot 3
                // reads battery 1 on circuit B.
                var batterySlot = (1 == nextBattery.Slot % 2)
                    ? GetSmbRegister.SmbTargetDevices.smb0_Battery_1
                    : GetSmbRegister.SmbTargetDevices.smb1_Battery_2;

                // Safety status is read first, then charging status. Each read stores its value
                // through its own setter.
                var statusesToGet = new Queue<(ATC_Batt_2_04850A.Commands command, Action<int> setter)>(new List<(ATC_Batt_2_04850A.Commands command, Action<int> setter)>
                {
                    (ATC_Batt_2_04850A.Commands.SafetyStatus, value=>nextBattery.UpdateSafetyStatus(value)),
                    (ATC_Batt_2_04850A.Commands.ChargingStatus, value=>nextBattery.UpdateChargingStatus(value))
                });
                // Each read's callback calls this again, so reads stay strictly sequential. A
                // non-okay result skips the setter but moves on. An exception while scheduling is
                // logged and the next read follows.
                void GetNextStatus()
                {
                    if (statusesToGet.Count == 0)
                    {
                        RefreshNextBattery();
                        return;
                    }
                    try
                    {
                        (ATC_Batt_2_04850A.Commands command, Action<int> setter) = statusesToGet.Dequeue();
                        BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                        {
                            Thread.Sleep(100); // A workaround
                            // isLegacy is false here because other executors returned at the top
                            // of the method.
                            mCommandExecutor.SendCommandToDevice(new GetSmbRegisterCommand(
                                isLegacy: !(mCommandExecutor is BatteryControlHW),
                                circuit: chargeCircuit,
                                device: batterySlot,
                                command: (int)command,
                                callback: (result, value, completion) =>
                                {
                                    if (CommandResults.Cr_Okay == result)
                                    {
                                        setter(value);
                                    }
                                    GetNextStatus();
                                }
                            ));
                        });
                    }
                    catch (Exception e)
                    {
                        Log.Write($"{nextBattery.Slot}: {e}");
                        GetNextStatus();
                    }
                }
                GetNextStatus();
            }
            // Starts the chain off the caller's thread, so this method returns before any register
            // is read.
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(RefreshNextBattery);
        }
    }
}
