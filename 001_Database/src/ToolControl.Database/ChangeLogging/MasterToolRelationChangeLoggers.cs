/*
 * Builds event log entries for maintenance entries of master tools, for a tool moving to another
 * master tool, and for a transfer of responsibility for tools. Several of these loggers read from
 * the database through info.DbConnection, so that connection must be set.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class MasterMaintenanceChangeLogger
    {
        /// <summary>
        /// A maintenance added to a master tool, or its limits changed, named by its maintenance type
        /// </summary>
        public static List<WcfEventLog> LogChanges(WcfMasterMaintenance update, WcfMasterMaintenance previous, LogInfo info, bool isServiceDb)
        {
            // The event name is the update's own text, or else the text of its maintenance type;
            // it is null when neither exists.
            var name = (update.CustomText ?? new WcfMaintenanceTypeGetter(info.DbConnection).GetByPrimaryKey(update.MaintenanceTypeId)?.CustomText)?.ToString();
            if (previous == null)
            {
                return new List<WcfEventLog> { MasterMaintenanceLogBuilder.Added(info.LogTime, info.EmployeeId, update.MasterToolId, name) };
            }
            // MasterToolId is left out of the changed events because every event already names the
            // master tool.
            return PropertyChanges.Between(previous, update).Where(change => !change.StartsWith(nameof(WcfMasterMaintenance.MasterToolId) + ":"))
                .Select(change => MasterMaintenanceLogBuilder.Changed(info.LogTime, info.EmployeeId, update.MasterToolId, name, change)).ToList();
        }
    }

    public static class ToolInstanceMasterToolUpdaterChangeLogger
    {
        /// <summary>
        /// The tool's move to another master tool, filed under the device (nothing when the tool was not there)
        /// </summary>
        public static List<WcfEventLog> LogChanges(int toolId, int newMasterToolId, int previousToolId, int deviceLocationId, int deviceParentLocationId, LogInfo info)
        {
            // A previousToolId of -1 skips the lookup and logs nothing; a tool id that is not
            // found also logs nothing.
            var tool = previousToolId == -1 ? null : new WcfToolGetter(info.DbConnection).GetByPrimaryKey(toolId);
            if (tool == null)
            {
                return new List<WcfEventLog>();
            }
            // The old master tool is passed as null. The device location is set on the event
            // afterwards, because the builder takes only the tool's home location and the device's
            // parent.
            var log = ToolLogBuilder.MasterToolChanged(info.LogTime, info.EmployeeId, toolId, tool.HomeLocationID, deviceParentLocationId, null, newMasterToolId);
            log.DeviceID = deviceLocationId;
            return new List<WcfEventLog> { log };
        }
    }

    public static class ToolResponsibilityChangeLogger
    {
        /// <summary>
        /// Each tool of the update moving from its previous home location to the location given
        /// </summary>
        public static List<WcfEventLog> LogChanges(WcfToolResponsibilityUpdate update, List<WcfTool> previousItems, int locationId, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            foreach (var toolId in update?.ToolIds ?? new List<int>())
            {
                // previousItems must not be null. A tool missing from it is logged as moving from
                // the target location to itself.
                var previous = previousItems.FirstOrDefault(t => t?.ID == toolId);
                var parentLocationId = new Update.LocationTreeDb(info.DbConnection).GetParentLocationLoggingForLocationId(locationId);
                logs.Add(ToolLogBuilder.ResponsibilityChanged(info.LogTime, info.EmployeeId, toolId, previous?.HomeLocationID ?? locationId, locationId, parentLocationId,
                    update.TransferringEmployeeId));
            }
            return logs;
        }
    }
}
