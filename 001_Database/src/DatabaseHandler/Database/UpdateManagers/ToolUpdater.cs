/*
 * Applies a batch of tool updates to the database, pairing each update with the tool's stored
 * state from before the change. That state comes either from the constructor or from a lookup at
 * the start of ManageUpdate, and a null previous tool marks an add. ManageUpdate then runs four
 * stages in a fixed order: it clears unique values, adds, updates or deactivates tool rows,
 * creates maintenance from master maintenance, and writes statuses, maintenances, issued-tool,
 * quantity, kit and pocket data. The later stages read the tool IDs and flags that the earlier
 * ones set on the update objects. ToolsParentChildModified reports whether any kit parent-child
 * row was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControl.Database.ChangeLogging;
using System.Data;
using System.Data.Common;
using ToolControl.Database.Update;
using System.Data.SqlClient;
using System.Data.SQLite;
using ToolControl.Database.Getters;
using ToolControl.Database.Validators;
using ToolControlSystem.Interfaces;
using ToolControl.Database.UserDefinedFields;

namespace ToolControl.Database.UpdateManagers
{
    public class ToolUpdater : IDbUpdateManager
    {
        /// <summary>
        /// Fixed for every instance of this updater.
        /// </summary>
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DbToolsUpdate;
        /// <summary>
        /// Starts empty, and this class never adds to it.
        /// </summary>
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        /// <summary>
        /// Set to true by either AddToToolsParentChild overload after it writes, and never reset to
        /// false, so it stays true for the life of the instance once any kit row is written.
        /// </summary>
        public bool ToolsParentChildModified { get; private set; }
        private readonly List<WcfToolUpdate> mUpdates;
        /// <summary>
        /// Holds the previous tools in the same order as mUpdates. It is null for the list-only
        /// constructor until ManageUpdate loads the tools, so GetPreviousInfo reports 0 before
        /// that.
        /// </summary>
        private List<WcfTool> mPreviousItems;

        /// <summary>
        /// Identity mode changes several things: how new tools are added, what LogChanges returns,
        /// whether deactivated tools still get associated updates, and which flags are passed to
        /// the Db helpers.
        /// </summary>
        private readonly bool mUseDbIdentity;
        /// <summary>
        /// Only the single-update constructor can set this. When true, every new tool in the batch
        /// is inserted deactivated and without its unique fields.
        /// </summary>
        private readonly bool mCreateNewToolDeactivated;

        //The lists' ordering should match each other so they can be paired
        private readonly List<UpdateAndPrevious> mUpdatesWithPrevious;

        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        /// <summary>
        /// Wraps the single update in a one-item list. It leaves mUpdatesWithPrevious null, so
        /// previous tools are loaded from the database in ManageUpdate.
        /// </summary>
        public ToolUpdater(WcfToolUpdate update, IUserDefinedFieldCacheProvider udfCache, bool useDbIdentity = false, bool createToolAsDeactivated = false)
            : this(new List<WcfToolUpdate> { update }, udfCache, useDbIdentity)
        {
            mCreateNewToolDeactivated = createToolAsDeactivated;
        }

        /// <summary>
        /// mUpdatesWithPrevious stays null here, so ManageUpdate will look up each previous tool by
        /// ID.
        /// </summary>
        public ToolUpdater(List<WcfToolUpdate> updates, IUserDefinedFieldCacheProvider udfCache, bool useDbIndentity = false)
        {
            mUpdates = updates;
            mUseDbIdentity = useDbIndentity;
            mUdfCache = udfCache;
        }

        /// <summary>
        /// Here the caller supplies the previous states, so no lookup is done. Identity mode
        /// defaults to true in this overload, whereas the other two default to false.
        /// </summary>
        public ToolUpdater(List<UpdateAndPrevious> updatesWithPrevious, IUserDefinedFieldCacheProvider udfCache, bool useDbIndentity = true)
        {
            mUdfCache = udfCache;
            mUpdatesWithPrevious = updatesWithPrevious;
            mUpdates = updatesWithPrevious.Select(uwp => uwp.Update).ToList();
            mUseDbIdentity = useDbIndentity;
            // The pairing comes from the caller's list order, and index i of mPreviousItems
            // matches index i of mUpdates.
            mPreviousItems = updatesWithPrevious.Select(uwp => uwp.Previous).ToList();
        }

        /// <summary>
        /// Pairs an update with the tool as it was before the update; a null Previous means the
        /// update adds a new tool.
        /// </summary>
        public class UpdateAndPrevious
        {
            public UpdateAndPrevious(WcfToolUpdate update, WcfTool previous = null)
            {
                Update = update;
                Previous = previous;
            }

            public WcfToolUpdate Update { get; }

            public WcfTool Previous { get; }
        }

        public string GetUpdateType()
        {
            return nameof(ToolUpdater);
        }

        public string GetUpdateInfo()
        {
            // Two or more updates give a count, and exactly one gives that update's LogInfo. A
            // null or empty list, or a null LogInfo, gives "(Empty)".
            return mUpdates?.Count > 1
                ? $"Number of Updates = {mUpdates.Count}"
                : mUpdates?.Count == 1
                    ? mUpdates.First().LogInfo() ?? "(Empty)"
                    : "(Empty)";
        }

        public string GetPreviousInfo()
        {
            if (mUpdates.Count > 1)
            {
                // Counts only the non-null previous tools, so adds are excluded. For example, 3
                // updates of which 1 is a new tool give "Number of previous tools / updates = 2 /
                // 3".
                int count = mPreviousItems?.Count(pt => pt != null) ?? 0;
                return $"Number of previous tools / updates = {count} / {mUpdates.Count}";
            }
            return mUpdates.Count == 1
                ? mPreviousItems?.FirstOrDefault()?.LogInfo()?? "(Empty)"
                : "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // In identity mode this method records no events and returns an empty list.
            if (mUseDbIdentity)
            {
                return new List<WcfEventLog>();
            }
            throw new NotImplementedException("to do");
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfToolUpdateValidator.Validate(mUpdates, logInfo.DbConnection, mUseDbIdentity, mUdfCache);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // Pairs from the constructor take precedence over a fresh database lookup.
            List<UpdateAndPrevious> updatesWithPrevious = mUpdatesWithPrevious ?? LoadPreviousItems(logInfo.DbConnection);

            // This runs before any tool row is written, so the clearing happens ahead of the adds
            // and updates in the same batch.
            PreClearUniqueFields(logInfo.DbConnection);

            HandleToolAddsAndUpdates(logInfo, updatesWithPrevious);
            // This must follow the add/update stage, because it reads tool IDs and master IDs
            // after the add stage has handled them and after any old maintenance has been deleted.
            CreateToolMaintenancesForToolSpecialCases(logInfo.DbConnection, updatesWithPrevious);
            HandleAssociatedToolUpdates(logInfo.DbConnection, updatesWithPrevious);
        }

        private List<UpdateAndPrevious> LoadPreviousItems(DbConnection dbConnection)
        {
            WcfToolGetter toolGetter = new WcfToolGetter(dbConnection);
            // The lookup key is Tool.ID when a Tool is present, otherwise ToolID. A tool that is
            // not found gives a null Previous, which the later stages treat as an add.
            List<UpdateAndPrevious> updatesWithPrevious = mUpdates.Select(u => new UpdateAndPrevious(u, toolGetter.GetByPrimaryKey(u.Tool?.ID ?? u.ToolID))).ToList();
            // Also fills mPreviousItems so that GetPreviousInfo can report the loaded state
            // afterwards.
            mPreviousItems = updatesWithPrevious.Select(uwp => uwp.Previous).ToList();
            return updatesWithPrevious;
        }

        private void PreClearUniqueFields(DbConnection dbConnection)
        {
            ToolsDb toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);
            foreach (WcfToolUpdate update in mUpdates)
            {
                // Updates that carry no Tool object have no unique fields to clear.
                if (update.Tool != null)
                {
                    if (update.Tool.Tag != null)
                    {
                        toolsDb.ClearTagNotAssignedToTool(update.Tool.ID, update.Tool.Tag);
                    }
                    // A single call handles CustomerID and ColorTag when at least one of them is
                    // non-null.
                    if (update.Tool.CustomerID != null || update.Tool.ColorTag != null)
                    {
                        toolsDb.ClearUniqueFieldsNotAssignedToId(update.Tool.ID, update.Tool.CustomerID, update.Tool.ColorTag);
                    }
                }
            }
        }

        /// <summary>Performs all direct db access related to tool add or tool update</summary>
        private void HandleToolAddsAndUpdates(LogInfo logInfo, List<UpdateAndPrevious> updatesWithPrevious)
        {
            var dbConnection = logInfo.DbConnection;
            var toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);
            var toolsToAdd = new List<WcfTool>();

            foreach (UpdateAndPrevious updateAndPrevious in updatesWithPrevious)
            {
                var update = updateAndPrevious.Update;
                var previous = updateAndPrevious.Previous;

                if (update.Tool != null)
                {
                    if (previous == null)
                    {
                        // handles tool add case - the one case where the DB auto-generates the key.
                        // Even in multi-part updates for tool add, the tool add part has to come first.
                        // So the update.ToolID ID propagation logic following this block will cover fields and id for those updates.

                        if (mCreateNewToolDeactivated)
                        {
                            // The Tag, CustomerID and ColorTag values are saved, nulled for the
                            // insert and then put back. The stored row holds none of them, while
                            // the in-memory tool keeps its original values for the later stages.
                            update.Tool.Deactivated = true;
                            string tag = update.Tool.Tag;
                            string customerId = update.Tool.CustomerID;
                            int? colorTag = update.Tool.ColorTag;
                            update.Tool.Tag = null;
                            update.Tool.CustomerID = null;
                            update.Tool.ColorTag = null;
                            toolsDb.Add(update.Tool);
                            update.Tool.Tag = tag;
                            update.Tool.CustomerID = customerId;
                            update.Tool.ColorTag = colorTag;
                        }
                        else if (mUseDbIdentity)
                        {
                            // In identity mode, each new tool is inserted immediately, one at a
                            // time.
                            toolsDb.Add(update.Tool);
                        }
                        else
                        {
                            // Outside identity mode, new tools are collected and inserted in a
                            // single batch after the loop.
                            toolsToAdd.Add(update.Tool);
                        }
                        
                        if (update.ToolStatuses != null)
                        {
                            // ReSharper disable once PossibleInvalidOperationException
                            foreach (WcfToolStatus toolStatus in update.ToolStatuses)
                            {
                                // Child records take whatever update.Tool.ID holds at this point.
                                // On the batched path, that is the ID the tool carried before the
                                // batch insert.
                                toolStatus.ToolID = update.Tool.ID;
                            }
                        }
                        if (update.ToolMaintenances != null)
                        {
                            // ReSharper disable once PossibleInvalidOperationException
                            foreach (WcfToolMaintenance resetMaintenance in update.ToolMaintenances)
                            {
                                resetMaintenance.ToolId = update.Tool.ID;
                            }
                        }
                        if (update.IssuedTool != null)
                        {
                            // An issued tool that logs under its own ID keeps doing so:
                            // LoggingToolId is moved along with ToolId.
                            if (update.IssuedTool.ToolId == update.IssuedTool.LoggingToolId)
                            {
                                update.IssuedTool.LoggingToolId = update.ToolID;
                            }
                            update.IssuedTool.ToolId = update.ToolID;
                        }
                    }
                    else
                    {
                        if (!previous.Deactivated && update.Tool.Deactivated)
                        {
                            // If a tool is being deactivated from in Service (not new), remove all related information

                            update.ToolMaintenances = null;
                            new ToolMaintenanceDb(dbConnection, false).DeleteAllForToolId(update.Tool.ID);
                            update.ToolStatuses = null;
                            new ToolStatusDb(dbConnection).DeleteAllForToolId(update.Tool.ID);

                            // The issued tool is read before it is deleted, so that its two IDs
                            // can still be compared below.
                            WcfIssuedTool phantomIssuedTool = new IssuedToolDb(dbConnection).GetById(update.Tool.ID);
                            bool shouldUpdateEventLog = false;

                            // Only an issued tool whose LoggingToolId differs from its ToolId
                            // causes the EventLog rewrite and the row delete below.
                            if (phantomIssuedTool != null && phantomIssuedTool.LoggingToolId != phantomIssuedTool.ToolId)
                            {
                                shouldUpdateEventLog = true;
                            }

                            update.IssuedTool = null;
                            new IssuedToolDb(dbConnection).Delete(update.Tool.ID);
                            
                            new CompartmentDb(dbConnection, mUseDbIdentity, !mUseDbIdentity).RemoveToolFromCompartment(update.Tool.ID);
                            update.KitTools = null;
                            // Writes a (tool ID, -1) parent-child entry, which is the same reset
                            // entry the kit handling uses, and marks ToolsParentChildModified.
                            AddToToolsParentChild(new ToolsParentChildDb(dbConnection), new WcfToolsParentChild(update.Tool.ID, -1, null, null));

                            if (mUseDbIdentity)
                            {
                                new PendingUpdateDb(dbConnection).DeleteAllForToolId(update.Tool.ID);
                                new ToolsInProcessDb(dbConnection).DeleteByToolId(update.Tool.ID);
                                // The current log time is passed as the completion time for this
                                // tool's active processes.
                                new ToolProcessHistoryDb(dbConnection).UpdateCompletionTimeByToolIdForActiveProcesses(update.Tool.ID, logInfo.LogTime);
                            }

                            if (shouldUpdateEventLog)
                            {
                                // Note at this point the tool is deactivated in memory but not in the DB.

                                // Regarding queries that use the "ToolID" column - Since this is a deactivating, the system
                                // is still referring to the NEW tool by its old ID. Only in a tool manager manual edit can the
                                // tool ID be changed.

                                using (DbCommand dbCommand = DalFactory.GetDbCommand("UPDATE EventLog SET ToolID = @parentToolID WHERE ToolID = @phantomToolID", dbConnection))
                                {
                                    dbCommand.Parameters.Add(DalFactory.GetDbParameter("@parentToolID", SqlDbType.Int, phantomIssuedTool.LoggingToolId));
                                    dbCommand.Parameters.Add(DalFactory.GetDbParameter("@phantomToolID", SqlDbType.Int, phantomIssuedTool.ToolId));
                                    // Moves every EventLog row from the phantom ID onto its
                                    // logging tool's ID before the phantom tool row is deleted.
                                    dbCommand.ExecuteNonQuery();
                                }

                                toolsDb.Delete(update.Tool.ID); // needed to remove any duplicate tag or other unique property tool
                            }
                            else
                            {
                                // Without a phantom link, the tool row stays in place and is only
                                // deactivated.
                                toolsDb.Deactivate(update.Tool);
                            }
                        }
                        else
                        {
                            // This covers reactivation as well as ordinary edits, since only
                            // active-to-deactivated takes the branch above.
                            toolsDb.Update(update.Tool);
                            if (previous.MasterToolID != update.Tool.MasterToolID)
                            {
                                //The changed master tool on this tool will be used for new maintenance records to be created later

                                //Any maintenance on this tool MUST be deleted because maintenance would not exist for the new master tool
                                new ToolMaintenanceDb(dbConnection, false).DeleteAllForToolId(update.Tool.ID);
                            }
                        }
                    }
                }
            }

            //Add in batches
            if (toolsToAdd.Count > 0)
            {
                // Only the non-identity, non-deactivated adds end up here; an empty list causes no
                // database call.
                toolsDb.Add(toolsToAdd);
            }
        }

        /// <summary>
        /// Creates the ToolMaintenance for new tools and when updated tool's master tool id has changed.
        /// </summary>
        private void CreateToolMaintenancesForToolSpecialCases(DbConnection dbConnection, List<UpdateAndPrevious> updatesWithPrevious)
        {
            foreach (UpdateAndPrevious updateAndPrevious in updatesWithPrevious)
            {
                var update = updateAndPrevious.Update;
                WcfTool previous = updateAndPrevious.Previous;
                // Maintenance is created for an active tool whose previous state is missing or
                // deactivated, and also when the master tool ID changes. For example, a new tool
                // (previous null, Deactivated false) gets maintenance, while an edit with the same
                // master ID and both states active is skipped. An update with no Tool always fails
                // both tests, so update.Tool is non-null below.
                if (!(update.Tool?.Deactivated == false && (previous?.Deactivated ?? true))
                    && !(update.Tool != null && previous != null && update.Tool.MasterToolID != previous.MasterToolID))
                {
                    //Don't add any maintenance when the update is deactivating a tool, or nothing changed
                    continue;
                }

                //For all master maintenance, create new tool maintenance for this tool
                MasterMaintenanceDb masterMaintenanceDb = new MasterMaintenanceDb(dbConnection, mUseDbIdentity);
                foreach (WcfMasterMaintenance masterMaintenance in masterMaintenanceDb.GetListForMasterToolId(update.Tool.MasterToolID))
                {
                    // Each master maintenance record is converted into a tool maintenance record
                    // for this tool ID and inserted.
                    WcfToolMaintenance toolMaintenance = masterMaintenance.ConvertToNewToolMaintenance(update.Tool.ID);
                    new ToolMaintenanceDb(dbConnection, false).Add(toolMaintenance);
                }
            }
        }

        /// <summary>Stores using ToolStatusDb, ToolMaintenanceDb, IssuedToolDb, and ToolsDb</summary>
        private void HandleAssociatedToolUpdates(DbConnection dbConnection, List<UpdateAndPrevious> updatesWithPrevious)
        {
            var toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);
            foreach (UpdateAndPrevious updateAndPrevious in updatesWithPrevious)
            {
                var update = updateAndPrevious.Update;
                WcfTool previous = updateAndPrevious.Previous;
                // The ID comes from Tool when present, so that updates without a Tool object still
                // have a target.
                int toolId = update.Tool?.ID ?? update.ToolID;
                // The deactivated state is taken from update.Tool, then from previous, and
                // defaults to true, so that case is skipped. For example, with no Tool and no
                // previous outside identity mode, nothing below runs; in identity mode, the
                // section always runs.
                if (!(update.Tool?.Deactivated ?? previous?.Deactivated ?? true) || mUseDbIdentity)
                {
                    //Don't handle the logic if the tool status was updated to deactivate the tool.
                    //(leave the history / associated maintenance, issued tool, etc.)
                    //If false - Then NOT safe to assume that what was found matched the original tool

                    //Tool status
                    if (update.ToolStatuses != null)
                    {
                        ToolStatusDb toolStatusDb = new ToolStatusDb(dbConnection);
                        // Statuses are replaced wholesale: an empty list removes them all, while
                        // null leaves them untouched.
                        toolStatusDb.DeleteAllForToolId(toolId);

                        foreach (WcfToolStatus toolStatus in update.ToolStatuses)
                        {
                            toolStatusDb.Add(toolStatus);
                        }
                    }

                    //Tool Maintenance
                    if (update.ToolMaintenances != null)
                    {
                        ToolMaintenanceDb toolMaintenanceDb = new ToolMaintenanceDb(dbConnection, true);
                        //Reset value for provided IDs - required part of the spec, no double-check required.
                        foreach (WcfToolMaintenance resetMaintenance in update.ToolMaintenances)
                        {
                            // Each maintenance record is updated individually by its own ID; none
                            // are added or deleted here.
                            toolMaintenanceDb.Update(resetMaintenance);
                        }
                    }

                    // Issued Tool
                    if (update.UpdateIssuedTool)
                    {
                        IssuedToolDb issuedToolDb = new IssuedToolDb(dbConnection);

                        if (update.IssuedTool == null)
                        {
                            // The UpdateIssuedTool bool, combined with IssuedTool == null, is an intentional
                            //  call to delete the IssuedTool, if it exists
                            issuedToolDb.Delete(toolId);
                        }
                        else if (issuedToolDb.GetById(toolId) == null)
                        {
                            // Add it if there isn't an existing DB copy
                            issuedToolDb.Add(update.IssuedTool);
                        }
                        else
                        {
                            issuedToolDb.Update(update.IssuedTool);
                        }
                    }
                    //Quantity update
                    if (update.QuantityUpdate != null)
                    {
                        toolsDb.UpdateQuantity(toolId, update.QuantityUpdate.Value);
                    }
                    if (update.KitTools != null)
                    {
                        //Kit tools are pre-initialized to reset children's parent id to -1

                        ToolsParentChildDb toolsParentChildDb = new ToolsParentChildDb(dbConnection);
                        // The reset entry is written first, and then the new children are written
                        // under this tool.
                        AddToToolsParentChild(toolsParentChildDb, new WcfToolsParentChild(toolId, -1, null, null));
                        foreach (WcfToolsParentChild toolParentChild in update.KitTools)
                        {
                            // Every kit entry's ParentId is overwritten with this tool's ID,
                            // whatever the caller set.
                            toolParentChild.ParentId = toolId;
                        }
                        AddToToolsParentChild(toolsParentChildDb, update.KitTools.ToList());
                    }
                    if (update.PocketIdUpdate != null)
                    {
                        // A value of -1 is replaced by the default of the nullable type, which is
                        // null, before being passed to UpdatePocket.
                        toolsDb.UpdatePocket(toolId, update.PocketIdUpdate == -1 ? default : update.PocketIdUpdate);
                    }
                }
            }
        }

        private void AddToToolsParentChild(ToolsParentChildDb tpcDb, WcfToolsParentChild item)
        {
            tpcDb.Add(item);
            ToolsParentChildModified = true;
        }

        private void AddToToolsParentChild(ToolsParentChildDb tpcDb, List<WcfToolsParentChild> items)
        {
            tpcDb.Add(items);
            ToolsParentChildModified = true;
        }
    }
}
