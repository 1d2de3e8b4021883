/*
 * Lock-out levels for issued tools run from Off = 0 through BypassAccess = 3, with
 * IssuedToolLockOutModeLocalizedEnumConverter as the TypeConverter.
 */
using System.ComponentModel;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(IssuedToolLockOutModeLocalizedEnumConverter))]
    public enum IssuedToolLockOutMode
    {
        Off = 0,
        Normal,
        High,
        BypassAccess,
    }
}
