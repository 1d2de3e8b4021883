/*
 * Tool list for a crib attendant, bound to the current employee and the device location. It opens
 * commit overlays for a selected tool and for device status, and offers no on-demand verification.
 */
using System.Collections.Generic;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlDevice.Tools;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.Filters;
using GuiShared.ViewModels;

namespace ToolControlDevice.ToolCrib
{
    public class ToolListAttendantVM : AbstractToolDisplayListVM
    {
        private readonly IDeviceInfo mDeviceInfo;

        public ToolListAttendantVM(IDeviceInfo info)
            : base(info, info.CurrentEmployee, info.DeviceLocation.Id, false)
        {
            mDeviceInfo = info;
            // Loads the list as soon as it is constructed.
            Refresh(false);
        }

        protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates(int? employeeId)
        {
            // An empty list, so no tool is ever proposed for on-demand verification.
            return new List<ToolDisplay>(0);
        }

        protected override void EditInstanceCommandExecute(object selectedItem)
        {
            // The view's current item is moved to the chosen one on the UI thread first, because
            // CommitToolInstance hands the whole view, not the item, to the overlay.
            ThreadHelper.MoveCurrentToOnUIThread(ToolsView, selectedItem);
            CommitToolInstance();
        }

        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            // The search gets the employee's id only when the current-user view is on and a
            // pre-activate mode is set. With mode NONE, or with all users shown, it gets null.
            var vm = new ToolSearchAtDeviceVM(Tools, mDeviceInfo, mode, ShowCurrentUser && mode != FilterInventoryPreActivateModes.NONE ? (int?) Employee.Id : null, Employee);
            vm.Launch();
        }

        protected override void LaunchDeviceStatus()
        {
            // Unlike CommitToolInstance, this uses CurrentEmployee rather than SessionEmployee and
            // targets the device's own tool id.
            var vm = new CommitToolOverlayVM(mInfo, mDeviceInfo.CurrentEmployee, mDeviceInfo.Device.ToolId, forDeviceStatus: true);
            vm.Launch();
        }

        #region Commit

        private void CommitToolInstance()
        {
            ExceptionHelper.ExceptionDisplayHandler(ToolControlSystem.Enums.ConditionLocations.ITOOL_INFORMATION_DISPLAY_MANAGER_VM_INSTANCE_COMMAND_EXECUTE, mInfo, () =>
            {
                var vm = new CommitToolOverlayVM(mInfo, mDeviceInfo.SessionEmployee, ToolsView);
                vm.Launch();
            });
        }

        #endregion
    }
}
