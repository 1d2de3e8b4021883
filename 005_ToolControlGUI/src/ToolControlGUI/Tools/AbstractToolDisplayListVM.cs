/*
 * Supplies ToolDisplay rows to the inventory list base class. The full list is read through
 * ToolDisplayGetter, limited to one location. The view filter adds an active-tool check and an
 * issued-to-employee check on top of the base non-null check. Tool updates replace each changed
 * row: the old display is removed and disposed, then the freshly read one is added if the getter
 * still returns it for the location.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  The tool list of a device whose tools are all its own tool instances
    public abstract class AbstractToolDisplayListVM : AbstractToolInventoryListVM<ToolDisplay>
    {
        protected AbstractToolDisplayListVM(IDisplayManagerInfo info, WcfEmployee employee, int filteredLocationId, bool showCurrentUser)
            : base(info, employee, filteredLocationId, showCurrentUser)
        {
        }

        //  active tools; with an employee, only those issued to the employee
        public static bool ToolDisplayViewFilter(AbstractToolDisplay toolDisplay, int? employeeId)
        {
            if (toolDisplay?.ToolInfo == null || toolDisplay.ToolInfo.Deactivated)
                return false;
            // The cast is needed because IssuedTool lives on ToolDisplay. With an employee id, any
            // other AbstractToolDisplay type fails, and so does an unissued tool, since its null
            // EmployeeId never equals 7. A tool issued to employee 7 passes when employeeId is 7.
            return employeeId == null || (toolDisplay as ToolDisplay)?.IssuedTool?.IssuedTool?.EmployeeId == employeeId;
        }

        public static List<ToolDisplay> GetAllToolInventory(DbConnection dbConnection, ToolDisplayCache cache,
            IUserDefinedFieldCacheProvider userDefinedFieldCache, int filteredLocationId)
        {
            return new ToolDisplayGetter(dbConnection, cache, userDefinedFieldCache).FilterByLocationId(filteredLocationId);
        }

        protected override List<ToolDisplay> GetAllToolDisplays(DbConnection dbConnection, ToolDisplayCache cache,
            UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId)
        {
            return GetAllToolInventory(dbConnection, cache, userDefinedFieldCache, filteredLocationId);
        }

        protected override bool ToolsViewFilter(object item)
        {
            // The employee id goes in only while ShowCurrentUser is on; turning it off shows every
            // active tool at the location.
            return base.ToolsViewFilter(item) && ToolDisplayViewFilter(item as ToolDisplay, ShowCurrentUser ? Employee?.Id : null);
        }

        protected override void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced)
        {
            var getter = new ToolDisplayGetter(dbConnection, mToolDisplayCache, mInfo.UserDefinedFieldCache);
            foreach (int toolId in updates)
            {
                var oldTool = Tools.FirstOrDefault(t => t.Id == toolId);
                // Null when the tool no longer belongs at FilteredLocationId, so a tool that moved
                // away is dropped and not added back.
                var newTool = getter.GetByToolIdAndLocationId(toolId, FilteredLocationId);
                if (oldTool != null)
                {
                    Tools.Remove(oldTool);
                    // A changed tool is never updated in place: a new display object takes its
                    // place, and the old one is disposed after removal.
                    oldTool.Dispose();
                }
                if (newTool != null)
                    Tools.Add(newTool);
            }
        }
    }
}
