using GuiShared.Device.Hardware;
using ToolControlHardware.DeviceStatus;

namespace ToolControlDevice.Hardware.DrawerState
{
    public interface IDrawerStateChangeEventProvider
    {
        event System.Action<DrawerStateChangeData> DrawerStateChangedEvent;
        DrawerStateChangeData DrawerStateStatus { get; }
    }
}
