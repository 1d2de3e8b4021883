/*
 * Builds event logs for added, changed and deleted site-wide data, for service parameter changes
 * and for work order white list updates, each by passing its own action and arguments to
 * DbChangeLog.Create. Data logs sit at the root location unless the caller names another; service
 * parameter and white list logs always use the root, with no data type and no id.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Events of the data the whole site shares (certifications, units, shifts, reports...): the data type tells which;
    /// they show at the location given, the top of the tree unless the data belongs to a location
    /// </summary>
    public static class DataLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, EventLogDataTypes dataType, int id, string name, int parentLocationId = EventLog.ROOT_LOCATION_ID)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.DataAdded, dataType, id, parentLocationId, name);
        }

        /// <summary>
        /// The change text is stored as the log's data unchanged; the caller builds it.
        /// </summary>
        public static WcfEventLog Changed(DateTime time, int employeeId, EventLogDataTypes dataType, int id, string change, int parentLocationId = EventLog.ROOT_LOCATION_ID)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.DataChanged, dataType, id, parentLocationId, change);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, EventLogDataTypes dataType, int id, string name, int parentLocationId = EventLog.ROOT_LOCATION_ID)
        {
            // A deleted record's id goes in DataIdWas instead, leaving DataIdIs null.
            var log = DbChangeLog.Create(time, employeeId, LogActions.DataDeleted, dataType, null, parentLocationId, name);
            log.DataIdWas = id;
            return log;
        }
    }

    public static class ServiceParametersLogBuilder
    {
        public static WcfEventLog Changed(DateTime time, int employeeId, string change)
        {
            // The whole change description goes in the data text, since no data type or id points
            // at a record.
            return DbChangeLog.Create(time, employeeId, LogActions.ServiceParametersChanged, EventLogDataTypes.None, null, EventLog.ROOT_LOCATION_ID, change);
        }
    }

    public static class WorkOrderWhiteListLogBuilder
    {
        public static WcfEventLog Updated(DateTime time, int employeeId)
        {
            // Records only who and when: no data text, data type or id.
            return DbChangeLog.Create(time, employeeId, LogActions.WorkOrderWhiteListUpdated, EventLogDataTypes.None, null, EventLog.ROOT_LOCATION_ID);
        }
    }
}
