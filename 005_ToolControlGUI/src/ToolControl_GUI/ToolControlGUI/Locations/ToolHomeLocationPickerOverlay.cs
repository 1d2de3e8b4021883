/*
 * Specializes the location-tree picker for choosing a tool's home location. Its prompt is fixed,
 * its permission argument combines two flags, and its node filter adds IsValidToolHome to the base
 * check.
 */
using System;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations
{
    public class ToolHomeLocationPickerOverlayVM : LocationTreePickerOverlayVM
    {
        /// <summary>
        /// When baseLocationId is null, the tree is built from EventLog.ROOT_LOCATION_ID. The
        /// permission argument ORs EditToolHome and EditLocations into a single value.
        /// </summary>
        public ToolHomeLocationPickerOverlayVM(IDisplayManagerInfo info, int? initialSelectedId, 
            Action<LocationTreeDisplay> callback, int? baseLocationId = null) :
                base(info,
                    (db) => db.GetLocationTreeDisplay(baseLocationId ?? EventLog.ROOT_LOCATION_ID, false),
                    Permissions.EditToolHome | Permissions.EditLocations,
                    GUIStrings.SelectHomeLocation,
                    initialSelectedId, callback)
        {
        }

        protected override bool IsNodeValid(LocationTreeNode node)
        {
            // Both conditions must hold, so a type valid as a tool home still cannot be chosen if
            // the base check fails.
            return base.IsNodeValid(node) &&
                node.Location.LocationType.IsValidToolHome();
        }
    }
}
