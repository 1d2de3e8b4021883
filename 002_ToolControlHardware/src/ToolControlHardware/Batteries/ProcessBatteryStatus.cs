using System.Collections.Generic;
using System.Linq;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.Batteries
{
    public static class ProcessBatteryStatus
    {
        //  Batteries at or below this charge are left to the next charger
        public const int MIN_DISCHARGE_LEVEL = 5;

        //-----------------------------------------------------------------------------------
        //  With AC, in battery eject mode, or without a working UPS every external charger stays on.
        //  On battery power the external chargers are drained one at a time: the one whose batteries hold
        //  the least charge stays on, the others are powered off until it runs down.
        public static BatteryControlStatusFlags.ChargerDisables DetermineExternalChargerDisables(
            bool powerNotGood,
            IBattery upsBatt,
            bool[] externalBatteryPowerNotGood,
            List<IBattery> externalBatteries,
            bool acIsPresent,
            bool batteryEjectModeActive)
        {
            var disables = BatteryControlStatusFlags.ChargerDisables.None;
            if (acIsPresent || batteryEjectModeActive || powerNotGood || upsBatt == null || !upsBatt.IsPresent)
            {
                return disables;
            }

            var chargerNums = Enumerable.Range(1, externalBatteryPowerNotGood.Length).ToList();
            var inUse = chargerNums
                .Where(c => !externalBatteryPowerNotGood[c - 1])
                .Select(c => new
                {
                    Charger = c,
                    Charges = externalBatteries.Where(b => b != null && b.IsPresent && ChargerOf(b) == c && b.ChargeLevel > MIN_DISCHARGE_LEVEL).Select(b => b.ChargeLevel).ToList()
                })
                .Where(c => c.Charges.Count > 0)
                .OrderBy(c => c.Charges.Max())
                .Select(c => (int?)c.Charger)
                .FirstOrDefault();
            if (inUse == null)
            {
                return disables;
            }

            foreach (var charger in chargerNums.Where(c => c != inUse))
            {
                disables |= BatteryControlStatusFlags.ChargerFlag(charger);
            }
            return disables;
        }

        //-----------------------------------------------------------------------------------
        //  1..3 for the external batteries, 0 for the UPS batteries
        private static int ChargerOf(IBattery battery)
        {
            var slot = battery.Peripheral - PeripheralIds.Battery01;
            return (slot >= 0 && slot < 6) ? (slot / 2) + 1 : 0;
        }
    }
}
