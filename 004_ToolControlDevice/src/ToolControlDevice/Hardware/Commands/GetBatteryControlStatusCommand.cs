/*
 * Battery control status request with an empty payload. The callback parameter has no default, and
 * logging and the 2000 ms timeout follow the base defaults.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class GetBatteryControlStatusCommand : AbstractCommandProvider
    {
        public GetBatteryControlStatusCommand(Action<CommandResults> callback) : base(
            HardwareCommands.GetBatteryControlStatus, callback)
        {
            mPayload = new byte[] { };
        }
    }
}
