/*
 * Door lock status request with an empty payload, using the base defaults: success replies are
 * logged and the timeout is 2000 ms.
 */
using System;
using Common.CommsProtocol;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class DoorStatusRequestCommand : AbstractCommandProvider
    {
        public DoorStatusRequestCommand(Action<CommandResults> callback = null) :
            base(HardwareCommands.DoorLockStatusRequest, callback)
        {
            mPayload = new byte[] {};
        }
    }
}
