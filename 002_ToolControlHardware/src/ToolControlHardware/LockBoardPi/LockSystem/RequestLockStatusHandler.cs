/*
 * Command handler that takes no payload and replies Success with one byte giving the lock state
 * last recorded by LockManager. It does not read the sensor again.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.LockSystem
{
    public class RequestLockStatusHandler : ICommandHandler
    {
        private readonly LockManager mManager;

        public bool BootModeSupport => false;

        public RequestLockStatusHandler(LockManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] b)
        {
        }

        public string LogData()
        {
            return string.Empty;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            // Zero means locked and one means unlocked.
            new ResponseHandler(HardwareResponseCodes.Success, new [] { (byte)(mManager.IsLocked ? 0 : 1) }).Respond(sendMessage);
        }
    }
}
