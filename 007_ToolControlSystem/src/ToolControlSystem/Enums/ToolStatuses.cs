/*
 * Statuses a tool or device can show, numbered from 0 in declaration order, so Overdue is 0.
 */
namespace ToolControlSystem.Enums
{
    public enum ToolStatuses
    {
        Overdue = 0,
        NearDue,
        ToolDue,
        NeedsVerification,
        NEEDS_INSPECTION,
        NeedConfirmation,
        InAdjust,
        ToolMissing,
        ReturnManagedOnRack,
        StatusIssueLockout,
        NoITStatus,
        LowBattery,
        CriticalBattery,
        BatteryError,
        DeviceOffline,
        SERVICE_CONNECTION_ERROR,
        DeviceNotInService,
        InputDeviceError,
        IncorrectDrawerState,
        Locked,
        deviceTagInterfaceFailure,
        /// <summary>
        /// An alias with the same value as DeviceOffline, so the two names compare equal.
        /// </summary>
        DISCONNECTED_FROM_SERVICE = DeviceOffline,
    }
}
