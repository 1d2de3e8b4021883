/*
 * Adds a returnable-consumable display on top of ToolDisplay, changing how available quantity is
 * computed and what an update clears. The constructor takes no pocket and always passes null for
 * it to the base.
 */
using System;
using System.Collections.Generic;
using ToolControl.Database.DisplayClasses;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ReturnableConsumableDisplay : ToolDisplay
    {
        public ReturnableConsumableDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath, 
            IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null, WcfCompartment compartment = null) 
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay,
                issueUnit, toolMaintenances, kitParent, null, compartment) { }

        /// <summary>
        /// Subtracts the quantity queued for issue from the tool's stored quantity; for example, 10
        /// on hand with 3 to issue gives 7.
        /// </summary>
        protected override decimal CalculateQuantityAvailable()
        {
            return ToolInfo.Quantity - QuantityToIssue;
        }

        public override WcfToolChangeUpdate WcfUpdate(DateTime logTime, WcfEmployee responsibleEmployee)
        {
            // Clears the NoITStatus status display, if one exists, before the base update is
            // built; when it is missing, the null-conditional skips the clear.
            GetToolStatusDisplay(ToolStatuses.NoITStatus)?.Clear();
            return base.WcfUpdate(logTime, responsibleEmployee);
        }
    }
}
