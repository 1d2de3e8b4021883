/*
 * Fills the fields every database-change event log shares. The employee variant then moves the
 * location from the source fields to the affected employee's fields, and Change formats an old and
 * new value as one text.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Common shape of the event logs of database changes: who, when, what, and the location whose branch sees it
    /// </summary>
    internal static class DbChangeLog
    {
        internal static WcfEventLog Create(DateTime time, int employeeId, LogActions action, EventLogDataTypes dataType, int? dataId, int parentLocationId, string data = null)
        {
            return new WcfEventLog
            {
                EventTime = time,
                ActionID = action,
                EmployeeID = employeeId > 0 ? employeeId : (int?)null,
                DataType = dataType,
                DataIdIs = dataId,
                ParentSourceID = parentLocationId,
                Data = data,
            };
        }

        internal static WcfEventLog ForEmployee(DateTime time, int employeeId, LogActions action, EventLogDataTypes dataType, int? dataId, int affectedEmployeeId, int homeLocationId, string data = null)
        {
            var log = Create(time, employeeId, action, dataType, dataId, homeLocationId, data);
            // Clears the source location Create set, so the home location is kept only as the
            // affected employee's parent.
            log.ParentSourceID = null;
            log.AffectedEmployeeID = affectedEmployeeId;
            log.ParentAffEmpID = homeLocationId;
            return log;
        }

        internal static string Change(string oldValue, string newValue)
        {
            // A null side prints EMPTY_SYMBOL, e.g. a null old value and "x" give EMPTY_SYMBOL
            // followed by " -> x".
            return $"{oldValue ?? EventLog.EMPTY_SYMBOL} -> {newValue ?? EventLog.EMPTY_SYMBOL}";
        }
    }
}
