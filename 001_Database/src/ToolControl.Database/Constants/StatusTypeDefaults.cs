/*
 * Lists the protected status types with their background color and behavior, and builds
 * WcfStatusType objects from them. Each type takes its id from the ToolStatuses value. Its name
 * and abbreviation come from GUIStrings resources keyed by the enum member name.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Constants
{
    /// <summary>
    /// The protected status types every system has: one per ToolStatuses value, with that value as id
    /// </summary>
    public static class StatusTypeDefaults
    {
        /// <summary>
        /// Adding a status here needs matching ToolStatuses_{name} and ToolStatuses_{name}_Abbrev
        /// entries in GUIStrings, spelled exactly as the enum member. Listing a status twice would
        /// give two types with the same id.
        /// </summary>
        private static readonly (ToolStatuses Status, string Background, StatusTypeBehaviors Behavior)[] mDefaults =
        {
            (ToolStatuses.Overdue, "#FF0000", StatusTypeBehaviors.GenerateAlert),
            (ToolStatuses.NearDue, "#FFFF00", StatusTypeBehaviors.GenerateWarning),
            (ToolStatuses.ToolDue, "#FFA500", StatusTypeBehaviors.GenerateWarning),
            (ToolStatuses.NeedsVerification, "#FFA500", StatusTypeBehaviors.None),
            (ToolStatuses.NEEDS_INSPECTION, "#FFA500", StatusTypeBehaviors.None),
            (ToolStatuses.NeedConfirmation, "#FFA500", StatusTypeBehaviors.None),
            (ToolStatuses.InAdjust, "#808080", StatusTypeBehaviors.None),
            (ToolStatuses.ToolMissing, "#FF0000", StatusTypeBehaviors.GenerateAlert),
            (ToolStatuses.ReturnManagedOnRack, "#00FFFF", StatusTypeBehaviors.None),
            (ToolStatuses.StatusIssueLockout, "#FF0000", StatusTypeBehaviors.None),
            (ToolStatuses.NoITStatus, "#C0C0C0", StatusTypeBehaviors.UndefinedState),
            (ToolStatuses.LowBattery, "#FFFF00", StatusTypeBehaviors.GenerateWarning),
            (ToolStatuses.CriticalBattery, "#FF0000", StatusTypeBehaviors.GenerateAlert),
            (ToolStatuses.BatteryError, "#FF0000", StatusTypeBehaviors.GenerateAlert),
            (ToolStatuses.DeviceOffline, "#808080", StatusTypeBehaviors.GenerateWarning),
            (ToolStatuses.SERVICE_CONNECTION_ERROR, "#808080", StatusTypeBehaviors.GenerateWarning),
            (ToolStatuses.DeviceNotInService, "#808080", StatusTypeBehaviors.None),
            (ToolStatuses.InputDeviceError, "#FF0000", StatusTypeBehaviors.GenerateAlert),
            (ToolStatuses.IncorrectDrawerState, "#FFA500", StatusTypeBehaviors.GenerateWarning),
            (ToolStatuses.Locked, "#808080", StatusTypeBehaviors.None),
            (ToolStatuses.deviceTagInterfaceFailure, "#FF0000", StatusTypeBehaviors.GenerateAlert),
        };

        /// <summary>
        /// New objects on each call: the names and abbreviations are GUIStrings keys ToolStatuses_{Status}[_Abbrev]
        /// </summary>
        public static List<WcfStatusType> GetDefaults()
        {
            // Fresh objects are returned, so callers may change them without affecting later
            // calls; the list follows the array order.
            return mDefaults.Select(d => new WcfStatusType
            {
                Id = (int)d.Status,
                NameText = new WcfCustomText(GUIStrings.ResourceManager, $"ToolStatuses_{d.Status}"),
                AbbrevText = new WcfCustomText(GUIStrings.ResourceManager, $"ToolStatuses_{d.Status}_Abbrev"),
                Background = d.Background,
                SupportedDevices = StatusTypeSupportedDevices.NoKiosk,
                Protected = true,
                Behavior = d.Behavior,
            }).ToList();
        }
    }
}
