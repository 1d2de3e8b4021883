/*
 * Shows the device location's tools for the current employee and refreshes once when built.
 * Editing an instance opens a commit overlay on the selected tool for the current employee. Search
 * opens the device's tool search, limited to the employee only when the list shows the current
 * user and the mode allows that filter. No tools are offered for verification on demand.
 */
using System.Collections.Generic;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Tools
{
    //  The tools of the device's location as the device shows them: the logged in employee's, or all of them
    public class ToolListDeviceVM : AbstractToolDisplayListVM
    {
        private readonly IDeviceInfo mDeviceInfo;

        public ToolListDeviceVM(IDeviceInfo info)
            : base(info, info.CurrentEmployee, info.DeviceLocation.Id, true)
        {
            mDeviceInfo = info;
            Refresh();
        }

        /// <summary>
        /// Read on each use, so it follows the device's current employee rather than the one given
        /// at construction.
        /// </summary>
        public override WcfEmployee Employee => mDeviceInfo.CurrentEmployee;

        protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates(int? employeeId)
        {
            return new List<ToolDisplay>(0);
        }

        protected override void EditInstanceCommandExecute(object selectedItem)
        {
            // The selection is moved on the UI thread before the overlay opens, so the overlay
            // works on the chosen tool.
            ThreadHelper.MoveCurrentToOnUIThread(ToolsView, selectedItem);
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ITOOL_INFORMATION_DISPLAY_MANAGER_VM_INSTANCE_COMMAND_EXECUTE, mInfo,
                () => new CommitToolOverlayVM(mInfo, mDeviceInfo.CurrentEmployee, ToolsView).Launch());
        }

        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            new ToolSearchAtDeviceVM(Tools, mDeviceInfo, mode, ShowCurrentUser && mode.IsCurrentUserFilterable() ? Employee?.Id : null, Employee).Launch();
        }
    }
}
