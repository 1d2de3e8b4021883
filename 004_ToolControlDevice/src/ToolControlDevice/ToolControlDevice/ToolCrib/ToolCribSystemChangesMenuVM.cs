/*
 * System changes menu for tool crib devices, holding a single entry that edits the dashboard tab
 * once an admin log-in check succeeds.
 */
using System;
using ToolControlGUI;
using ToolControlSystem.Enums;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.ToolCrib
{
    public class ToolCribSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public ToolCribSystemChangesMenuVM(IDeviceInfo info)
            : base(info, GUIStrings.SystemChanges, null)
        {
            // The entry's action goes through ForceLoginBeforeLaunch, so the editor opens only
            // from the admin check's success callback.
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.Change + ": " + ToolControlSystem.LocalizedEnums.EnumStrings.HotLinkTargetTypes_DashboardTab, () => ForceLoginBeforeLaunch(LaunchDashboardEditor), ConditionLocations.ADMIN_DASHBOARD_EDITOR_MENU_VM, info, false));
        }

        #region Dashboard

        private void LaunchDashboardEditor()
        {
            var toolbox = new AdminDashboardCustomEditorVM(mDeviceInfo);
            // An empty title is used if the localized Editing string is null.
            var vm = new StandardOverlayVM(mDeviceInfo, GUIStrings.Editing ?? "", toolbox, false, HelpMenuKey.NONE);
            vm.Launch();
        }

        #endregion

        #region Login check

        private void ForceLoginBeforeLaunch(Action postLogInAction)
        {
            // The success lambda tolerates a null postLogInAction by doing nothing.
            ServiceHelper.AdminLoginCheck(Info, ConditionLocations.ADMIN_SHARED_COMMANDS_FORCE_LOGIN_BEFORE_POST_ACTION, () => postLogInAction?.Invoke(), true, null);
        }

        #endregion
    }
}
