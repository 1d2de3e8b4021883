/*
 * Contract for receivers of hardware messages and error reports. Returning false passes the item
 * on to another handler.
 */
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IHardwareMessageHandler
    {
        bool HardwareMessageHandler(HardwareCommands command, byte[] payload);
        bool ReportErrorStateHandler(ReportErrorStateErrors error);
    }
}
