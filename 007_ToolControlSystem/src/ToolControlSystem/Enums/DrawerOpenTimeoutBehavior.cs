/*
 * Choices for an open drawer's timeout: Disabled is 0, then AudioWarning is 1 and AutoLock is 2 by
 * implicit numbering.
 */
using System.Diagnostics.CodeAnalysis;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    public enum DrawerOpenTimeoutBehavior
    {
        Disabled = 0,
        AudioWarning,
        AutoLock
    }
}
