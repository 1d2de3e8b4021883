/*
 * Narrows a tool sequence, as a lazy LINQ filter, to the hub's compartments.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Verifications
{
    public static class LockerHubVerificationExtensions
    {
        //  the tools in the hub's compartments that carry the needs verification status
        public static IEnumerable<ToolDisplay> GetNeedsVerificationForLockerHub(this IEnumerable<ToolDisplay> tools)
        {
            // The status only needs to exist, not be active; tools without a compartment are
            // skipped before their number is checked.
            return tools.Where(t => t.CompartmentInfo != null
                && WcfCompartment.IsCompartmentNumberFlexHub(t.CompartmentInfo.CompartmentNumber)
                && t.GetToolStatusDisplay(ToolStatuses.NeedsVerification) != null);
        }
    }
}
