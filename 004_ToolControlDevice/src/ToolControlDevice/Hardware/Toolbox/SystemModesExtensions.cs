using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  The lock board's system modes that keep the drawers locked: every mode but maintenance unlocked
    public static class SystemModesExtensions
    {
        public static bool IsLockedMode(this SystemModes mode)
        {
            return mode != SystemModes.MaintenanceUnlocked;
        }
    }
}
