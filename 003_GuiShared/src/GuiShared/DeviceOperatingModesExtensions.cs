namespace GuiShared
{
    public static class DeviceOperatingModesExtensions
    {
        //  In test and diagnostic modes nobody is logged out for want of activity
        public static bool SuspendAutoLogoutTimer(this DeviceOperatingModes mode)
        {
            return mode != DeviceOperatingModes.Normal && mode != DeviceOperatingModes.Idle;
        }
    }
}
