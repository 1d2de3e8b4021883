/*
 * Keys for help menu entries, numbered 1 to 5 after Undefined = 0.
 */
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    public enum HelpMenuKey
    {
        Undefined = 0,
        DeviceLockDiagnostics,
        DeviceToolboxDrawerConfigurationSelector,
        DeviceToolboxDrawerHeightSelector,
        DeviceJoinService,
        Diagnostics,
        /// <summary>
        /// Four more names for zero, so None, NONE, Unknown and Empty all compare equal to
        /// Undefined.
        /// </summary>
        None = Undefined,
        NONE = Undefined,
        Unknown = Undefined,
        Empty = Undefined,
    }
}
