/*
 * Builds WcfEventLog records for tool status changes, tracking bags and personal tools. For status
 * records, the status type is the item id, and the device ids come from the caller's EventLogInfo.
 * Tracking bags are filed under the root location. Personal tools go through
 * DbChangeLog.ForEmployee, which is given the owner id and the owner's home location.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ToolStatusLogBuilder
    {
        public static WcfEventLog Added(int? sessionId, int? employeeId, int toolId, int homeLocationId, int? info, int statusId, EventLogInfo eventInfo, DateTime time)
        {
            return Create(LogActions.ToolStatusAdded, sessionId, employeeId, toolId, homeLocationId, info, statusId, eventInfo, time);
        }

        public static WcfEventLog Removed(int? sessionId, int? employeeId, int toolId, int homeLocationId, int? info, int statusId, EventLogInfo eventInfo, DateTime time)
        {
            return Create(LogActions.ToolStatusRemoved, sessionId, employeeId, toolId, homeLocationId, info, statusId, eventInfo, time);
        }

        /// <summary>
        /// eventInfo must be non-null, because its device ids are read without a check. The tool's
        /// home location goes to LocationSourceID.
        /// </summary>
        private static WcfEventLog Create(LogActions action, int? sessionId, int? employeeId, int toolId, int homeLocationId, int? info, int statusId,
            EventLogInfo eventInfo, DateTime time)
        {
            // A missing employee is logged as employee id -1. The optional info number becomes the
            // data text: 12 gives "12" and null gives null.
            var log = DbChangeLog.Create(time, employeeId ?? -1, action, EventLogDataTypes.StatusTypes, statusId, eventInfo.DeviceParentLocationId, info?.ToString());
            log.ToolID = toolId;
            log.LocationSourceID = homeLocationId;
            log.DeviceID = eventInfo.DeviceLocationId;
            log.SessionID = sessionId;
            return log;
        }
    }

    public static class TrackingBagLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int trackingBagId, string tag)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.TrackingBagAdded, EventLogDataTypes.TrackingBag, trackingBagId, EventLog.ROOT_LOCATION_ID, tag);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, int trackingBagId, string tag)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.TrackingBagDeleted, EventLogDataTypes.TrackingBag, trackingBagId, EventLog.ROOT_LOCATION_ID, tag);
        }
    }

    public static class PersonalToolLogBuilder
    {
        /// <summary>
        /// Added and Deleted record the tool's part number as data, while Changed records the
        /// change text.
        /// </summary>
        public static WcfEventLog Added(DateTime time, int employeeId, WcfPersonalTool tool, int ownerHomeLocationId)
        {
            return Create(time, employeeId, LogActions.PersonalToolAdded, tool, ownerHomeLocationId, tool.PartNumber);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, WcfPersonalTool tool, int ownerHomeLocationId, string change)
        {
            return Create(time, employeeId, LogActions.PersonalToolChanged, tool, ownerHomeLocationId, change);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, WcfPersonalTool tool, int ownerHomeLocationId)
        {
            return Create(time, employeeId, LogActions.PersonalToolDeleted, tool, ownerHomeLocationId, tool.PartNumber);
        }

        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, WcfPersonalTool tool, int ownerHomeLocationId, string data)
        {
            return DbChangeLog.ForEmployee(time, employeeId, action, EventLogDataTypes.PersonalTool, tool.Id, tool.OwnerId, ownerHomeLocationId, data);
        }
    }
}
