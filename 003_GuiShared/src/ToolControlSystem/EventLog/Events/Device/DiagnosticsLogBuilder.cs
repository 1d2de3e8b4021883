using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    //  Event logs of a device's own diagnostics
    public static class DiagnosticsLogBuilder
    {
        //  A drive of the device has too little free space left (drive, space and label in details)
        public static WcfEventLog DeviceLowDriveSpaceDetected(EventLogInfo info, string details)
        {
            return DeviceEvent(info, LogActions.DeviceLowDriveSpaceDetected, details);
        }

        //  The device's corrupt database was replaced by the service's copy of it
        public static WcfEventLog CorruptDbRestoredFromBackup(EventLogInfo info)
        {
            return DeviceEvent(info, LogActions.CorruptDbRestoredFromBackup);
        }

        //  A technician forced the device's hardware to start again from the menu
        public static WcfEventLog HardwareReinitForced(EventLogInfo info)
        {
            return DeviceEvent(info, LogActions.HardwareReinitForced);
        }

        //  A technician opened a diagnostics screen of the device's hardware (which one in details)
        public static WcfEventLog DiagnosticsModeStarted(EventLogInfo info, string details)
        {
            return DeviceEvent(info, LogActions.DiagnosticsModeStarted, details);
        }

        //  An event of the device itself, by whoever is logged in, with its data
        internal static WcfEventLog DeviceEvent(EventLogInfo info, LogActions action, string data = null)
        {
            return new WcfEventLog
            {
                EventTime = DateTime.UtcNow,
                ActionID = action,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                ParentSourceID = info.DeviceParentLocationId,
                EmployeeID = info.CurrentEmployeeId,
                DataType = EventLogDataTypes.Device,
                DataIdIs = info.DeviceLocationId,
                Data = data,
            };
        }
    }
}
