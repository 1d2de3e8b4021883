using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Interfaces
{
    //  The connection to a board: the members of ICommandExchanger
    public interface IHardwareInterface : ICommandExchanger
    {
    }
}
