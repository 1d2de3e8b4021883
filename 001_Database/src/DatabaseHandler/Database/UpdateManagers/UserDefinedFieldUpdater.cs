/*
 * Adds, updates or deletes one user-defined field definition together with its column.
 * ManageUpdate looks up the stored field by ID. A missing field is added and then AddColumn is
 * called, a field found with Delete set has DropColumn called before its row is deleted, and any
 * other found field is updated. A missing field with Delete set causes no change. GetPreviousInfo
 * and LogChanges read the state stored by ManageUpdate, so they give the prior field only after
 * that call.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControl.Database.Validators;
using ToolControl.Database.UserDefinedFields;

namespace ToolControl.Database.UpdateManagers
{
    public class UserDefinedFieldUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DbUserDefinedFieldsUpdate;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        private readonly WcfUserDefinedField mUpdate;
        private WcfUserDefinedField mPreviousItem;

        private readonly bool mUseDbIdentity;

        public UserDefinedFieldUpdater(WcfUserDefinedField update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(UserDefinedFieldUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            // Returns "(Empty)" before ManageUpdate has run, or when the field was new.
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // The previous item is null for an add, and also before ManageUpdate has run.
            return UserDefinedFieldChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfUserDefinedFieldValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            UserDefinedFieldDb userDefinedFieldDb = new UserDefinedFieldDb(logInfo.DbConnection, mUseDbIdentity);

            mPreviousItem = new WcfUserDefinedFieldGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.ID);

            if (mPreviousItem == null)
            {
                if (!mUpdate.Delete)
                {
                    userDefinedFieldDb.Add(mUpdate);
                    // AddColumn is called only after the definition row has been added.
                    mUpdate.AddColumn(logInfo.DbConnection);
                }
            }
            else if (mUpdate.Delete)
            {
                // DropColumn runs before the definition row is deleted.
                mUpdate.DropColumn(logInfo.DbConnection);
                userDefinedFieldDb.Delete(mUpdate);
            }
            else
            {
                // A plain update calls neither AddColumn nor DropColumn.
                userDefinedFieldDb.Update(mUpdate);
            }
        }
    }
}
