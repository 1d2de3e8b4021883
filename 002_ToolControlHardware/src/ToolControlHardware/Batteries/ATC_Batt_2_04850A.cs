using ToolControlHardware.LockBoardPi.BoardHardware;

namespace ToolControlHardware.Batteries
{
    //  Smart battery (SBS 1.1 with the gauge's extended commands), reached through the charger's SMBus selector
    public class ATC_Batt_2_04850A : AbstractI2cDeviceManager
    {
        public enum Commands : byte
        {
            Temperature = 0x08,             // 0.1 K
            RelativeStateOfCharge = 0x0D,   // %
            FullChargeCapacity = 0x10,      // mAh
            ManufactureDate = 0x1B,         // day + month * 32 + (year - 1980) * 512
            SerialNumber = 0x1C,
            SafetyStatus = 0x51,
            ChargingStatus = 0x55,
        }

        public ATC_Batt_2_04850A(byte address) : base(address)
        {
        }
    }
}
