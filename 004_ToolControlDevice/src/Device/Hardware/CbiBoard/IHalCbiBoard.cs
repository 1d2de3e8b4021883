using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockStatus;

namespace ToolControlDevice.Hardware.CbiBoard
{
    public interface IHalCbiBoard
    {
        IHardwareCommandExecuter DoorControlInterface { get; set; }
    }
}
