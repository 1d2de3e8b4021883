/*
 * The causes a shutdown is tagged with, such as software update or low battery.
 */
namespace ToolControlSystem.Enums
{
    public enum ShutdownTypes
    {
        System,
        OPERATOR_REQUEST,
        Shutdown_PerformPowerOff,
        SoftwareUpdate,
        LocationDeactivated,
        LowBattery,
        LowBatteryCancelled,
        BatteryDamaged,
    }
}
