/*
 * Lists the states a battery slot reports and adds three checks on them: whether a battery is
 * there, whether it has no power, and whether it hit the power limit fault.
 */
namespace ToolControlSystem.Enums
{
    /// <summary>
    /// What a battery slot reports (Batteries.BatteryState)
    /// </summary>
    public enum BatteryState
    {
        NotPresent = 0,
        PoweredOff,
        Idle,
        Charging,
        Discharging,
        Fault_Power_Limit,
    }

    public static class BatteryStateExtensions
    {
        public static bool IsBatteryPresent(this BatteryState state)
        {
            return state != BatteryState.NotPresent;
        }

        public static bool IsPoweredOff(this BatteryState state)
        {
            // An empty slot counts as powered off too, so NotPresent gives true here and false
            // from IsBatteryPresent.
            return state == BatteryState.NotPresent || state == BatteryState.PoweredOff;
        }

        public static bool HasPowerFault(this BatteryState state)
        {
            return state == BatteryState.Fault_Power_Limit;
        }
    }
}
