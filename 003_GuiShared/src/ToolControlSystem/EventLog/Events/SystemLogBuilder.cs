using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events
{
    //  Event logs of a device's own systems
    public static class SystemLogBuilder
    {
        //  The RFID reader was started again (the result in the data)
        public static WcfEventLog RfidReaderReset(EventLogInfo info, string result)
        {
            return new WcfEventLog
            {
                EventTime = DateTime.UtcNow,
                ActionID = LogActions.RfidReaderReset,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                EmployeeID = info.CurrentEmployeeId,
                DataType = EventLogDataTypes.Device,
                DataIdIs = info.DeviceLocationId,
                Data = result,
            };
        }
    }
}
