/*
 * Writes one generic location record to the database by id: a new id is added, and an existing one
 * is updated as long as its name stays the same. ManageUpdate saves the row it finds before
 * writing, and GetPreviousInfo and LogChanges read that saved row, so until ManageUpdate runs they
 * treat the item as having no previous version. When the update deactivates an item that was
 * active, the item's template links are replaced with an empty set, and the events this produces
 * are kept in RecordedEvents.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class LocationGenericUpdater : IDbUpdateManager
    {
        private WcfLocationGeneric mUpdate;
        /// <summary>
        /// Set by ManageUpdate to the row stored under the update's id. It stays null before
        /// ManageUpdate runs, and also when no row exists, which marks the item as new.
        /// </summary>
        private WcfLocationGeneric mPreviousItem;
        /// <summary>
        /// Decides which path runs: when false, the unique-field clearing step runs before the
        /// lookup, and the template database is built from the connection and this flag instead of
        /// from the whole LogInfo.
        /// </summary>
        private bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateLocationGeneric;
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationGenericUpdater(WcfLocationGeneric update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "LocationGenericUpdater";
        }

        public string GetUpdateInfo()
        {
            // A null update is reported as "(Empty)" rather than throwing.
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return LocationGenericChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents
        {
            get { return mRecordedEvents; }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfLocationGenericValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var itemDb = new LocationGenericDb(logInfo.DbConnection, mUseDbIdentity);

            // Runs before GetById, so whatever it changes is already in place when the previous
            // row is read.
            if (!mUseDbIdentity)
                itemDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);

            mPreviousItem = itemDb.GetById(mUpdate.Id);

            if (mPreviousItem == null)
                itemDb.Add(mUpdate);
            else
            {
                // Ordinal string comparison, so a change in letter case alone counts as a rename
                // and throws. The throw comes before Update, so no write follows.
                if (mPreviousItem.Name != mUpdate.Name)
                    throw new ArgumentException($"Cannot change name for location generic id {mUpdate.Id}");

                itemDb.Update(mUpdate);
            }

            // Only an active-to-deactivated change qualifies. For example, previous false and
            // update true runs this block, while previous true and update true skips it, and so
            // does a new item added already deactivated.
            if (mPreviousItem != null && !mPreviousItem.Deactivated && mUpdate.Deactivated)
            {
                var templateDb = mUseDbIdentity ? new LocationTemplateDb(logInfo) : new LocationTemplateDb(logInfo.DbConnection, mUseDbIdentity);

                // An empty junction array leaves the generic linked to no templates. The events
                // returned are appended, so RecordedEvents builds up if ManageUpdate is called
                // again on the same instance.
                mRecordedEvents.AddRange(templateDb.UpdateLocationTemplatesForGeneric(mUpdate.Id, new WcfTemplateGenericJunction[0]));
            }
        }
    }
}
