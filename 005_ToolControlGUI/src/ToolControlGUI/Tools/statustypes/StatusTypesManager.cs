/*
 * Sets up the shared admin display manager for status types. The configuration gives a details
 * editor, a name filter, no add and no deactivate, a refresh on the status type update event, and
 * SystemConfigEdit as the add permission. Both the list load and the single-item load read through
 * WcfStatusTypeGetter on the connection the base passes in.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using GuiShared.Events;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.StatusTypes
{
	public class StatusTypesManager : BaseDisplayManager
	{
		public StatusTypesManager(IDisplayManagerInfo info)
			: base(info,
				  new AdminDisplayManagerConfig
				  {
					  DetailsControl = new StatusTypeMainEditorVM(info),
					  FilterChoices = new List<string> { GUIStrings.Name },
					  SupportsDeactivate = false,
					  SupportsAdd = false,
					  ObjectUpdateEvent = info.EventManager.GetEvent<StatusTypeUpdateEvent>(),
					  AddPermission = Permissions.SystemConfigEdit,
				  },
				  ConditionLocations.StatusTypesManagerAdd,
				  ConditionLocations.StatusTypesManagerSave,
				  ConditionLocations.StatusTypesManagerDelete,
				  ConditionLocations.StatusTypesManagerSelection,
				  ConditionLocations.StatusTypesManagerCancel,
				  ConditionLocations.StatusTypesManagerRefresh)
		{
		}

		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
		{
			// Every status type is listed, with no filter for the current employee.
			return new WcfStatusTypeGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
		}

		protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
		{
			// One item is reread by its primary key and returned as it comes from the getter.
			return new WcfStatusTypeGetter(dbConnection).GetByPrimaryKey(itemId);
		}
	}
}
