/*
 * Drives the battery manager chip at the fixed charger I2C address. It provides the register
 * numbers and flag layouts for decoding its state words, and a word write for setting registers.
 */
using System;
using Common;
using ToolControlHardware.LockBoardPi.BoardHardware;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    //  Dual smart battery system manager (SBS manager registers, word wide, little-endian)
    public class LTC1760 : AbstractI2cDeviceManager
    {
        public enum Commands : byte
        {
            /// <summary>
            /// BatterySystemState is decoded with BatterySystemStateFlags and
            /// BatterySystemStateCont with BatterySystemStateContFlags.
            /// </summary>
            BatterySystemState = 0x01,
            BatterySystemStateCont = 0x02,
            LTC = 0x3C,
        }

        //  Nibbles: POWER_BY, CHARGE, PRESENT, SMB (writing an SMB bit routes the SMBus to that battery)
        [Flags]
        public enum BatterySystemStateFlags
        {
            PoweredByA = 1 << 0,
            ChargeA = 1 << 4,
            PresentA = 1 << 8,
            SmbA = 1 << 12,
        }

        [Flags]
        public enum BatterySystemStateContFlags
        {
            AcPresent = 1 << 0,
            PowerNotGood = 1 << 1,
            ChargingInhibit = 1 << 4,
        }

        [Flags]
        public enum LtcFlags
        {
            /// <summary>
            /// Bit of the LTC register, written through WriteWord.
            /// </summary>
            PowerOff = 1 << 0,
        }

        //-----------------------------------------------------------------------------------
        public LTC1760() : base((byte)I2C_Addresses.Charger)
        {
        }

        //-----------------------------------------------------------------------------------
        public void WriteWord(Commands command, int value)
        {
            // Only bytes 0 and 1 of value are sent, in that order, through the retrying device
            // write; any higher bytes are dropped.
            DeviceWriteWithRetry((byte)command, new[] { value.GetByte(0), value.GetByte(1) });
        }
    }
}
