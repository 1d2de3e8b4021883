/*
 * Adds, updates or deletes a location template by id, then syncs its generic links and, on delete,
 * detaches it from every location before removing the row. The row found before writing is saved
 * for GetPreviousInfo and LogChanges. The link step is shared by save and delete: a delete empties
 * Generics first, so the same call removes all links. Deleting a missing template throws under
 * database identity and is skipped silently otherwise.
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
using ToolControlSystem.EventLog.DbChange;

namespace ToolControl.Database.UpdateManagers
{
    public class LocationTemplateUpdater : IDbUpdateManager
    {
        private WcfTemplateUpdate mUpdate;
        /// <summary>
        /// Null until ManageUpdate runs, and also null when the id has no stored row.
        /// </summary>
        private WcfTemplateUpdate mPreviousItem;
        private bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateLocationTemplate;
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationTemplateUpdater(WcfTemplateUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "LocationTemplateUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return LocationTemplateChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents
        {
            get { return mRecordedEvents; }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfTemplateUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var itemDb = mUseDbIdentity ? new LocationTemplateDb(logInfo) : new LocationTemplateDb(logInfo.DbConnection, mUseDbIdentity);

            if (!mUseDbIdentity)
                itemDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);

            mPreviousItem = itemDb.GetById(mUpdate.Id);

            if (mPreviousItem == null)
            {
                // A delete request for an id with no row never reaches Add.
                if (mUpdate.Delete)
                {
                    if(mUseDbIdentity)
                    {
                        throw new ArgumentException($"Cannot delete non-existing template id {mUpdate.Id}");
                    }

                    // Returning here skips the link sync and the location clearing, so nothing is
                    // recorded.
                    return;
                }

                itemDb.Add(mUpdate);
            }
            else
            {
                if (mUpdate.Delete)
                {
                    // Replacing the links with an empty array makes the link sync below remove
                    // every link. Because it is never null here, that step always runs on delete.
                    mUpdate.Generics = new WcfTemplateGenericJunction[0];

                    if(mUseDbIdentity)
                    {
                        // Uses the stored name, because the previous row is the source of truth
                        // for a delete. No Deleted event is added here when database identity is
                        // off.
                        mRecordedEvents.Add(LocationTemplateLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Id, mPreviousItem.Name));
                    }
                }
                else
                {
                    // A rename is reported as a validation exception carrying a NameChange error
                    // on the Name field, and nothing is written.
                    if (mPreviousItem.Name != mUpdate.Name)
                        throw new ToolControlValidationException(ConditionLocations.UpdateLocationTemplate, new List<ValidationError> { new ValidationError(mUpdate.Id, ValidationErrorTypes.NameChange, FieldTypes.Name, string.Empty, null) });

                    itemDb.Update(mUpdate);
                }
            }

            // A null Generics leaves existing links untouched. For example, an update with Delete
            // false and no Generics changes only the template row.
            if (mUpdate.Generics != null)
                mRecordedEvents.AddRange(itemDb.UpdateLocationGenericsForTemplate(mUpdate.Id, mUpdate.Generics));

            if (mUpdate.Delete)
            {
                // Clear this Template from any Locations that reference it before deleting it.
                var locationDb = new LocationDb(logInfo.DbConnection, mUseDbIdentity);

                locationDb.ClearTemplateFromAllLocations(mUpdate.Id);

                // Runs last, after the links and the location references to this template have
                // been removed.
                itemDb.Delete(mUpdate);
            }
        }
    }
}
