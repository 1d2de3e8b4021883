/*
 * Supplies the employee choices for a combo-box filter, reading employees from the database for
 * the full list and reloading single employees by id when an update event arrives. Deactivated
 * employees are left out unless the constructor flag asks for them.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using GuiShared;
using GuiShared.Events;
using ToolControlGUI.Shared.SelectorLists;
using System;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
	public class EmployeeFilterVM : AbstractComboBoxFilterVM
	{
		public EmployeeFilterVM(IDisplayManagerInfo info, Action changed, bool includeDeactivated = false)
			: base(info, changed, info.EventManager.GetEvent<EmployeeUpdateEvent>(), null, includeDeactivated)
		{ }

		protected override IEnumerable<IScreenObject> GetAllItems()
		{
			List<WcfEmployee> allItems;
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				allItems = new WcfEmployeeGetter(dbConnection).GetAll();
			}

			// The filter runs in memory after the whole table is loaded, so the query is the same
			// with or without the flag.
			return mIncludeDeactivated ? allItems : allItems.Where(mt => !mt.Deactivated);
		}

		protected override IScreenObject GetUpdatedItem(int itemId)
		{
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				var emp = new WcfEmployeeGetter(dbConnection).GetByPrimaryKey(itemId);
				// The condition groups as (include-all OR active) ? emp : null, so a deactivated
				// or missing employee comes back as null when the flag is off.
				return mIncludeDeactivated || emp?.Deactivated == false ? emp : null;
			}
		}
	}
}
