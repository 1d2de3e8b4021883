/*
 * Applies a batch of tool quantity monitors, each identified by a location id and a master tool
 * id, as add, update or delete operations. ManageUpdate saves the rows it finds before changing
 * them into mPreviousItems. LogChanges and GetPreviousInfo pair each update with that saved row,
 * so they must run after ManageUpdate. CreatePendingUpdates queues one device update for each
 * monitor whose location has a device ancestor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class ToolQuantityMonitorUpdater : IDbUpdateManager
    {
        private WcfToolQuantityMonitor[] mUpdates;
        private readonly List<WcfToolQuantityMonitor> mPreviousItems = new List<WcfToolQuantityMonitor>();

        public ToolQuantityMonitorUpdater(WcfToolQuantityMonitor[] updates)
        {
            mUpdates = updates;
        }

        public ConditionLocations ConditionLocation => ConditionLocations.Tdts | ConditionLocations.Dts |
                                                       ConditionLocations.Supercrib_1 |
                                                       ConditionLocations.Supercrib_2;

        /// <summary>
        /// Each read returns a new empty list, so anything added to it is lost.
        /// </summary>
        public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

        public string GetPreviousInfo()
        {
            // If ManageUpdate has not run, or no update matched an existing row, the result is
            // "(Empty)".
            if (mPreviousItems.Count == 0)
                return "(Empty)";
            var result = new StringBuilder();
            mPreviousItems.ForEach(i => result.AppendLine(i.LogInfo()));
            return result.ToString();
        }

        public string GetUpdateInfo()
        {
            var result = new StringBuilder();
            mUpdates.ToList().ForEach(i => result.AppendLine(i.LogInfo()));
            return result.ToString();
        }

        public string GetUpdateType()
        {
            return $"{nameof(ToolQuantityMonitorUpdater)}";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Caches parent-location lookups by location id. For example, five updates at the same
            // location cost one database query.
            var parentDevices = new Dictionary<int, int>();
            var eventLogs = new List<WcfEventLog>();
            foreach (var update in mUpdates)
            {
                if (!parentDevices.TryGetValue(update.LocationID, out var parentLocationId))
                {
                    parentLocationId =
                        new LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId(
                                                                                                       update.
                                                                                                           LocationID);
                    parentDevices.Add(update.LocationID, parentLocationId);
                }

                // Matches on both keys. The result is null when ManageUpdate added the row as new.
                var previous =
                    mPreviousItems.FirstOrDefault(
                        i => i.LocationID == update.LocationID && i.MasterToolID == update.MasterToolID);

                eventLogs.AddRange(ToolQuantityMonitorLogger.LogChanges(
                                                                        update, previous,
                                                                        parentLocationId, logInfo));
            }
            return eventLogs;
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new ToolQuantityMonitorsDb(logInfo.DbConnection);
            foreach (var update in mUpdates)
            {
                var previous = db.GetByIds(update.LocationID, update.MasterToolID);
                // Outcomes: an existing row is deleted if the update is flagged IsDeleted and
                // updated otherwise; a missing row is added unless flagged. A missing row that is
                // flagged deleted changes nothing. The prior row is saved only when it exists.
                if (previous != null)
                {
                    mPreviousItems.Add(previous);
                    if (update.IsDeleted)
                    {
                        db.Delete(update);
                    }
                    else
                    {
                        db.Update(update);
                    }
                }
                else if (!update.IsDeleted)
                {
                    db.Add(update);
                }
            }
        }

        public void CreatePendingUpdates(LogInfo logInfo)
        {
            var pendingDb = new PendingUpdateDb(logInfo.DbConnection);
            var locationdb = new LocationTreeDb(logInfo.DbConnection);
            foreach (var update in mUpdates)
            {
                var deviceId = locationdb.GetDeviceAncestorId(update.LocationID);
                // A negative ancestor id is skipped, so no pending update is queued for that
                // monitor.
                if (deviceId >= 0)
                {
                    // ToolId carries the master tool id and UpdateId the location id, which
                    // together identify the monitor. The timestamp comes from logInfo.LogTime
                    // rather than the current clock.
                    var tempPendingUpdate = new WcfPendingUpdate
                    {
                        UpdateType = PendingUpdateTypes.ToolQuantityMonitor,
                        TimeUpdated =  logInfo.LogTime,
                        LocationId = deviceId,
                        ToolId = update.MasterToolID,
                        UpdateId = update.LocationID
                    };
                    pendingDb.UpdateForDevice( tempPendingUpdate );
                }
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // Validation looks only at the incoming updates.
            return WcfToolQuantityMonitorValidator.Validate(mUpdates);
        }
    }
}
