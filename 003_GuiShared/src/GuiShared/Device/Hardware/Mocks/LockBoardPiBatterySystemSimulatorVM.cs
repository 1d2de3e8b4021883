/*
 * Simulates the battery system of a lock board. On each update it works out charger-disable flags
 * from the power-not-good bits, AC presence and eject mode, then pushes charger status to every
 * battery view model. When asked, it then steps charge levels so that discharging batteries drain
 * only from the highest external level down.
 */
namespace GuiShared.Device.Hardware.Mocks
{
    using System.Linq;
    using ToolControlHardware;
    using ToolControlHardware.Batteries;
    using ToolControlHardware.LockBoardPi;
    using ToolControlSystem.Enums;

    public class LockBoardPiBatterySystemSimulatorVM : AbstractBatterySystemSimulatorVM
    {
        public LockBoardPiBatterySystemSimulatorVM(
            IDeviceInfoBase info, BatteryControlConfig initialConfig, bool supportsBatterySystemReset=false)
            :base(info, initialConfig, supportsBatterySystemReset) { }

        protected override bool ReportPowerNotGoodBits => true;

        protected override void UpdateBatteryStatus_SpecificHardware(bool updateChargeLevels)
        {
            // Bit 0 belongs to the UPS and the rest go in order to external batteries; the UPS
            // battery is the one in UPS slot 1, or null.
            mBatteryChargerDisabledFlags = ProcessBatteryStatus.DetermineExternalChargerDisables(
                powerNotGood: mPwrNotGood[0],
                upsBatt: Batteries.FirstOrDefault(b => b.Battery.UpsSlot && b.Battery.Slot == 1),
                externalBatteryPowerNotGood: mPwrNotGood.Skip(1).ToArray(),
                externalBatteries: Batteries.Cast<IBattery>().ToList(),
                acIsPresent: AC_PluggedIn,
                mBatteryEjectModeActive
                );

            foreach(var battVM in Batteries)
            {
                // UPS batteries are never charger-disabled; only external slots check the flags.
                battVM.ChargerStatusChanged(
                    isPluggedIn: AC_PluggedIn,
                    powerNotGood: GetPowerNotGoodBitForBattery(battVM.Battery),
                    isChargerDisabled: !battVM.Battery.UpsSlot &&
                        mBatteryChargerDisabledFlags.IsExternalBatteryDisabled(battVM.Battery.Slot)
                    );
            }

            //Hardware only supports changing all non-UPS batteries at the same time, but only change those that are in fact discharging.
            int maxDischargingExternalBatteryCharge = Batteries.Where(b => !b.Battery.UpsSlot && b.Battery.BatteryState == BatteryState.Discharging)
                .DefaultIfEmpty()
                .Max(b => b?.Battery.ChargeLevel ?? 0);

            // With no discharging external battery the maximum falls back to 0.
            if (updateChargeLevels)
            {
                //Datasheet says that until one is <= 8.0V, all should decrement towards their respective stop voltages.
                bool holdDischarge = !HasExternalBatteries
                    || (Batteries.Any(b => b.Battery.UpsSlot && b.Battery.BatteryState == BatteryState.Discharging && b.Battery.ChargeLevel > maxDischargingExternalBatteryCharge)
                        && maxDischargingExternalBatteryCharge < 800);

                // Held with no external batteries, or when a discharging UPS battery exceeds the
                // external maximum while it is below 800: UPS 900, external 750 holds.
                foreach (var battVM in Batteries)
                {
                    // Externals at 850 and 820 both discharging: only 850 drops, so the levels
                    // converge before they drain together.
                    bool updateThisBattery = !holdDischarge
                        && battVM.Battery.BatteryState == BatteryState.Discharging
                        && battVM.Battery.ChargeLevel == maxDischargingExternalBatteryCharge;
                    battVM.UpdateChargeLevel(updateThisBattery);
                }
            }
        }
    }
}
