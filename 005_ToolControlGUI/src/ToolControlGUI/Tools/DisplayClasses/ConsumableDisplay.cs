/*
 * A ToolDisplay for consumables. It takes the same arguments as ToolDisplay except the pocket, and
 * passes null for the pocket while still forwarding the compartment.
 */
using System.Collections.Generic;
using ToolControl.Database.DisplayClasses;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ConsumableDisplay : ToolDisplay
    {
        public ConsumableDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null, WcfCompartment compartment = null)
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay,
                issueUnit, toolMaintenances, kitParent, null, compartment)
        {
        }
    }
}
