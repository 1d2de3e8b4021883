/*
 * Builds event log entries for compartments, default tools and pockets by comparing the incoming
 * version with the stored one. Each logger chooses between an added, deleted or changed event.
 * Changed events come from PropertyChanges.Between as one "Name: old -> new" string per differing
 * member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class CompartmentChangeLogger
    {
        /// <summary>
        /// A compartment added, deleted, or its type or tool changed, filed under the device
        /// </summary>
        public static List<WcfEventLog> LogChanges(WcfCompartmentUpdate update, WcfCompartment previous, EventLogInfo eventLogInfo, DateTime? logTime)
        {
            // With no log time or context, compartment events fall back to the current UTC time,
            // employee id -1 and the update's location under the root location.
            var time = logTime ?? DateTime.UtcNow;
            var employeeId = eventLogInfo?.CurrentEmployeeId ?? -1;
            var eventInfo = eventLogInfo ?? new EventLogInfo { DeviceLocationId = update.LocationID, DeviceParentLocationId = ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID };
            var logs = new List<WcfEventLog>();
            // Deleting a compartment that has no previous version logs nothing.
            if (update.IsDeleting)
            {
                if (previous != null)
                {
                    logs.Add(CompartmentLogBuilder.Deleted(time, employeeId, previous, eventInfo));
                }
            }
            else if (previous == null)
            {
                logs.Add(CompartmentLogBuilder.Added(time, employeeId, update, eventInfo));
            }
            else
            {
                // The cast fixes the compared type as WcfCompartment, so only that type's data
                // members are diffed.
                logs.AddRange(PropertyChanges.Between(previous, (WcfCompartment)update).Select(change => CompartmentLogBuilder.Changed(time, employeeId, update, eventInfo, change)));
            }
            return logs;
        }
    }

    public static class DefaultToolChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfDefaultTool update, WcfDefaultTool previous, LogInfo info)
        {
            if (previous == null)
            {
                return new List<WcfEventLog> { DefaultToolLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.PartNumber) };
            }
            return PropertyChanges.Between(previous, update).Select(change => DefaultToolLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, change)).ToList();
        }
    }

    public static class PocketChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfPocket update, WcfPocket previous, int parentLocationId, int? toolId, LogInfo info)
        {
            if (previous == null)
            {
                // A new pocket logs no event; only changed properties of an existing pocket are
                // recorded.
                return new List<WcfEventLog>();
            }
            return PropertyChanges.Between(previous, update).Select(change => PocketLogBuilder.Changed(info.LogTime, info.EmployeeId, update, parentLocationId, toolId, change)).ToList();
        }
    }
}
