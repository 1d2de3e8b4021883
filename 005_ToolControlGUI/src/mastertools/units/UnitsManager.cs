/*
 * Lists units in the admin display manager. It pairs a UnitsMainEditorVM as the details panel with
 * a name filter and an add permission. Deactivation is turned off and the unit update event is
 * used, along with the condition locations given to the base. Units are read from the database
 * through WcfUnitGetter.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControl.Database.Getters;
using GuiShared;
using ToolControlSystem.LocalizedText;
using GuiShared.Events;
using System.Data.Common;

namespace ToolControlGUI.MasterTools.Units
{
	public class UnitsManager : BaseDisplayManager
	{
		public UnitsManager(IDisplayManagerInfo info)
			: base(info,
				  new AdminDisplayManagerConfig
				  {
					  DetailsControl = new UnitsMainEditorVM(info),
					  FilterChoices = new List<string> { GUIStrings.Name },
					  SupportsDeactivate = false,
					  ObjectUpdateEvent = info.EventManager.GetEvent<UnitUpdateEvent>(),
					  AddPermission = Permissions.ADD_MASTER_TOOL_UNITS,
				  },
				  ConditionLocations.UNITS,
				  ConditionLocations.UNITS_ADD,
				  ConditionLocations.UNITS_DELETE,
				  ConditionLocations.MASTER_TOOL,
				  ConditionLocations.MASTER_TOOL_DEVICE,
				  ConditionLocations.UNIT_EDITOR)
		{
		}

		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
		{
			// Returns every unit from the getter, with no filtering by employee.
			return new WcfUnitGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
		}

		protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
		{
			// Returns whatever the getter gives for a missing id; no check is done here.
			return new WcfUnitGetter(dbConnection).GetByPrimaryKey(itemId);
		}
	}
}
