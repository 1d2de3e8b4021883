/*
 * Writes one audit type to the database, as an insert when no row has its id yet and as an update
 * otherwise. ManageUpdate reads the stored row before writing and keeps it in mPreviousItem.
 * LogChanges and GetPreviousInfo compare against that earlier state, so they only have it after
 * ManageUpdate has run; before then they see null or "(Empty)". Validate checks the incoming audit
 * type on the same connection the write will use.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class AuditTypeUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.AuditTypeGuiUpdater;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        private readonly WcfAuditTypeUpdate mUpdate;
        /// <summary>
        /// Passed unchanged to AuditTypeDb on each ManageUpdate; it is false unless the caller asks
        /// otherwise.
        /// </summary>
        private readonly bool mUseDbIdentity;
        /// <summary>
        /// Null until ManageUpdate runs, and still null afterwards when the audit type was new, so
        /// the change logger then gets no previous item.
        /// </summary>
        private WcfAuditType mPreviousItem;

        public AuditTypeUpdater(WcfAuditTypeUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(AuditTypeUpdater);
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
            return AuditTypeChangeLogger.LogChanges(mUpdate.AuditType, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfAuditTypeValidator.Validate(mUpdate.AuditType, logInfo.DbConnection);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var auditTypeDb = new AuditTypeDb(logInfo.DbConnection, mUseDbIdentity);
            // The lookup has to come before the write: read afterwards, it would always find the
            // row and lose the earlier state that LogChanges compares against.
            mPreviousItem = new WcfAuditTypeGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.AuditType.Id);
            if (mPreviousItem == null)
            {
                auditTypeDb.Add(mUpdate.AuditType);
            }
            else
            {
                auditTypeDb.Update(mUpdate.AuditType);
            }
        }
    }
}
