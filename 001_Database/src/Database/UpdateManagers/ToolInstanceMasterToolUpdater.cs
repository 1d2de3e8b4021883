/*
 * Moves one tool instance onto a different master tool and carries the effects through the
 * database. ManageUpdate first stores the tool's current row in mPreviousTool. It then updates the
 * tool's pocket and the tool row, rebuilds the issued-tool record if the issue behaviour changes,
 * regenerates the tool's maintenance from the new master, and queues pending device updates for
 * each of these changes. It ends by running a ToolChangeUpdater. GetPreviousInfo and LogChanges
 * read mPreviousTool, so they only report the prior state after ManageUpdate has run.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControl.Database.Validators;

namespace ToolControl.Database.UpdateManagers
{
    public class ToolInstanceMasterToolUpdater : IDbUpdateManager
    {
        private readonly int mToolId;
        private readonly int mNewMasterToolId;
        private readonly int mDeviceLocationId;
        private readonly int mDeviceParentLocationId;
        private readonly bool mIsServiceDb;
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.Service_1 | ConditionLocations.Service_2 | ConditionLocations.Tdts |
                                                              ConditionLocations.Dts;
        /// <summary>
        /// Set only by ManageUpdate, so it is null before then and GetPreviousInfo returns null.
        /// </summary>
        private WcfTool mPreviousTool;

        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ToolInstanceMasterToolUpdater(int toolId, int newMasterToolId, int deviceLocationId, int deviceParentLocationId, IUserDefinedFieldCacheProvider udfCache, bool isServiceDb)
        {
            mToolId = toolId;
            mNewMasterToolId = newMasterToolId;
            mDeviceLocationId = deviceLocationId;
            mDeviceParentLocationId = deviceParentLocationId;
            mUdfCache = udfCache;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType()
        {
            return $"{nameof(ToolInstanceMasterToolUpdater)}";
        }

        public string GetUpdateInfo()
        {
            return $"ToolId {mToolId}, masterToolId {mNewMasterToolId}";
        }

        public string GetPreviousInfo()
        {
            return mPreviousTool?.LogInfo();
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Before ManageUpdate has loaded the previous tool, -1 is passed as the previous id.
            return ToolInstanceMasterToolUpdaterChangeLogger.LogChanges(mToolId, mNewMasterToolId, mPreviousTool?.ID ?? -1,
                                                                        mDeviceLocationId, mDeviceParentLocationId, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // Validation reads only the constructor arguments and the database, so it does not
            // depend on ManageUpdate having run.
            return ToolInstanceMasterToolUpdateValidator.Validate(mToolId, mNewMasterToolId, logInfo.DbConnection,
                                                                  mUdfCache);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            mPreviousTool = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(mToolId);
            // The changes below are made on newTool, not on mPreviousTool, which keeps the row as
            // it was read for logging.
            var newTool = new WcfTool(mPreviousTool);

            var masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, mUdfCache);
            var newTm = masterToolGetter.GetByPrimaryKey(mNewMasterToolId);
            var oldTm = masterToolGetter.GetByPrimaryKey(newTool.MasterToolID);

            // When the tool sits in a pocket, the pocket's master tool id is changed to match the
            // tool's new master.
            if (newTool.PocketID != null)
            {
                var tempPocket = new WcfPocketGetter(logInfo.DbConnection).GetByPrimaryKey((int) newTool.PocketID);
                tempPocket.MasterToolID = mNewMasterToolId;
                new PocketUpdater(tempPocket, mIsServiceDb, true).ManageUpdate(logInfo);
            }

            newTool.MasterToolID = mNewMasterToolId;
            new ToolsDb(logInfo.DbConnection, mIsServiceDb).Update(newTool);

            // Queues a device update for the tool row at the device location stored on the tool.
            var tempPendingTool = new WcfPendingUpdate
            {
                ToolId = mToolId,
                TimeUpdated = DateTime.UtcNow,
                LocationId = newTool.DeviceLocationID,
                UpdateType = PendingUpdateTypes.Tools
            };
            new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(tempPendingTool);

            // The issued-tool record holds its own copy of the issue behaviour, so it is rebuilt
            // only when the old and new masters differ.
            if (oldTm.IssueBehavior != newTm.IssueBehavior)
            {
                var issuedTool = new WcfIssuedToolGetter(logInfo.DbConnection).GetByPrimaryKey(mToolId);
                if (issuedTool != null)
                {
                    var issuedToolDb = new IssuedToolDb(logInfo.DbConnection);
                    // The record is deleted and then added again with the new behaviour rather
                    // than edited in place.
                    issuedToolDb.Delete(mToolId);
                    issuedTool.IssueBehavior = newTm.IssueBehavior;
                    issuedToolDb.Add(issuedTool);
                    var tempPendingIssue = new WcfPendingUpdate
                    {
                        ToolId = mToolId,
                        TimeUpdated = DateTime.UtcNow,
                        LocationId = newTool.DeviceLocationID,
                        UpdateType = PendingUpdateTypes.IssuedToolIssueBehavior
                    };
                    new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(tempPendingIssue);
                }
            }

            //clear the maintenance for the tool, and regenerate it based on the master tool
            var toolMaintenanceDb = new ToolMaintenanceDb(logInfo.DbConnection, false);
            // Example: the old master defines 3 maintenance items and the new one defines 2. All 3
            // tool rows are deleted here and 2 are created from the new master.
            toolMaintenanceDb.DeleteAllForToolId(mToolId);
            foreach (var mm in new MasterMaintenanceDb(logInfo.DbConnection, mIsServiceDb).GetListForMasterToolId(mNewMasterToolId))
            {
                var tm = mm.ConvertToNewToolMaintenance(mToolId);
                toolMaintenanceDb.Add(tm);
            }
            // A single AllToolMaintenance pending update covers the whole regenerated set.
            var tempPendingMaintenance = new WcfPendingUpdate
            {
                ToolId = mToolId,
                TimeUpdated = DateTime.UtcNow,
                LocationId = newTool.DeviceLocationID,
                UpdateType = PendingUpdateTypes.AllToolMaintenance
            };
            new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(tempPendingMaintenance);

            var tempUpdate = new WcfToolChangeUpdate(mToolId);


            var tempEventInfo = new EventLogInfo
            {
                DeviceLocationId = mDeviceLocationId,
                DeviceParentLocationId = mDeviceParentLocationId
            };
            // Runs a change update for this tool, passing the device and parent location ids from
            // the constructor as the event context.
            new ToolChangeUpdater(new List<WcfToolChangeUpdate> { tempUpdate }, tempEventInfo, mUdfCache).ManageUpdate(logInfo);
        }
    }
}
