// Stand-in for I2C bus 1 of the lock board (/dev/i2c-1) and the chips on it: each address is routed
// as the board wires it, and each chip keeps the registers the code writes and answers its reads.
using System;
using System.Collections.Generic;
using System.Device.I2c;
using System.IO;
using System.Linq;
using ToolControlHardware.Batteries;
using ToolControlHardware.LockBoardPi.PowerSystem;

namespace ToolControlHardware.Stubs
{
    public class StandInI2cBus : I2cBus
    {
        private readonly StandInLockBoard mBoard;

        public StandInI2cBus(StandInLockBoard board)
        {
            mBoard = board;
        }

        /// <summary>
        /// Every device is created on bus 1, whatever bus the caller meant.
        /// </summary>
        public override I2cDevice CreateDevice(int deviceAddress) => new StandInI2cDevice(mBoard, new I2cConnectionSettings(1, deviceAddress));

        /// <summary>
        /// Removing a device does nothing in this stub, whereas a real System.Device.I2c bus
        /// releases the device it made for that address.
        /// </summary>
        public override void RemoveDevice(int deviceAddress)
        {
        }
    }

    public class StandInI2cDevice : I2cDevice
    {
        private readonly StandInLockBoard mBoard;

        public override I2cConnectionSettings ConnectionSettings { get; }

        public StandInI2cDevice(StandInLockBoard board, I2cConnectionSettings settings)
        {
            mBoard = board;
            ConnectionSettings = settings;
        }

        public override void Read(Span<byte> buffer) => Chip().Read(buffer);

        public override void Write(ReadOnlySpan<byte> buffer) => Chip().Write(buffer);

        public override void WriteRead(ReadOnlySpan<byte> writeBuffer, Span<byte> readBuffer)
        {
            var chip = Chip();
            chip.Write(writeBuffer);
            chip.Read(readBuffer);
        }

        //  No chip answering at the address is a NACK
        private StandInI2cChip Chip() => mBoard.ChipAt(ConnectionSettings.DeviceAddress)
            ?? throw new IOException($"No acknowledge from I2C address 0x{ConnectionSettings.DeviceAddress:X2}");
    }

    //  A register pointer set by the first byte written; the bytes after it are that register's value
    public class StandInI2cChip
    {
        protected readonly Dictionary<byte, byte[]> mRegisters = new Dictionary<byte, byte[]>();
        private byte mPointer;

        public virtual void Write(ReadOnlySpan<byte> data)
        {
            if (data.Length == 0)
            {
                return;
            }
            mPointer = data[0];
            if (data.Length > 1)
            {
                mRegisters[mPointer] = data.Slice(1).ToArray();
                OnWritten(mPointer);
            }
        }

        public virtual void Read(Span<byte> buffer)
        {
            buffer.Clear();
            var value = ReadRegister(mPointer);
            value.AsSpan(0, Math.Min(value.Length, buffer.Length)).CopyTo(buffer);
        }

        public int Word(byte register)
        {
            var value = ReadRegister(register);
            return value[0] | (value.Length > 1 ? value[1] << 8 : 0);
        }

        public void SetWord(byte register, int value)
        {
            mRegisters[register] = WordBytes(value);
        }

        protected virtual byte[] ReadRegister(byte register) => mRegisters.TryGetValue(register, out var value) ? value : new byte[2];

        protected virtual void OnWritten(byte register)
        {
        }

        protected static byte[] WordBytes(int value) => new[] { (byte)value, (byte)(value >> 8) };
    }

    //  16-bit I/O expander: output registers 0x02/0x03, configuration 0x06/0x07
    public class StandInPcal6416a : StandInI2cChip
    {
        private const byte OUTPUT_PORT0 = 0x02;
        private readonly Action mOutputChanged;

        public StandInPcal6416a(Action outputChanged)
        {
            mOutputChanged = outputChanged;
            // Only the output registers get the expander's power-on 0xFF; its configuration
            // registers, which also start at 0xFF (all pins inputs) on the real PCAL6416A, read as
            // zero here until written.
            mRegisters[OUTPUT_PORT0] = new byte[] { 0xFF };
            mRegisters[OUTPUT_PORT0 + 1] = new byte[] { 0xFF };
        }

        public byte Output(int port) => ReadRegister((byte)(OUTPUT_PORT0 + port))[0];

        protected override void OnWritten(byte register)
        {
            if (register == OUTPUT_PORT0 || register == OUTPUT_PORT0 + 1)
            {
                mOutputChanged();
            }
        }
    }

