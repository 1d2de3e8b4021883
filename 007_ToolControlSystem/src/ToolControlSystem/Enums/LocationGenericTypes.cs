/*
 * Flags with Deactivated = 0 and two bits, 1 and 2, whose union All = 3 is also named Generic.
 */
using System;

namespace ToolControlSystem.Enums
{
    [Flags]
    public enum LocationGenericTypes
    {
        Deactivated = 0,
        LocationTemplate = (1 << 0),
        ToolParentChild = (1 << 1),
        All = LocationTemplate | ToolParentChild,
        Generic = All,
    }
}
