/*
 * Applies one maintenance type change to the database as an update manager. Validate checks the
 * incoming item, and ManageUpdate loads the stored row by id, then adds, updates or deletes it.
 * ManageUpdate also keeps that stored row as the previous item, so GetPreviousInfo and LogChanges
 * see it only after ManageUpdate has run. The mUseDbIdentity flag goes to both the validator and
 * the database layer.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControl.Database.Getters;

namespace ToolControl.Database.UpdateManagers
{
    public class MaintenanceTypeUpdater : IDbUpdateManager
    {
        private WcfMaintenanceType mUpdate;
        private WcfMaintenanceType mPreviousItem;
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
        /// <summary>
        /// In ManageUpdate, true makes deleting an unknown id throw, while false turns that delete
        /// into a silent no-op.
        /// </summary>
        private bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.MaintenanceType;

        public MaintenanceTypeUpdater(WcfMaintenanceType update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "MaintenanceTypeUpdater";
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
            return MaintenanceTypeChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents
        {
            get { return mRecordedEvents; }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfMaintenanceTypeValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            MaintenanceTypeDb updater = new MaintenanceTypeDb(logInfo.DbConnection, mUseDbIdentity);
            WcfMaintenanceTypeGetter getter = new WcfMaintenanceTypeGetter(logInfo.DbConnection, null, null);
            // A null result means the id is not stored yet, which selects the add path; otherwise
            // the item is updated or deleted.
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    if (mUseDbIdentity)
                    {
                        throw new ArgumentException(
                            $"Cannot delete non-existing maintenance type id {mUpdate.Id}");
                    }
                    else
                    {
                        return;
                    }
                }
                // A new type must carry custom text for which LogActiveStrings returns at least
                // one entry; null text or an empty result throws before Add.
                if (mUpdate.CustomText == null || CustomTextChangeLogger.LogActiveStrings(mUpdate.CustomText).Count == 0)
                {
                    throw new ArgumentException("No custom text was defined for new maintenance type");
                }
                updater.Add(mUpdate);

            }
            else
            {
                if (mUpdate.Delete)
                {
                    updater.Delete(mUpdate);
                }
                else
                {
                    // An update may leave CustomText null to skip this check, but any text that
                    // differs from the stored text throws, so a type's name cannot be changed
                    // here.
                    if (mUpdate.CustomText != null && !mUpdate.CustomText.TextEqual(mPreviousItem.CustomText))
                    {
                        throw new ArgumentException(
                            $"Cannot change name for maintenance type id {mUpdate.Id}");
                    }
                    updater.Update(mUpdate);
                }
            }
        }
    }
}
