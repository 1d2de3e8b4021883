/*
 * Prepares a device's local database to join or be restored from a service. It empties queued
 * updates, the event log and most lookup tables, and moves device records onto new ids, either to
 * fresh locally chosen ids or to ids supplied by the caller. SyncPrep walks default tools, then
 * master tools, then tools, issued tools, pockets with their ROIs and finally compartments, and
 * hands each one to a remapping helper. ClearTablesBeforeSync empties the shared tables, then runs
 * either a merge pass, which keeps only the joining employee, this device and its location
 * subtree, or a restore pass, which empties every device table. LocationRemap, DeviceRemap and
 * DeviceToolFixupPostJoin move a location, a device and the device's tool to new ids or a new home
 * location. Every method works only through the connection it is given, so statements run one
 * after another on that connection and their order decides which rows still exist when the next
 * statement reads them.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.UserDefinedFields;
using ToolControlSystem.Controllers;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Models;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// Has no fields. Each method builds its own getters and writers from the connection it
    /// receives, so nothing carries over from one call to the next and the methods can be called on
    /// separate instances.
    /// </summary>
    public class DevicePreServiceJoinPrepper
    {
        /// <summary>
        /// Deletes every row of PendingUpdates and then of EventLog, with no WHERE clause, so all
        /// queued updates and logged events on this connection are lost. ClearTablesBeforeSync runs
        /// these same two deletes as part of its longer list.
        /// </summary>
        public void PreClearOldServiceEventsAndUpdates(DbConnection dbConnection)
        {
            using(DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM PendingUpdates", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }                
            using(DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM EventLog", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }        
        }

        /// <summary>
        /// Moves device data onto new ids in a fixed order: default tools, master tools, tools,
        /// issued tools, pockets with ROIs, and compartments. Each later phase queries the database
        /// again after the earlier phase has written its changes.
        /// </summary>
        public void SyncPrep(DbConnection dbConnection, int employeeId, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            // The getters, the remapper and the UDF id list are built once and shared by every
            // loop below. udfFieldIds holds the ids of the user-defined fields that target tools,
            // taken from the cache when the method starts.
            WcfDefaultToolGetter defaultToolGetter = new WcfDefaultToolGetter(dbConnection);
            DevicePartNumberSyncDb remapper = new DevicePartNumberSyncDb(dbConnection, deviceLocationId, udfCache);
            int[] udfFieldIds = udfCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.Tool).Select(u => u.ID).ToArray();
            WcfMasterToolGetter partNumberGetter = new WcfMasterToolGetter(dbConnection, udfCache);
            // Each default tool returned here gets one sync record and one remap. If the list is
            // empty the loop does nothing and the method goes straight to the master tools.
            List<WcfDefaultTool> deviceDefaultTools = defaultToolGetter.FilterByNonLocalIdsAssignedToTools();
            foreach(WcfDefaultTool serviceDefaultTool in deviceDefaultTools)
            {
                WcfMasterTool masterTool = partNumberGetter.GetByPrimaryKey(serviceDefaultTool.MasterIdDefault);
                // Only a master id greater than 99999 is replaced. For example, id 100000 gets the
                // next id from GetNextAvailableLocalId, while 99999 is kept. The new id is written
                // onto masterTool itself, so the ServiceDefaultTool and the MasterToolUpdate built
                // below both use the same id.
                if(masterTool.Id > 99999)
                {
                    masterTool.Id = partNumberGetter.GetNextAvailableLocalId();
                }
                // DeviceDefaultTool keeps the row as it was read. ServiceDefaultTool is a copy
                // with a freshly allocated default-tool id and the master id after any
                // renumbering. The master update carries empty maintenance and certification
                // arrays, plus an empty kit template only when the issue behavior is Kit; any
                // other behavior gets null.
                WcfDevicePartNumberSyncInfo syncInfo = new WcfDevicePartNumberSyncInfo()
                {
                    DeviceDefaultTool = serviceDefaultTool,
                    ServiceDefaultTool = new WcfDefaultTool(defaultToolGetter.GetNextAvailableLocalId(), serviceDefaultTool.PartNumber, serviceDefaultTool.Description,
                    masterTool.Id, serviceDefaultTool.IssueBehavior),
                    MasterToolUpdate = new WcfMasterToolUpdate(masterTool, udfFieldIds)
                    {
                        MasterMaintenances = new WcfMasterMaintenance[] { },
                        Certifications = new int[] { },
                        KitTemplate = masterTool.IssueBehavior == IssueBehavior.Kit ? new WcfMasterToolParentChild[] { } : null
                    }

                };
                // The remapper applies the whole record at once. The default tool and its master
                // tool are moved together, so the default tool keeps pointing at its master.
                remapper.RemapDevicePartNumber(syncInfo);
            }            
            // Runs after the default-tool loop has finished, so it returns whatever master tools
            // are still outside the local range once RemapDevicePartNumber has made its changes.
            List<WcfMasterTool> deviceMasterTools = partNumberGetter.FilterByNonLocalIdsAssignedToTools();
            foreach(WcfMasterTool masterTool in deviceMasterTools)
            {                
                // Unlike the first loop, every master tool here gets a new id, whatever its
                // current value. The old id is saved first because masterTool.Id is overwritten on
                // the next line, and RemapMasterTool needs the old id to find the existing row.
                int oldMasterId = masterTool.Id;
                masterTool.Id = partNumberGetter.GetNextAvailableLocalId();
                WcfMasterToolUpdate masterToolUpdate = new WcfMasterToolUpdate(masterTool, udfFieldIds)
                {
                    MasterMaintenances = new WcfMasterMaintenance[] { },
                    Certifications = new int[] { },
                    KitTemplate = masterTool.IssueBehavior == IssueBehavior.Kit ? new WcfMasterToolParentChild[] { } : null
                };
                remapper.RemapMasterTool(oldMasterId, masterToolUpdate);
            }
            // Built with employeeId. It reads tools only after both master-tool passes have
            // finished, so any master ids those tools refer to have already been moved.
            DeviceToolSyncDb deviceToolSync = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);            
            // Each tool update returned here is handed to RemapTool with false as its second
            // argument. DeviceRemap calls the one-argument overload instead.
            IEnumerable<WcfToolUpdate> deviceDeleteUpdates = deviceToolSync.GetDownShiftSyncInfoForDevice();
            foreach (WcfToolUpdate delUpdate in deviceDeleteUpdates)
            {
                deviceToolSync.RemapTool(delUpdate, false);
            }
            // The statement has no WHERE clause, so every IssuedTools row is given to employeeId,
            // and its LocationID, GenericID and WorkOrder are all cleared.
            using (DbCommand cmd = DalFactory.GetDbCommand(@"Update IssuedTools SET
                EmployeeID = @newEmployeeId,
                LocationID = NULL,
                GenericID = NULL,
                WorkOrder = NULL", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newEmployeeId", SqlDbType.Int, employeeId));

                cmd.ExecuteNonQuery();
            }
            WcfPocketGetter devicePocketGetter = new WcfPocketGetter(dbConnection);
            WcfRoiGetter deviceRoiGetter = new WcfRoiGetter(dbConnection);

            // Only pockets at deviceLocationId are processed. Each one is paired with the ROI
            // found by its pocket id.
            foreach (WcfPocket pocket in devicePocketGetter.FilterByDeviceLocation(deviceLocationId))
            {
                // LocalPocketID and LocalRoiID are captured before either id can change. The sync
                // data therefore carries both the original ids and the renumbered objects.
                WcfPocketSyncData syncData = new WcfPocketSyncData
                {
                    LocalPocketID = pocket.ID,
                    Pocket = pocket,
                    LocalRoiID = pocket.ROIID,
                    Roi = deviceRoiGetter.GetByPocketId(pocket.ID)
                };
                // The same 99999 rule as for master tools: a pocket id of 100000 or above is
                // replaced with the next id from the pocket getter, and a lower id is kept.
                if (syncData.Pocket.ID > 99999)
                {
                    syncData.Pocket.ID = devicePocketGetter.GetNextAvailableLocalId();
                }
                // When the ROI is renumbered, the pocket's ROIID is set to the new ROI id so the
                // pocket still points at its ROI. For example, ROI 100005 becomes a new id N and
                // Pocket.ROIID becomes N, while LocalRoiID stays 100005.
                if (syncData.Roi.ID > 99999)
                {
                    syncData.Roi.ID = deviceRoiGetter.GetNextAvailableLocalId();
                    syncData.Pocket.ROIID = syncData.Roi.ID;
                }
                deviceToolSync.RemapPocket(syncData);
            }

            // Compartments are moved last, after pockets and tools already have their new ids.
            // RemapAllToLocalIdRange takes no filter, so it applies to whatever compartments are
            // in the table.
            CompartmentDb compartmentDb = new CompartmentDb(dbConnection);
            compartmentDb.RemapAllToLocalIdRange();

        }

        /// <summary>
        /// Inserts the joining employee if the id is absent and updates it otherwise. Either way
        /// the row ends up with the last and display name "Temporary" and with deviceLocationId as
        /// its home location, so any earlier values on an existing row are overwritten.
        /// </summary>
        public void JoiningEmployeeOverwrite(DbConnection dbConnection, int joiningEmployeeId, int deviceLocationId)
        {
            WcfEmployee remapEmployee = new WcfEmployee()
            {
                Id = joiningEmployeeId,
                LastName = "Temporary",
                HomeLocationId = deviceLocationId,
                DisplayName = "Temporary"
            };
            EmployeeDb employeeDb = new EmployeeDb(dbConnection, false);
            // GetById returning null is treated as "no such employee". Any other result, whatever
            // its contents, leads to Update with the placeholder values.
            if(employeeDb.GetById(joiningEmployeeId) == null)
            {
                employeeDb.Add(remapEmployee);
            }
            else
            {
                employeeDb.Update(remapEmployee);
            }            
        }

        /// <summary>
        /// Empties every table that the coming sync will refill, then runs the merge or the restore
        /// pass, then clears user-defined fields and the remaining tables. The order matters: link
        /// tables such as AuditTypes_Locations, Employees_Groups and ProfilesGranting are emptied
        /// before AuditTypes, Groups and Profiles, and maintenance rows are removed before
        /// MaintenanceTypes.
        /// </summary>
        public void ClearTablesBeforeSync(DbConnection dbConnection, int joiningEmployeeId, string deviceSerialNumber, int deviceLocationId, bool merging, IUserDefinedFieldCacheProvider udfCache)
        {
            // Writes the LargestAvailableId service parameter with 0 as one of its values, before
            // any row is deleted.
            new ServiceParametersDb(dbConnection).UpdateSingleParameter(ParameterNamesService.LargestAvailableId, null, null, 0, null, null);

            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM WorkOrderWhiteList", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes_Locations", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes_MaintenanceTypes", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes_StatusTypes", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM MasterToolsParentChild", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ToolsParentChild", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM PendingUpdates", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM EventLog", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Employees_Locations_Profiles", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Groups_Locations_Profiles", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Employees_Groups", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM EmployeeCertifications", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM LocationsContacts", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM LocationsFavorites", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM LocationTemplates_Generics", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM MasterTools_Certifications", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ProfilesGranting", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Profiles", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM EmployeePins", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Badges", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ToolMaintenance", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM MasterMaintenance", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM MaintenanceTypes", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            // Only the GenericId column of IssuedTools is cleared at this point, and that happens
            // before LocationGenerics is emptied. The IssuedTools rows themselves survive in the
            // merge pass and are deleted only in the restore pass.
            using (DbCommand cmd = DalFactory.GetDbCommand(@"UPDATE IssuedTools Set GenericId = NULL", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM LocationGenerics", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Notifications", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            // ScheduledReports is emptied before Reports, and ToolStatus before StatusTypes below,
            // following the same order in which rows that may reference another table go first.
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ScheduledReports", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Reports", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Groups", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ToolStatus", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM StatusTypes", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Certifications", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Configs", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM EmployeeDefaultCustomizations", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM LocationDefaultCustomizations", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Customizations", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM MasterToolsData", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ToolQuantityMonitors", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            // Both passes run after the shared deletes above and before the user-defined fields
            // are dropped. merging picks which device, tool, employee and location rows survive.
            if (merging)
            {
                ClearTablesMerge(dbConnection, joiningEmployeeId, deviceSerialNumber, deviceLocationId);
            }
            else
            {
                ClearTablesRestore(dbConnection);
            }
            // UserDefinedFields rows are deleted first, and then DropAllUserDefinedFields is
            // called on the connection.
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM UserDefinedFields", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            dbConnection.DropAllUserDefinedFields();
            // A null udfCache is accepted and simply skips the refresh. When a cache is given, it
            // is reloaded after the fields are dropped so it does not keep listing removed fields.
            if(udfCache != null)
            {
                udfCache.RefreshCache(dbConnection);
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Verifications", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Units", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM LocationTemplates", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM LocalFileServers", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM CustomText", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM FileTransferRequests", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Shifts", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Keeps only what belongs to the joining device: the joining employee, this device's row,
        /// the location subtree under deviceLocationId, tools at that location that are not
        /// deactivated, and tags that have a tool. The location statements depend on running in
        /// this exact order.
        /// </summary>
        private void ClearTablesMerge(DbConnection dbConnection, int joiningEmployeeId, 
            string deviceSerialNumber, int deviceLocationId)
        {
            // Every employee except joiningEmployeeId is removed. If that id has no row, the table
            // ends up empty.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM Employees WHERE ID <> @joiningEmployeeId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@joiningEmployeeId", SqlDbType.Int, joiningEmployeeId));
                cmd.ExecuteNonQuery();
            }
            // A closure row is kept only when both its Descendant and its Ancestor lie in the
            // subtree rooted at deviceLocationId. For example, with a path 1→5→9 and the device at
            // 5, the rows (5,5), (5,9) and (9,9) stay, and every row whose ancestor or descendant
            // is 1 is deleted.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM LocationsClosure
                WHERE Descendant NOT IN(SELECT Descendant FROM LocationsClosure WHERE Ancestor = @deviceLocationId)
                OR Ancestor NOT IN(SELECT Descendant FROM LocationsCLosure WHERE Ancestor = @deviceLocationId)", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
                cmd.ExecuteNonQuery();
            }
            // Deletes every device whose serial number differs from deviceSerialNumber, leaving at
            // most this device's row.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM Devices WHERE SerialNumber <> @deviceSerialNumber", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@deviceSerialNumber", SqlDbType.NChar, deviceSerialNumber));
                cmd.ExecuteNonQuery();                
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Tags WHERE ToolID IS NULL", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            // Clears IssueUnit, ReturnVerify and IssueVerify on every master tool, with no filter.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"UPDATE MasterTools SET IssueUnit = NULL, ReturnVerify = NULL, IssueVerify = NULL", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            // LocalIdStart is written into the SQL text rather than passed as a parameter. Default
            // tools and master tools with an id at or above it are removed.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM DefaultTools WHERE ID >= {ControllerBase<SystemOnlyType>.LocalIdStart}", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM MasterTools  WHERE ID >= {ControllerBase<SystemOnlyType>.LocalIdStart}", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }            
            // Deactivated tools go first, and then every tool whose DeviceLocationID is not
            // deviceLocationId. Only active tools at the device's location remain.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM Tools WHERE Deactivated = 1", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM Tools WHERE DeviceLocationID <> @deviceLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
                cmd.ExecuteNonQuery();
            }
            // Reads the closure table pruned above: any location that is not the depth-0 ancestor
            // of a remaining closure row is deleted. The statement must run before the closure
            // table is emptied on the next step, or every location would be removed.
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Locations WHERE ID NOT IN (SELECT Ancestor FROM LocationsClosure WHERE Depth = 0)", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            // The closure table is emptied completely once it has been used to choose which
            // locations survive.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM LocationsClosure", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM Locations Where Deactivated = 1", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Empties the device, tool, pocket, ROI, employee and location tables with no filters, so
        /// the coming sync restores them from scratch. Compartments, IssuedTools and Tags are
        /// removed before Tools, and Pockets before ROIs.
        /// </summary>
        private void ClearTablesRestore(DbConnection dbConnection)
        {
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Compartments", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM IssuedTools", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Tags", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Devices", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ToolsParentChild", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Tools", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Pallets", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM PocketSignatures", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Pockets", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM ROIs", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM DefaultTools", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM MasterTools", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Employees", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM LocationsClosure", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Batteries", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Locations", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM DrawerData", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gives a location a new id. It adds a copy of the location under newLocationId, points
        /// the references that hold a LocationID at the copy, empties some location-linked tables,
        /// rewrites the location tree, and deletes the old row last. The old id must exist and the
        /// new one must not.
        /// </summary>
        public void LocationRemap(DbConnection dbConnection, int oldLocationId, int newLocationId)
        {
            Log.Write($"Remapping location from {oldLocationId} to {newLocationId}");
            LocationDb localUpdate = new LocationDb(dbConnection);
            WcfLocationGetter wcfLocationGetter = new WcfLocationGetter(dbConnection);
            // Equal ids are logged and the method returns without changing anything. That check
            // happens before the existence checks, so a call with equal but nonexistent ids does
            // not throw.
            if(oldLocationId == newLocationId)
            {
                Log.Write($"Ignoring remap request with identical old and new location ids of {oldLocationId}");
                return;
            }
            var originatingLocation = wcfLocationGetter.GetByPrimaryKey(oldLocationId);
            // A missing source location is logged as an error and throws a bare Exception. Nothing
            // has been written at that point.
            if(originatingLocation == null)
            {
                Log.Write(Log.Type.Error, $"Requested remap oldLocationId {oldLocationId} did not exist");
                throw new Exception();
            }
            var isNewLocationIdConflict = wcfLocationGetter.GetByPrimaryKey(newLocationId) != null;
            // If the target id is already taken, the method throws before any write. DeviceRemap
            // avoids this by first moving any location that already holds the target id.
            if (isNewLocationIdConflict)
            {
                Log.Write($"Requested new location id already exists, must remap it prior to completing remap");
                throw new Exception();
            }
            // CustomerID is cleared on the old row before a second row with the location's data is
            // added under the new id.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Locations SET CustomerID = NULL WHERE ID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            // The copy is added while the old row still exists, so references can be moved across
            // before the old row is deleted at the end.
            originatingLocation.Id = newLocationId;
            localUpdate.Add(originatingLocation);
            DeviceDb deviceDbObject = new DeviceDb(dbConnection);
            WcfDeviceGetter wcfDeviceGetter = new WcfDeviceGetter(dbConnection);
            // Only when a device has its inventory location at the old id are the device, its
            // tools' DeviceLocationID, and the pockets, compartments and pallets at that location
            // moved to the new id.
            WcfDevice localDevice = wcfDeviceGetter.GetByInventoryLocationId(oldLocationId);
            if (localDevice != null)
            {
                localDevice.InventoryLocationId = newLocationId;
                deviceDbObject.Update(localDevice);
                using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Tools SET DeviceLocationID = @newLocationId WHERE DeviceLocationID = @oldLocationId", dbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Pockets SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Compartments SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                    cmd.ExecuteNonQuery();
                }
                using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Pallets SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                    cmd.ExecuteNonQuery();
                }
            }
            var configDb = new ConfigDb(dbConnection);
            WcfConfigGetter configGetter = new WcfConfigGetter(dbConnection);
            // The config is looked up with the location id as its key. Because that key changes,
            // the config is deleted under the old id and added again under the new one, not
            // updated in place.
            WcfConfig localConfig = configGetter.GetByPrimaryKey(oldLocationId);
            if (localConfig != null)
            {
                configDb.Delete(oldLocationId);
                localConfig.LocationId = newLocationId;
                configDb.Add(localConfig);
            }

            // Each of the following updates points rows that hold the old location id at the new
            // one. Rows with any other id are left alone.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"Update IssuedTools SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Tools SET HomeLocationID = @newLocationId WHERE HomeLocationID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Employees SET HomeLocationID = @newLocationId WHERE HomeLocationID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Groups SET HomeLocationID = @newLocationId WHERE HomeLocationID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"Update LocationsContacts SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"Update Batteries SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"Update PendingUpdates SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"UPDATE ToolQuantityMonitors SET LocationID = @newLocationID WHERE LocationID = @oldLocationID", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@newLocationID", SqlDbType.Int, newLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationID", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
            // These location-linked tables are emptied in full rather than moved, so every profile
            // assignment, audit-type link, location customization and logged event on the
            // connection is lost, not only those for this location.
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM Employees_Locations_Profiles", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM Groups_Locations_Profiles", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM AuditTypes_Locations", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM LocationDefaultCustomizations", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM EventLog", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }            
            // The location tree is rewritten while the old row still exists. The old location row
            // is then deleted as the final step.
            LocationTreeDb locationTreeDb = new LocationTreeDb(dbConnection);
            locationTreeDb.RemapSubTree(oldLocationId, newLocationId);
            using (DbCommand cmd = DalFactory.GetDbCommand($@"DELETE FROM Locations WHERE ID = @oldLocationId", dbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Renames the device's serial when a different one is given, moves its inventory location
        /// to newLocationId, sets its tool's home location and moves the tool to newToolId. It ends
        /// by clearing CustomerId on the location at the new id. An unknown serial is logged and
        /// the method returns without any changes.
        /// </summary>
        public void DeviceRemap(DbConnection dbConnection, string deviceSerialNumber, int newLocationId, int newToolId, string newDeviceSerialNumber, int employeeId, IUserDefinedFieldCacheProvider udfCache)
        {
            DeviceDb deviceDb = new DeviceDb(dbConnection);
            LocationDb locationUpdater = new LocationDb(dbConnection);
            WcfLocationGetter locationGetter = new WcfLocationGetter(dbConnection);
            var localDeviceGetter = new WcfDeviceGetter(dbConnection);
            var device = localDeviceGetter.GetByPrimaryKey(deviceSerialNumber);
            if(device == null)
            {
                Log.Write(Log.Type.Error, $"No device entry found for provided serial number {deviceSerialNumber}.");
                return;
            }
            // A rename happens only when newDeviceSerialNumber is non-null and differs from the
            // stored serial, using an ordinal comparison. All Devices rows are deleted, this
            // device is added back under the new serial, and the SerialNumber device parameter is
            // updated to match.
            if(newDeviceSerialNumber != null && !string.Equals(newDeviceSerialNumber, device.SerialNumber))
            {
                using (DbCommand cmd = DalFactory.GetDbCommand(@"DELETE FROM Devices", dbConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                device.SerialNumber = newDeviceSerialNumber;                
                deviceDb.Add(device);
                new DeviceParametersDb(dbConnection).UpdateSingleParameter(ParameterNamesDevice.SerialNumber, newDeviceSerialNumber, null, null, null, null, false);
                // The associated location's name follows the serial number as well
                var location = locationGetter.GetByPrimaryKey(device.InventoryLocationId);
                location.Name = newDeviceSerialNumber;
                // device.InventoryLocationId is still the old id here, so it is the location
                // before any remap that gets the new name and loses its CustomerId.
                location.CustomerId = null;
                locationUpdater.Update(location);
            }            
            if (device.InventoryLocationId != newLocationId)
            {
                // LocationRemap throws when the target id is taken, so an existing location at
                // newLocationId is first moved to the next free id. For example, with the device
                // at 12 and a target of 40 that already exists, location 40 moves to the free id
                // (say 57) and then 12 moves to 40.
                bool isNewLocationIdConflict = locationGetter.GetByPrimaryKey(newLocationId) != null;
                if (isNewLocationIdConflict)
                {
                    int nextAvailableLocationId = locationUpdater.GetNextAvailableId();
                    LocationRemap(dbConnection, newLocationId, nextAvailableLocationId);
                }
                LocationRemap(dbConnection, device.InventoryLocationId, newLocationId);
            }
            else
            {
                Log.Write("Device location id already matches new location id, no remap required");
            }
            // The device is read again by its possibly new serial, after any location remap.
            // ToolId.Value throws if the device has no tool.
            WcfDeviceGetter deviceGetter = new WcfDeviceGetter(dbConnection);                        
            WcfDevice tempLocalDevice = deviceGetter.GetByPrimaryKey(device.SerialNumber);            
            WcfToolGetter toolGetter = new WcfToolGetter(dbConnection);            
            WcfTool tempLocalTool = toolGetter.GetByPrimaryKey(tempLocalDevice.ToolId.Value);
            // The new home location is saved under the tool's current id before the tool itself is
            // given a new id.
            tempLocalTool.HomeLocationID = newLocationId;

            new ToolsDb(dbConnection).Update(tempLocalTool);
            // ToolID is taken from tempLocalTool while it still has its old id. Tool.ID is then
            // overwritten with newToolId on the same object, so the update carries both ids. For
            // example, tool 7 gives ToolID 7 and Tool.ID newToolId.
            WcfToolUpdate toolUpdate = new WcfToolUpdate
            {
                ToolID = tempLocalTool.ID,
                Tool = tempLocalTool
            };
            toolUpdate.Tool.ID = newToolId;
            DeviceToolSyncDb deviceToolSyncDb = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
            deviceToolSyncDb.RemapTool(toolUpdate);

            // Runs whether or not a remap happened. It expects a location at newLocationId, and
            // clears its CustomerId.
            var remappedLocation = locationGetter.GetByPrimaryKey(newLocationId);
            remappedLocation.CustomerId = null;
            locationUpdater.Update(remappedLocation);
        }

        /// <summary>
        /// Sets the home location of the device's tool to the parent of the device's inventory
        /// location. It expects a device at deviceLocationId that has a ToolId; otherwise the
        /// lookups below throw.
        /// </summary>
        public void DeviceToolFixupPostJoin(DbConnection dbConnection, int deviceLocationId)
        {
            WcfDeviceGetter deviceFetcher = new WcfDeviceGetter(dbConnection);
            WcfDevice device = deviceFetcher.GetByInventoryLocationId(deviceLocationId);            
            WcfToolGetter toolFetcher = new WcfToolGetter(dbConnection);
            WcfTool tool = toolFetcher.GetByPrimaryKey(device.ToolId.Value);
            WcfLocationGetter locationFetcher = new WcfLocationGetter(dbConnection);
            // GetByChildLocationId is called with the inventory location, and its Id becomes the
            // tool's home. For example, with the device at location 9 under 5, the tool's
            // HomeLocationID becomes 5.
            int toolHomeLocation = locationFetcher.GetByChildLocationId(device.InventoryLocationId).Id;
            tool.HomeLocationID = toolHomeLocation;
            ToolsDb toolWriter = new ToolsDb(dbConnection);            
            toolWriter.Update(tool);
        }
    }
}
