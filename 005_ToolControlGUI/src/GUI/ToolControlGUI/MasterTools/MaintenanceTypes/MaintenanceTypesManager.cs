/*
 * Provides the list-and-details display for maintenance types. The configuration wires in the main
 * editor as the details pane, a single Name filter choice, no deactivate support, the
 * maintenance-type update event, and the create permission for adding. The two overrides supply
 * the full list and single items from a connection that the caller opens and owns.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlOperations;

namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    /// <summary>
    /// The display manager for Maintenance Types.
    /// </summary>
    public class MaintenanceTypesManager : BaseDisplayManager
    {
        #region Constructor
        public MaintenanceTypesManager(IDisplayManagerInfo info) : base(info,
            new AdminDisplayManagerConfig
            {
                DetailsControl = new MaintenanceTypesMainEditorVM(info),
                FilterChoices = new List<string>() { GUIStrings.Name },
                SupportsDeactivate = false,
                ObjectUpdateEvent = info.EventManager.GetEvent<MaintenanceTypeUpdateEvent>(),
                AddPermission = Permissions.CanCreateMaintenanceType
            },
            ConditionLocations.MaintenanceTypeMappingManagerMainToolbar,
            ConditionLocations.MaintenanceTypeMappingManagerMainList,
            ConditionLocations.MaintenanceTypeMappingManagerMainSearchFilter,
            ConditionLocations.MaintenanceTypeMappingManagerMainToolbarNewButton,
            ConditionLocations.MaintenanceTypeMappingManagerMainToolbarRemoveButton,
            ConditionLocations.MaintenanceTypeMappingManagerMainListManagerSaveFilterSide)
        {
        }
        #endregion Constructor
        #region BaseDisplayManager
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // No per-employee restriction happens here: every maintenance type is loaded and cast
            // to IScreenObject for the list.
            return new WcfMaintenanceTypeGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            // Uses the caller's connection without disposing it.
            return new WcfMaintenanceTypeGetter(dbConnection).GetByPrimaryKey(itemId);
        }
        #endregion BaseDisplayManager
    }
}