    //  4-channel I2C switch: one control byte, bit 2 enables, bits 0-1 choose the channel
    public class StandInTca9544 : StandInI2cChip
    {
        private byte mControl;

        public int? Channel => (mControl & 0x04) != 0 ? mControl & 0x03 : (int?)null;

        public override void Write(ReadOnlySpan<byte> data)
        {
            if (data.Length > 0)
            {
                mControl = data[data.Length - 1];
            }
        }

        public override void Read(Span<byte> buffer)
        {
            buffer.Clear();
            buffer[0] = mControl;
        }
    }

    //  Smart battery system manager with two battery slots; routes the SMBus to the battery its SMB bits select
    public class StandInLtc1760 : StandInI2cChip
    {
        private int mSmbSelect;

        public StandInSmartBattery[] Batteries { get; } = new StandInSmartBattery[2];
        public bool AcPresent { get; set; } = true;
        public bool PowerNotGood { get; set; }
        public bool PowerOff { get; private set; }
        public bool ChargingInhibit { get; private set; }

        public StandInSmartBattery SelectedBattery =>
            (mSmbSelect & (int)LTC1760.BatterySystemStateFlags.SmbA) != 0 ? Batteries[0] :
            (mSmbSelect & ((int)LTC1760.BatterySystemStateFlags.SmbA << 1)) != 0 ? Batteries[1] : null;

        protected override void OnWritten(byte register)
        {
            var value = mRegisters[register][0] | (mRegisters[register].Length > 1 ? mRegisters[register][1] << 8 : 0);
            switch ((LTC1760.Commands)register)
            {
                case LTC1760.Commands.BatterySystemState:
                    mSmbSelect = value & 0xF000;
                    break;
                case LTC1760.Commands.BatterySystemStateCont:
                    ChargingInhibit = (value & (int)LTC1760.BatterySystemStateContFlags.ChargingInhibit) != 0;
                    break;
                case LTC1760.Commands.LTC:
                    PowerOff = (value & (int)LTC1760.LtcFlags.PowerOff) != 0;
                    break;
            }
        }

        protected override byte[] ReadRegister(byte register)
        {
            switch ((LTC1760.Commands)register)
            {
                case LTC1760.Commands.BatterySystemState:
                    return WordBytes(SystemState());
                case LTC1760.Commands.BatterySystemStateCont:
                    return WordBytes((AcPresent ? (int)LTC1760.BatterySystemStateContFlags.AcPresent : 0) |
                                     (PowerNotGood ? (int)LTC1760.BatterySystemStateContFlags.PowerNotGood : 0) |
                                     (ChargingInhibit ? (int)LTC1760.BatterySystemStateContFlags.ChargingInhibit : 0));
                case LTC1760.Commands.LTC:
                    return WordBytes(PowerOff ? (int)LTC1760.LtcFlags.PowerOff : 0);
                default:
                    return base.ReadRegister(register);
            }
        }

        //  With AC the first battery short of full charges; without AC every battery powers the system
        private int SystemState()
        {
            var state = mSmbSelect;
            var charging = Enumerable.Range(0, 2).Where(i => Batteries[i] != null && Batteries[i].Charge < 100).Select(i => (int?)i).FirstOrDefault();
            for (int i = 0; i < 2; i++)
            {
                if (Batteries[i] == null)
                {
                    continue;
                }
                state |= (int)LTC1760.BatterySystemStateFlags.PresentA << i;
                if (!AcPresent && !PowerOff)
                {
                    state |= (int)LTC1760.BatterySystemStateFlags.PoweredByA << i;
                }
                if (AcPresent && !PowerOff && !ChargingInhibit && charging == i)
                {
                    state |= (int)LTC1760.BatterySystemStateFlags.ChargeA << i;
                }
            }
            return state;
        }
    }

    //  Smart battery: SBS words; made 2024-03-14
    public class StandInSmartBattery : StandInI2cChip
    {
        public StandInSmartBattery(int charge, int serialNumber)
        {
            SetWord((byte)ATC_Batt_2_04850A.Commands.Temperature, 2982);
            SetWord((byte)ATC_Batt_2_04850A.Commands.RelativeStateOfCharge, charge);
            SetWord((byte)ATC_Batt_2_04850A.Commands.FullChargeCapacity, 4850);
            SetWord((byte)ATC_Batt_2_04850A.Commands.ManufactureDate, ((2024 - 1980) << 9) | (3 << 5) | 14);
            SetWord((byte)ATC_Batt_2_04850A.Commands.SerialNumber, serialNumber);
        }

        public int Charge => Word((byte)ATC_Batt_2_04850A.Commands.RelativeStateOfCharge);
    }
}
