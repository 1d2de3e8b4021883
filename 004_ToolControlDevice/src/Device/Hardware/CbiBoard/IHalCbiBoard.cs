/*
 * Exposes a settable command executor through which this board handles door control.
 */
using GuiShared.Device.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.CbiBoard
{
    public interface IHalCbiBoard
    {
        IHardwareCommandExecuter DoorControlInterface { get; set; }
    }
}
