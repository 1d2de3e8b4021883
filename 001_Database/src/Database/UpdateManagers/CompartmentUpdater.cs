/*
 * Applies a batch of compartment updates to the compartment table in service mode, device mode or
 * neither, depending on the constructor. Each update is matched to the stored compartment with the
 * same location and compartment number, then deleted, added or updated. The matched rows are kept
 * so that LogChanges, called afterward, can compare old and new. In service mode, tools-in-process
 * records are adjusted when a compartment disappears or stops supporting them, and a single
 * clearing delete wipes the whole location. In device mode, new compartments get a local id and a
 * pending update is queued per compartment.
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
using Common;

namespace ToolControl.Database.UpdateManagers
{
    public class CompartmentUpdater : IDbUpdateManager
    {
        private readonly bool mIsServiceDb;
        private readonly bool mIsDeviceDb;
        private readonly EventLogInfo mEventLogInfo;

        private readonly List<WcfCompartmentUpdate> mUpdate;
        private readonly List<WcfCompartment> mPreviousItem = new List<WcfCompartment>();

        /// <summary>
        /// Cache key for GetLocationParentId: the location whose parent logging id is currently
        /// held in mLocationParentId.
        /// </summary>
        private int? mPreviousLocation;
        private int? mLocationParentId;

        /// <summary>
        /// Queries LocationTreeDb only when the location differs from the previous call. For
        /// example, three updates at location 12 trigger one lookup, and the second and third reuse
        /// the cached id.
        /// </summary>
        private int GetLocationParentId(System.Data.Common.DbConnection dbConnection, WcfCompartment compartment)
        {
            if (mPreviousLocation != compartment.LocationID)
            {
                var locationTreeDb = new LocationTreeDb(dbConnection);
                mLocationParentId = locationTreeDb.GetParentLocationLoggingForLocationId(compartment.LocationID);
                mPreviousLocation = compartment.LocationID;
            }

            return mLocationParentId.Value;
        }

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalOnly | ConditionLocations.LocationTree | ConditionLocations.Compartment | ConditionLocations.Tool;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        /// <summary>
        /// Filled by ManageUpdate with the distinct, non-null tool ids from both the updates and
        /// the compartments they replace.
        /// </summary>
        public List<int> AssociatedToolIds { get; } = new List<int>();

        public CompartmentUpdater(List<WcfCompartmentUpdate> update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
            mIsDeviceDb = false;
        }

        public CompartmentUpdater(List<WcfCompartmentUpdate> update, EventLogInfo eventLogInfo)
        {
            mUpdate = update;
            mIsServiceDb = false;
            mIsDeviceDb = true;
            mEventLogInfo = eventLogInfo;
        }

        public string GetUpdateType()
        {
            return nameof(CompartmentUpdater);
        }

        public string GetUpdateInfo()
        {
            if (mUpdate != null)
            {
                return string.Join(";", mUpdate.Select(u => u.LogInfo()));
            }

            return "(Empty)";
        }

        public string GetPreviousInfo()
        {
            if (mPreviousItem != null)
            {
                return string.Join(";", mPreviousItem.Select(u => u.LogInfo()));
            }

            return "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            if (mIsServiceDb)
            {
                // Service Database doesn't change logs ... the compartment is only being logged, and that's done on ToolsInProcess update
                return new List<WcfEventLog>();
            }

            // Pairs each update with the stored compartment captured in ManageUpdate, matched by
            // compartment number and location; if there is no match, the logger receives null as
            // the previous compartment.
            return mUpdate.SelectMany(update =>
            {
                var previousCompartment = mPreviousItem.FirstOrDefault(item =>
                    item.CompartmentNumber == update.CompartmentNumber && item.LocationID == update.LocationID);
                return CompartmentChangeLogger.LogChanges(update, previousCompartment, mEventLogInfo,
                    logInfo?.LogTime);
            }).ToList();
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfCompartmentUpdateValidator.Validate(mUpdate, logInfo?.DbConnection);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var getter = new WcfCompartmentGetter(logInfo.DbConnection, null, null);
            var db = new CompartmentDb(logInfo.DbConnection, mIsServiceDb, mIsDeviceDb);
            ToolsInProcessDb toolInProcessDb = null;
            if (mIsServiceDb)
            {
                toolInProcessDb = new ToolsInProcessDb(logInfo.DbConnection);

                // Updating for a single compartment to "unassigned" is a "delete compartment" call
                if (mUpdate.Count == 1 && mUpdate[0].ClearAllPreviousItems && mUpdate[0].IsDeleting)
                {
                    // Taken only for a batch of exactly one update that both clears previous items
                    // and deletes. Tools in process are handled for the whole device location,
                    // then every compartment at that location is deleted and the per-compartment
                    // loop is skipped.
                    toolInProcessDb.UpdateForAbandonedOrChangedCompartmentEntireDevice(mUpdate[0].LocationID,
                        GetLocationParentId(logInfo.DbConnection, mUpdate[0]));
                    db.DeleteAllForLocation(mUpdate[0].LocationID);
                    return;
                }
            }

            var conflictingToolIdUpdates = new List<WcfCompartment>();
            // Starts with the requested tool ids, and the loop appends each stored compartment's
            // tool id. For example, a compartment moving from tool 7 to tool 5 contributes both 5
            // and 7 to AssociatedToolIds.
            List<int?> toolIds = mUpdate.Select(u => u.ToolID).ToList();
            foreach (var update in mUpdate)
            {
                var previousItem = getter.GetByDeviceLocationAndCompartmentNumber(update.LocationID,
                    update.CompartmentNumber);

                if (previousItem != null)
                {
                    mPreviousItem.Add(previousItem);
                }

                toolIds.Add(previousItem?.ToolID);

                if (update.IsDeleting)
                {
                    if (previousItem == null)
                    {
                        // Deleting a compartment that is not stored is only logged; it is not
                        // treated as an error.
                        Log.Write($"Ignoring request to delete non-existing item: {update.LogInfo()}");
                    }
                    else
                    {
                        if (previousItem.ID != update.ID)
                        {
                            Log.Write(Log.Type.Error,
                                $"Unexpected ID mismatch ... deleting existing: Existing={previousItem.ID}, Update={update.ID}");
                        }

                        // The stored row's ID is deleted even when it differs from the update's
                        // ID; the mismatch is only logged.
                        db.Delete(previousItem.ID);

                        if (mIsServiceDb)
                        {
                            toolInProcessDb.UpdateForAbandonedOrChangedCompartment(update.CompartmentNumber,
                                update.LocationID, GetLocationParentId(logInfo.DbConnection, update));
                        }
                    }
                }
                else if (previousItem == null)
                {
                    if (mIsDeviceDb)
                    {
                        // Generate a real ID for new compartments
                        update.ID = getter.GetNextAvailableLocalId();
                    }

                    // New compartments go through the same ToolID conflict handling as updates; in
                    // device mode their ID has just come from GetNextAvailableLocalId.
                    addOrUpdateCompartment(update, db.Add);
                }
                else
                {
                    if (previousItem.ID != update.ID)
                    {
                        Log.Write(Log.Type.Error,
                            $"Unexpected ID mismatch ... updating existing: Existing={previousItem.ID}, Update={update.ID}");
                        // The stored ID replaces the update's ID so that the write targets the
                        // existing row.
                        update.ID = previousItem.ID;
                    }

                    addOrUpdateCompartment(update, db.Update);
                    // Tools in process are released only when the type goes from supporting them
                    // to not supporting them; other type changes leave them as they are.
                    if (mIsServiceDb && previousItem.Type.SupportsToolsInProcess() && !update.Type.SupportsToolsInProcess())
                    {
                        toolInProcessDb.UpdateForAbandonedOrChangedCompartment(update.CompartmentNumber, update.LocationID,
                                        GetLocationParentId(logInfo.DbConnection, update));
                    }
                }
            }

            // for some reason device doesn't like updating the WcfCompartment directly if there is new information in the other tables
            // so clear the old information then readd it
            conflictingToolIdUpdates.ForEach(update => db.Update(update));

            // Nulls are dropped and duplicates removed, and the list is appended to rather than
            // replaced.
            AssociatedToolIds.AddRange(toolIds.Where(id => id.HasValue).Select(id => id.Value).Distinct());

            // Update pending updates if this is a device DB
            if (mIsDeviceDb)
            {
                // Queues one pending update per requested compartment, keyed by compartment number
                // and the device location from EventLogInfo, all stamped with logInfo.LogTime.
                var pendingUpdates = mUpdate.Select(update => new WcfPendingUpdate(PendingUpdateTypes.CompartmentChange, update.CompartmentNumber, logInfo.LogTime)
                {
                    LocationId = mEventLogInfo.DeviceLocationId
                }).ToList();
                var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                pendingUpdateDb.UpdateForDevice(pendingUpdates, logInfo.LogTime);
            }

            // On a DbException, the write is retried on a clone with ToolID cleared, and the
            // original is remembered in conflictingToolIdUpdates so it is written again with its
            // ToolID after the loop. The clone's ID is copied back so that a newly added row's ID
            // reaches that later write. A failure of the retry is not caught.
            void addOrUpdateCompartment(WcfCompartmentUpdate update, Action<WcfCompartment> dbChange)
            {
                // Service database will occasionally change ToolID and cause a conflict
                // NOTE - This was confirmed to be an ID conflict by the error message thrown
                try
                {
                    // try to update the compartment normally first
                    dbChange(update);
                }
                catch (System.Data.Common.DbException ex)
                {
                    Log.Write($"Probable ToolID conflict detected {ex.Message}: {update.LogInfo()}");
                    conflictingToolIdUpdates.Add(update);
                    var updateNoToolId = update.Clone();
                    updateNoToolId.ToolID = null;
                    dbChange(updateNoToolId);
                    // set the id because new ids won't have one, would be nice if AssociatedToolIds changed to not need it
                    update.ID = updateNoToolId.ID;
                }
            }
        }
    }
}
