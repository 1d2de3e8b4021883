/*
 * Pushes one drawer's local pocket and pallet state to the device service, then applies the pocket
 * remappings the service returns. The local data is read on a connection that is closed before the
 * service call, so no connection stays open during the remote round trip. The remappings are then
 * applied on a fresh connection inside a TransactionScope, which commits only when Complete is
 * reached.
 */
using System.Data.Common;
using System.Transactions;
using Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem.Interfaces;

namespace GuiShared.ServiceInterface
{
    public class DeviceDrawerSyncer
    {
        public void SyncWithService(IDeviceService service, DbConnectionStringBuilder dbConnectionString, int employeeId, int deviceLocationId, int drawerNumber,
            IUserDefinedFieldCacheProvider udfCache)
        {
            Log.Write($"About to sync drawer {drawerNumber} to service");
            ToolControlSystem.Wcf.WcfDeviceDrawerSyncInfo dataForService;
            using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
            {
                dbConnection.Open();
                DeviceToolSyncDb deviceToolSyncDb = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
                dataForService = deviceToolSyncDb.GetDrawerSyncInfoForService(drawerNumber, deviceLocationId);
            }

            // PalletInfo may be null, in which case 0 is logged.
            Log.Write($"Syncing {dataForService.PocketInfo.Count} pockets with {dataForService.PalletInfo?.Count ?? 0} pallet relationships to service");
            var remappings = service.SyncDeviceDrawer(dataForService, employeeId);
            Log.Write("Service returned drawer sync data, processing...");
            using (TransactionScope tx = new TransactionScope())
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();
                    DeviceToolSyncDb deviceToolSyncDb = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
                    // If RemapDevicePockets throws, Complete is never reached and the scope rolls
                    // back the remap.
                    deviceToolSyncDb.RemapDevicePockets(remappings);
                }
                tx.Complete();
            }
            Log.Write("Done syncing drawer to service");
        }
    }
}
