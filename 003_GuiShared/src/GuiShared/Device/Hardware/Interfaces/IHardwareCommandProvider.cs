/*
 * HardwareCommands provider that also exposes a HardwareResponseCodes value through Response.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IHardwareCommandProvider : IGenericCommandProvider<HardwareCommands>
    {
        HardwareResponseCodes Response { get; }
    }
}
