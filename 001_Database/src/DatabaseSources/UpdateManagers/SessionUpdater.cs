/*
 * Stores a site-scoped session as an insert-only update. ManageUpdate looks the session up by
 * location and session id and adds it only when none is found, so a stored session is never
 * changed. Validation and change logging return empty lists, and the previous-item text is always
 * "(Empty)" because no prior record is kept.
 */
namespace ToolControl.Database.UpdateManagers
{
    using System.Collections.Generic;
    using ChangeLogging;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;
    using ToolControlSystem;
    using Update;
    public class SessionUpdater: IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.Site;
        private WcfSession mUpdate;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        public SessionUpdater(WcfSession update)
        {
            mUpdate = update;
        }
        public string GetUpdateType()
        {
            return "SessionUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var sessionDb = new SessionDb(logInfo.DbConnection);
            var prevSession = sessionDb.GetFromIndex(mUpdate.LocationID, mUpdate.SessionID);
            // A session already stored under the same location and session id is neither replaced
            // nor merged, and the incoming one is dropped.
            if (prevSession == null)
                sessionDb.Add(mUpdate);
        }
    }
}
