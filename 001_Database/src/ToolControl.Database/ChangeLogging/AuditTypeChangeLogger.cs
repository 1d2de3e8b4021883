/*
 * Logs an audit type's addition or member changes, named by Name and compared by CustomText. It
 * passes false for delete, so no deletion is ever logged.
 */
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class AuditTypeChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfAuditType update, WcfAuditType previous, LogInfo info)
        {
            return DataChangeLogger.LogChanges(update, previous, false, info, EventLogDataTypes.AuditType, update.Id, a => a.Name, a => a.CustomText);
        }
    }
}
