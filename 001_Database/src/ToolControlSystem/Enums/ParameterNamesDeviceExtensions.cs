namespace ToolControlSystem.Enums
{
    public static class ParameterNamesDeviceExtensions
    {
        //  The device settings the service keeps a copy of, for a device restored from the service
        public static bool IsBackedUp(this ParameterNamesDevice name)
        {
            switch (name)
            {
                case ParameterNamesDevice.DeviceBatteryTest:
                case ParameterNamesDevice.HasAllCameras:
                case ParameterNamesDevice.HasLockerHub:
                case ParameterNamesDevice.PIVLockDelayCount:
                case ParameterNamesDevice.PIVUnlockDelayCount:
                case ParameterNamesDevice.PrinterLabel:
                case ParameterNamesDevice.PrinterReceipt:
                    return true;
                default:
                    return false;
            }
        }
    }
}
