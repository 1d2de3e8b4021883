/*
 * Moves a device's master tool and default tool records from device-local IDs to the IDs supplied
 * by the service. RemapDevicePartNumbers walks a list and hands each entry to
 * RemapDevicePartNumber, which remaps the master tool first and then the default tool. Each remap
 * does nothing when the old and new IDs already match. Otherwise it repoints every table row shown
 * here from the old ID to the new one, and deletes the old row last. All helpers and raw SQL
 * commands share the one DbConnection given to the constructor, and this class opens no
 * transaction of its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Common;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Update {
    public class DevicePartNumberSyncDb {
        private readonly DbConnection mDbConnection;
        private readonly MasterToolDb mMasterToolDb;
        private readonly DefaultToolDb mDefaultToolDb;
        private readonly WcfDefaultToolGetter mDefaultToolGetter;
        private readonly ToolMaintenanceDb mToolMaintenanceDb;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// Logging context built with employee ID -1 and a timestamp taken once, so every change
        /// logged through this instance carries the construction time.
        /// </summary>
        private readonly LogInfo mLogInfo;
        /// <summary>
        /// Location handed to MasterToolUpdater when the service's master tool is written.
        /// </summary>
        private readonly int mDeviceLocationId;

        public DevicePartNumberSyncDb(DbConnection dbConnection, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache) {
            mDbConnection = dbConnection;
            mUdfCache = udfCache;
            mDefaultToolDb = new DefaultToolDb(mDbConnection, false);
            mDefaultToolGetter = new WcfDefaultToolGetter(mDbConnection);
            mToolMaintenanceDb = new ToolMaintenanceDb(mDbConnection, false);
            mLogInfo = new LogInfo(mDbConnection, -1, DateTime.UtcNow);
            mDeviceLocationId = deviceLocationId;
            mMasterToolDb = new MasterToolDb(mDbConnection, false, udfCache);
        }

        /// <summary>
        /// Fails fast. The first entry that throws is logged with its LogInfo text and rethrown, so
        /// later entries are never reached, while entries already processed keep their changes.
        /// </summary>
        public void RemapDevicePartNumbers(IEnumerable<WcfDevicePartNumberSyncInfo> remapInfoList) {
            foreach (var remap in remapInfoList) {
                try {
                    RemapDevicePartNumber(remap);
                }
                catch (Exception e) {
                    Log.Write("Failed to execute remap " + remap.LogInfo());
                    Log.Write(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// The old master ID comes from the device's current default tool (MasterIdDefault), not
        /// from the service's default tool.
        /// </summary>
        public void RemapDevicePartNumber(WcfDevicePartNumberSyncInfo remapInfo) {
            RemapMasterTool(remapInfo.DeviceDefaultTool.MasterIdDefault, remapInfo.MasterToolUpdate);
            RemapDefaultTool(remapInfo.DeviceDefaultTool.Id, remapInfo.ServiceDefaultTool);
        }

        /// <summary>
        /// Example: old ID 12, service ID 40. The service's master tool 40 is written through
        /// MasterToolUpdater before any row is repointed to 40. Pockets, both sides of parent-child
        /// links, Tools, DefaultTools, MasterToolsData, quantity monitors and certifications then
        /// move from 12 to 40, and master tool 12 is deleted.
        /// </summary>
        public void RemapMasterTool(int oldMasterToolId, WcfMasterToolUpdate MasterToolUpdate) {
            int newMasterToolId = MasterToolUpdate.Id;
            // With equal IDs, even MasterToolUpdater is skipped, so an unchanged ID writes
            // nothing.
            if (oldMasterToolId != newMasterToolId) {
                new MasterToolUpdater(new List<WcfMasterToolUpdate> { MasterToolUpdate }, mDeviceLocationId, mUdfCache, false).ManageUpdate(mLogInfo);
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Pockets SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                // ParentId and ChildId are rewritten by separate statements, so the old ID is left
                // on neither side of a link.
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE MasterToolsParentChild SET ParentId = @newMasterToolID WHERE ParentId = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE MasterToolsParentChild SET ChildId = @newMasterToolID WHERE ChildId = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                // Removes the tool maintenance rows whose master maintenance belongs to the old
                // master tool, before replacements are added below.
                using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ToolMaintenance
                WHERE MasterMaintenanceID IN (
                SELECT MasterMaintenanceID FROM ToolMaintenance tm
                INNER JOIN MasterMaintenance mm ON tm.MasterMaintenanceID = mm.ID
                WHERE mm.MasterToolID = @oldMasterToolID)", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                // A null MasterMaintenances adds no replacements. Tools rows still carry
                // oldMasterToolId here, because they are repointed only afterwards, and the old ID
                // is what gets passed.
                if (MasterToolUpdate.MasterMaintenances != null) {
                    foreach (WcfMasterMaintenance mm in MasterToolUpdate.MasterMaintenances) {
                        mToolMaintenanceDb.AddForAllMasterToolInstances(mm.ConvertToNewToolMaintenance(), oldMasterToolId);
                    }
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Tools SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE DefaultTools SET MasterIdDefault = @newMasterToolID WHERE MasterIdDefault = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                // The old master tool's MasterMaintenance rows are deleted rather than repointed.
                // This runs after the ToolMaintenance rows joined to them were removed above.
                using (DbCommand cmd = DalFactory.GetDbCommand("DELETE FROM MasterMaintenance WHERE MasterToolID = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE MasterToolsData SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE ToolQuantityMonitors SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE MasterTools_Certifications SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    cmd.ExecuteNonQuery();
                }
                // The old master row goes last, after every reference shown above has been moved
                // off it.
                mMasterToolDb.Delete(oldMasterToolId);
            }
        }

        /// <summary>
        /// Example: the device's default tool is 7 and the service sends 22. If 22 is not stored
        /// yet, the service's record is added. If it is stored, the existing row is kept and the
        /// service's data is not written. Tools then move from 7 to 22 and default tool 7 is
        /// deleted.
        /// </summary>
        public void RemapDefaultTool(int oldDefaultToolId, WcfDefaultTool DefaultToolUpdate) {
            int newDefaultToolId = DefaultToolUpdate.Id;
            if (oldDefaultToolId != newDefaultToolId) {
                if (mDefaultToolGetter.GetByPrimaryKey(newDefaultToolId) == null) {
                    mDefaultToolDb.Add(DefaultToolUpdate);
                }
                using (DbCommand cmd = DalFactory.GetDbCommand("UPDATE Tools SET DefaultToolID = @newDefaultToolID WHERE DefaultToolID = @oldDefaultToolID", mDbConnection)) {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newDefaultToolID", SqlDbType.Int, newDefaultToolId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldDefaultToolID", SqlDbType.Int, oldDefaultToolId));
                    cmd.ExecuteNonQuery();
                }
                mDefaultToolDb.Delete(oldDefaultToolId);
            }
        }
    }
}
