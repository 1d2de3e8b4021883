using System.ComponentModel;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(IssuedToolLockOutModeLocalizedEnumConverter))]
    public enum IssuedToolLockOutMode
    {
        Off = 0,
        Normal,
        High
    }
}
