/*
 * Specializes the location-tree picker for choosing a tool delivery location. The tree comes from
 * the locker-hub query, and only LockerHub nodes that also pass the base check count as valid.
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
    public class ToolDeliveryLocationPickerOverlayVM : LocationTreePickerOverlayVM
    {
        /// <summary>
        /// The caller supplies only the prompt, the initial selection and the callback; the
        /// permission is always Permissions.EditLocations.
        /// </summary>
        public ToolDeliveryLocationPickerOverlayVM(
            IDisplayManagerInfo info,
            string userPrompt,
            int? initialSelectedId, Action<LocationTreeDisplay> callback) :
            base(info,
                (db) => db.GetOrgLocationTreeForLockerHub(),
                Permissions.EditLocations,
                userPrompt,
                initialSelectedId,
                callback)
        {
        }

        protected override bool IsNodeValid(LocationTreeNode node)
        {
            //Only locker hub allowed for tool delivery
            return base.IsNodeValid(node) &&
                   node.Location.LocationType == LocationTypes.LockerHub;
        }
    }
}
