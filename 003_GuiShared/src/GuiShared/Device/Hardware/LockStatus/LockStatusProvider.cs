/*
 * Turns lock-related hardware error reports into lock-state change events. ReportErrorStateHandler
 * maps a LockState error to a spontaneous unlock and a ReverseLockState error to a spontaneous
 * lock, and returns true only for those two. Raw hardware messages are never claimed. An unlock
 * also raises the sticky flag, which nothing here clears.
 */
namespace GuiShared.Device.Hardware.LockStatus
{
    using System;
    using GuiShared.Device.Hardware.Interfaces;
    using ToolControlHardware.Communication.Commands;

    public class LockStatusProvider : ILockStatusProvider, IHardwareMessageHandler
    {
        public event Action<bool> UnexpectedIsLockedStatusChange;

        public bool WasUnlockedAtStartupSticky { get; set; }

        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            // Always returns false, so every command is left for other handlers.
            return false;
        }

        public bool ReportErrorStateHandler(ReportErrorStateErrors error)
        {
            switch (error)
            {
                case ReportErrorStateErrors.LockState:
                    ProcessSpontaneousUnlock();
                    break;

                case ReportErrorStateErrors.ReverseLockState:
                    ProcessSpontaneousLock();
                    break;

                default:
                    return false;
            }

            return true;
        }

        public void ProcessSpontaneousLock()
        {
            UnexpectedIsLockedStatusChange?.Invoke(true);
        }

        public void ProcessSpontaneousUnlock()
        {
            // Set before the event fires so handlers already see it true.
            WasUnlockedAtStartupSticky = true;
            UnexpectedIsLockedStatusChange?.Invoke(false);
        }

        public LockStatusProvider()
        {

        }
    }
}
