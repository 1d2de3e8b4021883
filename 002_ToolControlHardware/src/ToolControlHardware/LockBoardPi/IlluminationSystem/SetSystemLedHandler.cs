/*
 * Command handler that turns the front or rear LED group on or off. ProcessData parses and stores
 * the request, and Respond applies it to the shared IlluminationManager and replies Success.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.IlluminationSystem
{
    public class SetSystemLedHandler : ICommandHandler
    {
        private readonly IlluminationManager mManager;

        private bool mIsOn;
        private bool mIsFrontLeds;

        public bool BootModeSupport => false;

        public SetSystemLedHandler(IlluminationManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] data)
        {
            // Needs at least two bytes. Only a first byte of exactly 1 means on. Only a second
            // byte of 65 selects the front group, and any other value selects the rear.
            mIsOn = data[0] == 1;
            mIsFrontLeds = data[1] == 65;
        }

        public string LogData()
        {
            return $"{nameof(mIsOn)}={mIsOn}; {nameof(mIsFrontLeds)}={mIsFrontLeds};";
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            if (mIsFrontLeds == true)
            {
                mManager.FrontLeds = mIsOn;
            }
            else
            {
                mManager.RearLeds = mIsOn;
            }
            // Success is sent whether or not the LED state actually changed, as long as the setter
            // did not throw.
            new ResponseHandler(HardwareResponseCodes.Success).Respond(sendMessage);
        }
    }
}
