using ToolControlHardware.Communication.Commands;

namespace ToolControlGUI.HwTester.Commands
{
    //  Reads one SMBus word behind a charger (ReadChargerRegister): data is the charge circuit, the target device and the command
    public abstract class GetSmbRegister
    {
        public const HardwareCommands HwCommand = HardwareCommands.ReadChargerRegister;

        public enum ChargeCircuit
        {
            RemoteUpsChargeCircuit = 0,
            A_ChargeCircuit = 1,
            B_ChargeCircuit = 2,
            C_ChargeCircuit = 3,

            Top = RemoteUpsChargeCircuit,
            Circuit1 = A_ChargeCircuit,
            Circuit2 = B_ChargeCircuit,
            Circuit3 = C_ChargeCircuit,
        }

        //  0 and 1 the charger's two batteries, any other the charger itself
        public enum SmbTargetDevices
        {
            smb0_Battery_1 = 0,
            smb1_Battery_2 = 1,
        }
    }
}
