using System.Diagnostics.CodeAnalysis;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    public enum DrawerOpenTimeoutBehavior
    {
        Disabled = 0,
        AudioWarning,
        AutoLock
    }
}
