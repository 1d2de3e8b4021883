/*
 * Command handler that receives two 16-bit counts, turns them into the LockManager's extra lock
 * and unlock delays, and replies Success.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.LockSystem
{
    public class SetLockSwitchCountHandler : ICommandHandler
    {
        private readonly LockManager mManager;

        private int mLockCount;
        private int mUnlockCount;

        public bool BootModeSupport => false;

        public SetLockSwitchCountHandler(LockManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] data)
        {
            // Needs at least four bytes, with the lock count first. Each count is read in the
            // platform byte order that BitConverter uses.
            mLockCount = BitConverter.ToUInt16(data, 0);
            mUnlockCount = BitConverter.ToUInt16(data, 2);
        }

        public string LogData()
        {
            return $"{nameof(mLockCount)}={mLockCount}; {nameof(mUnlockCount)}={mUnlockCount};";
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            mManager.LockDelay_ms = ConvertFromLegacyDelay(mLockCount);
            mManager.UnlockDelay_ms = ConvertFromLegacyDelay(mUnlockCount);
            new ResponseHandler(HardwareResponseCodes.Success).Respond(sendMessage);
        }

        /// <summary>
        /// Counts at or below 500 give 0 ms, and above that every 10 counts add 1 ms. For example,
        /// 1500 becomes (1500 - 500) / 10 = 100 ms. Integer division drops the remainder, so 505
        /// gives 0.
        /// </summary>
        private int ConvertFromLegacyDelay(int legacyCount)
        {
            return Math.Max(0, legacyCount - 500) / 10;
        }
    }
}
