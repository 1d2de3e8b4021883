/*
 * Adds, updates or deletes one unit row. ManageUpdate looks up the stored unit by the update's ID
 * and chooses the action from whether a stored unit was found and from the update's Delete flag.
 * The stored unit is kept in mPreviousItem, so GetPreviousInfo and LogChanges show the prior state
 * only after ManageUpdate has run.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Validators;

namespace ToolControl.Database.UpdateManagers
{
    public class UnitUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DbUnitsUpdate;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        private readonly WcfUnit mUpdate;
        private WcfUnit mPreviousItem;

        private readonly bool mUseDbIdentity;

        public UnitUpdater(WcfUnit update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(UnitUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            // Returns "(Empty)" before ManageUpdate has run, or when the unit was new.
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // The previous item is null for an add, and also before ManageUpdate has run.
            return UnitChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfUnitValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            DbConnection dbConnection = logInfo.DbConnection;
            UnitDb unitDb = new UnitDb(dbConnection, mUseDbIdentity);

            // For example, an update for ID 5 with Delete set and no stored unit 5 throws in
            // identity mode and does nothing otherwise. Without Delete, the same update adds unit
            // 5.
            mPreviousItem = new WcfUnitGetter(dbConnection).GetByPrimaryKey(mUpdate.Id);

            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    if (mUseDbIdentity)
                    {
                        throw new ArgumentException($"Cannot delete non-existing unit id {mUpdate.Id}");
                    }

                    return; // for the case of non-identity, trying to delete a non-existing unit is a no-op
                }

                unitDb.Add(mUpdate);
            }
            else if (mUpdate.Delete)
            {
                // Deletion is passed the update object itself, not the stored unit.
                unitDb.Delete(mUpdate);
            }
            else
            {
                unitDb.Update(mUpdate);
            }
        }
    }
}
