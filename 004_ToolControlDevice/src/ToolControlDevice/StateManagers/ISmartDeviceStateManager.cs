using System.Windows.Input;
using GuiShared.Device.Hardware.BatteryStatus;

namespace ToolControlDevice.StateManagers
{
    //  A device state manager as the main window's status bar binds it: service link, log out and menu buttons, battery
    public interface ISmartDeviceStateManager
    {
        bool IsConnectedToService { get; }
        ICommand LogOutCommand { get; }
        ICommand MenuCommand { get; }
        BatteryStatusMonitor BatteryMonitor { get; }
    }
}
