/*
 * Sends the device's default part numbers to a service in batches of up to 100 and writes the
 * service's remapping for each batch to the local database. Local rows are read on one connection
 * that is closed before any service call, and each batch's results are applied in its own
 * transaction.
 */
using System.Linq;
using System.Data.Common;
using System.Transactions;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;

namespace GuiShared.ServiceInterface
{
    public class DevicePartNumberSyncer
    {
        /// <returns>Returns a list of part/tool masters that had any sort of change.</returns>
        public List<int> SyncWithService(IDeviceService service, DbConnectionStringBuilder dbConnectionString, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            const int CHUNK_SIZE = 100;

            Common.Log.Write("About to sync part numbers to service");

            var localDefaults = new List<WcfNewToolMasterInfo>();
            using(DbConnection conn = DalFactory.GetDbConnection(dbConnectionString))
            {
                conn.Open();

                // The list combines rows already marked as defaults with masters that are assigned
                // to tools but not referenced by any default.
                localDefaults.AddRange(new WcfNewToolMasterInfoGetter(conn).FilterByLocalIdAndLocalMasterIdDefault());
                var loners = new WcfMasterToolGetter(conn, udfCache).FilterByLocalIdsNotReferencedByDefaultAndAssignedToTools();
                localDefaults.AddRange(loners.Select(mr => new WcfNewToolMasterInfo(-1, mr.PartNumber, mr.Description, mr.Id, mr.IssueBehavior, mr.IssueUnit)));
            }
            int totalParts = localDefaults.Count;
            Common.Log.Write($"Syncing {totalParts} default part numbers to service in batches of {CHUNK_SIZE}");

            List<int> masterPartIdsChanged = new List<int>();
            // Batches follow a start index; for 250 parts the service gets items 0–99, 100–199 and
            // 200–249. With zero parts no call is made and an empty list is returned.
            for(int startingIdx = 0; startingIdx < totalParts; startingIdx += CHUNK_SIZE)
            {
                var results = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => service.SyncDevicePartNumbers(localDefaults.Skip(startingIdx).Take(CHUNK_SIZE).ToList()));
                // Each batch is committed separately, so a failure in a later batch leaves earlier
                // batches' remapping in place.
                using(var scope = new TransactionScope())
                {
                    using(DbConnection conn = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        conn.Open();
                        new DevicePartNumberSyncDb(conn, deviceLocationId, udfCache).RemapDevicePartNumbers(results);
                    }
                    scope.Complete();
                }
                masterPartIdsChanged.AddRange(results.Select(r => r.DeviceDefaultTool.MasterIdDefault));
                masterPartIdsChanged.AddRange(results.Select(r => r.MasterToolUpdate.Id));
            }

            Common.Log.Write($"Done syncing part numbers to service");
            // Both the default master id and the updated master id of each result are collected,
            // and duplicates across batches are removed.
            return masterPartIdsChanged.Distinct().ToList();
        }
    }
}
