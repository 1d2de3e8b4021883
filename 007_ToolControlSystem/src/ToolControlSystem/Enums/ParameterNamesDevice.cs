/*
 * Names the parameters a device keeps. Members take values from 0 upward in declared order, so
 * ToolBoxLocked shares Locked's value, and inserting a member above another shifts the number of
 * every member after it.
 */
namespace ToolControlSystem.Enums
{
    public enum ParameterNamesDevice
    {
        DeviceBatteryTest,
        HasAllCameras,
        HasLockerHub,
        Locked,
        PIVLockDelayCount,
        PIVUnlockDelayCount,
        PrinterLabel,
        PrinterReceipt,
        ResumeJoinServiceToken,
        ResumeJoinServiceToken2,
        SerialNumber,
        ServiceComputerName,
        ServiceHttpsServicePath,
        ServiceHttpsStreamingPath,
        ServiceIdIsValid,
        ServicePort,
        ServiceUseHttps,
        SwConfigStatus,
        TOKEN,
        UpgradeSerialNumber,
        HardwareConfig,
        SecondaryBadgeReaderDeviceID,

        // the name the drawer monitor gives the device's locked flag
        ToolBoxLocked = Locked,
    }
}
