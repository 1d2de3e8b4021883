using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Interfaces
{
    public interface IHardwareCommandProvider : IGenericCommandProvider<HardwareCommands>
    {
        HardwareResponseCodes Response { get; }
    }
}
