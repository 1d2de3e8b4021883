/*
 * Applies one location change to the database and collects the event log entries that describe it.
 * Validate checks the request; ManageUpdate reads the previous location and configuration, writes
 * the location row and its related tables, and stores what it saw in fields; LogChanges later
 * reads those fields, so it gives a full result only after ManageUpdate has run. When an active
 * location is deactivated, the change spreads to its configuration, contact, notifications, linked
 * device tool, pocketed tools, scheduled reports, favorites, child locations, home locations and
 * quantity monitors. The mIsServiceDb flag selects between the service database, which writes
 * event logs and queues pending updates for active devices, and the other database, which clears
 * conflicting rows and inserts placeholder parents.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControl.Database.UpdateManagers
{
    /// <summary>
    /// One instance handles one WcfLocationUpdate; its fields carry state from ManageUpdate to
    /// LogChanges, so an instance is not meant to be reused for a second update.
    /// </summary>
    public class LocationUpdater : IDbUpdateManager
    {
        /// <summary>
        /// ManageUpdate changes this request while it runs, for example replacing Configuration or
        /// clearing LocationFavoriteIds during deactivation, so that the later steps of the same
        /// method act on the changed values.
        /// </summary>
        private readonly WcfLocationUpdate mUpdate;
        /// <summary>
        /// Null until ManageUpdate reads it, and it stays null when the location is new; LogChanges
        /// treats that null as the missing previous state of an added location.
        /// </summary>
        private WcfLocation mPreviousItem;
        private WcfConfig mPreviousConfig;

        /// <summary>
        /// Tool log entries built during deactivation; they are not written to the event log here,
        /// only merged into the list that LogChanges returns.
        /// </summary>
        private readonly List<WcfEventLog> mModifiedToolLogs = new List<WcfEventLog>();
	    /// <summary>
	    /// Only filled on the service database, both when removing favorites that point at a
	    /// deactivated location and when the favorites list is replaced.
	    /// </summary>
	    private readonly List<WcfEventLog> mModifiedLocationFavoritesLogs = new List<WcfEventLog>();
        private readonly bool mIsServiceDb;
        /// <summary>
        /// When true, the steps that clean up favorites pointing at this location, migrate home
        /// locations and move a non-leaf subtree are skipped.
        /// </summary>
        private readonly bool mIsDevice;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// Created only when the update carries quantity monitors on the service database;
        /// LogChanges adds its logs only if it exists.
        /// </summary>
        private ToolQuantityMonitorUpdater mQtyMonitorUpdater;

        /// <summary>
        /// Cached parent id used for logging; it is fetched once and reused.
        /// </summary>
        private int? mLocationParentId;
        /// <summary>
        /// The first call queries the tree and later calls return the cached value, so calls made
        /// after this method has moved children or subtrees still return the value fetched first.
        /// </summary>
        private int GetLocationParentId(DbConnection dbConnection)
        {
            if (!mLocationParentId.HasValue)
            {
                mLocationParentId = new LocationTreeDb(dbConnection).GetParentLocationLoggingForLocationId(mUpdate.Location.Id);
            }

            return mLocationParentId.Value;
        }

        /// <summary>
        /// Each call rebuilds the list from the collected tool logs; if a tool's pocket was cleared
        /// and it was also deactivated, its ID appears in two logs but only once here.
        /// </summary>
        public List<int> UpdatedToolIds
        {
            get { return mModifiedToolLogs.Select(t => t.ID).Distinct().ToList(); }
        }
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DbManagerExecution;

        /// <summary>
        /// Events that ManageUpdate has already produced, mostly written to the event log or
        /// returned by the profile and migration helpers; they are kept apart from the list
        /// LogChanges returns.
        /// </summary>
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

	    /// <summary>
	    /// The update is stored as given and not checked here; Validate does the checks, and
	    /// isDevice defaults to false.
	    /// </summary>
	    public LocationUpdater(WcfLocationUpdate update, bool isServiceDb, IUserDefinedFieldCacheProvider udfCache, bool isDevice = false)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
            mIsDevice = isDevice;
            mUdfCache = udfCache;
        }

        public string GetUpdateType()
        {
            return "LocationUpdater";
        }

        public string GetUpdateInfo()
        {
            // A null update yields "(Empty)" instead of throwing.
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        /// <summary>
        /// The result is built in this order: location changes, configuration changes, tool logs,
        /// quantity monitor logs, then favorites logs.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            int parentLocationId = GetLocationParentId(logInfo.DbConnection);

            var changes = LocationChangeLogger.LogChanges(mUpdate.Location, mPreviousItem, parentLocationId, logInfo);

            // A deactivation puts a delete configuration into the update, so its removal is logged
            // here as well.
            if (mUpdate.Configuration != null)
            {
                changes.AddRange(ConfigChangeLogger.LogChanges(mUpdate.Configuration, mPreviousConfig, logInfo, mUpdate.Location.Id, parentLocationId));
            }
            changes.AddRange(mModifiedToolLogs);

            if (mQtyMonitorUpdater != null)
            {
                changes.AddRange(mQtyMonitorUpdater.LogChanges(logInfo));
            }

		    changes.AddRange(mModifiedLocationFavoritesLogs);
            return changes;
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfLocationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb, false);
        }

        /// <summary>
        /// The order matters: conflicting rows are cleared first, the previous row is read, the row
        /// is added or updated with any deactivation cascade, and then the parent, contact,
        /// configuration, profiles, audit types, quantity monitors and favorites are applied.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo)
        {
            var locUpdDb = new LocationDb(logInfo.DbConnection, mIsServiceDb);
            var locGetter = new WcfLocationGetter(logInfo.DbConnection);
            var locTreeDb = new LocationTreeDb(logInfo.DbConnection);

            // On the non-service database the tag and unique fields are cleared for other location
            // ids before the row is written, so that the incoming values can be stored for this
            // id.
            if (!mIsServiceDb)
            {
                if (mUpdate.Location.Tag != null)
                {
                    locUpdDb.ClearTagNotAssignedToLocation(mUpdate.Location.Id, mUpdate.Location.Tag);
                }
                locUpdDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Location.Id, mUpdate.Location.CustomerId);
            }

            // Read after the clearing calls and before any write, so it holds the stored state
            // before this update; null means the location does not exist yet.
            mPreviousItem = locGetter.GetByPrimaryKey(mUpdate.Location.Id);

            if (mPreviousItem == null)
            {
                // A new location gets its row, its configuration is tied to its id, and it is
                // added to the tree with a self relation.
                locUpdDb.Add(mUpdate.Location);
                if (mUpdate.Configuration != null)
                {
                    mUpdate.Configuration.LocationId = mUpdate.Location.Id;
                }

                locTreeDb.AddSelfRelation(mUpdate.Location.Id);
            }
            else
            {
                // The cascade below runs only when an active location becomes deactivated;
                // deactivating one that is already deactivated skips it but still updates the row
                // and may still deactivate tools.
                if (mUpdate.Location.Deactivated)
                {
                    if (!mPreviousItem.Deactivated)
                    {
                        // Any configuration sent with the request is replaced by a delete marker,
                        // so the configuration step near the end deletes the stored one.
                        mUpdate.Configuration = new WcfConfig
                        {
                            LocationId = mUpdate.Location.Id,
                            Delete = true
                        };
                        // Empty lists rather than null make the profile and audit type steps near
                        // the end run and replace the stored relations with an empty set.
                        mUpdate.EmployeeProfiles = new List<WcfProfileRelation>(0);
                        mUpdate.GroupProfiles = new List<WcfProfileRelation>(0);
                        mUpdate.AuditTypeIds = new List<int>(0);
                        if (mPreviousItem.ContactId != null)
                        {
                            new LocationsContactsDb(logInfo.DbConnection).Add(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = -1 });
                        }
                        mUpdate.Location.ContactId = null;
                        // Deleted notifications are logged only on the service database, and each
                        // log is written to the event log and recorded.
                        var deletedNotifications = new NotificationsDb(logInfo.DbConnection, mIsServiceDb).DeleteForLocation(mUpdate.Location.Id, mIsServiceDb);
                        if (deletedNotifications.Count > 0 && mIsServiceDb)
                        {
                            var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                            foreach (var notification in deletedNotifications)
                            {
                                var eventLogs = NotificationChangeLogger.LogChanges(notification, null, logInfo);
                                foreach (var log in eventLogs)
                                {
                                    eventLogDb.AddEventLog(log);
                                }
                                RecordedEvents.AddRange(eventLogs);
                            }
                        }
                        // If a device is linked to this inventory location and has a tool id, that
                        // tool is deactivated through its own ToolUpdater and the device's
                        // pocketed tools are emptied.
                        var deviceLink = new WcfDeviceGetter(logInfo.DbConnection).GetByInventoryLocationId(mUpdate.Location.Id);
                        if (deviceLink != null && deviceLink.ToolId.HasValue)
                        {
                            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
                            var toolTiedToLocation = toolGetter.GetByPrimaryKey(deviceLink.ToolId.Value);
                            if (toolTiedToLocation != null)
                            {
                                toolTiedToLocation.Deactivated = true;
                                var upd = new WcfToolUpdate
                                {
                                    ToolID = toolTiedToLocation.ID,
                                    Tool = toolTiedToLocation
                                };
                                var updater = new ToolUpdater(upd, mUdfCache, mIsServiceDb);
                                updater.ManageUpdate(logInfo);
                            }

                            // The log is built before PocketID is cleared so that it still holds
                            // the old pocket; each tool is then saved through a ToolUpdater.
                            var toolsInPockets = toolGetter.FilterByDeviceLocationId(deviceLink.InventoryLocationId).Where(t => t.PocketID != null).ToList();
                            toolsInPockets.ForEach(t =>
                            {
                                mModifiedToolLogs.Add(ToolLogBuilder.PocketIdChanged(logInfo.LogTime, logInfo.EmployeeId, t.ID, t.PocketID, null, t.HomeLocationID, GetLocationParentId(logInfo.DbConnection), null, deviceLink.InventoryLocationId));
                                t.PocketID = null;
                                var upd = new WcfToolUpdate
                                {
                                    ToolID = t.ID,
                                    Tool = t
                                };
                                var updater = new ToolUpdater(upd, mUdfCache, mIsServiceDb);
                                updater.ManageUpdate(logInfo);
                            });

                            if (mIsServiceDb)
                            {
                                new ToolsInProcessDb(logInfo.DbConnection).UpdateLocationIdAndClearCompartmentByLocationId(mUpdate.Location.Id, GetLocationParentId(logInfo.DbConnection));
                            }
                        }
                        new ScheduledReportDb(logInfo.DbConnection, mIsServiceDb).DeleteForLocationId(mUpdate.Location.Id);
                        // Cleared so that the favorites step at the end of ManageUpdate does
                        // nothing; favorites of a deactivated location are handled here instead.
                        mUpdate.LocationFavoriteIds = null;
                        var prevLocFavs = new WcfLocationsFavoritesGetter(logInfo.DbConnection).GetAll(); // After clearing the Favorites Id for the update, we need to store the current favorites before we /delete/
                        // All favorite rows are loaded once and filtered in memory both ways: rows
                        // where this location is Id1 and rows where it is Id2.
                        var favoriteRowsForLocation = prevLocFavs.Where(fav => fav.Id1 == mUpdate.Location.Id).ToList();
                        var locFavsDb = new LocationsFavoritesDb(logInfo.DbConnection);
                        if (favoriteRowsForLocation.Count > 0)
                        {
                            locFavsDb.Delete(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = -1});
                        }

                        if (!mIsDevice)
                        {
                            // Rows where other locations list this one are removed; on the service
                            // database a pending update is queued for each of those locations and
                            // for this one, and a deletion log is built for each row.
                            var favoriteRowsReferencingLocation = prevLocFavs.Where(fav => fav.Id2 == mUpdate.Location.Id).ToList();
                            if (favoriteRowsReferencingLocation.Count > 0)
                            {
                                locFavsDb.Delete(new WcfIdRelation { Id1 = -1, Id2 = mUpdate.Location.Id });
                                if (mIsServiceDb)
                                {
                                    var pendUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                                    favoriteRowsReferencingLocation.ForEach(fav =>
                                        pendUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location_FavoritedLocationsChanged, fav.Id1, logInfo.LogTime))
                                    );

                                    new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location_FavoritedLocationsChanged, mUpdate.Location.Id, logInfo.LogTime));

                                    mModifiedLocationFavoritesLogs.AddRange(favoriteRowsReferencingLocation.Select(fav => LocationsFavoritesLogBuilder.Deleted(logInfo.EmployeeId, fav.Id1, locTreeDb.GetParentLocationLoggingForLocationId(fav.Id1), fav.Id2, logInfo.LogTime)));
                                }
                            }
                        }

                        // Only location types that can have children: a Location moves its
                        // children up one level, and then, unless on a device, employee and group
                        // home locations move from this location to its parent.
                        if (!mPreviousItem.LocationType.IsLeafOnly())
                        {
                            if (mPreviousItem.LocationType == LocationTypes.Location)
                            {
                                locTreeDb.MoveChildrenUpOneLevel(mUpdate.Location.Id);
                            }

                            if (!mIsDevice)
                            {
                                // The parent is looked up after the children were moved and before
                                // any parent change requested by this update is applied.
                                var newParentId = locGetter.GetByChildLocationId(mUpdate.Location.Id).Id;
                                if (mIsServiceDb)
                                {
                                    RecordedEvents.AddRange(new EmployeeDb(logInfo).MigrateEmployeeHomeLocations(mUpdate.Location.Id, newParentId));
                                    RecordedEvents.AddRange(new GroupDb(logInfo).MigrateGroupHomeLocations(mUpdate.Location.Id, newParentId));

                                    new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location_HomeLocationMigrated, 1, logInfo.LogTime));
                                }
                                else
                                {
                                    new EmployeeDb(logInfo.DbConnection, mIsServiceDb).MigrateEmployeeHomeLocations(mUpdate.Location.Id, newParentId);
                                    new GroupDb(logInfo.DbConnection, mIsServiceDb).MigrateGroupHomeLocations(mUpdate.Location.Id, newParentId);
                                }
                            }
                        }

                        // Monitors are filtered again on an exact LocationID match, marked for
                        // deletion, and put back into the update so the quantity monitor step
                        // applies them, which happens only on the service database.
                        var qtyMonitorDb = new ToolQuantityMonitorsDb(logInfo.DbConnection);
                        var toolInfoToDelete = qtyMonitorDb.GetListOfAllForLocation(mUpdate.Location.Id).Where(qm => qm.LocationID == mUpdate.Location.Id).ToList();
                        toolInfoToDelete.ForEach(qm => qm.Delete());
                        mUpdate.ToolQuantityMonitors = toolInfoToDelete.ToArray();
                    }

                    // Not tied to the active-to-deactivated change: every update with this flag
                    // and a deactivated location deactivates the tools found at the location, each
                    // through its own ToolUpdater, and logs it.
                    if (mUpdate.DeactivateToolsOfDeactivatedDevice)
                    {
                        new WcfToolGetter(logInfo.DbConnection).FilterByLocationId(mUpdate.Location.Id).ForEach(t =>
                        {
                            t.Deactivated = true;
                            var upd = new WcfToolUpdate
                            {
                                ToolID = t.ID,
                                Tool = t
                            };
                            var updater = new ToolUpdater(upd, mUdfCache, mIsServiceDb);
                            updater.ManageUpdate(logInfo);

                            mModifiedToolLogs.Add(ToolLogBuilder.Deactivated(logInfo.LogTime, logInfo.EmployeeId, t.ID, t.HomeLocationID, GetLocationParentId(logInfo.DbConnection)));
                        });
                    }
                }
                // The row is written after the cascade, so ContactId, which was set to null above,
                // is stored too.
                locUpdDb.Update(mUpdate.Location);
            }

            // A parent change is handled only when ParentId is given and differs from the current
            // parent; currParentId is null when the location has no parent yet.
            if (mUpdate.ParentId != null)
            {
                var currParent = locGetter.GetByChildLocationId(mUpdate.Location.Id);
                var currParentId = currParent?.Id;
                var newParentId = mUpdate.ParentId.Value;
                if (currParentId != newParentId)
                {
                    // A missing parent gets a placeholder on the non-service database; on the
                    // service database nothing is inserted, and a non-leaf move then fails with
                    // the "does not exist" error below.
                    if (locGetter.GetByPrimaryKey(newParentId) == null)
                    {
                        HandleMissingLocationTreeParentReference(locUpdDb, locTreeDb, newParentId);
                    }
                    bool isLeafNode = mUpdate.Location.LocationType.IsLeafOnly();
                    // For device types the linked tool's home location follows the new parent; on
                    // the service database a device without a tool id is logged as an error and
                    // the move goes on.
                    if (mUpdate.Location.LocationType.IsDevice())
                    {
                        var deviceLink = new WcfDeviceGetter(logInfo.DbConnection).GetByInventoryLocationId(mUpdate.Location.Id);
                        var toolId = deviceLink?.ToolId;
                        if (toolId != null)
                        {
                            var toolTiedToLocation = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(toolId.Value);
                            toolTiedToLocation.HomeLocationID = newParentId;
                            new ToolsDb(logInfo.DbConnection, mIsServiceDb).Update(toolTiedToLocation);
                        }
                        else if (mIsServiceDb)
                        {
                            Common.Log.Write(Common.Log.Type.ERROR, "Expected device to have tool id entry on the service and it did not");
                        }
                    }
                    // A leaf is moved alone, while other types move with their whole subtree; on a
                    // device database a non-leaf subtree is not moved here.
                    if (isLeafNode)
                    {
                        locTreeDb.MoveLeaf(mUpdate.Location.Id, newParentId);
                    }
                    else if (!mIsDevice)
                    {
                        // The checks run in this order: no cycle, parent exists, parent active,
                        // parent type allowed for the child's stored type; each failure throws
                        // after the earlier writes of this method have already run.
                        if (locTreeDb.IsNewParentCircularReference(mUpdate.Location.Id, newParentId))
                        {
                            throw new ArgumentException("Cannot create circular reference in location tree", "ParentId");
                        }

                        var parent = locGetter.GetByPrimaryKey(newParentId);
                        if (parent == null)
                        {
                            throw new ArgumentException("Requested parent id does not exist");
                        }
                        if (parent.Deactivated)
                        {
                            throw new ArgumentException("Requested parent is deactivated");
                        }

                        var current = locGetter.GetByPrimaryKey(mUpdate.Location.Id);
                        if (!current.LocationType.IsParentTypeValid(parent.LocationType))
                        {
                            throw new ArgumentException(
                                $"Requested parent type {parent.LocationType} is not valid parent for child type {current.LocationType}");
                        }

                        locTreeDb.MoveSubTree(mUpdate.Location.Id, newParentId);
                    }

                    // On the service database the move is logged as a removal from the old parent,
                    // when there was one, and an addition to the new one; each log is written and
                    // recorded.
                    if (mIsServiceDb)
                    {
                        if (!isLeafNode)
                        {
                            // Only send pending update if subtree changed.  For a leaf node will update location via pending and not need the migrated pending.
                            new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location_HomeLocationMigrated, 1, logInfo.LogTime));
                        }
                        var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                        if (currParentId != null)
                        {
                            var removeLog = LocationLogBuilder.ParentRemoved(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Location.Id, (int) currParentId);
                            RecordedEvents.Add(removeLog);
                            eventLogDb.AddEventLog(removeLog);
                        }
                        var addLog = LocationLogBuilder.ParentAdded(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Location.Id, newParentId);
                        RecordedEvents.Add(addLog);
                        eventLogDb.AddEventLog(addLog);
                    }
                }
            }

            // For a new location the previous contact counts as null, so setting a contact always
            // counts as a change.
            if (mPreviousItem?.ContactId != mUpdate.Location.ContactId)
            {
                bool create = true;
                // On the non-service database the relation is written only if the employee exists;
                // a null contact is always written, with -1 as Id2.
                if (!mIsServiceDb)
                {
                    if (mUpdate.Location.ContactId != null)
                    {
                        create = new EmployeeDb(logInfo.DbConnection, mIsServiceDb).GetById(mUpdate.Location.ContactId.Value) != null;
                    }
                }

                if (create)
                {
                    var locCtcDb = new LocationsContactsDb(logInfo.DbConnection);
                    locCtcDb.Add(new WcfIdRelation
                    {
                        Id1 = mUpdate.Location.Id,
                        Id2 = mUpdate.Location.ContactId ?? -1
                    });
                }

                if (mIsServiceDb)
                {
                    new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location_LocationContactChanged,
                                                                                                    mUpdate.Location.Id, logInfo.LogTime));
                }
            }

            // The previous configuration is captured here for LogChanges; a delete marker removes
            // the stored row, otherwise it is added when none exists or updated.
            if (mUpdate.Configuration != null)
            {
                var configDb = new ConfigDb(logInfo.DbConnection);
                mPreviousConfig = new WcfConfigGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Location.Id);
                if (mUpdate.Configuration.Delete)
                {
                    configDb.Delete(mUpdate.Location.Id);
                }
                else if (mPreviousConfig == null)
                {
                    configDb.Add(mUpdate.Configuration);
                }
                else
                {
                    configDb.Update(mUpdate.Configuration);
                }
            }

            // A null list leaves that relation untouched; on the service database each helper is
            // built from logInfo, otherwise only from the connection, and any events it returns
            // are recorded.
            if (mUpdate.EmployeeProfiles != null)
            {
                var empProfDb = mIsServiceDb ? new EmployeeLocationProfilesDb(logInfo) : new EmployeeLocationProfilesDb(logInfo.DbConnection);
                RecordedEvents.AddRange(empProfDb.UpdateEmployeeProfilesForLocation(mUpdate.Location.Id, mUpdate.EmployeeProfiles.ToArray()));
            }
            if (mUpdate.GroupProfiles != null)
            {
                var grpProfDb = mIsServiceDb ? new GroupsLocationsProfilesDb(logInfo) : new GroupsLocationsProfilesDb(logInfo.DbConnection);
                RecordedEvents.AddRange(grpProfDb.UpdateGroupProfilesForLocation(mUpdate.Location.Id, mUpdate.GroupProfiles.ToArray()));
            }
            if (mUpdate.AuditTypeIds != null)
            {
                var auditTypeDb = mIsServiceDb ? new AuditTypesLocationsDb(logInfo) : new AuditTypesLocationsDb(logInfo.DbConnection);
                RecordedEvents.AddRange(auditTypeDb.UpdateAuditTypesForLocation(mUpdate.Location.Id, mUpdate.AuditTypeIds.ToArray()));
            }

            // Quantity monitors are applied only on the service database, and their pending
            // updates are queued right after the write.
            if (mUpdate.ToolQuantityMonitors != null && mIsServiceDb)
            {
                mQtyMonitorUpdater = new ToolQuantityMonitorUpdater(mUpdate.ToolQuantityMonitors);
                mQtyMonitorUpdater.ManageUpdate(logInfo);
                mQtyMonitorUpdater.CreatePendingUpdates(logInfo);
            }

            // The stored favorites are compared with the requested ones as sets; for example
            // stored [3, 5] and requested [5, 7] delete 3, add 7 and leave 5 alone.
            if (mUpdate.LocationFavoriteIds != null)
            {
                var prevLocFavs = new WcfLocationsFavoritesGetter(logInfo.DbConnection).FilterByLocationId(mUpdate.Location.Id);
                var prevLocFavIds = prevLocFavs.Select(fav => fav.Id2).ToList();
                if (mIsServiceDb)
                {
                    var logs = LocationsFavoritesChangeLogger.LogChanges(mUpdate.LocationFavoriteIds, mUpdate.Location.Id, GetLocationParentId(logInfo.DbConnection), prevLocFavIds, logInfo);
                    mModifiedLocationFavoritesLogs.AddRange(logs);
                }
                var locFavDb = new LocationsFavoritesDb(logInfo.DbConnection);
                prevLocFavIds.Except(mUpdate.LocationFavoriteIds).ToList()
                    .ForEach(deletedFavId => locFavDb.Delete(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = deletedFavId }));
                mUpdate.LocationFavoriteIds.Except(prevLocFavIds).ToList()
                    .ForEach(addedFavId => locFavDb.Add(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = addedFavId }));
                if (mIsServiceDb)
                {
                    /*
                     * This update is a no-op for the device.  We only check it when the update comes from the service to save the device time.
                     * But we still need to ensure it gets sent down.
                     */
                    new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location_FavoritedLocationsChanged, mUpdate.Location.Id, logInfo.LogTime));
                }
            }
        }

        /// <summary>
        /// The name is "Temp" followed by the id, so 42 gives "Temp42".
        /// </summary>
        public static string GetTempLocationName(int locationId)
        {
            return $"Temp{locationId}";
        }

        /// <summary>
        /// Only on the non-service database: a placeholder Location row with the temporary name is
        /// inserted for the missing parent, and a tree relation with -1 as Id1 and the id as Id2 is
        /// added; on the service database it does nothing.
        /// </summary>
        private void HandleMissingLocationTreeParentReference(LocationDb locDb, LocationTreeDb locTreeDb, int locId)
        {
            if (!mIsServiceDb)
            {
                Common.Log.Write("Inserting temporary location for parent");
                locDb.Add(new WcfLocation( LocationTypes.Location )
                {
                    Id = locId,
                    Name = LocationUpdater.GetTempLocationName(locId)
                });
                locTreeDb.Add(new WcfIdRelation
                {
                    Id1 = -1,
                    Id2 = locId
                });
            }
        }
    }
}
