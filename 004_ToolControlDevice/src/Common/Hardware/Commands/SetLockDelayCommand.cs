/*
 * Builds the locking relay command that sets the lock and unlock delays, and throws
 * ArgumentOutOfRangeException before any payload is built if either value is outside 100 to
 * 0x7FFF.
 */
using System;
using System.Linq;
using ToolControlHardware.Communication.Commands;
using Common;
using GuiShared.Device.Hardware.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetLockDelayCommand : AbstractCommandProvider
    {
        private const int INITIAL_TIMEOUT = 2000;

        public SetLockDelayCommand(int unlockDelay, int lockDelay, Action<GuiShared.Device.Hardware.CommandResults> callback) 
            : base(ToolControlHardware.Communication.Commands.HardwareCommands.LOCKING_RELAY_SET_DELAYS, callback, isExpectingResponse: true, timeoutMillseconds: INITIAL_TIMEOUT)
        {
            if (unlockDelay < 100 || unlockDelay > 0x7fff)
            {
                throw new ArgumentOutOfRangeException(nameof(unlockDelay));
            }

            if(lockDelay < 100 || lockDelay > 0x7fff)
            {
                throw new ArgumentOutOfRangeException(nameof(lockDelay));
            }

            // The lock delay goes first, then the unlock delay, each split by GetByte into its
            // First and Second byte; only two bytes per value are sent, and the upper bound keeps
            // each value within them.
            mPayload = new Byte[] { lockDelay.GetByte(ExtensionMethods.ByteOffset.First), lockDelay.GetByte(ExtensionMethods.ByteOffset.Second),
                                    unlockDelay.GetByte(ExtensionMethods.ByteOffset.First), unlockDelay.GetByte(ExtensionMethods.ByteOffset.Second) };
        }
    }
}
