using System;

namespace ToolControlDevice.Hardware.LockStatus
{
    public interface ILockStatusProvider
    {
        event Action<bool> UnexpectedIsLockedStatusChange;

        bool WasUnlockedAtStartupSticky { get; set; }
    }
}
