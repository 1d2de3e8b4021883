/*
 * Narrows the shared location-tree picker to nodes that may parent a LocationTypes.ToolCribSub
 * location. The constructor hands the base class a tree query built around the given location, and
 * the node check adds the parent-type rule on top of the base validity test.
 */
using System;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations
{
    public class ToolCribSubHomeLocationChangePickerOverlayVM : LocationTreePickerOverlayVM
    {
        /// <summary>
        /// The lambda captures locationId and isNewSubLoc, and it passes isNewSubLoc negated to the
        /// tree query.
        /// </summary>
        public ToolCribSubHomeLocationChangePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt,
            int? initialSelectedId, int locationId, bool isNewSubLoc, 
            Action<LocationTreeDisplay> callback) :
            base(info,
                 (db) => db.GetOrgLocationTreeForToolCribSub(locationId, !isNewSubLoc),
                task, userPrompt, initialSelectedId, callback)
        {
        }

        protected override bool IsNodeValid(LocationTreeNode node)
        {
            // A node must pass both checks, so one the base rejects stays rejected whatever its
            // type.
            return base.IsNodeValid(node) &&
                   LocationTypes.ToolCribSub.IsParentTypeValid(node.Location.LocationType);
        }
    }
}
