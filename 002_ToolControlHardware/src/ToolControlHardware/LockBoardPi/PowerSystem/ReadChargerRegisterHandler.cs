/*
 * Handles the charger register read request. ProcessData stores the three request bytes, which
 * Respond then uses, so ProcessData must run first. Respond routes the read to a battery or to the
 * charger through PowerSystemManager and answers with the word read.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    //  Reads one SMBus word: data = charger (0 UPS, 1..3 external), target (0 battery 1, 1 battery 2, else the charger), command
    public class ReadChargerRegisterHandler : ICommandHandler
    {
        private readonly PowerSystemManager mManager;

        private int mChargerNum;
        private int mTarget;
        private byte mCommand;

        public bool BootModeSupport => false;

        public ReadChargerRegisterHandler(PowerSystemManager manager)
        {
            mManager = manager;
        }

        /// <summary>
        /// data must hold at least three bytes; any further bytes are ignored.
        /// </summary>
        public void ProcessData(byte[] data)
        {
            mChargerNum = data[0];
            mTarget = data[1];
            mCommand = data[2];
        }

        public string LogData()
        {
            return $"{nameof(mChargerNum)}={mChargerNum}; {nameof(mTarget)}={mTarget}; {nameof(mCommand)}={mCommand:X2};";
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            int value;
            if (mTarget <= 1)
            {
                value = mManager.BatteryRead(mChargerNum, mTarget + 1, mCommand);
            }
            else
            {
                value = mManager.ChargerRead(mChargerNum, mCommand);
            }
            // The cast keeps the low 16 bits of the value, which go out as two bytes in
            // BitConverter's machine byte order.
            new ResponseHandler(HardwareResponseCodes.Success, BitConverter.GetBytes((ushort)value)).Respond(sendMessage);
        }
    }
}
