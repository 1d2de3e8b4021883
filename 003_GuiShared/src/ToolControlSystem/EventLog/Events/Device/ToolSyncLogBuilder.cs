using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    //  Event logs of a device syncing its tools with the service
    public static class ToolSyncLogBuilder
    {
        //  The service refused a value of the tool (another tool, uniqueOwnerId, holds it), so the device cleared it
        public static WcfEventLog InfoClearedDueToConflict(DateTime time, int deviceLocationId, int homeLocationId, bool hasPocket, int toolId,
            int uniqueOwnerId, string field, string violationValue)
        {
            return new WcfEventLog
            {
                EventTime = time,
                ActionID = LogActions.ToolInfoClearedDueToConflict,
                ToolID = toolId,
                DeviceID = deviceLocationId,
                LocationSourceID = homeLocationId,
                LocationDestID = hasPocket ? deviceLocationId : homeLocationId,
                DataType = EventLogDataTypes.Tools,
                DataIdIs = uniqueOwnerId,
                Data = $"{field}: {violationValue}",
            };
        }
    }
}
