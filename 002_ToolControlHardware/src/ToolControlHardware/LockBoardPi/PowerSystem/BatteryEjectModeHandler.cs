/*
 * Handles the PC's battery eject mode command: ProcessData reads the on/off byte, then Respond
 * applies it to the power system and answers Success.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class BatteryEjectModeHandler : ICommandHandler
    {
        private readonly PowerSystemManager mManager;

        private bool mActivate;

        public bool BootModeSupport => false;

        public BatteryEjectModeHandler(PowerSystemManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] data)
        {
            // Any non-zero first byte activates the mode. Empty data throws, and Respond relies on
            // ProcessData having run first.
            mActivate = data[0] != 0;
        }

        public string LogData()
        {
            return $"{nameof(mActivate)}={mActivate};";
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            mManager.UpdateBatteryEjectMode(mActivate);
            new ResponseHandler(HardwareResponseCodes.Success).Respond(sendMessage);
        }
    }
}
