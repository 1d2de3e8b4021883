/*
 * Applies one shift record to the database as an add, an update or a delete. The choice depends on
 * the update's Delete flag and on whether a row already exists under its id. ManageUpdate stores
 * the fetched row in mPreviousItem, which GetPreviousInfo and LogChanges read. Until ManageUpdate
 * has run, both of them see no previous item.
 */
namespace ToolControl.Database.UpdateManagers
{
    using System;
    using System.Collections.Generic;
    using ChangeLogging;
    using Database.Getters;
    using Database.Validators;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;
    using ToolControlSystem;
    using Update;

    public class ShiftUpdater: IDbUpdateManager
    {
        /// <summary>Gets the condition location.</summary>
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.Global;
        private readonly WcfShift mUpdate;
        private WcfShift mPreviousItem;
        private readonly bool mUseDbIdentity;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        public ShiftUpdater(WcfShift update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "ShiftUpdater";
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
            return ShiftChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        /// <summary>
        /// Validate the updating info.
        /// Return a list of validation errors.
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfShiftValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // With database identity the ShiftsDb is built from the whole LogInfo; otherwise it is
            // built from the connection, with the flag passed as false.
            var shiftsDb = mUseDbIdentity ? new ShiftsDb(logInfo) : new ShiftsDb(logInfo.DbConnection, mUseDbIdentity);
            // This happens only when mUseDbIdentity is false, and before the existing row is read:
            // the update's id and name go to ClearUniqueFieldsNotAssignedToId.
            if (!mUseDbIdentity)
                shiftsDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);
            // Get previous item.
            WcfShiftGetter getter = new WcfShiftGetter(logInfo.DbConnection);
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    // A delete for an id with no stored row throws under database identity but is
                    // silently skipped otherwise.
                    if (mUseDbIdentity)
                        throw new ArgumentException($"Cannot delete non-existing shift id {mUpdate.Id}");
                    // Nothing stored under this id, so the delete can be ignored.
                    return;
                }
                shiftsDb.Add(mUpdate);
            }
            else if (mUpdate.Delete)
            {
                // SwapShiftForAllEmployees runs before the row is deleted, and the events it
                // returns are kept in RecordedEvents for the caller.
                RecordedEvents.AddRange(shiftsDb.SwapShiftForAllEmployees(mUpdate.Id));
                shiftsDb.Delete(mUpdate);
            }
            else
            {
                // A shift's name is fixed once stored, so an update that renames it throws instead
                // of being written.
                if (mPreviousItem.Name != mUpdate.Name)
                    throw new ArgumentException($"Cannot change name for shift id {mUpdate.Id}");
                shiftsDb.Update(mUpdate);
            }
        }
    }
}
