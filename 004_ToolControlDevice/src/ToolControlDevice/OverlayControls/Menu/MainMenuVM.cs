/*
 * Builds the device's main menu and offers static factories for menu buttons that other menus
 * reuse. The system changes and troubleshooting entries appear only when their providers are
 * given; network setup and date and time are always added. Each static button wraps its action in
 * MenuItemWrappedAccess with a required permission and a condition location. The action receives a
 * callback cb. The network and service connection actions call it with null when their dialogs
 * end, while the import and employee actions pass it on to their overlay.
 */
using System;
using System.Data.Common;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControlDevice.ITNetworking;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Employees;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.OverlayControls.Menu
{
    //  The device's main menu: the hardware's system changes and troubleshooting menus, network, date and time
    public class MainMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public MainMenuVM(IDeviceInfo info, Action systemChangesMenuProvider, Action troubleshootingMenuProvider, Action postExitAction = null)
            : base(info, GUIStrings.MainMenu, postExitAction)
        {
            if (systemChangesMenuProvider != null)
            {
                // The provider is run as the item's action, so the caller decides which system
                // changes menu opens.
                mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.SystemChanges, systemChangesMenuProvider, ConditionLocations.MainMenuVM_SystemChanges, info));
            }
            if (troubleshootingMenuProvider != null)
            {
                mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.Troubleshooting, troubleshootingMenuProvider, ConditionLocations.MainMenuVM_Troubleshooting, info));
            }
            // Needs EditNetworking. The submenu's exit action calls cb with null so the wrapped
            // item can finish.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.NetworkSetup, info, Permissions.EditNetworking, ConditionLocations.MainMenuVM_NetworkSetup,
                cb => new NetworkSetupMenuVM(info, () => cb?.Invoke(null)).Launch()));
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateDateTimeItem(info));
        }

        public static IMenuButtonProvider GetChangeServiceConnectionMenuButton(IDeviceInfo info)
        {
            // Starts the service connection entry process from the current parameters, or from
            // null when none are set.
            return new MenuItemWrappedAccess(GUIStrings.Change + ": " + GUIStrings.ServiceConnection, info, Permissions.EditNetworking, ConditionLocations.MainMenuVM_ChangeServiceConnection,
                cb => new DeviceJoinServiceInfoEntryProcess(new JoinServiceInfo(info.DeviceParameters.ServiceConnectionParams?.Clone(), string.Empty), info).Start((joinInfo, reason) =>
                {
                    // A null joinInfo stores nothing and calls cb at once.
                    if (joinInfo != null)
                    {
                        using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                        {
                            conn.Open();
                            // The credentials are written to the device database. The menu
                            // callback runs only after the restart message is closed.
                            DeviceServiceResumeJoin.StoreCredentialsForRestart(joinInfo, conn);
                        }
                        new MessageOverlayVM(GUIStrings.ServiceConnection + ": " + GUIStrings.Restart, info, () => cb?.Invoke(null)).Launch();
                    }
                    else
                    {
                        cb?.Invoke(null);
                    }
                }));
        }

        public static IMenuButtonProvider GetImportToolsMenuButton(IDeviceInfo info)
        {
            // Needs AddRemoveModifyToolsBinsEtc. The import selector is shown in a standard
            // overlay that receives cb.
            return new MenuItemWrappedAccess(GUIStrings.Import + ": " + GUIStrings.Tools, info, Permissions.AddRemoveModifyToolsBinsEtc, ConditionLocations.MainMenuVM_ImportTools,
                cb => new StandardOverlayVM(info, GUIStrings.Import, new ImportSelectorVM(info), false, HelpMenuKey.None, false, 0, true, cb).Launch());
        }

        public static IMenuButtonProvider GetEditEmployeeMenuButton(IDeviceInfo info)
        {
            // Needs EmployeeInfoEdit. The employees manager is shown in a standard overlay that
            // receives cb.
            return new MenuItemWrappedAccess(GUIStrings.Change + ": " + GUIStrings.Employee, info, Permissions.EmployeeInfoEdit, ConditionLocations.MainMenuVM_EditEmployee,
                cb => new StandardOverlayVM(info, GUIStrings.Employee, new EmployeesManager(info), false, HelpMenuKey.None, false, 0, true, cb).Launch());
        }
    }
}
