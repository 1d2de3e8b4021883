/*
 * Contract exposing an unexpected lock-state change event and a settable, sticky flag for unlocked
 * at startup.
 */
using System;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface ILockStatusProvider
    {
        event Action<bool> UnexpectedIsLockedStatusChange;

        bool WasUnlockedAtStartupSticky { get; set; }
    }
}
