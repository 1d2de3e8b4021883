/*
 * Watches battery status updates and switches a software-forced battery eject mode on or off so
 * that batteries discharge when charging has stalled or hit a recoverable error. The constructor
 * subscribes Update to the provider's BatteryStatusUpdated event, and Dispose removes that
 * subscription. Each update is checked in a fixed order: AC power first, then the no-charge-error
 * case, then the UPS case, then the external-battery case. The first branch that matches returns.
 * Two fields carry state between updates. Eject requests go back to the same provider as non-user
 * requests on background tasks.
 */
using Common;
using GuiShared.Device.Hardware.BatteryStatus;
using System;
using System.Linq;
using ToolControlHardware.Batteries;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.BatteryControlBoard
{
    internal class BatteryStatusUpdateHandler : IDisposable
    {
        private readonly IBatteryStatusProvider mProvider;
        /// <summary>
        /// Set to true as soon as a forced-eject task runs, before the device answers. It is
        /// cleared only by a cancel that the provider reports as Cc_Okay.
        /// </summary>
        private bool mBatteryEjectModeForcedByChargeError = false;
        /// <summary>
        /// Records that the external-battery branch has run since AC was last present. This lets
        /// that branch cancel a forced eject only on its first pass.
        /// </summary>
        private bool mExternalBatteryRecoveryStarted = false;
        internal BatteryStatusUpdateHandler(IBatteryStatusProvider provider)
        {
            mProvider = provider;
            mProvider.BatteryStatusUpdated += Update;
        }
        public void Dispose()
        {
            mProvider.BatteryStatusUpdated -= Update;
        }
        private void Update(BatteryControlStatus newStatus)
        {
            if (null == newStatus)
            {
                Log.Write(Log.Type.Warning, "Unexpected NULL status");
                return;
            }
            // With AC power back, any forced eject is dropped and external recovery starts over on
            // the next outage.
            if (newStatus.AC_Present)
            {
                if (mBatteryEjectModeForcedByChargeError)
                {
                    Log.Write("Cancelling battery eject mode because AC power has been restored.");
                    CancelEject();
                }
                mExternalBatteryRecoveryStarted = false;
                return;
            }
            // No recoverable error: above 85 (for example 90) with any charger disabled forces
            // eject. At 85 or below, an eject forced earlier is cancelled.
            if (false == newStatus.BatteryHasRecoverableChargeError)
            {
                if (newStatus.ExternalBatteryMaxChargePercentage > 85)
                {
                    if (newStatus.ChargerDisabled != 0)
                    {
                        Log.Write("Starting battery eject mode to regularly discharge all batteries.");
                        StartForcedEject();
                    }
                }
                else if (mBatteryEjectModeForcedByChargeError)
                {
                    Log.Write("Cancelling battery eject mode because batteries have been properly discharged.");
                    CancelEject();
                }
                return;
            }
            // A UPS error that discharging can clear wins over external-battery handling, so a
            // forced eject is cancelled here.
            if (newStatus.CanClearUpsChargeErrorByDischarging())
            {
                if (mBatteryEjectModeForcedByChargeError)
                {
                    Log.Write("Cancelling battery eject mode to clear UPS charge error.");
                    CancelEject();
                }
                return;
            }
            if (newStatus.ExternalBatteryHasRecoverableChargeError)
            {
                // Slots map to charger indexes by (Slot + 1) / 2. Slots 1 and 2 give 1, 3 and 4
                // give 2, and 5 and 6 give 3. Eject is forced when every such charger is disabled,
                // or when no battery qualifies.
                if (newStatus.ValidBatteryStatuses
                        .Where(b => b.CanClearChargeErrorByDischarging)
                        .Select(b => (b.Slot + 1) / 2)
                        .Distinct()
                        .Select(idx => newStatus.ChargerDisabled.IsChargerDisabled(idx))
                        .All(disabled => disabled))  // 'All' will return true if the list above is empty
                {
                    Log.Write("Starting battery eject mode to regularly discharge all batteries.");
                    StartForcedEject();
                }
                else if (mBatteryEjectModeForcedByChargeError && !mExternalBatteryRecoveryStarted)
                {
                    Log.Write("Cancelling battery eject mode to recover weakest batteries with errors first.");
                    CancelEject();
                }
                mExternalBatteryRecoveryStarted = true;
                return;
            }

            // A failed eject request is only logged and leaves the flag set.
            void StartForcedEject()
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    mBatteryEjectModeForcedByChargeError = true;
                    mProvider.SetBatteryEjectMode(isEjectMode: true, isUserRequest: false, (result)=> {
                        if (result != ConditionCodes.Cc_Okay)
                        {
                            Log.Write($"Failed to set BatteryEjectMode: {result}");
                        }
                    });
                });
            }
            void CancelEject()
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(CancelEjectMode);
            }
            void CancelEjectMode()
            {                
                // The forced flag is cleared only when the cancel succeeds, so a failed cancel is
                // tried again on a later update.
                mProvider.SetBatteryEjectMode(isEjectMode: false, isUserRequest: false, result =>
                {
                    if(result == ConditionCodes.Cc_Okay)
                    {
                        mBatteryEjectModeForcedByChargeError = false;
                        return;
                    }
                    Log.Write($"Failed to cancel BatteryEjectMode: {result}");
                });
            }
        }
    }
}
