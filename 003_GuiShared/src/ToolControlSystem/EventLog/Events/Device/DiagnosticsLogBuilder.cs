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
            return new WcfEventLog
            {
                EventTime = DateTime.UtcNow,
                ActionID = LogActions.DeviceLowDriveSpaceDetected,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                EmployeeID = info.CurrentEmployeeId,
                DataType = EventLogDataTypes.Device,
                DataIdIs = info.DeviceLocationId,
                Data = details,
            };
        }

        //  The device's corrupt database was replaced by the service's copy of it
        public static WcfEventLog CorruptDbRestoredFromBackup(EventLogInfo info)
        {
            return new WcfEventLog
            {
                EventTime = DateTime.UtcNow,
                ActionID = LogActions.CorruptDbRestoredFromBackup,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                EmployeeID = info.CurrentEmployeeId,
                DataType = EventLogDataTypes.Device,
                DataIdIs = info.DeviceLocationId,
            };
        }

        //  A technician forced the device's hardware to start again from the menu
        public static WcfEventLog HardwareReinitForced(EventLogInfo info)
        {
            return new WcfEventLog
            {
                EventTime = DateTime.UtcNow,
                ActionID = LogActions.HardwareReinitForced,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                EmployeeID = info.CurrentEmployeeId,
                DataType = EventLogDataTypes.Device,
                DataIdIs = info.DeviceLocationId,
            };
        }

        //  A technician opened a diagnostics screen of the device's hardware (which one in details)
        public static WcfEventLog DiagnosticsModeStarted(EventLogInfo info, string details)
        {
            return new WcfEventLog
            {
                EventTime = DateTime.UtcNow,
                ActionID = LogActions.DiagnosticsModeStarted,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                EmployeeID = info.CurrentEmployeeId,
                DataType = EventLogDataTypes.Device,
                DataIdIs = info.DeviceLocationId,
                Data = details,
            };
        }
    }
}
