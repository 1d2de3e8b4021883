namespace ToolControlSystem.Enums
{
    public static class StatusTypeSupportedDevicesExtensions
    {
        /// <summary>
        /// The device kind of a device location, or of the tools it holds (isDevice false); NotSet for a location that is not such a device
        /// </summary>
        public static StatusTypeSupportedDevices GetStatusTypeSupportedDevices(this LocationTypes type, bool isDevice)
        {
            switch (type)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.AutoDrawer:
                case LocationTypes.Dynabox:
                    return isDevice ? StatusTypeSupportedDevices.Toolbox : StatusTypeSupportedDevices.ToolboxTool;
                case LocationTypes.RfidCabinet:
                case LocationTypes.Locker:
                    return isDevice ? StatusTypeSupportedDevices.Locker : StatusTypeSupportedDevices.LockerTool;
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.ExpressCrib:
                    return isDevice ? StatusTypeSupportedDevices.Toolcrib : StatusTypeSupportedDevices.ToolcribTool;
                case LocationTypes.LockerHub:
                    return isDevice ? StatusTypeSupportedDevices.LockerHub : StatusTypeSupportedDevices.LockerHubTool;
                case LocationTypes.Portal:
                    return isDevice ? StatusTypeSupportedDevices.PickupPortal : StatusTypeSupportedDevices.PickupPortalTool;
                case LocationTypes.ControlledAccessBox:
                    return StatusTypeSupportedDevices.Cab;
                default:
                    return StatusTypeSupportedDevices.NotSet;
            }
        }

        /// <summary>
        /// A kit returned to such a device comes back by hand, with no pocket that senses its tools: it is inspected
        /// </summary>
        public static bool SupportsKitInspection(this StatusTypeSupportedDevices devices)
        {
            return (devices & (StatusTypeSupportedDevices.ToolcribTool | StatusTypeSupportedDevices.LockerTool | StatusTypeSupportedDevices.LockerHubTool))
                   != StatusTypeSupportedDevices.NotSet;
        }
    }
}
