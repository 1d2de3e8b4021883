/*
 * Links a contact to a location by adding the given id relation, first noting the contact id the
 * store currently reports for that location. No validation errors and no change-log entries are
 * produced.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class LocationContactUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationContactUpdater;

        private WcfIdRelation mUpdate;
        /// <summary>
        /// Contact id read in ManageUpdate; it is 0 before that runs, so GetPreviousInfo returns
        /// "0" then.
        /// </summary>
        private int mPreviousItem;

        public LocationContactUpdater(WcfIdRelation update)
        {
            mUpdate = update;
        }

        public string GetUpdateType()
        {
            return nameof(LocationContactUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem.ToString();
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var locationContactsDb = new LocationsContactsDb(logInfo.DbConnection);
            // Id1 is used as the location id for the lookup, and the previous id is read before
            // the new relation is added.
            mPreviousItem = locationContactsDb.GetContactIdForLocationId(mUpdate.Id1);
            locationContactsDb.Add(mUpdate);
        }
    }
}
