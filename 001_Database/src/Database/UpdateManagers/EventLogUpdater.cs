/*
 * Carries a ready-made list of event log entries through the update-manager interface. LogChanges
 * returns that same list as the changes, and ManageUpdate writes nothing itself.
 */
using System.Collections.Generic;
using System.Text;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public partial class EventLogUpdater : IDbUpdateManager
    {
        private List<WcfEventLog> mUpdate;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.EventLogUpdater;

        public EventLogUpdater(List<WcfEventLog> update)
        {
            mUpdate = update;
        }

        public EventLogUpdater(WcfEventLog update)
        {
            // A single entry is wrapped in a one-element list so every member works on a list.
            mUpdate = new List<WcfEventLog> {update};
        }

        public string GetUpdateType()
        {
            return nameof(EventLogUpdater);
        }

        public string GetUpdateInfo()
        {
            if (mUpdate != null)
            {
                var updateInfo = new StringBuilder();
                // Joins the entries one per line for the update description.
                mUpdate.ForEach(l => updateInfo.AppendLine(l.LogInfo()));
                return updateInfo.ToString();
            }
            return "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Returns the stored list itself, not a copy; it is null if the list constructor was
            // given null.
            return mUpdate;
        }

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public void ManageUpdate(LogInfo logInfo)
        {
            //Event logs are added at the end of each individual transaction
        }
    }
}
