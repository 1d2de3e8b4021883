using GuiShared;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlSystem;

namespace ToolControlDevice
{
    //  The device program's info object as its screens and hardware use it
    public interface IDeviceInfo : IDeviceInfoBase, IDisplayManagerInfo
    {
        new EventLogInfo EventInfo { get; }
        IStateManager HardwareLayer { get; }
        bool[] CurrentEmployeePermissionsAtDevice { get; }

        bool IsOverlayShowing();
        ConfigOverrides ConfigOverrides { get; }
        string IdAndTimeStamp(bool include6DigitId = false, bool waitTillDeviceIsFound = false);
    }
}
