/*
 * Shows a location tree picker limited to optical toolboxes. The tree is built from locations
 * whose type passes the optical-toolbox condition. Node validation also rejects any node whose own
 * location has another type, so only optical toolboxes can be chosen.
 */
using System.Collections.Generic;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Locations
{
    public class OpticalToolBoxLocationPickerVM : LocationTreePickerOverlayVM
    {
        public OpticalToolBoxLocationPickerVM(IDisplayManagerInfo info, string userPrompt, int? initialSelectedId, List<Permissions> permissions, System.Action<LocationTreeDisplay> callback) :
            base(info, (db) => db.GetOrgLocationTreeForLocationTypeCondition((type) => type == LocationTypes.OpticalToolbox),
                permissions, userPrompt, initialSelectedId, callback)
        { }

        protected override bool IsNodeValid(LocationTreeNode node)
        {
            return base.IsNodeValid(node) && node.Location.LocationType == LocationTypes.OpticalToolbox;
        }
    }
}
