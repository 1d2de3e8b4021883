/*
 * Adds, updates or deletes a local file server record, keeping the prior row for logging. Deleting
 * a server first removes its references from all configurations and keeps the events that
 * produces. On the service database those events are also written to the event log before the row
 * goes. Deleting a server that does not exist throws on the service database and does nothing
 * elsewhere.
 */
using System;
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class LocalFileServerUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalFileServerUpdater;

        private readonly WcfLocalFileServer mUpdate;
        /// <summary>
        /// Row read inside ManageUpdate; null until then or when the server is new.
        /// </summary>
        private WcfLocalFileServer mPreviousItem;
        private readonly bool mIsServiceDb;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public LocalFileServerUpdater(WcfLocalFileServer update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType()
        {
            return nameof(LocalFileServerUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return LocalFileServerChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfLocalFileServerValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // The service database store is built from the whole logInfo, the other from the
            // connection alone.
            var localFileServerDb = mIsServiceDb ? new LocalFileServerDb(logInfo) : new LocalFileServerDb(logInfo.DbConnection, mIsServiceDb);

            mPreviousItem = new WcfLocalFileServerGetter(logInfo.DbConnection, null).GetByPrimaryKey(mUpdate.Id);

            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    if (mIsServiceDb)
                    {
                        // A missing server can't be deleted on the service database; elsewhere the
                        // request is quietly ignored.
                        throw new ArgumentException($"Cannot delete non-existing local file server id {mUpdate.Id}");
                    }
                    return;
                }
                localFileServerDb.Add(mUpdate);
            }
            else
            {
                if (mUpdate.Delete)
                {
                    // Configuration references to this server are swapped to null before the row
                    // is deleted, and the resulting events are kept.
                    RecordedEvents.AddRange(localFileServerDb.SwapLocalFileServersAllConfigurations(mUpdate.Id, null));
                    // At this point RecordedEvents holds only the swap events, so these are the
                    // entries written to the event log.
                    if (mIsServiceDb && RecordedEvents.Count > 0)
                    {
                        var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                        foreach (var log in RecordedEvents)
                        {
                            eventLogDb.AddEventLog(log);
                        }
                    }
                    localFileServerDb.Delete(mUpdate);
                }
                else
                {
                    localFileServerDb.Update(mUpdate);
                }
            }
        }
    }
}
