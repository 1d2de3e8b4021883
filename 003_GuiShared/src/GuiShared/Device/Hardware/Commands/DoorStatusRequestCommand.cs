/*
 * Door status request with an empty payload that expects a reply, has a 2000 ms timeout and logs
 * successful responses.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class DoorStatusRequestCommand : AbstractCommandProvider
    {
        public DoorStatusRequestCommand(Action<CommandResults> callback = null)
            : base(HardwareCommands.DoorStatusRequest, callback, true, 2000)
        {
            mPayload = new byte[0];
        }
    }
}
