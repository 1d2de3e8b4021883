using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
    //  The locker hub's drop chute (its doors and its tag scanner) through the main hardware's hardware layer; a hub without
    //  one, or whose board is not connected, throws ControlBoardNotConnected at the location given
    public static class DropChuteHelper
    {
        public static IDropChuteDoors GetDropChuteDoorInterface(IDeviceInfo info, ConditionLocations location)
        {
            return (info.HardwareLayer?.HardwareInterface as ILockerHubMainHw)?.HardwareLayer?.DropChuteDoorInterface
                   ?? throw new ToolControlException(new ConditionInfo(ConditionCodes.ControlBoardNotConnected, location));
        }

        public static IDropChuteScanner GetDropChuteScannerInterface(IDeviceInfo info, ConditionLocations location)
        {
            return (info.HardwareLayer?.HardwareInterface as ILockerHubMainHw)?.HardwareLayer?.DropChuteScannerInterface
                   ?? throw new ToolControlException(new ConditionInfo(ConditionCodes.ControlBoardNotConnected, location));
        }
    }
}
