/*
 * Applies a batch of tool change updates to the database, one tool per update, and gathers the
 * event logs and pending-update flags that result. ManageUpdate reads each tool's stored row,
 * keeps it in mPreviousItems (null for a new tool) and hands it with the update to a Change. The
 * Change applies the tool record first, then quantity, issue, statuses, maintenance, kit, pocket
 * and compartment, always in that order. Each step appends its logs to the owner's mLogs and may
 * write pending updates, which also collect in ResultingPendingUpdates. LogChanges only has
 * content after ManageUpdate.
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
    /// A device's transaction on its tools: the tool record (add, change, deactivate), issue and return, statuses, maintenance,
    /// quantity, kit, pocket and compartment. The device's pending updates tell the service what changed; the event logs are
    /// gathered as the changes are made
    /// </summary>
    public class ToolChangeUpdater : IDbUpdateManager
    {
        private readonly List<WcfToolChangeUpdate> mUpdates;
        /// <summary>
        /// Caller values that take precedence when set: CurrentEmployeeId over the LogInfo
        /// employee, and a positive DeviceLocationId or DeviceParentLocationId over values worked
        /// out from the tool. A null argument becomes an empty EventLogInfo, so its members are
        /// read without null checks.
        /// </summary>
        private readonly EventLogInfo mEventLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// One entry per processed update, in update order, null where the tool did not exist yet;
        /// GetPreviousInfo prints "(New)" for those.
        /// </summary>
        private readonly List<WcfTool> mPreviousItems = new List<WcfTool>();
        /// <summary>
        /// Filled by every Change during ManageUpdate; LogChanges returns it.
        /// </summary>
        private readonly List<WcfEventLog> mLogs = new List<WcfEventLog>();

        public ToolChangeUpdater(List<WcfToolChangeUpdate> updates, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider udfCache)
        {
            mUpdates = updates;
            mEventLogInfo = eventLogInfo ?? new EventLogInfo();
            mUdfCache = udfCache;
        }

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DbToolsUpdate;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        /// <summary>
        /// Every pending update written during ManageUpdate, in the order written. Apply also reads
        /// it to decide whether a tool still needs a Tools flag.
        /// </summary>
        public List<WcfPendingUpdate> ResultingPendingUpdates { get; } = new List<WcfPendingUpdate>();

        public string GetUpdateType()
        {
            return nameof(ToolChangeUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdates == null ? "(Empty)" : string.Join("\n", mUpdates.Select(u => u.LogInfo()));
        }

        public string GetPreviousInfo()
        {
            return mPreviousItems.Count == 0 ? "(Empty)" : string.Join("\n", mPreviousItems.Select(t => t?.LogInfo() ?? "(New)"));
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return mUpdates.Validate(logInfo.DbConnection, mUdfCache);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // The generated logs come first, then the logs each update carried with it; a null
            // ExtraEventLogs array counts as none.
            return mLogs.Concat(mUpdates.SelectMany(u => u.ExtraEventLogs ?? new WcfEventLog[0])).ToList();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
            foreach (var update in mUpdates)
            {
                // Read on each pass before that update's writes, so it is the state before this
                // update. A second update with the same id sees what the first one wrote.
                var previous = toolGetter.GetByPrimaryKey(update.Id);
                mPreviousItems.Add(previous);
                var change = new Change(this, logInfo, update, previous);
                change.Apply();
            }
        }

        /// <summary>
        /// One WcfToolChangeUpdate applied to the database
        /// </summary>
        private class Change
        {
            private readonly ToolChangeUpdater mOwner;
            private readonly LogInfo mLogInfo;
            private readonly WcfToolChangeUpdate mUpdate;
            private readonly WcfTool mPrevious;
            private readonly ToolsDb mToolsDb;
            /// <summary>
            /// Starts as the stored row and is replaced by the incoming record in ApplyToolRecord
            /// or AddNewTool; every later step takes the tool id, locations and quantity from it.
            /// </summary>
            private WcfTool mTool;
            /// <summary>
            /// Set in Apply once the tool record is written, and used by every log built after
            /// that.
            /// </summary>
            private int mParentLocationId;

            public Change(ToolChangeUpdater owner, LogInfo logInfo, WcfToolChangeUpdate update, WcfTool previous)
            {
                mOwner = owner;
                mLogInfo = logInfo;
                mUpdate = update;
                mPrevious = previous;
                mTool = previous;
                mToolsDb = new ToolsDb(logInfo.DbConnection, false);
            }

            /// <summary>
            /// The employee from EventLogInfo wins when it is set; otherwise the one from LogInfo
            /// is used.
            /// </summary>
            private int EmployeeId => mOwner.mEventLogInfo.CurrentEmployeeId ?? mLogInfo.EmployeeId;

            private DateTime Time => mLogInfo.LogTime;

            /// <summary>
            /// Example: with an EventLogInfo DeviceLocationId of 0 and a tool at device location
            /// 12, the result is 12; with an override of 30 it is 30.
            /// </summary>
            private int DeviceLocationId => mOwner.mEventLogInfo.DeviceLocationId > 0 ? mOwner.mEventLogInfo.DeviceLocationId : mTool.DeviceLocationID;

            public void Apply()
            {
                // The record goes first because AddNewTool assigns the id and sets mTool, and
                // every later step depends on both.
                bool changedRecord = ApplyToolRecord();
                // The parent location can only be worked out once mTool is set, since for a new
                // tool it was null before. So the record logs are built just after this line, from
                // the closures ApplyToolRecord left in mRecordLogs.
                mParentLocationId = mOwner.mEventLogInfo.DeviceParentLocationId > 0
                    ? mOwner.mEventLogInfo.DeviceParentLocationId
                    : new LocationTreeDb(mLogInfo.DbConnection).GetParentLocationLoggingForLocationId(mTool.DeviceLocationID);
                mOwner.mLogs.AddRange(mRecordLogs.Select(build => build()));

                // The |= keeps the flag true once any step has changed the tool row. Quantity and
                // pocket are written to that row too.
                changedRecord |= ApplyQuantity();
                if (mUpdate.IssuedToolChange != null)
                {
                    ApplyIssue(mUpdate.IssuedToolChange);
                    // Issue, status, maintenance and kit steps each write their flag whenever that
                    // part of the update is present, even if the step changed nothing; for
                    // example, removing a status the tool does not have still flags
                    // FlagToolStatus.
                    Pending(PendingUpdateTypes.FlagIssuedTool);
                }
                if (mUpdate.ToolStatusChanges?.Length > 0)
                {
                    ApplyStatuses();
                    Pending(PendingUpdateTypes.FlagToolStatus);
                }
                if (mUpdate.ToolMaintenanceChanges?.Length > 0)
                {
                    ApplyMaintenance();
                    Pending(PendingUpdateTypes.FlagMaintenance);
                }
                if (mUpdate.KitTools != null)
                {
                    ApplyKit();
                    Pending(PendingUpdateTypes.FlagToolParentChild);
                }
                changedRecord |= ApplyPocket();
                if (mUpdate.CompartmentNumberUpdate != null)
                {
                    ApplyCompartment(mUpdate.CompartmentNumberUpdate.Value);
                }
                // A Tools flag goes out when the row changed, or when no flag at all exists yet
                // for this tool in the batch. An update whose only content is a compartment the
                // tool already sits in still gives the device a Tools flag.
                if (changedRecord || !mOwner.ResultingPendingUpdates.Any(p => p.ToolId == mTool.ID))
                {
                    Pending(PendingUpdateTypes.Tools);
                }
            }

            /// <summary>
            /// Deferred log builders: each one reads mParentLocationId, which is only known after
            /// the record is applied, so Apply runs them afterwards.
            /// </summary>
            private readonly List<Func<WcfEventLog>> mRecordLogs = new List<Func<WcfEventLog>>();

            private bool ApplyToolRecord()
            {
                var newTool = mUpdate.ToolChange;
                // The device may send only master info for a tool that does not exist yet; a
                // record is then built from that info, the device location and the update's id.
                if (newTool == null && mPrevious == null && mUpdate.NewToolMasterInfo != null)
                {
                    newTool = new WcfTool(mUpdate.NewToolMasterInfo.MasterIdDefault, mUpdate.NewToolMasterInfo.Id, mOwner.mEventLogInfo.DeviceLocationId,
                        mOwner.mEventLogInfo.DeviceLocationId, null, mUpdate.Id);
                }
                // With no record and no master info the tool row is left alone, and later steps
                // work on the stored tool.
                if (newTool == null)
                {
                    return false;
                }
                if (mPrevious == null)
                {
                    AddNewTool(newTool);
                    mRecordLogs.Add(() => ToolLogBuilder.Added(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId));
                    return true;
                }
                mTool = newTool;
                // Deactivation skips the normal row update and the per-property logs; its only
                // record log is Deactivated.
                if (!mPrevious.Deactivated && newTool.Deactivated)
                {
                    Deactivate();
                    mRecordLogs.Add(() => ToolLogBuilder.Deactivated(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId));
                    return true;
                }
                mToolsDb.Update(newTool);
                // A new master tool, or a reactivation, replaces the tool's maintenance with the
                // master's schedule. Any maintenance set on the tool itself is dropped.
                if (mPrevious.MasterToolID != newTool.MasterToolID || (mPrevious.Deactivated && !newTool.Deactivated))
                {
                    ResetMaintenanceToMasterTool();
                }
                if (mPrevious.Deactivated && !newTool.Deactivated)
                {
                    mRecordLogs.Add(() => ToolLogBuilder.Reactivated(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId));
                }
                // Deactivated and PocketID differences are filtered out because deactivation is
                // logged above and the pocket is logged by ApplyPocket. This relies on each
                // difference starting with the property name and a colon. Each remaining
                // difference gives one Changed log.
                foreach (var difference in PropertyChanges.Between(mPrevious, newTool).Where(d => !d.StartsWith(nameof(WcfTool.Deactivated) + ":") && !d.StartsWith(nameof(WcfTool.PocketID) + ":")))
                {
                    mRecordLogs.Add(() => ToolLogBuilder.Changed(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId, difference));
                }
                return true;
            }

            private void AddNewTool(WcfTool newTool)
            {
                var connection = mLogInfo.DbConnection;
                var masterInfo = mUpdate.NewToolMasterInfo;
                // Master data is created only as needed. A missing default tool is added, and
                // before it the master tool if that is missing too, so the default tool has its
                // master row.
                if (masterInfo != null && new WcfDefaultToolGetter(connection).GetByPrimaryKey(masterInfo.Id) == null)
                {
                    if (new WcfMasterToolGetter(connection, mOwner.mUdfCache).GetByPrimaryKey(masterInfo.MasterIdDefault) == null)
                    {
                        new MasterToolDb(connection, false, mOwner.mUdfCache).Add(new WcfMasterTool
                        {
                            Id = masterInfo.MasterIdDefault, PartNumber = masterInfo.PartNumber, Description = masterInfo.Description,
                            IssueBehavior = masterInfo.IssueBehavior, IssueUnit = masterInfo.UnitsId
                        });
                    }
                    new DefaultToolDb(connection, false).Add(masterInfo);
                }
                // An id of zero or less means the device sent no id, so the next free local id is
                // taken.
                if (newTool.ID <= 0)
                {
                    newTool.ID = new WcfToolGetter(connection).GetNextAvailableLocalId();
                }
                // Written back so the update carries the id the tool was stored under.
                mUpdate.Id = newTool.ID;
                mTool = newTool;
                mToolsDb.Add(newTool);
                // Runs after Add because the maintenance rows are keyed on the tool id assigned
                // above.
                ResetMaintenanceToMasterTool();
            }

            private void Deactivate()
            {
                var connection = mLogInfo.DbConnection;
                // Dependent rows go before the tool row: maintenance, statuses, the issue record,
                // the compartment slot and the kit.
                new ToolMaintenanceDb(connection).DeleteAllForToolId(mTool.ID);
                new ToolStatusDb(connection).DeleteAllForToolId(mTool.ID);
                new IssuedToolDb(connection).Delete(mTool.ID);
                new CompartmentDb(connection, false, true).RemoveToolFromCompartment(mTool.ID);
                // The same call ApplyKit makes before it writes a kit's children.
                new ToolsParentChildDb(connection).Add(new WcfToolsParentChild(mTool.ID, -1, null, null));
                // Cleared on mTool before it is passed to Deactivate.
                mTool.PocketID = null;
                mToolsDb.Deactivate(mTool);
            }

            private void ResetMaintenanceToMasterTool()
            {
                var maintenanceDb = new ToolMaintenanceDb(mLogInfo.DbConnection);
                maintenanceDb.DeleteAllForToolId(mTool.ID);
                foreach (var masterMaintenance in new MasterMaintenanceDb(mLogInfo.DbConnection, false).GetListForMasterToolId(mTool.MasterToolID))
                {
                    maintenanceDb.Add(masterMaintenance.ConvertToNewToolMaintenance(mTool.ID));
                }
            }

            private bool ApplyQuantity()
            {
                // No quantity, or the quantity the tool already has, means no write and no log,
                // and the step reports no change.
                if (mUpdate.QuantityChange == null || mUpdate.QuantityChange == mTool.Quantity)
                {
                    return false;
                }
                // Logged before the assignment so that the old quantity is still in
                // mTool.Quantity.
                mOwner.mLogs.Add(ToolLogBuilder.QuantityChanged(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId, mTool.Quantity, mUpdate.QuantityChange.Value));
                mTool.Quantity = mUpdate.QuantityChange.Value;
                mToolsDb.UpdateQuantity(mTool.ID, mTool.Quantity);
                return true;
            }

            /// <summary>
            /// Issues and returns move the issued quantity; the record goes when nothing stays issued. A consumable is used up
            /// when issued, so it keeps no record
            /// </summary>
            private void ApplyIssue(WcfIssuedToolUpdate change)
            {
                var issuedToolDb = new IssuedToolDb(mLogInfo.DbConnection);
                var existing = issuedToolDb.GetById(mTool.ID);
                var behavior = new WcfMasterToolGetter(mLogInfo.DbConnection, mOwner.mUdfCache).GetByPrimaryKey(mTool.MasterToolID).IssueBehavior;
                // The issue record the device sent comes first, then the stored one, then a new
                // one with the change's employee and this update's time.
                var requested = change.IssuedTool ?? existing ?? new WcfIssuedTool { EmployeeId = change.EmployeeId, IssuedTime = Time };
                var issued = requested.Copy();
                issued.ToolId = mTool.ID;
                // A positive LoggingToolId is kept; otherwise it falls back to the tool's own id.
                issued.LoggingToolId = requested.LoggingToolId > 0 ? requested.LoggingToolId : mTool.ID;
                issued.IssueBehavior = behavior;
                // Example: stored 3, issue 0, return 3 gives 0 and the record is deleted; no
                // stored record and issue 2 gives 2 and a record is added. A consumable is deleted
                // even when the total is positive.
                issued.Quantity = (existing?.Quantity ?? 0) + change.QuantityToIssue - change.QuantityToReturn;

                if (issued.Quantity <= 0 || behavior == IssueBehavior.Consumable)
                {
                    issuedToolDb.Delete(mTool.ID);
                }
                else if (existing == null)
                {
                    issuedToolDb.Add(issued);
                }
                else
                {
                    issuedToolDb.Update(issued);
                }

                if (change.QuantityToIssue > 0)
                {
                    mOwner.mLogs.Add(ToolLogBuilder.Issued(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId, issued, change.QuantityToIssue));
                }
                if (change.QuantityToReturn > 0)
                {
                    // A return is logged against the stored record when there is one, so the log
                    // shows it as it was before the return.
                    mOwner.mLogs.Add(ToolLogBuilder.Returned(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId, existing ?? issued, change.QuantityToReturn));
                }
            }

            private void ApplyStatuses()
            {
                var statusDb = new ToolStatusDb(mLogInfo.DbConnection);
                var statusGetter = new WcfToolStatusGetter(mLogInfo.DbConnection);
                foreach (var statusChange in mUpdate.ToolStatusChanges)
                {
                    var status = statusChange.ToolStatus;
                    status.ToolID = mTool.ID;
                    // Looked up per status id, so a tool can hold several statuses but only one of
                    // each.
                    var existing = statusGetter.GetByToolIdAndStatusId(mTool.ID, status.StatusID);
                    if (statusChange.IsRemoving)
                    {
                        // Removing a status the tool does not hold does nothing and logs nothing.
                        if (existing != null)
                        {
                            statusDb.Delete(existing);
                            mOwner.mLogs.Add(ToolStatusLogBuilder.Removed(null, statusChange.EmployeeId ?? EmployeeId, mTool.ID, mTool.HomeLocationID, existing.Info,
                                status.StatusID, EventInfo, Time));
                        }
                        continue;
                    }
                    // The status's own employee is kept; otherwise the change's employee is used.
                    status.EmployeeID = status.EmployeeID ?? statusChange.EmployeeId;
                    if (existing != null)
                    {
                        // Replaced by a delete then an add, rather than an update in place.
                        statusDb.Delete(existing);
                    }
                    statusDb.Add(status);
                    // Logs only a new status or changed Info; sending the same status again
                    // rewrites the row without a log.
                    if (existing == null || existing.Info != status.Info)
                    {
                        mOwner.mLogs.Add(ToolStatusLogBuilder.Added(null, statusChange.EmployeeId ?? EmployeeId, mTool.ID, mTool.HomeLocationID, status.Info,
                            status.StatusID, EventInfo, Time));
                    }
                }
            }

            /// <summary>
            /// A new object on each read, carrying this change's device location and parent
            /// location.
            /// </summary>
            private EventLogInfo EventInfo => new EventLogInfo { DeviceLocationId = DeviceLocationId, DeviceParentLocationId = mParentLocationId };

            private void ApplyMaintenance()
            {
                var maintenanceDb = new ToolMaintenanceDb(mLogInfo.DbConnection);
                foreach (var maintenance in mUpdate.ToolMaintenanceChanges)
                {
                    // Each maintenance change is written under this tool's id and logged, without
                    // comparing it to the stored value.
                    maintenance.ToolId = mTool.ID;
                    maintenanceDb.Update(maintenance);
                    mOwner.mLogs.Add(ToolLogBuilder.MaintenanceChanged(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId, maintenance.MasterMaintenanceId, maintenance.DueDate));
                }
            }

            private void ApplyKit()
            {
                var kitDb = new ToolsParentChildDb(mLogInfo.DbConnection);
                // Sorted, comma-joined ids of the current children, for example "4,7".
                var before = string.Join(",", new WcfToolsParentChildGetter(mLogInfo.DbConnection).FilterByParentId(mTool.ID).Select(k => k.ChildId).OrderBy(id => id));
                kitDb.Add(new WcfToolsParentChild(mTool.ID, -1, null, null));
                // Entries with a child id of zero or less are dropped. Both lists are sorted, so a
                // different order alone does not log a change, and an empty kit gives an empty
                // string.
                var children = mUpdate.KitTools.Where(k => k.ChildId > 0).ToList();
                children.ForEach(k => k.ParentId = mTool.ID);
                kitDb.Add(children);
                var after = string.Join(",", children.Select(k => k.ChildId).OrderBy(id => id));
                if (before != after)
                {
                    mOwner.mLogs.Add(ToolLogBuilder.KitChanged(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId, before, after));
                }
            }

            private bool ApplyPocket()
            {
                if (mUpdate.PocketIdUpdate == null)
                {
                    return false;
                }
                // -1 means no pocket, so it becomes null; for example, -1 against a stored null
                // changes nothing.
                int? pocketId = mUpdate.PocketIdUpdate == -1 ? (int?)null : mUpdate.PocketIdUpdate;
                if (pocketId == mTool.PocketID)
                {
                    return false;
                }
                // The drawer of the new pocket, or null when the pocket is removed or not found.
                var drawer = pocketId.HasValue ? new WcfPocketGetter(mLogInfo.DbConnection).GetByPrimaryKey(pocketId.Value)?.Drawer : null;
                // Logged before the assignment so that the old pocket is still in mTool.PocketID.
                mOwner.mLogs.Add(ToolLogBuilder.PocketIdChanged(Time, EmployeeId, mTool.ID, mTool.PocketID, pocketId, mTool.HomeLocationID, mParentLocationId, drawer, DeviceLocationId));
                mTool.PocketID = pocketId;
                mToolsDb.UpdatePocket(mTool.ID, pocketId);
                return true;
            }

            /// <summary>
            /// Puts the tool in a compartment of its device (a compartment not known yet is made as a flex compartment)
            /// </summary>
            private void ApplyCompartment(int compartmentNumber)
            {
                var connection = mLogInfo.DbConnection;
                var getter = new WcfCompartmentGetter(connection);
                var compartmentDb = new CompartmentDb(connection, false, true);
                // Uses the tool's own device location, not the EventLogInfo value that
                // DeviceLocationId prefers.
                var deviceLocationId = mTool.DeviceLocationID;
                var previous = getter.GetByToolId(mTool.ID);
                // Already in that compartment of that device: no write, no log and no pending
                // update.
                if (previous?.CompartmentNumber == compartmentNumber && previous.LocationID == deviceLocationId)
                {
                    return;
                }
                // The tool is taken out of its current compartment first, so it is never in two at
                // once.
                compartmentDb.RemoveToolFromCompartment(mTool.ID);
                var compartment = getter.GetByDeviceLocationAndCompartmentNumber(deviceLocationId, compartmentNumber);
                if (compartment == null)
                {
                    compartmentDb.Add(new WcfCompartment(getter.GetNextAvailableLocalId(), deviceLocationId, CompartmentTypes.Flex, compartmentNumber, mTool.ID));
                }
                else
                {
                    compartment.ToolID = mTool.ID;
                    compartmentDb.Update(compartment);
                }
                mOwner.mLogs.Add(ToolLogBuilder.CompartmentChanged(Time, EmployeeId, mTool.ID, mTool.HomeLocationID, mParentLocationId, previous?.CompartmentNumber, compartmentNumber, deviceLocationId));
                // The compartment number goes in as the pending update's id.
                Pending(PendingUpdateTypes.CompartmentChange, compartmentNumber);
            }

            private void Pending(PendingUpdateTypes type, int updateId = 0)
            {
                // Written to the device's pending updates and also kept in ResultingPendingUpdates
                // for Apply's Tools check and for the caller.
                var pending = new WcfPendingUpdate(type, mTool.ID, DeviceLocationId, Time, updateId);
                new PendingUpdateDb(mLogInfo.DbConnection).UpdateForDevice(pending);
                mOwner.ResultingPendingUpdates.Add(pending);
            }
        }
    }
}
