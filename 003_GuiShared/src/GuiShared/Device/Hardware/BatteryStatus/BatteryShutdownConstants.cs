using System.Linq;
using ToolControlHardware.Batteries;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    public static class BatteryShutdownConstants
    {
        //  A battery at or below this charge, percent, is left by the chargers (as on the lock board)
        public const int SHUTDOWN_CHARGE_PERCENTAGE = ProcessBatteryStatus.MIN_DISCHARGE_LEVEL;

        //  null when the device has no batteries; without AC the device shuts down once no usable battery holds more
        //  than the shutdown charge, as damaged batteries when present ones still hold charge they cannot give
        public static (bool shouldTriggerShutdown, bool isCritical)? ShutdownCheck(BatteryControlStatus status)
        {
            if (status.Config == BatteryControlConfig.None)
            {
                return null;
            }
            if (status.AC_Present || status.BatteryStatuses.Any(b => b.IsUsable && b.ChargePercentage > SHUTDOWN_CHARGE_PERCENTAGE))
            {
                return (false, false);
            }
            return (true, status.BatteryStatuses.Any(b => b.BatteryIsPresent && b.ChargePercentage > SHUTDOWN_CHARGE_PERCENTAGE));
        }
    }
}
