/*
 * Supplies the per-category steps for merging a joining employee and location into the local
 * database. Each step that has a body reports progress, appends a tag to the log, pulls a list
 * from the service stream and bulk-writes it. Device and employee lists are filtered before they
 * are written, and locations are requested with the joining location as the key. The other
 * overrides have empty bodies, so those categories write nothing here.
 */
using System.Collections.Generic;
using ToolControl.Database.Update;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public class DbSyncerMerge : AbstractDeviceDbSyncer
    {
        /// <summary>
        /// Id of the employee being joined. EmployeesSync drops the incoming record with this id
        /// before writing.
        /// </summary>
        protected readonly int mJoiningEmployeeId;

        public DbSyncerMerge(int joiningEmployeeId, int joiningLocationId, IDisplayManagerBase info) : base(joiningLocationId, info)
        {
            mJoiningEmployeeId = joiningEmployeeId;
        }

        protected override void BatteriesSync()
        {
        }

        protected override void DevicesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Devices);
            mLog.Append("DevicesSync ");
            var devices = DeserializeStreamRequest<List<WcfDevice>>(ToolControlSystem.Enums.DbStreamDataTypes.Devices);
            // Devices already at the joining location are dropped, and every remaining device
            // loses its tool link. For example, with joining location 5, if devices at 5 and 7
            // arrive, only the device at 7 is written, with ToolId null.
            devices.RemoveAll(d => d.InventoryLocationId == mJoiningLocationId);
            devices.ForEach(d => d.ToolId = null);
            WriteItemsToDbBulk(devices, new DeviceDb(mDbConnection));
        }

        protected override void EmployeesSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab);
            mLog.Append("EmployeesSync ");
            var items = DeserializeStreamRequest<List<WcfEmployee>>(ToolControlSystem.Enums.DbStreamDataTypes.Employees);
            items.RemoveAll(e => e.Id == mJoiningEmployeeId);
            WriteItemsToDbBulk(items, new EmployeeDb(mDbConnection, mUseServiceDb));
        }

        protected override void IssuedToolsSync()
        {
        }

        protected override void LocationsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("LocationsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfLocation>>(new WcfDbStreamRequest { DataType = ToolControlSystem.Enums.DbStreamDataTypes.Locations, DataKey = mJoiningLocationId }), new LocationDb(mDbConnection, mUseServiceDb));
        }

        protected override void PalletsSync()
        {
        }

        protected override void PocketsSync()
        {
        }

        protected override void CompartmentsSync()
        {
        }

        protected override void ToolMaintenancesSync()
        {
        }

        protected override void ToolParentChildsSync()
        {
        }

        protected override void ToolsSync()
        {
        }

        protected override void ToolStatusSync()
        {
        }
    }
}
