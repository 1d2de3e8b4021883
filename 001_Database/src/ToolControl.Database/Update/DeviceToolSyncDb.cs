/*
 * Reconciles a device's pockets, ROIs and tools with the service's copies. The read side returns
 * data for the service. GetDrawerSyncInfoForService collects each pocket of a drawer with its ROI
 * and local tool ID, and GetToolSyncInfoForService lists the tools found by FilterByLocalId.
 * GetDownShiftSyncInfoForDevice gives the tools found by FilterByNonLocalId fresh local IDs. The
 * write side, RemapDevicePockets and RemapDeviceTools, takes the service's answer and handles each
 * entry in turn. It moves every reference from the local ID to the service ID, then deletes the
 * local row. Every helper shares one DbConnection and one LogInfo stamped with the caller's
 * employee ID and the construction time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Common;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Update {
    public class DeviceToolSyncDb {
        private readonly RoiDb mRoiDb;
        private readonly WcfRoiGetter mRoiGetter;
        private readonly PocketsDb mPocketDb;
        private readonly WcfPocketGetter mPocketGetter;
        private readonly ToolsDb mToolDb;
        private readonly WcfToolGetter mToolGetter;
        private readonly ToolStatusDb mStatusDb;
        private readonly WcfToolStatusGetter mToolStatusGetter;
        private readonly ToolMaintenanceDb mToolMaintenanceDb;
        private readonly WcfToolMaintenanceGetter mToolMaintenanceGetter;
        private readonly IssuedToolDb mIssuedToolDb;
        /// <summary>
        /// Helper for ToolsParentChild rows, used when a tool's child link is moved.
        /// </summary>
        private readonly ToolsParentChildDb mKitDb;
        private readonly WcfToolsParentChildGetter mToolParentChildGetter;
        private readonly PendingUpdateDb mPendingUpdateDb;
        private readonly LogInfo mLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// employeeId goes only into the LogInfo used by ToolUpdater, and its timestamp is fixed
        /// here for the object's lifetime.
        /// </summary>
        public DeviceToolSyncDb(DbConnection dbConnection, int employeeId, IUserDefinedFieldCacheProvider udfCache) {
            mDbConnection = dbConnection;
            mUdfCache = udfCache;
            mRoiDb = new RoiDb(mDbConnection, false);
            mRoiGetter = new WcfRoiGetter(mDbConnection);
            mPocketDb = new PocketsDb(mDbConnection, false);
            mPocketGetter = new WcfPocketGetter(mDbConnection);
            mToolDb = new ToolsDb(mDbConnection, false);
            mToolGetter = new WcfToolGetter(mDbConnection);
            mStatusDb = new ToolStatusDb(mDbConnection);
            mToolStatusGetter = new WcfToolStatusGetter(mDbConnection);
            mToolMaintenanceDb = new ToolMaintenanceDb(mDbConnection, false);
            mToolMaintenanceGetter = new WcfToolMaintenanceGetter(mDbConnection);
            mIssuedToolDb = new IssuedToolDb(mDbConnection);
            mKitDb = new ToolsParentChildDb(mDbConnection);
            mToolParentChildGetter = new WcfToolsParentChildGetter(mDbConnection);
            mPendingUpdateDb = new PendingUpdateDb(mDbConnection);
            mLogInfo = new LogInfo(mDbConnection, employeeId, DateTime.UtcNow);
        }

        /// <summary>
        /// Builds one entry per pocket of the drawer at that location. Each entry records the
        /// pocket's and ROI's current IDs as LocalPocketID and LocalRoiID next to the full objects.
        /// After the service assigns its own IDs, RemapPocket can compare the two. LocalToolID
        /// keeps its default when no tool sits in the pocket. Pallets and drawer data are looked up
        /// by drawer number alone, without the location.
        /// </summary>
        public WcfDeviceDrawerSyncInfo GetDrawerSyncInfoForService(int drawer, int deviceLocationId) {
            List<WcfPocketSyncData> dataList = new List<WcfPocketSyncData>();
            foreach (WcfPocket pocket in mPocketGetter.FilterByDrawerAndDeviceLocation(drawer, deviceLocationId)) {
                WcfRoi roi = mRoiGetter.GetByPrimaryKey(pocket.ROIID);
                WcfTool tool = mToolGetter.GetByPocketId(pocket.ID);
                WcfPocketSyncData data = new WcfPocketSyncData {Pocket = pocket, LocalPocketID = pocket.ID, Roi = roi, LocalRoiID = roi.ID};
                if (tool != null) {
                    data.LocalToolID = tool.ID;
                }
                dataList.Add(data);
            }
            return new WcfDeviceDrawerSyncInfo {
                Drawer = drawer,
                DeviceLocationID = deviceLocationId,
                PalletInfo = new WcfPalletGetter(mDbConnection).FilterByDrawerNumber(drawer),
                PocketInfo = dataList,
                DrawerData = new DrawerDataDb(mDbConnection).GetByDrawerNumber(drawer)
            };
        }

        /// <summary>
        /// Each tool found by FilterByLocalId is wrapped with ToolID equal to its current ID, so
        /// the service receives the old ID and the tool together.
        /// </summary>
        public List<WcfToolUpdate> GetToolSyncInfoForService() {
            List<WcfToolUpdate> updates = new List<WcfToolUpdate>();
            foreach (WcfTool tool in mToolGetter.FilterByLocalId()) {
                updates.Add(new WcfToolUpdate {ToolID = tool.ID, Tool = tool});
            }
            return updates;
        }

        /// <summary>
        /// A lazy iterator: the tool list is fetched on first enumeration, and each tool gets a new
        /// ID from GetNextAvailableLocalId only when it is yielded. ToolID keeps the original ID,
        /// so each entry pairs the old ID with the new one for RemapTool. Only the in-memory
        /// WcfTool is changed; nothing is written here.
        /// </summary>
        public IEnumerable<WcfToolUpdate> GetDownShiftSyncInfoForDevice() {
            List<WcfTool> tools = mToolGetter.FilterByNonLocalId();
            foreach (WcfTool tool in tools) {
                WcfToolUpdate toolInfo = new WcfToolUpdate {ToolID = tool.ID, Tool = tool};
                toolInfo.Tool.ID = mToolGetter.GetNextAvailableLocalId();
                yield return toolInfo;
            }
        }

        /// <summary>
        /// Same fail-fast pattern: the failing pocket is logged and rethrown, and the remaining
        /// entries are skipped.
        /// </summary>
        public void RemapDevicePockets(IEnumerable<WcfPocketSyncData> remapInfoList) {
            foreach (var remap in remapInfoList) {
                try {
                    RemapPocket(remap);
                }
                catch (Exception e) {
                    Log.Write("Failed to execute remap " + remap.LogInfo());
                    Log.Write(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// The ROI is handled before the pocket, each only when the object is present and its ID
        /// differs from the local one. Example: LocalRoiID 5 and Roi.ID 103. ROI 103 is added if
        /// absent, Pockets and EventLog move from 5 to 103, and ROI 5 is deleted.
        /// </summary>
        public void RemapPocket(WcfPocketSyncData remap) {
            if (remap.Roi != null && remap.Roi.ID != remap.LocalRoiID) {
                if (mRoiGetter.GetByPrimaryKey(remap.Roi.ID) == null) {
                    mRoiDb.Add(remap.Roi);
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Pockets SET ROIID = @newRoiID WHERE ROIID = @oldRoiID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newRoiID", SqlDbType.Int, remap.Roi.ID));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldRoiID", SqlDbType.Int, remap.LocalRoiID));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE EventLog SET RoiID = @newRoiID WHERE RoiID = @oldRoiID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newRoiID", SqlDbType.Int, remap.Roi.ID));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldRoiID", SqlDbType.Int, remap.LocalRoiID));
                    cmd.ExecuteNonQuery();
                }
                mRoiDb.Delete(remap.LocalRoiID);
            }

            // A pocket is added only when the service's ID is still free. Otherwise the method
            // throws before any pocket reference moves, though the ROI changes above have already
            // run.
            if (remap.Pocket != null && remap.Pocket.ID != remap.LocalPocketID) {
                if (mPocketGetter.GetByPrimaryKey(remap.Pocket.ID) == null) {
                    mPocketDb.Add(remap.Pocket);
                }
                else {
                    throw new NotImplementedException("Remapping pocket conflicts not handled yet");
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Tools SET PocketID = @newPocketID WHERE PocketID = @oldPocketID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
                    cmd.ExecuteNonQuery();
                }
                // A pocket can be referenced from Pallets in two columns, and both are repointed.
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Pallets SET PalletPocketID = @newPocketID WHERE PalletPocketID = @oldPocketID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Pallets SET ToolPocketID = @newPocketID WHERE ToolPocketID = @oldPocketID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
                    cmd.ExecuteNonQuery();
                }
                // The signature store is scoped by the service pocket's LocationID. A copy under
                // the new pocket ID is added before the old signature is deleted.
                PocketSignaturesDb pocketSignatureDb = new PocketSignaturesDb(mDbConnection, remap.Pocket.LocationID);
                var signature = pocketSignatureDb.GetByPocketId(remap.LocalPocketID);
                if (signature != null) {
                    signature.PocketID = remap.Pocket.ID;
                    pocketSignatureDb.Add(signature);
                    pocketSignatureDb.Delete(remap.LocalPocketID);
                }
                // The local pocket row is deleted only after Tools, Pallets and the signature no
                // longer point at it.
                mPocketDb.Delete(remap.LocalPocketID);
            }
        }

        /// <summary>
        /// Event logs are saved before any tool is touched, so a failure there stops every remap.
        /// Each tool is then remapped with reactivation forced, and the batch stops at the first
        /// failure.
        /// </summary>
        public void RemapDeviceTools(IEnumerable<WcfToolUpdate> remapInfoList, List<WcfEventLog> infoConflictEventLogs) {
            try {
                new EventLogDb(mLogInfo.DbConnection, false).AddEventLogs(infoConflictEventLogs);
            }
            catch (Exception e) {
                Log.Write("Failed to save event logs");
                Log.Write(e);
                throw;
            }
            foreach (var remap in remapInfoList) {
                try {
                    RemapTool(remap, true);
                }
                catch (Exception e) {
                    Log.Write("Failed to execute remap " + remap.LogInfo());
                    Log.Write(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Example: ToolID 15 and Tool.ID 880. With forceReactivate, Deactivated is cleared before
        /// ToolUpdater writes the tool. ToolUpdater runs even when the IDs match, so a same-ID
        /// entry still updates the tool's data. Only a changed ID leads to the reference moves
        /// below, and tool 15 is deleted at the end.
        /// </summary>
        public void RemapTool(WcfToolUpdate remap, bool forceReactivate = true)
        {
            int oldToolId = remap.ToolID;
            int newToolId = remap.Tool.ID;
            if (forceReactivate) {
                remap.Tool.Deactivated = false;
            }
            new ToolUpdater(remap, mUdfCache, false).ManageUpdate(mLogInfo);

            if (newToolId != oldToolId) {
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Devices SET ToolID = @newToolID WHERE ToolID = @oldToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Compartments SET ToolID = @newToolID WHERE ToolID = @oldToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    cmd.ExecuteNonQuery();
                }
                // Tags of the old tool are deleted, not moved to the new ID.
                using (DbCommand cmd = DalFactory.GetDbCommand("DELETE FROM Tags WHERE ToolID = @oldToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    cmd.ExecuteNonQuery();
                }
                // Status rows are deleted and re-added with the new ToolID, reusing the same
                // status object, instead of being updated in place.
                foreach (var status in mToolStatusGetter.FilterByToolId(oldToolId)) {
                    mStatusDb.Delete(status);
                    status.ToolID = newToolId;
                    mStatusDb.Add(status);
                }
                // The lookup by oldToolId finds the link where this tool is the child. It is
                // re-added with ChildId replaced, while links naming the tool as parent or top
                // parent are rewritten by the SQL below.
                var parentChild = mToolParentChildGetter.GetByPrimaryKey(oldToolId);
                if (parentChild != null) {
                    mKitDb.Delete(parentChild);
                    parentChild.ChildId = newToolId;
                    mKitDb.Add(parentChild);
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE ToolsParentChild SET ParentId = @newToolID WHERE ParentId = @oldToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE ToolsParentChild SET TopParentId = @newToolID WHERE TopParentId = @oldToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    cmd.ExecuteNonQuery();
                }
                // The old tool's maintenance rows are deleted, and none are re-added for the new
                // ID here.
                foreach (var tm in mToolMaintenanceGetter.FilterByToolId(oldToolId)) {
                    mToolMaintenanceDb.Delete(tm);
                }
                // The issued-tool row is moved by delete and re-add under the new ID. The
                // LoggingToolID column is repointed separately below.
                var issuedTool = mIssuedToolDb.GetById(oldToolId);
                if (issuedTool != null) {
                    mIssuedToolDb.Delete(oldToolId);
                    issuedTool.ToolId = newToolId;
                    mIssuedToolDb.Add(issuedTool);
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE IssuedTools SET LoggingToolID = @newToolID WHERE LoggingToolID = @oldToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE PendingUpdates SET ToolId = @newToolID WHERE ToolId = @oldToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    cmd.ExecuteNonQuery();
                }
                // One pending-update object, stamped with the new tool ID, the current UTC time
                // and the tool's DeviceLocationID, is reused for four subscription types. Only
                // UpdateType changes between the calls.
                WcfPendingUpdate pendingUpdate = new WcfPendingUpdate {ToolId = newToolId, TimeUpdated = DateTime.UtcNow, LocationId = remap.Tool.DeviceLocationID};
                pendingUpdate.UpdateType = PendingUpdateTypes.SubscriptionUpdateTool;
                mPendingUpdateDb.UpdateForDevice(pendingUpdate);
                pendingUpdate.UpdateType = PendingUpdateTypes.SubscriptionUpdateToolKit;
                mPendingUpdateDb.UpdateForDevice(pendingUpdate);
                pendingUpdate.UpdateType = PendingUpdateTypes.SubscriptionUpdateToolAllChildren;
                mPendingUpdateDb.UpdateForDevice(pendingUpdate);
                pendingUpdate.UpdateType = PendingUpdateTypes.SubscriptionUpdateToolChildren;
                mPendingUpdateDb.UpdateForDevice(pendingUpdate);
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE EventLog SET ToolId = @newToolID WHERE ToolId = @oldToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    cmd.ExecuteNonQuery();
                }
                // The old tool row is deleted last, after every reference shown above has been
                // moved to the new ID.
                mToolDb.Delete(oldToolId);
            }
        }
    }
}
