/*
 * Applies an update to an existing status type. There is no path that adds or deletes one.
 * ManageUpdate reads the stored row by id into mPreviousItem and passes both the new and the
 * previous values to UpdateSpecial. GetPreviousInfo and LogChanges therefore only see a previous
 * item after ManageUpdate has run. Validation uses the same useDbIdentity flag as the
 * StatusTypeDb.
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
    public class StatusTypeUpdater: IDbUpdateManager
    {
        /// <summary>Gets the condition location.</summary>
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.Global;

        private WcfStatusType mUpdate;
        private WcfStatusType mPreviousItem;
        private bool mUseDbIdentity;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        public StatusTypeUpdater(WcfStatusType update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "StatusTypeUpdater";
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
            return StatusTypeChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        /// <summary>
        /// Validate the updating info.
        /// Return a list of validation errors.
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfStatusTypeValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }


        public void ManageUpdate(LogInfo logInfo)
        {
            // This is built from the connection and the identity flag before the lookup, and it is
            // used only for UpdateSpecial.
            StatusTypeDb statusTypeDb = new StatusTypeDb(logInfo.DbConnection, mUseDbIdentity);
            // Get previous item.
            WcfStatusTypeGetter getter = new WcfStatusTypeGetter(logInfo.DbConnection);
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);
            // An id with no stored row throws ArgumentException instead of creating one, so
            // nothing is written.
            if (mPreviousItem == null)
                throw new ArgumentException($"Status type id {mUpdate.Id} was not retrieved from dB");
            statusTypeDb.UpdateSpecial(mUpdate, mPreviousItem);
        }
    }
}
