/*
 * Flag set of weekdays, one bit each from Sunday (1) to Saturday (64); a System.DayOfWeek d maps
 * to 1 << (int)d, and all seven days make 127.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [Flags]
    public enum DaysOfWeek
    {
        Sunday = (1 << 0),
        Monday = (1 << 1),
        Tuesday = (1 << 2),
        Wednesday = (1 << 3),
        Thursday = (1 << 4),
        Friday = (1 << 5),
        Saturday = (1 << 6),
    }
}
