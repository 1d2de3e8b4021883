/*
 * Adds, updates or deletes one certification. It loads the stored copy first so that LogChanges
 * and GetPreviousInfo can compare it with the update, which means ManageUpdate must run before
 * either of them reports anything. A delete may first clear linked rows. A new certification must
 * carry visible custom text, and an existing one may not change that text.
 */
using System;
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
    public class CertificationUpdater : IDbUpdateManager
    {
        private readonly WcfCertification mUpdate;
        private WcfCertification mPreviousItem;
        /// <summary>
        /// When false, deleting also removes the employee and master-tool links to the
        /// certification; the flag is also passed on to CertificationDb.
        /// </summary>
        private readonly bool mUseDbIdentity;
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalOnly | ConditionLocations.Custom;

        public CertificationUpdater(WcfCertification update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(CertificationUpdater);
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
            return CertificationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents
        {
            get { return mRecordedEvents; }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfCertificationValidator.Validate(mUpdate, logInfo.DbConnection);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var certDb = new CertificationDb(logInfo.DbConnection, mUseDbIdentity);

            var getter = new WcfCertificationGetter(logInfo.DbConnection, null, null);
            // The lookup by Id runs before the delete branch, so a deleted certification's old
            // state is still available for change logging.
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);
            if (mUpdate.Delete)
            {
                if (!mUseDbIdentity)
                {
                    var empCertDb = new EmployeeCertificationsDb(logInfo.DbConnection);
                    // Link rows for the certification id are removed before the certification row
                    // itself is deleted.
                    empCertDb.DeleteAllForCertificationId(mUpdate.Id);

                    var masterToolsCertDb = new MasterTools_CertificationsDb(logInfo.DbConnection);
                    masterToolsCertDb.DeleteAllForCertificationId(mUpdate.Id);
                }

                certDb.Delete(mUpdate);
                return;
            }

            if (mPreviousItem == null)
            {
                // A null CustomText, or one for which LogActiveStrings yields no entries, rejects
                // the add with an ArgumentException.
                if (mUpdate.CustomText == null || CustomTextChangeLogger.LogActiveStrings(mUpdate.CustomText).Count == 0)
                {
                    throw new ArgumentException("No custom text was defined for new certification");
                }

                certDb.Add(mUpdate);
                return;
            }

            // This may change, but enforce that certs cannot change names for now
            if (mUpdate.CustomText != null && !mUpdate.CustomText.TextEqual(mPreviousItem.CustomText))
            {
                // Reached only when CustomText is non-null and differs from the stored text under
                // TextEqual; a null CustomText on an existing certification skips the check and
                // goes straight to Update.
                throw new ArgumentException($"Cannot change name for certification id {mUpdate.Id}");
            }

            certDb.Update(mUpdate);
        }
    }
}
