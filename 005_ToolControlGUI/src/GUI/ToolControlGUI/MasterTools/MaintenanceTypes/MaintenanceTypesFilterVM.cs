/*
 * Feeds the maintenance-type combo box filter. The base class asks for the full list and for
 * single items by id, and it is given the maintenance-type update event so it can react to
 * changes. Each call opens and disposes its own database connection.
 */
using System.Collections.Generic;
using System.Data.Common;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.Events;

namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public class MaintenanceTypesFilterVM : AbstractComboBoxFilterVM
    {
        #region Constructor
        public MaintenanceTypesFilterVM(IDisplayManagerInfo info, System.Action changed) : base(info, changed, info.EventManager.GetEvent<MaintenanceTypeUpdateEvent>()) { }
        #endregion Constructor
        #region Private Methods
        protected override IEnumerable<IScreenObject> GetAllItems()
        {
            IEnumerable<WcfMaintenanceType> items;
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // Returns every maintenance type without any further filtering.
                items = new WcfMaintenanceTypeGetter(conn).GetAll(); ;
            }
            return items;
        }

        protected override IScreenObject GetUpdatedItem(int itemId)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // Looks the item up by primary key; the connection is disposed when the using
                // block exits after the return.
                return new WcfMaintenanceTypeGetter(conn).GetByPrimaryKey(itemId);
            }
        }
        #endregion Private Methods
    }
}
