using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    /// <summary>
    /// Adds, updates or deletes the token assignment of a single employee, keyed by EmployeeId.
    /// </summary>
    public class EmployeeTokenUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation => ConditionLocations.EmployeeTokenUpdater;
        public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

        private WcfEmployeeToken mUpdate;
        private WcfEmployeeToken mPreviousItem;
        private LicenseInfo mLicense;
        private List<WcfEmployeeToken> mExistingTokens;

        public EmployeeTokenUpdater(WcfEmployeeToken update, LicenseInfo license)
        {
            mUpdate = update;
            mLicense = license;
        }

        /// <summary>
        /// Returns the stored previous assignment
        /// </summary>
        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        /// <summary>
        /// Returns a summary of the update we are performing
        /// </summary>
        public string GetUpdateInfo()
        {
            return mUpdate.LogInfo();
        }

        /// <summary>
        /// Gets the type of update, used for logging
        /// </summary>
        public string GetUpdateType()
        {
            return nameof(EmployeeTokenUpdater);
        }

        /// <summary>
        /// Logs the changes made by this updater
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return EmployeeTokenChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        /// <summary>
        /// Manages the update of a single EmployeeToken assignment
        /// </summary>
        public void ManageUpdate(LogInfo logInfo)
        {
            EmployeeTokensDb tokensDb = new EmployeeTokensDb(logInfo.DbConnection);

            // If Validate has run, the previous assignment is taken from its snapshot of all
            // tokens; otherwise it is read directly.
            if (mExistingTokens == null)
            {
                mPreviousItem = tokensDb.GetByEmployeeId(mUpdate.EmployeeId);
            }
            else
            {
                mPreviousItem = mExistingTokens.FirstOrDefault(t => t.EmployeeId == mUpdate.EmployeeId);
            }
            // Deletion takes precedence over add or update. The previous item is still captured
            // above, so the change log can report what was removed.
            if (mUpdate.IsDeleted)
            {
                tokensDb.Delete(mUpdate.EmployeeId);
            }
            else if (mPreviousItem == null)
            {
                tokensDb.Add(mUpdate);
            }
            else
            {
                tokensDb.Update(mUpdate);
            }
        }

        /// <summary>
        /// Validates this update will go through
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // The snapshot is kept so that ManageUpdate can reuse it instead of querying again.
            mExistingTokens = new EmployeeTokensDb(logInfo.DbConnection).GetListOfAll();
            return WcfEmployeeTokenValidator.Validate(mUpdate, mExistingTokens, mLicense);
        }
    }
}
