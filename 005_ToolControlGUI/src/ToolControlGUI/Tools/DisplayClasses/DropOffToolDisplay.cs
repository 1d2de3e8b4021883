/*
 * A ToolDisplay for locker drop-offs. It adds the item id, the in-process id and a text of the
 * status changes. When a compartment number is given, that number replaces the tool's own location
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.DisplayClasses;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    /// <summary>
    /// A tool dropped off into (or waiting in) a compartment of a drop-off locker
    /// </summary>
    public class DropOffToolDisplay : ToolDisplay, IDropOffToolDisplay
    {
        private readonly int? mCompartment;

        public DropOffToolDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null, WcfPocket pocket = null, int? compartment = null)
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay,
                issueUnit, toolMaintenances, kitParent, pocket)
        {
            mCompartment = compartment;
        }

        public int ItemId => Id;

        public int? InProcessId { get; set; }

        public string StatusChangesString =>
            string.Join(", ", ToolStatusesCollection.Where(s => s.IsChanged).Select(s => (s.IsActive ? "+" : "-") + s.StatusType.DisplayName));

        /// <summary>
        /// A compartment number given here wins over both base texts, even over a compartment
        /// record.
        /// </summary>
        public override string LocationInfo => mCompartment.HasValue ? $"{GUIStrings.Compartment} {mCompartment}" : base.LocationInfo;
    }
}
