/*
 * Adds a durable-tool display on top of ToolDisplay without changing any of its behaviour. Every
 * constructor argument, including the optional pocket and compartment, is handed unchanged to the
 * base constructor.
 */
using System.Collections.Generic;
using ToolControl.Database.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class DurableDisplay : ToolDisplay
    {
        /// <summary>
        /// The optional issue, maintenance, kit, pocket and compartment arguments default to null
        /// and are forwarded as given.
        /// </summary>
        public DurableDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache,
            ToolControlSystem.DisplayClasses.IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null,
            IEnumerable<ToolControlSystem.DisplayClasses.ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null,
            WcfPocket pocket = null, WcfCompartment compartment = null)
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay,
                issueUnit, toolMaintenances, kitParent, pocket, compartment) { }
    }
}
