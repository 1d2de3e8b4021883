using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    public enum HelpMenuKey
    {
        Undefined = 0,
        DeviceLockDiagnostics,
        DeviceToolboxDrawerConfigurationSelector,
        DeviceToolboxDrawerHeightSelector,
        DeviceJoinService,
    }
}
