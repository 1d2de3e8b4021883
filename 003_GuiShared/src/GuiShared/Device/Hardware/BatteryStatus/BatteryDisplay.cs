/*
 * Keeps one battery slot for display: it adds charge, usability and error values to the battery's
 * row, worked out from the SafetyStatus bits. PendStatusUpdates marks both status words pending,
 * and each Update method clears one, so IsStatusUpdatePending stays true until both have arrived.
 * The Clone extension copies a row into another WcfBattery subclass.
 */
using System;
using System.Linq;
using ToolControl.Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    //  A battery slot as the device shows it: the battery's row and what its gauge's status words mean
    public class BatteryDisplay : WcfBattery
    {
        //  SafetyStatus (0x51) bits of the battery's gauge
        [Flags]
        private enum SafetyStatusFlags
        {
            CellUnderVoltage = 1 << 0,
            CellOverVoltage = 1 << 1,
            OverCurrentCharge1 = 1 << 2,
            OverCurrentCharge2 = 1 << 3,
            ShortCircuitCharge = 1 << 8,
            OverTemperatureCharge = 1 << 12,

            /// <summary>
            /// CellUnderVoltage is left out, so it counts as a safety error rather than a charge
            /// error.
            /// </summary>
            ChargeFaults = CellOverVoltage | OverCurrentCharge1 | OverCurrentCharge2 | ShortCircuitCharge | OverTemperatureCharge,
        }

        private bool mSafetyStatusPending;
        private bool mChargingStatusPending;

        public bool BatteryIsPresent => BatteryState.IsBatteryPresent();

        /// <summary>
        /// A capacity of zero or less gives 0 instead of dividing by it; 1550 of 2000 is 77.5,
        /// which Math.Round takes to the even 78.
        /// </summary>
        public int ChargePercentage => ChargeCapacity > 0 ? (int)Math.Round(ChargeLevel * 100.0 / ChargeCapacity) : 0;

        /// <summary>
        /// A battery with only over-voltage stays usable, because HasFailedError is false for it.
        /// </summary>
        public bool IsUsable => BatteryIsPresent && !BatteryState.HasPowerFault() && !HasFailedError;

        public int UsableChargeLevel => IsUsable ? ChargeLevel : 0;

        public int UsableChargePercentage => IsUsable ? ChargePercentage : 0;

        public string TemperatureDisplay => $"{TemperatureDegF:0.0}°F";

        public bool HasSafetyError => BatteryIsPresent && Has(SafetyStatusFlags.CellUnderVoltage);

        public bool HasChargeError => BatteryIsPresent && Has(SafetyStatusFlags.ChargeFaults);

        //  Over-voltage clears once the cells are discharged below it; the other charge faults do not
        public bool CanClearChargeErrorByDischarging => BatteryIsPresent && Has(SafetyStatusFlags.CellOverVoltage) && !Has(SafetyStatusFlags.ChargeFaults & ~SafetyStatusFlags.CellOverVoltage);

        /// <summary>
        /// SafetyStatus 0x2 (over-voltage only) is not failed, since it can clear by discharging;
        /// 0x6 adds an over-current bit, so it is failed.
        /// </summary>
        public bool HasFailedError => HasChargeError && !CanClearChargeErrorByDischarging;

        public bool HasDataError => BatteryIsPresent && WcfBatteryValidator.Validate(this).Any();

        public bool HasError => HasChargeError || HasSafetyError || HasDataError;

        public new BatteryDisplay Clone()
        {
            // A shallow copy that also keeps the two pending flags.
            return (BatteryDisplay)MemberwiseClone();
        }

        public void PendStatusUpdates()
        {
            mSafetyStatusPending = mChargingStatusPending = true;
        }

        public bool IsStatusUpdatePending()
        {
            return mSafetyStatusPending || mChargingStatusPending;
        }

        public void UpdateSafetyStatus(int value)
        {
            SafetyStatus = value;
            mSafetyStatusPending = false;
        }

        public void UpdateChargingStatus(int value)
        {
            ChargingStatus = value;
            mChargingStatusPending = false;
        }

        /// <summary>
        /// True when any one of the given bits is set, not all of them.
        /// </summary>
        private bool Has(SafetyStatusFlags flags) => (SafetyStatus & (int)flags) != 0;
    }

    public static class BatteryDisplayExtensions
    {
        //  A copy of the battery's row as another kind of battery
        public static T Clone<T>(this WcfBattery battery) where T : WcfBattery, new()
        {
            var clone = new T();
            // Only the writable properties declared on WcfBattery are copied, so fields of the
            // subclass, such as the pending flags, start fresh.
            foreach (var property in typeof(WcfBattery).GetProperties().Where(p => p.CanWrite))
            {
                property.SetValue(clone, property.GetValue(battery));
            }
            return clone;
        }
    }
}
