using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  What a door monitor saw: the monitored doors standing open (null when the board could not be read),
    //  the problem the user reported, and whether every monitored door was opened and is closed again
    public class DoorMonitorUpdateInfo
    {
        public DoorMonitorUpdateInfo(List<int> openDoors, FxDoorOperationCancelReasons userReportedError, bool taskSuccessful)
        {
            OpenDoors = openDoors;
            UserReportedError = userReportedError;
            TaskSuccessful = taskSuccessful;
        }

        public List<int> OpenDoors { get; }
        public FxDoorOperationCancelReasons UserReportedError { get; }
        public bool TaskSuccessful { get; }
    }
}
