namespace ToolControlSystem.Enums
{
    public enum ParameterNamesDevice
    {
        None = 0,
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
        ToolBoxLocked,
        UpgradeSerialNumber,
        HardwareConfig,
        SecondaryBadgeReaderDeviceID,
    }
}
