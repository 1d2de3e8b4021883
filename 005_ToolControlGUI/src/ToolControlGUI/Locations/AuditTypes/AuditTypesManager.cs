/*
 * Runs the admin screen for audit types on top of BaseDisplayManager. The constructor sets up the
 * details editor, filtering by name, the add permission, the update event to watch and the
 * condition locations. Audit types cannot be deactivated here. The two overrides load the list and
 * single items through WcfAuditTypeGetter.
 */
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using GuiShared.Events;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.AuditTypes
{
	public class AuditTypesManager : BaseDisplayManager
	{
		public AuditTypesManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig()
		{
			DetailsControl = new AuditTypesMainEditorVM(info),
			FilterChoices = new List<string>() { GUIStrings.Name },
            SupportsDeactivate = false,
            AddPermission = Permissions.ManageAuditTypes,
			ObjectUpdateEvent = info.EventManager.GetEvent<AuditTypeUpdateEvent>()
		}, ConditionLocations.AUDIT_TYPE_MANAGER_ON_CREATE_NEW, ConditionLocations.AUDIT_TYPE_MANAGER_ON_SAVE_EXISTING, ConditionLocations.AUDIT_TYPE_MANAGER_ON_SAVE_NEW, ConditionLocations.AUDIT_TYPE_MANAGER_ON_DELETE_EXISTING, ConditionLocations.AUDIT_TYPE_MANAGER_ON_RESTORE_EXISTING, ConditionLocations.AUDIT_TYPE_MANAGER_ON_UNLOAD)
		{
		}

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // Returns every audit type the getter yields, with no per-employee filter applied in
            // this method.
            return new WcfAuditTypeGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            // Loads one audit type by primary key for the details view.
            return new WcfAuditTypeGetter(dbConnection).GetByPrimaryKey(itemId);
        }
    }
}
