/*
 * Adds or updates each default tool in a list, choosing by whether its Id is already stored. In
 * service mode, each item also produces change events and a default-tool pending update for every
 * active device. The events are written to the event log only after all pending updates are
 * queued. LogChanges returns nothing because logging happens inside ManageUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class DefaultToolUpdater : IDbUpdateManager
    {
        private readonly List<WcfDefaultTool> mUpdateList;
        /// <summary>
        /// Overwritten for each item in ManageUpdate, so after a batch GetPreviousInfo shows only
        /// the stored copy matched to the last item.
        /// </summary>
        private WcfDefaultTool mPreviousItem;
        private readonly bool mIsServiceDb;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalOnly | ConditionLocations.DefaultTool;

        private readonly List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public DefaultToolUpdater(List<WcfDefaultTool> updateList, bool isServiceDb)
        {
            mUpdateList = updateList;
            mIsServiceDb = isServiceDb;
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateInfo()
        {
            if (mUpdateList != null)
            {
                return string.Join("\n", mUpdateList.Select(u => u.LogInfo()));
            }

            return "(Empty)";
        }

        public string GetUpdateType()
        {
            return nameof(DefaultToolUpdater);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Will be handled in ManageUpdate
            return new List<WcfEventLog>();
        }

        public List<WcfEventLog> RecordedEvents
        {
            get { return mRecordedEvents; }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var errorList = new List<ValidationError>();

            // Every item is validated, and the errors from all items are returned together; no
            // error stops the loop.
            foreach (var udpate in mUpdateList)
            {
                errorList.AddRange(WcfDefaultToolValidator.Validate(udpate, logInfo.DbConnection, mIsServiceDb));
            }

            return errorList;
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var defaultToolDb = new DefaultToolDb(logInfo.DbConnection, mIsServiceDb);
            var getter = new WcfDefaultToolGetter(logInfo.DbConnection, null, null);
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            // Taken once from the clock rather than from logInfo, so every pending update in the
            // batch carries the same time.
            var logTime = DateTime.UtcNow;
            foreach (var update in mUpdateList)
            {
                // Read before Add or Update, so a null result means the Id is new and a non-null
                // one holds the values from before this write.
                mPreviousItem = getter.GetByPrimaryKey(update.Id);

                if (mPreviousItem == null)
                {
                    defaultToolDb.Add(update);
                }
                else
                {
                    defaultToolDb.Update(update);
                }

                // Service Database needs to record a change to the version to special pending updates for devices
                if (mIsServiceDb)
                {
                    // Events compare the update with the copy read before the write, so they
                    // describe the change rather than the new state alone.
                    mRecordedEvents.AddRange(DefaultToolChangeLogger.LogChanges(update, mPreviousItem, logInfo));
                    // Put the device versions in pending updates so they can be periodically checked
                    pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.DefaultToolChange, update.Id, logTime));
                }
            }

            if (mIsServiceDb)
            {
                // Write event logs after pending updates so ManageDeviceManagers doesn't reset version
                var eventDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                // Runs once after the loop, so the events from every item in the batch are stored
                // together.
                eventDb.AddEventLogs(mRecordedEvents);
            }
        }
    }
}
