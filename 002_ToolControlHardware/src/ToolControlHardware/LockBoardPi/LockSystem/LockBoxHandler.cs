/*
 * Command handler that turns a one-byte request into a lock or unlock run on the LockManager, and
 * replies with whatever code the manager reports through its callback.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.LockSystem
{
    public class LockBoxHandler : ICommandHandler
    {
        private readonly LockManager mManager;

        private bool mIsUnlock;

        public LockBoxHandler(LockManager manager)
        {
            mManager = manager;
        }

        public bool BootModeSupport => false;

        public string LogData()
        {
            return !mIsUnlock ? "Lock" : "Unlock";
        }

        public void ProcessData(byte[] data)
        {
            // Any non-zero first byte means unlock; zero means lock.
            mIsUnlock = data[0] != 0;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            if (mIsUnlock)
            {
                // Depending on how the run ends, the reply may be sent at once on this thread or
                // later from a timer or thread-pool thread.
                mManager.Unlock(result => new ResponseHandler(result).Respond(sendMessage));
            }
            else
            {
                mManager.Lock(result => new ResponseHandler(result).Respond(sendMessage));
            }
        }
    }
}
