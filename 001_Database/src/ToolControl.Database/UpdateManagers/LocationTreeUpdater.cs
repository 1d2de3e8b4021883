/*
 * Swaps the whole location closure tree for the supplied rows in one transaction. It has no prior
 * state, no validation and no change logging: the info methods return empty strings, LogChanges
 * and Validate return empty lists, and RecordedEvents is never filled.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System.Data.SqlClient;
using System.Transactions;

namespace ToolControl.Database.UpdateManagers
{
    public class LocationTreeUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateLocationTree;
        private WcfLocationClosure[] mUpdate;
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationTreeUpdater(WcfLocationClosure[] update)
        {
            mUpdate = update;
        }

        public string GetUpdateType()
        {
            return "LocationTreeUpdater";
        }

        public string GetUpdateInfo()
        {
            return "";
        }

        public string GetPreviousInfo()
        {
            return "";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public List<WcfEventLog> RecordedEvents
        {
            get { return mRecordedEvents; }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // If ReplaceTree throws, Complete is never reached, and disposing the scope rolls the
            // transaction back.
            using (var tsc = new TransactionScope())
            {
                // The connection, opened outside this scope, is enlisted explicitly so the
                // commands ReplaceTree issues commit or roll back together.
                logInfo.DbConnection.EnlistTransaction(Transaction.Current);

                var itemDb = new LocationTreeDb(logInfo.DbConnection);

                // A null array makes ToList throw ArgumentNullException before any change is made.
                itemDb.ReplaceTree(mUpdate.ToList());

                tsc.Complete();
            }
        }
    }
}
