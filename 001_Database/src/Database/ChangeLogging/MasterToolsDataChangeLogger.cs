/*
 * Logs a single entry for a master tool's data when SignatureConstants differs; only the
 * MasterToolId is recorded, not the old or new value.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;

namespace ToolControl.Database.ChangeLogging
{
    public static class MasterToolsDataChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfMasterToolData update, WcfMasterToolData old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();

            // With old null the right side evaluates to null, so a new record logs an entry
            // whenever its SignatureConstants is not null.
            if(update.SignatureConstants != old?.SignatureConstants)
            {
                logs.Add(MasterToolsDataLogBuilder.SignatureConstantsChanged(info.LogTime, info.EmployeeId, update.MasterToolId));
            }

            return logs;
        }
    }
}
