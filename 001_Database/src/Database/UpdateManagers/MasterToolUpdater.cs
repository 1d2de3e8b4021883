/*
 * Applies a batch of master tool updates to a database and reconciles the records hanging off each
 * master tool: maintenance definitions, certifications, kit templates, quantity monitors and
 * master tool data. The constructor's service-database flag and optional device location id decide
 * which branches run: change logging and pending updates for devices happen only on the service
 * database, and tool re-linking happens only on a device with its own database. ManageUpdate walks
 * the update list in order and does all the database work, and each event it writes is also
 * collected in RecordedEvents. Validate is a separate call that the caller makes before
 * ManageUpdate. The static GetMasterToolUpdate does the reverse job and builds an update from
 * stored rows.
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
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    /// <summary>
    /// Keeps state from one ManageUpdate run: mPreviousItem is overwritten for each update in the
    /// list, so GetPreviousInfo reports the stored row from before the last update processed.
    /// </summary>
    public class MasterToolUpdater : IDbUpdateManager
    {
        private readonly List<WcfMasterToolUpdate> mUpdateList;
        /// <summary>
        /// Stored master tool read before the current update is written; null when the update adds
        /// a new master tool.
        /// </summary>
        private WcfMasterTool mPreviousItem;
        private readonly bool mIsServiceDb;
        /// <summary>
        /// True only when the constructor got a device location id, which marks a device that keeps
        /// its own database.
        /// </summary>
        private readonly bool mIsDeviceWithDb;
        private ToolQuantityMonitorUpdater mQtyMonitorUpdater;
        /// <summary>
        /// Lazily filled list of user defined fields for master tools, loaded once per instance and
        /// reused for every update.
        /// </summary>
        private List<WcfUserDefinedField> mUserDefinedFields;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        /// <summary>
        /// Prefers the injected cache provider and queries the database through dbConnection only
        /// when no provider was given; once filled, later calls return the same list and ignore
        /// dbConnection.
        /// </summary>
        private List<WcfUserDefinedField> GetUserDefinedFields(System.Data.Common.DbConnection dbConnection)
        {
            if (mUserDefinedFields == null)
            {
                mUserDefinedFields = mUdfCache != null
                   ? mUdfCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MASTER_TOOLS)
                   : new WcfUserDefinedFieldGetter(dbConnection).FilterByTargetTable(UserDefinedFieldTargets.MASTER_TOOLS);
            }
            return mUserDefinedFields;
        }

        /// <summary>
        /// Returns null after writing a warning when no master tool with this id exists;
        /// includeData adds the MasterToolData row, which is otherwise left unset.
        /// </summary>
        public static WcfMasterToolUpdate GetMasterToolUpdate(int id, System.Data.Common.DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, bool includeData = false)
        {
            var masterTool = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(id);
            if (masterTool == null)
            {
                Common.Log.Write(Common.Log.Type.WARNING, "MasterTool id {0} does not exist for id = ", id);
                return null;
            }
            // The update gets the ids of all master tool user defined fields from udfCache, plus
            // this master tool's maintenance records and certification ids as currently stored.
            var updates = new WcfMasterToolUpdate(masterTool, udfCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MASTER_TOOLS).Select(u => u.ID).ToArray())
            {
                //We want to send the latest Master Tool Maintenance Info
                MasterMaintenances = new MasterMaintenanceDb(dbConnection, true).GetListForMasterToolId(id).ToArray(),
                Certifications = new MasterTools_CertificationsGetter(dbConnection).FilterByMasterToolId(id).Select(c => c.Id2).ToArray(), //Only looking for Certifications on this Master Tool
            };
            // Kit template rows are loaded only for master tools whose issue behavior creates a
            // kit.
            if (masterTool.IssueBehavior == IssueBehavior.CREATES_KIT)
            {
                updates.KitTemplate = new WcfMasterToolParentChildGetter(dbConnection).FilterByParentId(masterTool.Id).ToArray();
            }
            if (includeData)
            {
                updates.MasterToolData = new WcfMasterToolDataGetter(dbConnection).GetByPrimaryKey(masterTool.Id);
            }

            return updates;
        }
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DB_CHANGE_LOG;
        /// <summary>
        /// Ids of active tools under master tools that took the plain update branch; filled only
        /// when not running on the service database.
        /// </summary>
        public List<int> AffectedToolIds { get; } = new List<int>();

        /// <summary>
        /// Stays -1 when no device location id is given; it is passed to ToolChangeUpdater when kit
        /// links are rebuilt.
        /// </summary>
        private readonly int mDeviceLocationId = -1;

        /// <summary>
        /// Every event log this updater writes, plus those returned by the nested tool change and
        /// quantity monitor updaters.
        /// </summary>
        private readonly List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public MasterToolUpdater(List<WcfMasterToolUpdate> updates, int? deviceDbLocationId, IUserDefinedFieldCacheProvider udfCache, bool isServiceDb)
        {
            mUpdateList = updates;
            mIsServiceDb = isServiceDb;
            mIsDeviceWithDb = deviceDbLocationId.HasValue;
            if (deviceDbLocationId.HasValue)
            {
                mDeviceLocationId = deviceDbLocationId.Value;
            }
            mUdfCache = udfCache;
        }
        public string GetUpdateType()
        {
            return "MasterToolUpdater";
        }
        public string GetUpdateInfo()
        {
            // One LogInfo line per update, joined by newlines.
            return mUpdateList == null ? "(Empty)" : string.Join("\n", mUpdateList.Select(u => u.LogInfo()));
        }
        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }
        /// <summary>
        /// Returns an empty list because events are written to the event log during ManageUpdate
        /// and exposed through RecordedEvents.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }
        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        /// <summary>
        /// Collects the errors from every update instead of stopping at the first; the result is
        /// empty when the list is null or every update passes.
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var retList = new List<ValidationError>();
            if (mUpdateList != null)
            {
                foreach (var update in mUpdateList)
                {
                    retList.AddRange(WcfMasterToolUpdateValidator.Validate(update, logInfo.DbConnection, mUdfCache, mIsServiceDb));
                }
            }
            return retList;
        }

        /// <summary>
        /// Per update, the order is: tag clearing, master row add, deactivate or update, then
        /// maintenance, certifications, kit template, quantity monitors, master data, and finally
        /// on the service database the pending update and master tool change logs.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo)
        {
            if (mUpdateList == null) { return; }
            var masterToolDb = new MasterToolDb(logInfo.DbConnection, mIsServiceDb, mUdfCache);

            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
            void AddEventLog(WcfEventLog log) => eventLogDb.AddEventLog(log);
            // One timestamp is shared by the data and master tool pending updates of every update
            // in this run.
            var timestamp = DateTime.UtcNow;
            var masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, mUdfCache);
            var masterToolDataDb = new MasterToolsDataDb(logInfo.DbConnection);
            var masterToolDataGetter = new WcfMasterToolDataGetter(logInfo.DbConnection);
            var toolsDb = new ToolsDb(logInfo.DbConnection, mIsServiceDb);

            foreach (var update in mUpdateList)
            {
                // Off the service database, when the incoming master tool carries a tag, that tag
                // is cleared from other master tools before this row is written.
                if (!mIsServiceDb && update.MasterTool?.Tag != null)
                {
                    masterToolDb.ClearTagNotAssignedToMasterTool(update.MasterTool.Id, update.MasterTool.Tag);
                }
                // Read before any writes so it can serve as the before state for the change logs
                // at the end of the loop.
                mPreviousItem = masterToolGetter.GetByPrimaryKey(update.Id);
                if (mPreviousItem == null)
                {
                    masterToolDb.Add(update.MasterTool);
                }
                else if (mPreviousItem.Deactivated == false && update.MasterTool?.Deactivated == true)
                {
                    //DO NOT Update the Issue/Return Verify Process numbers.  This is an Indicator of a Tool_Master's process usage.
                    //If we changed these and then attempted to "re-activate" the Tool_Master there will be a trigger error concerning the Issue/Return Verify
                    update.MasterTool.IssueVerify = null;
                    update.MasterTool.ReturnVerify = null;
                    //If Master Tool is getting deactivated, remove children Maintenance and Certification records
                    update.MasterMaintenances = new WcfMasterMaintenance[0];
                    update.Certifications = new int[0];
                    //Get rid of Kit Templates and... if Kit, have to Unlink Tools/Trays
                    update.KitTemplate = new WcfMasterToolParentChild[0];
                    // Removal events are recorded for each template row that has this master tool
                    // as its child, and then those rows are deleted.
                    foreach (var oldTemplate in new WcfMasterToolParentChildGetter(logInfo.DbConnection).FilterByChildId(update.Id))
                    {
                        mRecordedEvents.Add(MasterToolParentChildLogBuilder.Removed(logInfo.LogTime, logInfo.EmployeeId, oldTemplate.ParentId, oldTemplate.ChildId, oldTemplate.LocationGenericsId));
                    }
                    new MasterToolsParentChildDb(logInfo.DbConnection).DeleteByChildId(update.Id);
                    //And now (since the associated Tool_Quantity_Monitors for the Master Tool will also be deactivated) remove those.
                    var qtyMonitorsForMaster = new ToolQuantityMonitorsDb(logInfo.DbConnection).GetListOfAllForLocation(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, update.Id);
                    qtyMonitorsForMaster.ForEach(qm => qm.Delete());
                    update.ToolQuantityMonitors = qtyMonitorsForMaster.ToArray();
                    // The row is written after the verify fields and child collections have been
                    // reset.
                    masterToolDb.Update(update.MasterTool);
                }
                else if (update.MasterTool != null)
                {
                    // When MasterTool is null, no master row is written, but the child collections
                    // are still processed.
                    masterToolDb.Update(update.MasterTool);
                    if (!mIsServiceDb)
                    {
                        AffectedToolIds.AddRange(toolsDb.GetActiveIdForMasterToolId(update.Id));
                    }
                }
                //MasterMaintenance
                if (update.MasterMaintenances != null)
                {
                    var masterMaintDb = new MasterMaintenanceDb(logInfo.DbConnection, mIsServiceDb);
                    var toolMaintDb = new ToolMaintenanceDb(logInfo.DbConnection);
                    var loggingList = new List<WcfEventLog>();
                    //Since the incoming list is not sent with the old Interval/WarningDays values (which we will need to
                    //update the associated Tool_Maintenance records in the service db), load Service DB instances.
                    var existingMaints = masterMaintDb.GetListForMasterToolId(update.Id);

                    // Reconciles by Id. Existing rows missing from the incoming list are deleted,
                    // incoming rows not stored are added, and rows in both are updated; with
                    // stored {1,2} and incoming {2,3}, 1 is deleted, 3 is added and 2 is updated.
                    foreach (var deletedMaint in existingMaints.Where(em => !update.MasterMaintenances.Any(m => m.Id == em.Id)))
                    {
                        // Tool instance maintenance tied to this definition is removed before the
                        // definition itself.
                        toolMaintDb.DeleteForToolInstances(deletedMaint.Id);
                        if (mIsServiceDb)
                        {
                            loggingList.Add(MasterMaintenanceLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, update.Id, deletedMaint.CustomText.ToString()));
                        }
                        masterMaintDb.Delete(deletedMaint);
                    }

                    foreach (var newMaint in update.MasterMaintenances.Where(m => !existingMaints.Any(em => m.Id == em.Id)))
                    {
                        // Ties the new definition to this master tool before it is stored and
                        // copied onto tool instances.
                        newMaint.MasterToolId = update.Id;
                        if (mIsServiceDb)
                        {
                            loggingList.AddRange(MasterMaintenanceChangeLogger.LogChanges(newMaint, null, logInfo, mIsServiceDb));
                        }
                        masterMaintDb.Add(newMaint);
                        // Creates a matching tool maintenance on every instance of the master
                        // tool.
                        toolMaintDb.AddForAllMasterToolInstances(newMaint.ConvertToNewToolMaintenance(), newMaint.MasterToolId);
                    }

                    foreach (var maintUpdate in update.MasterMaintenances.Where(m => existingMaints.Any(em => m.Id == em.Id)))
                    {
                        if (mIsServiceDb)
                        {
                            // The stored version is passed as the old values, so only real
                            // differences are logged.
                            loggingList.AddRange(MasterMaintenanceChangeLogger.LogChanges(maintUpdate, existingMaints.First(em => em.Id == maintUpdate.Id), logInfo, mIsServiceDb));
                        }

                        masterMaintDb.Update(maintUpdate);
                        // Only WarningDays is pushed down to existing tool maintenance instances
                        // here.
                        toolMaintDb.UpdateWarningDateForAllMasterMaintInstances(maintUpdate.WarningDays, maintUpdate.Id);
                    }
                    // Maintenance events are written and recorded only on the service database.
                    if (mIsServiceDb)
                    {
                        var eventDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                        foreach (var newEventLog in loggingList)
                        {
                            eventDb.AddEventLog(newEventLog);
                        }
                        mRecordedEvents.AddRange(loggingList);
                    }
                }
                if (update.Certifications != null)
                {
                    if (mIsServiceDb)
                    {
                        //This Update contains the new certifications for the Master Tools
                        //Get the existing certifications from the DB and log the difference (if any)
                        var existingCerts = new MasterTools_CertificationsGetter(logInfo.DbConnection).FilterByMasterToolId(update.Id).Select(c => c.Id2).ToList();
                        // Set differences in both directions: stored {4,5} and incoming {5,6} give
                        // added {6} and removed {4}.
                        var addedCerts = update.Certifications.Except(existingCerts).ToList();
                        var removedCerts = existingCerts.Except(update.Certifications).ToList();
                        var certGetter = new WcfCertificationGetter(logInfo.DbConnection);
                        // A certification id that no longer resolves is logged with a null display
                        // name.
                        WcfEventLog GetCertName(int c)
                        {
                            return MasterTools_CertificationsLogBuilder.Added(logInfo.LogTime, logInfo.EmployeeId, update.Id,
                                certGetter.GetByPrimaryKey(c)?.DisplayName);
                        }

                        WcfEventLog RemCertName(int c)
                        {
                            return MasterTools_CertificationsLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, update.Id,
                                certGetter.GetByPrimaryKey(c)?.DisplayName);
                        }

                        var certChanges = addedCerts.Select(GetCertName).Concat(removedCerts.Select(RemCertName)).ToList();
                        var logDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                        foreach (var cl in certChanges)
                        {
                            logDb.AddEventLog(cl);
                        }
                        mRecordedEvents.AddRange(certChanges);
                    }

                    // The stored certification list is replaced by the incoming one on every
                    // database kind, not only the service database.
                    new MasterTools_CertificationsDb(logInfo.DbConnection).UpdateCertificationsForMasterTool(update.Id, update.Certifications.ToList());
                }
                if (update.KitTemplate != null)
                {
                    // Takes the issue behavior from the incoming master tool or, when that is
                    // absent, from the stored one; kit templates are ignored for any other
                    // behavior.
                    var issueBehavior = update.MasterTool?.IssueBehavior ?? mPreviousItem?.IssueBehavior;
                    if (issueBehavior == IssueBehavior.CREATES_KIT)
                    {
                        //Update the DB to log this change in the event log
                        var logs = new List<WcfEventLog>();
                        var db = new MasterToolsParentChildDb(logInfo.DbConnection);
                        // Forces every incoming template row to point at this master tool as
                        // parent.
                        foreach (var kitTool in update.KitTemplate)
                        {
                            kitTool.ParentId = update.Id;
                        }

                        if (mIsServiceDb)
                        {
                            //Get the Parent Child Relationships before the update.
                            var before = new WcfMasterToolParentChildGetter(logInfo.DbConnection).FilterByParentId(update.Id);
                            // A stored row counts as removed when every incoming row reports
                            // IsUnique against it.
                            foreach (var oldTemplate in before.Where(ot => update.KitTemplate.All(nt => nt.IsUnique(ot))).ToList())
                            {
                                logs.Add(MasterToolParentChildLogBuilder.Removed(logInfo.LogTime, logInfo.EmployeeId, oldTemplate.ParentId, oldTemplate.ChildId, oldTemplate.LocationGenericsId));
                            }

                            foreach (var kitTool in update.KitTemplate)
                            {
                                // Each incoming row is logged against the first stored row it is
                                // not unique from, or against null when none matches.
                                logs.AddRange(MasterToolParentChildChangeLogger.LogChanges(kitTool, before.FirstOrDefault(ot => !ot.IsUnique(kitTool)), logInfo));
                            }
                            foreach (var log in logs)
                            {
                                eventLogDb.AddEventLog(log);
                            }
                            mRecordedEvents.AddRange(logs);
                        }

                        //Update with the new Colors/Actions
                        db.DeleteByParentId(update.Id);
                        db.Add(update.KitTemplate.ToList());

                        if (mIsDeviceWithDb)
                        {
                            //Then, the MasterParentId has likely changed, meaning that the Tools_Parent_Child relationships based off of it
                            //need to be "re-linked" using the Changelog table.
                            //NOTE: This thing alone will "Remove" all of the previous Tools_Parent_Child relationships using the OLD ParentID.  These will
                            //have to be reconfigured concurrently to ensure lock-down.
                            //It will also create new Tools_Parent_Child relationships using the NEW ParentID.  Those will have to then be UPDATED so that
                            //they are associated with the proper MasterTool (new or old).
                            var toolUpdates = new List<WcfToolChangeUpdate>();
                            // An empty change update for each active tool of this master tool runs
                            // through ToolChangeUpdater so its parent-child links are rebuilt from
                            // the new template.
                            foreach (var toolId in new ToolsDb(logInfo.DbConnection, false).GetActiveIdForMasterToolId(update.Id))
                            {
                                toolUpdates.Add(new WcfToolChangeUpdate(toolId, null, null, null, null, null, null, null));
                            }

                            var refresher = new ToolChangeUpdater(toolUpdates, new EventLogInfo { DeviceLocationId = mDeviceLocationId }, mUdfCache);
                            // The nested updater runs at once on the same connection; its logs are
                            // written here, and both its logs and its own recorded events are
                            // collected.
                            refresher.ManageUpdate(logInfo);
                            var refreshLogs = refresher.LogChanges(logInfo);
                            foreach (var refreshLog in refreshLogs)
                            {
                                eventLogDb.AddEventLog(refreshLog);
                            }
                            mRecordedEvents.AddRange(refreshLogs);
                            mRecordedEvents.AddRange(refresher.RecordedEvents);
                        }
                        if (mIsServiceDb)
                        {
                            //Note - these updates need to be in this type, and require the Master Tool ID to be updated on each of the active devices
                            new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MASTER_TOOL_AFFECTED_TOOL_UPDATE, update.Id, logInfo.LogTime));
                        }
                    }
                }
                // Quantity monitors are applied only on the service database and are ignored
                // elsewhere.
                if (update.ToolQuantityMonitors != null && mIsServiceDb)
                {
                    mQtyMonitorUpdater = new ToolQuantityMonitorUpdater(update.ToolQuantityMonitors);
                    mQtyMonitorUpdater.ManageUpdate(logInfo);
                    // Pending updates for devices are created after the monitors are applied and
                    // before their logs are built.
                    mQtyMonitorUpdater.CreatePendingUpdates(logInfo);
                    var monitorLogs = mQtyMonitorUpdater.LogChanges(logInfo);
                    foreach (var monitorLog in monitorLogs)
                    {
                        eventLogDb.AddEventLog(monitorLog);
                    }
                    mRecordedEvents.AddRange(monitorLogs);
                }
                //MasterToolData
                if (update.MasterToolData != null)
                {
                    // Master tool data is stored only on the service database or on a device with
                    // its own database.
                    if (mIsServiceDb || mIsDeviceWithDb)
                    {
                        // For a new master tool, the data row is pointed at the update's id.
                        if (mPreviousItem == null)
                        {
                            update.MasterToolData.MasterToolId = update.Id;
                        }
                        var existingDataDb = masterToolDataGetter.GetByPrimaryKey(update.Id);

                        // An all-empty data record deletes the stored row instead of saving
                        // blanks; the delete runs even when no row is stored.
                        if (update.MasterToolData.AllValuesEmpty)
                        {
                            //Delete the data instead of setting all values to null.
                            masterToolDataDb.Delete(update.Id);
                        }
                        else if (existingDataDb == null)
                        {
                            masterToolDataDb.Add(update.MasterToolData);
                        }
                        else
                        {
                            masterToolDataDb.Update(update.MasterToolData);
                        }
                        if (mIsServiceDb)
                        {
                            pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MASTER_TOOL_DATA_AFFECTED_UPDATE, update.Id, timestamp));
                            // existingDataDb was read before the write, so the logger compares
                            // against the old values.
                            var newLogs = MasterToolsDataChangeLogger.LogChanges(update.MasterToolData, existingDataDb, logInfo);
                            newLogs.ForEach(log => AddEventLog(log));
                            mRecordedEvents.AddRange(newLogs);
                        }
                    }
                }
                // The master tool pending update is queued even when the update carries only child
                // collections and no MasterTool.
                if (mIsServiceDb)
                {
                    //Add Master Tool Update to queue tables - this has to be at the end so that when the device gets the
                    //updates in the correct order (since the table is an identity column)
                    pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MASTER_TOOL_AFFECTED_UPDATE, update.Id, timestamp));
                    //Have to pass the old item so that if there are changes to the tool table that are
                    //no longer reflected in the incomming WcfToolUpdate, we are still recording those changes.
                    if (update.MasterTool != null)
                    {
                        // A null mPreviousItem means the master tool was just added; the user
                        // defined field list is loaded once and reused for every update.
                        var newLogs = MasterToolChangeLogger.LogChanges(update.MasterTool, mPreviousItem, logInfo, GetUserDefinedFields(logInfo.DbConnection));
                        foreach (var newLog in newLogs)
                        {
                            AddEventLog(newLog);
                        }
                        mRecordedEvents.AddRange(newLogs);
                    }
                }
            }
        }
    }
}
