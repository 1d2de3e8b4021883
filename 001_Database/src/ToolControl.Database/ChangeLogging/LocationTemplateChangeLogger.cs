/*
 * Builds event log entries for generic locations and location templates from their incoming and
 * stored versions.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class LocationGenericChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfLocationGeneric update, WcfLocationGeneric previous, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (previous == null)
            {
                // A new generic location is logged with its name, and nothing else is compared.
                logs.Add(LocationGenericLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
                return logs;
            }
            // When the Deactivated flag flips, only the Deactivated or Reactivated event is
            // logged; other property changes in the same update are not.
            if (update.Deactivated != previous.Deactivated)
            {
                logs.Add(update.Deactivated
                    ? LocationGenericLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id)
                    : LocationGenericLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id));
            }
            else
            {
                logs.AddRange(PropertyChanges.Between(previous, update).Select(change => LocationGenericLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, change)));
            }
            return logs;
        }
    }

    public static class LocationTemplateChangeLogger
    {
        /// <summary>
        /// The template added; the generics it gained or lost are logged by LocationTemplateDb as they are written
        /// </summary>
        public static List<WcfEventLog> LogChanges(WcfTemplateUpdate update, WcfTemplateUpdate previous, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            // Only a template that is new and not being deleted is logged. Updating or deleting an
            // existing template returns an empty list here.
            if (previous == null && !update.Delete)
            {
                logs.Add(LocationTemplateLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
            }
            return logs;
        }
    }
}
