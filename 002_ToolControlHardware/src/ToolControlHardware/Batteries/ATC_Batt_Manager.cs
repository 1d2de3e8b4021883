/*
 * Keeps one smart battery's latest health readings and sends them to the PC. ATC_Batt_Manager
 * reads the battery's word registers into a BatteryHealth, which then supplies presence and charge
 * level, a log line and the PC payload. The select action passed in runs inside ReadWord before
 * the read, so the shared bus is routed to this battery.
 */
using System;
using System.Collections.Generic;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.Batteries
{
    public class ATC_Batt_Manager : IBattery
    {
        private readonly ATC_Batt_2_04850A mBattery;
        /// <summary>
        /// Routes the shared bus to this battery; ReadWord runs it before its read.
        /// </summary>
        private readonly Action mSelect;

        public PeripheralIds Peripheral { get; }
        public BatteryHealth Health { get; }
        /// <summary>
        /// A battery counts as present only once UpdateHealth has completed, and no longer after
        /// Health.Clear.
        /// </summary>
        public bool IsPresent => Health.IsValid;
        public int ChargeLevel => Health.ChargeLevel;

        //-----------------------------------------------------------------------------------
        public ATC_Batt_Manager(ATC_Batt_2_04850A battery, Action select, PeripheralIds peripheral)
        {
            mBattery = battery;
            mSelect = select;
            Peripheral = peripheral;
            Health = new BatteryHealth(peripheral);
        }

        //-----------------------------------------------------------------------------------
        public int ReadWord(byte command)
        {
            mSelect();
            return mBattery.ReadWord(command);
        }

        //-----------------------------------------------------------------------------------
        public void UpdateHealth()
        {
            Health.Temperature = ReadWord((byte)ATC_Batt_2_04850A.Commands.Temperature);
            Health.ChargeLevel = mBattery.ReadWord((byte)ATC_Batt_2_04850A.Commands.RelativeStateOfCharge);
            Health.ChargeCapacity = mBattery.ReadWord((byte)ATC_Batt_2_04850A.Commands.FullChargeCapacity);
            Health.SafetyStatus = mBattery.ReadWord((byte)ATC_Batt_2_04850A.Commands.SafetyStatus);
            Health.ChargingStatus = mBattery.ReadWord((byte)ATC_Batt_2_04850A.Commands.ChargingStatus);
            Health.ManufactureDate = mBattery.ReadWord((byte)ATC_Batt_2_04850A.Commands.ManufactureDate);
            Health.SerialNumber = mBattery.ReadWord((byte)ATC_Batt_2_04850A.Commands.SerialNumber);
            // IsValid is set only after all seven reads return, so if a read throws it keeps its
            // earlier value.
            Health.IsValid = true;
        }

        //-----------------------------------------------------------------------------------
        public void SendToPC(Action<HardwareCommands, byte[]> sendCommand)
        {
            // The response carries whatever Health holds now, whether or not UpdateHealth has
            // filled it.
            sendCommand(HardwareCommands.BatteryControlStatusResponse, Health.ToPayload());
        }
    }

    public class BatteryHealth
    {
        public PeripheralIds Peripheral { get; }
        public bool IsValid { get; set; }
        /// <summary>
        /// In the battery's unit of 0.1 K; LogInfo converts it, so 2982 prints as about 25C.
        /// </summary>
        public int Temperature { get; set; }
        public int ChargeLevel { get; set; }
        public int ChargeCapacity { get; set; }
        public int SafetyStatus { get; set; }
        public int ChargingStatus { get; set; }
        public int ManufactureDate { get; set; }
        public int SerialNumber { get; set; }

        //-----------------------------------------------------------------------------------
        public BatteryHealth(PeripheralIds peripheral)
        {
            Peripheral = peripheral;
        }

        //-----------------------------------------------------------------------------------
        public void Clear()
        {
            // Resets every reading to zero and IsValid to false; Peripheral stays as it was.
            IsValid = false;
            Temperature = ChargeLevel = ChargeCapacity = SafetyStatus = ChargingStatus = ManufactureDate = SerialNumber = 0;
        }

        //-----------------------------------------------------------------------------------
        public string LogInfo() => $"{Peripheral}: T={Temperature / 10.0 - 273.15:0.0}C; {ChargeLevel}%; {ChargeCapacity}mAh; {nameof(SafetyStatus)}={SafetyStatus:X4}; {nameof(ChargingStatus)}={ChargingStatus:X4};";

        //-----------------------------------------------------------------------------------
        //  peripheral id, then (health code, value low, value high) for each value
        public byte[] ToPayload()
        {
            // The payload is 1 + 7 × 3 = 22 bytes: the peripheral id, then each code followed by
            // its value, low byte first.
            var payload = new List<byte> { (byte)Peripheral };
            Add(payload, PeripheralHealthCodes.Temperature, Temperature);
            Add(payload, PeripheralHealthCodes.ChargeLevel, ChargeLevel);
            Add(payload, PeripheralHealthCodes.ChargeCapacity, ChargeCapacity);
            Add(payload, PeripheralHealthCodes.SafetyStatus, SafetyStatus);
            Add(payload, PeripheralHealthCodes.ChargingStatus, ChargingStatus);
            Add(payload, PeripheralHealthCodes.ManufactureDate, ManufactureDate);
            Add(payload, PeripheralHealthCodes.SerialNumber, SerialNumber);
            return payload.ToArray();
        }

        private static void Add(List<byte> payload, PeripheralHealthCodes code, int value)
        {
            // Only the low 16 bits are kept: a ChargeCapacity of 4400 (0x1130) adds the code,
            // 0x30, 0x11, and a value above 0xFFFF loses its upper bits.
            payload.AddRange(new[] { (byte)code, (byte)(value & 0xFF), (byte)((value >> 8) & 0xFF) });
        }
    }
}
