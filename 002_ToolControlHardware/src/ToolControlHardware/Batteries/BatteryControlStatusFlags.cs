/*
 * Gives bit meanings for the two status words of the battery control status, plus the mask of
 * external chargers to power off. Helpers map charger and slot numbers onto that mask, with
 * chargers numbered 1..3 and external slots 1..6, two slots to a charger.
 */
using System;

namespace ToolControlHardware.Batteries
{
    //  Flags of the BatteryControlStatusResponse the lock board sends for the battery control board
    public static class BatteryControlStatusFlags
    {
        //  PeripheralHealthCodes.StatusLow
        [Flags]
        public enum BatteryControlStatusLowFlags
        {
            /// <summary>
            /// The low byte holds one present bit per slot. The high byte holds the same slots'
            /// powered-by-battery bits, each 8 above its present bit, so Charger02Slot1 is bit 2
            /// and bit 10.
            /// </summary>
            Charger01Slot1Present = 1 << 0,
            Charger01Slot2Present = 1 << 1,
            Charger02Slot1Present = 1 << 2,
            Charger02Slot2Present = 1 << 3,
            Charger03Slot1Present = 1 << 4,
            Charger03Slot2Present = 1 << 5,
            Charger_UPS_Slot1Present = 1 << 6,
            Charger_UPS_Slot2Present = 1 << 7,
            Charger01Slot1PoweredByBattery = 1 << 8,
            Charger01Slot2PoweredByBattery = 1 << 9,
            Charger02Slot1PoweredByBattery = 1 << 10,
            Charger02Slot2PoweredByBattery = 1 << 11,
            Charger03Slot1PoweredByBattery = 1 << 12,
            Charger03Slot2PoweredByBattery = 1 << 13,
            Charger_UPS_Slot1PoweredByBattery = 1 << 14,
            Charger_UPS_Slot2PoweredByBattery = 1 << 15,
        }

        //  PeripheralHealthCodes.StatusHigh
        [Flags]
        public enum BatteryControlStatusHighFlags
        {
            Charger01Slot1Charging = 1 << 0,
            Charger01Slot2Charging = 1 << 1,
            Charger02Slot1Charging = 1 << 2,
            Charger02Slot2Charging = 1 << 3,
            Charger03Slot1Charging = 1 << 4,
            Charger03Slot2Charging = 1 << 5,
            Charger_UPS_Slot1Charging = 1 << 6,
            Charger_UPS_Slot2Charging = 1 << 7,
            /// <summary>
            /// After the eight charging bits, the high byte carries AC for the UPS and each
            /// charger's power-down and fault power-down bits.
            /// </summary>
            UPS_HasAC = 1 << 8,
            Charger01_PowerDown = 1 << 9,
            Charger02_PowerDown = 1 << 10,
            Charger03_PowerDown = 1 << 11,
            Charger_UPS_PowerDown = 1 << 12,
            Charger01_PowerDownDueToFault = 1 << 13,
            Charger02_PowerDownDueToFault = 1 << 14,
            Charger03_PowerDownDueToFault = 1 << 15,
        }

        //  External chargers to power off
        [Flags]
        public enum ChargerDisables
        {
            /// <summary>
            /// Bit n-1 stands for charger n. ChargerFlag builds that bit, IsChargerDisabled tests
            /// it, and IsExternalBatteryDisabled first maps a slot to its charger.
            /// </summary>
            None = 0,
            /// <summary>
            /// Worked numbers: ChargerFlag(2) = 1 &lt;&lt; 1 = Charger02. Slot 4 gives (4 + 1) / 2
            /// = 2, so slots 3 and 4 follow Charger02 and slots 5 and 6 follow Charger03.
            /// </summary>
            Charger01 = 1 << 0,
            Charger02 = 1 << 1,
            Charger03 = 1 << 2,
        }

        //-----------------------------------------------------------------------------------
        //  chargerNum 1..3
        public static bool IsChargerDisabled(this ChargerDisables disables, int chargerNum) => (disables & ChargerFlag(chargerNum)) != 0;

        //-----------------------------------------------------------------------------------
        //  External battery slot 1..6, two slots on each charger
        public static bool IsExternalBatteryDisabled(this ChargerDisables disables, int slot) => disables.IsChargerDisabled((slot + 1) / 2);

        //-----------------------------------------------------------------------------------
        public static ChargerDisables ChargerFlag(int chargerNum) => (ChargerDisables)(1 << (chargerNum - 1));
    }
}
