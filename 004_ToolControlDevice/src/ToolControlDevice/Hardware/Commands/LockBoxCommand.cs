/*
 * Lock-box command that sends a one-byte zero payload, with its timeout given explicitly as 2000
 * ms, the same value as the base default.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class LockBoxCommand : AbstractCommandProvider
    {
        public LockBoxCommand(Action<CommandResults> callback) : base(HardwareCommands.LockBox, callback, timeoutMillisecs: 2000)
        {
            mPayload = new byte[1] {0 };
        }
    }
}
