/*
 * Configures the shared location tree picker to choose a quantity monitor location. The tree is
 * loaded for the current location, each node goes through an EditToolOptions permission check for
 * the current employee, the title reads Select: Location, and the chosen node is passed to the
 * callback.
 */
using System.Data.Common;

using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class ToolQuantityMonitorLocationPickerVM : LocationTreePickerOverlayVM
    {
        public ToolQuantityMonitorLocationPickerVM(
            IDisplayManagerInfo info,
            int? initialSelectedId, 
            System.Action<LocationTreeDisplay> callback
        ) : base(
            info,
            db => db.GetLocationTreeDisplay(info.CurrentLocation.Id, false),
            (db, nodeId) => db.PermissionCheck(info.CurrentEmployee.Id, nodeId, Permissions.EditToolOptions),
            $"{GUIStrings.Select}: {GUIStrings.Location}",
            initialSelectedId, 
            callback
        ) {}
    }
}
