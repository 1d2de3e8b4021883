/*
 * Keeps a BatteryDisplay's charge in mAh in step with a percentage. ChargerStatusChanged picks the
 * state from presence and charger conditions, and UpdateChargeLevel steps the percentage by one.
 * HealthPayload encodes current and fixed values as code and value triplets, which the battery
 * system simulator feeds to ExtractFromHealthPayload.
 */
using System;
using System.Linq;
using GuiShared.Device.Hardware.BatteryStatus;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.Mocks
{
    //  A simulated battery in a slot: its charge and state, and the health payload the board sends for it
    public class BatterySimulatorVM : IBattery
    {
        private const int CAPACITY_MAH = 4850;
        private const int TEMPERATURE_DECI_KELVIN = 2982;

        public BatteryDisplay Battery { get; }
        public PeripheralIds Peripheral => BatteryControlStatus.PeripheralOf(Battery);
        public bool IsPresent { get; set; } = true;
        /// <summary>
        /// A percentage from 0 to 100; it starts full.
        /// </summary>
        public int ChargeLevel { get; set; } = 100;

        public BatterySimulatorVM(BatteryDisplay battery)
        {
            Battery = battery;
            // Capacity and charge are both set to the full capacity, to match a charge level of
            // 100 percent.
            Battery.ChargeCapacity = CAPACITY_MAH;
            Battery.ChargeLevel = CAPACITY_MAH;
        }

        public void ChargerStatusChanged(bool isPluggedIn, bool powerNotGood, bool isChargerDisabled)
        {
            // The order of the checks sets priority. Absence beats a power fault, which beats a
            // disabled charger, which beats no AC. For example, unplugged with the charger
            // disabled gives PoweredOff, and plugged in at 100 gives Idle.
            Battery.BatteryState = !IsPresent ? BatteryState.NotPresent
                : powerNotGood ? BatteryState.Fault_Power_Limit
                : isChargerDisabled ? BatteryState.PoweredOff
                : !isPluggedIn ? BatteryState.Discharging
                : ChargeLevel < 100 ? BatteryState.Charging
                : BatteryState.Idle;
        }

        //  One percent down when discharged, one up while charging
        public void UpdateChargeLevel(bool discharge)
        {
            if (discharge)
            {
                ChargeLevel = Math.Max(0, ChargeLevel - 1);
            }
            else if (Battery.BatteryState == BatteryState.Charging)
            {
                // When discharge is false and the state is not Charging, the level stays as it is,
                // but the mAh value below is still recomputed.
                ChargeLevel = Math.Min(100, ChargeLevel + 1);
            }
            // Integer math truncates: 37 percent gives 37 * 4850 / 100 = 1794 mAh.
            Battery.ChargeLevel = ChargeLevel * CAPACITY_MAH / 100;
        }

        public byte[] HealthPayload()
        {
            var values = new (PeripheralHealthCodes Code, int Value)[]
            {
                (PeripheralHealthCodes.Temperature, TEMPERATURE_DECI_KELVIN),
                (PeripheralHealthCodes.ChargeLevel, ChargeLevel),
                (PeripheralHealthCodes.ChargeCapacity, CAPACITY_MAH),
                (PeripheralHealthCodes.ManufactureDate, ((2020 - 1980) << 9) | (1 << 5) | 1),
                (PeripheralHealthCodes.SerialNumber, (int)Peripheral),
            };
            // One peripheral id byte, then each code followed by its value as low byte and high
            // byte: 16 bytes in all. Values keep only 16 bits.
            return new[] { (byte)Peripheral }.Concat(values.SelectMany(v => new[] { (byte)v.Code, (byte)v.Value, (byte)(v.Value >> 8) })).ToArray();
        }
    }
}
