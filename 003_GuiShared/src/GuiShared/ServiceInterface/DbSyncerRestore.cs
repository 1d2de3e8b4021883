/*
 * Rebuilds a device's local database from the service, requesting most categories with the
 * device's location id as the stream key. Every override follows one pattern: report a localized
 * progress label, append a tag to the log, deserialize the streamed list and bulk-write it through
 * a table-specific Db class. Devices are requested without a key and filtered in memory. The
 * issued-tool, maintenance, kit and status steps also purge rows tied to deactivated tools, then
 * queue one pending device update per received item.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public class DbSyncerRestore : AbstractDeviceDbSyncer
    {
        public DbSyncerRestore(int deviceLocationId, IDisplayManagerBase info) : base(deviceLocationId, info)
        {
        }

        protected override void BatteriesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Batteries);
            mLog.Append("BatteriesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfBattery>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.Batteries, DataKey = mJoiningLocationId }), new BatteryDb(mDbConnection));
        }

        protected override void DevicesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Devices);
            mLog.Append("DevicesSync ");
            // The whole device list is fetched, not just this location's devices, so every device
            // row is written; only the tool links are filtered.
            var devices = DeserializeStreamRequest<List<WcfDevice>>(DbStreamDataTypes.Devices);
            //Do not set tools assigned to other devices. Those tools will be added upon sync from their device.
            devices.Where(d => d.InventoryLocationId != mJoiningLocationId).ToList().ForEach(d => d.ToolId = null);
            // With location 5, a device at 5 keeps its ToolId, while a device at 7 is written with
            // ToolId null.
            WriteItemsToDbBulk(devices, new DeviceDb(mDbConnection));
        }

        protected override void DeviceParameterSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Device + " - " + GUIStrings.Parameters);
            mLog.Append("DeviceParameterSync ");
            // The progress label joins two localized strings with a separator.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfParameter>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.DeviceParameters, DataKey = mJoiningLocationId }), new DeviceParametersDb(mDbConnection));
        }

        protected override void IssuedToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolsIssued);
            mLog.Append("IssuedToolsSync ");
            IssuedToolDb dbManager = new IssuedToolDb(mDbConnection);
            // The list is kept in a local because it drives both the bulk write and the
            // pending-update loop below.
            List<WcfIssuedTool> items = DeserializeStreamRequest<List<WcfIssuedTool>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.IssuesToolsForLocation, DataKey = mJoiningLocationId });
            this.WriteItemsToDbBulk<WcfIssuedTool>(items, dbManager);
            // This runs after the bulk write, so rows just received for deactivated tools are
            // purged as well.
            dbManager.DeleteAllAssignedToDeactivatedTools();
            PendingUpdateDb pendingUpdateMan = new PendingUpdateDb(mDbConnection);
            // A single update object is reused. TimeUpdated is taken once, so every queued update
            // shares one timestamp, and only ToolId changes per item. An empty list queues
            // nothing.
            WcfPendingUpdate update = new WcfPendingUpdate { TimeUpdated = System.DateTime.UtcNow, LocationId = mJoiningLocationId, UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.FlagIssuedTool };
            foreach (var item in items)
            {
                update.ToolId = item.ToolId;
                pendingUpdateMan.UpdateForDevice(update);
            }
        }

        protected override void PalletsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pallets);
            mLog.Append("PalletsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfPallet>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.Pallets, DataKey = mJoiningLocationId }), new PalletsDb(mDbConnection));
        }

        protected override void CompartmentsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Compartments);
            mLog.Append("CompartmentsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfCompartment>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.Compartments, DataKey = mJoiningLocationId }), new CompartmentDb(mDbConnection, mUseServiceDb, true));
        }

        protected override void PocketsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pockets);
            mLog.Append("PocketsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfPocket>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.Pockets, DataKey = mJoiningLocationId }), new PocketsDb(mDbConnection, mUseServiceDb));
        }

        protected override void PocketSignaturesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pockets + " " + GUIStrings.Data);
            mLog.Append("PocketSignaturesSync ");
            // PocketSignaturesDb also receives the location id, which the other Db classes in this
            // file do not.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfPocketSignature>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.PocketData, DataKey = mJoiningLocationId }), new PocketSignaturesDb(mDbConnection, mJoiningLocationId));
        }

        protected override void DrawerDataSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Drawer + " " + GUIStrings.Data);
            mLog.Append("DrawerDataSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfDrawerData>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.DrawerData, DataKey = mJoiningLocationId }), new DrawerDataDb(mDbConnection));
        }

        protected override void ROIsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ROIs);
            mLog.Append("ROIsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfRoi>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.Rois, DataKey = mJoiningLocationId }), new RoiDb(mDbConnection, mUseServiceDb));
        }

        protected override void ToolMaintenancesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolMaintenance);
            mLog.Append("ToolMaintenancesSync ");
            ToolMaintenanceDb dbManager = new ToolMaintenanceDb(mDbConnection, false);
            List<WcfToolMaintenance> items = DeserializeStreamRequest<List<WcfToolMaintenance>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.ToolMaintenances, DataKey = mJoiningLocationId });
            WriteItemsToDbBulk(items, dbManager);
            // Uses the same write-then-purge order as IssuedToolsSync, then queues FlagMaintenance
            // updates for each received item's tool.
            dbManager.DeleteAllAssignedToDeactivatedTools();
            PendingUpdateDb pendingUpdateMan = new PendingUpdateDb(mDbConnection);
            WcfPendingUpdate update = new WcfPendingUpdate { TimeUpdated = System.DateTime.UtcNow, LocationId = mJoiningLocationId, UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.FlagMaintenance };
            foreach (var item in items)
            {
                update.ToolId = item.ToolId;
                pendingUpdateMan.UpdateForDevice(update);
            }
        }

        protected override void ToolParentChildsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Kits);
            mLog.Append("ToolParentChildsSync ");
            ToolsParentChildDb dbManager = new ToolsParentChildDb(mDbConnection);
            List<WcfToolsParentChild> items = DeserializeStreamRequest<List<WcfToolsParentChild>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.ToolsParentChildForLocation, DataKey = mJoiningLocationId });
            WriteItemsToDbBulk(items, dbManager);
            dbManager.DeleteAllWithParentsAssignedToDeactivatedTools();
            // Top parent ids are recomputed after the purge, so they reflect only the parent-child
            // rows that remain.
            dbManager.RefreshAllTopParentIds();
            PendingUpdateDb pendingUpdateMan = new PendingUpdateDb(mDbConnection);
            WcfPendingUpdate update = new WcfPendingUpdate { TimeUpdated = System.DateTime.UtcNow, LocationId = mJoiningLocationId, UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.FlagToolParentChild };
            foreach (var item in items)
            {
                // Updates are keyed by parent. A kit whose three children are in the list queues
                // three FlagToolParentChild updates with the same ToolId.
                update.ToolId = item.ParentId;
                pendingUpdateMan.UpdateForDevice(update);
            }
        }

        protected override void ToolsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_ToolsTab);
            mLog.Append("ToolsSync ");
            // Unlike the status, maintenance, kit and issue steps, tools get no purge and no
            // pending updates after writing.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfTool>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.ToolLocation, DataKey = mJoiningLocationId }), new ToolsDb(mDbConnection, mUseServiceDb));
        }

        protected override void ToolStatusSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Status);
            mLog.Append("ToolStatusSync ");
            ToolStatusDb dbManager = new ToolStatusDb(mDbConnection);
            List<WcfToolStatus> items = DeserializeStreamRequest<List<WcfToolStatus>>(new WcfDbStreamRequest { DataType = DbStreamDataTypes.ToolStatusForLocation, DataKey = mJoiningLocationId });
            WriteItemsToDbBulk(items, dbManager);
            dbManager.DeleteAllAssignedToDeactivatedTools();
            PendingUpdateDb pendingUpdateMan = new PendingUpdateDb(mDbConnection);
            WcfPendingUpdate update = new WcfPendingUpdate { TimeUpdated = System.DateTime.UtcNow, LocationId = mJoiningLocationId, UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.FlagToolStatus };
            foreach (var item in items)
            {
                // The status type exposes its tool id as ToolID. Each received status queues a
                // FlagToolStatus update for that tool.
                update.ToolId = item.ToolID;
                pendingUpdateMan.UpdateForDevice(update);
            }
        }
    }
}
